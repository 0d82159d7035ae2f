/*
 * Displays one challenge's details: cost and reward, prizes, requirements, series rewards, end
 * time, the player's own entry and top designs. A footer button changes its label and action
 * depending on whether the popup was opened from the feed or from the room. SetData stores the
 * challenge and calls Refresh, which redraws every section; while enabled, Refresh is also hooked
 * to the room's OnDataChanged. Child rows are made in Awake or grown on demand, and after that
 * they are only shown or hidden. Update polls ChallengeManager every frame to swap the footer
 * button for a load wheel while anything is pending.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MovementEffects;

namespace com.dalvalin.space
{
	public class ChallengeInfoPopup : PopupBase {
		public ScrollRect parentScroll;
		public ImageLoader myDesignImage;
		public SponsorLogo sponsorGroup;
		public SeriesTimeline seriesTimeline;
		public GameObject loadWheel;
		public GameObject unpurchasedWarning;
		public Button footerButton;
		public Text footerButtonLabel;
		public Text titleLabel;
		public Text subtitle;
		public Text endTimeLabel;
		public Text earnCostLabel;
		public Text descripltionLabel;
		public Text requirementDescription;
		public Graphic[] categoryColorGraphics;
		public Image warningBG;
		public Text warningLabel;

		public GameObject footer;
		public GameObject prizePrefab;
		public GameObject seriesPrizePrefab;
		public GameObject requirementPrefab;
		public GameObject bonusPrefab;
		public GameObject topDesignPrefab;
		public GameObject seriesPrizeGrid;
		public GameObject prizeGrid;
		public GameObject requirementGrid;
		public GameObject bonusGrid;
		public GameObject liveGroup;
		public GameObject pastGroup;
		public GameObject myDesignGroup;

		public GameObject topDesignsGroup;
		public GameObject topDesignsGrid;
		public GameObject prizeGroup;
		public GameObject borrowGroup;
		public LabelArrowAnimation arrowAnimation;
		public StarBar myScoreBar;
		public Text myScoreLabel;
		public GameObject[] NUFToggles;
		public GameObject[] seriesGroups;
		public BorrowItemGroup borrowItemGroup;
		/// <summary>
		/// Row pools only grow; rows past the current count are hidden, never destroyed.
		/// </summary>
		private List<SeriesPrizeScroll> seriesScrolls = new List<SeriesPrizeScroll>();
		private List<PrizeButton> prizeButtons = new List<PrizeButton>();
		private List<RequirementButton> requirementButtons = new List<RequirementButton>();
		private List<InfoDesignLayout> topDesignButtons = new List<InfoDesignLayout>();

		private ChallengeData mData;
		/// <summary>
		/// Set from SetData's fromSelection. It chooses feed behaviour in ShowDetails, ShowWarning,
		/// SetRequirementButtons and OnExitPressed.
		/// </summary>
		private bool mFromFeed = false;
		/// <summary>
		/// OnPrizeButtonPressed ignores presses while this is true; SetData resets it to false.
		/// </summary>
		private bool mLoadingChallenge = false;
		/// <summary>
		/// Last NUF state applied to NUFToggles by CheckNUF. ShowWarning reads it before CheckNUF
		/// runs in Refresh, so it sees the value from the previous refresh.
		/// </summary>
		private bool isNUF = false;

		/// <summary>
		/// Set by ShowWarning to the spawner selector for the current warning; OnBackPressed runs
		/// it before closing.
		/// </summary>
		System.Action backAction;
		/// <summary>
		/// Chosen by ShowDetails and run by OnFooterButtonPressed.
		/// </summary>
		System.Action footerAction;

        public ChallengeInfoPopup()
		{

		}

		public override void OpenPopup() {
		}

		public override void Awake()
		{
            base.Awake();

            // Four prize rows are made once, so SetPrizeButtons can show at most four prizes.
            for (int i = 0; i < 4; i++)
            {
                GameObject prefab = prizePrefab;
                PrizeButton prize = Util.AddChild(prizeGrid.transform, prefab, i).GetComponent<PrizeButton>();
                SafeSet.SafeSetActive(prize.border, false);
                SafeSet.SafeSetActive(prize.divider, true);
                prizeButtons.Add(prize);
                // The lambda captures this iteration's prize, so each listener reports its own
                // row.
                SafeSet.AddListener(prize.prizeButton, () => OnPrizeButtonPressed(prize));
            }

			// Ten cells are made up front, so SetTopDesigns shows at most ten leaderboard entries.
			for (int i = 0; i < 10; i++) {
				var button = Util.AddChild(topDesignsGrid.transform, topDesignPrefab).GetComponent<InfoDesignLayout>();
				topDesignButtons.Add(button);
			}
			var grid = topDesignsGrid.GetComponent<GridLayoutGroup>();
			var size = grid.cellSize;
			// Each cell is half the popup's width, and its height is that width times
			// CanvasLayers.imageRatio. For example, a 720-wide popup gives cells 360 wide.
			var width = GetComponent<RectTransform>().rect.width / 2;
			size.x = width;
			size.y = width * CanvasLayers.imageRatio;
			grid.cellSize = size;

		}

		private void OnEnable() {
			UserManager.MyUserData.OnDesignsLoaded += SetMyDesign;
			// The room is subscribed only if it exists at enable time; a room created later will
			// not trigger Refresh until the popup is enabled again.
			if(ChallengeManager.Instance.RoomData != null)
			ChallengeManager.Instance.RoomData.OnDataChanged += Refresh;
		}

		private void OnDisable() {
			if (UserManager.Instance != null && UserManager.MyUserData != null) {
				UserManager.MyUserData.OnDesignsLoaded -= SetMyDesign;	
			}
			// Clears the images of the player's design and of every top design cell when hidden.
			myDesignImage.Clear ();
			foreach (var top in topDesignButtons)
				top.imageLoader.Clear ();

			if(ChallengeManager.Instance.RoomData != null)
			ChallengeManager.Instance.RoomData.OnDataChanged -= Refresh;
		}

		/// <summary>
		/// A null challenge is stored but nothing is redrawn, and mFromFeed is updated even then.
		/// The layout is rebuilt first so rect sizes read during the redraw are current.
		/// </summary>
		public void SetData(ChallengeData data, bool fromSelection) {
			mFromFeed = fromSelection;

			mData = data;
			if (data == null)
				return;
			LayoutRebuilder.ForceRebuildLayoutImmediate (transform as RectTransform);
			mLoadingChallenge = false;
			Refresh ();
		}

		public override void Refresh()
		{
			// Only the first entry of Rewards is shown as the earned cash; the cost is shown in
			// keys.
			earnCostLabel.text = string.Format("Cost {0}  Earn {1}", 
                TextFormat.Currency(mData.Cost, GameConstants.Icons.Keys), 
                TextFormat.Currency(mData.Rewards[0].count_i, GameConstants.Icons.Cash));

			titleLabel.text = mData.Title.ToUpper ();
			subtitle.text = mData.Subtitle.ToUpper ();
			descripltionLabel.text = mData.Description.ToString ();
			requirementDescription.text = mData.RequirementDescription;
			SetEndTimeLabel();
			// The sponsor bar height is derived from the sponsor image width through
			// SPONSOR_SIZES, before the sponsor data is set.
			var barHeight = Util.GetImageHeight(sponsorGroup.imageLoader.GetImageWidth() , Constants.SPONSOR_SIZES);
			sponsorGroup.SetData(mData.Sponsor, "feed_img", barHeight);

			sponsorGroup.gameObject.SetActive (mData.Sponsor != null);

			// Order matters. Requirement rows must exist before ShowWarning, whose back actions
			// walk requirementButtons.
			SetColors ();
			SetPrizeButtons();
			SetRequirementButtons();
			SetSeries();
			ShowDetails(mFromFeed);
			ShowWarning(mFromFeed);
			CheckNUF();
		}

		/// <summary>
		/// From the feed, the footer reads ENTER CHALLENGE and enters a live challenge, or reads
		/// About Voting otherwise. From the room, it reads ENTER and submits when CanSubmit passes,
		/// or reads BACK, which runs backAction and closes.
		/// </summary>
		private void ShowDetails(bool fromFeed){
			var borrows = new List<BorrowData>();
			// Borrowed items come only from the room; with no room the list stays empty and the
			// borrow group hides.
			if (ChallengeManager.Instance.RoomData != null) {
				 borrows = ChallengeManager.Instance.RoomData.GetBorrowedItems;
			}
			var live = ChallengeManager.IsChallengeAvailable(mData);
			var past = ChallengeUtilities.IsChallengeInPast(mData);
			var nuf = ChallengeUtilities.IsChallengeNUF(mData);
			var borrow = !fromFeed && borrows.Count > 0;
			// The free-text requirement description shows from the feed, or when there are no
			// requirement rows to list.
			requirementDescription.gameObject.SetActive(
				fromFeed || mData.Requirements == null || mData.Requirements.Length == 0);
			requirementGrid.gameObject.SetActive(!fromFeed);
			var canSubmit = CanSubmit();
			SafeSet.SetText(footerButtonLabel, canSubmit ? "ENTER" : "BACK");
			arrowAnimation.ReverseDirection = canSubmit;

			var buttonText = string.Empty;

			System.Action buttonDelegate;
			var reverseDirection = false;
			if (fromFeed) {
				buttonDelegate = live ? (Action) EnterChallenge : OnAboutVotingPressed;
				buttonText = live ? "ENTER CHALLENGE" : "About Voting";
				arrowAnimation.ReverseDirection=false;
			}
			else {
				buttonText = canSubmit ? "ENTER" : "BACK";
				buttonDelegate = canSubmit ? (Action) OnSubmitPressed : OnBackPressed;
				reverseDirection = !canSubmit;
			}
			arrowAnimation.ReverseDirection=reverseDirection;
			SafeSet.SetText(footerButtonLabel, buttonText);
			footerAction = buttonDelegate;

			// The past group stays hidden for NUF challenges even when they are past.
			SafeSet.SafeSetActive(pastGroup, past && !nuf);
			SafeSet.SafeSetActive(liveGroup, live);
			SafeSet.SafeSetActive(prizeGroup, live);
			SafeSet.SafeSetActive(borrowGroup, borrow);
			if (borrow) {
				borrowItemGroup.SetData(borrows[0]);
			}
			// From the feed, the load wheel hides and the footer shows unless the challenge is
			// past and not NUF. From the room, loading state decides instead.
			if (fromFeed) {
				loadWheel.SetActive(false);
				footer.SetActive(!past || nuf );
			}
			else {
				SetLoadingStatus();
			}

			// Past challenges show the player's entry and request the leaderboard. Top designs
			// stay hidden until SetTopDesigns gets results.
			if (past) {
				SetMyDesign();
				topDesignsGroup.SetActive (false);
				LeaderboardServices.FetchTopDesigns (mData.Id, SetTopDesigns);
			}

			if (fromFeed) {
				PixlogManager.Instance.LogChallengeButtonClickEvent (mData.Id, "challenge_enter");
			} else {
				PixlogManager.Instance.LogShowEventPanel(mData.Id, canSubmit);	
			}
		}

		private void SetSeries() {
			SeriesData series = ChallengeManager.Instance.GetSeriesForChallenge(mData.Id);
			var hasSeries = series != null;
			for (int i = 0; i < seriesGroups.Length; i++) {
				seriesGroups[i].SetActive(hasSeries);
			}
			if (!hasSeries)
				return;
			seriesTimeline.SetData(series, mData.Id);
			
			var oldCount = seriesScrolls.Count;
			// Grows the pool to the reward count. For example, with a pool of 2 and a series with
			// 3 rewards, one scroll is added; a later series with 1 reward hides the other 2.
			while (seriesScrolls.Count < series.rewards.Count) {
				SeriesPrizeScroll scroll = Util.AddChild(seriesPrizeGrid, seriesPrizePrefab).GetComponent<SeriesPrizeScroll>();
				scroll.scrollRect.SetParentScroll(parentScroll);
				seriesScrolls.Add(scroll);
			}
			// This runs only after growth. Removing the handler before adding it keeps each scroll
			// subscribed exactly once.
			if (oldCount != seriesScrolls.Count) {
				LayoutRebuilder.ForceRebuildLayoutImmediate(seriesPrizeGrid.transform as RectTransform);
				foreach (var scroller in seriesScrolls) {
					scroller.prizeGrid.OnRowPressed -= OnPrizeButtonPressed;
					scroller.prizeGrid.OnRowPressed += OnPrizeButtonPressed;
				}
			}
			for (int i = 0; i < seriesScrolls.Count; ++i) {
				var scroller = seriesScrolls[i];
				scroller.gameObject.SetActive(i < series.rewards.Count);
				if (i >= series.rewards.Count)
					continue;
				scroller.SetData(series.rewards[i]);
				scroller.SetColor(series.baseColor);
				// The label gets this reward's required entry count out of the number of
				// challenges in the series.
				scroller.SetEntryRequiredLabel(series.rewards[i].entryCountRequired, series.challengeIds.Count);
			}
		}

		private void SetColors()
		{
			var color = mData.Color;
			for (int i = 0; i < categoryColorGraphics.Length; ++i) {
				SafeSet.SetColor(categoryColorGraphics [i], color);
			}
		}

		private void SetPrizeButtons()
		{
			for (int i = 0; i < prizeButtons.Count; ++i) {
				prizeButtons[i].gameObject.SetActive(i < mData.Prizes.Length);
				if (i >= mData.Prizes.Length)
					continue;

				prizeButtons[i].Data = mData.Prizes[i].Transaction;
				// Stars are shown with one decimal, so 4 stars reads 4.0.
				var details = string.Format("\uE028 {0} Prize", mData.Prizes[i].stars_f.ToString("0.0"));
				prizeButtons[i].SetScoreLabel(details);
			}
		}

		/// <summary>
		/// One button per requirement, as RequirementsPanel does for the room: the list only grows
		/// and buttons past the count are hidden. From the feed the grid is hidden and none show.
		/// </summary>
		private void SetRequirementButtons()
		{
			// A null Requirements array counts as zero rows.
			var count = mFromFeed || mData.Requirements == null ? 0 : mData.Requirements.Length;
			while (requirementButtons.Count < count) {
				requirementButtons.Add(Util.AddChild(requirementGrid, requirementPrefab).GetComponent<RequirementButton>());
			}
			for (int i = 0; i < requirementButtons.Count; ++i) {
				requirementButtons[i].gameObject.SetActive(i < count);
				if (i < count)
					requirementButtons[i].SetData(mData.Requirements[i]);
			}
		}

		/// <summary>
		/// Builds the time remaining, then the category (only when there is no sponsor and the
		/// category is neither None nor Tutorial), then the sponsor name, then the series name,
		/// each joined by a dash. A sponsored series challenge, for example, gets time, sponsor and
		/// series.
		/// </summary>
		void SetEndTimeLabel() {			
			string ending = TextFormat.ChallengeTimeRemaining(mData.EndTime);
			if(mData.Category != ChallengeCategory.None && 
				mData.Category != ChallengeCategory.Tutorial &&
				mData.Sponsor == null) {
				ending += " - " + mData.Category.ToString().ToUpper();
			}
			var sponsor = mData.Sponsor;
			if (mData.Sponsor != null) {
				ending += " - " + mData.Sponsor.displayName.ToUpper();
			}						
			var series = mData.SeriesData;
			if(series != null){
				ending += " - " + series.name.ToUpper();
			}

			SafeSet.SetText(endTimeLabel, ending);
		}

		/// <summary>
		/// This also handles OnDesignsLoaded, so it runs again once entries arrive. If the entry is
		/// not cached yet, it requests the ten entries starting at its index in entryIndexMap and
		/// leaves the image empty until then.
		/// </summary>
		private void SetMyDesign(){
			var hasEntry = mData != null && UserManager.ChallengeIsEntered(mData);
			SafeSet.SafeSetActive(myDesignGroup, hasEntry);

			if (!hasEntry)
				return;
			EntryData entry = null;
			UserManager.myEntries.TryGetValue(mData.Id, out entry);

			if (entry == null) {
				if(!UserManager.MyUserData.entryIndexMap.ContainsKey(mData.Id))
					return;
				var index = UserManager.MyUserData.entryIndexMap[mData.Id];
				UserManager.FetchMyEntries(index,index+10,null);
			}
			else {
				// The render height comes from the popup width through ROOM_RENDER_SIZES and fills
				// the URL's format placeholder.
				var height = Util.GetImageHeight((int)(transform as RectTransform).rect.width, Constants.ROOM_RENDER_SIZES );
				var renderUrl = entry.image_resize_url;
				if (!string.IsNullOrEmpty(renderUrl)) {
					renderUrl = string.Format(renderUrl, height);
					myDesignImage.SetData(renderUrl, DownloadType.ServerRender);
				}

				myScoreBar.gameObject.SetActive(entry.ShouldShowScore);
				myScoreLabel.gameObject.SetActive(entry.ShouldShowScore);
				if (entry.ShouldShowScore) {
					myScoreBar.SetValue(entry.score, false);
					SafeSet.SetText(myScoreLabel, TextFormat.Stars(entry.score));
				}
			}
		}

		private void SetTopDesigns(WebResponseData webResponse) {
			// Unity's overloaded equality makes this true once the popup is destroyed, so a late
			// leaderboard response is ignored.
			if (this==null)
				return;
			if (!webResponse.success)	{
				topDesignsGroup.SetActive(false);
				return;
			}
			var entries = new List<EntryData>();
			var data = Util.GetList(webResponse.data, "leaderboard");
			// Each leaderboard item is read as a dictionary and wrapped in EntryData; entries
			// beyond the ten cells are not shown.
			for (int i = 0; i < data.Count; ++i) {
                var entry = data[i] as Dictionary<string, object>;
				entries.Add(new EntryData(entry));
			}
			for (int i = 0; i < topDesignButtons.Count; ++i) {
				if (topDesignButtons [i] == null) {
					continue;
				}
				topDesignButtons[i].gameObject.SetActive(i < entries.Count);
				if (i >= entries.Count)
					continue;
				topDesignButtons[i].SetData(entries[i]);
			}
			SafeSet.SafeSetActive(topDesignsGroup, entries.Count > 0);
		}

		/// <summary>
		/// Cycles textBox through the three strings forever, waiting timeBetween seconds after each
		/// one; it stops only when the coroutine is ended from outside.
		/// </summary>
		IEnumerator<float> _ThreeStateAnimation(float timeBetween, Text textBox, string state1, string state2, string state3) {
			while (true) {
				textBox.text = state1;
				yield return Timing.WaitForSeconds(timeBetween);

				textBox.text = state2;
				yield return Timing.WaitForSeconds(timeBetween);

				textBox.text = state3;
				yield return Timing.WaitForSeconds(timeBetween);
			}
		}

		/// <summary>
		/// Takes the first case that matches, in this order. First, CheckRequirements(false) fails
		/// while CheckRequirements(true) passes. Then other unmet requirements, unpurchased
		/// required items, unfilled required spawners and unpurchased optional items. Last, for NUF
		/// challenges only, unplaced optional items. Every case but the last sets a spawner
		/// selector as backAction.
		/// </summary>
		private void ShowWarning(bool fromSelection){
			backAction = null;
			if (fromSelection) {
				unpurchasedWarning.SetActive (false);
				return;
			}
			var room = ChallengeManager.Instance.RoomData;
			if (room == null)
				return;
			// Items in invalid spawners are removed first, so the checks below see the room
			// without them.
			room.RemoveAnyItemsInInvalidSpawners ();
			var purchased = ChallengeManager.Instance.CheckRequirements(true);
			var others = ChallengeManager.Instance.CheckRequirements(false);
			var full = room.IsFull;

			bool unpurchasedRequired = RoomUtilities.ContainsUnpurchased (room );
			bool unpurchasedOptional = RoomUtilities.ContainsOptionalUnpurchased (room);
			bool active = true;
			if (!others && purchased) {			
				warningBG.color = GameConstants.Colors.RuleRed;
				warningLabel.text = "Requirement items have not been purchased.";
				backAction = SelectRequirementSpawner;
			}
			else if(!others) {
				warningBG.color = GameConstants.Colors.RuleRed;
				warningLabel.text = "Requirements listed above have not been met.";
				backAction = SelectPreviewingRequirementSpawner;
			}
			else if (unpurchasedRequired) {
				warningBG.color = GameConstants.Colors.RequiredBlue;
				warningLabel.text = "Not every required item has been purchased.";
				backAction = SelectPreviewSpawner;

			}
			else if (!full) {
				warningBG.color = GameConstants.Colors.RequiredBlue;
				warningLabel.text = "Not every required item has been filled.";
				backAction = SelectEmptySpawner;
			}
			else if (unpurchasedOptional) {
				warningBG.color = GameConstants.Colors.OptionalPurple;
				warningLabel.text = "Not every optional item has been purchased.";
				backAction = SelectOptionalPreviewSpawner;
			}
			else if(ChallengeUtilities.IsChallengeNUF(mData) && room.FurntitureCount != room.Items.Count) {
				warningBG.color = GameConstants.Colors.OptionalPurple;
				warningLabel.text = "Not every optional item has been placed.";
			}
			else {
				active = false;
			}
			// For NUF challenges whose requirements pass, the banner hides whichever case matched.
			if (isNUF && others)
				active = false;
			unpurchasedWarning.SetActive(active);
		}

        /// <summary>
        /// Opens DesignInfoScreen for the cached entry and closes the popup. Nothing happens if the
        /// challenge is not entered or its entry is not cached yet.
        /// </summary>
        public void OnMyDesignButtonPressed() {
            var hasEntry = mData != null && UserManager.ChallengeIsEntered(mData);
            SafeSet.SafeSetActive(myDesignGroup, hasEntry);
            if (!hasEntry)
                return;
            EntryData entry = null;
            UserManager.myEntries.TryGetValue(mData.Id, out entry);
            if (entry == null)
                return;
            ScreenManager.Instance.Transition("DesignInfoScreen", entry);

            OnExitPressed();
        }

        public void OnFooterButtonPressed() {
            if (footerAction != null) {
                footerAction();
            }
        }
        public void EnterChallenge() {
			// Ignored while closing or while a challenge is already loading; afterwards the footer
			// is checked against the loading flags.
			if (isClosing || ChallengeManager.Instance == null || ChallengeManager.Instance.ChallengeLoading)
				return;			
			ChallengeManager.Instance.TryEnterChallenge(mData);
			SetLoadingStatus ();
		}

		void OnBackPressed() {
			if (backAction != null) {
				backAction();
			}
			OnExitPressed();
		}

		/// <summary>
		/// When opened from the feed, closing also abandons the challenge before the base close
		/// runs.
		/// </summary>
		public override void OnExitPressed() {
			if (mFromFeed) {
				ChallengeManager.Instance.AbandonChallenge();
			}
			base.OnExitPressed();
		}

		/// <summary>
		/// Ignored while closing or while a submission is pending. NUF designs go to
		/// TutorialManager. Rooms with unpurchased optional items queue UnpurchasedItemsPopup and
		/// dismiss this one. While a spawner is loading, the submit is deferred; otherwise the room
		/// is submitted at once.
		/// </summary>
		void OnSubmitPressed() {
			if (isClosing || ChallengeManager.Instance == null || ChallengeManager.Instance.SubmissionPending)
				return;
			var hasOptional = RoomUtilities.ContainsOptionalUnpurchased(ChallengeManager.Instance.RoomData);
			if (ChallengeUtilities.IsChallengeNUF(mData)) {
				TutorialManager.Instance.SubmitNUFDesign();}
			else if (hasOptional) {
				PopupManager.Instance.QueuePopup("UnpurchasedItemsPopup");
				PopupManager.Instance.DismissPopup();
			}
			else if (ChallengeManager.Instance.SpawnerLoading) {
				// Storing the action also makes SetLoadingStatus show the wheel until the spawner
				// load ends.
				ChallengeManager.Instance.SpawnerLoadFinishAction = ChallengeManager.Instance.SubmitRoomDesign;
			}
			else {
				ChallengeManager.Instance.SubmitRoomDesign ();
			}
			SetLoadingStatus ();
		}

		void Update () {
			// Polls every frame so the wheel and footer follow ChallengeManager's loading flags.
			SetLoadingStatus ();
		}

		void SetLoadingStatus() {
			if (isClosing || ChallengeManager.Instance == null)
				return;
			// && binds tighter than ||, so a spawner load counts only while a deferred action
			// waits on it.
			var loading = ((ChallengeManager.Instance.ChallengeLoading || 
							ChallengeManager.Instance.SpawnerLoadFinishAction != null && ChallengeManager.Instance.SpawnerLoading ||
							ChallengeManager.Instance.SubmissionPending));
			loadWheel.SetActive(loading);
			footerButton.gameObject.SetActive(!loading);
		}

		/// <summary>
		/// Also receives row presses from the series prize scrolls. Only item prizes open
		/// FurnitureInfoScreen; currency prizes and rows without a TransactionItem do nothing.
		/// </summary>
		void OnPrizeButtonPressed(UIRowBase button) {
			if (isClosing || mLoadingChallenge)
				return;
			var item = button.Data as TransactionItem;
			if (item == null || item.type != CurrencyCode.Item)
				return;
			var data = ItemManager.GetByItemID(item.item_id);
			ScreenManager.Instance.Transition("FurnitureInfoScreen", data);
			OnExitPressed();
		}

		void OnAboutVotingPressed() {
			ScreenManager.Instance.Transition("AboutVotingScreen");
			OnExitPressed();
		}

		/// <summary>
		/// Clicks the first visible requirement row that is not checked, letting that row's own
		/// handler act.
		/// </summary>
		void SelectRequirementSpawner() {
			foreach (var requirementButton in requirementButtons) {
				if (!requirementButton.gameObject.activeSelf)
					continue;
				if ( !requirementButton.IsChecked()) {
					requirementButton.button.onClick.Invoke();
					break;
				}
			}
		}

		/// <summary>
		/// Finds the first visible requirement whose rule fails on the room, then selects a preview
		/// spawner whose furniture matches that rule's parameters.
		/// </summary>
		void SelectPreviewingRequirementSpawner() {
			foreach (var requirementButton in requirementButtons) {
				if (!requirementButton.gameObject.activeSelf)
					continue;
				var ruleData = requirementButton.GetData();
				var otherMet = RuleEvaluation.Check(ChallengeManager.Instance.RoomData, ruleData, false);
				if (!otherMet) {
					var spawner2 = RoomUtilities.FindPreviewSpawner(ChallengeManager.Instance.RoomData,
						(spawner) => {
							bool opt = RuleEvaluation.CheckParameters(spawner.FurnitureData, ruleData);
							return opt;
						});
					ChallengeManager.Instance.SelectSpawner(spawner2, false, true );
					break;
				}
			}
		}


		/// <summary>
		/// These three selectors differ only in what they search for: a free required spawner, a
		/// previewing required one, or a previewing optional one. Each passes its result to
		/// SelectSpawner with the same flags.
		/// </summary>
		public void SelectEmptySpawner() {
			var spawner = RoomUtilities.FindFreeSpawner(
				ChallengeManager.Instance.RoomData,
				(match) => match.IsRequired && match.IsValidForRules());
			ChallengeManager.Instance.SelectSpawner(spawner, false, true );
		}

		public void SelectPreviewSpawner() {
			var spawner = RoomUtilities.FindPreviewSpawner(
				ChallengeManager.Instance.RoomData,
				(match) => match.IsRequired && match.IsValidForRules());
			ChallengeManager.Instance.SelectSpawner(spawner, false, true);
		}
		public void SelectOptionalPreviewSpawner() {
			var spawner = RoomUtilities.FindPreviewSpawner(
				ChallengeManager.Instance.RoomData,
				(match) => !match.IsRequired && match.IsValidForRules());
			ChallengeManager.Instance.SelectSpawner(spawner, false, true);
		}


		void CheckNUF() {
			// Toggles are set only when the NUF state changes, and they show for non-NUF
			// challenges. Since isNUF starts false, a first non-NUF challenge leaves them as they
			// are in the scene.
			if (ChallengeUtilities.IsChallengeNUF(mData) == isNUF)
				return;
			isNUF = ChallengeUtilities.IsChallengeNUF(mData);
			for (int i = 0; i < NUFToggles.Length; i++) {
				NUFToggles[i].SetActive(!isNUF);
			}
		}


		bool CanSubmit() {
			RoomData data = ChallengeManager.Instance.RoomData;
			// With no room loaded, submitting is allowed; otherwise the room must be full and pass
			// CheckRequirements(false).
			return data == null || (data.IsFull && ChallengeManager.Instance.CheckRequirements(false));
		}

		#region Virtuals

		public override void OnScrimPressed()
		{
            // Drops any deferred spawner action, such as a pending submit, before closing.
            ChallengeManager.Instance.SpawnerLoadFinishAction = null;
			OnExitPressed();
		}

        #endregion
    }
}
