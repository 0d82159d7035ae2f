using System;
using System.Collections.Generic;
using UnityEngine;
using com.dalvalin.space;

/// <summary>
/// Shows popups under CanvasLayers.popups, from their prefabs in UI/Prefabs/Popups. QueuePopup
/// shows them one at a time, in order; OpenPopup shows one at once over those already open. The
/// scrim behind them is on while a modal popup is open.
/// </summary>
public class PopupManager : MonoBehaviour
{
    const string POPUP_PATH = "UI/Prefabs/Popups/";
    const string CONTINUE = "CONTINUE \uE005";

    public static PopupManager Instance;

    public static bool PopupExists
    {
        get { return Instance != null && Instance.CurrentPopup != null; }
    }

    readonly List<PopupBase> openPopups = new List<PopupBase>();
    readonly Queue<KeyValuePair<GameObject, Action<PopupBase>>> queue = new Queue<KeyValuePair<GameObject, Action<PopupBase>>>();
    // Popups whose cacheSetting keeps them are hidden on dismissal and shown again from here.
    readonly Dictionary<string, PopupBase> cache = new Dictionary<string, PopupBase>();

    /// <summary>
    /// The popup on top, or null when none is open.
    /// </summary>
    public PopupBase CurrentPopup
    {
        get { return openPopups.Count > 0 ? openPopups[openPopups.Count - 1] : null; }
    }

    public int QueueCount
    {
        get { return queue.Count; }
    }

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        Instance = null;
    }

    #region Opening

    /// <summary>
    /// onOpen gets the popup once it is created, before it opens; it usually sets the data.
    /// </summary>
    public void QueuePopup(string popupName, Action<PopupBase> onOpen = null)
    {
        GameObject prefab = LoadPrefab(popupName);
        if (prefab == null)
        {
            return;
        }

        queue.Enqueue(new KeyValuePair<GameObject, Action<PopupBase>>(prefab, onOpen));
        if (CurrentPopup == null)
        {
            ShowNext();
        }
    }

    public void OpenPopup(string popupName, Action<PopupBase> onOpen = null)
    {
        GameObject prefab = LoadPrefab(popupName);
        if (prefab != null)
        {
            Show(prefab, onOpen);
        }
    }

    GameObject LoadPrefab(string popupName)
    {
        GameObject prefab = Resources.Load<GameObject>(POPUP_PATH + popupName);
        if (prefab == null)
        {
            Debug.LogError("[PopupManager] Could not load popup '" + popupName + "'");
        }
        return prefab;
    }

    void ShowNext()
    {
        if (queue.Count > 0)
        {
            var next = queue.Dequeue();
            Show(next.Key, next.Value);
        }
    }

    void Show(GameObject prefab, Action<PopupBase> onOpen)
    {
        PopupBase popup;
        if (cache.TryGetValue(prefab.name, out popup) && popup != null)
        {
            cache.Remove(prefab.name);
            popup.gameObject.SetActive(true);
            popup.transform.SetAsLastSibling();
        }
        else
        {
            popup = Util.AddChild(CanvasLayers.Instance.popups, prefab).GetComponent<PopupBase>();
        }

        openPopups.Add(popup);
        UpdateScrim();

        if (onOpen != null)
        {
            onOpen(popup);
        }
        popup.OpenPopup();

        // The open animation calls OpenFinished when it ends; without one the popup opens at once.
        Animator animator = popup.GetComponent<Animator>();
        if (animator != null)
        {
            animator.Play("Open");
        }
        else
        {
            popup.transform.localScale = Vector3.one;
            popup.OpenFinished();
        }

        EventManager.Invoke(GameEvent.OnPopupOpened, popup);
    }

    public void OpenLoading(float secondsToClose)
    {
        OpenPopup("LoadingPopup", popup => popup.SetData(secondsToClose));
    }

    public void OpenPinterestBoard(Texture2D pinTexture, List<PinterestBoard> boards)
    {
        OpenPopup("PinterestBoardsPopup", popup => popup.SetData(new PinterestBoardsPopup.PinInfo
        {
            header = "PIN TO A BOARD",
            imageText = PinterestManager.instance.GetPinDesc(),
            pinTex = pinTexture,
            buttonData = new GenericButton.Data("CREATE BOARD"),
            listOfBoards = boards
        }));
    }

    #endregion

    #region Closing

    public void DismissPopup()
    {
        DismissPopup(CurrentPopup);
    }

    public void DismissPopup(PopupBase popup)
    {
        if (popup != null && !popup.IsClosing)
        {
            popup.StartDismiss();
        }
    }

    /// <summary>
    /// Dismisses every open popup; the queued ones follow.
    /// </summary>
    public void DismissAll()
    {
        foreach (PopupBase popup in openPopups.ToArray())
        {
            DismissPopup(popup);
        }
    }

    /// <summary>
    /// Drops the queue and closes every open popup at once, without the close animation.
    /// </summary>
    public void CloseAll()
    {
        ClearQueue();
        foreach (PopupBase popup in openPopups.ToArray())
        {
            popup.OnDismissEnded();
        }
    }

    public void ClearQueue()
    {
        queue.Clear();
    }

    public void OnScrimPressed()
    {
        if (CurrentPopup != null)
        {
            CurrentPopup.OnScrimPressed();
        }
    }

    /// <summary>
    /// Called by the popup once it has closed.
    /// </summary>
    public void OnDismissEnded(PopupBase popup)
    {
        openPopups.Remove(popup);
        if (popup.cacheSetting == CacheSetting.NeverCache)
        {
            Destroy(popup.gameObject);
        }
        else
        {
            cache[popup.name] = popup;
        }

        UpdateScrim();
        if (CurrentPopup == null)
        {
            ShowNext();
        }
    }

    void UpdateScrim()
    {
        CanvasLayers.Instance.scrim.SetActive(openPopups.Exists(popup => popup.isModal));
    }

    #endregion

    #region Messages

    public void Message(GenericPopup.Message message)
    {
        QueuePopup("GenericPopup", popup => popup.SetData(message));
    }

    public void Message(string title, string text)
    {
        Message(title, string.Empty, text);
    }

    /// <summary>
    /// One continue button, which dismisses the message and then calls onContinue.
    /// </summary>
    public void Message(string title, string boldText, string text, Action onContinue = null)
    {
        Message(new GenericPopup.Message
        {
            title = title,
            boldText = boldText,
            text = text,
            buttonDatas = new GenericButton.Data[] { new GenericButton.Data(CONTINUE, DismissThen(onContinue)) }
        });
    }

    /// <summary>
    /// Each button dismisses the message and then calls its action, which may be null.
    /// </summary>
    public void MessageWithTwoButtons(string title, string subtitle, string text, string button1, string button2, Action onButton1, Action onButton2)
    {
        Message(new GenericPopup.Message
        {
            title = title,
            boldText = subtitle,
            text = text,
            buttonDatas = new GenericButton.Data[] {
                new GenericButton.Data(button1, DismissThen(onButton1)),
                new GenericButton.Data(button2, DismissThen(onButton2))
            }
        });
    }

    /// <summary>
    /// The message for an error the game can't go on from: shown at once, over any popup, with one
    /// continue button that dismisses it and then calls onContinue.
    /// </summary>
    public void OOSMessage(string title, string text, string boldText, Action onContinue)
    {
        OpenPopup("GenericPopup", popup => popup.SetData(new GenericPopup.Message
        {
            title = title,
            boldText = boldText,
            text = text,
            buttonDatas = new GenericButton.Data[] { new GenericButton.Data(CONTINUE, DismissThen(onContinue)) }
        }));
    }

    Action DismissThen(Action action)
    {
        return () =>
        {
            DismissPopup();
            if (action != null)
            {
                action();
            }
        };
    }

    #endregion
}
