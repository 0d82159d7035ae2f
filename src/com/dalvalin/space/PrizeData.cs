/*
 * Holds a prize parsed from a dictionary: the currency type, item id and count become one
 * TransactionItem, exposed read-only, while stars_f is kept as a separate float. starLabelString
 * is a format string with one {0} slot.
 */
using System.Collections.Generic;
using UnityEngine;

namespace com.dalvalin.space
{
    [System.Serializable]
    public class PrizeData
    {
        public const string starLabelString = "\ue028 {0} Prize";

        public float stars_f;
        TransactionItem mTransaction;

        TransactionItem prize_o;

        public TransactionItem Transaction { get { return this.mTransaction; } }

        public PrizeData()
        {

        }

        public PrizeData( Dictionary<string, object> data )
        {
            CurrencyCode type = Util.GetEnum<CurrencyCode>( data, "type" );
            int count = Util.GetInt( data, "count_i" );
            int itemId = Util.GetInt( data, "item_id" );
            stars_f = Util.GetFloat( data, "stars_f" );

            mTransaction = new TransactionItem( type, itemId, count );
        }
    }
}
