/*
 * Intro screen for voting on the current challenge. It shows the challenge's feed image, title,
 * description and room labels. When the player has a challenge in progress it also shows a key
 * cost line. VotingManager's new-challenge and voting-finished events only mark the screen dirty.
 * Update then calls Refresh, which fetches voting data, finishes voting or clears the info as
 * needed before it fills the fields.
 */
using UnityEngine;

namespace com.dalvalin.space
{
    public class VoteStartScreen : UIScreen 
    {
        public ImageLoader image;
        public UnityEngine.UI.Text title;
        public UnityEngine.UI.Text description;
        public UnityEngine.UI.Text continueLabel;
        public UnityEngine.UI.Text keysNeededLabel;
        public UnityEngine.UI.Image keysNeededBk;
        public UnityEngine.UI.Button returnToDesignButton;
        public UnityEngine.UI.Text returnToDesignText;

        public GameObject subtitleGroup;
        public UnityEngine.UI.Text roomTypeLabel;
        public UnityEngine.UI.Text roomLocationLabel;
        
        private ChallengeData mData;
        /// <summary>
        /// Set by SetDirty and cleared at the start of Refresh; Update polls it so that each event
        /// causes one Refresh.
        /// </summary>
        private bool isDirty;

        void OnDisable()
        {
            VotingManager.OnNewChallenge -= SetDirty;
            VotingManager.OnVotingFinished -= SetDirty;
            
            // Refresh shows the subtitle group again only once it has filled in a challenge.
            subtitleGroup.SetActive(false);
        }

        public void OnEnable()
        {
            VotingManager.OnNewChallenge += SetDirty;
            VotingManager.OnVotingFinished += SetDirty;
            Refresh();
        }

        void Update()
        {
            if(isDirty)
            {
                Refresh();
            }
        }
        
        public override void SetData(object o)
        {
            // The argument is ignored; the key line comes from ChallengeManager's current
            // challenge.
            if(ChallengeManager.Instance.CurrentChallenge != null)
            {
                returnToDesignButton.gameObject.SetActive(true);
                // Keys needed are the cost minus the player's keys. A cost of 5 with 3 keys gives
                // 2 and the grey "needed" style. With 5 or more keys the value is zero or less and
                // the blue confirm style is used.
                var keysNeeded = ChallengeManager.Instance.CurrentChallenge.Cost - UserManager.MyUserData.Keys;
                if(keysNeeded <= 0)
                {
                    keysNeededLabel.text = "You have enough keys to enter!";
                    keysNeededLabel.color = Color.white;
                    keysNeededBk.color = GameConstants.Colors.ConfirmBlue;
                    returnToDesignText.color = Color.black;
                }
                else
                {
                    keysNeededLabel.text = "Keys needed to enter design \uE400" + keysNeeded;
                    keysNeededLabel.color = Color.black;
                    keysNeededBk.color = GameConstants.Colors.LightGrey;
                    returnToDesignText.color = GameConstants.Colors.ButtonGrey;

                }
                keysNeededBk.gameObject.SetActive(true);
            }
            else
            {
                returnToDesignButton.gameObject.SetActive(false);
                keysNeededBk.gameObject.SetActive(false);
            }
            
            Refresh();
        }
        
        void Refresh()
        {
            // Returns before isDirty is cleared, so with no manager a dirty screen retries on
            // every Update.
            if(VotingManager.Instance == null) return;
            
            //Idle our updates while we're not actively using this screen
            isDirty = false;
            var votingManager = VotingManager.Instance;
            
            // If CurrentVotingData is null, attempt to fetch it and do nothing
            if(votingManager.CurrentVotingData == null)
            {
                // Fields are cleared before the fetch, so no old challenge text stays up while
                // there is no data.
                ClearInfo();
                votingManager.FetchVotingData();
                return;
            }
            
            //if should be finished, do not forget to update data. 
            if(votingManager.VotingShouldFinish)
            {
                // After finishing, the info stays cleared. A voting-finished event, if raised,
                // sets isDirty for a later Refresh.
                votingManager.FinishVoting();
                ClearInfo();
                return;
            }
            
            mData = VotingManager.Instance.GetCurrentChallenge();
            // No current challenge leaves the screen in its cleared, loading state.
            if(mData == null)
            {
                ClearInfo();
                return;
            }

            // The feed image name is picked from the challenge and the current screen width.
            string feedImage = ChallengeData.GetFeedImageName(mData, Screen.width);
            image.SetData(feedImage, DownloadType.WWW);
            
            SafeSet.SetText(description, mData.VotingDescription);
            SafeSet.SetText(roomTypeLabel, mData.RoomType.ToUpper());
            SafeSet.SetText(roomLocationLabel, mData.Subtitle.ToUpper());
            SafeSet.SafeSetActive(subtitleGroup, true);
            SafeSet.SetText(title, mData.Title.ToUpper());
            
            // A PairIndex above zero labels the button RESUME; zero labels it VOTE.
            continueLabel.text = VotingManager.Instance.PairIndex > 0 ? "RESUME" : "VOTE";
        }
        
        public void OnVotePressed()
        {
            if(VotingManager.Instance.CurrentVotingData != null)
            {
                ScreenManager.Instance.Transition(GameConstants.Screens.VoteScreen);
            }
            else
            {
                // Without voting data the button does not open VoteScreen; it refreshes, which
                // starts a fetch.
                Refresh();
            }
        }
        
        public void OnAboutVotingPressed()
        {
            ScreenManager.Instance.Transition(GameConstants.Screens.AboutVotingScreen);
        }

        public void OnReturnToDesignPressed()
        {
            if(ChallengeManager.Instance.CurrentChallenge != null)
            {
                ScreenManager.Instance.Transition(GameConstants.Screens.RoomDesignScreen);
            }
        }

        public override void close()
        {
            base.close();
            // The image is cleared on close, so a later open starts without the previous picture.
            image.Clear();
        }
        
        void SetDirty()
        {
            isDirty = true;
        }
        
        void ClearInfo()
        {
            image.Clear();
            image.SetLoading();

            SafeSet.SetText(description, string.Empty);
            SafeSet.SetText(title, string.Empty);
            // Resets the button label to VOTE, which also replaces a RETRY label.
            continueLabel.text = "VOTE";
        }

        void OnPrepFailedHandler()
        {
            continueLabel.text = "RETRY";
        }

        public override void TransitionToSelf(object o)
        {
            base.TransitionToSelf(o);
            // Refreshes after the base transition when this screen is the transition target.
            Refresh();
        }
    }
}
