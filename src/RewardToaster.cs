/*
 * Shows a toast for a granted reward, which is either an item or a currency. SetData works out the
 * total before and after the reward, fills the description, icon and "+count" label, and sets the
 * total label from the stored wallet or item count. When the open animation finishes, a coroutine
 * counts the total label from the old amount to the new one over 0.5 seconds.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

using com.dalvalin.space;

public class RewardToaster : Toaster
{
    private ToasterData mData;
	private Coroutine currencyAnimation;

	public Text descriptionLabel;
	public Text addLabel;
	public Text totalLabel;
	public ImageLoader image;

	private int previousAmount;
	private int newAmount;

	public class ToasterData {
		public TransactionItem reward;
		public int currentValue;
	}

	#region Toaster implementation

	/// <summary>
	/// This assumes data is a ToasterData with a non-null reward, because nothing here checks for
	/// null. The new amount is the current value plus the reward count; for example, 40 plus a
	/// reward of 10 gives 50.
	/// </summary>
	protected override void SetData(object data) {
		base.SetData(data);
		mData = data as ToasterData;
		previousAmount = mData.currentValue;
		newAmount = mData.currentValue + mData.reward.count_i;

		TransactionItem item = mData.reward;
		addLabel.text = string.Format("+{0}", TextFormat.Currency(item.count_i));
		if(TransactionUtilities.IsItemTransaction(item.type)) {
			SetItem(item.item_id);
		} else {
			SetCurrency(item.type);
		}
	}
	/// <summary>
	/// The currency code itself fills {0}. Cash uses the singular verb. For Tickets, the max
	/// message replaces the text once the new amount reaches UserManager.MaxTickets.
	/// </summary>
	public void SetCurrency(CurrencyCode id) {
		string description = "{0} have increased!";
		if(id == CurrencyCode.Cash) {
			description = "{0} has increased!";
		}
		if(id == CurrencyCode.Tickets && newAmount >= UserManager.MaxTickets) {
			description = "Max Keys reached";
		}
		descriptionLabel.text = string.Format(description, id);
		image.SetData(StoreManager.Instance.StoreToasterIconKey(id), DownloadType.WWW);
		// This is the stored wallet value. AnimateAmount later overwrites it with the counted
		// amount and finally with newAmount.
		totalLabel.text = TextFormat.Currency(UserManager.GetWalletValue(id));
	}
	/// <summary>
	/// Items use the item count for the total label and the furniture icon sized to the loader's
	/// width.
	/// </summary>
	public void SetItem(int id) {
		FurnitureData data = ItemManager.GetByItemID(id);
		descriptionLabel.text = string.Format("{0}", data.displayName);
		image.SetData(data.GetIconString(image.GetImageWidth()), DownloadType.WWW);
		totalLabel.text = TextFormat.Currency(UserManager.GetItemCount(id));
	}

	public override void OnOpenFinished() {
		base.OnOpenFinished();

		if(currencyAnimation != null) {
			StopCoroutine(currencyAnimation);
		}
		currencyAnimation = StartCoroutine(AnimateAmount());
	}

	/// <summary>
	/// The timing works as in the other count-up toasts. The value is truncated to int each frame,
	/// and the final line sets the exact new amount.
	/// </summary>
	IEnumerator AnimateAmount() {
		float beginTime = Time.time;
		float duration = 0.5f;
		float endTime = beginTime + duration;
		while(Time.time < endTime) {
			float value = Mathf.Lerp(previousAmount, newAmount, (Time.time - beginTime)/duration);
			totalLabel.text = TextFormat.Currency((int)value);
			yield return 0;
		}
		totalLabel.text = TextFormat.Currency(newAmount);
	}
	#endregion
}
