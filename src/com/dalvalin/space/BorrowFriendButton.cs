/*
 * A scroll row for one friend that can be borrowed from. It looks the user up by an integer ID and
 * refreshes whenever that user's data changes. It also polls each frame for the borrow cooldown
 * ending or the sleeping flag changing. A cooldown disables the button and shows a countdown. A
 * sleeping friend keeps the button usable, and a press plays a five-second cross-fade from the
 * timer label to an inactive message instead of selecting the friend.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace com.dalvalin.space
{
		public class BorrowFriendButton : UIRowBase 
		{
				public UserDataGroup userGroup;
				public GameObject timerGroup;
				public Text timerLabel;
				public Text timerIcon;
                public CanvasGroup timerLabelGroup;
                public CanvasGroup inactiveLabelGroup;
                public Button button;
                public Image timerBG;
                public Text[] infoLabels;
	
				private UserData mUserData;
				/// <summary>
				/// Cached copies of the borrow state that Refresh saw. CheckTimer compares them
				/// with fresh values to detect when a redraw is needed.
				/// </summary>
				private long mNextBorrowTime;
				private bool mInCooldown;
                private bool mIsSleeping;
                private bool isDirty;
                Coroutine textAnimation;
	
				protected override void SetData (object o)
				{
						// Only an int user ID is accepted; anything else is logged and ignored.
						if (o.GetType () != typeof(int)) {
								Engine.log.LogInvalidArgument (GetType (), o, typeof(UserData));
								return;
						}
		
						// Rows can be reused for another user, so the old user's change handler is
						// removed before the new one is added.
						if (mUserData != null) {
								mUserData.OnDataChanged -= Refresh;
						}

						mUserData = UserManager.GetUser ((int)o);
						mUserData.OnDataChanged += Refresh;
    
                        // Cancels a running sleeping message and restores the label alphas, so a
                        // reused row starts showing the timer label.
                        if(textAnimation != null)
                        {
                            StopCoroutine(textAnimation);
                        }
                        textAnimation = null;
                        timerLabelGroup.alpha = 1;
                        inactiveLabelGroup.alpha = 0;
						Refresh ();
				}
	
				/// <summary>
				/// The check runs first, so a cooldown that just expired is redrawn in the same
				/// frame. The countdown text is then updated every frame while in cooldown.
				/// </summary>
				private void Update ()
				{
                        CheckTimer();
                        if (isDirty)
                        {
                            Refresh();
                        }
                        UpdateTimerLabel();

				}
	
				private void OnDestroy ()
				{
						if (mUserData != null) {
								mUserData.OnDataChanged -= Refresh;
						}
				}
	
				protected override object GetData ()
				{
						return mUserData;
				}
	
				public override void Refresh ()
				{
                        isDirty = false;
						mNextBorrowTime = mUserData.borrowInfo.nextBorrow;
                        // Cooldown takes priority over sleeping for colours and text. The profile
                        // darkening applies only when sleeping without a cooldown.
                        mInCooldown = CSTime.Now < mUserData.borrowInfo.nextBorrow;
                        mIsSleeping = mUserData.borrowInfo.sleeping;
		
                        timerGroup.SafeSetActive(mInCooldown || mIsSleeping);
                        timerBG.SafeSetActive(mInCooldown);
                        // Only a cooldown disables the button. A sleeping friend stays pressable,
                        // so the press can show the sleeping message.
                        button.interactable = !mInCooldown;

						// the timer should only be visible if the user has borrowed from him/her
						// recently (i.e.: if cooldown > 0) or the user is sleeping.
                        if (mInCooldown)
                        {
                            UpdateTimerLabel();
                            timerLabel.color = Color.black;
                            timerIcon.color = Color.black;
                        }
                        else if (mIsSleeping)
                        {
                            timerLabel.SetText("ZZZ...");
                            timerLabel.color = Color.white;
                            timerIcon.color = Color.white;
                        }

                        Color selectedColor = mInCooldown || mIsSleeping ? GameConstants.Colors.DimGrey : Color.black;

                        for (int i = 0; i < infoLabels.Length; ++i)
                        {
                            infoLabels[i].SetColor(selectedColor);
                        }

						userGroup.SetData (mUserData);
                        userGroup.userLevelLabel.SetText(string.Format("Level {0}", mUserData.profile.userLevel));
                        userGroup.profileImage.image.color = (mIsSleeping && !mInCooldown ? GameConstants.Colors.MultiplyDarken : Color.white);

				}

                public void UpdateTimerLabel()
                {
                    if (mInCooldown == true)
                    {
                        timerLabel.SetText(TextFormat.TimeRemainingShort(mNextBorrowTime, true));
                    }
                }

                public void CheckTimer()
                {
                    // This reads the cached next-borrow time, so a new time from a data change
                    // reaches this check only after Refresh has run.
                    bool inCooldown = CSTime.Now < mNextBorrowTime;
                    bool isSleeping = mUserData.borrowInfo.sleeping;
                    if (mInCooldown != inCooldown || isSleeping != mIsSleeping)
                    {
                        isDirty = true;
                    }
                }

				public void OnBorrowPressed ()
				{
						
						// Presses while a sleeping message is already running are ignored.
						if (!mIsSleeping) {
								ChallengeManager.Instance.TrySelectFriend (mUserData);
						} else {
                            if (textAnimation == null)
                            {
                                textAnimation = StartCoroutine(ShowSleepingMessage());
                            }
						}

				}

                public override Vector2 GetSize(object o = null, UIScroll scroll = null)
                {
                    RoomDesignScreen screen = (RoomDesignScreen)scroll.screen;
                    return screen.GetCellSize();
                }

                /// <summary>
                /// Progress runs from 1 to 0 over 5 s, and alpha = (|50 - 100·progress| - 40) / 10.
                /// Timer label alpha falls from 1 to 0 over the first 0.5 s. Inactive alpha (the
                /// negated value) then reaches 1 at 1 s and stays at or above 1 until 4 s. The last
                /// second mirrors the first. The values go past 1 in the middle, reaching -4 and 4
                /// at 2.5 s.
                /// </summary>
                private IEnumerator ShowSleepingMessage()
                {
                    float duration = 5;
                    float startTime = Time.time;
                    float endTime = Time.time + duration;
                    float sections = 100.0f;
                    float fadeOut = sections/10.0f;
                    while (Time.time < endTime)
                    {
                        float progress = (endTime - Time.time) / duration;
                        float alpha = (Mathf.Abs(sections/2 - (progress * sections)) - ((sections/2)) + fadeOut) / fadeOut;
                        
                            timerLabelGroup.alpha = alpha;
                            inactiveLabelGroup.alpha = -alpha;

                        yield return 0;
                        
                    }
                    // Ends on exactly the resting alphas and clears the handle, so the message can
                    // be played again.
                    timerLabelGroup.alpha = 1;
                    inactiveLabelGroup.alpha = 0;
                    textAnimation = null;
                }
		}
}
