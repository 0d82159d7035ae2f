/*
 * Row in the unpurchased-items popup that buys one furniture item or opens its info screen.
 * OnButtonPressed builds a transaction, links the current challenge and buys right away or opens
 * the out-of-currency popup. The transaction callback updates the row, the popup label and any
 * open room design grid.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space
{
  public class UnpurchasedItemButton : MonoBehaviour
  {

    [HideInInspector]
    public UnpurchasedItemPopup popup;

    public FurnitureGroup furnitureGroup;

    public PurchaseButton purchaseButton;

    FurnitureData mData;

    public void SetData (FurnitureData data)
    {
      mData = data;

      purchaseButton.button.interactable = true;

      furnitureGroup.SetData (mData);
      purchaseButton.SetData (data);
    }

    public void OnButtonPressed ()
    {
      // Presses while the popup closes or a challenge submission is pending are ignored.
      if (popup.IsClosing)
      {
        return;
      }

      if (ChallengeManager.Instance != null && ChallengeManager.Instance.SubmissionPending)
      {
        return;
      }

      ChallengeData cd = ChallengeManager.Instance.CurrentChallenge;

      // Disabled until the transaction finishes, which blocks a second purchase of the same item.
      purchaseButton.button.interactable = false;

      Transaction t = mData.ToTransaction ();
      t.OnFinished = delegate(Transaction obj)
      {
        if (obj.IsSuccess)
        {
          // On success the purchase button, popup label and furniture grid are updated; on failure
          // only the button is reset.
          purchaseButton.OnPurchaseSuccessful ();
          popup.SetLabel ();

          RoomDesignScreen roomDesign = ScreenManager.Instance.OpenScreen as RoomDesignScreen;
          if (roomDesign!= null && roomDesign.furnitureGrid != null)
          {
            roomDesign.furnitureGrid.RefreshInstances();
          }
        }
        else
        {
          purchaseButton.OnPurchaseFail ();
          purchaseButton.button.interactable = true;
        }
      };

      if (cd != null)
      {
        t.challenge = cd.WebData;
      }

      if (UserManager.CheckFunds (t))
      {
        UserManager.TryPurchase (t);
      }
      else
      {
        // With too few funds the transaction goes to the out-of-currency popup and the button
        // stays disabled.
        PopupManager.Instance.OpenPopup ("OOCPopup", delegate(PopupBase oocPopup)
                                                     {
          oocPopup.SetData (t);  
        });
      }
    }

    public void OnInfoButtonPressed ()
    {
      if (popup.IsClosing)
      {
        return;
      }
      // Closes the popup first, then passes the already loaded icon texture to the info screen as
      // its default image.
      popup.OnExitPressed ();

      ScreenManager.Instance.Transition ("FurnitureInfoScreen", mData, delegate(UIScreen screen)
      {
				if (furnitureGroup != null && furnitureGroup.iconImage != null && furnitureGroup.iconImage.textureWrapper != null)
				{
					((FurnitureInfoScreen)screen).furnitureGroup.iconImage.SetDefaultImage (
						furnitureGroup.iconImage.textureWrapper.texture);
				}
      });
    }
  }
}
