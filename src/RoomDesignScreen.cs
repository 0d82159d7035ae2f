/*
 * Runs the room-decorating screen of a challenge. SetData binds a RoomData and gives each shown
 * spawner a pooled decor icon. It then runs an iterative overlap pass over the icons. On a room's
 * first viewing it also resets search and undo and plays the spawn animation. Selecting a spawner
 * or pressing a requirement rewrites the search bar's category and size filters, and
 * RefreshItemScroll rebuilds the furniture grid into owned and shop sections from the filtered
 * list. Each room data change refreshes the instructions, requirement counter and finish button,
 * while a coroutine watches the challenge end time and shows an expiry popup.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.dalvalin.space;
using MovementEffects;

public class RoomDesignScreen : UIScreen
{
    public GameObject iconPrefab;
    public static RoomDesignScreen instance;

    /// <summary>
    /// Raised when CheckIconOverlapping finishes its passes. It carries whether the room is on its
    /// first viewing and whether the pass ran in runtime mode.
    /// </summary>
    public static event System.Action<bool, bool> OnSpawnersAdjustingDone;
    public static event System.Action OnSpawnersFinishedAnimations;
    private void RaiseOnSpawnersAdjustingDone(bool firstViewing, bool duringRuntime) { if (OnSpawnersAdjustingDone != null) OnSpawnersAdjustingDone(firstViewing, duringRuntime); }
    private void RaiseOnSpawnersFinishedAnimations() { if (OnSpawnersFinishedAnimations != null) OnSpawnersFinishedAnimations(); }

    public Button finishButton;
    public Image finishButtonImage;
    public Text finishButtonLabel;
    public Text mInstructionsLabel;

    public Text timerLabel;
    public GameObject timerGroup;

    public UIScroll furnitureGrid;
    /// <summary>
    /// Column count of the furniture grid. OnRectTransformDimensionsChange sets it to 5 on tablets
    /// and 3 otherwise, and GetCellSize divides the usable width by it.
    /// </summary>
    private int gridCount = 3;

    public FadeScrollWhenNotInUse furnitureGridScroll;
    /// <summary>
    /// Zero means not yet computed. GetCellSize fills it lazily, and
    /// OnRectTransformDimensionsChange resets it to zero so the next call recomputes it.
    /// </summary>
    private Vector2 cachedCellSize = Vector2.zero;

    public UIRowBase furnitureItemPrefab;
    public UIRowBase noItemsOwnedPrefab;

    public GameObject mInstructionPanel;
    public VerticalLayoutGroup mInstructionsLayout;

    public GameObject mSubmitButton;

    public SearchBar searchBar;

    /// <summary>
    /// Set by RefreshItemScroll when the filtered list starts with an unowned item.
    /// SendScrollToCurrentSelection then targets the SHOP header instead of the top.
    /// </summary>
    private bool isNoneOwned;
    /// <summary>
    /// True from the moment SetData receives a different RoomData until _PlaySpawnAnimations
    /// finishes. It gates the one-time search reset, spawn animation and undo clear, and is passed
    /// out with OnSpawnersAdjustingDone.
    /// </summary>
    private bool firstViewing;

    /// <summary>
    /// Whether the current challenge reports IsChallengeNUF. It is recomputed in each SetData and
    /// hides the selector, the borrow panel and the OWNED header.
    /// </summary>
    private bool isNuf;
    /// <summary>
    /// Pool of decor icons reused across rooms. SetData grows it when a room has more shown
    /// spawners than pooled icons and deactivates the surplus.
    /// </summary>
    private List<DecorIcon> icons = new List<DecorIcon>();

    private FurnitureData mSelectedItem;
    private RoomData mRoomData;
    private ChallengeData mCurrentChallenge;
    /// <summary>
    /// Category filter button added for the selected spawner. AddSurfaceSpawnerFilter attaches its
    /// bounding-box constraint to this button, so it must be set before that method runs.
    /// </summary>
    private FilterButton mCurrentFilter;

    private FilterGroup _boundingBoxUnownedGroup;
    /// <summary>
    /// Filter group fetched by key from ItemManager on first read and then cached. Spawner
    /// selection and surface filters constrain unowned items through it.
    /// </summary>
    private FilterGroup boundingBoxUnownedGroup
    {
        get
        {
            if (_boundingBoxUnownedGroup == null)
                _boundingBoxUnownedGroup = ItemManager.GetFilterGroup("FitsInsideBoundingBoxAndUnowned");
            return _boundingBoxUnownedGroup;
        }
        set { _boundingBoxUnownedGroup = value; }
    }

    private FilterGroup _boundingBoxGroup;
    /// <summary>
    /// Same lazy lookup for the plain bounding-box group, used only by SelectBestSpawner when
    /// scoring candidate spawners.
    /// </summary>
    private FilterGroup boundingBoxGroup
    {
        get
        {
            if (_boundingBoxGroup == null)
                _boundingBoxGroup = ItemManager.GetFilterGroup("FitsInsideBoundingBox");
            return _boundingBoxGroup;
        }
        set { _boundingBoxGroup = value; }
    }

    public RectTransform mSelectionPanel;

    public BorrowPanel mBorrowPanel;

	public Transform decorIconContainer;

    // Screen Cap
	public RawImage screenCap;
	public Material combineMaterial;

    // Objective Control
    public Text requirementsLabel;
    public Text requirementsIcon;
    public GameObject requirementsPanel;

    public Text filterEmptyText;

    // Toggle
    public SwapToggle hideIconsToggle;
    public ScrollRect infoScroll;
    public ContentSizeScrollLock scrollLock;

    public GameObject NUFFinishCircle;

    // LightTweaker
    public LightTweakPanel lightTweakPanel;

    // Selector
    public Selector selector;
    public GameObject selectorDivider;

    public UndoPanel undoPanel;

    public RectTransform leftPanel;
    public RectTransform rightPanel;
    public RectTransform topPanel;
    public RectTransform bottomPanel;

    /// <summary>
    /// Placement limits that SetScreenBoundaries recomputes from the panels' local positions on
    /// every SetData.
    /// </summary>
    public static Vector2 leftCap;
    public static Vector2 rightCap;
    public static Vector2 topCap;
    public static Vector2 bottomCap;
    public static Vector2 undoTopCap;

	#region Spawner Tweaker Tool
	// Spawner Tweaker Tool
	[HideInInspector] public SpawnerTool spawnerTool;
    [HideInInspector] public bool showNufCircle;
    #endregion

    private Dictionary<string, string> pixlogParameters = new Dictionary<string, string>();

    public List<DecorIcon> Icons { get { return icons; } }
    public RoomData RoomData { get { return mRoomData; } }

    /// <summary>
    /// Without a challenge only the base screen opens. Otherwise it initializes the grid, logs a
    /// design-session start and listens for pause events, matching the session end and listener
    /// removal in close.
    /// </summary>
    public override void open()
    {
        base.open();

        if (mCurrentChallenge == null)
            return;

        furnitureGrid.Init();

        CrashManager.Log("[RoomDesignScreen] - open() Uptime:" + Time.realtimeSinceStartup + " seconds");
        PixlogManager.Instance.LogDesignSessionStart(mCurrentChallenge.Id);

        EventManager.AddListener(GameEvent.OnGamePaused, ApplicationPausedHandler);
    }

    public override void close()
    {
        base.close();

        if (mCurrentChallenge == null)
            return;

        CrashManager.Log("[RoomDesignScreen] - close() Uptime:" + Time.realtimeSinceStartup + " seconds");
        PixlogManager.Instance.LogDesignSessionEnd(mCurrentChallenge.Id);

        EventManager.RemoveListener(GameEvent.OnGamePaused, ApplicationPausedHandler);

        // A room no longer in progress is released: its change handler is detached and the
        // reference dropped. The next SetData then treats any room as new and resets selection and
        // filters.
        if (!mRoomData.InProgress)
        {
            mRoomData.OnDataChanged -= HandleOnRoomDataChanged;
            mRoomData = null;
            ChallengeManager.Instance.ClearChallenge();
        }
    }

    /// <summary>
    /// The event payload is a boxed bool. Pausing ends the logged design session and resuming
    /// starts a new one, so logged sessions exclude paused time.
    /// </summary>
    private void ApplicationPausedHandler(object o)
    {
        if (mCurrentChallenge == null)
            return;

        bool paused = (bool)o;
        CrashManager.Log("[RoomDesignScreen] - ApplicationPausedHandler()  - Pause " + paused.ToString() + " Uptime:" + Time.realtimeSinceStartup + " seconds");
        if (paused)
        {
            PixlogManager.Instance.LogDesignSessionEnd(mCurrentChallenge.Id);
        }
        else
        {
            PixlogManager.Instance.LogDesignSessionStart(mCurrentChallenge.Id);
        }
    }

    /// <summary>
    /// The scroll listener is added once here and never removed, unlike the subscriptions paired in
    /// OnEnable and OnDisable.
    /// </summary>
    void Awake()
    {
        // For scroll
        furnitureGrid.GetComponent<ScrollRect>().onValueChanged.AddListener(HandleOnScrollChanged);
    }

    /// <summary>
    /// Subscriptions added here are removed in OnDisable, so a disabled screen ignores spawner
    /// selection, requirement presses and search changes.
    /// </summary>
    void OnEnable()
    {
        // Making sure it's set so it's the correct type.
        mBorrowPanel.FriendPosition = Vector2.up;

        ChallengeManager.OnSpawnerSelected += HandleOnSpawnerSelected;
        ChallengeManager.OnRequirementButtonPressed += HandleOnRequirementButtonPressed;

		searchBar.OnChanged += RefreshItemScroll;
		searchBar.dropdown.OnToggle += RefreshNufCircle;

        hideIconsToggle.IsOn = false;

        if (lightTweakPanel != null)
        {
            lightTweakPanel.Init(this);
        }

        // A cached screen still holds its last room's challenge; SetData, right after, sets this one's.
        mCurrentChallenge = null;
        // Restarted on each enable because the checker loop exits once the object goes inactive.
        // It runs under the shared TimeChecker tag, as does the call in Start.
        Timing.RunCoroutineSingleton(_CheckTime(), Segment.SlowUpdate, "TimeChecker", externalChecker: false);

        furnitureGrid.Refresh();
    }

    void OnDisable()
    {
        ChallengeManager.OnSpawnerSelected -= HandleOnSpawnerSelected;
        ChallengeManager.OnRequirementButtonPressed -= HandleOnRequirementButtonPressed;

        searchBar.OnChanged -= RefreshItemScroll;
		searchBar.dropdown.OnToggle -= RefreshNufCircle;
    }

    void Start()
    {
        // check to see if we are viewing a challenge that has expired. If so, then show popup and take player back to the challenge feed screen
        Timing.RunCoroutineSingleton(_CheckTime(), Segment.SlowUpdate, "TimeChecker", externalChecker: false);
    }

    /// <summary>
    /// Runs on the SlowUpdate segment. With no challenge set yet, it waits one tick so SetData can
    /// assign it, then quits if there is still none or if the challenge is NUF. Otherwise it loops
    /// while the object is active and stops if expiration is disabled. The countdown shows once the
    /// remaining CSTime drops below 10 * 60, and HandleTimeExpired is called every tick once that
    /// remainder reaches zero or less.
    /// </summary>
    IEnumerator<float> _CheckTime()
    {
        if(mCurrentChallenge == null)
        {
            yield return 0f;
        }

        if (mCurrentChallenge == null || ChallengeManager.Instance == null || mCurrentChallenge.IsChallengeNUF())
            yield break;

        while (gameObject != null && gameObject.activeInHierarchy)
        {
            if (ChallengeManager.Instance.disableChallengeExpiration)
                break;

            long timeRemaining = mCurrentChallenge.EndTime - CSTime.Now;

            // only show timer once we have 10 minutes left.
            if (10 * 60 > timeRemaining)
            {
               
                timerGroup.SetActive(true);
                System.TimeSpan ts = new System.TimeSpan(mCurrentChallenge.EndTime - CSTime.Now);
                SafeSet.SetText(timerLabel, TextFormat.TimeInDigits(ts.Ticks));
                if (timeRemaining <= 0)
                {
                    HandleTimeExpired();
                }
            }

            yield return 0f;
        }
    }

    /// <summary>
    /// Passes the transition payload, expected to be a RoomData, straight to SetData.
    /// </summary>
    public override void TransitionToSelf(object o)
    {
        base.TransitionToSelf(o);

        SetData(o);
    }

    /// <summary>
    /// Binds the screen to a room, and the order of steps matters. The old room's handler is
    /// detached before the new one is attached, so passing the same room again does not subscribe
    /// twice. The challenge is read from ChallengeManager before the per-room reset. Icons are laid
    /// out before CheckIconOverlapping. HandleOnRoomDataChanged runs last so labels and buttons
    /// reflect the final state.
    /// </summary>
    public override void SetData(object o)
    {
        RoomData roomData = o as RoomData;
        // A payload that is not a RoomData is logged and ignored, leaving the current room bound.
        if (roomData == null)
        {
            Engine.log.Log("[RoomDesignScreen] CRITICAL ERROR:  roomData is null", LogLevel.TRACE, LogModule.PERSONAL);
            return;
        }

        if(mRoomData != null)
        {
            mRoomData.OnDataChanged -= HandleOnRoomDataChanged;
        }

        mCurrentChallenge = ChallengeManager.Instance.CurrentChallenge;
        isNuf = mCurrentChallenge != null && mCurrentChallenge.IsChallengeNUF();
        ChallengeManager.Instance.filterPressCount = 0;

        // This only happens once per RoomData.
        if (roomData != mRoomData)
        {
            // Friend and spawner selection are cleared and the category reset to 0, so nothing
            // carries over from the previous room.
            firstViewing = true;

            // NUF information.
            SafeSet.SafeSetActive(selector.gameObject, !isNuf);
            SafeSet.SafeSetActive(selectorDivider, !isNuf);

            // Clear friend selection!
            mBorrowPanel.Set(false);
            SafeSet.SafeSetActive(mBorrowPanel.gameObject, !isNuf);
            ChallengeManager.Instance.SelectFriend(null);
            ChallengeManager.Instance.SelectSpawner(null, true, true, false);

            ChallengeManager.Instance.SetCategory(0);
        }

        mRoomData = roomData;
        mRoomData.OnDataChanged += HandleOnRoomDataChanged;

        requirementsPanel.GetComponent<RequirementsPanel>().SetData(mRoomData, mCurrentChallenge);

        SetScreenBoundaries();

        // Icons
        int iconIndex = 0;
        Debug.Log("COUNT: " + icons.Count);

        // The tweaker tool also changes icon rules: with it on, disabled spawners get icons and
        // SetScreenBoundaries uses looser caps.
        if (ChallengeManager.Instance.enableSpawnerTweakerTool)
        {
            CreateSpawnerTool();
        }
        else
        {
            DisableSpawnerTool();
        }

        // Example: with 7 pooled icons and 5 shown spawners, the first 5 are reused and the loop
        // below hides icons 5 and 6. With 9 spawners, two new icons are added under
        // decorIconContainer.
        foreach (ObjectSpawnerBehavior spawner in mRoomData.Items.Keys)
        {
            if (spawner.IsDisabled && !ChallengeManager.Instance.enableSpawnerTweakerTool)
                continue;

            if (iconIndex >= icons.Count)
            {
                icons.Add(decorIconContainer.AddChild(iconPrefab, -1).GetComponent<DecorIcon>());
            }

            icons[iconIndex].gameObject.SetActive(true);
            icons[iconIndex].SetData(spawner);

            iconIndex++;
        }

        // Borrowed items are cleared whenever the user is not logged in to Facebook, after icons
        // have already been assigned.
        if (!FacebookManager.Instance.IsLoggedIn)
            mRoomData.ClearAnyBorrowedItems();

        for (; iconIndex < icons.Count; iconIndex++)
        {
            icons[iconIndex].gameObject.SetActive(false);
        }

        // Runs after every icon is positioned and surplus icons are hidden, since only active
        // icons are checked for overlap.
        CheckIconOverlapping();

        // Search is cleared and undo history dropped only while firstViewing is set, so reopening
        // the same room keeps its filters and undo steps.
        if (firstViewing)
        {
            searchBar.isNUF = isNuf;
            searchBar.Clear();

            // To key off of.
            if (!isNuf)
            {
                // Load into a room. On enter.
                PlaySpawnAnimation();
            }

            infoScroll.verticalNormalizedPosition = 1;
            SafeSet.SafeSetActive(searchBar.placeholderLabel, !isNuf);
            searchBar.GetComponent<Button>().enabled = !isNuf;

            ChallengeManager.Instance.undoService.Clear();
        }
       
        pixlogParameters["action_item"] = string.Empty;
        pixlogParameters["event_id"] = string.Empty;

        scrollLock.Update();

        // Hidden on every SetData; _CheckTime shows it again once the deadline is near.
        timerGroup.SetActive(false);

        // Called directly so the labels reflect the room at once, without waiting for the next
        // data change.
        HandleOnRoomDataChanged();

        undoPanel.ConfigureUIElements();
    }

    /// <summary>
    /// panelEdge grows linearly with aspect ratio. A 1080 by 1920 screen gives 190.4 * 0.5625 -
    /// 108.3 ≈ -1.2, and 1536 by 2048 gives 190.4 * 0.75 - 108.3 ≈ 34.5. The right and top caps are
    /// shifted by it and by topDifference, the vertical offset between the screen capture and the
    /// icon container. The left cap sits one undo-button height below the top cap. undoTopCap
    /// starts two undo-button widths plus 20 to the right of the left panel.
    /// </summary>
    private void SetScreenBoundaries()
    {
        Vector2 undoButtonSize = undoPanel.undoButton.GetComponent<RectTransform>().sizeDelta;
        Vector2 hideToggleSize = hideIconsToggle.GetComponent<RectTransform>().sizeDelta;
        Vector2 timerGroupSize = timerGroup.GetComponent<RectTransform>().sizeDelta;


        Vector3 leftPos = leftPanel.transform.localPosition;

        double aspectRatio = (double)Screen.width / (double)Screen.height;
        double panelEdge = 190.4f * aspectRatio - 108.3f;
        Vector3 rightPos = rightPanel.transform.localPosition;

        Vector3 topPos = topPanel.transform.localPosition;
        float topDifference = screenCap.transform.localPosition.y - decorIconContainer.localPosition.y;
        rightCap = new Vector2(rightPanel.transform.localPosition.x,
            topPos.y + topDifference - hideToggleSize.y - (float)panelEdge);

        topCap = new Vector2(rightCap.x - hideToggleSize.x - timerGroupSize.x, topPos.y + topDifference - (float)panelEdge);

        Vector3 bottomPos = bottomPanel.transform.localPosition;

        bottomCap = new Vector2(leftPos.x, bottomPos.y + topDifference);

        float leftCapOffset = topCap.y - undoButtonSize.y;
        leftCap = new Vector2(leftPos.x, leftCapOffset);

        undoTopCap = new Vector2(leftPos.x + (undoButtonSize.x * 2 + 20), topCap.y);

        // With the tweaker tool on, the caps are replaced by looser ones built only from panel
        // positions and a fixed 70 below the top, ignoring panelEdge and the other UI sizes.
        if (ChallengeManager.Instance.enableSpawnerTweakerTool)
        {
            leftCap = new Vector2(leftPanel.transform.localPosition.x, 0);
            rightCap = new Vector2(rightPanel.transform.localPosition.x, 0);
            topCap = new Vector2(0, topPanel.transform.localPosition.y + topDifference - 70f);
            bottomCap = new Vector2(0, bottomPanel.transform.localPosition.y + topDifference);
        }

        Debug.Log("Left Cap: " + leftCap);
        Debug.Log("Right Cap: " + rightCap);
        Debug.Log("Top Cap: " + topCap);
        Debug.Log("Undo Top Cap: " + undoTopCap);
        Debug.Log("Bottom Cap: " + bottomCap);
    }

    /// <summary>
    /// Iterative pass capped at 25 rounds. Each round resets the forces of every icon, then each
    /// active icon checks the whole list through GetOverlappedIcons, which receives the round
    /// index. The loop ends at the first round where no icon reports an overlap, or at the cap, and
    /// the adjusting-done event fires either way.
    /// </summary>
    public void CheckIconOverlapping(bool duringRuntime = false)
    {
        bool iconOverlapping = true;
        int maxIterations = 25;
        int iterations = 0;

        while (iconOverlapping && iterations < maxIterations)
        {
            bool tempIconOverlapped = false;
            iconOverlapping = false;

            foreach (DecorIcon icon in icons)
            {
                icon.ResetListOfForces(duringRuntime);
            }

            foreach (DecorIcon icon in icons)
            {
                if (icon.gameObject.activeInHierarchy)
                {
                    tempIconOverlapped = icon.GetOverlappedIcons(icons, iterations, duringRuntime);
                    if (tempIconOverlapped)
                        iconOverlapping = true;
                }
            }

            iterations++;
        }

        Debug.Log("Total Iterations: " + iterations);
        RaiseOnSpawnersAdjustingDone(firstViewing, duringRuntime);
    }

    private IEnumerator CheckIconsAnimationFinished()
    {
        bool doneAnimation = false;
        while (!doneAnimation)
        {
            doneAnimation = true;
            foreach(DecorIcon icon in icons)
            {
                if (icon.gameObject.activeInHierarchy)
                {
                    if (!icon.alreadyAnimated)
                        doneAnimation = false;
                }
            }
            yield return null;
        }
        RaiseOnSpawnersFinishedAnimations();
    }

    /// <summary>
    /// Seeds each icon's position history with only its current position, so the runtime pass
    /// starts from where the icons are now. It then runs CheckIconOverlapping in runtime mode.
    /// </summary>
    public void CheckIconOverlappingDuringRuntime()
    {
        foreach (DecorIcon icon in icons)
        {
            icon.listOfPositions.Clear();
            icon.listOfPositions.Add(icon.transform.localPosition);
        }

        CheckIconOverlapping(true);
    }

    /// <summary>
    /// Chooses the instruction text. A full room asks for submission; an empty room says begin, and
    /// any other room says continue. Challenges with requirements also mention filters. Example: a
    /// half-filled room in a challenge with 3 requirements shows TAP ON A FILTER OR FURNITURE ICON
    /// TO CONTINUE.
    /// </summary>
    void HandleOnRoomDataChanged()
    {
        bool isFull = mRoomData.IsFull;
        bool isEmpty = mRoomData.IsEmpty;
        int totalRequirements = mCurrentChallenge != null && mCurrentChallenge.Requirements != null ? mCurrentChallenge.Requirements.Length : 0;
        // CheckCount's result is shown against the requirement total below. Matching the total
        // turns the icon green and, in a full room, shows the finish button.
        int remainingRequirements = mCurrentChallenge != null ? RuleEvaluation.CheckCount(mRoomData, ChallengeManager.Instance.CurrentChallenge) : 0;

        // Enter button, instructions, and decor icons.
        if (isFull)
        {
            mInstructionsLabel.text = "IF YOU ARE READY TO SUBMIT\nYOUR DESIGN, TAP THE ENTER BUTTON";
        }
        else if (isEmpty)
        {
            if (totalRequirements == 0)
            {
                mInstructionsLabel.text = "TAP ON A FURNITURE\nICON ABOVE TO BEGIN";
            }
            else
            {
                mInstructionsLabel.text = "TAP ON A FILTER OR\nFURNITURE ICON TO BEGIN";
            }
        }
        else if (totalRequirements == 0)
        {
            mInstructionsLabel.text = "TAP ON A FURNITURE\nICON ABOVE TO CONTINUE";
        }
        else
        {
            mInstructionsLabel.text = "TAP ON A FILTER OR\nFURNITURE ICON TO CONTINUE";
        }

        // Set the scroll to the top so it shows new instructions.
        if(isFull)
            infoScroll.verticalNormalizedPosition = 1;

        SafeSet.SafeSetActive(mSubmitButton, isFull);

        // The hide-icons toggle is offered only while the room is not complete.
        SafeSet.SafeSetActive(hideIconsToggle.gameObject, !mRoomData.IsComplete);

        if (mRoomData == null || mCurrentChallenge == null)
            return;

        // Objective
        requirementsLabel.text = string.Format("{0}/{1} ", remainingRequirements, totalRequirements);
        requirementsIcon.color = (remainingRequirements == totalRequirements) ? GameConstants.Colors.OwnedGreen : GameConstants.Colors.Grey;

        // Example: 3 requirements with CheckCount 2 show "2/3 " in grey and hide the finish button
        // even in a full room. With no requirements the button always shows, and its colours track
        // only fullness.
        SafeSet.SafeSetActive(finishButton.gameObject, totalRequirements == 0 || (isFull && remainingRequirements == totalRequirements));
        finishButtonImage.color = isFull ? GameConstants.Colors.OwnedGreen : Color.white;
        finishButtonLabel.color = isFull ? Color.white : Color.gray;

        RefreshNufCircle(false);

		// Check to see if current spawner is deleted. 
		ObjectSpawnerBehavior curSpawner = ChallengeManager.Instance.CurrentSpawner;
        // A room change may alter the furniture under a stacked spawner, so its surface filter is
        // rebuilt. The mCurrentFilter check matters because AddSurfaceSpawnerFilter writes to that
        // filter.
        if (mCurrentFilter != null && IsStackedItem(curSpawner))
        {
            AddSurfaceSpawnerFilter(curSpawner);
        }

        // A stacked spawner is deselected once its base spawner holds no furniture.
        if (curSpawner != null && curSpawner.baseSpawner != null && curSpawner.baseSpawner.FurnitureData == null)
        {
            ChallengeManager.Instance.SelectSpawner(null, true, false, false);
        }
    }

    /// <summary>
    /// Rebuilds the category filter for the newly selected spawner, replacing the previous
    /// category, and constrains item size. It reads room and challenge from ChallengeManager rather
    /// than the screen's own fields, and returns if either is missing.
    /// </summary>
    void HandleOnSpawnerSelected()
    {
        RoomData roomData = ChallengeManager.Instance.RoomData;
        ChallengeData challengeData = ChallengeManager.Instance.CurrentChallenge;
        if (roomData == null || challengeData == null)
            return;

        ObjectSpawnerBehavior spawner = ChallengeManager.Instance.CurrentSpawner;
        if (spawner != null)
        {
            searchBar.ClearCategory();

            mCurrentFilter = searchBar.AddSearchTerm(MaskData.Categories, spawner.category, false, spawner.categoryName, true);
            if (IsStackedItem(spawner))
            {
                Vector3 newSurfaceBox = AddSurfaceSpawnerFilter(spawner);
                searchBar.currentBoundingBox = newSurfaceBox;
                searchBar.RaiseOnChanged();
            }
            else
            {
                // Example: Spawnersize (2, 1, 3) scaled componentwise by SizeConstraint (1, 0.5,
                // 1) gives a box of (2, 0.5, 3). It is stored on the search bar, where
                // RefreshItemScroll uses it for each item's pass check.
                Vector3 tempBoundingBox = Vector3.Scale(spawner.Spawnersize, spawner.SizeConstraint);

                // For the Unowned.  We always want things to fit especially you only have masks.
                mCurrentFilter.SetBoundingBoxConstraint(boundingBoxUnownedGroup, tempBoundingBox);

                // Make sure we update the filter otherwise it will be false from the last set.
                searchBar.currentBoundingBox = tempBoundingBox;
                searchBar.RaiseOnChanged();
            }
            SendScrollToCurrentSelection();
        }

        // The instruction panel shows only when nothing is selected. RefreshNufCircle reads that
        // state, so it runs after this line.
        mInstructionPanel.SetActive(spawner == null);

        RefreshNufCircle(false);
    }


    /// <summary>
    /// Picks the scroll to move. The borrow panel's scroll is used when the selected spawner holds
    /// a borrowed item or, with nothing placed, when the panel is open; otherwise the furniture
    /// grid's is used. The target is the item's cell with the header height subtracted from y, else
    /// the SHOP header when nothing is owned, else the top. With the borrow panel open and no
    /// friend selected, it does nothing.
    /// </summary>
    void SendScrollToCurrentSelection(bool instant = false)
    {
        ObjectSpawnerBehavior spawner = ChallengeManager.Instance.CurrentSpawner;
        RoomData roomData = ChallengeManager.Instance.RoomData;
        Vector2 itemPos = Vector2.up;
        ScrollCell cell = null;
        UIScroll scroll = null;
            
        if(spawner != null && spawner.HasObject)
        {
            // Check to see if it's a borrow
            BorrowData borrow = roomData.GetBorrowData(spawner);
            if (borrow == null)
            {
                scroll = furnitureGrid;
                cell = furnitureGrid.FindCell(spawner.FurnitureData);
            }
            else
            {
                scroll = mBorrowPanel.uiScroll;
                cell = mBorrowPanel.uiScroll.FindCell(spawner.FurnitureData);
            }
        }
        else
        {
            if(mBorrowPanel.IsOpen)
            {
                scroll = mBorrowPanel.uiScroll;
                if (ChallengeManager.Instance.SelectedFriend == null)
                    return;
            }
            else
                scroll = furnitureGrid;
        }
        Vector2 headerPosUnOwned = Vector2.up;
        if(scroll == furnitureGrid && isNoneOwned && furnitureGrid.HeaderCount > 1)
            headerPosUnOwned = furnitureGrid.GetHeaderPosition(1);

        if (cell != null)
        {
            itemPos = cell.position;
            itemPos.y -= scroll.GetHeaderHeight();
        }
        else
        {
            itemPos = headerPosUnOwned;
        }

        if (instant)
        {
            scroll.SetPosition(itemPos);
        }
        else
        {
            // Currently we have to set position beyond the limit to kick an animation off on the grid view.
            scroll.SetPosition(headerPosUnOwned);
            scroll.ScrollToPositionAnimated(itemPos);
        }
    }

    public void OnSubmitButtonPressed()
    {
        ChallengeManager.Instance.ShowChallengeInfo(ChallengeManager.Instance.CurrentChallenge, false);
    }

    /// <summary>
    /// Turns a requirement rule into filters as one undoable step. Filter seeds are captured before
    /// and after, and all non-category terms are cleared first.
    /// </summary>
    void HandleOnRequirementButtonPressed(RuleData rule)
    {
        UndoService.FilterEvent filterEvent = new UndoService.FilterEvent { 
            FiltersStart = searchBar.GetSeedList()
        };

        searchBar.ClearAllButCategory();

        // need to clear all but category.
        //   loop through all the parameters in the rule.
        //     convert parameters into the filters/searchbar read for the string.
        bool setAny = true;
        bool filterChanged = false;
        foreach (RuleParameter param in rule.Parameters)
        {
            FilterGroup evaluator = RuleData.ConvertToFilterGroup(param.Evaluator);
            bool flip = RuleData.ShouldFilterBeInverted(rule);
            // A category parameter selects a free spawner of that category instead of adding a
            // search term, and turns off the SelectBestSpawner fallback. A spawner change marks
            // the undo event as automatic.
            if (evaluator == MaskData.Categories)
            {
                ObjectSpawnerBehavior spawner = RoomUtilities.FindFreeSpawner(mRoomData, spawn => { return ItemManager.CompareCategory(spawn.category, param.Value); });
                if (spawner != ChallengeManager.Instance.CurrentSpawner)
                {
                    ChallengeManager.Instance.SelectSpawner(spawner, false, true, true);
                    filterChanged = true;
                }
                setAny = false;
            }
            else
            {
                FilterValue valueComponent = ItemManager.GetFilterForKey(evaluator, param.Value);
                // Without a known filter value, the rule's own filter text labels the term.
                // Otherwise the value's name is used, prefixed with Not when the rule is inverted.
                if (valueComponent == null)
                {
                    searchBar.AddSearchTerm(evaluator, param.Value, flip, param.FilterText);
                }
                else
                {
					searchBar.AddSearchTerm(evaluator, param.Value, flip, flip ? "Not " + valueComponent.name : valueComponent.name);
                }
            }
        }

        // With no category parameter, the best spawner for the new filters is chosen, and a
        // changed selection likewise marks the undo event.
        if (setAny)
        {
            filterChanged = SelectBestSpawner();
        }

        filterEvent.SpecialHandling = filterChanged ? UndoService.Handling.AutomaticAction : UndoService.Handling.None;
        filterEvent.FiltersEnd = searchBar.GetSeedList();
        ChallengeManager.Instance.undoService.RegisterEvent(filterEvent);

        RefreshItemScroll();

    }

	/// <summary>
	/// Scores every spawner in random order by how many items match its category and bounding box,
	/// and selects the highest. An invalid category divides the score by 17 and an occupied spawner
	/// divides it by 4, both rounded up, with 1 added for the current spawner. Example: 34 matches,
	/// invalid, occupied and current gives ceil(34/17) = 2, ceil(2/4) = 1, then 1 + 1 = 2. Only a
	/// strictly higher score wins, so ties keep the earlier shuffled spawner and zero scores never
	/// replace the current one.
	/// </summary>
	public bool SelectBestSpawner()
    {
        List<ObjectSpawnerBehavior> spawnerList = mRoomData.Spawners.ToList();
        Util.Shuffle<ObjectSpawnerBehavior>(spawnerList);
        ObjectSpawnerBehavior tempSpawner = ChallengeManager.Instance.CurrentSpawner;
        int bestScore = 0;
        foreach (ObjectSpawnerBehavior spawner in spawnerList)
        {
            // Skip stacked spawners whose base spawner is empty.
            if ((spawner.baseSpawner != null && spawner.baseSpawner.FurnitureData == null))
                continue;

            // Each candidate overwrites the search bar's category term, so filteredDataList below
            // reflects only that spawner.
            searchBar.ClearCategory();
            // First see if this even has the required category.
            FilterButton button = searchBar.AddSearchTerm(MaskData.Categories, spawner.category, false, string.Empty, true);
            Vector3 tempBoundingBox = Vector3.Scale(spawner.Spawnersize, spawner.SizeConstraint);
            button.SetBoundingBoxConstraint(boundingBoxGroup, tempBoundingBox);

            int tempScore = searchBar.filteredDataList.Count;

            if (!ItemManager.Instance.isValidForRequirements(spawner.category))
                tempScore = Mathf.CeilToInt((float)tempScore / 17f);

            // the spawner is occupied.
            if (spawner.FurnitureData != null)
            {
                tempScore = Mathf.CeilToInt((float)tempScore / 4f);

                // This is the current spawner, so give it an extra biased bump.
                if (spawner == ChallengeManager.Instance.CurrentSpawner)
                {
                    tempScore++;
                }
            }
            
            // Always select something by default. If you have a clear spot you our temp spawner, with a bias
            // of 17 higher than invalid category score.
            if (tempScore > bestScore)
            {
                tempSpawner = spawner;
                bestScore = tempScore;
            }
        }

        // Returns whether the selection changed; the SelectSpawner flags differ between the
        // changed and unchanged cases.
        if (tempSpawner != ChallengeManager.Instance.CurrentSpawner)
        {
            ChallengeManager.Instance.SelectSpawner(tempSpawner, false, true, true);
            return true;
        }
        else
        {
            ChallengeManager.Instance.SelectSpawner(tempSpawner, false, false, false);
            return false;
        }
    }

    /// <summary>
    /// Rebuilds the grid as an OWNED section followed by a SHOP section. Owned items are taken from
    /// the front of the sorted list until the first item with a zero count, so the split relies on
    /// the sort placing owned items first. A placeholder row fills OWNED when the first item is
    /// unowned, and fills SHOP when every item is owned.
    /// </summary>
    public void RefreshItemScroll()
    {
		bool isValid = ChallengeManager.Instance.CurrentSpawner == null || ItemManager.Instance.isValidForRequirements(ChallengeManager.Instance.CurrentSpawner.category);

		// Non-category filter buttons dim to half alpha when the selected spawner's category is
		// not valid for requirements.
		if (!isValid)
        {
            searchBar.SetNonCategoryFilterButtonsAlpha(0.5f, true);
        }
        else
        {
            searchBar.SetNonCategoryFilterButtonsAlpha(1.0f, false);
        }

		searchBar.sourceList = null;

        List<FurnitureData> filterList = searchBar.filteredDataList;

        furnitureGrid.Clear(false);

        // Each item's bounding-box pass check is updated against the search bar's current box
        // before sorting and layout.
        foreach(FurnitureData data in filterList)
        {
            data.UpdateBoundingBoxPassCheck(searchBar.currentBoundingBox);
        }

		if (filterList.Count >= 1)
		{
            filterList.Sort(ChallengeManager.Instance.sortingFunc);

            // NUF challenges get no OWNED header or its placeholder, but still get the SHOP
            // header.
            if (!isNuf)
            {
                furnitureGrid.AddHeader("OWNED");

                if (UserManager.GetItemCount(filterList[0].id) <= 0)
                {
                    furnitureGrid.AddLayout(null, noItemsOwnedPrefab);
                }
            }

			int i = 0;
			foreach (FurnitureData data in filterList)
			{
                if (UserManager.GetItemCount(data.id) <= 0)
				{
					break;
				}

				furnitureGrid.AddLayout(data, furnitureItemPrefab);

                i++;
            }


            // Example: a sorted list of [owned, owned, unowned] gives i = 2, isNoneOwned false,
            // and the unowned item under SHOP. A list of [owned, owned] gives i = 2 = count, so
            // SHOP shows the placeholder.
            isNoneOwned = i == 0;
            furnitureGrid.AddHeader("SHOP");
            if (!isNoneOwned && i >= filterList.Count)
            {
                furnitureGrid.AddLayout(null, noItemsOwnedPrefab);
            }
            for (; i < filterList.Count; i++)
            {
                furnitureGrid.AddLayout(filterList[i], furnitureItemPrefab);
            }


			furnitureGrid.Refresh();
            filterEmptyText.gameObject.SetActive(false);
            SendScrollToCurrentSelection(true);
		}
		else
		{
            // An empty result dims the filter buttons to 0.6 only when the category is valid,
            // leaving the 0.5 dim otherwise, and shows just the placeholder row.
            if(isValid)
                searchBar.SetNonCategoryFilterButtonsAlpha(0.6f);

			furnitureGrid.AddLayout(null, noItemsOwnedPrefab);
		}
	}

	/// <summary>
	/// Clearing the material draws the texture with the UI default material.
	/// </summary>
	public void SetScreenCap(Texture myTexture)
	{
		screenCap.gameObject.SetActive(true);
		screenCap.SetTexture(myTexture);
		screenCap.material = null;
	}

	public void SetScreenCaptureCombine(Texture pendingTexture, Texture realTexture)
	{
		screenCap.gameObject.SetActive(true);
		SetScreenCap(realTexture);
	}

    /// <summary>
    /// On means hide, so the icons fade out.
    /// </summary>
    public void OnIconVisibilityToggleChanged(bool b)
    {
        if (b)
        {
            decorIconContainer.GetComponent<FadeActiveDecorIconsOnly>().FadeOut();
        }
        else
        {
            decorIconContainer.GetComponent<FadeActiveDecorIconsOnly>().FadeIn();
        }
    }

	public Texture GetScreenCap()
	{
		return screenCap.texture;
	}

	public void ClearScreenCap()
	{
		screenCap.gameObject.SetActive(false);
	}

    /// <summary>
    /// CancelWith ties the coroutine to this screen's object.
    /// </summary>
    public void PlaySpawnAnimation()
    {
        Timing.RunCoroutine(_PlaySpawnAnimations().CancelWith(gameObject));
    }

    /// <summary>
    /// Icons spawn one at a time in random order, 0.1 seconds apart, so ten shown spawners take
    /// about one second. firstViewing is cleared only after the last icon. Disabled spawners are
    /// included only while the tweaker tool is on, matching the icons SetData shows.
    /// </summary>
    IEnumerator<float> _PlaySpawnAnimations()
    {
        List<DecorIcon> shuffleIcons = new List<DecorIcon>();
        foreach (ObjectSpawnerBehavior spawner in mRoomData.Items.Keys)
        {
            //only show not disabled spawner
            if (!spawner.IsDisabled)
            {
                shuffleIcons.Add(spawner.decorIcon);
            }
            else if (ChallengeManager.Instance.enableSpawnerTweakerTool)
            {
                shuffleIcons.Add(spawner.decorIcon);
            }
        }

        Util.Shuffle<DecorIcon>(shuffleIcons);

        for (int i = 0; i < shuffleIcons.Count; ++i)
        {
            DecorIcon icon = shuffleIcons[i];
            icon.spawned = true;
            icon.SpawnIcon();
            yield return Timing.WaitForSeconds(0.1f);
        }

        firstViewing = false;
    }

    /// <summary>
    /// Example: a 1080 by 1920 canvas with imageRatio 1 gives a 1080 square capture and a selection
    /// panel 1920 - 90 - 1080 = 750 high. The cell-size cache is reset and the column count chosen
    /// here, and GetCellSize recomputes from both on its next call.
    /// </summary>
    void OnRectTransformDimensionsChange ()
	{
		// Force a recalculation of the cached cell size
		cachedCellSize = Vector2.zero;

		Vector3 pos = screenCap.rectTransform.anchoredPosition;
		float screenCrop = CanvasLayers.imageCrop;
        screenCrop -= 90; // Space for the top panel
		pos.y = screenCrop;
		screenCap.rectTransform.anchoredPosition = pos;
		int capSize = Mathf.CeilToInt(CanvasLayers.Rect.width);
		screenCap.rectTransform.sizeDelta = new Vector2(capSize, capSize);

		Rect rect = CanvasLayers.Rect;
        rect.height -= 90; // Space for the top panel
        rect.height -= capSize * CanvasLayers.imageRatio;
		mSelectionPanel.sizeDelta = new Vector2(mSelectionPanel.sizeDelta.x, rect.height);

        gridCount = (Engine.device != null && Engine.device.isTablet()) ? 5 : 3;
    }

	public void DeselectSpawner(){ChallengeManager.Instance.SelectSpawner(null, true, true, false);} 

	/// <summary>
	/// Clears every filter except the category as a single undo event, with before and after seed
	/// lists.
	/// </summary>
	public void ClearFilters()
    {
        UndoService.FilterEvent filterEvent = new UndoService.FilterEvent { FiltersStart = searchBar.GetSeedList() };
        searchBar.ClearAllButCategory(true);
        filterEvent.FiltersEnd = searchBar.GetSeedList();
        ChallengeManager.Instance.undoService.RegisterEvent(filterEvent);
    }

    /// <summary>
    /// Comparer for furniture lists in which owned items come first. Among owned items, those
    /// fitting the bounding box come first, then non-archived ones, then lower required levels.
    /// Remaining ties go to Specialty items first, then level order, then newest store start date,
    /// then ascending id.
    /// </summary>
    public static int ChallengeSort(FurnitureData a, FurnitureData b)
    {
        // All owned before unowned.
        if (UserManager.ItemIsOwned(a))
        {
            if (!UserManager.ItemIsOwned(b))
            {
                return -1; // Keep 'a' toward front.
            }
            else
            {
                if (a.fitsInsideBoundingBox && !b.fitsInsideBoundingBox)
                    return -1;

                if (!a.fitsInsideBoundingBox && b.fitsInsideBoundingBox)
                    return 1;

                // Archived items after
                bool aArchived = a.storeEndTime > 0 && a.storeEndTime < CSTime.Now;
                bool bArchived = b.storeEndTime > 0 && b.storeEndTime < CSTime.Now;

                if (aArchived && !bArchived)
                {
                    return 1;
                }
                else if (!aArchived && bArchived)
                {
                    return -1;
                }

                // LowToHigh by Required Level
                if (a.requiredLevel != b.requiredLevel)
                {
                    return a.requiredLevel - b.requiredLevel;
                }

            }
        }
        else
        {
            if (!UserManager.ItemIsOwned(a) && UserManager.ItemIsOwned(b))
            {
                return 1; // Keep 'a' toward end.
            }
        }

        if (a.contentStatus == "Specialty" && b.contentStatus != "Specialty")
        {
            return -1;
        }
        else if (a.contentStatus != "Specialty" && b.contentStatus == "Specialty")
        {
            return 1;
        }


        // Unlocked items precede locked ones; unlocked items run from the highest level down and
        // locked ones from the lowest up. Example: with user level 10 and levels 5, 8, 12 and 15,
        // the order is 8, 5, 12, 15.
        if (a.requiredLevel != b.requiredLevel)
        {
            // Sorting unlocked items first.
            if (a.requiredLevel <= UserManager.MyProfile.userLevel)
            {
                if (b.requiredLevel <= UserManager.MyProfile.userLevel)
                {
                    return b.requiredLevel - a.requiredLevel;
                }
                else
                {
                    return a.requiredLevel - b.requiredLevel;
                }
            }
            else
            {
                return a.requiredLevel - b.requiredLevel;
            }
        }

        // Items with the same start date sort by ascending id; otherwise the later start date
        // comes first.
        if (a.storeStartDate == b.storeStartDate)
        {
            // a - b = ascending
            return a.id - b.id;
        }
        else
        {
            return b.storeStartDate.CompareTo(a.storeStartDate);
        }
    }

    /// <summary>
    /// A spawner counts as stacked only when it sits on a base spawner that currently holds
    /// furniture.
    /// </summary>
    private bool IsStackedItem(ObjectSpawnerBehavior spawner)
    {
        return spawner != null && spawner.baseSpawner != null && spawner.baseSpawner.FurnitureData != null;
    }

    /// <summary>
    /// Creates a bounding box filter around the surface that can be collided with.
    /// This is used to ensure stackable items properly fit on their parent.
    /// </summary>
    /// <param name="spawner">The spawner currently selected.</param>
    /// <returns>A boundingBox overestimating the movable area for the spawner.</returns>
    private Vector3 AddSurfaceSpawnerFilter(ObjectSpawnerBehavior spawner)
    {
        // Example: a base collision surface of (4, 0.1, 2), spawner height 1.5 and
        // SizeConstraint.y 0.8 give a box of (4, 1.2, 2). Only the height is scaled.
        Vector3 surfaceBox = spawner.baseSpawner.FurnitureData.GetCollisionSurface();
        // Stackable items are assumed to move up and down in size not down and up. Meaning as you go up
        // the object will be longer and taller, if it's going down it will be shorter but you get find to keep
        // going forward.
        //
        // Do not constrain the boxGroup to stackable constraints like height.
        surfaceBox.y = spawner.Spawnersize.y;

        // Constrain to the Height.
        Vector3 tempBoundingBox = Vector3.Scale(surfaceBox, new Vector3(1, spawner.SizeConstraint.y, 1));
        mCurrentFilter.SetBoundingBoxConstraint(boundingBoxUnownedGroup, tempBoundingBox);
        return tempBoundingBox;
    }

    /// <summary>
    /// The finish circle shows only for a completed NUF room with showNufCircle set. The search
    /// button, instruction panel and dropdown done button must all be hidden. When shown, it is
    /// placed over the finish button.
    /// </summary>
    public void RefreshNufCircle(bool searchButtonVisible)
    {
        ChallengeManager challengeManager = ChallengeManager.Instance;
        
        bool show = showNufCircle
            && challengeManager.CurrentChallenge != null
            && challengeManager.CurrentChallenge.IsChallengeNUF()
            && !searchButtonVisible
            && challengeManager.RoomData.IsComplete
            && !mInstructionPanel.activeSelf
            && !searchBar.dropdown.doneButton.gameObject.activeSelf;

        NUFFinishCircle.SetActive(show);
        if (show)
            NUFFinishCircle.transform.position = finishButton.transform.position;
    }

    /// <summary>
    /// _CheckTime calls this every tick once time runs out, so early returns only postpone it. A
    /// pending submission, a non-empty popup queue or any current popup other than the challenge
    /// info popup defers the expiry popup; the challenge info popup itself is dismissed. Closing
    /// the queued popup sends the player to ChallengeFeedScreen and clears its close callback, so
    /// the transition runs once.
    /// </summary>
    private void HandleTimeExpired()
    {
        if (ChallengeManager.Instance.SubmissionPending)
        {
            return;
        }

        if(PopupManager.Instance.CurrentPopup != null)
        {
            if (PopupManager.Instance.CurrentPopup.name == "ChallengeInfoPopup")
            {
                PopupManager.Instance.DismissPopup();
            }
            else
            {
                return;
            }
        }

        if (PopupManager.Instance.QueueCount > 0)
            return;

        GenericPopup.Message message = new GenericPopup.Message
        {
            title = "CHALLENGE CLOSED",
            text = string.Format("Sorry, but the time to\nenter {0}\n has expired.", mCurrentChallenge.Title),
            boldText = string.Empty,
            buttonDatas = new GenericButton.Data[] {
                                                    new GenericButton.Data("CONTINUE \uE005", () =>
                                                    {
                                                        PopupManager.Instance.DismissPopup();
                                                    })
                                                }
        };

        PopupManager.Instance.QueuePopup("GenericPopup", (PopupBase popupBase) =>
        {
            GenericPopup popup = popupBase as GenericPopup;
            popup.OnCloseFinished = () =>
            {
                ScreenManager.Instance.Transition("ChallengeFeedScreen");
                popup.OnCloseFinished = null;
            };
            popup.SetData(message);
        });
    }

    /// <summary>
    /// Example: canvas width 1080, grid padding of 20 left and right, spacing 10 and 3 columns give
    /// (1080 - 20 - 20 - 10) / 3 ≈ 343.3 wide. A 200 by 260 prefab then scales by about 1.717 to a
    /// height of floor(446.3) = 446. Width keeps its fraction; only height is floored.
    /// </summary>
    public Vector2 GetCellSize()
    {
        if (cachedCellSize != Vector2.zero)
            return cachedCellSize;

        // Calculate and cache the cell size
        Vector2 originalCell = furnitureItemPrefab.GetComponent<RectTransform>().rect.size;
        float scrollWidth = Mathf.FloorToInt(CanvasLayers.Rect.width);
        cachedCellSize.x = (scrollWidth - furnitureGrid.left - furnitureGrid.right - furnitureGrid.spacing) / gridCount;
        float baseToWidth = cachedCellSize.x / originalCell.x;
        cachedCellSize.y = Mathf.FloorToInt((originalCell.y * baseToWidth));

        return cachedCellSize;
    }

    /// <summary>
    /// The selector indicator follows the header at the grid's current position. It is not moved
    /// while the grid animates, so animated scrolls do not drag it along.
    /// </summary>
    public void HandleOnScrollChanged(Vector2 pos)
    {
        if (selector != null)
        {
            int headerIndex = furnitureGrid.HeaderController.CurrentHeaderIndex;
            headerIndex = Mathf.Clamp(headerIndex, 0, furnitureGrid.HeaderCount);

            if(!furnitureGrid.IsAnimating)
                selector.MoveIndicator(headerIndex);
        }
    }

    /// <summary>
    /// Header 0 is OWNED and header 1 is SHOP, in the order RefreshItemScroll adds them outside NUF
    /// challenges.
    /// </summary>
    public void SnapToOwned()
    {
        furnitureGrid.ScrollToPositionAnimated(furnitureGrid.GetHeaderPosition(0));
    }

    public void SnapToShop()
    {
        furnitureGrid.ScrollToPositionAnimated(furnitureGrid.GetHeaderPosition(1));
    }

    /// <summary>
    /// The tool is created once under the icon container and is re-initialized with the undo
    /// panel's transform on each call.
    /// </summary>
    public void CreateSpawnerTool()
    {
        if (spawnerTool == null)
        {
            spawnerTool = SpawnerTool.CreateSpawnerTool(decorIconContainer);
        }

        spawnerTool.Init(undoPanel.gameObject.transform);
    }

    /// <summary>
    /// Only the tool's two save buttons are hidden; the tool object itself stays.
    /// </summary>
    public void DisableSpawnerTool()
    {
        if (spawnerTool == null) return;
        SafeSet.SafeSetActive(spawnerTool.saveToCMSButton.gameObject, false);
        SafeSet.SafeSetActive(spawnerTool.saveLocallyButton.gameObject, false);
    }
}
