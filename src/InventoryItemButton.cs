/*
 * Inventory grid row for one FurnitureData. SetData fills the icon group and turns the level-lock,
 * owned, new, prize and limited markers on or off. The press handlers open the furniture info
 * screen or the level popup, and GetSize fits the cell to the canvas width.
 */
using UnityEngine;
using UnityEngine.UI;
using MovementEffects;
using com.dalvalin.space;
using com.dalvalin.space.WebData;


public class InventoryItemButton : UIRowBase
{
	/// <summary>
	/// Static, so the first computed size is shared by every instance and reused from then on.
	/// </summary>
	private static Vector2 cachedSize = Vector2.zero;
	public FurnitureData mData { get; private set; }
	

	#region Unity Inspector
	public FurnitureGroup furnitureGroup;
	public GameObject inventoryBadge;

	public GameObject lockedIcon;
	public Image lockedOutOverlay;
	public Text lockedOutText;

	public GameObject newIcon;
	public GameObject prizeIcon;
	public GameObject limitedIcon;
	#endregion

	protected override object GetData()
	{
		return mData;
	}
	
	protected override void SetData(object o)
	{
		mData = o as FurnitureData;
		if (mData == null)
		{
			return;
		}

		gameObject.name = mData.displayName;
		furnitureGroup.SetData(mData);

        bool isLimited = mData.contentStatus == "Specialty";
		bool isPrize = mData.contentStatus == "Prize";
		bool isNew = mData.IsNewItem() && !isPrize && !isLimited;
		bool isLocked = false;
		bool showOwned = true;

		// Locked only when the item's required level is above the user's and the user does not own
		// it; on the design-info and foreign-profile screens, locking and the owned badge are both
		// suppressed.
		bool isLocked2 = mData.requiredLevel > UserManager.MyProfile.userLevel && !UserManager.ItemIsOwned(mData);
		string openScreen = ScreenManager.Instance.OpenScreen.name;
		if (openScreen == "DesignInfoScreen" || openScreen == "ForeignProfileScreen")
		{
			showOwned = false;
			isLocked2 = false;
		}

		// A locked item hides every other marker, including the owned badge, and shows a greyscale
		// icon with its unlock level.
		if (isLocked2)
		{
			furnitureGroup.iconImage.SetSaturation(0);
			lockedOutText.text = "ITEM\nUNLOCKS AT\nLEVEL " + mData.requiredLevel;
			lockedOutOverlay.gameObject.SetActive(true);
			
			isLocked = true;
			showOwned = false;
			isNew = false;
			isPrize = false;
			isLimited = false;
		}
		else
		{
			furnitureGroup.iconImage.SetSaturation(1);
			SafeSet.SafeSetActive(lockedOutOverlay.gameObject, false);
		}


		lockedIcon.SetActive(isLocked);
		inventoryBadge.SetActive(showOwned);
		newIcon.SetActive(isNew);
		prizeIcon.SetActive(isPrize);
		limitedIcon.SetActive(isLimited);
	}

	public void OnInventoryItemPressed()
	{
		CrashManager.Log("[InventoryItemButton] OnInventoryItemPressed() - data: " + mData.ToString() + " Uptime:" + Time.realtimeSinceStartup + " seconds");

		ScreenManager.Instance.Transition("FurnitureInfoScreen", mData, delegate(UIScreen screen)
        {
            // Hands the already loaded icon texture to the info screen as its default image,
            // guarded against a missing group, icon or texture wrapper.
            if (furnitureGroup != null && furnitureGroup.iconImage != null &&  furnitureGroup.iconImage.textureWrapper != null )
            {
                (screen as FurnitureInfoScreen).furnitureGroup.iconImage.SetDefaultImage(furnitureGroup.iconImage.textureWrapper.texture);
            }
        });
	}

	public void OnItemLockedOverlayPressed()
	{
		PopupManager.Instance.QueuePopup("UserLevelInfoPopup", delegate(PopupBase popup) {
			UserLevelInfoPopup lev = popup as UserLevelInfoPopup;
			lev.ScrollToLevel(mData.requiredLevel);
		});
	}

	#region UIRowBase Implementation
	public override Vector2 GetSize(object o = null, UIScroll scroll = null)
	{
		if (cachedSize != Vector2.zero)
		{
			return cachedSize;
		}

		int itemsPerRow = 3;
		if (Engine.device.isTablet())
		{
			itemsPerRow = 4;
		}

		//-0.15 is to account for the space between each button.
		float selfWidth = (CanvasLayers.Rect.width-0.15f) / itemsPerRow;
		// With a canvas 9.15 wide and 3 items per row, selfWidth is 3; a 2×4 prefab gets scale 1.5
		// and a size of 3×6, keeping its aspect ratio.
		float scale = selfWidth / RectTransform.rect.width;
		cachedSize = RectTransform.rect.size * scale;

		return cachedSize;
	}
	#endregion
}
