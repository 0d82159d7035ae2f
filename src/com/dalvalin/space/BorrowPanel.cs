/*
 * Runs the slide-out panel for borrowing items from friends, polling each frame and rebuilding its
 * contents through a dirty flag. Search changes, friend list updates and pending fetches mark it
 * dirty, and Update then calls Refresh. Refresh updates the cooldown timer and the button look,
 * and rebuilds the scroll only while the panel is open. The scroll shows either the friend list or
 * one friend's inventory, depending on whether a friend is selected through ChallengeManager.
 * Selecting a spawner can open or close the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

namespace com.dalvalin.space
{
	public class BorrowPanel : MonoBehaviour 
	{
		public Animator animator;
		public UIScroll uiScroll;

		public RectTransform buttonLabelRect;
		public RectTransform openButtonRect;
		public RectTransform panelRect;
		public RectTransform centerViewport;
		public NoBorrowLayout noBorrowLayout;


		public Button openButton;
		public Button closeButton;
		public SearchBar searchBar;

		public Image[] borrowButtonBGs;
		public Text timerLabel;
		public Text borrowButtonLabel;
		public GameObject normalGroup; 
		public GameObject cooldownGroup;
		public Text noItemsLabel;
		public RectTransform spinner;

		[Header("Row Prefabs")]
		public UIScrollHeader friendRulesPrefab;
		public UIScrollHeader backToFriendsPrefab;
		public UIRowBase moreFriendsPrefab;
		public UIRowBase borrowFriendPrefab;
		public UIRowBase borrowButtonPrefab;

		/// <summary>
		/// fetchRowCount is how many rows one paging request should fill. gridCount is the number
		/// of columns, set in Awake.
		/// </summary>
		private int fetchRowCount = 4; // fetch 4 rows of items when we reach the bottom of the scroll
		private int gridCount;			// how many items per row in the scroll

		private bool IsDirty { get; set; }
		private bool isOpen;
		public bool IsOpen {get {return isOpen;}}

		private bool inCooldown;
		private bool isTablet;

		public Vector2 FriendPosition { get; set; }

		private bool mFetchFriendsPending = false;

		private UserData mfriend;
		private Vector2 panelPosition = Vector2.zero;

		private ObjectSpawnerBehavior mSelectedSpawner;

		private void Awake()
		{
			isTablet = Engine.device != null && Engine.device.isTablet();
			// Gives 5 columns on tablets and 3 on other devices.
			gridCount = isTablet ? 5 : 3;

			// These subscriptions are undone in OnDestroy.
			searchBar.OnChanged += SetDirty;
			ChallengeManager.OnFriendSelected += HandleOnFriendSelected;
			ChallengeManager.OnSpawnerSelected += HandleOnSpawnerSelected;
			UserManager.OnFriendsUpdated += SetDirty;

			spinner.gameObject.SetActive(false);
		}

		private void OnEnable()
		{
			float width = CanvasLayers.Rect.width;
			// Stretches the panel to the full canvas width each time the panel is enabled.
			panelRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);

			SetDirty();	
			Set(isOpen);
		}

		private void OnDestroy()
		{
			if(searchBar != null)
				searchBar.OnChanged -= SetDirty;
			ChallengeManager.OnFriendSelected -= HandleOnFriendSelected;
			ChallengeManager.OnSpawnerSelected -= HandleOnSpawnerSelected;
			UserManager.OnFriendsUpdated -= SetDirty;
		}


		public void Set(bool open)
		{
			// Playing at normalized time 1.0 jumps to the end of the state, so the panel snaps
			// open or shut without animating. Open and Close animate through the bool instead.
			animator.Play(open ? "Open" : "Close", 0, 1.0f);
			animator.SetBool("open", open);
			isOpen = open;

			if(open) {
				Refresh();
			} else {
				SetButtonLabel();
			}
		}

		public void Open()
		{
			// Open does nothing while the panel is already open or a borrow cooldown is running.
			if(isOpen)
				return;

			if(inCooldown)
				return;

			isOpen = true;
			Refresh();
			animator.SetBool("open", true);
		}

		public void Close()
		{
			if(!isOpen)
				return;

			isOpen = false;
			SetButtonLabel();

			animator.SetBool("open", false);
		}


		public void Connect()
		{
			Action onLoggedIn = () =>
			{	
				// After the Facebook login finishes, the panel is marked dirty so it can leave the
				// NotConnected state.
				SetDirty();
				WebServiceManager.Login();
			};

			FacebookManager.Instance.EnsureFullyLoggedIn(onLoggedIn);
		}






		private void Update()
		{
			if(inCooldown)
				UpdateTimer();

			if(mfriend == null) {
				// fetch a few more rows if we're getting close to the bottom
				var friendIds = UserManager.Instance.facebookFriends;
				int friendCount = UserManager.Instance.FriendCount;

				// Fetches when the friend total is still unknown (-1), or when fewer friends are
				// loaded than exist while the open panel is scrolled to the bottom.
				if(friendCount == -1 || (friendIds.Count < friendCount && uiScroll.Scroll.normalizedPosition.y <= 0 && isOpen)) {
					// fetch the right # of items to fill out the scroll's last row
					// before adding extra rows
					int lastRowFill = gridCount - Mathf.Abs((uiScroll.CountLayouts - 1) % gridCount);
					int fetchCount = (fetchRowCount - 1) * gridCount + lastRowFill;

					UserManager.Instance.FetchFriendsToBorrow(false, fetchCount, null);
				}

				// Remembered so the friend list can scroll back here after leaving a friend's
				// inventory.
				FriendPosition = uiScroll.Scroll.normalizedPosition;
			}

			// A change in pending state forces a rebuild so the spinner and the no-items message
			// update.
			if(mFetchFriendsPending != IsPending) {
				mFetchFriendsPending = IsPending;
				IsDirty = true;
			}

			if(IsDirty) {
				Refresh();
			}
		}

		private void Refresh()
		{
			IsDirty = false;

			UpdateTimer();
			SetButtonLabel();

			if(isOpen) {
				RefreshItemScroll();
			}
		}


		/// <summary>
		/// inCooldown is true while NextBorrow is still in the future, and SetButtonLabel and
		/// GetBorrowState read it.
		/// </summary>
		private void UpdateTimer()
		{
			long nextBorrow = UserManager.Instance.NextBorrow;
			inCooldown = nextBorrow > CSTime.Now;

			timerLabel.text = GameConstants.Icons.Clock + TextFormat.TimeRemainingShort(nextBorrow, true);

			if(!inCooldown) {
				SetButtonLabel();
			}
		}

		private void SetButtonLabel()
		{
			borrowButtonLabel.color = isOpen ? Color.black : GameConstants.Colors.FacebookBlue;

			cooldownGroup.SetActive(inCooldown);
			normalGroup.SetActive(!inCooldown);

			// In cooldown, the button backgrounds turn light grey and the timer shows. Otherwise
			// they are white and the normal group shows.
			Color color = inCooldown ? GameConstants.Colors.LightGrey : Color.white;
			for(int i = 0; i < borrowButtonBGs.Length; i++) {
				SafeSet.SetColor(borrowButtonBGs, color);
			}

			SafeSet.SafeSetActive(timerLabel, inCooldown);
		}


		private void RefreshItemScroll()
		{
			uiScroll.Clear(false);

			// figure out what state we're in
			BorrowState state = GetBorrowState();

			// For any state other than Ready, the message layout replaces the scroll contents.
			noBorrowLayout.gameObject.SetActive(state != BorrowState.Ready);

			// use the NoBorrowLayout instead of adding guff to the ItemScroll
			if(state != BorrowState.Ready) {
				noBorrowLayout.Data = state;
			} else {
				// populate the item (friend) scroll
				bool isRequired = mSelectedSpawner != null && mSelectedSpawner.IsRequired;

				if(mfriend == null)
					ShowFriends();
				else
					ShowFriendInventory(mfriend);

				// message if everything's filtered out
				bool showNoItemsMsg = mfriend != null && !mFetchFriendsPending && uiScroll.Count == 1;	// 1 row => header
				// The && binds tighter than ||. The message replaces the rows whenever a friend is
				// shown and the spawner is not required, or when nothing matched and nothing is
				// pending.
				bool hideExtraRows = mfriend != null && (!isRequired || showNoItemsMsg && !mFetchFriendsPending);

				if(hideExtraRows) {
					SafeSet.SetText(noItemsLabel, isRequired ? "SORRY, NO ITEMS MEET YOUR\nFILTER SELECTION" : "ONLY BLUE BUBBLES MAY\nBE SELECTED FOR BORROWING");
				}

				SafeSet.SafeSetActive(noItemsLabel, hideExtraRows);

				uiScroll.Refresh();

				// The spinner is hidden whenever the message is shown.
				SetLoadingSpinner(mFetchFriendsPending && !hideExtraRows);
			}
		}
			
		// add the full friend list + invite button
		private void ShowFriends()
		{
			// header
			uiScroll.AddHeader(null, friendRulesPrefab);

			// friends + empties
			List<int> friendIds = UserManager.Instance.facebookFriends;

			// not fetched? bye!
			if(UserManager.Instance.FriendCount > 0 && friendIds.Count == 0)
				return;

			// Gives 4 on phones (3*2-2) and 3 on tablets (5*1-2). The invite row follows the
			// friend at that index. With only 3 friends on a phone the loop never reaches 4, so
			// the row is appended at the end.
			int inviteIndex = InviteIndex;
			int numFriends = friendIds.Count;
			for(int i = 0;  i < numFriends; i++) {
				uiScroll.AddLayout(friendIds[i], borrowFriendPrefab);

				if(i == inviteIndex)					// add invite row in the middle
					uiScroll.AddLayout(null, moreFriendsPrefab);
			}

			if(numFriends <= inviteIndex) 				// append if short
				uiScroll.AddLayout(null, moreFriendsPrefab);
		}


		// add the selected friend's holdings
		private void ShowFriendInventory(UserData friend)
		{
			// lamesauce name tweaking
			string friendName = friend.GetSocialName();
			// Keeps only the first space-separated word of the name for the header.
			friendName = friendName.Split(new char[] {' '})[0];
			uiScroll.AddHeader(string.Format("{0}'S INVENTORY", friendName.ToUpper()), backToFriendsPrefab);

			bool isRequired = mSelectedSpawner != null && mSelectedSpawner.IsRequired;

			// For a spawner that is not required, only the header is added, and RefreshItemScroll
			// shows the blue-bubble message.
			if(!isRequired)
				return;

			// items
			Vector3 bb = searchBar.currentBoundingBox;
			var check = (ItemManager.GetFilterGroup("FitsInsideBoundingBox") as FilterGroupVector3).ItemsMatch;

	        Dictionary<int, int> friendInventory = friend.Inventory;

			List<FurnitureData> items = new List<FurnitureData>();
			HashSet<int> borrowedIds = friend.borrowInfo.borrowedItems;
			foreach(KeyValuePair<int, int> inventoryItem in friendInventory)
			{
				// Skips items the friend has already lent out.
				if(borrowedIds.Contains(inventoryItem.Key))
					continue;

				FurnitureData f = ItemManager.GetByItemID(inventoryItem.Key);

				// Keeps only known items with requiredLevel 0, and records whether each fits the
				// search bar's current bounding box.
				if(f != null && f.requiredLevel == 0)
				{
					f.UpdateBoundingBoxPassCheck(bb, check);
					items.Add(f);
				}
			}

			searchBar.sourceList = items;
		
			// The search bar filters the source list, and the filtered result is what gets sorted
			// and shown.
			items = searchBar.filteredDataList;
			items.Sort(BorrowInventorySort);

			foreach(FurnitureData f in items)
			{
				uiScroll.AddLayout(f, borrowButtonPrefab);
			}
		}


		/// <summary>
		/// Orders items that fit the bounding box first, then items still borrowable (a
		/// storeEndTime of 0 counts as no end), then the newest storeStartDate first, then
		/// ascending id.
		/// </summary>
		public static int BorrowInventorySort(FurnitureData a, FurnitureData b)
		{
			// inventory items that don't fit in the bounding box go to the end
			if(a.fitsInsideBoundingBox != b.fitsInsideBoundingBox)
				return b.fitsInsideBoundingBox.CompareTo(a.fitsInsideBoundingBox);

			// secondarily show unborrowable items at the end
			bool aIsUnborrowable = a.storeEndTime > 0L && a.storeEndTime < CSTime.Now;
			bool bIsUnborrowable = b.storeEndTime > 0L && b.storeEndTime < CSTime.Now;
			if(aIsUnborrowable != bIsUnborrowable)
				return aIsUnborrowable.CompareTo(bIsUnborrowable);

			// then in reverse chronological order according to 
			// date and item id (this matches the placeableitems
			// order in the furniture store)
			if(a.storeStartDate != b.storeStartDate)
				return b.storeStartDate.CompareTo(a.storeStartDate);

			return a.id - b.id;
		}

		/// <summary>
		/// The checks run in priority order, so a cooldown hides the login and no-friends states.
		/// </summary>
		public BorrowState GetBorrowState()
		{
			if(UserManager.Instance.NextBorrow > CSTime.Now)
				return BorrowState.Cooldown;

			if(!FacebookManager.Instance.IsLoggedIn)
				return BorrowState.NotConnected;

			if(UserManager.Instance.FriendCount == 0)
				return BorrowState.NoFriends;

			return BorrowState.Ready;
		}

		private void LateUpdate()
		{
			float panelWidth = panelRect.rect.width;
			// The button is moved only when this value changes from the one stored in
			// panelPosition.
			float width = -panelWidth * panelRect.pivot.x;

			if(width != panelPosition.x)
			{
				Vector3 buttonPosition = openButtonRect.anchoredPosition;
				// For example, with pivot x 1, panel width 600, button width 80 and label x 10: x
				// = -600 + 80 + 10 = -510. The clamp range is [80-600+10, 0] = [-510, 0], so x
				// stays -510.
				buttonPosition.x = -panelRect.rect.width * panelRect.pivot.x + openButtonRect.rect.width + buttonLabelRect.anchoredPosition.x;
				buttonPosition.x = Mathf.Clamp(buttonPosition.x, openButtonRect.rect.width - panelRect.rect.width + buttonLabelRect.anchoredPosition.x, 0);
				openButtonRect.anchoredPosition = buttonPosition;

				panelPosition.x = width;
			}
		}


		public void SetDirty()
		{
			IsDirty = true;
		}

		private void SetLoadingSpinner(bool state)
		{
			spinner.gameObject.SetActive(state);

			if(state) {
				// With at most one layout, the spinner is centered in the viewport. Otherwise the
				// content grows by the spinner's height plus 8 and the spinner sits last, at its
				// bottom.
				if(uiScroll.CountLayouts <= 1) {
					spinner.SetParent(centerViewport);
					spinner.anchoredPosition = Vector2.zero;

				} else {
					// set the height of the content rect to make room for the spinner and parent it on the scroll's bg
					RectTransform r = uiScroll.Scroll.content;
					r.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, r.rect.size.y + spinner.GetComponent<RectTransform>().sizeDelta.y + 8);
					spinner.SetParent(r);
					spinner.anchoredPosition = new Vector2(0, 22);

					spinner.SetAsLastSibling();
				}
			} else {
				// shorten the scroll!
				RectTransform r = uiScroll.Scroll.content;
				// Restores the content height to the scroll's own size, removing the room added
				// for the spinner.
				r.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, uiScroll.GetSize().y);
			}
		}




		private void HandleOnFriendSelected()
		{
			// A null friend means going back to the friend list, so the saved scroll position is
			// restored.
			mfriend = ChallengeManager.Instance.SelectedFriend;

			uiScroll.Clear(false);
			RefreshItemScroll();

			if(mfriend == null) {
				uiScroll.SetScrollNormalizedPosition(FriendPosition);
			}
		}

		/// When a placed item/obstacle is selected, ensure that the borrow
		/// panel closes if a blue colored item is selected. Only in that case
		/// the clicked item is in the scene as a preexisting item and clicking
		/// it doesn't initiate anything related to the borrowing flow.
		private void HandleOnSpawnerSelected() {
			var preClickedBorrowData = ChallengeManager.Instance.RoomData.GetBorrowData(mSelectedSpawner);

			// refresh reference
			mSelectedSpawner = ChallengeManager.Instance.CurrentSpawner;
			var postClickedBorrowData = ChallengeManager.Instance.RoomData.GetBorrowData(mSelectedSpawner);

			// Acts only when the borrow data changes between the old spinner and the new one. Open
			// still refuses during a cooldown.
			if(postClickedBorrowData != preClickedBorrowData) {
				if(postClickedBorrowData == null) {
					Close();
				} else {
					Open();
				}
			}
		}


		private bool IsPending {
			get {
				// While the friend list shows, this reflects the friend fetch. While a friend is
				// selected, it reflects that friend's inventory load.
				return mfriend == null ? UserManager.Instance.FetchFriendsPending : mfriend.InventoryPending;
			}
		}


		private int InviteIndex
		{
			get {
				int rows = isTablet ? 1 : 2;
				int inviteIndex = gridCount * rows - 2;
				
				return inviteIndex;
			}
		}
	}
}
