/*
 * Runs the player's voting flow as a scene singleton: it fetches a set of design pairs, tracks
 * which pair is shown and submits one vote per pair. The flow runs FetchVotingData, then
 * PrepForJudgingCallback stores the data and raises OnNewChallenge. Each SubmitVote sends the
 * current pair index, and its callback advances the index and raises OnVoteSubmitted. FinishVoting
 * clears the data and index. Assigning CurrentVotingData preloads the new pairs' images and
 * deletes the old ones' cached files, all sized by fullSize, which is computed in Awake. UI code
 * listens through static events and reads progress from the pair index.
 */
using UnityEngine;
using System;

namespace com.dalvalin.space
{
    public class VotingManager : MonoBehaviour
    {
        /// <summary>
        /// Set by the first instance to wake. Cleared only when that same instance is destroyed.
        /// </summary>
        public static VotingManager Instance;

		public bool DisableInfoButtons { get; set; }

		/// <summary>
		/// Height picked in Awake for resized render URLs. It is returned by both this and
		/// ImageSize.
		/// </summary>
		public int RenderFullSize { get { return fullSize; } }

        private VotingData mVotingData;
        public VotingData CurrentVotingData
        {
            get { return mVotingData; }
            set
            {
                // Preloads the incoming data's images before deleting the outgoing data's cached
                // files, then assigns. Both helpers return early on null, so assigning null only
                // deletes.
                PreloadImages( value );
                DestroyImages( mVotingData );
                mVotingData = value;
            }
        }

        public EntryData[] CurrentPair
        {
            get
            {
                // Null when there is no data or no pairs, or once every pair has been voted on.
                if ( CurrentVotingData == null || mVotingData.voting_pairs == null || mPairIndex >= mVotingData.voting_pairs.Length )
                {
                    return null;
                }

                return CurrentVotingData.voting_pairs[ mPairIndex ];
            }
        }
        
        public bool VotePending { get { return mVotePending; } }
        /// <summary>
        /// True from the moment a vote request is sent until its callback runs. While it is set,
        /// further SubmitVote calls are ignored.
        /// </summary>
        private bool mVotePending = false;
        /// <summary>
        /// Index of the pair being shown. It advances only after the server accepts a vote and is
        /// reset to 0 by FinishVoting and by fresh data.
        /// </summary>
        private int mPairIndex;
        /// <summary>
        /// Prevents a second PrepForJudging request while one is outstanding.
        /// </summary>
        private bool mPendingFetch = false;
        private int fullSize;
        
        public int ImageSize { get { return fullSize; } }

        /// <summary>
        /// Reads mVotingData without a null check, unlike IsCompleted.
        /// </summary>
        public bool VotingShouldFinish
        {
            get
            {
                return mPairIndex >= mVotingData.voting_pairs.Length;
            }
        }

        public int PairIndex
        {
            get
            {
                return mPairIndex;
            }
        }

        public bool IsCompleted 
        {
            get
            {
                return CurrentVotingData != null && mPairIndex >= CurrentVotingData.voting_pairs.Length;
            }
        }

        public float VoteProgress
        {
            get
            {
                // Fraction of pairs voted on, e.g. index 3 of 10 pairs gives 0.3. It is 0 when
                // there is no data.
                return CurrentVotingData == null ? 0f : ( float ) mPairIndex / ( float ) CurrentVotingData.voting_pairs.Length;
            }
        }

        public bool IsAnimating { get; set; }

        /// <summary>
        /// Static so buttons can query it without holding the instance. It is false when no manager
        /// exists.
        /// </summary>
        public static bool VoteButtonActive
        {
            get
            {
                // isn't animating && isn't completed
                return Instance != null && !Instance.IsAnimating && !Instance.IsCompleted;
            }
        }

        public static event Action OnNewChallenge;
        private void RaiseOnNewChallenge()
        {
            // Invoking an event with no subscribers would throw, hence the null check in each
            // Raise helper.
            if( OnNewChallenge != null )
            {
                OnNewChallenge();
            }
        }

        public static event Action OnNewPair;
        public void RaiseOnNewPair()
        {
            if( OnNewPair != null )
            {
                OnNewPair();
            }
        }

        public static event Action<EntryData> OnVoteSubmitted;
        private void RaiseOnVoteSubmitted( EntryData data )
        {
            if( OnVoteSubmitted != null )
            {
                OnVoteSubmitted( data );
            }
        }

        public static event Action<EntryData> OnVotePressed;
        private void RaiseOnVoteButtonPressed( EntryData data )
        {
            if( OnVotePressed != null )
            {
                OnVotePressed(data );
            }
        }

        public static event Action OnVotingFinished;
        private void RaiseOnVotingFinished()
        {
            if( OnVotingFinished != null )
            {
                OnVotingFinished();
            }
        }

        public static event Action<bool> OnVotingInteractable;
        private void RaiseOnVotingInteractable( bool b )
        {
            if( OnVotingInteractable != null )
            {
                OnVotingInteractable( b );
            }
        }
        
        #region MonoBehaviour Methods

        private void Awake()
        {
            // A second instance logs and returns without replacing Instance, so the first one
            // stays active.
            if( Instance != null )
            {
                Debug.LogError( "DUPLICATE MANAGER ERROR " + this );
                return;
            }
            
            Instance = this;

            // Bases the render size on half the canvas height, rounded up, mapped through the
            // allowed render sizes.
            fullSize = Util.GetImageHeight( Mathf.CeilToInt( CanvasLayers.Rect.height / 2f ), Constants.ROOM_RENDER_SIZES );
        }

        private void OnDestroy()
        {
            // Only the registered instance resets the shared state, so a destroyed duplicate
            // leaves the active manager's subscribers intact.
            if( Instance != this )
            {
                return;
            }

            Instance = null;

            // Static events outlive this object; clearing them drops references to subscribers
            // from the destroyed scene.
            OnNewChallenge = null;
            OnNewPair = null;
            OnVoteSubmitted = null;
            OnVotingFinished = null;
            OnVotingInteractable = null;
            OnVotePressed = null;
        }

        private void OnEnable()
        {
            // On re-enable, data kept from earlier is dropped if its challenge is no longer known
            // locally or has left voting.
            if( CurrentVotingData != null )
            {
                int cid = CurrentVotingData.challenge.id;
                
                ChallengeData localChallengeData = ChallengeManager.Instance.GetChallengeByID( cid );

                if( localChallengeData == null || !ChallengeManager.IsChallengeInVoting( localChallengeData ) )
                {
                    FinishVoting();
                }
            }
        }

        #endregion

        public ChallengeData GetCurrentChallenge()
        {
            if( CurrentVotingData == null )
            {
                return null;
            }
            
            return ChallengeManager.Instance.GetChallengeByID( CurrentVotingData.challenge.id );
        }
        
        /// <summary>
        /// Cast a vote and move onto the next voting pair.
        /// </summary>
        /// <param name="designData">
        /// The entry the player voted for.
        /// </param>
        public void SubmitVote( EntryData designData )
        {
            if( CurrentVotingData == null )
            {
                CrashManager.Log( "[VotingManager] SubmitVote() Invalid VotingData Uptime:" + Time.realtimeSinceStartup + " seconds" );
                Debug.LogError( "ERROR: Invalid VotingData" );
                return;
            }

            // Only one vote can be in flight, so repeated presses before the response do nothing.
            if( mVotePending )
            {
                return;
            }

            // Fires before the request, so the UI can react to the press while the server call
            // runs.
            RaiseOnVoteButtonPressed( designData );

            Action<string> SubmitVoteCallback = (s) =>
            {
                CrashManager.Log( "[VotingManager] - SubmitVoteCallback() Uptime:" + Time.realtimeSinceStartup + " seconds" );

                mVotePending = false;

                WebResponseData responseData = new WebResponseData( s );

                // A rejected vote ends voting. The key count is read before the server check, so
                // the toaster can show the change from that starting value.
                if( !responseData.success )
                {
                    FinishVoting();

                    int currentNumKeys = UserManager.MyUserData.Keys;
                    UserManager.CheckIfKeysAreCorrect( (keyChange) => { AlertUserToRewardedKeys( currentNumKeys, keyChange ); } , null );
                    return;
                }

                int keysEarned = Util.GetInt( responseData.data, "keys_rewarded" );
                bool completedChallenge = Util.GetBool( responseData.data, "completed" );
                
                // Keys are granted only when the response reports the challenge as completed.
                if( completedChallenge )
                {
                    UserManager.Reward( new TransactionItem( CurrencyCode.Keys, 0, keysEarned ), false );
                }

                // The index advances before OnVoteSubmitted is raised, so listeners reading
                // CurrentPair get the next pair.
                mPairIndex++;
                
                RaiseOnVoteSubmitted( designData );
            };

            // The current index is sent with the vote so the server knows which pair it is for.
            VotingServices.SubmitVote( CurrentVotingData, mPairIndex, designData, SubmitVoteCallback );
            mVotePending = true;
        }

        private void AlertUserToRewardedKeys( int previousNumKeys, int numKeysRewarded )
        {    
            ToasterManager.PushRewardToaster( previousNumKeys, new TransactionItem( CurrencyCode.Keys, 0, numKeysRewarded ) );
        }

        public void FetchVotingData()
        {
            // Does nothing while a fetch is pending or data is already loaded; FinishVoting must
            // clear the data before a new fetch.
            if( mPendingFetch || CurrentVotingData != null )
            {
                return;
            }

            if( ChallengeManager.Instance == null || ItemManager.Instance == null )
            {
                return;
            }

            mPendingFetch = true;
            VotingServices.PrepForJudging( PrepForJudgingCallback );
        }

        public void FinishVoting()
        {
            // Assigning null through the setter also deletes the cached images of the data being
            // dropped.
            CurrentVotingData = null;
            mPairIndex = 0;

            RaiseOnVotingFinished();
        }

        private void PrepForJudgingCallback( string json )
        {
            // Cleared first, so a failed response still allows a later fetch.
            mPendingFetch = false;

            VotingData newVotingData = null;

            WebResponseData responseData = new WebResponseData( json );

            if(responseData.data != null)
            {
                newVotingData = new VotingData( responseData.data );
            }

            // Data is usable only if the call succeeded and it has a challenge and at least one
            // pair; anything else goes to the failure path.
            if( !responseData.success || newVotingData == null || newVotingData.challenge == null || newVotingData.voting_pairs == null || newVotingData.voting_pairs.Length < 1 )
            {
                Debug.LogError( "Error with VotingData " + json );

                string error = string.Empty;

                if( newVotingData == null )
                {
                    error = "votingData is null";
                }
                else if( string.IsNullOrEmpty( newVotingData.error ) )
                {
                    error = json;
                }
                error = string.Empty;
                
                // The failure popup appears only if the vote start screen is open; elsewhere the
                // failure is just logged.
                if( ScreenManager.Instance.OpenScreen.name == "VoteStartScreen" )
                {
                    OnVotingFetchFailed( error );
                }

                newVotingData = null;

                return;
            }

            CrashManager.Log( "[VotingManager] - PrepForJudgingCallback() Uptime:" + Time.realtimeSinceStartup + " seconds" );

            // Assignment triggers the image preload, and the index restarts at the first pair.
            CurrentVotingData = newVotingData;
            mPairIndex = 0;

            RaiseOnNewChallenge();
        }

        private ChallengeData GetChallenge( com.dalvalin.space.WebData.ChallengeData webData )
        {
            // Null input gives null; otherwise the challenge is resolved by ID from
            // ChallengeManager.
            if( webData == null )
            {
                return null;
            }

            return ChallengeManager.Instance.GetChallengeByID( webData.id );
        }

        /// <summary>
        /// Safety hook, OnVotingInteractable event is not reliable.
        /// </summary>
        public bool IsVotingInteractable()
        {
            // True only when a current pair exists and both of its images are loaded at the
            // current size.
            var pair = CurrentPair;

            if( pair == null )
            {
                return false;
            }

            return IsImagesLoaded( pair );
        }

        private bool IsImagesLoaded( EntryData[] pair )
        {
            // image_resize_url is a format string filled with fullSize, which gives the same URL
            // PreloadImages requested. Indexes 0 and 1 assume each pair holds two entries.
            string url1 = string.Format( pair[ 0 ].image_resize_url, fullSize );
            string url2 = string.Format( pair[ 1 ].image_resize_url, fullSize );

            return AssetManager.IsTextureLoaded( url1 ) && AssetManager.IsTextureLoaded( url2 );
        }

        private void OnVotingFetchFailed( string error )
        {
            // Closes the popup, returns to the challenge feed unless the tutorial is on rails,
            // then clears the voting state.
            Action Back = () =>
            {
                PopupManager.Instance.DismissPopup();
                if(!TutorialManager.OnRails)
                    ScreenManager.Instance.Transition( "ChallengeFeedScreen", null, null );
                FinishVoting();
            };
            
            PopupManager.Instance.QueuePopup( "GenericPopup", ( popupBase ) => 
            {
                GenericPopup popup = popupBase as GenericPopup;

                popup.SetData( new GenericPopup.Message()
                {
                    title = "Voting", 
                    text = error, 
                    boldText = "Voting is temporarily unavailable, please try again later.", 
                    buttonDatas = new GenericButton.Data[]{ new GenericButton.Data( "\uE004 Back", Back ) }
                });
            });
        }
        
        private void PreloadImages( VotingData votingData )
        {
            if( votingData == null || votingData.voting_pairs == null )
            {
                return;
            }
            
            // Requests a texture for both entries of every pair up front, at the same size
            // IsImagesLoaded later checks.
            for( int i = 0; i < votingData.voting_pairs.Length; i++ )
            {
                for( int j = 0; j < 2; j++ )
                {
                    string url = votingData.voting_pairs[ i ][ j ].image_resize_url;
                    url = string.Format( url, fullSize );
                    
                    TextureWrapper images = AssetManager.GetTexture( url, DownloadType.ServerRender );
                    AssetManager.CheckCacheAndLoad( images );
                }
            }
        }

        // This will delete images from cache. 
        private void DestroyImages( VotingData votingData )
        {
            if( votingData == null || votingData.voting_pairs == null )
            {
                return;
            }
            
            // For each entry, deletes the local cache file of both the resized render and the
            // entrant's profile image. The profile URL is used as is, without size formatting.
            for( int i = 0; i < votingData.voting_pairs.Length; i++ )
            {
                for( int j = 0; j < 2; j++ )
                {
                    string url = votingData.voting_pairs[ i ][ j ].image_resize_url;
                    url = string.Format( url, fullSize );
                    
                    TextureWrapper images = AssetManager.GetTexture( url, DownloadType.ServerRender );
                    string localPath = AssetManager.ConvertHTTPToLocal( images.key );

                    AssetManager.DeleteLocalCache( localPath );
                    
                    url = votingData.voting_pairs[ i ][ j ].profile.image;
                    
                    images = AssetManager.GetTexture( url, DownloadType.ServerRender );
                    localPath = AssetManager.ConvertHTTPToLocal( images.key );

                    AssetManager.DeleteLocalCache( localPath );
                }
            }
        }
    }
}
