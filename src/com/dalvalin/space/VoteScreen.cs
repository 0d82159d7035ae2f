/*
 * Shows the current voting pair in two stacked VotePanels with a progress count. Enabling
 * subscribes to VotingManager events and calls Refresh. If there is no voting data, Refresh
 * requests it. If the manager says voting should finish, Refresh finishes it. It then stores the
 * data, starts loading the pair's images and updates the count. Update reruns Refresh whenever
 * SetDirty has set isDirty. A pair is shown only once both of its textures have loaded.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using MovementEffects;

namespace com.dalvalin.space
{
    public class VoteScreen : UIScreen
    {
        /// <summary>
        /// Count label format of pair index over total pairs, for example "3/20".
        /// </summary>
        private const string kCountString = "{0}/{1}";
        
        // UI variables
        public Button exitButton;
        public Button equalsButton;
        public RectTransform votePanelContainer;
        public Text countLabel;
        public RectTransform rightSide;
        public GameObject panelPrefab;
        
        private VotePanel topPanel;
        private VotePanel bottomPanel;
        
        // Data variables
        private VotingData mVotingData;
        /// <summary>
        /// The displayed pair, assigned only after both of its images load. SetPair starts a load
        /// only when the incoming array is a different reference.
        /// </summary>
        private EntryData[] mPair;
        
        // Logic variables
        private bool isDirty;

        void Awake()
        {
            // Both panels come from the same prefab. They are anchored across the full width to
            // the halves of the container: the top one from y 0.5 to 1, the bottom one from 0 to
            // 0.5.
            topPanel = Util.AddChild(votePanelContainer, panelPrefab).GetComponent<VotePanel>();
            bottomPanel = Util.AddChild(votePanelContainer, panelPrefab).GetComponent<VotePanel>();

            topPanel.VoteScreen = this;
            bottomPanel.VoteScreen = this;

            RectTransformUtilities.SetAnchor(topPanel.GetComponent<RectTransform>(), new Vector2(0, .5f), new Vector2(1, 1));
            RectTransformUtilities.SetAnchor(bottomPanel.GetComponent<RectTransform>(), new Vector2(0, 0), new Vector2(1, .5f));
            // Only the top panel's divider is hidden.
            topPanel.dividerLine.SetActive(false);

            SafeSet.AddListener(equalsButton, OnSkipPressed);
        }

        void OnDisable()
        {
            VotingManager.OnNewChallenge -= ShowVoteStartScreen;
            VotingManager.OnVotingFinished -= OnVotingFinishedHandler;
        }

        public void OnEnable()
        {
            // These subscriptions are undone in OnDisable, so only an enabled screen receives
            // these events.
            VotingManager.OnNewChallenge += ShowVoteStartScreen;
            VotingManager.OnVotingFinished += OnVotingFinishedHandler;

            Refresh();
        }
        
        // Check to reset the VotePanels
        void Update()
        {
            if(isDirty)
            {
                Refresh();
            }
        }
        
        void Refresh()
        {
            // Returns before isDirty is cleared, so while there is no manager a dirty screen
            // retries on every Update.
            if(VotingManager.Instance == null) return;
            var votingManager = VotingManager.Instance;
            
            //Idle everything until isDirty is set to true
            isDirty = false;
            
            // If CurrentVotingData is null, attempt to fetch it and do nothing
            if(votingManager.CurrentVotingData == null)
            {
                votingManager.FetchVotingData();
                // isDirty is already false here, so the next Refresh needs SetDirty or
                // re-enabling.
                return;
            }
            
            //We're done checking for whether we should finish voting, finish it now.
            if(votingManager.VotingShouldFinish)
            {
                votingManager.FinishVoting();
                // After finishing, the panels are set to loading, but the method goes on to push
                // the current data, pair and count.
                Clear();
            }
            
            // Update what we can!
            VotingData votingData = VotingManager.Instance.CurrentVotingData;
            SetVotingData(votingData);
            
            EntryData[] pair = VotingManager.Instance.CurrentPair;
            SetPair(pair);
            
            SetCountLabel();
        }
        
        /// Clear UI for a new challenge.
        void Clear()
        {
            topPanel.roomImage.Clear();
            bottomPanel.roomImage.Clear();
            topPanel.SetLoading();
            bottomPanel.SetLoading();
        }
        
        public void OnSkipPressed()
        {
            SubmitVote(null);
        }
        
        void SubmitVote(EntryData winner)
        {
            VotingManager.Instance.SubmitVote(winner);                
        }
        
        #region Event Handlers
        void OnVotingFinishedHandler()
        {
            ShowVoteStartScreen();
        }
        
        void OnNewChallengeHandler()
        {
            SetDirty();
        }
        #endregion Event Handlers
        
        #region Data Setters
        void SetCountLabel()
        {
            // PairIndex is shown as it is against the number of pairs, so index 4 with 10 pairs
            // reads "4/10".
            SafeSet.SetText(countLabel, string.Format(kCountString, VotingManager.Instance.PairIndex, mVotingData.voting_pairs.Length));
        }


        void SetPair(EntryData[] pair)
        {
            // A null pair only shows loading states.
            if(pair == null) 
            { 
                topPanel.SetLoading();
                bottomPanel.SetLoading();
            }

            if(pair != null && pair != mPair)
            {
                Timing.RunCoroutine(_WaitForBothImages(pair));
            }
        }
        #endregion Data Setters
        
        void SetVotingData(VotingData votingData)
        {
            // Keeps the last non-null voting data; a null argument leaves mVotingData as it was.
            if(votingData != null && votingData != mVotingData)
            {
                mVotingData = votingData;
            }
        }
        
        public void ShowVoteStartScreen()
        {
            ScreenManager.Instance.Transition("VoteStartScreen");
        }
        
        /// General use method for setting most recently updated data
        public void SetDirty()
        {
            isDirty = true;
        }

        /// <summary>
        /// Formats image_resize_url with the manager's ImageSize to get both texture URLs. It
        /// raises each texture's reference count while waiting and lowers it again once the panels
        /// have their data.
        /// </summary>
        IEnumerator<float> _WaitForBothImages(EntryData[] pair)
        {
            var imagePair = new TextureWrapper[2];
            var url0 = string.Format(pair[0].image_resize_url, VotingManager.Instance.ImageSize);
            var url1 = string.Format(pair[1].image_resize_url, VotingManager.Instance.ImageSize);
            imagePair[0] = AssetManager.GetTexture(url0, DownloadType.ServerRender);
            imagePair[1] = AssetManager.GetTexture(url1, DownloadType.ServerRender);
            foreach(var image in imagePair)
            {
                image.referenceCount++;
                AssetManager.CheckCacheAndLoad(image);
            }
            


            // Give it half a second, and if the image isn't ready at that point, then go ahead and show the loading icon.
            float startTime = Time.time;
            bool showLoading = false;
            
            while(!IsImagesLoaded(pair))
            {
                // showLoading makes this run once, after 0.5 s. Images that arrive sooner replace
                // the old pair with no loading state shown.
                if(Time.time > startTime + 0.5f && !showLoading)
                {
                    showLoading = true;
                    topPanel.SetLoading();
                    bottomPanel.SetLoading();
                }
                yield return 0f;
            }

            topPanel.Data = pair[0];
            bottomPanel.Data = pair[1];
            mPair = pair;
            
            // Raised only after both panels hold the new entries and mPair has been updated.
            VotingManager.Instance.RaiseOnNewPair();
            
            foreach(var image in imagePair)
            {
                image.referenceCount--;
            }
        }
        
        bool IsImagesLoaded(EntryData[] pair)
        {
            // Uses the same URL formatting as _WaitForBothImages, so it checks the same textures.
            var url0 = string.Format(pair[0].image_resize_url, VotingManager.Instance.ImageSize);
            var url1 = string.Format(pair[1].image_resize_url, VotingManager.Instance.ImageSize);
            
            return AssetManager.IsTextureLoaded(url0) && AssetManager.IsTextureLoaded(url1);
        }
        
        /// <summary>
        /// On resize each panel gets half the container height, and the vote image width is that
        /// height divided by imageRatio. For a 1000x1600 container with ratio 2, the panel height
        /// is 800 and the image width 400. On a phone the equals button's x is -500+200 = -300 and
        /// rightSide is 600 wide. On a tablet the button's x is 0 and rightSide is 300 wide.
        /// </summary>
        void OnRectTransformDimensionsChange()
        {
            var panelWidth = votePanelContainer.rect.width;
            var panelHeight = votePanelContainer.rect.height / 2;
            var voteButtonWidth = panelHeight / CanvasLayers.imageRatio;
            var voteButtonSize = new Vector2(voteButtonWidth, panelHeight);
            var isTablet = Engine.device.isTablet();
            
            var equalPos = Vector3.zero;
            equalPos.x = isTablet ? 0 : -panelWidth / 2 + voteButtonSize.x / 2;
            equalsButton.transform.localPosition = equalPos;

            var rightSideWidth = panelWidth - voteButtonSize.x;
            if(isTablet)
            {
                // Split the remaining pixels between the two sides
                rightSideWidth /= 2;
            }
            rightSide.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rightSideWidth);
        }

        public void FinishVoteAnimation()
        {
            // Panel animation speed is raised to 3 only when no vote is pending.
            if(!VotingManager.Instance.VotePending)
            {
                topPanel.SetAnimSpeed(3f);
                bottomPanel.SetAnimSpeed(3f);
            }
        }
    }
}
