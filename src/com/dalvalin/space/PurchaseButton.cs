using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space
{
    /// <summary>
    /// The price button of a previewed item. Open shows it ready to buy; OnPurchasePressed buys the
    /// item through ChallengeManager and plays the outcome.
    /// </summary>
    public class PurchaseButton : MonoBehaviour
    {
        public Button button;
        public Animator buttonAnimator;
        public Text priceLabel;

        private FurnitureData mData;

        /// <summary>
        /// Also returns the button to its idle state.
        /// </summary>
        public void SetData(FurnitureData data)
        {
            mData = data;
            SafeSet.SetText(priceLabel, TextFormat.Currency(data.costAmount, (CurrencyCode)data.costType));
            buttonAnimator.Play("Idle");
        }

        public void Open()
        {
            buttonAnimator.Play("Open");
        }

        public void OnPurchasePressed()
        {
            button.interactable = false;
            ChallengeManager.Instance.TryPurchaseItem(mData, transaction =>
            {
                if (transaction.IsSuccess)
                {
                    OnPurchaseSuccessful();
                }
                else
                {
                    OnPurchaseFail();
                }
                button.interactable = true;
            });
        }

        public void OnPurchaseSuccessful()
        {
            buttonAnimator.Play("Close");
        }

        public void OnPurchaseFail()
        {
            buttonAnimator.Play("Open");
        }
    }
}
