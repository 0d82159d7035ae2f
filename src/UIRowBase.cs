/*
 * Base for a row view in a scroll: subclasses supply SetData and GetData, which the Data property
 * routes through, and it keeps links to the owning container, scroll and ScrollRect plus the cell
 * or rect it shows. Presses are forwarded to both container and scroll, and any size change of its
 * RectTransform is published through OnResize.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

/**
 * Base row class provides all the base operations
 */

public abstract class UIRowBase : MonoBehaviour
{
    #region Protected properties

    protected RectTransform mRectTransform;
    protected UIContainer mContainer;
    protected Vector2 mTargetPosition;
    protected ScrollRect mScrollRect;
    protected com.dalvalin.space.UIScroll mUIScroll;

    #endregion

    #region Events

    public Action<Vector2> OnResize;

    #endregion

    #region Protected methods

    protected abstract void SetData(object o);

    protected abstract object GetData();

    #endregion

    #region Event handlers

    private void RaiseOnResize(Vector2 newSize)
    {
        if (OnResize != null)
        {
            OnResize(newSize);
        }
    }

    #endregion

    #region Public properties

    public virtual object Data
    {
        get { return GetData(); }
        set { SetData(value); }
    }

    public ScrollCell ScrollCell { get; set; }

    public UIRect UIRect { get; set; }

    public int Index { get; set; }

    public virtual com.dalvalin.space.UIScroll uiScroll
    {
        get { return mUIScroll; }
        set { mUIScroll = value; }
    }

    public virtual UIContainer container
    {
        get { return mContainer; }
        set { mContainer = value; }
    }

    public virtual ScrollRect scrollRect
    {
        get { return mScrollRect; }
        set { SetScrollRect(value); }
    }

    public virtual Vector2 TargetPosition
    {
        get { return mTargetPosition; }
        set { mTargetPosition = value; }
    }

    public RectTransform RectTransform
    {
        get
        {
            // The RectTransform is looked up once and reused on later reads.
            if (mRectTransform == null)
            {
                mRectTransform = GetComponent<RectTransform>();
            }
            return mRectTransform;
        }
    }
    #endregion

    #region Public methods

    public virtual void Refresh()
    {
    }

    public virtual void Clear()
    {
    }

    /// <summary>
    /// Both the shown anchored position and TargetPosition are set, so they agree after a direct
    /// placement.
    /// </summary>
    public void SetPosition(Vector2 pos)
    {
        RectTransform.anchoredPosition = pos;
        TargetPosition = pos;
    }

    #endregion

    #region Protected / Virtual methods

    /**
     * This method only works if the size is not depended on other parts
     * There's another method that should be called to determine the
     * size based on other settings
     */
    public virtual Vector2 GetSize(object o = null, com.dalvalin.space.UIScroll scroll = null)
    {
        //Take the size from the rect transform settings
        return RectTransform.rect.size;
    }

    /// <summary>
    /// The scrollRect setter goes through this virtual method so subclasses can react when it is
    /// assigned.
    /// </summary>
    protected virtual void SetScrollRect(ScrollRect scrollRect)
    {
        mScrollRect = scrollRect;
    }

    /**
     * This function is supposed to be called from subclasses
     */

    public virtual void OnPressed()
    {
        // Each of container and scroll that is set receives the press, so a handler on either sees
        // it.
        if (mContainer != null)
        {
            mContainer.RaiseOnRowPressed(this);
        }
        if (mUIScroll != null)
        {
            mUIScroll.RaiseOnRowPressed(this);
        }
    }

    #endregion

    /// <summary>
    /// Unity calls this when the RectTransform's dimensions change; the new rect size goes to
    /// OnResize subscribers.
    /// </summary>
    void OnRectTransformDimensionsChange()
    {
        RaiseOnResize(RectTransform.rect.size);
    }

}
