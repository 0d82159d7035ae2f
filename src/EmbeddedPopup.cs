using UnityEngine;
using System;

/// <summary>
/// Shared open and close behaviour for popups that PopupManager does not track. Closing ends with
/// OnCloseFinished and reports nothing to the manager.
/// </summary>
public abstract class EmbeddedPopup : MonoBehaviour
{
    public Action OnOpenFinished;
    public Action OnCloseFinished;
    public bool allowScrimPress = false;
    protected bool isClosing = false;
    public bool isModal = true;

    private Animator animator;

    #region Encapsulated Fields

    public object Data
    {
        get { return GetData(); }
        set { SetData(value); }
    }

    #endregion

    #region MonoBehaviour Methods

    public virtual void Awake()
    {
        animator = GetComponent<Animator>();
    }

    #endregion

    #region Callbacks

    public virtual void OpenFinished()
    {
        // Cleared here so a reused popup accepts exit presses again.
        isClosing = false;
        if (OnOpenFinished != null)
        {
            OnOpenFinished();
        }
    }

    public virtual void OnExitPressed()
    {
        // these are mapped to button callbacks, so they can occur even after the popup has started
        // closing(cant be hidden behind the scrim), so ignore those callbacks here.
        if (isClosing)
        {
            return;
        }

        StartDismiss();
    }

    /// <summary>
    /// Without an Animator the close completes synchronously inside this call.
    /// </summary>
    public virtual void StartDismiss()
    {
        isClosing = true;
        if (animator != null)
        {
            animator.Play("Close");
        }
        else
        {
            //jump straight to OnDismissEnded,  this is useful if the popup animation is broken.
            OnDismissEnded();
        }
    }

    public virtual void OnDismissEnded()
    {
        // The popup is deactivated first, then the OnClose hook runs, then OnCloseFinished.
        gameObject.SetActive(false);
        OnClose();
        if (OnCloseFinished != null)
        {
            OnCloseFinished();
        }
    }

    #endregion

    public virtual void OnClose()
    {
    }

    public virtual void SetData(object o)
    {
    }

    public virtual object GetData()
    {
        return null;
    }
}
