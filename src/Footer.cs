using System;
using System.Collections.Generic;
using UnityEngine;
using com.dalvalin.space;

/// <summary>
/// The footer overlay. Each button opens one screen, screenNames[i] for buttons[i]; those screens
/// are roots that ScreenManager opens on a cleared stack. The button of the last footer screen
/// opened stays marked active while deeper screens are open.
/// </summary>
public class Footer : MonoBehaviour
{
    public static Footer Instance;

    public FooterButton[] buttons;
    public string[] screenNames;

    public Dictionary<string, FooterButton> screenMap = new Dictionary<string, FooterButton>();

    private FooterButton mActive;

    void Awake()
    {
        Instance = this;
        // The home screen's button is the active one until a footer screen opens.
        mActive = buttons[0];
        for (int i = 0; i < buttons.Length; i++)
        {
            screenMap[screenNames[i]] = buttons[i];
        }
        ScreenManager.OnScreenChanged += HandleOnScreenChanged;
    }

    void OnDestroy()
    {
        ScreenManager.OnScreenChanged -= HandleOnScreenChanged;
        Instance = null;
    }

    public void OnFooterButtonPressed(FooterButton button)
    {
        string screenName = screenNames[Array.IndexOf(buttons, button)];
        // While a tutorial step runs, the press goes to the tutorial, as the back key does.
        if (TutorialManager.CurrentStep != null)
        {
            TutorialManager.Instance.RaiseOnFooterPressed(screenName);
        }
        else
        {
            ScreenManager.Instance.Transition(screenName);
        }
    }

    public FooterButton GetActiveFooter()
    {
        return mActive;
    }

    private void HandleOnScreenChanged(UIScreen screen)
    {
        FooterButton button;
        if (!screenMap.TryGetValue(screen.name, out button))
        {
            return;
        }

        mActive = button;
        foreach (FooterButton b in buttons)
        {
            b.activeImage.SetActive(b == button);
            b.inactiveImage.SetActive(b != button);
        }
    }
}
