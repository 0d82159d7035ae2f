/*
 * Selectable furniture cell in the room design scroll. SetData binds the item to the icon group
 * and purchase button, then calls Refresh. Refresh recomputes the selection, preview, lock, size
 * and tag markers from ChallengeManager and UserManager state. Each instance listens to
 * ChallengeManager.OnScrollItemSelected from Awake until OnDestroy, so selecting any item
 * refreshes every live cell. The press handlers select the item, open the info screen, flash the
 * too-large overlay or open the level popup.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using MovementEffects;
using System;
using com.dalvalin.space;



namespace com.dalvalin.space{
public class FurnitureItemButton : UIRowBase
{
	private FurnitureData mData;

	
	#region Unity Inspector
	public FurnitureGroup furnitureGroup;
	public Button selectButton;
	public Animator buttonAnimator;
	public PurchaseButton purchaseButton;

	public GameObject selectedGroup;
	public GameObject newIcon;
	public GameObject prizeIcon;
	public GameObject limitedIcon;
	public GameObject lockedIcon;
	public Image tooLargeOverlay;
	public Text tooLargeText;
	public Image lockedOutOverlay;
	public Text lockedOutText;
	public GameObject infoButton;

	public TextCarousel textCarousel;

	public Text otherText;
	#endregion

	private ChallengeManager challengeManager;
	
	protected override object GetData()
	{
		return mData;
	}
	
	protected override void SetData(object o)
	{
		mData = o as FurnitureData;
		if (mData == null)
		{
			Engine.log.LogInvalidArgument(GetType(), o, typeof(FurnitureData));
			return;
		}
		gameObject.name = mData.displayName;

		furnitureGroup.SetData(mData);
		purchaseButton.SetData(mData);

		if(ChallengeManager.Instance.showSize)
		{
			SafeSet.SafeSetActive(otherText.gameObject, true);
			// Shown only while ChallengeManager.showSize is set, using the ToString of whatever
			// GetFurnitureDataBySize returns.
			otherText.text = "Size : "+ChallengeManager.Instance.GetFurnitureDataBySize(mData).ToString();
		}
		else
		{
			SafeSet.SafeSetActive(otherText.gameObject, false);
		}

		Refresh();
	}

	void Awake()
	{
		challengeManager = ChallengeManager.Instance;
		// Static event; the matching removal in OnDestroy keeps destroyed cells from being called.
		ChallengeManager.OnScrollItemSelected += HandleOnItemSelected;
	}

	void OnDestroy()
	{
		ChallengeManager.OnScrollItemSelected -= HandleOnItemSelected;
	}

	public override void Refresh()
	{
		if (mData == null)
		{
			return;
		}

		bool isSelected = ChallengeManager.IsSelected(mData);
		bool isBorrowed = ChallengeManager.IsBorrowed();
		// The selection frame stays hidden while IsBorrowed is true, even for the selected item.
		SafeSet.SafeSetActive(selectedGroup, isSelected && !isBorrowed);

		bool isPreview = challengeManager.IsPreviewItem(mData);
		purchaseButton.gameObject.SetActive(isPreview);
		if (isPreview)
		{
			// Raised on every Refresh while the item is the preview, not only the first time.
			EventManager.Invoke(GameEvent.OnItemPreviewed, mData);
			purchaseButton.Open();
		}

        bool isLimited = mData.contentStatus == "Specialty";
		bool isPrize = mData.contentStatus == "Prize";
		bool isNew = mData.IsNewItem() && !isPrize && !isLimited;
		// Same unlock rule as the inventory grid: the required level is above the user's and the
		// item is not owned, but there is no screen exception here.
		bool isLocked = mData.requiredLevel > UserManager.MyProfile.userLevel && !UserManager.ItemIsOwned(mData);
		bool tooLargeForRoom = !mData.fitsInsideBoundingBox;


		// Lock takes precedence over the too-large state; a locked item also hides the inventory
		// badge and drops the new, prize and limited tags.
		if (isLocked)
		{
			furnitureGroup.inventoryBadge.gameObject.SetActive(false);
			furnitureGroup.iconImage.SetSaturation(0);
			lockedOutText.text = String.Format("ITEM\nUNLOCKS AT\nLEVEL {0}", mData.requiredLevel);
			tooLargeOverlay.gameObject.SetActive(false);
			lockedOutOverlay.gameObject.SetActive(true);
			
			isNew = false;
			isPrize = false;
			isLimited = false;
		}
		else if (tooLargeForRoom){
			SafeSet.SetColor(furnitureGroup.inventoryBadge.BG, GameConstants.Colors.Grey);
			furnitureGroup.iconImage.SetSaturation(0.14f);
			tooLargeText.text = "ITEM\nTOO LARGE\nFOR AREA";
			tooLargeOverlay.gameObject.SetActive(true);
			lockedOutOverlay.gameObject.SetActive(false);
		} else {
			// reset image stuff in case we were unlocked on refresh
			SafeSet.SetColor(furnitureGroup.inventoryBadge.BG, GameConstants.Colors.OwnedGreen);
			furnitureGroup.iconImage.SetSaturation(1);
			tooLargeOverlay.gameObject.SetActive(false);
			lockedOutOverlay.gameObject.SetActive(false);
		}

		lockedIcon.SetActive(isLocked);
		prizeIcon.SetActive(isPrize);
		newIcon.SetActive(isNew);
		limitedIcon.SetActive(isLimited);

		bool isChallengeNUF = ChallengeUtilities.IsChallengeNUF(challengeManager.CurrentChallenge);
		// In a NUF challenge the price and info button are hidden, and OnInfoButtonPressed also
		// returns early.
		SafeSet.SafeSetActive(furnitureGroup.priceLabel, !isChallengeNUF);
		SafeSet.SafeSetActive(infoButton, !isChallengeNUF);

		if (!isSelected)
		{
			EnableDisableTextCarousel(false);
		}
		else
		{
			if(!isBorrowed)
			{
				string checkname = furnitureGroup.nameLabel.text;
				// The carousel starts only for a selected, unborrowed item whose name label was
				// truncated with "...".
				if(checkname.Contains("..."))
				{
					EnableDisableTextCarousel(true);
				}
			}
			else
			{
				EnableDisableTextCarousel(false);
			}
		}
	}

	private void HandleOnItemSelected(FurnitureData obj)
	{
		// The selected item passed in is ignored; each cell rereads its own state.
		Refresh();
	}

	public void OnItemSelected()
	{
		ChallengeManager.Instance.SelectItem(mData, !ChallengeManager.Instance.IsSelectedSpawnerBorrowed, true);
		Refresh();
	}

	public void OnInfoButtonPressed()
	{
		bool isChallengeNUF = ChallengeUtilities.IsChallengeNUF(challengeManager.CurrentChallenge);
		if (isChallengeNUF)
		{
			return;
		}

		ScreenManager.Instance.Transition("FurnitureInfoScreen", mData, delegate(UIScreen screen)
        {
            if (furnitureGroup != null && furnitureGroup.iconImage !=null && furnitureGroup.iconImage.textureWrapper != null)
            {
                (screen as FurnitureInfoScreen).furnitureGroup.iconImage.SetDefaultImage(furnitureGroup.iconImage.textureWrapper.texture);
            }
        });
	}

	public void OnItemTooLargeOverlayPressed()
	{
		// Singleton keyed by instance ID so repeated taps do not stack; CancelWith ties the
		// coroutine to this GameObject.
		Timing.RunCoroutineSingleton(ImageUtilities._ShowTemporarily(0.2f, 4f, 
		                                                              tooLargeOverlay, 0.40f, 0.85f, 
		                                                              tooLargeText, 0.0f, 0.85f)
		                             .CancelWith(gameObject), 
		                             gameObject.GetInstanceID(), false);
	}

	public void OnItemLockedOverlayPressed()
	{
		PopupManager.Instance.QueuePopup("UserLevelInfoPopup", delegate(PopupBase popup) {
			UserLevelInfoPopup lev = popup as UserLevelInfoPopup;
			lev.ScrollToLevel(mData.requiredLevel);
		});
	}

	public override Vector2 GetSize(object o = null, UIScroll scroll = null)
	{
		// Every cell uses the RoomDesignScreen's cell size, so the scroll must belong to that
		// screen.
		return (scroll.screen as RoomDesignScreen).GetCellSize();
	}

	public void EnableDisableTextCarousel(bool enable)
	{
		// The static name label and the scrolling carousel are shown one at a time, never
		// together.
		SafeSet.SafeSetActive(furnitureGroup.nameLabel, !enable);
		if (textCarousel)
		{
			textCarousel.EnableDisableTextCarousel(mData.displayName, enable);
		}
	}
}
}
