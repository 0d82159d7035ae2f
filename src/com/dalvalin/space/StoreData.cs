using System.Collections.Generic;

namespace com.dalvalin.space
{
    /// <summary>
    /// A store offer. Entries with a productID are sold in-app for real money; the others cost
    /// in-game currency. Times are Unix seconds, and limit caps purchases per player (0 means
    /// none).
    /// </summary>
    public class StoreData
    {
        public enum Type { Unknown, Currency, Bundle, StarterPack }

        public string key;
        public Type type;
        public string productID;
        public string discountedKey;
        public string title;
        public string imageUrl;
        public string bonus;
        public string banner;
        /// <summary>
        /// Name of the button prefab under UI/Prefabs/Instances.
        /// </summary>
        public string layout;
        public int sequence;
        public int limit;
        public long startTime { get; set; }
        public long endTime { get; set; }

        /// <summary>
        /// For in-app entries, count_i is the price in cents.
        /// </summary>
        public TransactionItem cost;
        public TransactionItem[] rewards = new TransactionItem[0];

        public StoreData() { }

        /// <summary>
        /// Without an end_date the offer never ends.
        /// </summary>
        public StoreData(Dictionary<string, object> data)
        {
            key = Util.GetString(data, "key");
            type = Util.GetEnum<Type>(data, "type");
            productID = Util.GetString(data, "product_id");
            discountedKey = Util.GetString(data, "discounted_key", string.Empty);
            title = Util.GetString(data, "title", string.Empty);
            imageUrl = Util.GetString(data, "image_url");
            bonus = Util.GetString(data, "bonus");
            banner = Util.GetString(data, "banner");
            layout = Util.GetString(data, "layout");
            sequence = Util.GetInt(data, "sequence");
            limit = Util.GetInt(data, "limit");
            startTime = Util.GetLong(data, "start_date");
            endTime = Util.GetLong(data, "end_date", long.MaxValue);

            cost = new TransactionItem(Util.GetDict(data, "cost"));
            List<object> list = Util.GetList(data, "rewards") ?? new List<object>();
            rewards = new TransactionItem[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                rewards[i] = new TransactionItem(list[i] as Dictionary<string, object>);
            }
        }

        public bool IsIAP
        {
            get { return !string.IsNullOrEmpty(productID); }
        }

        public bool IsBundle
        {
            get { return type == Type.Bundle || type == Type.StarterPack; }
        }

        public bool IsCash
        {
            get { return !IsBundle && MainReward != null && MainReward.type == CurrencyCode.Cash; }
        }

        public bool IsKey
        {
            get { return !IsBundle && MainReward != null && MainReward.type == CurrencyCode.Keys; }
        }

        public TransactionItem MainReward
        {
            get { return rewards.Length > 0 ? rewards[0] : null; }
        }
    }
}
