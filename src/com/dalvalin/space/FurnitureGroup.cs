/*
 * Displays one furniture item: its icon, name, brand or level requirement, price and optional
 * inventory badge. SetData by id looks the item up and passes it to the FurnitureData overload,
 * which ignores null and keeps the last item in mData. Name and brand are truncated again whenever
 * the rect resizes. The info action opens the details screen and uses the already loaded icon as
 * its placeholder.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space
{
	public class FurnitureGroup : MonoBehaviour 
	{
    public ImageLoader iconImage;
    public InventoryBadge inventoryBadge;
    public Text nameLabel;
    public Text priceLabel;
    public Text brandLabel;
    public Text levelLabel;

    public FurnitureData mData { get; private set; }

    public void SetData(int id) 
    {
      SetData(ItemManager.GetByItemID(id));
    }

    // sets data based on FurnitureData
    public void SetData(FurnitureData data)
    {
      if (data == null) {
        Debug.LogError("FurnitureData is null");
        return;
      }

      mData = data;

			// The level label replaces the brand when the item requires a level above 0 that the
			// level table defines; for example, required level 5 with a maximum defined level of
			// 50.
			bool isLocked = mData.requiredLevel > 0 && UserLevelManager.Instance.maxDefinedLevel >= mData.requiredLevel;

      SafeSet.SafeSetActive(brandLabel, !isLocked);
      SafeSet.SafeSetActive(levelLabel, isLocked);
      SafeSet.SetTextTruncated(levelLabel, "Level " + mData.requiredLevel);
      SafeSet.SetTextTruncated(brandLabel, mData.brandName);
      SafeSet.SetTextTruncated(nameLabel, mData.displayName);
      SafeSet.SetText(priceLabel, TextFormat.Currency(mData.costAmount, (CurrencyCode)mData.costType));

      if(inventoryBadge != null) {
        inventoryBadge.SetData(mData.id);
      }

			iconImage.SetData(mData.GetIconString(iconImage.GetImageWidth()), DownloadType.WWW);
    }

    void OnRectTransformDimensionsChange() 
    {
      if(mData != null) {
        SafeSet.SetTextTruncated(nameLabel, mData.displayName);
        SafeSet.SetTextTruncated(brandLabel, mData.brandName);
      }
    }

    // open furniture details
    public void OnInfoPressed()
    {
      ScreenManager.Instance.Transition("FurnitureInfoScreen", mData, screen =>
      {
        if (iconImage != null && iconImage.textureWrapper != null)
        {
          ((FurnitureInfoScreen)screen).furnitureGroup.iconImage.SetDefaultImage(iconImage.textureWrapper.texture);
        }
      });
    }
	}
}
