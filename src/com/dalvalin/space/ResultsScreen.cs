/*
 * Shows the result of a voted challenge entry: its star score, the rendered room image, the prizes
 * that score earned and a grid of leaderboard designs. Awake builds fixed pools of four prize
 * buttons and nine design tiles once, and SetData fills them from a ResultData. SetData looks up
 * the challenge by the id in the data, then starts an asynchronous leaderboard fetch whose
 * callback, SetTopDesigns, fills the tiles. If the data lacks challenge data or the challenge is
 * unknown, Abort shows a message and leaves the screen. close clears the tiles and the stored
 * data, so the next SetData applies its data again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace com.dalvalin.space
{
	public class ResultsScreen : UIScreen
	{
		public ScrollRect scrollRect;
		public GameObject prizePrefab;
		public Text challengeLabel;
		public ImageLoader roomImage;
		public StarBar starBar;
		public RectTransform prizeGrid;
		public RectTransform prizeGridShadow;
		public Text scoreLabel;
		public Text overallScoreLabel;
		public GameObject topDesignHeader;
		public RectTransform topDesignGrid;
		public GameObject topDesignPrefab;
		public ShareDesignButton shareButton;

		private ResultData mData;
		/// <summary>
		/// Copied before SetData clears the flag on the data, so close can still tell whether this
		/// was the first viewing.
		/// </summary>
		private bool mFirstViewing;

		private List<PrizeButton> prizeButtons = new List<PrizeButton> (); // to toggle active state
		private List<InfoDesignLayout> topDesignButtons = new List<InfoDesignLayout>();

		void Awake ()
		{
			InitPrizeGrid ();
			InitTopDesignGrid ();
		}

		private void InitPrizeGrid ()
		{
			GridLayoutGroup grid = prizeGrid.GetComponent<GridLayoutGroup> ();
			Vector2 cellSize = grid.cellSize;
			int columns = 2;
			float aspectRatio;

			// Two cells span the canvas width, and the height scales by the same factor to keep
			// the prefab's proportions, e.g. a 1080 wide canvas and a 400x300 cell give 540x405.
			float cellWidth = CanvasLayers.Rect.width / columns;
			aspectRatio = cellWidth / cellSize.x;
			cellSize.y = cellSize.y * aspectRatio;
			cellSize.x = cellWidth;
			grid.cellSize = cellSize;

			// Only four buttons exist, so SetChallengeData never shows more than four prizes.
			for (int i = 0; i < 4; i++) {
				PrizeButton button = Util.AddChild (prizeGrid.transform, prizePrefab, i).GetComponent<PrizeButton> ();
				button.border.SafeSetActive (true);
				button.divider.SafeSetActive (false);

				prizeButtons.Add (button);
				// The lambda captures this iteration's button, so each listener reports its own
				// button.
				button.prizeButton.AddListener (
					delegate {
						OnPrizeButtonPressed (button);
					}
				);
				button.RectTransform.sizeDelta = cellSize;
			}
			// Moving the shadow after the buttons makes it draw over them.
			prizeGridShadow.SetAsLastSibling ();
		}

		private void InitTopDesignGrid()
		{
			const int columns = 3;
			GridLayoutGroup grid = topDesignGrid.GetComponent<GridLayoutGroup>();
			Vector2 cellSize = grid.cellSize;
			// Two gaps of spacing separate three columns, so they are taken out of the width
			// before dividing.
			float cellWidth = (CanvasLayers.Rect.width - grid.spacing.x * (columns - 1)) / columns;
			cellSize.x = cellWidth;
			cellSize.y = cellWidth * CanvasLayers.imageRatio;
			grid.cellSize = cellSize;

			// Nine tiles cap how many leaderboard entries can appear.
			for( int i = 0; i < 9; ++i )
			{
				topDesignButtons.Add( Util.AddChild( topDesignGrid, topDesignPrefab, -1 ).GetComponent<InfoDesignLayout>() );
			}
		}

		public override void SetData (object o)
		{
			base.SetData (o);
			ResultData data = o as ResultData;
			if (data == null) {
				Engine.log.LogInvalidArgument (GetType (), o, typeof(ResultData));
				return;
			} else if (data == mData) {
				return;
			}

			mData = data;
			mFirstViewing = mData.firstViewing;
			// Clearing the flag on the shared data means later viewings of it do not count as
			// first.
			mData.firstViewing = false;
			if (mData.webChallengeData != null) {
				Engine.notification.CancelNotification ( mData.webChallengeData.id );
			}

			scoreLabel.text = TextFormat.Stars (mData.votingScore);
			overallScoreLabel.text = TextFormat.Stars ((mData.profile == null) ? mData.votingScore : mData.profile.score);
			starBar.SetValue (mData.votingScore, true);

			//retrieving full sized image & setting the UI rendering
			string url = string.Format (mData.image_resize_url, VotingManager.Instance.RenderFullSize);
			// The same full-size URL feeds both the image and the share button.
			roomImage.SetData (url, DownloadType.ServerRender);
			shareButton.SetData (url);

			if (mData.webChallengeData == null) {
				Debug.LogError ("missing webChallengeData in mail");
				Abort ();
				return;
			}

			SetChallengeData( ChallengeManager.Instance.GetChallengeByID( mData.webChallengeData.id ) );

			FetchTopDesigns();
		}

		public void SetChallengeData (ChallengeData challengeData)
		{
			if (challengeData == null) {
				Debug.LogError ("missing challengeData for id " + mData.webChallengeData.id);
				Abort ();
				return;
			}

			challengeLabel.text = challengeData.Title.ToUpper();
			PrizeData[] prizes = challengeData.Prizes;
			// Used only to show prize borders when more than one prize was earned.
			int total = GetPrizeCount (prizes, mData.RoomScore);

			for (int i = 0; i < prizeButtons.Count; ++i) {
				// A prize shows once the room score reaches its threshold, e.g. a score of 3.5
				// with thresholds 3.0 and 4.0 shows only the first.
				bool isVisible = (i < prizes.Length) && (mData.RoomScore >= prizes [i].stars_f);
				prizeButtons [i].gameObject.SetActive (isVisible);
				if (isVisible) {
					prizeButtons [i].Data = prizes [i].Transaction;
					string description = string.Format ("\uE028 {0} Prize", prizes [i].stars_f.ToString ("0.0"));
					prizeButtons [i].SetScoreLabel (description);
					prizeButtons [i].border.SafeSetActive (total > 1);
				}
			}
		}

		private void FetchTopDesigns()
		{
			// Tiles are hidden and cleared first, so entries from an earlier result do not show
			// while the request is pending or if it fails.
			for (int i = 0; i < topDesignButtons.Count; ++i)
			{
				topDesignButtons[i].Clear();
				topDesignButtons[i].gameObject.SetActive( false );
			}

			ChallengeData currentChallenge = ChallengeManager.Instance.GetChallengeByID( mData.webChallengeData.id );
			// Unknown challenges and NUF challenges send no request and hide the header.
			bool showTopDesigns = ( currentChallenge != null && !ChallengeUtilities.IsChallengeNUF( currentChallenge ) );
			topDesignHeader.SafeSetActive( showTopDesigns );

			if( showTopDesigns ) LeaderboardServices.FetchTopDesigns( mData.webChallengeData.id, SetTopDesigns );
		}

		public void SetTopDesigns( WebResponseData webResponse )
		{
			// On failure the tiles stay hidden as FetchTopDesigns left them.
			if( !webResponse.success ) return;

			List<EntryData> entries = new List<EntryData>();
			List<object> leaderboard = Util.GetList( webResponse.data, "leaderboard" );
			for( int i = 0; i < leaderboard.Count; ++i )
			{
				Dictionary<string, object> item = leaderboard[i] as Dictionary<string, object>;
				entries.Add( new EntryData( item ) );
			}

			for( int i = 0; i < topDesignButtons.Count; ++i )
			{
				topDesignButtons[i].gameObject.SetActive( entries.Count > 0 );
				if( i < entries.Count )
				{
					topDesignButtons[i].SetData( entries[i] );
				}
			}
		}
		
		public void OnPrizeButtonPressed (PrizeButton button)
		{
			TransactionItem prizeItem = button.Data as TransactionItem;
			// Only item prizes open an info screen; other currency types do nothing.
			if (prizeItem == null || prizeItem.type != CurrencyCode.Item)
				return;

			FurnitureData data = ItemManager.GetByItemID (prizeItem.item_id);
			ScreenManager.Instance.Transition ("FurnitureInfoScreen", data, null);
		}

		private void Abort ()
		{
			PopupManager.Instance.Message ("SORRY!", "Your score is temporarily unavailable.  Please try again later.");
			ScreenManager.Instance.OnBackPressed ();
		}

		public override void open ()
		{
			base.open ();
			// A normalized position of one scrolls to the top of the content on each open.
			scrollRect.normalizedPosition = Vector2.one;
		}

		public override void close ()
		{
			base.close ();
			if (mData != null && mData.votingScore > 4) 
			{
				// only show rating the first time it's viewed but not if it's already rated or has already rated
				if (mFirstViewing && RateAppManager.Instance.ShouldRateApp()) 
				{
					RateAppManager.Instance.ShowPopup(172800L);	// show it 2 days later
				}
			}
			for( int i = 0; i < topDesignButtons.Count; ++i )
			{
				topDesignButtons[ i ].Clear();
			}
			// Clearing this lets SetData apply the same ResultData again on the next open.
			mData = null;
		}

		/// <summary>
		/// Counts against mData.RoomScore, so mData must already be set.
		/// </summary>
		private int GetPrizeCount (PrizeData[] prizes, float score)
		{
			int total = 0;

			for (int i = 0; i < prizes.Length; ++i) {
				if (mData.RoomScore >= prizes [i].stars_f) {
					++total;
				}
			}
			return total;
		}
	}
}
