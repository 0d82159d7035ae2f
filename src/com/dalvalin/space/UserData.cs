using System;
using System.Collections.Generic;

namespace com.dalvalin.space
{
    /// <summary>
    /// A player as the server describes them: profile, wallet, inventory, entries and quests. The
    /// local player's comes from the login; others are filled in by SetForeignUser. Each Parse
    /// method reads its own key of the dictionary given ("profile", "currency", "inventory",
    /// "quests", "surveys", "facebook" and "social") and leaves the data alone when the
    /// key is absent.
    /// </summary>
    public class UserData
    {
        public int user_id;
        public ProfileData profile = new ProfileData();
        /// <summary>
        /// Account details: "created" and "nextBorrow" (Unix seconds), "spend" (cents).
        /// </summary>
        public Dictionary<string, object> info = new Dictionary<string, object>();
        public SocialInfo social;
        public BorrowInfo borrowInfo { get; set; }

        public int adsCount;
        public int MaxKeys;
        /// <summary>
        /// Purchases per store key.
        /// </summary>
        public Dictionary<string, int> buyRecord = new Dictionary<string, int>();
        /// <summary>
        /// Count owned per item id.
        /// </summary>
        public Dictionary<int, int> Inventory = new Dictionary<int, int>();

        /// <summary>
        /// The challenges entered, latest end first, with their position in entries. entryDict
        /// holds a null placeholder for each until its details are fetched.
        /// </summary>
        public List<com.dalvalin.space.WebData.ChallengeData> entries = new List<com.dalvalin.space.WebData.ChallengeData>();
        public Dictionary<int, EntryData> entryDict = new Dictionary<int, EntryData>();
        public Dictionary<int, int> entryIndexMap = new Dictionary<int, int>();

        public List<int> completedSurveys = new List<int>();
        public List<QuestData> quests = new List<QuestData>();

        public bool FollowPending;
        public bool FetchPending;
        public bool LookupPending;
        public bool InventoryPending;

        public event Action OnDataChanged;
        public event Action OnWalletChanged;
        public event Action OnScoreChanged;
        public event Action OnInventoryChanged;
        public event Action OnDesignsLoaded;
        public event Action<ProfileData, ProfileData> OnProfileChanged;

        /// <summary>
        /// Amount per currency, keyed by (int)CurrencyCode. Every currency has an entry.
        /// </summary>
        Dictionary<int, int> wallet = new Dictionary<int, int>();
        string socialName;
        string socialImageUrl;

        public UserData()
        {
            foreach (CurrencyCode code in Enum.GetValues(typeof(CurrencyCode)))
            {
                if (!TransactionUtilities.IsItemTransaction(code))
                {
                    wallet[(int)code] = 0;
                }
            }
        }

        public UserData(int userId) : this()
        {
            user_id = userId;
        }

        /// <summary>
        /// The full user payload of the login and "user" replies.
        /// </summary>
        public UserData(Dictionary<string, object> data) : this(Util.GetInt(data, "user_id"))
        {
            info = Util.GetDict(data, "info") ?? info;
            adsCount = Util.GetInt(data, "adsCount");
            Dictionary<string, object> record = Util.GetDict(data, "buyRecord");
            if (record != null)
            {
                foreach (var pair in record)
                {
                    buyRecord[pair.Key] = Convert.ToInt32(pair.Value);
                }
            }
            ParseProfile(data);
            ParseCurrency(data);
            ParseInventory(data);
            ParseQuests(data);
            ParseSurveyHistory(data);
            ParseFacebookInfo(data);
            ParseEntries(data);
        }

        public int Keys
        {
            get { return GetWalletValue(CurrencyCode.Keys); }
        }

        public Dictionary<int, int> CopyWallet
        {
            get { return new Dictionary<int, int>(wallet); }
        }

        public int InventoryCount
        {
            get { return Inventory.Count; }
        }

        /// <summary>
        /// Items are counted by id; currencies ignore id.
        /// </summary>
        public int GetWalletValue(CurrencyCode code, int id = 0)
        {
            int value = 0;
            if (TransactionUtilities.IsItemTransaction(code))
            {
                Inventory.TryGetValue(id, out value);
            }
            else
            {
                wallet.TryGetValue((int)code, out value);
            }
            return value;
        }

        public void SetCurrency(CurrencyCode code, int value)
        {
            wallet[(int)code] = value;
        }

        public bool CheckWallet(CurrencyCode code, int id, int count = 1)
        {
            return GetWalletValue(code, id) >= count;
        }

        public void Spend(CurrencyCode code, int id, int count)
        {
            Add(code, id, -count);
        }

        public void Reward(TransactionItem reward)
        {
            Add(reward.type, reward.item_id, reward.count_i);
        }

        /// <summary>
        /// Lowers a key reward so the wallet stops at MaxKeys. A MaxKeys of 0 means no cap.
        /// </summary>
        public void CapAtMax(TransactionItem reward)
        {
            if ((reward.type == CurrencyCode.Keys || reward.type == CurrencyCode.Tickets) && MaxKeys > 0)
            {
                reward.count_i = Math.Max(0, Math.Min(reward.count_i, MaxKeys - GetWalletValue(reward.type)));
            }
        }

        void Add(CurrencyCode code, int id, int count)
        {
            if (TransactionUtilities.IsItemTransaction(code))
            {
                int total = GetWalletValue(code, id) + count;
                if (total > 0)
                {
                    Inventory[id] = total;
                }
                else
                {
                    Inventory.Remove(id);
                }
                OnInventoryChanged.SafeInvoke();
            }
            else
            {
                wallet[(int)code] = GetWalletValue(code) + count;
                OnWalletChanged.SafeInvoke();
            }
        }

        public EntryData GetEntryData(int challengeId)
        {
            EntryData entry;
            entryDict.TryGetValue(challengeId, out entry);
            return entry;
        }

        /// <summary>
        /// A quest never saved starts at progress 0 and is kept from then on.
        /// </summary>
        public QuestData GetQuest(string key)
        {
            QuestData quest = quests.Find(q => q.key == key);
            if (quest == null)
            {
                quest = new QuestData { key = key };
                quests.Add(quest);
            }
            return quest;
        }

        /// <summary>
        /// "currency": {"cash", "keys", "diamonds", "tickets", "stars", "max_keys"}. Currencies
        /// missing from it keep their value.
        /// </summary>
        public void ParseCurrency(Dictionary<string, object> data)
        {
            Dictionary<string, object> currency = Util.GetDict(data, "currency");
            if (currency == null)
            {
                return;
            }
            foreach (int code in new List<int>(wallet.Keys))
            {
                wallet[code] = Util.GetInt(currency, ((CurrencyCode)code).ToString().ToLower(), wallet[code]);
            }
            MaxKeys = Util.GetInt(currency, "max_keys", MaxKeys);
            OnWalletChanged.SafeInvoke();
        }

        /// <summary>
        /// "inventory": {"item id": count}, replacing the whole inventory.
        /// </summary>
        public void ParseInventory(Dictionary<string, object> data)
        {
            Dictionary<string, object> inventory = Util.GetDict(data, "inventory");
            if (inventory == null)
            {
                return;
            }
            Inventory = new Dictionary<int, int>();
            foreach (var pair in inventory)
            {
                Inventory[int.Parse(pair.Key)] = Convert.ToInt32(pair.Value);
            }
            OnInventoryChanged.SafeInvoke();
        }

        public void ParseProfile(Dictionary<string, object> data)
        {
            Dictionary<string, object> profileData = Util.GetDict(data, "profile");
            if (profileData == null)
            {
                return;
            }
            ProfileData oldProfile = profile;
            profile = new ProfileData(profileData);
            if (OnProfileChanged != null)
            {
                OnProfileChanged(oldProfile, profile);
            }
            OnScoreChanged.SafeInvoke();
            OnDataChanged.SafeInvoke();
        }

        /// <summary>
        /// "quests": [QuestData], each replacing the quest of the same key.
        /// </summary>
        public void ParseQuests(Dictionary<string, object> data)
        {
            List<object> list = Util.GetList(data, "quests");
            if (list == null)
            {
                return;
            }
            foreach (object item in list)
            {
                QuestData quest = new QuestData(item as Dictionary<string, object>);
                quests.RemoveAll(q => q.key == quest.key);
                quests.Add(quest);
            }
        }

        /// <summary>
        /// "surveys": [survey id].
        /// </summary>
        public void ParseSurveyHistory(Dictionary<string, object> data)
        {
            List<int> list = Util.GetList<int>(data, "surveys");
            if (list != null)
            {
                completedSurveys = list;
            }
        }

        /// <summary>
        /// "facebook": {"name", "image"} for the social name and picture, and "social":
        /// {"followers", "following", "followed"}.
        /// </summary>
        public void ParseFacebookInfo(Dictionary<string, object> data)
        {
            Dictionary<string, object> facebook = Util.GetDict(data, "facebook");
            if (facebook != null)
            {
                socialName = Util.GetString(facebook, "name");
                socialImageUrl = Util.GetString(facebook, "image");
            }
            Dictionary<string, object> socialData = Util.GetDict(data, "social");
            if (socialData != null)
            {
                social = new SocialInfo(socialData);
            }
        }

        /// <summary>
        /// Another player, from a lookup or a friend list: their profile, social details,
        /// inventory, entries and borrow state ("nextBorrow", "sleeping", "favorite",
        /// "borrowedItems" at the top level).
        /// </summary>
        public void SetForeignUser(Dictionary<string, object> data)
        {
            ParseProfile(data);
            ParseFacebookInfo(data);
            ParseInventory(data);
            ParseEntries(data);

            if (borrowInfo == null)
            {
                borrowInfo = new BorrowInfo();
            }
            borrowInfo.nextBorrow = Util.GetLong(data, "nextBorrow", borrowInfo.nextBorrow);
            borrowInfo.sleeping = Util.GetBool(data, "sleeping", borrowInfo.sleeping);
            borrowInfo.favorite = Util.GetBool(data, "favorite", borrowInfo.favorite);
            List<int> borrowed = Util.GetList<int>(data, "borrowedItems");
            if (borrowed != null)
            {
                borrowInfo.borrowedItems = new HashSet<int>(borrowed);
            }
            OnDataChanged.SafeInvoke();
        }

        /// <summary>
        /// "entries": [{"id", "version_i"}], latest end first as the server sends them.
        /// </summary>
        void ParseEntries(Dictionary<string, object> data)
        {
            List<object> list = Util.GetList(data, "entries");
            if (list == null)
            {
                return;
            }
            entries = new List<com.dalvalin.space.WebData.ChallengeData>();
            entryIndexMap = new Dictionary<int, int>();
            foreach (object item in list)
            {
                var challenge = new com.dalvalin.space.WebData.ChallengeData(item as Dictionary<string, object>);
                entryIndexMap[challenge.id] = entries.Count;
                entries.Add(challenge);
                if (!entryDict.ContainsKey(challenge.id))
                {
                    entryDict.Add(challenge.id, null);
                }
            }
        }

        /// <summary>
        /// Flips whether the local player follows this user, with both follow counts.
        /// </summary>
        public void ToggleFollow()
        {
            social.followed = !social.followed;
            int change = social.followed ? 1 : -1;
            social.followers += change;
            SocialInfo mySocial = UserManager.MyUserData.social;
            if (mySocial != null)
            {
                mySocial.following += change;
            }
            OnDataChanged.SafeInvoke();
        }

        public void RaiseOnDesignsLoaded()
        {
            OnDesignsLoaded.SafeInvoke();
        }

        public string GetName()
        {
            return string.IsNullOrEmpty(profile.name) ? user_id.ToString() : profile.name;
        }

        public string GetImageUrl()
        {
            return profile.image;
        }

        public string GetSocialName()
        {
            return string.IsNullOrEmpty(socialName) ? GetName() : socialName;
        }

        public string GetSocialImageUrl()
        {
            return string.IsNullOrEmpty(socialImageUrl) ? GetImageUrl() : socialImageUrl;
        }

        public string HeaderDisplayString()
        {
            return GetName() + " " + TextFormat.DesignValue(profile.designValue);
        }
    }
}
