/*
 * Lists the distinct furniture placed in the current room so the player can buy it before
 * submitting. On enable it reads ChallengeManager's RoomData, collects the unique non-null
 * FurnitureData from previewSpawners in order, and shows one button per piece up to the array
 * length, hiding the rest. Awake gives each button a reference to this popup. The public SetLabel
 * recomputes whether any purchase is still possible and swaps the continue label.
 * OnContinuePressed shows the loading wheel and submits unless a submission is already pending.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace com.dalvalin.space
{
    public class UnpurchasedItemPopup : PopupBase
    {
        public UnpurchasedItemButton[] buttons;
        public Button continueButton;
        public GameObject loadingWheel;
        public Text continueLabel;

        RoomData mData;

        public override void Awake()
        {
            base.Awake();

            for (int i = 0; i < buttons.Length; i++)
            {
                // Awake runs before OnEnable, so every button has this reference before its data
                // is set.
                buttons[i].popup = this;
            }
        }

        void OnEnable()
        {
            mData = ChallengeManager.Instance.RoomData;

            if (mData == null)
            {
                return;
            }
            
            List<FurnitureData> placedPieces = new List<FurnitureData>();
            
            foreach (var spawner in mData.previewSpawners)
            {
                FurnitureData furnitureData = spawner.FurnitureData;
                // Duplicates are dropped through Contains. For example, spawners holding A, B, A
                // produce two buttons, A and B.
                if (furnitureData == null || placedPieces.Contains(spawner.FurnitureData))
                {
                    continue;
                }
                
                placedPieces.Add(spawner.FurnitureData);
            }
            
            
            for (int i = 0; i < buttons.Length; i++)
            {
                // Pieces beyond buttons.Length get no button.
                SafeSet.SafeSetActive(buttons[i].gameObject, i < placedPieces.Count);
                if (i < placedPieces.Count)
                {
                    // BuyButton.SetData causes the button animation to default to idle, which doesn't give it an outline or inset shadow.
                    // Playing the open animation fixes this.
                    buttons[i].SetData(placedPieces[i]);
                    buttons[i].purchaseButton.buttonAnimator.Play("Open", -1, 1f);
                }
            }

            loadingWheel.SetActive(false);
            // The label starts in the continue-without-purchasing wording even when no piece is
            // shown; only the public SetLabel recomputes it.
            SetLabel(true);
        }

        public void OnContinuePressed()
        {
            if (ChallengeManager.Instance.SubmissionPending)
            {
                return;
            }
            loadingWheel.SetActive(true);
            ChallengeManager.Instance.SubmitRoomDesign();
        }

        public void SetLabel()
        {
            bool buttonsRemaining = false;
            
            for (int i = 0; i < buttons.Length; i++)
            {
                // A button counts as remaining when it is active and its purchase button is still
                // interactable.
                if (buttons[i].gameObject.activeSelf && buttons[i].purchaseButton.button.interactable)
                {
                    buttonsRemaining = true;
                    break;
                }
            }
            
            SetLabel(buttonsRemaining);
        }
        
        private void SetLabel(bool buttonsRemaining)
        {
            continueLabel.text = buttonsRemaining ? "CONTINUE WITHOUT PURCHASING \uE005" : "SUBMIT DESIGN \uE005";
        }
    }
}
