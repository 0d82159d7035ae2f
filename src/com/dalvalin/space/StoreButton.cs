/*
 * Fills one store offer button from a StoreData. SetData shows a reward label for each reward and
 * sums their value, sets the title and image, and looks up a discounted version to choose the
 * bonus, banner colour and discount price. It then sets the price. UpdateTimeRemainingLabel and
 * CheckTime read the same stored data for expiry. Presses go out through OnPressed with this
 * button as the argument.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using com.dalvalin.space;

namespace com.dalvalin.space {
	public class StoreButton : MonoBehaviour {
		public Text titleLabel;
		public Text bonusLabel;
		public Text priceLabel;
		public Text bannerLabel;
		public Text timeRemainingLabel;
		public Text valueLabel;
		public Text discountedItemPriceLabel;
		public List<Text> rewardLabels;
		public Image bannerBG;
		public GameObject bannerGroup;
		public GameObject discountGroup;

		public ImageLoader image;

		public CanvasGroupFade spinner;

		public static readonly string kExpiresString = "Expires in {0}";

		/// <summary>
		/// SetData stores this before its null check, so after a null call it is null, and the time
		/// methods would then fail.
		/// </summary>
		protected StoreData mData;

		public Action<StoreButton> OnPressed;

		/// <summary>
		/// Each time the button is enabled, the spinner is reset to its hidden state.
		/// </summary>
		private void OnEnable() {
			if(spinner == null) {
				return;
			}
			spinner.SetState(false, true);
		}

		public virtual void SetData(StoreData data) {
			mData = data;
			if (mData == null) {
				Engine.log.LogInvalidArgument(GetType(), data, typeof(StoreData));
				return;
			}
			int value = 0;
			// Labels beyond the number of rewards are hidden, and rewards beyond the number of
			// labels are left out of the total value.
			for (int i = 0; i < rewardLabels.Count; i++) {
				SafeSet.SafeSetActive(rewardLabels[i], i < mData.rewards.Length);
				if (i >= mData.rewards.Length) {
					continue;
				}
				TransactionItem iter = mData.rewards[i];
				value += GetRewardValue(iter);
				SetRewardLabel(rewardLabels[i], mData.rewards[i]);
			}
			SafeSet.SetText(titleLabel, mData.title);

			if (image != null) {
				image.SetData(mData.imageUrl, DownloadType.WWW);
			}

			// A discount counts as active only when the discounted key resolves to store data.
			StoreData discountedData = StoreManager.Instance.GetStoreData(mData.discountedKey);
			bool hasActiveDiscount = (discountedData != null);
			bool showBonus = !string.IsNullOrEmpty(mData.bonus);

			// The bonus label shows only when there is bonus text and no active discount.
			SafeSet.SafeSetActive(bonusLabel, !hasActiveDiscount&& showBonus);

			SafeSet.SetText(bonusLabel, mData.bonus);

			SafeSet.SafeSetActive(bannerGroup,!string.IsNullOrEmpty(mData.banner));
			SafeSet.SetText(bannerLabel,mData.banner);

			// The banner is red during a discount and blue otherwise, always at 0.8 alpha.
			Color finalBannerColor = hasActiveDiscount ? GameConstants.Colors.SaleRed : GameConstants.Colors.ConfirmBlue;
			finalBannerColor.a = 0.8f;
			SafeSet.SetColor(bannerBG, finalBannerColor);

			SafeSet.SafeSetActive(discountGroup, hasActiveDiscount);
			if (discountedData != null) {
				SafeSet.SetText(discountedItemPriceLabel, GetIAPPrice(discountedData));
			}

			// Example: 100 coins plus an item whose costAmount is 50 gives a total value of 150.
			SafeSet.SetText(valueLabel, string.Format("\uE024 {0} Total Value", TextFormat.Currency(value)));

			SetPrice();
		}

		public virtual void UpdateTimeRemainingLabel() {
			if (timeRemainingLabel == null) {
				return;
			}
			long endTime = mData.endTime;
			string text = string.Format(kExpiresString, TextFormat.TimeRemaining(endTime));
			SafeSet.SetText(timeRemainingLabel, text);
		}

		/// <summary>
		/// Returns true once the stored end time is earlier than the given time.
		/// </summary>
		public virtual bool CheckTime(long currentTime) {
			return (mData.endTime < currentTime);
		}

		private void SetRewardLabel(Text label, TransactionItem t) {
			if (t.type == CurrencyCode.Item) {
				FurnitureData fData = ItemManager.GetByItemID(t.item_id);
				SafeSet.SetTextTruncated(label, fData != null ? fData.displayName : string.Empty);
			} else {
				SafeSet.SetText(label, TextFormat.StoreItem(t.count_i, t.type));
			}
		}

		/// <summary>
		/// Items count at their furniture cost, or 0 if the item is unknown. Currencies count at
		/// their amount.
		/// </summary>
		private int GetRewardValue(TransactionItem t) {
			if (t.type == CurrencyCode.Item) {
				FurnitureData fData = ItemManager.GetByItemID(t.item_id);
				return (fData != null) ? fData.costAmount : 0;
			} else {
				return t.count_i;
			}
		}

		/// <summary>
		/// IAP offers show the store's localized price. Other offers show the currency icon
		/// followed by the cost amount.
		/// </summary>
		private void SetPrice() {
			if (mData.IsIAP) {
				SafeSet.SetText(priceLabel, GetIAPPrice(mData));
			} else {
				SafeSet.SetText(priceLabel, TextFormat.CurrencyIcon(mData.cost.type) + mData.cost.count_i.ToString());
			}
		}

		private string GetIAPPrice(StoreData storeData) {
			return IAPManager.Instance.GetLocalizedPriceString(storeData.productID);
		}
		
		public StoreData GetData() {
			return mData;
		}

		public void OnButtonPressed() {
			if (OnPressed != null) {
				OnPressed(this);
			}
		}
	}
}
