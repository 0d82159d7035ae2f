/*
 * Holds the signed-in player's data as a static UserData, plus a cache of other users' UserData,
 * and exposes both through static accessors and static change events. Awake registers the one
 * instance and installs the game data's user record through SetUserData. SetUserData forwards that
 * record's wallet, score, inventory and profile events to this class's events, and Awake then
 * starts fetching entry details. Purchases go through TryPurchase, which checks funds and asks the
 * server, and then through ApplyTransaction, which merges the server's reply and pushes reward
 * toasts; Reward makes local grants the same way. Network calls for entries, friends, quests, name
 * and profile picture each take a callback, and most use pending flags to refuse overlapping
 * requests. OnDestroy clears every event, the instance and the caches, so the static members work
 * only between Awake and OnDestroy of the registered instance.
 */
namespace com.dalvalin.space {
    using System;
    using System.IO;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.UI;
    using Prime31;
    using com.dalvalin.space.WebData;
    using MiniJSON;

    using Object = UnityEngine.Object;

    /// <summary>
    /// Static members that read mUserData without a null check fail before Awake has run and after
    /// OnDestroy. IsLoaded, HeaderDisplayString and SetUserName check for that first.
    /// </summary>
    public class UserManager : MonoBehaviour, ILoadable {
        /// <summary>
        /// Set by the first Awake. Later instances log an error and leave it alone, and OnDestroy
        /// clears it only when the destroyed object is this one.
        /// </summary>
        public static UserManager Instance;
        /// <summary>
        /// The signed-in player's record. It is replaced only through SetUserData, so its events
        /// stay forwarded to this class's events.
        /// </summary>
        private static UserData mUserData;

        /// <summary>
        /// Maps challenge id to entry details for the player. AddChallenge stores null here until a
        /// fetch fills the value in.
        /// </summary>
        public static Dictionary<int, EntryData> myEntries { get { return mUserData.entryDict; } }

        /// <summary>
        /// These static events outlive any listener's object, so OnDestroy sets each one to null to
        /// drop its subscribers when the manager goes away.
        /// </summary>
        public static event Action<TransactionItem> OnRewarded;
        public static event Action OnInventoryChanged;
        public static event Action OnWalletChanged;
        public static event Action OnScoreChanged;
        public static event Action OnProfileImageChanged;
        public static event Action OnQuestProgressChanged;
        public static event Action<ProfileData, ProfileData> OnProfileChanged;
        public static event Action OnProfileImageChosen;
        public static event Action OnFriendsUpdated;

        /// <summary>
        /// Cache of other users keyed by user id and filled by GetUser on demand. Each id maps to
        /// one shared UserData, so replies from friend, lookup and inventory requests all update
        /// the same object.
        /// </summary>
        private static Dictionary<int, UserData> userDataDict = new Dictionary<int, UserData>();

        /// <summary>
        /// True while a FetchMyEntries request is in flight. Later calls return at once until the
        /// request's callback clears it.
        /// </summary>
        private bool mFetchMyEntriesPending;
        public TextureWrapper profileTexture;

        public static UserData MyUserData { get { return mUserData; } }

        public bool IsLoaded {
            get { return Instance != null && mUserData != null; }
        }

        /// <summary>
        /// Each Raise helper checks for subscribers first, because invoking a null event delegate
        /// throws.
        /// </summary>
        private static void RaiseOnRewarded(TransactionItem reward) {
            if (OnRewarded != null) {
                OnRewarded(reward);
            }
        }

        private static void RaiseOnInventoryChanged() {
            if (OnInventoryChanged != null) {
                OnInventoryChanged();
            }
        }

        private static void RaiseOnWalletChanged() {
            if (OnWalletChanged != null) {
                OnWalletChanged();
            }
        }

        private static void RaiseOnScoreChanged() {
            if (OnScoreChanged != null) {
                OnScoreChanged();
            }
        }

        private static void RaiseOnProfileImageChanged() {
            if (OnProfileImageChanged != null) {
                OnProfileImageChanged();
            }
        }

        private void RaiseOnQuestProgressChanged() {
            if (OnQuestProgressChanged != null) {
                OnQuestProgressChanged();
            }
        }

        /// <summary>
        /// Public and static so it can be hooked to the record's OnProfileChanged in SetUserData.
        /// Profile changes on the record then pass straight through with their old and new values.
        /// </summary>
        public static void RaiseOnProfileChanged(ProfileData oldData, ProfileData newData) {
            if (OnProfileChanged != null) {
                OnProfileChanged(oldData, newData);
            }
        }

        private static void RaiseOnProfileImageChosen() {
            if (OnProfileImageChosen != null) {
                OnProfileImageChosen();
            }
        }

        /// <summary>
        /// Builds a new list of the inventory's keys on each call, so callers can change the list
        /// without touching the inventory.
        /// </summary>
        public static List<int> InventoryList {
            get { return mUserData.Inventory.Keys.ToList();}
        }

        public static int InventoryCount {
            get { return mUserData.InventoryCount;}
        }

        private static void RaiseOnFriendsUpdated() {
            if (OnFriendsUpdated != null) {
                OnFriendsUpdated();
            }
        }

        public static ProfileData MyProfile {
            get {
                return mUserData.profile;
            }
        }

        public float PlayerScore {
            get {
                return mUserData.profile.score;
            }
        }

        public static int UserId {
            get {
                return mUserData.user_id;
            }
        }

        public static string UserName {
            get { // if we don't have a name yet, just use the user id
                if (string.IsNullOrEmpty(mUserData.profile.name)) {
                    return UserId.ToString();
                }
                return mUserData.profile.name;
            }
        }

        /// <summary>
        /// -1 means "not read yet". The getter loads the spend value from the user info once and
        /// caches it; the setter overrides the cache without writing anything back to the info.
        /// </summary>
        private int totalSpent = -1;

        public int TotalDollarsSpent {
            get {
                if (totalSpent == -1) {
                    totalSpent = Util.GetInt(mUserData.info, "spend", 0);
                }
                return totalSpent;
            }
            set {
                totalSpent = value;
            }
        }

        /// <summary>
        /// Divides the stored spend by 100 before banding. A stored 15000 gives 150 and "twinkle",
        /// 50000 gives 500 and "star", and 100001 gives 1000.01 and "superstar". Zero or a negative
        /// value gives "non_spender".
        /// </summary>
        public string SpendLevel {
            get {
                float spend = TotalDollarsSpent / 100f;
                if (spend <= 0) {
                    return "non_spender";
                }
                if (spend > 0 && spend <= 200) {
                    return "twinkle";
                }
                if (spend > 200 && spend <= 1000) {
                    return "star";
                }
                return "superstar";
            }
        }

        public int AdsCount {
            get {
                return mUserData.adsCount;
            }
            set {
                mUserData.adsCount = value;
            }
        }

        /// <summary>
        /// Awake sets this to -1 to mean "not fetched yet". ParseFriendsJson replaces it with the
        /// server's total, and FriendsFetched tests for that.
        /// </summary>
        private int mFriendCount;
        public bool FriendsFetched {
            get { return mFriendCount >= 0; }
        }
        public int FriendCount {
            get { return mFriendCount; }
        }

        /// <summary>
        /// Ids of borrowable friends, in fetch order. FetchFriendsToBorrow uses the list's length
        /// as the next start index, and ParseFriendsJson skips ids that are already present.
        /// </summary>
        public List<int> facebookFriends = new List<int> ();
        private bool mFetchFriendsPending;
        private bool mProfilePicPending;
        public bool FetchFriendsPending {
            get { return mFetchFriendsPending; }
        }
        public bool ProfilePicPending {
            get { return mProfilePicPending; }
        }
        /// <summary>
        /// True once the loaded list reaches the server's total, for example a total of 10 with 10
        /// ids loaded. Before any fetch FriendsFetched is false, so this stays false.
        /// </summary>
        public bool IsAllFriendsRetrieved {
            get { return FriendsFetched && facebookFriends.Count >= FriendCount; }
        }

        /// <summary>
        /// Tells a pager whether index i already holds a loaded id. It does not ask the server.
        /// </summary>
        public bool HasMoreFriends (int i) {
            return i < facebookFriends.Count;
        }

        /// <summary>
        /// Read from the user info on every access. It returns 0 when the key is absent and applies
        /// no conversion to the stored long.
        /// </summary>
        public long NextBorrow {
            get { 
                return Util.GetLong (MyUserData.info, "nextBorrow", 0);
            }
        }

        /// <summary>
        /// Instance is set before SetUserData because SetUserData may start a coroutine through
        /// Instance, and FetchMyEntries also reads Instance for its pending flag.
        /// </summary>
        void Awake() {
            // A second manager logs and returns without subscribing or fetching. Its OnDestroy
            // then does nothing, because Instance is not that object.
            if (Instance != null) {
                Debug.LogError ("DUPLICATE MANAGER ERROR " + this);
                return;
            }
            Instance = this;

            SetUserData(Engine.GameData.userData);
            mFriendCount = -1;

            // Requests details for indices 0 to 19 of the entry list, after the range is clamped
            // to the list's length.
            FetchMyEntries(0, 20);
            DebugOverlay.AddButton ("User", "ClearFriendList", delegate {
                facebookFriends.Clear ();
            });
            DebugOverlay.AddButton ("User", "showLevelUp", delegate {
                PopupManager.Instance.QueuePopup("UserLevelUpPopup");
            });

            // Picking a photo from the Android album calls SetProfileImage with the chosen file's
            // path. OnDestroy removes this handler again.
            EtceteraAndroidManager.albumChooserSucceededEvent += SetProfileImage;

        }

        void OnDestroy() {
            if (Instance != this) {
                return;
            }

            OnRewarded = null;
            OnInventoryChanged = null;
            OnWalletChanged = null;
            OnScoreChanged = null;
            OnProfileImageChanged = null;
            OnQuestProgressChanged = null;
            OnProfileChanged = null;
            OnProfileImageChosen = null;
            OnFriendsUpdated = null;

            Instance = null;
            // With the record and the user cache cleared, static accessors that read them throw
            // until a new manager wakes.
            mUserData = null;
            userDataDict.Clear();

            EtceteraAndroidManager.albumChooserSucceededEvent -= SetProfileImage;
        }

        /// <summary>
        /// Asks the server for the user record and compares its key count with the local wallet.
        /// CheckKeysCallback decides the outcome.
        /// </summary>
        public static void CheckIfKeysAreCorrect (Action<int> IfIncorrect = null, Action IfCorrect = null) {
            UserServices.User(delegate(string data) {
                CheckKeysCallback(data, IfIncorrect, IfCorrect);
            });
        }

        /// <summary>
        /// When the counts differ, the server's count wins: the wallet is overwritten,
        /// OnWalletChanged fires, and IfIncorrect gets server minus local. For example, server 12
        /// and local 10 gives 2, and server 12 and local 15 gives -3.
        /// </summary>
        private static void CheckKeysCallback (string data, Action<int> IfIncorrect, Action IfCorrect) {
            var json = MiniJSON.Json.Deserialize(data) as Dictionary<string, object>;
            data = null;
            var curJson = Util.GetDict(json, "currency");
            var curValue = mUserData.GetWalletValue(CurrencyCode.Keys);
            var serValue = Util.GetInt(curJson, "keys");
            if (curValue == serValue) {
                if (IfCorrect != null) {
                    IfCorrect ();
                }
            } else {
                mUserData.SetCurrency(CurrencyCode.Keys, Util.GetInt (curJson, "keys"));
                RaiseOnWalletChanged ();

                if (IfIncorrect != null) {
                    IfIncorrect (serValue - curValue);
                }
            }
        }

        /// <summary>
        /// Creates and caches a bare UserData for an unknown id, so the same id returns the same
        /// object until OnDestroy clears the cache. The player's own record is not part of this
        /// cache.
        /// </summary>
        public static UserData GetUser (int userID) {
            UserData user;
            if (!userDataDict.TryGetValue(userID, out user)) {
                user = new UserData(userID);
                userDataDict.Add(userID, user);
            }
            return user;
        }

		public static int MaxTickets {
			get {
				return mUserData.MaxKeys;
			}
		}

        /// <summary>
        /// A null item, or the use of demo data, counts as available without checking the wallet.
        /// Otherwise the wallet check receives the item id and the count.
        /// </summary>
        public static bool ItemIsAvailable (FurnitureData data, int count = 1) {
            if (data == null) {
                return true;
            }
            if (ItemManager.Instance.usingDemoData) {
                return true;
            }
            bool insideCap =  mUserData.CheckWallet (CurrencyCode.Item, data.id, count);
            return insideCap;
        }

        public static bool ItemIsOwned (FurnitureData data) {
            return data == null ? false : mUserData.CheckWallet (CurrencyCode.Item, data.id);
        }

        /// <summary>
        /// Checks costs in order and stops at the first one the player cannot afford. A currency
        /// shortfall opens the out-of-currency popup and an item shortfall only logs. Server
        /// validation runs only when every cost passes.
        /// </summary>
        public static void TryPurchase(Transaction transactionData) {
            transactionData.Condense();// need to condense the data so cant buy 2 items for 30 keys when you only have 30 keys
            // if you cant afford anything, call outofcurrencypopup instead
            foreach (var cost in transactionData.costs) {
                if (CheckFunds(cost)) {
                    continue;
                }

                if (!TransactionUtilities.IsItemTransaction(cost.type)) {
                    ShowOOCPopup(transactionData);
                } else {
                    Debug.LogError("Missing item " + cost.type);
                }

                return;
            }

            // Call server to check if transaction is valid
            transactionData.ServerValidation();

        }

        /// <summary>
        /// Treats the server's reply as the truth: inventory, currency and profile are parsed from
        /// it rather than computed locally from the costs and rewards.
        /// </summary>
        public static void ApplyTransaction (Transaction transaction) {
            if (transaction.response.data == null) {
                Debug.LogError ("no response data");
                return;
            }

            // create a copy of the wallet so we can build the toast correctly
            Dictionary<int, int> startOfTransaction = MyUserData.CopyWallet;

            // Parsing has to come after the snapshot. If it ran first, the toaster would receive
            // the already-updated wallet.
            mUserData.ParseInventory(transaction.response.data);
            mUserData.ParseCurrency(transaction.response.data);
            mUserData.ParseProfile(transaction.response.data);

            foreach (var item in transaction.rewards) {
                ToasterManager.PushRewardToaster(startOfTransaction, item);
                RaiseOnRewarded(item);
            }

            // Goes through EventManager's GameEvent channel, which is separate from this class's
            // static OnInventoryChanged event.
            EventManager.Invoke(GameEvent.OnInventoryChanged);         
        }

        /// <summary>
        /// Every cost must pass. An empty cost list returns true.
        /// </summary>
        public static bool CheckFunds(Transaction transactionData) {
            foreach (var transaction in transactionData.costs) {
                if (!CheckFunds(transaction)) {
                    return false;
                }
            }
            return true;
        }

        public static bool CheckFunds(TransactionItem transaction) {
            return mUserData.CheckWallet(transaction.type, transaction.item_id, transaction.count_i);
        }

        private static void Spend(TransactionItem transaction) {
            mUserData.Spend(transaction.type, (int)transaction.type, transaction.count_i);
        }

        /// <summary>
        /// Grants one unit of the given item id. ignoreMax skips the wallet cap.
        /// </summary>
        public static void RewardItem(int id, bool ignoreMax = false) {
            Reward(new TransactionItem(CurrencyCode.Item, id, 1), ignoreMax);
        }

        /// <summary>
        /// A local grant with no server call. Negative counts are refused; otherwise the count is
        /// capped unless ignoreMax is set, the record is updated, and a toast and OnRewarded
        /// follow.
        /// </summary>
        public static void Reward(TransactionItem transaction, bool ignoreMax) {

            if (transaction.count_i < 0) {
                Debug.LogError ("attempting to reward a negative value");
                return;
            }

            // create a copy of the wallet so we can build the toast correctly
            Dictionary<int, int> startOfTransaction = MyUserData.CopyWallet;

            // The cap is applied to the transaction object before the record, the toaster and
            // OnRewarded read it, so all three see the same object.
            if (!ignoreMax) {
                MyUserData.CapAtMax (transaction);
            }
            mUserData.Reward (transaction);
            ToasterManager.PushRewardToaster(startOfTransaction, transaction);
            RaiseOnRewarded(transaction);
        }

        /// <summary>
        /// Passes the currency code's own numeric value in the slot where GetItemCount passes an
        /// item id, so one call shape serves both currencies and items.
        /// </summary>
        public static int GetWalletValue (CurrencyCode code) {
            return mUserData.GetWalletValue (code, (int)code);
        }

        public static int GetItemCount (int key) {
            return mUserData.GetWalletValue(CurrencyCode.Item, key);
        }

        /// <summary>
        /// Inserts the challenge before the first entry that ends earlier, or appends it if none
        /// does, which keeps a list in descending end-time order. With end times 30, 20, 10, a new
        /// 25 goes in at index 1. entryDict gets a null placeholder that a later fetch fills in.
        /// </summary>
        public static void AddChallenge(ChallengeData challengeData) {
            if (!mUserData.entryDict.ContainsKey(challengeData.Id)) {
                mUserData.entryDict.Add(challengeData.Id, null);
                int count = mUserData.entries.Count;
                int index;
                for (index = 0; index < count; ++index) {
                    // The end time of each existing entry is read through ChallengeManager, not
                    // from the entry itself.
                    ChallengeData entryData = ChallengeManager.Instance.GetChallengeByID(mUserData.entries[index].id);
                    if (entryData.EndTime < challengeData.EndTime) {
                        mUserData.entries.Insert(index, challengeData.WebData);
                        break;
                    }
                }
                if (index == count) {
                    mUserData.entries.Add(challengeData.WebData);
                }
                // Maps the challenge id to the index where it was placed.
                mUserData.entryIndexMap.Add(challengeData.WebData.id, index);
                
            }
        }

        /// <summary>
        /// A missing key leaves TryGetValue's out value at 0, so the first purchase stores 1.
        /// </summary>
        public static void IncrementPurchaseCount (StoreData storeData) {
            int currentCount = 0;
            MyUserData.buyRecord.TryGetValue(storeData.key, out currentCount);
            MyUserData.buyRecord[storeData.key] = currentCount + 1;
        }

        /// <summary>
        /// Returns 0 for a product that has never been bought.
        /// </summary>
        public static int GetPurchaseCount (string productID) {
            int currentCount = 0;
            MyUserData.buyRecord.TryGetValue(productID, out currentCount);
            return currentCount;
        }

        /// <summary>
        /// Returns the live list, not a copy, so any change a caller makes alters the player's
        /// entries.
        /// </summary>
        public static List<com.dalvalin.space.WebData.ChallengeData> GetEntryList () {
            return mUserData.entries;
        }

        public static bool ChallengeIsEntered(ChallengeData challengeData) {
            return mUserData.entryDict.ContainsKey(challengeData.Id);
        }

        private static void ShowOOCPopup(Transaction transactionData) {
            PopupManager.Instance.QueuePopup("OOCPopup", popup => {
                popup.SetData(transactionData);
            });
        }

        public static string HeaderDisplayString () {
            if (mUserData == null) {
                return string.Empty;
            }
            return mUserData.HeaderDisplayString ();
        }

        /// <summary>
        /// Moves the four forwarding subscriptions from the old record to the new one, so a
        /// replaced record's events no longer reach listeners. It then sorts entries by end date
        /// and fires the wallet, score and inventory events once, so listeners refresh against the
        /// new data.
        /// </summary>
        private static void SetUserData (UserData userData) {
            if (mUserData != null) {
                mUserData.OnWalletChanged -= RaiseOnWalletChanged;
                mUserData.OnScoreChanged -= RaiseOnScoreChanged;
                mUserData.OnInventoryChanged -= RaiseOnInventoryChanged;
                mUserData.OnProfileChanged -= RaiseOnProfileChanged;
            }
            mUserData = userData;

            mUserData.entries.Sort(com.dalvalin.space.WebData.ChallengeData.SortByEndDate);

            mUserData.OnWalletChanged += RaiseOnWalletChanged;
            mUserData.OnScoreChanged += RaiseOnScoreChanged;
            mUserData.OnInventoryChanged += RaiseOnInventoryChanged;
            mUserData.OnProfileChanged += RaiseOnProfileChanged;

            RaiseOnWalletChanged ();
            RaiseOnScoreChanged ();
            RaiseOnInventoryChanged ();

            // A flag of 0, or no stored flag at all, means the last picture upload was never
            // confirmed, so UploadImage retries it from the saved file. Instance must already be
            // set here.
            if (PlayerPrefs.GetInt ("UserImageUploaded") == 0) {
                Instance.StartCoroutine (UploadImage ());
            }
        }

        /// <summary>
        /// Fetches entry details for another user's entries in the range [startIndex, endIndex),
        /// clamped to the list; for example, 0..5 over three entries becomes 0..3. Only entries
        /// with no cached details, or with a changed status, are requested.
        /// </summary>
        public static void FetchEntries(UserData userData, int startIndex, int endIndex) {
            if (userData.FetchPending) {
                return;
            }

            List<com.dalvalin.space.WebData.ChallengeData> entryData = userData.entries;
            Dictionary<int, EntryData> dict = userData.entryDict;
            startIndex = Mathf.Clamp(startIndex, 0, entryData.Count);
            endIndex = Mathf.Clamp(endIndex, 0, entryData.Count);
            entryData = entryData.GetRange(startIndex, endIndex - startIndex);
            List<com.dalvalin.space.WebData.ChallengeData> fetchList = new List<com.dalvalin.space.WebData.ChallengeData>();
            string challengeIds = string.Empty;
            int range = entryData.Count;
            for (int i = 0; i < range; ++i) {
                challengeIds += entryData[i].id.ToString() + "\n";
                EntryData cachedData = null;
                dict.TryGetValue(entryData[i].id, out cachedData);
                if (cachedData == null || cachedData.StatusChanged) {
                    fetchList.Add(entryData[i]);
                }
            }

            if (fetchList.Count == 0) {
                return;
            }

            // Clears the pending flag first so that a failed reply does not block later fetches.
            // Reply entries without a challenge object are skipped; the others replace the cached
            // details under their challenge id.
            Action<WebResponseData> webCallback = delegate(WebResponseData webResponse) {
                userData.FetchPending = false;
                if (webResponse.data == null || !webResponse.success) {
                    Debug.LogError("Fetch Entries Error " + webResponse.originaljson);
                    return;
                }

                List<object> list = Util.GetList(webResponse.data, "entries");
                if (list == null) {
                    return;
                }

                int count = list.Count;
                for (int i = 0; i < count; ++i) {
                    Dictionary<string, object> entry = list[i] as Dictionary<string, object>;
                    if (entry == null) {
                        continue;
                    }
                    Dictionary<string, object> challenge = Util.GetDict(entry, "challenge");

                    if (challenge == null) {
                        continue;
                    }

                    EntryData mEntryData = new EntryData(entry);
                    dict[mEntryData.challenge.id] = mEntryData;
                }
                userData.RaiseOnDesignsLoaded();
            };

            // The flag is set only after the early returns, so a range with nothing to fetch never
            // leaves it set.
            userData.FetchPending = true;
            ChallengeServices.GetChallengeEntryDetails(fetchList, userData.user_id, WebResponseData.WebResponseCallback (webCallback));
        }

        /// <summary>
        /// Applies the same range rule as FetchEntries, but for the player, and is guarded by the
        /// manager's own pending flag. Entries whose details are cached and unchanged are dropped
        /// from the request.
        /// </summary>
        public static void FetchMyEntries (int startIndex, int endIndex, Action callback = null) {
            if (Instance.mFetchMyEntriesPending) {
                return;
            }

            startIndex = Mathf.Clamp(startIndex, 0, mUserData.entries.Count);
            endIndex = Mathf.Clamp(endIndex, 0, mUserData.entries.Count);

            List<com.dalvalin.space.WebData.ChallengeData> entryData = mUserData.entries.GetRange(startIndex, endIndex - startIndex);
            entryData.RemoveAll (new Predicate<com.dalvalin.space.WebData.ChallengeData>(FetchEntryFilter));
            // An empty request returns before the pending flag is set, so it never blocks later
            // calls.
            if (entryData.Count < 1) {
                return;
            }

            // The flag clears first, then the reply is merged into myEntries, then the record
            // announces its designs as loaded, even when the reply reported failure.
            Action<string> webCallback = delegate (string s) {
                Instance.mFetchMyEntriesPending = false;
                GetMyEntriesCallback (s);
                MyUserData.RaiseOnDesignsLoaded();
            };

            Instance.mFetchMyEntriesPending = true;

            ChallengeServices.GetChallengeEntryDetails(entryData, UserId, webCallback);
        }

        /// <summary>
        /// Returns true, which drops the entry from the request, only when cached details exist and
        /// their status has not changed.
        /// </summary>
        private static bool FetchEntryFilter (com.dalvalin.space.WebData.ChallengeData webChallengeData) {
            EntryData e = null;
            myEntries.TryGetValue (webChallengeData.id, out e);
            return e != null && !e.StatusChanged;
        }

        /// <summary>
        /// Parses the raw reply, then stores each entry under its challenge id with the player's
        /// profile attached, overwriting any earlier details.
        /// </summary>
        private static void GetMyEntriesCallback (string s) {
            var webResponse = new WebResponseData(s);
            if (!webResponse.success) {
                Debug.LogError("Fetch Entries Error " + webResponse.originaljson);
                return;
            }

            var list = Util.GetList(webResponse.data, "entries");
            if (list == null) {
                return;
            }

            var count = list.Count;
            for (var i = 0; i < count; ++i) {
                var entryDict = list[i] as Dictionary<string, object>;
                if (entryDict == null) {
                    continue;
                }
                var entry = new EntryData(entryDict);
                myEntries[entry.challenge.id] = entry;
                entry.profile = MyProfile;
            }
        }

        public static EntryData GetMyEntryData (int id) {
            return mUserData.GetEntryData (id);
        }
        /// <summary>
        /// Sets the name locally first and then asks the server. A transport failure or a refused
        /// reply restores the previous name; only the refused path also resets the input field's
        /// text.
        /// </summary>
        public static void SetUserName(InputField inputField, string newName, bool showFailMessage = true) {
            if (mUserData == null || mUserData.profile == null) {
                return;
            }

            var currentName = mUserData.profile.name;
            // Empty names and unchanged names never reach the server.
            if (string.IsNullOrEmpty (newName) || currentName == newName) {
                return;
            }

            mUserData.profile.name = newName;

            // A refused reply can carry its own message dictionary, which replaces this default
            // before the popup is shown.
            var failMessage = new GenericPopup.Message {
                title = "Unable to change name",
                text = "Sorry, we were unable to reach the server, try again later",
                buttonDatas = new [] { 
                    new GenericButton.Data ("CONTINUE \uE005", PopupManager.Instance.DismissPopup)
                }
            };

            Action<string> failCallback = delegate (string s) {
                if (showFailMessage) {
                    PopupManager.Instance.Message(failMessage);
                }
                mUserData.profile.name = currentName;
            };

            Action<WebResponseData> successCallback = delegate(WebResponseData webResponse) {
                if (!webResponse.success) {
                    var message = Util.GetDict(webResponse.data, "message");
                    if (message != null) {
                        failMessage = new GenericPopup.Message(message);
                    }

                    if (showFailMessage) {
                        PopupManager.Instance.Message(failMessage);
                    }

                    mUserData.profile.name = currentName;
                    if (inputField != null) {
                        inputField.text = currentName;
                    }
                    return;
                }
                return;
            };
            UserServices.SetProfileName(newName, successCallback, failCallback);
        }

        public static void OpenCameraRoll() {
            EtceteraAndroid.promptForPictureFromAlbum(UserId.ToString());
        }

        /// <summary>
        /// Receives the path of the picked file. It reads the bytes, keeps their EXIF orientation
        /// for ProcessImage, and decodes them; when decoding succeeds, ProcessImage crops, rotates
        /// and uploads the image. OnProfileImageChosen fires whether or not decoding succeeded.
        /// </summary>
        private static void SetProfileImage (string s) {
            var bytes = File.ReadAllBytes(s);
            imageOrentation = ImageUtilities.ExtractExifOrentation (bytes);
            // The 2x2 size is only an initial size, because LoadImage resizes the texture to fit
            // the decoded image.
            var texture2D = new Texture2D(2, 2);
            if (texture2D.LoadImage(bytes)) {
                texture2D = ProcessImage (texture2D);
                var wrapper = AssetManager.GetTexture (s, DownloadType.WWW);
                wrapper.texture = texture2D;
                Instance.profileTexture = wrapper;
                bytes = null;
                MemoryManager.Instance.CleanMemory ();
            }
            RaiseOnProfileImageChosen ();
        }

        /// <summary>
        /// Set by SetProfileImage and read by ProcessImage, so the rotation follows the most
        /// recently picked file. Its starting value is 1.
        /// </summary>
        private static int imageOrentation = 1;

        /// <summary>
        /// Crops the centered square, rotates it by the stored orientation, uploads it as a JPEG
        /// and writes a copy under the persistent data path. It then destroys the input texture and
        /// returns the new one.
        /// </summary>
        public static Texture2D ProcessImage (Texture2D texture2D) {
            if (texture2D == null) {
                return null;
            }

            int x, y;
            int width = texture2D.width;
            int height = texture2D.height;
            // For an 800x600 image the crop starts at x=100 and covers a 600x600 square. For
            // 600x800 it starts at y=100.
            if (width > height) {
                x = (width - height) / 2;
                y = 0;
                width = height;
            } else {
                x = 0;
                y = (height - width) / 2;
                height = width;
            }

            var pixels = texture2D.GetPixels (x, y, width, height);
            ImageUtilities.RotatePixels (ref pixels, ref width, ref height, imageOrentation);
            var texture = new Texture2D (width, height);
            texture.SetPixels (pixels);
            texture.Apply ();

            var bytes = texture.EncodeToJPG();
            // The upload flag is cleared before the request, so if UploadCallback never reports
            // success, SetUserData retries from the saved file the next time it runs.
            PlayerPrefs.SetInt ("UserImageUploaded", 0);
            Instance.mProfilePicPending = true;
            UserServices.SetUserPublicProfileImage (bytes, UploadCallback);

            string path = Application.persistentDataPath + "/profileImages/";
            if (!Directory.Exists(path)) {
                Directory.CreateDirectory(path);
            }
            File.WriteAllBytes(path + WebServiceManager.UserId + ".jpg", bytes);

            // The caller's texture is destroyed here, so callers must use only the texture that is
            // returned.
            Destroy(texture2D);
            texture2D = null;

            return texture;
        }

        /// <summary>
        /// On success it marks the upload as done. If the server returns an image url, it stores
        /// the url on the profile and starts loading that texture, and OnProfileImageChanged fires
        /// through WrapperLoadedCallback when the texture arrives. A failed upload only clears the
        /// pending flag.
        /// </summary>
        private static void UploadCallback (WebResponseData responseData) {
            Instance.mProfilePicPending = false;
            if (responseData.success) {
                PlayerPrefs.SetInt ("UserImageUploaded", 1);
                var url = Util.GetString (responseData.data, "image_url", string.Empty);
                if (!string.IsNullOrEmpty (url)) {
                    MyProfile.image = url;
                    var t = AssetManager.GetTexture (url, DownloadType.ServerRender);
                    t.callback += WrapperLoadedCallback;
                    Instance.profileTexture = t;
                    AssetManager.LoadTexture(t, false);
                }
            }
        }

        private static void WrapperLoadedCallback (Texture t) { // change profile picture to match 
            RaiseOnProfileImageChanged ();
        }

        /// <summary>
        /// Retries the upload from the saved JPEG. It stops if the file is absent or the load
        /// reports an error; otherwise it re-encodes the loaded texture and sends it with the same
        /// callback that ProcessImage uses.
        /// </summary>
        static IEnumerator UploadImage () {
            string localPath = AssetManager.LOCAL_PATH + "profileImages/" + UserId + ".jpg";
            string filePath = AssetManager.ToSavedPath ("profileImages/" + UserId + ".jpg");

            if (!File.Exists (localPath)) {
                yield break;
            }
            Texture2D tex = new Texture2D(2, 2);
            WWW www = new WWW(filePath);
            yield return www;
            
            if (!string.IsNullOrEmpty (www.error)) {
                yield break;
            }

            www.LoadImageIntoTexture (tex);

            var bytes = tex.EncodeToJPG ();
            UserServices.SetUserPublicProfileImage (bytes, UploadCallback);
            Destroy (tex);
            tex = null;
        }
        
        static void OnImageLoadFailed (string message) {
            Debug.LogError (message);
        }

        /// <summary>
        /// The reply is wrapped and handed to SyncQuestsCallback, which ignores a failed reply.
        /// </summary>
        public void FetchQuestProgress() {
            Action<string> successCallback = delegate(string s) {
                WebResponseData data = new WebResponseData(s);
                SyncQuestsCallback(data);
            };
            UserServices.GetQuestProgress(successCallback);
        }

        /// <summary>
        /// Saves one quest's progress. The caller's callback runs only on success, whereas
        /// SaveQuests runs its callback in every case.
        /// </summary>
        public void SaveQuest(string key, int progress, Action<WebResponseData> callback = null) {
            Action<string> successCallback = delegate(string s) {
                WebResponseData data = new WebResponseData(s);
                if (data.success) {
                    SyncQuestsCallback(data);
                    if (callback != null) {
                        callback(data);
                    }
                }
            };
            UserServices.SetQuestProgress(key, progress, successCallback);
        }

        public void SaveQuests(List<QuestData> dataList, Action<WebResponseData> callback = null) {
            Action<string> successCallback = delegate(string s) {
                WebResponseData data = new WebResponseData(s);
                SyncQuestsCallback(data);
                if (callback != null) {
                    callback(data);
                }
            };
            UserServices.SetQuestProgress(dataList, successCallback);
        }

        /// <summary>
        /// A failed reply leaves the quest data unchanged and raises nothing.
        /// </summary>
        public void SyncQuestsCallback(WebResponseData responseObj) {
            if (!responseObj.success) {
                return;
            }
            mUserData.ParseQuests(responseObj.data);
            RaiseOnQuestProgressChanged();
        }
        
        /// <summary>
        /// Joins the version label, the ids from PixlogManager, the OS and the device model with
        /// newline-and-bar separators, and ends with a blank line.
        /// </summary>
        public static string CollectUserDeviceInfo() {
            string userInfo = VersionManager.GetVersionLabel() + "\n | "
                + PixlogManager.Instance.GetUserID() + "\n | "
                + PixlogManager.Instance.GetUnityID() + "\n | " 
                + PixlogManager.Instance.GetAdId() + "\n | "
                + SystemInfo.operatingSystem + "\n | " 
                + SystemInfo.deviceModel + "\n\n";
            return userInfo;
        }

        /// <summary>
        /// Pages friends from the server. Without resetCache it continues from the number already
        /// loaded, so with 8 loaded and fetchCount 4 it requests start 8, count 4. With resetCache
        /// it restarts at 0 and replaces the list when the reply arrives. A call while a fetch is
        /// pending, or with a count of 0 or less, does nothing.
        /// </summary>
        public void FetchFriendsToBorrow (bool resetCache = false, int fetchCount = 4, Action<WebResponseData> callback = null) {
            if (mFetchFriendsPending || fetchCount <= 0) {
                return;
            }

            int startIndex = resetCache ? 0 : facebookFriends.Count;
            mFetchFriendsPending = true;

            Action<WebResponseData> successCallback = delegate(WebResponseData response) {
                // On failure the caller's callback is not called; only the pending flag clears.
                if (!response.success) {
                    Debug.LogError ("error in fetch friends");
                    mFetchFriendsPending = false;
                    return;
                }
                if (resetCache) {
                    facebookFriends = new List<int> ();
                }
                ParseFriendsJson (response.data);
                callback.SafeInvoke(response);
                mFetchFriendsPending = false;
            };

            SocialServices.FetchFriends("sleeping,designValue", "asc,desc", startIndex, fetchCount, successCallback);
        }

        /// <summary>
        /// Stores the server's total, appends only ids not already in the list so that overlapping
        /// pages add no duplicates, and raises OnFriendsUpdated.
        /// </summary>
        void ParseFriendsJson (Dictionary<string, object> data) {
            mFriendCount = Util.GetInt (data, "total");
            var list = ParseBorrowableFriends (data);
            list.RemoveAll (delegate(int id) {
                return facebookFriends.Contains (id);
            });
            facebookFriends.AddRange (list);
            RaiseOnFriendsUpdated();

        }

        /// <summary>
        /// Returns the ids of friend entries that carry a userId. Each friend's cached UserData is
        /// updated from its entry, so later GetUser calls see that data.
        /// </summary>
        public List<int> ParseBorrowableFriends (Dictionary<string, object> data) {
            var friends = Util.GetList (data, "friends");
            List<int> idList = new List<int>();
            foreach (object item in friends) {
                var friend = item as Dictionary<string, object>;
                if (friend.ContainsKey("userId")) {
                    int userID = Util.GetInt(friend, "userId");
                    idList.Add(userID);
                    UserData ud = GetUser(userID);
                    ud.SetForeignUser(friend);
                }
            }
            return idList;
        }

        /// <summary>
        /// Marks the user as pending and looks them up; on success it fills the cached record. The
        /// callback runs on both outcomes.
        /// </summary>
        public void FetchUserDetails (UserData userData, Action callback = null) {
            userData.LookupPending = true;
            Action<WebResponseData> successCallback = delegate(WebResponseData response) {
                userData.LookupPending = false;
                if (!response.success) {
                    callback.SafeInvoke();
                    return;
                }
                Dictionary<string, object> json = response.data;
                userData.SetForeignUser(json);
                callback.SafeInvoke();
            };
            UserServices.UserLookup (userData.user_id, successCallback);
        }

        /// <summary>
        /// Flips the favorite flag at once and chooses the request from the new value. A failed
        /// reply flips it back.
        /// </summary>
        public void ToggleFavorite (int id) {
            var userData = GetUser (id);
            userData.borrowInfo.favorite = !(userData.borrowInfo.favorite);

            Action<WebResponseData> successCallback = delegate(WebResponseData response) {
                if (!response.success) {
                    userData.borrowInfo.favorite = !(userData.borrowInfo.favorite); // undo
                }
            };

            if (userData.borrowInfo.favorite) {
                SocialServices.Favorite (userData.user_id, successCallback);
            } else {
                SocialServices.UnFavorite (userData.user_id, successCallback);
            }
        }

        /// <summary>
        /// The reply can hold several users, and each one's inventory is parsed into that user's
        /// own cached record. A null user, or one whose request is already pending, returns without
        /// calling the callback.
        /// </summary>
        public void FetchForeignInventory (UserData userData, Action callback = null) {
            Action<WebResponseData> successCallback = delegate(WebResponseData response) {
                userData.InventoryPending = false;
                if (response.success) {
                    var list = Util.GetList(response.data, "users");
                    foreach (var item in list) {
                        var ol = item as Dictionary<string, object>;
                        int userId = Util.GetInt(ol, "userId");
                        var user = UserManager.GetUser(userId);
                        user.ParseInventory(ol);
                    }
                }
                callback.SafeInvoke();
            };
            if (userData != null) {
                if (userData.InventoryPending) {
                    return;
                }
                userData.InventoryPending = true;
                SocialServices.FetchInventory (userData.user_id, successCallback);
            }
        }

        public void FlagUser(int userId, bool flagName, bool flagPicture) {
            if (flagName) {
                UserServices.FlagUserName(userId);
            }
            if (flagPicture) {
                UserServices.FlagProfilePicture(userId);
            }
        }

        /// <summary>
        /// Chooses UnFollow or Follow from the state before the toggle, flips the local state at
        /// once, and flips it back if the server refuses. FollowPending blocks a second toggle
        /// until the reply arrives.
        /// </summary>
        public static void ToggleFollow(UserData userData) {
            if (userData.social == null || userData.FollowPending) {
                return;
            }
            userData.FollowPending = true;
            var followFunc = userData.social.followed? (Action<int, Action<WebResponseData>>)SocialServices.UnFollow : SocialServices.Follow;
            userData.ToggleFollow();
            followFunc(userData.user_id, delegate(WebResponseData response) {
                userData.FollowPending = false;
                if (!response.success) {
                    userData.ToggleFollow(); // undo
                }
            });
        }
    }
}
