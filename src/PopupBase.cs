/*
 * Base class for popups whose dismissal is routed through PopupManager. Exit and scrim presses ask
 * the manager to dismiss. StartDismiss either plays a Close animation or finishes at once, and
 * OnDismissEnded hides the object, runs the local hooks and then reports back to the manager.
 * Subclasses override SetData, GetData, OnClose and Refresh to carry their content.
 */
using UnityEngine;
using System;

public abstract class PopupBase : MonoBehaviour
{
    public Action OnOpenFinished;
    public Action OnCloseFinished;

    public bool allowScrimPress = false;

    public CacheSetting cacheSetting = CacheSetting.NeverCache;

    protected bool isClosing = false;
    public bool isModal = true;

    private Animator animator;

    #region Encapsulated Fields

    public bool IsClosing
    {
        get { return isClosing; }
    }

    public object Data
    {
        get { return GetData(); }
        set { SetData(value); }
    }

    #endregion

    #region MonoBehaviour Methods

    public virtual void Awake()
    {
        // The popup starts at zero scale, so it stays invisible until its scale is set again;
        // OpenPopup resets it the same way on every open.
        transform.localScale = Vector3.zero;
        animator = GetComponent<Animator>();
    }

    #endregion

    #region Callbacks

    public virtual void OpenPopup()
    {
        transform.localScale = Vector3.zero;
    }

    public virtual void OpenFinished()
    {
        isClosing = false;
        if (OnOpenFinished != null)
        {
            OnOpenFinished();
        }
    }

    public virtual void OnScrimPressed()
    {
        if (allowScrimPress)
        {
            // Scrim taps dismiss only when allowScrimPress is set; otherwise they are ignored.
            PopupManager.Instance.DismissPopup();
        }
    }

    public virtual void OnExitPressed()
    {
        PopupManager.Instance.DismissPopup();
    }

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

    /// <summary>
    /// Order matters here: the object is hidden and the OnClose hook runs before OnCloseFinished
    /// listeners, and PopupManager is told last, after every local callback has run.
    /// </summary>
    public virtual void OnDismissEnded()
    {
        gameObject.SetActive(false);
        OnClose();
        if (OnCloseFinished != null)
        {
            OnCloseFinished();
        }

        PopupManager.Instance.OnDismissEnded(this);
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

    public virtual void Refresh()
    {
    }
}
