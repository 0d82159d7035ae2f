/*
 * Serializable purchase receipt record whose string fields start empty rather than null, with
 * user_id at zero.
 */
using System;

namespace com.dalvalin.space
{
    [System.Serializable]
    public class ReceiptData
    {
        public int user_id;
        public string marketplace = string.Empty;
        public string receipt = string.Empty;
        public string iap_id = string.Empty;
        public string amazon_user = string.Empty;

        public ReceiptData()
        {
        }
    }
}
