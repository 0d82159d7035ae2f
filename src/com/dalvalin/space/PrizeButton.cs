/*
 * Fills a prize row from a TransactionItem, showing either a furniture item or a currency reward.
 * SetData picks the path by the item's currency type and leaves the button clickable only for
 * furniture items.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space
{
  public class PrizeButton: UIRowBase
  {
    private const string starLabelString = "\uE028 {0} Prize";
    public UnityEngine.UI.Button prizeButton;
    public ImageLoader iconImage;
    public UnityEngine.UI.Text brandLabel;
    public UnityEngine.UI.Text nameLabel;
    public UnityEngine.UI.Text priceLabel;
    public UnityEngine.UI.Text starLabel;

    public GameObject border;
    public GameObject divider;

    TransactionItem mData;

    protected override object GetData ()
    {
      return mData as TransactionItem;
    }

    protected override void SetData (object data)
    {
      mData = data as TransactionItem;
      // A null argument is logged and the row is left unchanged.
      if (data == null)
      {
        Engine.log.LogInvalidArgument (GetType (), data, typeof(TransactionItem));
        return;
      }

      prizeButton.interactable = (mData.type == CurrencyCode.Item);

      if (mData.type == CurrencyCode.Item)
        SetItem (mData);
      else
        SetCurrency (mData);

    }

    void SetItem (TransactionItem t)
    {
      // When the item ID is not in ItemManager, the whole row is hidden.
      FurnitureData f = ItemManager.GetByItemID (t.item_id);
      if (f != null)
      {

        iconImage.SetData (f.GetIconString (iconImage.GetImageWidth ()), DownloadType.WWW);
        SafeSet.SetTextTruncated (nameLabel, f.displayName);
        // The price shown is the furniture's own store cost, not the reward count.
        priceLabel.text = TextFormat.Currency (f.costAmount, (CurrencyCode)f.costType);
        BrandData brand = null;
        Engine.GameData.brandDict.TryGetValue (f.brandID, out brand);
        // A brand ID missing from the brand dictionary leaves the label empty.
        brandLabel.text = brand == null ? string.Empty : brand.name;
      }
      else
      {
        gameObject.SetActive (false);
      }
    }

    void SetCurrency (TransactionItem t)
    {
      // For currency rewards the enum name serves as the display name and count_i as the amount.
      nameLabel.text = t.type.ToString ();
      iconImage.SetData (StoreManager.Instance.StoreIconKey (t.type), DownloadType.WWW);
      priceLabel.text = TextFormat.Currency (t.count_i, t.type);
      brandLabel.text = string.Empty;
    }

    public void SetScoreLabel (string s)
    {
      SafeSet.SetText (starLabel, s);
    }
  }
}
