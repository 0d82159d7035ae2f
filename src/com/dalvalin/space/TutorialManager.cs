/*
 * Runs a sequence of tutorial steps loaded from JSON, where each step's "method" field names a
 * method of this class that wires the step's start and finish delegates. Progress lives in each
 * step's quest data: a step counts as complete when its progress is exactly 1, and stepIndex
 * always moves past completed steps. For the step at stepIndex, the manager either waits for a
 * game event whose payload matches the step's trigger or starts the step at once. StartStep sets
 * the current step and runs its StartDelegate one frame later. FinishStep clears the current step,
 * advances the index, then runs the FinishedDelegate and raises OnStepCompleted. All steps share
 * one popup, one cutout and one loading spinner on the tutorial canvas layer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space
{
	public class TutorialManager : MonoBehaviour
	{
		/// <summary>
		/// PlayerPrefs key; when its int value is 1, UpdateTutorial marks every step complete and
		/// deletes the key once the batch save reports success.
		/// </summary>
		public const string kLegacyTutorial = "TutorialStep_welcomeToDesignHome";
		/// <summary>
		/// Challenge entered by the welcome step; Awake preloads its assets when the first step is
		/// still incomplete.
		/// </summary>
		private int tutorialChallengeID = 203;

		/// <summary>
		/// Raised at the end of FinishStep, after the finished step's FinishedDelegate has run.
		/// </summary>
		public static event Action<TutorialStep> OnStepCompleted;

		/// <summary>
		/// Set in Awake, where a second instance throws; OnDestroy clears it only if it still
		/// points at this object.
		/// </summary>
		public static TutorialManager Instance;

		public List<HelpData> helpList = new List<HelpData>();

		private TutorialCutout cutout;

		private TutorialPopup infoBox;
		private CanvasGroupFade loading;

		/// <summary>
		/// stepList fixes the tutorial order and stepDict indexes the same steps by key;
		/// LoadStepData fills both, so a duplicate key throws from Dictionary.Add.
		/// </summary>
		private List<TutorialStep> stepList;
		private Dictionary<string, TutorialStep> stepDict;

		private CanvasGroup tutorialLayer;

		/// <summary>
		/// Non-null from StartStep until FinishStep clears it; while it is set,
		/// TutorialEventHandler refuses to start another step.
		/// </summary>
		private TutorialStep mCurrentStep;
		/// <summary>
		/// True while a quest save or NUF submission is in flight; WaitForStepToSave keeps the
		/// spinner up until it drops, and PerformNUFSubmission returns early while it is true.
		/// </summary>
		private bool mPendingSave = false;

		/// <summary>
		/// Overrides for the footer and back buttons, assigned by a step's start logic and cleared
		/// by FinishStep; the Raise methods only log an error when these are unset.
		/// </summary>
		private Action<string> OnFooterButtonPressedDelegate;
		private Action OnBackPressedDelegate;

		/// <summary>
		/// Index into stepList of the first incomplete step at or after the last finished one;
		/// equals stepList.Count once every step is done.
		/// </summary>
		private int stepIndex;
		/// <summary>
		/// Recomputed by SetNextStepIndex and true only while stepIndex is 0.
		/// </summary>
		private bool showNufDesign = false;

		/// <summary>
		/// Taken from the last step's completion in Awake, and set to true by the TutorialCompleted
		/// step.
		/// </summary>
		private bool mCompleted;

		public bool IsCompleted
		{ get { return mCompleted; } }

		public static bool ShowNufDesign
		{ get{ return Instance != null && Instance.showNufDesign; } }

		/// <summary>
		/// True while stepIndex is 0, 1 or 2; SetNextStepIndex switches the logging listeners on
		/// and off as this value changes.
		/// </summary>
		public static bool OnRails
		{ get{ return Instance != null && Instance.stepIndex < 3; } }

		public static TutorialStep CurrentStep
		{ get{ return Instance != null ? Instance.mCurrentStep : null; } }

		private bool mLoggingListenersActive = false;

		/// <summary>
		/// Does nothing when no handler is subscribed.
		/// </summary>
		private static void RaiseOnStepCompleted(TutorialStep step)
		{
			if (OnStepCompleted != null)
			{
				OnStepCompleted(step);
			}
		}

		private void Awake()
		{
			if(Instance != null)
				throw new System.MemberAccessException("Duplicate TutorialManager!");

			Instance = this;

			// The steps must be loaded first, because UpdateTutorial, SetNextStepIndex and
			// CheckStepCompletion below index stepList and read each step's quest data.
			LoadHelpData();
			LoadStepData();
			tutorialLayer = CanvasLayers.Instance.tutorial.GetComponent<CanvasGroup>();

			// Each prefab is instantiated under the tutorial layer and hidden until ShowDialog
			// activates it.
			GameObject cutoutObj = Util.AddChild(CanvasLayers.Instance.tutorial, Resources.Load<GameObject>("UI/Prefabs/Tutorial/TutorialCutout"), -1);
			cutout = cutoutObj.GetComponent<TutorialCutout>();
			cutoutObj.SetActive(false);

			GameObject infoBoxObj = Util.AddChild(CanvasLayers.Instance.tutorial, Resources.Load<GameObject>("UI/Prefabs/Tutorial/TutorialPopup"), -1);
			infoBox = infoBoxObj.GetComponent<TutorialPopup>();
			infoBoxObj.SetActive(false);

			GameObject loadingObj = Util.AddChild(CanvasLayers.Instance.tutorial, Resources.Load<GameObject>("UI/Prefabs/Tutorial/TutorialSpinner"), -1);
			loading = loadingObj.GetComponent<CanvasGroupFade>();
			loadingObj.SetActive(false);

			// The popup and cutout hold references to each other so that either one can drive the
			// other.
			infoBox.cutoutButton = cutout;
			cutout.tutorialPopup = infoBox;

			// for backwards compatibility with pre-quest based tutorial
			UpdateTutorial();

			// Counting from zero skips every completed step; SetNextStepIndex also registers the
			// listener for the first incomplete step or starts it immediately.
			stepIndex = 0;
			SetNextStepIndex();

			// An index of 0 means the first step is incomplete, so the tutorial challenge is
			// loaded, with ItemManager's download method passed as the callback.
			if (stepIndex == 0)
			{
				AssetManager.LoadChallenge<GameObject>(tutorialChallengeID, ItemManager.Instance.DownloadTutorialItems);
			}

			mCompleted = CheckStepCompletion(stepList.Count - 1);
		}

		private void OnDestroy()
		{
			if (Instance == this)
				Instance = null;
		}

		/// <summary>
		/// Registered with EventManager for the current step's gameEvent. The payload is compared
		/// as a string with the step's trigger, and an empty trigger matches any payload. An
		/// optional evaluation delegate can still veto the start. The step checked is always
		/// stepList[stepIndex].
		/// </summary>
		private void TutorialEventHandler(object o)
		{
			string s = o as string;

			// Events that arrive while a step is running are logged and dropped.
			if (mCurrentStep != null)
			{
				Debug.LogError("step in progress " + mCurrentStep.key);
				return;
			}

			TutorialStep stepData = stepList[stepIndex];

			if (string.IsNullOrEmpty(stepData.trigger) || stepData.trigger == s)
			{
				if (stepData.EvalutationDelegate == null || stepData.EvalutationDelegate())
				{
					StartCoroutine(StartStep(stepList[stepIndex]));
				}
			}
		}

		/// <summary>
		/// Forwards a footer button press to the current step's override, or logs the active step
		/// key when none is set.
		/// </summary>
		public void RaiseOnFooterPressed(string s)
		{
			if (OnFooterButtonPressedDelegate != null)
			{
				OnFooterButtonPressedDelegate(s);
			}
			else
			{
				string currentkey = string.Empty;
				currentkey = CurrentStep == null ? "step is null" : CurrentStep.key;
				Debug.LogError("OnExitPressedDelegate is null " + currentkey);
			}
		}

		public void RaiseOnBackPressed()
		{
			if (OnBackPressedDelegate != null)
			{
				OnBackPressedDelegate();
			}
			else
			{
				Debug.LogError("OnBackPressedDelegate is null");
			}
		}

		/// <summary>
		/// Starting the step that is already current does nothing. If a different step is running,
		/// FinishStep runs for it up to its first yield right away, which clears it and advances
		/// stepIndex before the new step is assigned here.
		/// </summary>
		public IEnumerator StartStep(TutorialStep step)
		{
			if (step == mCurrentStep)
			{
				yield break;
			}

			if (mCurrentStep != null)
			{
				Debug.LogError("did you mean to start a new step before finishing the old one? " + mCurrentStep);
				StartCoroutine(FinishStep());
			}

			mCurrentStep = step;
			// Unregisters the step's event listener so that later events of that type do not reach
			// TutorialEventHandler while the step runs.
			RemoveListenerForStep(mCurrentStep);

			// The StartDelegate runs one frame later, and only if a step is still current, because
			// FinishStep may have cleared it in the meantime.
			yield return new WaitForEndOfFrame();

			if (mCurrentStep != null && mCurrentStep.StartDelegate != null)
			{
				mCurrentStep.StartDelegate();
			}
		}

		/// <summary>
		/// Wraps FinishStep as a plain method so it can be used as a popup close callback or cutout
		/// callback.
		/// </summary>
		public void BeginFinishStep()
		{
			StartCoroutine(FinishStep());
		}

		/// <summary>
		/// Everything before the yield runs synchronously: the overrides and the current step are
		/// cleared, and the index moves on. As a result the next step's listener is registered, or
		/// the next step is started, before this step's FinishedDelegate runs. Example: finishing
		/// step 2 while step 3 is already complete leaves stepIndex at 4.
		/// </summary>
		public IEnumerator FinishStep()
		{
			OnBackPressedDelegate = null;
			OnFooterButtonPressedDelegate = null;

			// A local copy keeps the step so its delegates can still run after mCurrentStep is
			// cleared.
			TutorialStep step = mCurrentStep;
			mCurrentStep = null;

			PixlogManager.Instance.LogNUFStep(stepIndex, "FinishStep");

			stepIndex++;
			SetNextStepIndex();

			yield return new WaitForEndOfFrame();

			if (step.FinishedDelegate != null)
			{
				step.FinishedDelegate();
			}

			RaiseOnStepCompleted(step);
		}

		/// <summary>
		/// Skips completed steps. For example, progress values of 1, 1, 0 from index 0 stop at 2.
		/// It then syncs the logging listeners and showNufDesign and registers the step it stopped
		/// at. Once every step is complete, no listener is added.
		/// </summary>
		private void SetNextStepIndex()
		{
			while (stepIndex < stepList.Count)
			{
				if (!CheckStepCompletion(stepIndex))
				{
					break;
				}
				stepIndex++;
			}

			// Listeners are added or removed only when OnRails changes, so they are never
			// registered twice.
			if (OnRails != mLoggingListenersActive)
			{
				if (OnRails)
				{
					AddLoggingListeners();
				}
				else
				{
					RemoveLoggingListeners();
				}

				mLoggingListenersActive = OnRails;
			}

			showNufDesign = stepIndex < 1;

			if (stepIndex < stepList.Count)
			{
				AddListenerForStep(stepList[stepIndex]);
			}
		}

		public void ShowDialog(RectTransform thingToHighlight)
		{
			ShowDialog(thingToHighlight, Vector3.zero);
		}

		/// <summary>
		/// Positions the popup relative to the target, or at no target when null is passed, and
		/// makes the tutorial layer block input. It fades the cutout in over 0.6 seconds and logs
		/// the popup name together with the key of the step it shows.
		/// </summary>
		public void ShowDialog(RectTransform thingToHighlight, Vector3 offset)
		{
			infoBox.Follow(thingToHighlight, offset);

			infoBox.gameObject.SetActive(true);
			tutorialLayer.interactable = true;
			tutorialLayer.blocksRaycasts = true;
			cutout.fader.FadeIn(0.6f);

			string screenName = infoBox.name;
			// When the popup's data is not a TutorialStep, only the popup name is logged.
			TutorialStep step = infoBox.GetData() as TutorialStep;

			if (step != null)
			{
				screenName += " - " + step.key;
			}

			PixlogManager.Instance.LogNUFStep(stepIndex, screenName);
		}

		/// <summary>
		/// Undoes ShowDialog, with a faster 0.1 second fade, and lets input pass through the
		/// tutorial layer again.
		/// </summary>
		public void HideDialog()
		{
			infoBox.gameObject.SetActive(false);
			cutout.fader.FadeOut(0.1f);
			tutorialLayer.interactable = false;
			tutorialLayer.blocksRaycasts = false;
		}

		/// <summary>
		/// Returns null for an unknown key instead of throwing.
		/// </summary>
		public TutorialStep GetStep(string key)
		{
			TutorialStep ret = null;
			stepDict.TryGetValue(key, out ret);
			return ret;
		}

		/// <summary>
		/// Each element of the JSON array becomes one HelpData entry, and the list is rebuilt from
		/// scratch on each call.
		/// </summary>
		private void LoadHelpData()
		{
			TextAsset tutorialDataText = Resources.Load<TextAsset>("Data/helpData");
			List<object> nufData = Json.Deserialize(tutorialDataText.text) as List<object>;
			helpList = new List<HelpData>();
			for (int i = 0; i < nufData.Count; i++)
			{
				Dictionary<string, object> dict = nufData[i] as Dictionary<string, object>;
				HelpData newStep = new HelpData(dict);
				helpList.Add(newStep);
			}
		}

		/// <summary>
		/// Each element becomes a TutorialStep. The step's method name is bound by reflection to a
		/// method of this class that takes a TutorialStep, such as WelcomeToDesignHome, and invoked
		/// once to install the step's delegates. The user's quest record is then attached to the
		/// step.
		/// </summary>
		private void LoadStepData()
		{
			stepDict = new Dictionary<string, TutorialStep>();
			stepList = new List<TutorialStep>();

			TextAsset tutorialDataText = Resources.Load<TextAsset>("Data/tutorialData");
			List<object> nufData = Json.Deserialize(tutorialDataText.text) as List<object>;

			// User data must already be loaded when Awake runs, because each step's quest is read
			// from it here.
			UserData myUserData = UserManager.MyUserData;

			for(int i = 0; i < nufData.Count; i++)
			{
				Dictionary<string, object> dict = nufData[i] as Dictionary<string, object>;
				TutorialStep newStep = new TutorialStep(dict);

				Action<TutorialStep> callback = (Action<TutorialStep>)Delegate.CreateDelegate(typeof(Action<TutorialStep>), this, newStep.method);
				callback.DynamicInvoke(newStep);

				newStep.questData = myUserData.GetQuest(newStep.key);

				stepDict.Add(newStep.key, newStep);
				stepList.Add(newStep);
			}
		}

		/// <summary>
		/// Progress must equal exactly 1 for a step to count as complete; the parameter shadows the
		/// stepIndex field.
		/// </summary>
		public bool CheckStepCompletion(int stepIndex)
		{
			return stepList[stepIndex].questData.progress == 1;
		}

		/// <summary>
		/// The lambdas are declared as null first so they can refer to each other. OnStart enters
		/// the tutorial challenge and waits for the room design screen to appear. The welcome popup
		/// then leads to the training popup. After that, room data changes switch a popup listener
		/// on or off, and opening the challenge info popup shows the infoEnter hint on its footer
		/// button.
		/// </summary>
		private void WelcomeToDesignHome(TutorialStep step)
		{
			Action<object> ShowWelcomePopup = null;
			Action ShowTrainingPopup = null;
			Action OnRoomDataChanged = null;
			Action<object> OnInfoPopupOpened = null;

			Action OnStart = () => {
				EventManager.AddListener(GameEvent.OnScreenChanged, ShowWelcomePopup);

				ChallengeData challangeData;
				if (Engine.GameData.challengeDict.TryGetValue(tutorialChallengeID, out challangeData))
				{
					ChallengeManager.Instance.TryEnterChallenge(challangeData, string.Empty, false);
				}
				else
				{
					Debug.LogError("unable to load tutorial challenge with id " + tutorialChallengeID);
					// When the challenge is missing from game data, the step is finished at once
					// and the header is left unchanged.
					StartCoroutine(FinishStep());
					return;
				}

				ScreenManager.Instance.GetOverlay("Header").GetComponent<Header>().ShowContent(false);
			};

			// Fires on every screen change until the room design screen appears, then unsubscribes
			// itself so the welcome popup is shown only once.
			ShowWelcomePopup = (o) => {
				string screenName = o as string;
				if (screenName != GameConstants.Screens.RoomDesignScreen)
					return;

				EventManager.RemoveListener(GameEvent.OnScreenChanged, ShowWelcomePopup);

				// The cutout fill is 0.75 during this step; OnFinished sets it back to 0.5.
				cutout.SetFillAlpha(0.75f);

				infoBox.SetData(step, new GenericButton.Data[]{ infoBox.CloseButtonData("BEGIN \uE005") } );
				infoBox.OnCloseFinished = ShowTrainingPopup;
				infoBox.persistDialog = true;
				ShowDialog(null);
			};

			ShowTrainingPopup = () =>
							{
								TutorialStep designTraining = step.substeps["designTraining"];
								infoBox.SetData(designTraining, new GenericButton.Data[]{ infoBox.CloseButtonData("OK") } );
								infoBox.OnCloseFinished = () => {

								RoomDesignScreen rds = GameObject.Find("RoomDesignScreen").GetComponent<RoomDesignScreen>();
								rds.PlaySpawnAnimation();
								rds.showNufCircle = true;

								infoBox.OnCloseFinished = null;
								infoBox.persistDialog = false;
							};
								ShowDialog(null);

								// Room data is watched only after the training popup has been
								// shown.
								ChallengeManager.OnRoomDataChanged += OnRoomDataChanged;
							};

			// listenerSet records whether OnInfoPopupOpened is subscribed. If it is false and no
			// items are missing, the listener is added and the flag becomes true. Further changes
			// with no items missing do nothing. Once items go missing, the listener is removed
			// again.
			bool listenerSet = false;
			OnRoomDataChanged = () => {
				RoomData roomData = ChallengeManager.Instance.RoomData;
				if (roomData == null)
				{
					return;
				}

				bool isMissing = RoomUtilities.IsMissingItems(roomData);
				if (listenerSet == isMissing)
				{
					if (isMissing)
					{
						listenerSet = false;
						EventManager.RemoveListener(GameEvent.OnPopupOpened, OnInfoPopupOpened);
					}
					else
					{
						EventManager.AddListener(GameEvent.OnPopupOpened, OnInfoPopupOpened);
						listenerSet = true;
					}
				}
			};

			// Ignores every other popup type. For the challenge info popup, it stops both
			// subscriptions, hides the circle and points a hint 60 units above the footer button.
			// Pressing the cutout then calls the popup's footer handler.
			OnInfoPopupOpened = (o) => {
				ChallengeInfoPopup infoPopup = o as ChallengeInfoPopup;
				if (infoPopup == null)
				{
					return;
				}

				RoomDesignScreen rds = GameObject.Find("RoomDesignScreen").GetComponent<RoomDesignScreen>();
				rds.showNufCircle = false;
				rds.RefreshNufCircle(false);

				ChallengeManager.OnRoomDataChanged -= OnRoomDataChanged;

				EventManager.RemoveListener(GameEvent.OnPopupOpened, OnInfoPopupOpened);

				TutorialStep infoEnter = step.substeps["infoEnter"];
				infoPopup.SetData(ChallengeManager.Instance.CurrentChallenge, false);

				RectTransform followRect = infoPopup.footerButton.transform as RectTransform;

				infoBox.SetData(infoEnter, new GenericButton.Data[0]);
				infoBox.OnCloseFinished = () => {
					infoBox.persistDialog = false;
					infoBox.OnCloseFinished = null;
				};
				infoBox.cutoutDelegate = infoPopup.OnFooterButtonPressed;

				ShowDialog(followRect, new Vector3(0f, 60f, 0f));
			};

			// Both subscriptions are also dropped here, which covers the case where the step
			// finishes before the info popup opens.
			Action OnFinished = () => {
				cutout.SetFillAlpha(0.5f);

				ChallengeManager.OnRoomDataChanged -= OnRoomDataChanged;
				EventManager.RemoveListener(GameEvent.OnPopupOpened, OnInfoPopupOpened);
			};


			step.StartDelegate = OnStart;
			step.FinishedDelegate = OnFinished;
		}

		/// <summary>
		/// On start, takes over the back and footer buttons and points at VoteButton, falling back
		/// to HomeButton; the cutout opens VoteStartScreen. When voting finishes, it points at
		/// HomeButton with the backToFeed hint and finishes the step.
		/// </summary>
		private void EnterVoting(TutorialStep step)
		{
			Action OnVoteFinished = null;
			Action OnExit = null;
			Action<string> FooterDelegate = null;
			Action BackDelegate = null;

			OnVoteFinished = delegate () {
				VotingManager.OnVotingFinished -= OnVoteFinished;

				TutorialStep onVote = step.substeps["backToFeed"];
				infoBox.SetData(onVote, new GenericButton.Data[0]);
				infoBox.cutoutDelegate = () => {
					ScreenManager.Instance.Transition(GameConstants.Screens.ChallengeFeedScreen);
					OnFooterButtonPressedDelegate = null;
				};

				RectTransform followRect = GameObject.Find("HomeButton").transform as RectTransform;
				ShowDialog(followRect);
				// FinishStep clears the back and footer overrides here, while the backToFeed hint
				// is still on screen.
				StartCoroutine(FinishStep());
			};

			Action OnStart = delegate () {
				// Following Delegates are not set by the UI, but rather are overwrites
				OnFooterButtonPressedDelegate = FooterDelegate;
				OnBackPressedDelegate = BackDelegate;
				RectTransform followRect = null;

				GameObject voteButton = GameObject.Find("VoteButton");
				if (voteButton != null)
				{
					followRect = voteButton.transform as RectTransform;
				}

				if (followRect == null)
				{
					Debug.LogError("Vote Button not found");
					followRect = CanvasLayers.Instance.overlay.Find("Footer/Buttons/HomeButton") as RectTransform;
				}

				infoBox.SetData(step, new GenericButton.Data[0]);
				infoBox.cutoutDelegate = () => {
					ScreenManager.Instance.Transition("VoteStartScreen");
				};

				ShowDialog(followRect);
				VotingManager.OnVotingFinished += OnVoteFinished;
			};

			OnExit = delegate () {
				TutorialStep onExit = step.substeps["onExit"];

				infoBox.SetData(onExit, new GenericButton.Data[]{ infoBox.CloseButtonData("CONTINUE \uE005") } );

				infoBox.cutoutDelegate = null;
				ShowDialog(null);
			};

			// Any footer press during this step shows the onExit hint, whatever the button name.
			FooterDelegate = delegate (string s) {
				OnExit();
			};

			// Chooses the response to a back press by the name of the screen that is open.
			BackDelegate = delegate () {
				string currentScreenName = ScreenManager.Instance.OpenScreen.name;

				switch (currentScreenName)
				{
					case "ChallengeFeedScreen":
						// We went back without leaving this screen (unable to go back because of submit of setup)
						break;
					case "AboutVotingScreen":
						// we just backed out of about voting screen. only way to get back to vote screen is through about screen
						ScreenManager.Instance.OnBackPressed();
						break;
					default:
						// exiting the vote screen in progress, give a hint
						OnExit();
						break;
				}
			};

			step.StartDelegate = OnStart;
			step.FinishedDelegate = null;
		}

		/// <summary>
		/// FindEnterButton keeps the popup on the first challenge's enter button. Pressing the
		/// cutout stops that loop and queues the info popup for that challenge. Pressing the info
		/// popup's button then finishes the step, whose finish delegate enters the challenge and
		/// saves the step.
		/// </summary>
		private void EnterChallengeFromFeed(TutorialStep step)
		{
			Action OnFeedLayoutPressed = null;
			Action<ChallengeInfoPopup> OnInfoPopupOpened = null;

			// Kept so that the follow loop can be stopped when the cutout is pressed.
			Coroutine followEnterButton = null;
			Action OnStart = delegate () {
				followEnterButton = StartCoroutine(FindEnterButton(step, OnFeedLayoutPressed));
			};

			OnFeedLayoutPressed = () => {
				if (followEnterButton != null)
				{
					StopCoroutine(followEnterButton);
				}

				ChallengeFeedScreen feedScreen = GameObject.Find("ChallengeFeedScreen").GetComponent<ChallengeFeedScreen>();
				Transform content = feedScreen.challengeScroll.Scroll.content;

				ChallengeLayout challengeLayout = FindFirstChallenge(content).GetComponent<ChallengeLayout>();

				infoBox.StartDismiss();
				PopupManager.Instance.QueuePopup("ChallengeInfoPopup", (popup) => {
					ChallengeInfoPopup infoPopup = popup as ChallengeInfoPopup;
					infoPopup.SetData(challengeLayout.Data as ChallengeData, true);

					OnInfoPopupOpened(popup as ChallengeInfoPopup);
				});
			};

			OnInfoPopupOpened = (challengeInfoPopup) => {
				RectTransform followRect = challengeInfoPopup.footerButton.transform as RectTransform;

				TutorialStep enterChallengeFromInfo = step.substeps["enterChallengeFromInfo"];
				infoBox.SetData(enterChallengeFromInfo, new GenericButton.Data[0]);
				infoBox.cutoutDelegate = BeginFinishStep;

				ShowDialog(followRect);
			};

			Action OnFinished = delegate () {
				infoBox.persistDialog = false;
				HideDialog();
				ChallengeInfoPopup challengeInfoPopup = GameObject.Find("ChallengeInfoPopup").GetComponent<ChallengeInfoPopup>();
				challengeInfoPopup.EnterChallenge();

				SaveStep(step);
			};

			step.StartDelegate = OnStart;
			step.FinishedDelegate = OnFinished;
		}

		/// <summary>
		/// Clears all popups, then waits one frame at a time for the feed screen and for its first
		/// challenge layout. After that it re-follows the enter button every frame until no layout
		/// remains or the coroutine is stopped. The x offset is 168 on tablets and 0 otherwise.
		/// </summary>
		private IEnumerator FindEnterButton(TutorialStep step, Action OnFinished)
		{
			PopupManager.Instance.ClearQueue();
			PopupManager.Instance.DismissAll();

			GameObject screenObj = GameObject.Find("ChallengeFeedScreen");
			while (screenObj == null)
			{
				screenObj = GameObject.Find("ChallengeFeedScreen");
				yield return new WaitForEndOfFrame();
			}

			ChallengeFeedScreen screen = screenObj.GetComponent<ChallengeFeedScreen>();
			Transform content = screen.challengeScroll.Scroll.content;

			infoBox.SetData(step, new GenericButton.Data[0]);
			infoBox.cutoutDelegate = OnFinished;
			infoBox.persistDialog = true;

			int x = Engine.device.isTablet() ? 168 : 0;

			while (FindFirstChallenge(content) == null)
			{
				yield return new WaitForEndOfFrame();
			}

			Transform dailyChallenge = FindFirstChallenge(content);
			Transform enterButton = dailyChallenge.Find("ChallengeImageLayout/EnterButton");

			ShowDialog(enterButton as RectTransform, new Vector3(x, -570, 0));

			while (FindFirstChallenge(content) != null)
			{
				dailyChallenge = FindFirstChallenge(content);
				enterButton = dailyChallenge.Find("ChallengeImageLayout/EnterButton");

				infoBox.Follow(enterButton as RectTransform, new Vector3(x, -570, 0));
				yield return new WaitForEndOfFrame();
			}
		}

		/// <summary>
		/// Returns the child named ChallengeLayout with the highest local y, which is the topmost
		/// card, or null when there is none. For example, cards at -100 and -400 return the one at
		/// -100; on a tie the first one found is kept.
		/// </summary>
		private Transform FindFirstChallenge(Transform content)
		{
			Transform largest = content.Find("ChallengeLayout");
			if (largest == null)
			{
				return null;
			}

			foreach (Transform child in content)
			{
				if (child.name == "ChallengeLayout")
				{
					if (child.localPosition.y > largest.transform.localPosition.y)
					{
						largest = child;
					}
				}
			}

			return largest;
		}

		/// <summary>
		/// Points at the purchase button of the first furniture button whose selected group is
		/// active, and scrolls the grid to that item. If no button is selected, the dialog is shown
		/// with no target. Closing the popup finishes the step, and finishing saves it.
		/// </summary>
		private void PurchaseButton(TutorialStep step)
		{
			step.StartDelegate = delegate () {

				FurnitureItemButton[] furnitureItemButtons = FindObjectsOfType<FurnitureItemButton>();

				RectTransform followRect = null;
				for (int i = 0; i < furnitureItemButtons.Length; i++)
				{
					if (furnitureItemButtons[i].selectedGroup.activeSelf)
					{
						followRect = furnitureItemButtons[i].purchaseButton.transform as RectTransform;
						followRect = followRect.Find("ButtonTop") as RectTransform;

						FurnitureData furnitureData = furnitureItemButtons[i].Data as FurnitureData;

						infoBox.cutoutDelegate = delegate () {
						};
						RoomDesignScreen roomDesignScreen = GameObject.Find("RoomDesignScreen").GetComponent<RoomDesignScreen>();
						roomDesignScreen.furnitureGrid.ScrollToDataAnimated(furnitureData, roomDesignScreen.furnitureGrid.GetHeaderHeight(), 0.5f, 3000);
						break;
					}
				}

				infoBox.SetData(step, new GenericButton.Data[]{ infoBox.CloseButtonData("CLOSE") } );
				infoBox.OnCloseFinished = BeginFinishStep;
				ShowDialog(followRect);
			};

			step.FinishedDelegate = delegate () {
				infoBox.persistDialog = false;
				// Detaches BeginFinishStep so that a later close of the popup does not finish
				// another step.
				infoBox.OnCloseFinished -= BeginFinishStep;
				SaveStep(step);
			};
		}

		/// <summary>
		/// Points at the header help button through a 60 by 60 cutout. Closing the popup finishes
		/// the step and shows the rating popup. Pressing the cutout opens help and skips the rating
		/// popup, while pressing OK closes the popup with the rating popup still enabled.
		/// </summary>
		public void ShowHelp(TutorialStep step)
		{
			step.StartDelegate = delegate () {

				Button helpButton = ScreenManager.Instance.GetOverlay("Header").GetComponent<Header>().helpButton;

				RectTransform followRect = helpButton.GetComponent<RectTransform>();

				bool showRatingPopup = true;
				Action OnHelpPressedDelegate = () => {
					showRatingPopup = true;
					infoBox.OnExitPressed();
				};

				infoBox.OnCloseFinished = delegate () {
					infoBox.persistDialog = false;
					BeginFinishStep();
					if (showRatingPopup) 
						RateAppManager.Instance.ShowPopup(-1L);
				};
				
				infoBox.cutoutDelegate = delegate () {
					showRatingPopup = false;
					helpButton.onClick.Invoke();
				};

				infoBox.SetData(step, new GenericButton.Data[]{ new GenericButton.Data("OK", OnHelpPressedDelegate) } );
				infoBox.cutoutButton.center.sizeDelta = new Vector2(60f, 60f);
				infoBox.cutoutButton.offset = new Vector3(-35f, 0f, 0f);

				ShowDialog(followRect, new Vector3(0f, -640f, 0f));
			};

			step.FinishedDelegate = delegate () {
				infoBox.persistDialog = false;
				infoBox.OnCloseFinished -= BeginFinishStep;
				SaveStep(step);
			};
		}

		/// <summary>
		/// A non-null action from CheckForValidSubmission means the design cannot be submitted yet,
		/// so the top popup is dismissed and that action runs instead.
		/// </summary>
		public void SubmitNUFDesign()
		{
			ChallengeManager challengeManager = ChallengeManager.Instance;
			//attempt submit
			Action validateInvoker = challengeManager.CheckForValidSubmission();

			if (validateInvoker != null)
			{
				PopupManager.Instance.DismissPopup();
				validateInvoker();
				return;
			}
			PerformNUFSubmission();
		}

		/// <summary>
		/// Marks the tutorial complete, reports the step key and finishes the step as soon as it
		/// starts.
		/// </summary>
		private void TutorialCompleted(TutorialStep step)
		{
			step.StartDelegate = delegate () {
				mCompleted = true;
				KochavaManager.Instance.TutorialComplete(step.key);
				BeginFinishStep();
			};
		}

		/// <summary>
		/// Only one submission can be in flight at a time, and the spinner stays up until the
		/// callback clears mPendingSave. On success it schedules the voting notification, records
		/// the challenge, finishes the step and queues the name entry and reward popups. On failure
		/// it only releases SubmissionPending.
		/// </summary>
		private void PerformNUFSubmission()
		{
			if (mPendingSave)
			{
				return;
			}

			ChallengeManager challengeManager = ChallengeManager.Instance;

			mPendingSave = true;
			challengeManager.SubmissionPending = true;
			StartCoroutine(WaitForStepToSave());

			RoomData roomData = challengeManager.RoomData;
			ChallengeData challengeData = challengeManager.CurrentChallenge;

			List<int> items = new List<int>();

			List<FurnitureData> nufFurniture = ItemManager.availableItems.FindAll(delegate (FurnitureData x) {
				return x.contentType == FurnitureData.ContentType.NUF;
			});

			// Only empty slots get an item: each one takes the first NUF item whose category mask
			// matches the slot, so three slots with one filled add two ids.
			foreach (KeyValuePair<ObjectSpawnerBehavior, FurnitureData> kvp in roomData.Items)
			{
				if (kvp.Value == null)
				{
					FurnitureData match = nufFurniture.Find(delegate (FurnitureData x) {
						return ItemManager.CompareCategory(x.categoryMask, kvp.Key.category);
					});

					items.Add(match.id);
				}
			}

			Transaction transaction = new Transaction();
			transaction.OnFinished = (Transaction t) => {
				if (t.IsSuccess)
				{
					Engine.notification.ScheduleNUFVotingFinishedNotification(challengeData);
					UserManager.AddChallenge(challengeData);

					StartCoroutine(FinishStep());

					//Prompt name input
					PopupManager.Instance.QueuePopup("TutorialNameEntryPopup", null);

					PopupManager.Instance.QueuePopup("TutorialRewardPopup", (popup) => {
						ScreenManager.Instance.GetOverlay("Header").GetComponent<Header>().ShowContent(true);
						// Each toaster carries a zero amount along with the current wallet balance
						// for its currency.
						ToasterManager.PushRewardToaster(0, new TransactionItem(CurrencyCode.Cash, 0, UserManager.GetWalletValue(CurrencyCode.Cash)));
						ToasterManager.PushRewardToaster(0, new TransactionItem(CurrencyCode.Keys, 0, UserManager.GetWalletValue(CurrencyCode.Keys)));
						ToasterManager.PushRewardToaster(0, new TransactionItem(CurrencyCode.Diamonds, 0, UserManager.GetWalletValue(CurrencyCode.Diamonds)));

						popup.OnCloseFinished = () => {
							challengeManager.SubmissionPending = false;
							ChallengeManager.Instance.RoomData.Clear();
							ChallengeManager.Instance.ClearChallenge();
							ScreenManager.Instance.Transition(GameConstants.Screens.ChallengeFeedScreen);
						};
					});
				}
				else
				{
					challengeManager.SubmissionPending = false;
				}

				// Runs after both success and failure, which ends WaitForStepToSave.
				mPendingSave = false;
				PopupManager.Instance.DismissPopup();
			};

			transaction.ServerValidation = TransactionUtilities.Validation.SubmitNUFDesign(challengeManager.CurrentChallenge, roomData, items, transaction);

			UserManager.TryPurchase(transaction);
		}

		/// <summary>
		/// Parses the gameEvent of the step at stepIndex case-insensitively into a GameEvent, and
		/// throws if the name does not match one. A step with no event starts immediately.
		/// </summary>
		private void AddListenerForStep(TutorialStep step)
		{
			if (!string.IsNullOrEmpty(stepList[stepIndex].gameEvent))
			{
				GameEvent registerForEvent = (GameEvent)Enum.Parse(typeof(GameEvent), stepList[stepIndex].gameEvent, true);

				EventManager.AddListener(registerForEvent, TutorialEventHandler);
			}
			else
			{
				StartCoroutine(StartStep(stepList[stepIndex]));
			}
		}

		/// <summary>
		/// Called from StartStep after mCurrentStep has been set, and unregisters the handler by
		/// that step's event name.
		/// </summary>
		private void RemoveListenerForStep(TutorialStep step)
		{
			if (!string.IsNullOrEmpty(step.gameEvent))
			{
				GameEvent registerForEvent = (GameEvent)Enum.Parse(typeof(GameEvent), mCurrentStep.gameEvent, true);

				EventManager.RemoveListener(registerForEvent, TutorialEventHandler);
			}
		}

		/// <summary>
		/// Local progress is set to 1 at once, so CheckStepCompletion counts the step before the
		/// server replies. The reply clears mPendingSave whatever its result.
		/// </summary>
		private void SaveStep(TutorialStep step)
		{
			mPendingSave = true;

			Action<WebResponseData> responseFunc = delegate (WebResponseData responseObj) {
				mPendingSave = false;
			};

			UserManager.Instance.SaveQuest(step.key, 1, responseFunc);
			step.questData.progress = 1;
		}

		/// <summary>
		/// Starts the spinner routine with a 0.5 second delay argument, then polls once per frame
		/// until mPendingSave clears. Finally it stops that routine and fades the spinner out over
		/// 0.2 seconds.
		/// </summary>
		private IEnumerator WaitForStepToSave()
		{
			Coroutine fadeRoutine = StartCoroutine(loading.SetWithDelay(true, 0.5f));

			while (mPendingSave)
			{
				yield return 0;
			}

			StopCoroutine(fadeRoutine);

			loading.FadeOut(0.2f);
		}

		/// <summary>
		/// Changes quest progress in memory before SetNextStepIndex runs in Awake, so these updates
		/// count when the first incomplete step is chosen.
		/// </summary>
		private void UpdateTutorial()
		{
			//Temporary check to catch any existing users lost from old system
			if (PlayerPrefs.GetInt(kLegacyTutorial) == 1)
			{
				Action<WebResponseData> saveQuestsCallback = delegate (WebResponseData obj) {
					if (obj.success)
					{
						PlayerPrefs.DeleteKey(kLegacyTutorial);
					}
				};

				List<QuestData> questList = new List<QuestData>();
				foreach (TutorialStep step in stepList)
				{
					step.questData.progress = 1;
					questList.Add(step.questData);
				}

				UserManager.Instance.SaveQuests(questList, saveQuestsCallback);
			}

			TutorialStep tutorialFinished = stepList.Find(delegate (TutorialStep x) {
				return x.key == "Tutorial.Completed";
			});

			TutorialStep helpButtonFinished = stepList.Find(delegate (TutorialStep x) {
				return x.key == "Tutorial.HelpButton";
			});

			// Temporary check to support new Quests for existing players
			if (helpButtonFinished.questData.progress == 0 && tutorialFinished.questData.progress == 1)
			{
				helpButtonFinished.questData.progress = 1;
				UserManager.Instance.SaveQuest(helpButtonFinished.key, 1);
			}
		}

		/// <summary>
		/// Marks every step complete in memory and saves all of them in one batch; stepIndex is not
		/// moved.
		/// </summary>
		private void SkipTutorial()
		{
			List<QuestData> questList = new List<QuestData>();
			foreach (TutorialStep step in stepList)
			{
				step.questData.progress = 1;
				questList.Add(step.questData);
			}
			UserManager.Instance.SaveQuests(questList);
		}

		/// <summary>
		/// Active only while OnRails is true; logs each popup and screen change against the current
		/// stepIndex.
		/// </summary>
		private void AddLoggingListeners()
		{
			EventManager.AddListener(GameEvent.OnPopupOpened, LogPopup);
			EventManager.AddListener(GameEvent.OnScreenChanged, LogScreenChange);
		}

		private void RemoveLoggingListeners()
		{
			EventManager.RemoveListener(GameEvent.OnPopupOpened, LogPopup);
			EventManager.RemoveListener(GameEvent.OnScreenChanged, LogScreenChange);
		}

		private void LogPopup(object o)
		{
			PopupBase popup = o as PopupBase;
			PixlogManager.Instance.LogNUFStep(stepIndex, popup.name);
		}

		private void LogScreenChange(object o)
		{
			string screenName = o as string;
			PixlogManager.Instance.LogNUFStep(stepIndex, screenName);
		}
	}
}
