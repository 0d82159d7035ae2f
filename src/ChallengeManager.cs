/*
 * Runs the room-design challenge session as a single shared instance: it loads a challenge's
 * level, wraps the scene in a RoomData and hands that to the design screen. It then tracks the
 * selected spawner, item, friend and category, and announces each change through static events.
 * Each selection change can be recorded in the undo service. It also routes item purchases,
 * borrowing and item rewards into the room's preview and confirmed items, and submits finished
 * designs as a cost transaction. Awake must run first to set Instance and load the challenge and
 * rule lists. Most selection and submission methods expect a challenge to have been entered, so
 * that mRoomData is set.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using com.dalvalin.space;

public class ChallengeManager : MonoBehaviour
{
    /// <summary>
    /// Replaced in Awake by LoadData with the game data's own list, so this empty list only exists
    /// until then.
    /// </summary>
    public List<ChallengeData> challengeList = new List<ChallengeData>();
    public List<RuleData> ruleList = new List<RuleData>();
    /// <summary>
    /// Every selection change with registerWithUndo set adds a SelectionEvent here; events marked
    /// AutomaticAction are grouped with the following one when undone.
    /// </summary>
    public UndoService undoService = new UndoService();
    public bool limitPreviews = true;
    /// <summary>
    /// Set by the debug slider as its value times ten; the slider's initial 0.2 gives 2, which
    /// matches this default.
    /// </summary>
    public float maxPreviews = 2;

    /// <summary>
    /// Assigned by the first manager to run Awake; later duplicates leave it untouched, and
    /// OnDestroy clears it only from that same instance.
    /// </summary>
    public static ChallengeManager Instance;

    /// <summary>
    /// Static so the static IsChallengeAvailable overloads can read it; when true, every challenge
    /// counts as available regardless of end time or prior entry.
    /// </summary>
    private static bool showAllChallengesLive = false;

    public static event Action OnFriendSelected;

    /// <summary>
    /// Each Raise helper checks for null because invoking an event with no subscribers would throw
    /// a NullReferenceException.
    /// </summary>
    private void RaiseOnFriendSelected()
    {
        if (OnFriendSelected != null)
        {
            OnFriendSelected();
        }
    }

    public static event Action OnSpawnerSelected;

    private void RaiseOnSpawnerSelected()
    {
        if (OnSpawnerSelected != null)
        {
            OnSpawnerSelected();
        }
    }

    public static event Action OnRoomDataChanged;

    /// <summary>
    /// Subscribed to mRoomData.OnDataChanged when a level loads, so every room edit notifies
    /// listeners first and then re-evaluates the challenge notification.
    /// </summary>
    private void RaiseOnRoomDataChanged()
    {
        if (OnRoomDataChanged != null)
        {
            OnRoomDataChanged();
        }
        CheckToScheduleNotification();
    }

    public static event Action OnCategoryChanged;

    private void RaiseOnCategoryChanged()
    {
        if (OnCategoryChanged != null)
        {
            OnCategoryChanged();
        }
    }

    public static event Action<FurnitureData> OnScrollItemSelected;

    /// <summary>
    /// Sends the current mSelectedItem, so SetSelected assigns the field before raising this.
    /// </summary>
    private void RaiseOnScrollItemSelected()
    {
        if (OnScrollItemSelected != null)
        {
            OnScrollItemSelected(mSelectedItem);
        }
    }

    public static event Action<RuleData> OnRequirementButtonPressed;

    /// <summary>
    /// Public and static so item UI can raise it with no reference to the manager.
    /// </summary>
    public static void RaiseOnRequirementButtonPressed(RuleData ruleData)
    {
        if (OnRequirementButtonPressed != null)
        {
            OnRequirementButtonPressed(ruleData);
        }
    }

    FurnitureData mSelectedItem;
    public FurnitureData SelectedItem { get { return mSelectedItem; } }

    ObjectSpawnerBehavior mCurrentSpawner;
    public ObjectSpawnerBehavior CurrentSpawner { get { return mCurrentSpawner; } }

    
    ChallengeData mCurrentChallenge;
    public ChallengeData CurrentChallenge { get { return mCurrentChallenge; } }

    /// <summary>
    /// Holds the challenge whose level is loading; the load callback ignores results for any other
    /// challenge, so a newer TryEnterChallenge call supersedes an older one still in flight.
    /// </summary>
    ChallengeData mPendingChallenge;
    

    RoomData mRoomData;
    public RoomData RoomData { get { return mRoomData; } }

    ChallengeManager challengeManager;

    /// <summary>
    /// Zero stands for all categories; SelectSpawner resets to it after a double-tap removal.
    /// </summary>
    long mCurrentCategory = 0; // default to all categories 
    public long CurrentCatergory { get { return mCurrentCategory; } }

    public static bool ChallengeIsActive
    {
        get
        {
            // Compares the exact runtime type, so a subclass of RoomDesignScreen being open would
            // not count.
            return Instance != null && Instance.mRoomData != null
                && ScreenManager.Instance.OpenScreen.GetType() == typeof(RoomDesignScreen);
        }
    }


    /// <summary>
    /// Returns the shared game data dictionary itself; GotoChallenge writes placeholder entries
    /// into it.
    /// </summary>
    public Dictionary<int, ChallengeData> challengeDict { get { return Engine.GameData.challengeDict; } }

    private bool submissionPending = false;
    public bool SubmissionPending
    {
        set { submissionPending = value; }
        get { return submissionPending; }
    }

    /// <summary>
    /// True from TryEnterChallenge until BeginChallenge's delayed transition runs, a load fails, or
    /// AbandonChallenge is called.
    /// </summary>
    public bool ChallengeLoading { get { return mPendingChallenge != null; } }

    public bool SpawnerLoading
    {
        get {
            // A spawner counts as loading when it has furniture assigned but no spawned object
            // yet; no room or no spawners means nothing is loading.
            bool rtn = false;
            if (mRoomData != null && mRoomData.Spawners != null) {
                
                foreach (ObjectSpawnerBehavior spawner in mRoomData.Spawners)
                {
                    if (spawner.FurnitureData != null && spawner.SpawnedObject == null)
                        {
                        rtn = true;
                        break;
                    }
                }
            }

            // Reading this property has a side effect: once nothing is loading, it runs
            // SpawnerLoadFinishAction once and clears it, so callers poll this to fire the action.
            if (!rtn && SpawnerLoadFinishAction != null) {
                SpawnerLoadFinishAction();
                SpawnerLoadFinishAction = null;
            }
            return rtn;
        }
    }

    RoomDesignScreen screen;
 
    public SearchBar searchBar;

    UserData mSelectedFriend = null;
    public UserData SelectedFriend { get { return mSelectedFriend; } }
    
    public FurnitureItemButton otherButton;

    /// <summary>
    /// One-shot action consumed by the SpawnerLoading getter the first time it finds every spawner
    /// loaded.
    /// </summary>
    public System.Action SpawnerLoadFinishAction;

    public bool showSize = false;
    public bool disableChallengeExpiration = false;
    public bool enableSpawnerTweakerTool = false;

    public int filterPressCount = 0;
    public bool IsSelectedSpawnerBorrowed
    {
        // Requires mRoomData to be loaded; IsBorrowed checks the instance and spawner before
        // reading this.
        get{ return mRoomData.IsBorrowItem(mCurrentSpawner); }
    }

    public Dictionary <int, List<SpawnerToolData>> spawnerToolDict = new Dictionary<int, List<SpawnerToolData>>();

    public List<Dictionary <string, object>> spawnerDataDict = new List<Dictionary <string, object>>();

    // Challenge feed sorting
    public Comparison<FurnitureData> sortingFunc = RoomDesignScreen.ChallengeSort;

    #region DEBUG

    /// <summary>
    /// Debug view: adds one spawner_cube child per spawner, or destroys the existing ones, then
    /// schedules a capture with delay 2.
    /// </summary>
    public void ToggleSpawnersFaces(bool enable)
    {
        if (CurrentChallenge == null || RoomData == null)
        {
            Debug.LogWarning("No challenge loaded!");
            return;
        }

        if (enable)
        {
            foreach (ObjectSpawnerBehavior spawner in RoomData.Spawners)
        {
                // Looking the cube up by name first keeps repeated toggles from stacking more than
                // one cube on a spawner.
                if (spawner.transform.Find("spawner_cube") == null)
                {
                    Util.AddChild(spawner.transform, Resources.Load<GameObject>("World/Prefabs/Environment/spawner_cube"));
                }
            }
        }
        else
        {
            foreach (ObjectSpawnerBehavior spawner in RoomData.Spawners)
            {
                if (spawner.transform.Find("spawner_cube") != null)
                {
                    Destroy(spawner.transform.Find("spawner_cube").gameObject);
                }
            }
        }

        ImageEffectExporter.CaptureWithDelay(2);
    }

    /// <summary>
    /// Keyed by furniture id, so only one purchase per item can be pending; Dictionary.Add throws
    /// ArgumentException if that id is already present.
    /// </summary>
    Dictionary<int, Transaction> purchasesPending = new Dictionary<int, Transaction>();

    #endregion

    void Awake()
    {
        // A duplicate returns before registering debug controls or subscribing to rewards, so only
        // the first instance does either.
        if (Instance != null)
        {
            Debug.LogError("DUPLICATE MANAGER ERROR " + this);
            return;
        }
        Instance = this;

        DebugOverlay.AddToggle("Challenges", "Limit Previews", (b) => { limitPreviews = b; }, () => { return limitPreviews; });
        DebugOverlay.AddSlider("Challenges", "maxPreviews", (f) => { maxPreviews = f * 10; }, 2.0f / 10f);
        
        DebugOverlay.AddToggle("Challenges", "All Challenges Live", (b) => { showAllChallengesLive = b; }, () => { return showAllChallengesLive; });

        DebugOverlay.AddButton("Challenges", "Shuffle", () =>
        {
            if (ScreenManager.Instance.OpenScreen.name == "RoomDesignScreen")
                mRoomData.Shuffle();
        });
  
        // Both commands turn on disableChallengeExpiration before loading, so a debug-loaded
        // challenge is not held to its end time by code that reads the flag.
        DebugOverlay.AddCommand("c", (s) => { disableChallengeExpiration = true; GotoChallenge(s); });
        DebugOverlay.AddCommand("rr", (s) => { disableChallengeExpiration = true; GotoRoomRender(s); });

        DebugOverlay.AddCommand("i", (s) => { SpawnItem(s); });

        
        DebugOverlay.AddToggle("Challenges", "Show Spawner Faces", (b) => { ToggleSpawnersFaces(b); }, () => { return false; });

        if (WebServiceManager.Backend != WebServiceBackend.Live)
        {
            DebugOverlay.AddToggle("Challenges", "Enable Spawner Tweaker", (b) => { enableSpawnerTweakerTool = b; }, () => { return enableSpawnerTweakerTool; });
        }

        DebugOverlay.AddButton("Challenges","ShowChallengePopup", () =>
            {
                PopupManager.Instance.QueuePopup("SubmitPopup", (popup) =>
                    {
                        popup.SetData(CurrentChallenge);
                    });
            });

        DebugOverlay.AddButton("Sort by Size", () =>
        {
            showSize = true;
              
            if (screen == null)
                screen = ScreenManager.Instance.GetScreen("RoomDesignScreen").GetComponent<RoomDesignScreen>();

            // Instance is this object here, because the button only exists after Awake assigned
            // it.
            Instance.sortingFunc = sortByVolume;

            if (mCurrentChallenge != null)
                screen.RefreshItemScroll();
        });

        // Challenge End Date Override 
        DebugOverlay.AddButton("Challenges", "Offset Day +", () =>
        {
            CSTime.DaysOffset += 1;
            // Day and minute buttons alike persist CSTime.TimeOffset, in seconds, under the
            // TimeOffset key; the minute buttons shift it by 60.
            PlayerPrefs.SetInt("TimeOffset", CSTime.TimeOffset);
            Debug.Log("Seconds offset: " + CSTime.TimeOffset);
        });

        DebugOverlay.AddButton("Challenges", "Offset Day -", () =>
        {
            CSTime.DaysOffset -= 1;
            PlayerPrefs.SetInt("TimeOffset", CSTime.TimeOffset);
            Debug.Log("Seconds offset: " + CSTime.TimeOffset);
        });

        // Challenge End Date Override 
        DebugOverlay.AddButton("Challenges", "Offset Minute +", () =>
        {
            CSTime.TimeOffset += 60;
            PlayerPrefs.SetInt("TimeOffset", CSTime.TimeOffset);
            Debug.Log("Seconds offset: " + CSTime.TimeOffset);
        });

        DebugOverlay.AddButton("Challenges", "Offset Minute -", () =>
        {
            CSTime.TimeOffset -= 60;
            PlayerPrefs.SetInt("TimeOffset", CSTime.TimeOffset);
            Debug.Log("Seconds offset: " + CSTime.TimeOffset);
        });

        DebugOverlay.AddToggle("Challenges", "Spawner Animation", (b) => 
        {
            int spawnerAnimationVal = 0;
            if (b)
                spawnerAnimationVal = 1;
            // Stored as 1 or 0; the getter below treats a missing key as enabled.
            PlayerPrefs.SetInt("SpawnerAnimation", spawnerAnimationVal);
        }, 
        () => {
            if (PlayerPrefs.HasKey("SpawnerAnimation"))
            {
                int spawnerAnimationVal = PlayerPrefs.GetInt("SpawnerAnimation");

                if (spawnerAnimationVal == 0)
                    return false;

                return true;
            }

            return true;
        });

        // A saved OverrideUndo value wins over the FEATURE_UNDO config flag; "Clear Override"
        // deletes the key so the config applies again.
        DebugOverlay.AddToggle("Debug", "Show Undo", (b) =>
        {
            PlayerPrefs.SetInt("OverrideUndo", b ? 1 : 0);
        }, () =>
        {
            if (PlayerPrefs.HasKey("OverrideUndo"))
            {
                return PlayerPrefs.GetInt("OverrideUndo") == 1;
            }
            return Util.GetBool(Engine.GameData.config, "FEATURE_UNDO");
        });

        DebugOverlay.AddButton("Debug", "Clear Override", () =>
        {
            PlayerPrefs.DeleteKey("OverrideUndo");
        });

        // Loaded after the debug controls are registered and before the counters below are read.
        LoadData();
        
        // On the Live backend the tweaker is forced off even if it was set in the inspector.
        if (WebServiceManager.Backend == WebServiceBackend.Live)
        {
            enableSpawnerTweakerTool = false;
        }
        // Restores the submission count saved after each successful submission; with no saved key
        // PlayerPrefs returns 0.
        challengesWithoutVoting = PlayerPrefs.GetInt(GameConstants.PlayerPrefKeys.ChallengesWithoutVoting);
        votingReminder = Util.GetInt(Engine.GameData.config, "VOTING_REMINDER");
        // A missing or zero VOTING_REMINDER config value falls back to 35 submissions between
        // reminders.
        votingReminder = (votingReminder == 0 ? 35 : votingReminder);

        // Removed again in OnDestroy; the handler confirms previewed items once the player is
        // rewarded them.
        UserManager.OnRewarded += OnRewardedHandler;
    }

    /// <summary>
    /// Sorts owned items before unowned ones, then larger volumes first.
    /// </summary>
    int sortByVolume(FurnitureData a, FurnitureData b)
    {
        // Put unowned items in the back
        if (!UserManager.ItemIsOwned(a) && UserManager.ItemIsOwned(b))
            return 1;
        else if (UserManager.ItemIsOwned(a) && !UserManager.ItemIsOwned(b))
            return -1;

        float aBounds = GetFurnitureDataBySize(a);
        float bBounds = GetFurnitureDataBySize(b);

		// The difference is rounded away from zero, so small volume gaps still give a nonzero
		// order: a=1.2 and b=1.5 give 0.3, CeilToInt makes 1, and a sorts after b; 0.3 the other
		// way gives -1; equal volumes give 0.
		float compared = (bBounds - aBounds);

		return compared > 0 ? Mathf.CeilToInt(compared) : Mathf.FloorToInt(compared);
    }

    void OnDestroy()
    {
        // A duplicate manager being destroyed must not wipe the events or Instance that belong to
        // the live one.
        if (Instance != this)
            return;

        // Static events outlive this object, so they are cleared here to drop every subscriber.
        OnSpawnerSelected = null;
        OnRoomDataChanged = null;
        OnCategoryChanged = null;
        OnScrollItemSelected = null;
        OnRequirementButtonPressed = null;

        Instance = null;

        UserManager.OnRewarded -= OnRewardedHandler;
    }

    /// <summary>
    /// Takes references to the game data lists rather than copies.
    /// </summary>
    public void LoadData()
    {
        challengeList = Engine.GameData.challenges;
        ruleList = Engine.GameData.rules;
    }

    public void ShowChallengeInfo(ChallengeData challenge, bool fromSelection)
    {
        PopupManager.Instance.QueuePopup("ChallengeInfoPopup", (popup) =>
        {
            ChallengeInfoPopup challengePopup = popup as ChallengeInfoPopup;
            challengePopup.SetData(challenge, fromSelection);
        });
    }

    /// <summary>
    /// Enters a challenge: re-entering the current one skips loading, otherwise the old room is
    /// torn down and the new level is loaded asynchronously by id, or from Resources when a name is
    /// given.
    /// </summary>
    public void TryEnterChallenge(ChallengeData challenge, string challengeName = "", bool isMayaLevel = false, Action onSuccess = null)
    {

        // Clean up image effect
        if (Engine.game.GetMainCamera())
        {
            // Any leftover captured image from a previous session is cleared before a new load or
            // transition starts.
            ImageEffectExporter imageEffectExporter = Engine.game.GetImageEffectExporter();
            imageEffectExporter.ClearCapture();
        }

        // The level is already loaded, so only the screen transition is needed.
        if (mCurrentChallenge == challenge)
        {
            BeginChallenge(challenge);
            return;
        }

        mPendingChallenge = challenge;

        // Unsubscribes before mRoomData is replaced, so the old room can no longer raise
        // RaiseOnRoomDataChanged.
        if (mRoomData != null)
        {
            mRoomData.Clear();
            mRoomData.OnDataChanged -= RaiseOnRoomDataChanged;
        }
        Engine.world.UnloadLevel();

        Action<LevelObject> loadCallback = (LevelObject obj) =>
            {
                if (obj != null)
                {
                    // Stale result: a later TryEnterChallenge call or AbandonChallenge changed
                    // mPendingChallenge, so this level is dropped.
                    if (challenge != this.mPendingChallenge)
                        return;
                    
                    SceneData data = Engine.world.LoadLevel(obj);
                    if (data.success)
                    {
                        // Past the stale check, the pending challenge is this same challenge.
                        this.mCurrentChallenge = this.mPendingChallenge;
                        
                        // Lighting, room data and spawner overrides are set before BeginChallenge
                        // schedules the screen transition.
                        LoadDeviceLightSettings(this.mCurrentChallenge);
                        
                        this.mRoomData = new RoomData(data);
                        // Needs mCurrentChallenge already set, since the overrides are looked up
                        // by its id.
                        this.OverrideRoomDataWithCMSData();
                        
                        this.mRoomData.OnDataChanged += RaiseOnRoomDataChanged;

                        BeginChallenge(challenge);
                    }
                    else
                    {
                        // A failed scene load leaves no current challenge, and clearing pending
                        // makes ChallengeLoading false.
                        ClearChallenge();
                        this.mPendingChallenge = null;
                    }

                    // Only challenges loaded by id through the asset manager update the world
                    // cache.
                    if (challengeName == string.Empty)
                    {
                        Engine.world.Cache.SetChallengeData(challenge);
                        Engine.world.Cache.UnloadChallenge(); 
                    }

                    // Runs whenever a current level object arrived, whether or not LoadLevel
                    // succeeded; GotoRoomRender uses it to restore the render fields it changed.
                    if (onSuccess != null)
                        onSuccess();

                } else
                {
                    Engine.log.Log("Enter level failed!", LogLevel.FATAL, LogModule.GAME);
                    // Only clears pending if no newer challenge has taken its place.
                    if (challenge == this.mPendingChallenge)
                        this.mPendingChallenge = null;
                    PopupManager.Instance.DismissPopup();
                }
            };

        // If you pass in a string, load a resource with that name
        // This used to support loading a local level with a certain profile.  We no longer do
        // this but it is useful to support for debugging local levels.
        if (challengeName == string.Empty)
            AssetManager.LoadChallenge<LevelObject>(challenge.Id, loadCallback);
        else
        {
            // Named loads come from Resources and run synchronously, so the callback completes
            // before TryEnterChallenge returns.
            Engine.device.ForceLoadInMaxRes();
            LoadChallenge(challengeName, loadCallback);
        }
    }
    public void BeginChallenge(ChallengeData challenge)
    {
        // After a capture delay of 3, the popup is dismissed and the design screen opens with
        // mRoomData; pending is cleared only then, so ChallengeLoading stays true until the
        // transition.
        ImageEffectExporter.CaptureWithDelay(3, () =>
            {
                PopupManager.Instance.DismissPopup();
                Engine.screen.Transition("RoomDesignScreen", mRoomData, null);
                mPendingChallenge = null;
            });
    }

    public void AbandonChallenge()
    {
        // Clearing pending makes an in-flight load's callback discard its result.
        mPendingChallenge = null;
    }

    public void ClearChallenge()
    {
        mCurrentChallenge = null;
    }

    public void SetCategory(long newCategory)
    {
        // Raises only on a real change, so selecting a spawner in the current category does not
        // reset the item scroll.
        if (newCategory != mCurrentCategory)
        {
            mCurrentCategory = newCategory;
            RaiseOnCategoryChanged();
        }
    }

    public void LoadDeviceLightSettings(ChallengeData challenge)
    {
        // Null or empty settings leave lighting as it is; otherwise each setting is applied in
        // array order.
        if (challenge.DeviceLightSettings == null || challenge.DeviceLightSettings.Length == 0)
            return;

        for (int i=0;i<challenge.DeviceLightSettings.Length;i++)
        {
            challenge.DeviceLightSettings[i].ApplyLightSetting();
        }
    }

    /// <summary>
    /// Coroutine that polls the network task once per frame: status 0 runs the success callback and
    /// deletes the key, a negative status logs and runs the failure callback, and a positive status
    /// keeps waiting.
    /// </summary>
    IEnumerator<float> WaitForRequest(TaskKey key, Action successCallback, Action failCallback)
    {
        while (true)
        {
            int status = Engine.networkTask.keyIsDone(key);
            if (status == 0)
            {
                if (successCallback != null)
                    successCallback();
                Engine.networkTask.deleteKey(key);
                yield break;
            }
            if (status < 0)
            {
                Engine.log.Log("Request to enter challenge failed!", LogLevel.FATAL, LogModule.UI);
                if (failCallback != null)
                    failCallback();
                yield break;
            }
            yield return 0.0f;
        }
    }

    public void SelectSpawner(ObjectSpawnerBehavior spawner, bool doubleTapRemovesItem = true, bool registerWithUndo = true, bool linkWithNext = false)
    {
        // With no room loaded, selection is ignored and no event is raised.
        if (mRoomData == null)
            return;

        // Null deselects; with linkWithNext the undo event is marked AutomaticAction, so undo
        // steps through it into the next event.
        if (spawner == null)
        {
            mCurrentSpawner = null;
            SetSelected(null);
            if (registerWithUndo)
                undoService.RegisterEvent(new UndoService.SelectionEvent()
                {
                    SpecialHandling = linkWithNext ? UndoService.Handling.AutomaticAction : UndoService.Handling.None
                });
        }
        else if (doubleTapRemovesItem && mCurrentSpawner != null && mCurrentSpawner == spawner)
        {

            // NOTE: Undo will never break at this line. Both events must be in the same group for Red Button challenges to work.
            if (registerWithUndo)
            {

                // Double-tap removal records two events, the placed item with its borrower and
                // then the empty spawner, both AutomaticAction so a single undo restores the item.
                undoService.RegisterEvent(new UndoService.SelectionEvent()
                {
                    Spawner = spawner,
                    Item = spawner.FurnitureData,
                    BorrowedUser = RoomData.GetBorrowData(spawner) == null ? null : UserManager.GetUser(RoomData.GetBorrowData(spawner).userId),
                    SpecialHandling = UndoService.Handling.AutomaticAction
                });

                undoService.RegisterEvent(new UndoService.SelectionEvent()
                {
                    Spawner = spawner,
                    SpecialHandling = UndoService.Handling.AutomaticAction
                });
            }

            // The item is cleared while mCurrentSpawner still points to the spawner, and only then
            // is the selection dropped.
            mRoomData.ClearItem(mCurrentSpawner);
            SetSelected(null);
            mCurrentSpawner = null;
            SetCategory(0); // Will reset the item scroll
        }
            
        else
        {
            // Selecting a new spawner shows its current item as selected and switches the scroll
            // to the spawner's category.
            mCurrentSpawner = spawner;
            SetSelected(mCurrentSpawner.FurnitureData);

            SetCategory(spawner.category); // Will reset the item scroll

            if (registerWithUndo)
                undoService.RegisterEvent(new UndoService.SelectionEvent()
                {
                    Spawner = spawner,
                    Item = spawner.FurnitureData,
                    SpecialHandling = linkWithNext ? UndoService.Handling.AutomaticAction : UndoService.Handling.None
                });

        }
        
        // Raised after every case, once the spawner, item and category state are updated.
        RaiseOnSpawnerSelected();
    }

    public void SetSelected(FurnitureData furnitureData)
    {
        // Assigned before the event is raised, because the handler receives mSelectedItem.
        mSelectedItem = furnitureData;
        RaiseOnScrollItemSelected();
    }


    public void SelectItem(FurnitureData furnitureData, bool doubleTapRemovesItem = true, bool registerWithUndo = true)
    {
        // With doubleTapRemovesItem set, tapping the already-selected item turns into a deselect,
        // so null is placed.
        if (doubleTapRemovesItem && SelectedItem == furnitureData)
        {
            furnitureData = null;
        }
            
        if (mCurrentSpawner != null)
        {
            int numPreviewed = 0;
            if (furnitureData != null)
            {
                // Copies needed once this one is placed: owned copies in the room plus one. For
                // example, 2 in the room with 1 borrowed gives 2 - 1 + 1 = 2.
                numPreviewed = RoomUtilities.GetCount(mRoomData, furnitureData.id) - RoomUtilities.GetBorrowCount(mRoomData, furnitureData.id) + 1;

                // Reselecting the same item on a spawner without a preview and no borrowed copies
                // is already counted in the room, so one is taken off.
                if (SelectedItem == furnitureData && mRoomData.GetPreview(mCurrentSpawner) == null
                    && RoomUtilities.GetBorrowCount(mRoomData, furnitureData.id) == 0)
                    numPreviewed--;
            }
            
            // Outside NUF challenges, an item not available in that quantity is placed only as a
            // preview; otherwise it is set on the spawner outright.
            if (!ChallengeUtilities.IsChallengeNUF(CurrentChallenge) && !UserManager.ItemIsAvailable(furnitureData, numPreviewed)) {
                mRoomData.PreviewItem(mCurrentSpawner, furnitureData, registerWithUndo);
            }
            else
                mRoomData.SetItem(mCurrentSpawner, furnitureData);

            if (mCurrentSpawner.HasObject)
                CrashManager.Log("[ChallengeManager] - SelectItem() -  currentItem: " + mCurrentSpawner.FurnitureData.displayName + " Uptime:" + Time.realtimeSinceStartup + " seconds");
        }

        // Registered even when no spawner is selected, in which case the event's Spawner is null.
        if (registerWithUndo)
            undoService.RegisterEvent(new UndoService.SelectionEvent()
            {
                Spawner = CurrentSpawner,
                Item = furnitureData
            });

        SetSelected(furnitureData);
    }

    public void SelectBorrowedItem(FurnitureData furnitureData, bool registerWithUndo = true)
    {
        // Uses the currently selected friend as the lender.
        SelectBorrowedItem(furnitureData, SelectedFriend, registerWithUndo);
    }

    public void SelectBorrowedItem(FurnitureData furnitureData, UserData selectedFriend, bool registerWithUndo = true)
    {
        // Tapping the same item borrowed from the same friend again removes it, because a null
        // item is passed to BorrowItem.
        if (IsCurrentBorrowed() && SelectedItem == furnitureData)
            furnitureData = null;

        mRoomData.BorrowItem(mCurrentSpawner, furnitureData, selectedFriend);

        SetSelected(furnitureData);

        if (registerWithUndo)
            undoService.RegisterEvent(new UndoService.SelectionEvent()
            {
                Spawner = CurrentSpawner,
                Item = furnitureData,
                BorrowedUser = selectedFriend
            });
    }
        

    // Sets the id of a Furniture item to be currently being purchased and stores the listener that will be called when
    // the transaction is complete.  The listener should handle determining success and whether or not the item was added
    // to the inventory.
    public void TryPurchaseItem(FurnitureData furnitureData, Action<Transaction> OnFinished)
    {
        // Only a log is written here; the rest of the method goes on to use furnitureData.
        if (furnitureData == null || OnFinished == null)
        {
            Debug.LogError("no furniture item or missing callback");
        }

        Transaction transaction = furnitureData.ToTransaction();
        transaction.OnFinished = OnFinished;

        // Appended after the caller's listener, so the caller runs before the pending entry is
        // removed and can still find it through PurchasePending.
        transaction.OnFinished += (t) =>
            {
                purchasesPending.Remove(furnitureData.id);
            };

        if (mCurrentChallenge != null)
        {
            // Attaches the active challenge's web data to the transaction when a purchase happens
            // inside a challenge.
            transaction.challenge = CurrentChallenge.WebData;
        }
        purchasesPending.Add(furnitureData.id, transaction);
        UserManager.TryPurchase(transaction);
    }

    /// <summary>
    /// When the player is rewarded an item, each previewed spawner showing that item is confirmed
    /// if the item is now available for the count in use.
    /// </summary>
    void OnRewardedHandler(TransactionItem transactionItem)
    {
        if (mRoomData == null)
            return;

        if (transactionItem.type != CurrencyCode.Item)
            return;

        FurnitureData data = ItemManager.GetByItemID(transactionItem.item_id);
        if (data == null)
            return;

        // Iterates a snapshot, so the loop is unaffected if confirming previews alters
        // previewSpawners.
        List<ObjectSpawnerBehavior> previewSpawners = mRoomData.previewSpawners.ToList();
        for (int i = 0; i < previewSpawners.Count; i++)
        {
            ObjectSpawnerBehavior spawner = previewSpawners[i];
            // Recomputed for each spawner so every check uses the room's current counts.
            int numPreviewed = RoomUtilities.GetCount(mRoomData, data.id) - RoomUtilities.GetBorrowCount(mRoomData, data.id) + 1;
            if (spawner.FurnitureData == data && UserManager.ItemIsAvailable(data, numPreviewed))
                mRoomData.ConfirmPreview(spawner, data);
        }
    }
  
    #region ChallengeManagement

    /// <summary>
    /// Checks to see if all the spawners have been fulfilled and are valid for submission. Returns an integer.
    /// Returns: 
    ///        0 => missing required spawner item
    ///        1 => one or more spawners are empty but not required
    ///        2 => all spawners are fulfilled
    /// </summary>
    /// <returns>The receive value as an integer.</returns>
    public int ValidateAllSpawnerFilled()
    {
        // With no current challenge the result stays 0. Emptiness is judged by the spawner having
        // no child objects, and disabled spawners are checked too.
        int rtn = 0;

        if (mCurrentChallenge != null)
        {
            rtn = 2;
            foreach (ObjectSpawnerBehavior spawner in mRoomData.Spawners)
            {
                if (spawner.transform.childCount <= 0)
                {

                    // A required empty spawner returns 0 at once; an optional empty one only
                    // lowers the result to 1 and the loop continues.
                    if (spawner.IsRequired)
                        return 0;
                    else
                        rtn = 1;
                }
            }
        }
          return rtn;
    }

    /// <summary>
    /// Submits the design: a non-null blocking action from CheckForValidSubmission is shown
    /// instead; otherwise a Keys cost transaction is sent, and its callback handles rewards, popups
    /// and returning to the feed.
    /// </summary>
    public void SubmitRoomDesign()
    {
        // Check for special conditions 
        Action successAction  = CheckForValidSubmission();
        if(successAction != null)
        {
            PopupManager.Instance.DismissPopup();
            successAction();
            return;
        }


        // Captured into locals so the callback uses this challenge and room even after the fields
        // change.
        ChallengeData challenge = mCurrentChallenge;
        RoomData roomData = mRoomData;

        Transaction transactionData = new Transaction();
        // The cost is the challenge's Cost in Keys.
        TransactionItem costTransaction = new TransactionItem(CurrencyCode.Keys, 0, mCurrentChallenge.Cost);
        transactionData.costs.Add(costTransaction);

        // Level, design value and wallet are snapshotted now so that level-ups, earnings and
        // reward toasts can be worked out after the purchase succeeds.
        int oldLevel = UserManager.MyProfile.userLevel;
        int oldDesignValue = UserManager.MyProfile.designValue;

        Dictionary<int, int> oldWallet = UserManager.MyUserData.CopyWallet;

        Action<Transaction> submitSuccess = (t) =>
        {
            if (t.IsSuccess)
            {
                UserManager.AddChallenge(challenge);
                Engine.notification.ScheduleVotingFinishedNotification(challenge);

                // Applies the borrow cooldowns returned in the server response.
                SetBorrowTimes(transactionData.response.data);

                for (int i = 0; i < challenge.Rewards.Length; i++)
                {
                    ToasterManager.PushRewardToaster(oldWallet, challenge.Rewards[i]);
                }

                // Preview items are removed from the room once the submission is accepted.
                roomData.ClearItems(roomData.previewSpawners.ToList());

                PopupManager.Instance.DismissAll();

                if (oldLevel != UserManager.MyProfile.userLevel)
                {
                    PopupManager.Instance.QueuePopup("UserLevelUpPopup");
                }

                PopupManager.Instance.QueuePopup("SubmitPopup", (PopupBase popup) =>
                {
                    // Saves the counter's value at the time the popup is set up.
                    PlayerPrefs.SetInt(GameConstants.PlayerPrefKeys.ChallengesWithoutVoting, challengesWithoutVoting);
                    int designEarnings = UserManager.MyProfile.designValue - oldDesignValue;
                    var submitPopup = popup as SubmitPopup;
                    submitPopup.SetDesignValueLabel(designEarnings);
                    popup.SetData(challenge);
                    // The room is cleared and the session reset only when the submit popup closes,
                    // so the design stays visible behind the popup.
                    popup.OnCloseFinished = () =>
                    {
                        roomData.Clear();
                       
                        ScreenManager.Instance.Transition(GameConstants.Screens.ChallengeFeedScreen, null, null);
                        submissionPending = false;
                        ClearChallenge();
                        Engine.world.Cache.ClearFurnitureCache(true);
                    };
                });
                // With votingReminder at 35, the 35th successful submission brings the count to
                // 35, resets it to 0 and queues the reminder.
                challengesWithoutVoting++;
                
                if (challengesWithoutVoting >= votingReminder)
                {
                    challengesWithoutVoting = 0;
                    ShowReminderToVote();
                }
            }
            else
            {
                // A failed transaction only clears the pending flag; the room and the challenge
                // stay as they were.
                submissionPending = false;
            }
        };

        PixlogManager.Instance.LogChallengeEnteredEvent(challenge.Id);
        transactionData.OnFinished = submitSuccess;

        transactionData.ServerValidation = TransactionUtilities.Validation.SubmitDesign(challenge, roomData, transactionData);

        // Set before the funds check; cleared by a failed transaction or by closing the submit
        // popup.
        submissionPending = true;

        if (UserManager.CheckFunds(transactionData)) 
        {
            UserManager.TryPurchase(transactionData);
        } 
        else 
        {
            // Insufficient funds opens the out-of-currency popup holding the same transaction.
            PopupManager.Instance.OpenPopup("OOCPopup", oocPopup => oocPopup.SetData(transactionData));
        }
    }

    void SetBorrowTimes(Dictionary<string, object> data)
    {
        // With no response data there are no borrow times to update.
        if (data == null)
            return;

        // The player's next borrow time is copied only when the response includes it.
        if (data.ContainsKey("nextBorrow"))
            UserManager.MyUserData.info["nextBorrow"] = data["nextBorrow"];

        List<object> friends = data.GetList("friends");

        if (friends != null)
        {
            foreach (object item in friends)
            {
                Dictionary<string, object> friendData = item as Dictionary<string, object>;

                // Each friend entry names a user by id; that user's next borrow time is set, and
                // BorrowInfo is created first if the user has none.
                UserData userData = UserManager.GetUser(friendData.GetInt("user_id"));

                if (userData.borrowInfo == null)
                {
                    userData.borrowInfo = new BorrowInfo();
                }

                userData.borrowInfo.nextBorrow = friendData.GetInt("nextBorrow");
            }
        }
    }

    /// <summary>
    /// Successful submissions since the last voting reminder; persisted to PlayerPrefs after each
    /// success.
    /// </summary>
    int challengesWithoutVoting;
    int votingReminder;

    /// <summary>
    /// Queues a popup with a close button and a single button that opens the vote screen and
    /// dismisses the popup.
    /// </summary>
    void ShowReminderToVote()
    {
        string body = "Remember, the Design Home\ncommunity decides the scores\nof all designs.\n\nDon't forget to vote.\nIt's easy and fun!";
        string header = "YOUR VOTES MATTER!";

        PopupManager.Instance.QueuePopup("GenericPopup", (popupBase) =>
        {
            var popup = popupBase as GenericPopup;
            popup.SetData(new GenericPopup.Message()
                          {
                title = header,
                text = body,
                boldText = string.Empty,
                showCloseButton = true,
                buttonDatas = new GenericButton.Data[]
                {
                    new GenericButton.Data("VOTE NOW \uE005", () => 
                                    {
                                        ScreenManager.Instance.Transition("VoteStartScreen", null, null);
                                        PopupManager.Instance.DismissPopup();
                                    })
                }
			});
        });
    }
    #region Challenge Utility

    void CheckToScheduleNotification()
    {
        // A room cleared after its challenge was let go (left empty, or rr) has no notification.
        if (mCurrentChallenge == null) return;
        // A room no longer in progress cancels the notification; it is scheduled when exactly one
        // item is placed or previewed, for example after the first item goes into an empty room,
        // and later items do not reschedule it.
        if(!mRoomData.InProgress)
            Engine.notification.CancelNotification(mCurrentChallenge.Id);
        else if(mRoomData.FurntitureCount + mRoomData.previewSpawners.Count == 1)
            Engine.notification.ScheduleChallengeEndingNotification(mCurrentChallenge);
    }

    public bool CheckRequirements(bool includePreviews = false)
    {
        // Null requirements always pass; otherwise each rule id is looked up and checked, and the
        // first failing rule returns false.
        if (mCurrentChallenge.Requirements != null)
        {
            for (int i = 0; i < mCurrentChallenge.Requirements.Length; ++i)
            {
                // includePreviews decides whether previewed items count toward the rule.
                bool evaluation = RuleEvaluation.Check(mRoomData, GetRuleByID(mCurrentChallenge.Requirements[i]), includePreviews);

                if (!evaluation)
                    return false;
            }
        }
        return true;
    }

    public Action CheckForValidSubmission()
    {
        // Seeded with one newline; each unmet rule appends a newline, its text and a period, so a
        // length above 2 means at least one rule failed. For example, one unmet rule gives
        // "\n\nAdd a sofa."
        string unfulfilledRulesString = "\n";

        if (mCurrentChallenge.Requirements != null)
        {
            for (int i = 0; i < mCurrentChallenge.Requirements.Length; ++i)
            {
                if (!RuleEvaluation.Check(mRoomData, GetRuleByID(mCurrentChallenge.Requirements[i])))
                {
					unfulfilledRulesString += "\n" + Util.CapitalizeFirstLetter(GetRuleByID(mCurrentChallenge.Requirements[i]).desc) + ".";
                }
            }
        }

        // Unmet rules take priority over empty spawners: only the rule message is returned.
        if (unfulfilledRulesString.Length > 2)
            return () => { PopupManager.Instance.Message("CANNOT ENTER CHALLENGE", "This event requires: " + unfulfilledRulesString); };

        //Check spawners
        List<ObjectSpawnerBehavior> missingItems = new List<ObjectSpawnerBehavior>();

        // Only enabled, required spawners with no item block submission.
        foreach (KeyValuePair<ObjectSpawnerBehavior, FurnitureData> pair in mRoomData.Items)
        {
            if (!pair.Key.IsDisabled && pair.Key.IsRequired && pair.Value == null)
            {
                missingItems.Add(pair.Key);
            }
        }

        if (missingItems.Count > 0)
        {
            return () => 
            {
                // Jumps to the first missing spawner with double-tap removal off, so the selection
                // cannot clear an item.
                SelectSpawner(missingItems[0], false, true); 
            };
        }

        return null;
    }


    #endregion

    #region ChallengeData

    public SeriesData GetSeriesForChallenge(int id)
    {
        SeriesData data;
        // TryGetValue leaves data null for an unknown id, so null is returned.
        Engine.GameData.challengeIDToSeriesDict.TryGetValue(id, out data);
        return data;
    }

    public ChallengeData GetChallengeByID(int id)
    {
        ChallengeData data;

        Engine.GameData.challengeDict.TryGetValue(id, out data);

        // A missing id is logged only at trace level and returns null.
        if (data == null)
            Engine.log.Log("no challenge with ID: " + id, LogLevel.TRACE, LogModule.PERSONAL);

        return data;
    }

    #endregion


    public void LoadChallenge(string challengeName, Action<LevelObject> callback)
    {
        // New Cleaned up way of loading challenges
        string singleResourcesPath = "Data/Level/";
        // Looks for the asset at Data/Level/<name>/<name>; Resources.Load returns null when it is
        // absent, and the callback then gets null.
        LevelObject resourcesLevelObject = Resources.Load<LevelObject>(singleResourcesPath + challengeName + "/" + challengeName);

        if (callback != null)
        {
            // Invoked synchronously, before LoadChallenge returns.
            callback(resourcesLevelObject);
        }
    }

    public void ViewChallenge()
    {
        EventManager.Invoke(GameEvent.OnViewChallenge);
    }
    public void ViewChallenge(ChallengeData mData)
    {
        EventManager.Invoke(GameEvent.OnViewChallenge, mData);
    }

    public bool IsPreviewItem(FurnitureData data)
    {
        // True only when the current spawner's preview is exactly this item; false with no spawner
        // or a null item.
        return mCurrentSpawner != null && data != null && mRoomData.GetPreview(mCurrentSpawner) == data;
    }

    public void HandleSpawnerError(ObjectSpawnerBehavior spawner, FurnitureData furnitureData)
    {
        PopupManager.Instance.Message("OOPS!", String.Format("We couldn't find {0} in the warehouse!", furnitureData.displayName));
        // The spawner's item is cleared only if the spawner still belongs to the current room.
        if (mRoomData.Spawners.Contains(spawner))
            mRoomData.SetItem(spawner, null);
    }

    #endregion

    #region Data

    public RuleData GetRuleByID(int id)
    {
        // Linear search that returns the first rule with the id, or null when there is none.
        foreach (RuleData rule in ruleList)
        {
            if (rule.id == id)
                return rule;
        }

        return null;
    }

    #endregion

    #region DEBUG

    void GotoRoomRender(string s)
    {
        int id = -1;
        int version = -1;
        // Input is "<id>v<version>", for example "123v4" gives id 123 and version 4; with no v the
        // version stays -1, and an unparsable id becomes 0 because TryParse writes 0 on failure.
        s = s.ToLower();
        if (s.Contains("v"))
        {
            int.TryParse(s.Split('v')[1], out version);
            s = s.Split('v')[0];
        }
        int.TryParse(s, out id);

        ChallengeData previewChallenge = null;
        // Uses the first Daily challenge as a host for the room render.
        for (int i = 0; i < Engine.GameData.challenges.Count; i++)
        {
            if (Engine.GameData.challenges[i].Category == ChallengeCategory.Daily)
            {
                previewChallenge = Engine.GameData.challenges[i];
                break;
            }
        }

        // The original render id and version are saved so onSuccess can restore them after the
        // level loads.
        int oriId = previewChallenge.Room_Render_ID;
        int oriVersion = previewChallenge.Room_Render_Version;

        RoomRenderData data;
        if (Engine.GameData.roomRenderDict.TryGetValue(id, out data)) 
        {
            previewChallenge.Room_Render_ID = data.ID;
            previewChallenge.Room_Render_Version = data.Version;
            // A version above zero overrides the render's own version.
            if (version > 0)
            {
                previewChallenge.Room_Render_Version = version;
                Debug.Log("load custom version: " + version);
            }
        }
        else
        {
            Debug.LogError("unable to load room render with id " + id + ", trying customer rr");
            // An unknown id is used as given, together with the parsed version.
            previewChallenge.Room_Render_ID = id;
            previewChallenge.Room_Render_Version = version;
        }
        // Clearing the current challenge makes TryEnterChallenge reload even if the host challenge
        // is already open.
        ClearChallenge();
        TryEnterChallenge(previewChallenge, string.Empty, false, () =>
        {
            previewChallenge.Room_Render_ID = oriId;
            previewChallenge.Room_Render_Version = oriVersion;
        });
    }

    void GotoChallenge(string s)
    {
        int id = -1;
        int version = -1;
        // Uses the same "<id>v<version>" parsing as GotoRoomRender.
        s = s.ToLower();
        if (s.Contains("v"))
        {
            int.TryParse(s.Split('v')[1], out version);
            s = s.Split('v')[0];
        }
        int.TryParse(s, out id);
        CrashManager.Log("[ChallengeManager] - GotoChallenge() Uptime:" + Time.realtimeSinceStartup + " seconds");
        ChallengeData data;
        if (Engine.GameData.challengeDict.TryGetValue(id, out data))
        {
            // A custom version is written into the shared challenge data and is not restored
            // afterwards.
            if (version > 0)
            {
                data.Version = version;
                Debug.Log("load custom version: " + version);
            }
            TryEnterChallenge(data);
        }
        else
        {
            Debug.LogError("unable to load challenge with id " + id + ", trying customer challenge");
            // An unknown id gets a placeholder challenge that is registered in challengeDict, so
            // later lookups by that id find it.
            ChallengeData data2 = new ChallengeData();
            data2.Category = ChallengeCategory.Daily; //background color setting
            data2.Id = id;
            data2.Version = version;
            Engine.GameData.challengeDict[id] = data2;
            TryEnterChallenge(data2);
        }
    }

    /// <summary>
    /// Places an item by id on the selected spawner, parsed as "&lt;id&gt;v&lt;version&gt;"; a
    /// version above zero is applied only for the placement.
    /// </summary>
    void SpawnItem(string s)
    {
        if(mCurrentSpawner == null)
        {
            Debug.LogWarning("No spawner selected!");
            return;
        }

        int id = -1;
        int version = -1;
        s = s.ToLower();
        if (s.Contains("v"))
        {
            int.TryParse(s.Split('v')[1], out version);
            s = s.Split('v')[0];
        }
        int.TryParse(s, out id);
        FurnitureData furniture = ItemManager.GetByItemID(id);
        if (furniture == null)
        {
            Debug.LogWarning("Item id not found : " + id);
            return;
        }
        
        // The spawner is cleared first, so the new item replaces any existing one.
        RoomData.ClearItem(mCurrentSpawner);
        if (version <= 0)
        {
            RoomData.SetItem(mCurrentSpawner, furniture);
            Debug.LogWarning("Slot : " + mCurrentSpawner.name + " spawn item : " + id);
        }
        else 
        {
            int oriVersion = furniture.version;
            furniture.version = version;
            RoomData.SetItem(mCurrentSpawner, furniture);
            Debug.LogWarning("Slot : " + mCurrentSpawner.name + " spawn item : " + id + " with version : " + furniture.version);

            // Removed from the furniture cache and the version restored, so later placements of
            // this item use its normal version.
            Engine.world.Cache.RemoveFurnitureFromCache(furniture);
            furniture.version = oriVersion;
            
        }
    }


    #region AutomationLogging

    public void justPrint(StringBuilder sb)
    {
        // The file name carries the time to the minute and is opened in append mode, so calls
        // within the same minute add to one file.
        using (StreamWriter sr = new StreamWriter(Application.persistentDataPath + "/AutomationLogging " + DateTime.Now.ToString("MMM ddd d HH-mm tt yyyy") + ".txt", true))
        {
            sr.WriteLine(sb);
        }
    }

    #endregion

    #endregion

    public Transaction PurchasePending(int furnitureId)
    {
        Transaction transaction = null;
        // Returns null when no purchase of that id is pending.
        purchasesPending.TryGetValue(furnitureId, out transaction);
        return transaction;
    }

    #region Challenge Selection

    public static bool IsChallengeAvailable(ChallengeData challenge)
    {
        // The debug toggle overrides everything; otherwise the challenge must end after the
        // current time and not yet be entered.
        return showAllChallengesLive ||
            (challenge.EndTime > CSTime.Now && !UserManager.ChallengeIsEntered(challenge));
    }

    /// <summary>
    /// Same rule, but measured against a time the caller supplies instead of CSTime.Now.
    /// </summary>
    public static bool IsChallengeAvailable(ChallengeData challenge, long currentTime)
    {
        return showAllChallengesLive ||
            (challenge.EndTime > currentTime && !UserManager.ChallengeIsEntered(challenge));
    }

    public static bool IsChallengeInVoting(ChallengeData challenge)
    {
        long currentTime = CSTime.Now;
        // Both bounds are exclusive: a challenge is not in voting at exactly its start or end
        // time.
        return challenge.VoteEndTime > currentTime && challenge.VoteStartTime < currentTime;
    }

    #endregion

    #region Friend Selection

    public void TrySelectFriend(UserData userData)
    {
        // Null is ignored; otherwise the friend is selected at once, which raises the event the
        // first time.
        if (userData != null)
        {
            SelectFriend(userData);
            // Raised again when the inventory arrives, so the panel shows it however soon that is.
            UserManager.Instance.FetchForeignInventory(userData, RaiseOnFriendSelected);
        }
    }

    public void SelectFriend(UserData userData)
    {
        mSelectedFriend = userData;
        RaiseOnFriendSelected();
    }

    #endregion

    #region Static Helpers

    public static bool IsSelected(FurnitureData furnitureData)
    {
        // A null item never counts as selected, even when nothing is selected.
        return Instance != null && furnitureData == Instance.SelectedItem && Instance.SelectedItem != null;
    }

    public static bool IsBorrowed()
    {
        return Instance != null && Instance.mCurrentSpawner != null && Instance.IsSelectedSpawnerBorrowed;
    }

    public bool IsCurrentBorrowed()
    {
        // True only when the current spawner's borrow record matches both the selected item id and
        // the selected friend's user id.
        var borrow = Instance.mRoomData.GetBorrowData(mCurrentSpawner);
        if (borrow == null || mSelectedItem == null || mSelectedFriend == null)
            return false;

        return borrow.itemId == mSelectedItem.id && borrow.userId == mSelectedFriend.user_id;
    }

    public float GetFurnitureDataBySize(FurnitureData data)
    {
			// Returns the product of the bounds with any near-zero dimension counted as 1, for
			// example bounds (2, 0, 3) give 2 * 1 * 3 = 6.
			Vector3 temp = data.bounds;
			if(Mathf.Approximately(temp.x, 0.0f)) 
				temp.x = 1;
			if(Mathf.Approximately(temp.y, 0.0f)) 
				temp.y = 1;
			if(Mathf.Approximately(temp.z, 0.0f)) 
				temp.z = 1;

		return (temp.x * temp.y * temp.z);
    }

    #endregion

    void OverrideRoomDataWithCMSData()
    {
        // For each spawner in the room, the first CMS entry with the same name sets its disabled
        // and required flags; spawners with no entry keep the values from the level.
        foreach (ObjectSpawnerBehavior spawner in mRoomData.Items.Keys)
        {
            foreach (SpawnerToolData overridedSpawnerData in challengeDict[CurrentChallenge.Id].SpawnerData)
            {
                if (spawner.name == overridedSpawnerData.spawnerName)
                {
                    spawner.IsDisabled = overridedSpawnerData.isDisabled;
                    spawner.IsRequired = overridedSpawnerData.isRequired;
                    break;
                }
            }
        }
    }
}
