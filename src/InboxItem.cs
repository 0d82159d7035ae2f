/*
 * Inbox mail row whose background slides left to reveal a delete area, which only read mail
 * allows, and which opens the mail on release. Pointer down arms sliding, and drag deltas from the
 * controller move the slider. Release or end of drag snaps it open or closed and eases it there
 * with a coroutine, while vertical scrolling past a threshold cancels the slide. Refresh restyles
 * the row from its read state and the manager's pending message.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using com.dalvalin.space;
using MovementEffects;

public class InboxItem : UIRowBase, IBeginDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler {
    // CONSTANTS
    private const float snapValue = 50;
    /// <summary>
    /// Slider x ranges from 0 closed to -150 open. Middle is -150 × 0.7 = -105, the snap split
    /// point, and 50 is both the drag dead zone and the offset added back after it.
    /// </summary>
    private const float openPosition = -150;
    private const float closedPosition = 0;
    private const float middleThreshhold = 0.7f;
    private const float animSpeed = 10;
    private const float isSlidingThreshold = 100;

    // PRIVATE FIELDS
    private bool isSlideable = false;
    /// <summary>
    /// Drags start from this value and the animation coroutine reads it each frame, so changing it
    /// redirects a running animation.
    /// </summary>
    private float targetPosition = 0;
    private MailData mData;
    private Vector2 origin = Vector2.zero;

    // INSPECTOR FIELDS
    public InputController controller;
    public SwipeInput swipeInput;
    public ButtonBase button;
    public Text rightArrow;
    public Text senderLabel;
    public Text subjectLabel;
    public ImageLoader image;

    public Image sliderBG;
    
    public GameObject loadWheel;

    // PUBLIC PROPERTIES

    private float Middle {
        get {
            return openPosition * middleThreshhold;
        }
    }

    public Vector2 ScrollPosition {
        get {
            return scrollRect.content.anchoredPosition;
        }
    }
    
    /// <summary>
    /// Only read mail can be slid; unread or missing mail keeps the row fixed.
    /// </summary>
    private bool isDeletable {
        get {
            return mData != null && mData.is_read;
        }
    }


    // PRIVATE METHODS
    private void Start() {
        RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, CanvasLayers.Rect.width);
        sliderBG.transform.localPosition = Vector3.zero;
    }

    
    // INHERITED FROM UIROWBASE
    protected override object GetData()
    {
        return mData;
    }

    // INHERITED FROM UIROWBASE
    protected override void SetData(object o) {
        mData = o as MailData;
        
        if (mData == null) {
            return;
        }

        image.SetData(mData.IconString, DownloadType.Resources);

        SafeSet.SetText(senderLabel, mData.from_id);
        SafeSet.SetText(subjectLabel, mData.subject);

        // Reused rows start closed: only the slider's x is reset before restyling.
        Vector3 pos = sliderBG.transform.localPosition;
        pos.x = 0;
        sliderBG.transform.localPosition = pos;
        Refresh();
    }

    /// <summary>
    /// OnDestroy removes the claimed mail subscription so destroyed rows are not called back.
    /// </summary>
    private void Awake() {
        button.OnRelease = OnReleasedHandler;
        controller.OnDeltaChanged = OnDeltaChangedHandler;
        MailManager.OnMailClaimed += OnMailClaimedHandler;
    }

    private void OnDestroy() {
      MailManager.OnMailClaimed -= OnMailClaimedHandler;
    }

    /// <summary>
    /// A disabled row is closed without animation and detached from its scroll rect; OnEnable finds
    /// the nearest parent ScrollRect and reattaches.
    /// </summary>
    private void OnDisable() {
        Vector3 pos = sliderBG.transform.localPosition;
        pos.x = 0;
        sliderBG.transform.localPosition = pos;
        targetPosition = pos.x;
        SetScrollRect(null);
    }

    private void OnEnable() {
        ScrollRect sr = Util.FindComponentInParents<ScrollRect>(gameObject);
        SetScrollRect(sr);
        Refresh();
    }

    private void OnMailClaimedHandler(MailData obj) {
        if (obj != null && mData != null && obj.id == mData.id) {
            Refresh();
        }
    }

    // PUBLIC METHODS
    public override void Refresh() {
        if (mData == null) return;
        
        var message = MailManager.Instance.PendingMessage; 
        SafeSet.SafeSetActive(loadWheel,  message != null && message.id == mData.id);
        // Read event result mails use the challenge title and star score as their subject when the
        // challenge is known.
        if(mData.MessageType == MailData.Type.event_results && mData.is_read){
            ChallengeData challengeData = ChallengeManager.Instance.GetChallengeByID(mData.result.webChallengeData.id);
            if(challengeData!=null){
                SafeSet.SetText(subjectLabel, challengeData.Title + ": " + TextFormat.Stars(mData.result.StyleScore) );
            }
        }
        // Read mail gets a desaturated icon at 60% alpha, a light grey background, grey text and
        // no arrow; unread mail gets full colour, white, dark text and the arrow.
        if (mData.is_read) {
            image.SetSaturation(0);
            Color c = image.image.color;
            c.a = 0.6f;
            image.image.color = c;
            sliderBG.color = new Color(0.9f, 0.9f, 0.9f);

            SafeSet.SafeSetActive(rightArrow, false);
            senderLabel.color = Color.gray;
            subjectLabel.color = Color.gray;
        } else {
            image.SetSaturation(1);
            Color c = image.image.color;
            c.a = 1.0f;
            image.image.color = c;
            sliderBG.color = Color.white;

            SafeSet.SafeSetActive(rightArrow, true);
            senderLabel.color = Color.black;
            subjectLabel.color = new Color(0.36f, 0.36f, 0.36f);
        }

    }

    public void OnMessagePressed() {

        ProfileScreen inboxScreen = Util.FindComponentInParents<ProfileScreen>(gameObject);
        if (inboxScreen == null) {
            Debug.LogError("Cannot find InboxScreen");
            return;
        }

        controller.ConsumeInput();
        inboxScreen.OpenMail(this);
        SetTargetPosition (closedPosition);
        Refresh();

    }

    public void ConfirmDelete() {
        MailManager.Instance.DeleteMail(mData);
    }

    public void OnReleasedHandler() {
        OnMessagePressed();
    }

    public void OnDeltaChangedHandler(Vector2 delta) {
        // Sliding is armed on pointer down from the read state, and scrolling can disarm it.
        if (! isSlideable) {
            return;
        }
        Vector3 pos = sliderBG.transform.localPosition;
        pos.x = delta.x + targetPosition;

        // Deltas under 50 units either way are ignored. Past that, 50 is added back toward the
        // side the slider started from and the result is clamped: from closed (target 0), delta
        // -120 gives -120 + 50 = -70, and delta -220 gives -170, clamped to -150.
        if (Mathf.Abs(delta.x) < snapValue) {
            return;
        }

        controller.ConsumeInput();
        if (targetPosition < Middle) {
            pos.x -= snapValue;
        } else {
            pos.x += snapValue;
        }
        pos.x = Mathf.Clamp(pos.x, openPosition, closedPosition);
        sliderBG.transform.localPosition = pos;
    }

    public void OnScrollChangedHandler(Vector2 pos) {
        if (!gameObject.activeSelf) return;
        // Moving the parent content over 100 units vertically since pointer down disarms sliding
        // for this press and closes the slider.
        if (Mathf.Abs(ScrollPosition.y - origin.y) > isSlidingThreshold && isSlideable) {
            isSlideable = false;
            SetTargetPosition(closedPosition);
        }

    }

    /// <summary>
    /// Left of -105 opens and right of it closes; exactly -105 stays where it is. A release at -70
    /// closes, and a release at -120 opens.
    /// </summary>
    public void SnapToState() {
        Vector3 position = sliderBG.transform.localPosition;
        float middle = Middle;
        
        if (position.x < middle) {
            position.x = openPosition;
        }

        if (position.x > middle) {
            position.x = closedPosition;
        }
 
        SetTargetPosition(position.x);
    }

    private void SetTargetPosition(float x) {
        targetPosition = x;

        if (gameObject.activeSelf) {
            Timing.RunCoroutine(AnimateToPosition());
        }
    }

    private IEnumerator<float> AnimateToPosition() {
        Vector3 pos = sliderBG.transform.localPosition;
        // The step comes from the first frame's delta time and serves both as the fraction of the
        // gap covered per frame and as the stop distance. At 0.016 s it is 0.16, so each frame
        // closes 16% of the gap until the slider is within 0.16 units, then it lands exactly on
        // the target.
        float distance = animSpeed * Time.deltaTime;

        while (Mathf.Abs(targetPosition - sliderBG.transform.localPosition.x) > distance) {
            float currentPosition = sliderBG.transform.localPosition.x;
            currentPosition += (targetPosition - currentPosition) * distance;
            pos.x = currentPosition;
            sliderBG.transform.localPosition = pos;
            yield return 0;
        }
        
        pos.x = targetPosition;
        sliderBG.transform.localPosition = pos;
        targetPosition = pos.x;
    }

    public virtual void OnPointerDown(PointerEventData data) {
  
        origin = ScrollPosition;
        isSlideable = isDeletable;
        
    }

    public virtual void OnPointerUp(PointerEventData data) {
     
        SnapToState();
    }

    public virtual void OnPointerExit(PointerEventData data) {
        SnapToState();
    }

    public virtual void OnEndDrag(PointerEventData data) {
        SnapToState();
    }

    public virtual void OnBeginDrag(PointerEventData data) {
        
        controller.ConsumeInput();
    }

    /// <summary>
    /// Moves the scroll listener from the previous rect to the new one, which may be null, and
    /// gives the controller the same rect.
    /// </summary>
    protected override void SetScrollRect(ScrollRect scrollRect) {
        if (mScrollRect != null) {
            mScrollRect.onValueChanged.RemoveListener(OnScrollChangedHandler);
        }

        if (scrollRect != null) {
            scrollRect.onValueChanged.AddListener(OnScrollChangedHandler);
        }

        mScrollRect = scrollRect;
        controller.scrollRect = scrollRect;
    }

    // INHERITED From UIRowBase
    public override Vector2 GetSize(object o = null, UIScroll scroll = null)
    {
        return new Vector2(CanvasLayers.Rect.width, RectTransform.rect.size.y); // special case for children to determine width: canvas.width
    }
}
