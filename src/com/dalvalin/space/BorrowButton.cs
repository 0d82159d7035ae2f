/*
 * A scroll row for one FurnitureData that can be borrowed. On each refresh it greys out items too
 * large for the bounding box and highlights the selected item while the current room is being
 * borrowed. For the selected item, it swaps its name label for a scrolling carousel. Each row
 * listens to the static item-selected event, so every row refreshes and the highlight moves with
 * the selection.
 */
using UnityEngine;
using System;
using System.Linq;
using UnityEngine.UI;

namespace com.dalvalin.space
{
		public class BorrowButton : UIRowBase 
		{
				public FurnitureGroup furnitureGroup;
				public GameObject selectedGroup;
				public Image tooLargeOverlay;
                public TextCarousel textCarousel;
	
				private FurnitureData mData;
	
				private void Awake ()
				{
						// The subscription is to a static event, so OnDestroy must remove it or
						// destroyed rows would still be called.
						ChallengeManager.OnScrollItemSelected += HandleOnItemSelected;
				}
	
				private void OnDestroy ()
				{
						ChallengeManager.OnScrollItemSelected -= HandleOnItemSelected;
				}
	
				protected override void SetData (object data)
				{
						mData = data as FurnitureData;
	
						// Data that is not FurnitureData is only logged. mData stays null and no
						// refresh runs.
						if (mData == null) {
								Engine.log.LogInvalidArgument (GetType (), data, typeof(FurnitureData));
						} else {
								furnitureGroup.SetData (mData);
								Refresh ();
						}
				}
	
				protected override object GetData ()
				{
						return mData;
				}
	
				public override void Refresh ()
				{
						bool isSelectedItem = ChallengeManager.IsSelected (mData);
						bool isBorrowingCurrentRoom = ChallengeManager.Instance.IsCurrentBorrowed ();
						selectedGroup.SafeSetActive (isSelectedItem && isBorrowingCurrentRoom);
		
						// show any item that fits inside a room, but highlight the ones that do not fit the boundary
						bool displayUnmuted = mData.fitsInsideBoundingBox;
						// Items that do not fit stay listed but show at 0.14 saturation, with the
						// too-large overlay turned on.
						furnitureGroup.iconImage.SetSaturation (displayUnmuted ? 1.0f : 0.14f);
						tooLargeOverlay.gameObject.SetActive (!displayUnmuted);


                        // The carousel is turned on only for the selected item in a borrowed
                        // current room whose name label contains "...". When the item is selected
                        // and borrowed but the text has no "...", the current label/carousel state
                        // is left as it is.
                        if (isSelectedItem == false)
                        {
                            EnableDisableTextCarousel(false);
                        }
                        else
                        {
                            if (isBorrowingCurrentRoom == true)
                            {
                                if (furnitureGroup.nameLabel.text.Contains("..."))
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
	
				public void OnBorrowPressed ()
				{
						ChallengeManager.Instance.SelectBorrowedItem (mData, true);
				}
	
				private void HandleOnItemSelected (FurnitureData obj)
				{
						Refresh ();
				}

				public void OnInfoButtonPressed ()
				{
						// When a texture is already loaded, it is handed to the info screen as its
						// default icon image.
						ScreenManager.Instance.Transition ("FurnitureInfoScreen", mData, (screen) => {
							if(furnitureGroup.iconImage.textureWrapper != null)
							{
								((FurnitureInfoScreen)screen).furnitureGroup.iconImage.SetDefaultImage (furnitureGroup.iconImage.textureWrapper.texture);
							}
						});
				}

                /// <summary>
                /// A scroll must be passed, and its screen must be a RoomDesignScreen. Otherwise
                /// the cast or the member access throws.
                /// </summary>
                public override Vector2 GetSize(object o = null, UIScroll scroll = null)
                {
                    RoomDesignScreen screen = (RoomDesignScreen)scroll.screen;
                    return screen.GetCellSize();
                }

                /// <summary>
                /// The static name label and the carousel are shown one at a time: enabling the
                /// carousel hides the label.
                /// </summary>
                private void EnableDisableTextCarousel(bool enable)
                {
                    SafeSet.SafeSetActive(furnitureGroup.nameLabel, !enable);
                    if (textCarousel)
                    {
                        textCarousel.EnableDisableTextCarousel(mData.displayName, enable);
                    }
                }
		}
}
