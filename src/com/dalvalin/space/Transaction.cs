using System;
using System.Collections.Generic;

namespace com.dalvalin.space
{
    /// <summary>
    /// A purchase in flight: what it costs, what it gives, and the server call that validates it.
    /// It ends once, through OnFinished, as a success, a failure or a cancel.
    /// </summary>
    public class Transaction
    {
        public List<TransactionItem> costs = new List<TransactionItem>();
        public List<TransactionItem> rewards = new List<TransactionItem>();

        /// <summary>
        /// Sent with the request when set, for purchases made inside a challenge.
        /// </summary>
        public com.dalvalin.space.WebData.ChallengeData challenge;
        public WebResponseData response;

        public Action<Transaction> OnFinished;
        public Action ServerValidation;

        public bool IsSuccess { get; private set; }
        public bool IsCancelled { get; private set; }

        public void Finish(bool success)
        {
            IsSuccess = success;
            if (OnFinished != null)
            {
                OnFinished(this);
            }
        }

        public void Cancel()
        {
            IsCancelled = true;
            Finish(false);
        }

        /// <summary>
        /// Merges entries of the same kind, so 2 costs of 30 keys become one of 60. Currencies
        /// merge by type, items by type and id.
        /// </summary>
        public void Condense()
        {
            costs = Condense(costs);
            rewards = Condense(rewards);
        }

        static List<TransactionItem> Condense(List<TransactionItem> items)
        {
            var result = new List<TransactionItem>();
            foreach (TransactionItem item in items)
            {
                TransactionItem same = result.Find(x => x.type == item.type && (x.item_id == item.item_id || !TransactionUtilities.IsItemTransaction(x.type)));
                if (same == null)
                {
                    result.Add(item.Clone());
                }
                else
                {
                    same.count_i += item.count_i;
                }
            }
            return result;
        }
    }
}
