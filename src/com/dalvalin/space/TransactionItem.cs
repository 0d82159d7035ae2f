using System.Collections.Generic;

namespace com.dalvalin.space
{
    /// <summary>
    /// One currency amount or item count. Currencies use their own CurrencyCode as item_id; items
    /// use the item's id.
    /// </summary>
    [System.Serializable]
    public class TransactionItem
    {
        public CurrencyCode type;
        public int item_id;
        public int count_i;

        public TransactionItem(CurrencyCode type, int item_id, int count)
        {
            this.type = type;
            this.item_id = item_id;
            count_i = count;
        }

        public TransactionItem(Dictionary<string, object> data)
        {
            type = Util.GetEnum<CurrencyCode>(data, "type");
            item_id = Util.GetInt(data, "item_id");
            count_i = Util.GetInt(data, "count_i");
        }

        public TransactionItem Clone()
        {
            return new TransactionItem(type, item_id, count_i);
        }
    }
}
