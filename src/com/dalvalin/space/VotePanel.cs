/*
 * Shows one design of a voting pair. SetData loads its render, score and designer profile, and
 * tapping the panel submits it as the vote. Awake subscribes to VotingManager's static events and
 * OnDestroy removes them. These events drive the Animator through the VotePending bool and named
 * states as votes are pressed and submitted and new pairs arrive. When the vote animation ends,
 * the owning VoteScreen is marked dirty. Sharing is asynchronous: the share button stays disabled
 * until OnSharingCompleted fires, and that listener is added in OnEnable. Layout is recomputed
 * whenever the panel's size changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space
{
public class VotePanel : MonoBehaviour
{
    public Animator panelAnimator;
    public StarBar starBar;
    public ImageLoader roomImage;
    public RawImage bgImage;
    public RectTransform letSide;
    public RectTransform rightSide;
    public GameObject dividerLine;
    public Transform voterGroup;
    public GameObject selectedGroup;
    public GameObject loadWheel;

    public UserDataGroup userProfileGroup;

    public Button shareButton;

    /// <summary>
    /// Backing field for Data. Assigning Data goes through SetData, so it also refreshes the UI.
    /// </summary>
    EntryData mDesignData;

    public EntryData Data
    {
        get {return mDesignData;}
        set {SetData(value);}
    }

    public VoteScreen VoteScreen {get;set;}

    void Awake()
    {
        // Subscriptions live from Awake to OnDestroy rather than enable to disable, so a disabled
        // panel still receives vote events.
        roomImage.OnImageChanged += OnImageSet;

        VotingManager.OnVoteSubmitted += OnVoteSubmittedHandler;
        VotingManager.OnVotePressed += OnVotePressedHandler;
        VotingManager.OnNewPair += OnNewPairHandler;
    }

    void OnDestroy()
    {
        VotingManager.OnVoteSubmitted -= OnVoteSubmittedHandler;
        VotingManager.OnVotePressed -= OnVotePressedHandler;
        VotingManager.OnNewPair -= OnNewPairHandler;

        EventManager.RemoveListener(GameEvent.OnSharingCompleted, HandleOnSharingCompleted);
    }

    void OnEnable()
    {
        // This is only NULL when testing the UI from within the editor.
        if(VotingManager.Instance == null)
        {
            return;
        }

        // If a vote is still awaiting the server when the panel is enabled, the animator jumps
        // straight to WaitingForResponse.
        if(VotingManager.Instance.VotePending)
        {
            panelAnimator.SetBool("VotePending", VotingManager.Instance.VotePending);
            panelAnimator.Play("WaitingForResponse");
        }

        // Each enable restores normal speed after any earlier SetAnimSpeed change.
        SetAnimSpeed(1f);

        EventManager.AddListener(GameEvent.OnSharingCompleted, HandleOnSharingCompleted);
        shareButton.interactable = true;
    }

    void SetData(System.Object o)
    {
        // The parameter is an object cast with as, so Data must be given an EntryData.
        mDesignData = o as EntryData;

        string renderUrl = mDesignData.image_resize_url;
        // The URL is a format string. For example, ".../{0}.jpg" with RenderFullSize 1024 becomes
        // ".../1024.jpg". An empty URL leaves the previous image untouched.
        if(!string.IsNullOrEmpty(renderUrl)) 
        {
            renderUrl = string.Format(renderUrl, VotingManager.Instance.RenderFullSize);
            roomImage.SetData(renderUrl, DownloadType.ServerRender);
        }

        starBar.SetValue(mDesignData.score, true);

        loadWheel.SetActive(false);

        // The entry's profile is written onto the UserData from UserManager before the profile
        // group is filled.
        UserData userData = UserManager.GetUser(mDesignData.user_id);
        userData.profile = mDesignData.profile;
        userProfileGroup.SetData(userData);
    }

    void OnImageSet()
    {
        bgImage.texture = roomImage.image.texture;
    }

    public void SetLoading()
    {
        loadWheel.SetActive(true);
    }

    private void OnVotePressedHandler(EntryData data)
    {
        // Every panel receives each press. Only the panel whose entry is the pressed one, compared
        // by reference, shows its selected group.
        selectedGroup.SetActive(data == mDesignData);
        panelAnimator.SetBool("VotePending", true);
        panelAnimator.Play("VoteButtonPressed");
    }

    private void OnVoteSubmittedHandler(EntryData data)
    {
        // This tells the animator to return to the idle state.
        panelAnimator.SetBool("VotePending", false);
    }

    public void OnVoteAnimationFinished()
    {
        // Restores normal speed and marks the owning VoteScreen dirty. VoteScreen must be set
        // before this runs.
        SetAnimSpeed(1f);
        VoteScreen.SetDirty();
    }

    private void OnNewPairHandler()
    {   
        panelAnimator.Play("WaitingForVote");
    }

    public void OnInfoButtonPressed()
    {
        ScreenManager.Instance.Transition("DesignInfoScreen", mDesignData, null);
    }

    public void OnPanelPressed()
    {
        VotingManager.Instance.SubmitVote(mDesignData);
    }

    public void OnSharePressed()
    {
        shareButton.interactable = false;
        // The shared image uses ImageSize, while display uses RenderFullSize. The button stays
        // disabled until sharing completes.
        SharingManager.Instance.LoadReadableCopyOfTexture(string.Format(mDesignData.image_resize_url, VotingManager.Instance.ImageSize), ShareWhenReady);
    }

    void ShareWhenReady(Texture loadedTex)
    {
        // Before we add the overlay, make a copy of the texture.
        Texture2D tempTex = SharingManager.Instance.ModifyImageForSharing(loadedTex as Texture2D);
        string texPath = SharingManager.Instance.SaveExistingTextureOnDevice(tempTex);
        Debug.Log("Path: " + texPath);
        SharingManager.Instance.Share(texPath);
        // Both the loaded texture and its modified copy are destroyed once the saved path has been
        // passed to Share.
        GameObject.Destroy(loadedTex);
        loadedTex = null;
        GameObject.Destroy(tempTex);
        tempTex = null;
    }

    void HandleOnSharingCompleted(System.Object o)
    {
        shareButton.interactable = true;
    }

    void OnRectTransformDimensionsChange()
    {
        bool isTablet = Engine.device.isTablet();
        // Vote Screen has a different layout on phones/tablets
        // Room should always be completely visible

        RectTransform roomGroupRectTransform = roomImage.GetComponent<RectTransform>();
        RectTransform rectTranform = GetComponent<RectTransform>();

        float width = rectTranform.rect.width;
        // Room width comes from height divided by imageRatio: a height of 600 with ratio 0.75
        // gives 800.
        float roomGroupWidth = roomGroupRectTransform.rect.height / CanvasLayers.imageRatio;
        // On phones the room is pushed to the left edge. With panel width 1000 and room width 800,
        // x = -500 + 400 = -100. Tablets keep the room centred.
        roomGroupRectTransform.localPosition = isTablet ? Vector3.zero : new Vector3(-width / 2  + roomGroupWidth / 2, 0, 0);

        roomGroupRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, roomGroupWidth);

        float borderWidth = width - roomGroupWidth;
        float mobileBorderWidth = (width - roomGroupWidth) / 2;

        // In that example, tablets give each side half the leftover width (100), and phones give
        // each side all of it (200).
        float sideWidth = isTablet ? mobileBorderWidth : borderWidth;

        letSide.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, sideWidth);
        rightSide.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, sideWidth);

        // The voter group and load wheel follow the room's position, so they stay over the image.
        voterGroup.localPosition = roomGroupRectTransform.localPosition;
        loadWheel.transform.localPosition = roomGroupRectTransform.localPosition;
    }

    public void OnProfileGroupPressed()
    {
        VoteScreen.FinishVoteAnimation();
    }

    public void SetAnimSpeed(float speed)
    {
        // The animator and star bar share one speed, so their animations stay in step.
        panelAnimator.speed = speed;
        starBar.Speed = speed;
    }
}

}
