using System;
using System.Collections.Generic;

namespace com.dalvalin.space
{
    public static class TransactionUtilities
    {
        public static bool IsItemTransaction(CurrencyCode type)
        {
            return type == CurrencyCode.Item;
        }

        /// <summary>
        /// The form sent to the server: {"type": "keys", "item_id", "count_i"}.
        /// </summary>
        public static Dictionary<string, object> ToDict(TransactionItem item)
        {
            var dict = new Dictionary<string, object>();
            dict.Add("type", item.type.ToString().ToLower());
            dict.Add("item_id", item.item_id);
            dict.Add("count_i", item.count_i);
            return dict;
        }

        /// <summary>
        /// The offer's cost and rewards, ending in whichever of the callbacks fits.
        /// </summary>
        public static Transaction ToTransaction(StoreData storeData, Action OnSuccess, Action OnFail, Action OnCancel)
        {
            Transaction transaction = new Transaction();
            transaction.costs.Add(storeData.cost.Clone());
            foreach (TransactionItem reward in storeData.rewards)
            {
                transaction.rewards.Add(reward.Clone());
            }
            transaction.OnFinished = delegate (Transaction t)
            {
                if (t.IsSuccess)
                {
                    OnSuccess.SafeInvoke();
                }
                else if (t.IsCancelled)
                {
                    OnCancel.SafeInvoke();
                }
                else
                {
                    OnFail.SafeInvoke();
                }
            };
            return transaction;
        }

        /// <summary>
        /// Buying one of the item at its price, validated through the BuyItem call.
        /// </summary>
        public static Transaction ToTransaction(this FurnitureData furnitureData)
        {
            Transaction transaction = new Transaction();
            CurrencyCode costType = (CurrencyCode)furnitureData.costType;
            transaction.costs.Add(new TransactionItem(costType, (int)costType, furnitureData.costAmount));
            transaction.rewards.Add(new TransactionItem(CurrencyCode.Item, furnitureData.id, 1));
            transaction.ServerValidation = delegate
            {
                UserServices.TryPurchase(transaction, json => Validation.Finish(transaction, json));
            };
            return transaction;
        }

        /// <summary>
        /// Each method returns the call that sends the transaction to the server. The reply's data
        /// then updates the player's wallet, inventory and profile, and the transaction finishes
        /// with the reply's success.
        /// </summary>
        public static class Validation
        {
            public static Action BuyStoreItem(StoreData storeData, Transaction transaction)
            {
                return delegate
                {
                    UserServices.BuyStoreItem(storeData, transaction, json => Finish(transaction, json, () => UserManager.IncrementPurchaseCount(storeData)));
                };
            }

            public static Action BuyConversion(Transaction transaction)
            {
                return delegate
                {
                    UserServices.ConvertCurrency(transaction, json => Finish(transaction, json));
                };
            }

            /// <summary>
            /// Sends {"challenge", "items": ids placed, "borrowed": [{"userId", "itemId"}], "image":
            /// the design screen's capture as base64 JPG} to SubmitDesign. The server takes the
            /// entry cost itself.
            /// </summary>
            public static Action SubmitDesign(ChallengeData challenge, RoomData roomData, Transaction transaction)
            {
                return delegate
                {
                    var dict = DesignRequest(challenge, roomData, new List<int>());
                    dict.Add("borrowed", roomData.GetBorrowedItems);
                    var capture = (UnityEngine.Texture2D)Engine.screen.GetScreen("RoomDesignScreen").GetComponent<RoomDesignScreen>().GetScreenCap();
                    dict.Add("image", Convert.ToBase64String(capture.EncodeToJPG()));
                    Submit("SubmitDesign", dict, transaction);
                };
            }

            /// <summary>
            /// Sends {"challenge", "items"} to SubmitNUFDesign, where itemIds fill the spawners the
            /// player left empty.
            /// </summary>
            public static Action SubmitNUFDesign(ChallengeData challenge, RoomData roomData, List<int> itemIds, Transaction transaction)
            {
                return delegate
                {
                    Submit("SubmitNUFDesign", DesignRequest(challenge, roomData, itemIds), transaction);
                };
            }

            static Dictionary<string, object> DesignRequest(ChallengeData challenge, RoomData roomData, List<int> itemIds)
            {
                var items = new List<int>(itemIds);
                foreach (FurnitureData furniture in roomData.Items.Values)
                {
                    if (furniture != null)
                    {
                        items.Add(furniture.id);
                    }
                }
                var dict = new Dictionary<string, object>();
                dict.Add("challenge", challenge.WebData);
                dict.Add("items", items);
                return dict;
            }

            static void Submit(string endpoint, Dictionary<string, object> dict, Transaction transaction)
            {
                Action<string> callback = json => Finish(transaction, json);
                WebServiceManager.CallWebService(endpoint, MiniJSON.Json.Serialize(dict), callback, callback, true);
            }

            /// <summary>
            /// onSuccess runs after the reply is applied and before OnFinished.
            /// </summary>
            internal static void Finish(Transaction transaction, string json, Action onSuccess = null)
            {
                transaction.response = new WebResponseData(json);
                if (transaction.response.success)
                {
                    UserManager.ApplyTransaction(transaction);
                    onSuccess.SafeInvoke();
                }
                transaction.Finish(transaction.response.success);
            }
        }
    }
}
