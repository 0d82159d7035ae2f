/*
 * Renders one challenge card in a scrolling feed and reports its size for layout. SetData receives
 * a ChallengeData and derives live, voting, past, entered and in-progress flags from the managers.
 * It passes these flags to the private setters that show or hide each section, and it also marks
 * the challenge as viewed. GetSize predicts the row height without a bound row: the image height
 * for a square of the canvas width, plus the details and series heights. While enabled, the card
 * re-runs Refresh when the user's designs finish loading.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

namespace com.dalvalin.space
{
  public class ChallengeLayout : UIRowBase 
  {
    public ImageLoader challengeImage;
    public SponsorGroup sponsorGroup;
    public SeriesTimeline seriesTimeline;
    public Text enterButtonLabel;
    public Text titleLabel;
    public Text subtitleLabel;
    public Text endLabel;
    public Text costValue;
    public Text earnValue;
    public Text descriptionLabel;
    public Text enteredStatusLabel;
    public Text statusIcon;
    public Text roomTypeLabel;
    public Text seriesTitle; 
    public Text seriesPrizeLabel;
    public RawImage categoryLogo; 

    public Image[] colorBGs;

    public GameObject category;
    public Text categoryLabel;
    public ImageLayoutElement imageLayout;
    public GameObject lowerLeftShadow; 

    public GameObject timeGroup;
    public GameObject costEntryGroup;
    public GameObject enterButtonImage;
    public GameObject inProgressGroup;
		
    public GameObject[] roomTypeGraphics;
    public GameObject[] seriesGroups;

    public LayoutElement detailsBG;
    private static readonly string kEnter = "ENTER";
    private static readonly string kEnteredString = "ENTERED";
    private static readonly string kNotEnteredString = "NOT ENTERED"; 
    private static readonly string kIsLiveIcon = "\ue055";
    private static readonly string kisVotingIcon = "\ue073";
    private static readonly string kIsPastIcon = "\ue006";


    /// <summary>
    /// The challenge shown by this row; every private setter reads it, so SetData must assign it
    /// before calling them.
    /// </summary>
    protected ChallengeData mData;

    void OnEnable()
    {
      // Subscribed only while enabled and removed in OnDisable, so hidden rows get no
      // design-loaded callbacks.
      UserManager.MyUserData.OnDesignsLoaded += Refresh;
    }

    void OnDisable()
    {
      if(UserManager.MyUserData != null) {
        UserManager.MyUserData.OnDesignsLoaded -= Refresh;
      }
    }

    protected override object GetData()
    {
      return mData;
    }

    /// <summary>
    /// Null or non-ChallengeData input logs an error and leaves the previous content on screen.
    /// </summary>
    protected override void SetData(object o) 
    {
      mData = o as ChallengeData;

      if (mData == null) {
        Debug.LogError("[ChallengeItem] Critical Error, missing challenge data");
        return;
      }

      SafeSet.SetText(titleLabel, mData.Title.ToUpper());
      SafeSet.SetText(subtitleLabel, mData.Subtitle.ToUpper());

      SetRoomType(mData.RoomType);
      string challengeImageName = ChallengeData.GetFeedImageName(mData, Screen.width);
      challengeImage.SetData(challengeImageName, DownloadType.WWW);
      
      Color challengeColor = mData.Color;
      
      foreach(Image Image in colorBGs) {
        Image.color = challengeColor;
      }

      bool isAvailable = ChallengeManager.IsChallengeAvailable(mData);
      // The statuses exclude each other: live if available, voting if not available and the vote
      // end is still ahead, past otherwise; for example, a closed challenge whose voting ends
      // tomorrow counts as voting.
      bool isVotingStatus = mData.VoteEndTime > CSTime.Now && !isAvailable;
      bool isPastStatus = !isVotingStatus && !isAvailable;
      bool isEntered = UserManager.ChallengeIsEntered(mData);
      bool isInProgress = InProgress(mData);
      // The category is hidden when its string is "None", or when there is a sponsor that turns
      // off its tag on the feed.
      bool showCategory = !(mData.CategoryString == "None" || (mData.Sponsor != null && !mData.Sponsor.showTagOnFeed));
      bool showLogo = mData.Sponsor != null && mData.Sponsor.HasLogo("tag_img");                                                         

      SafeSet.SafeSetActive(category, showCategory);
      SetDescription(isAvailable);
      SetScoreGroup(isAvailable, isPastStatus, isEntered);
      SetTimer(isAvailable, isVotingStatus);
      SetEnteredStatus(isAvailable, isEntered);
      SetCostEntryGroup(isAvailable);
      SetStatusIcon(isAvailable, isVotingStatus);

      SafeSet.SafeSetActive(inProgressGroup, isInProgress);

      // Past challenges the user did not enter are drawn almost grey at saturation 0.15; all
      // others use full saturation.
      challengeImage.SetSaturation(isPastStatus && !isEntered ? 0.15f : 1f);

      ChallengeManager.Instance.ViewChallenge(mData);
      SetSeries();
                          
      sponsorGroup.SetData(mData.Sponsor, true);
      SafeSet.SafeSetActive(categoryLogo.gameObject, showLogo);
      // The sponsor logo and the category text label are shown one at a time, never both.
      SafeSet.SafeSetActive(categoryLabel, !showLogo);

      SafeSet.SetText(categoryLabel, mData.CategoryString.ToUpper());

			// if either of these... shadow
      SafeSet.SafeSetActive(lowerLeftShadow, (mData.Sponsor != null || mData.SeriesData != null));
    }

    private void SetDescription(bool isLive)
    {
      descriptionLabel.gameObject.SetActive(isLive);

      if (isLive) {
        SafeSet.SetText(descriptionLabel, mData.FeedImageText);
      }
    }

    /// <summary>
    /// The entered or not-entered status appears only once the challenge is no longer live.
    /// </summary>
    private void SetEnteredStatus(bool isLive, bool isEntered)
    {
      enteredStatusLabel.gameObject.SetActive(!isLive);
      enteredStatusLabel.text = isEntered ? kEnteredString : kNotEnteredString;
    }


    private void SetStatusIcon(bool isLive, bool isVoting)
    {
      if (isLive) {
        statusIcon.text = kIsLiveIcon;
      }
      else if (isVoting) {
        statusIcon.text = kisVotingIcon;
      }
      else {
        statusIcon.text = kIsPastIcon;
      }
    }

    /// <summary>
    /// Shows the entry cost in keys and the first reward as cash; Rewards must hold at least one
    /// entry here, since index 0 is read.
    /// </summary>
    private void SetCostEntryGroup(bool isLive)
    {
      costEntryGroup.SetActive(isLive);

      if (isLive) {
        SafeSet.SetText(costValue, TextFormat.Currency(mData.Cost, GameConstants.Icons.Keys));
        SafeSet.SetText(earnValue, TextFormat.Currency(mData.Rewards[0].count_i, GameConstants.Icons.Cash));
      }
    }

    /// <summary>
    /// All series groups switch on or off together. The prize label appears only when the series
    /// has rewards, and its text is built from the first reward's required entry count and the
    /// number of challenges in the series.
    /// </summary>
    private void SetSeries() 
    {
      SeriesData data = mData.SeriesData;
      bool isSeries = (data != null);

      for(int i = 0; i < seriesGroups.Length; i ++)
      {
        seriesGroups[i].SetActive(isSeries);
      }

      if (!isSeries) {
        return;
      }

      seriesTimeline.SetData(data, mData.Id);
      SafeSet.SetText(seriesTitle, data.name.ToUpper());

      SafeSet.SafeSetActive(seriesPrizeLabel, (data.rewards.Count > 0));
      SafeSet.SetColor(seriesPrizeLabel, data.baseColor);

      if (data.rewards.Count > 0) {
        SafeSet.SetText(seriesPrizeLabel, TextFormat.SeriesPrize(data.rewards[0].entryCountRequired, data.challengeIds.Count));
      }
    }

    /// <summary>
    /// The badge shows the star score only for a past challenge the user entered whose entry allows
    /// showing it. Live challenges show ENTER, and all other cases hide the badge. If the user's
    /// entry is not cached but its index is known, entries from that index to index+10 are fetched
    /// with no callback.
    /// </summary>
    private void SetScoreGroup (bool isLive, bool isPast, bool isEntered)
    {
      EntryData data = UserManager.GetMyEntryData(mData.Id);
      bool showScore = (isPast && isEntered && data != null && data.ShouldShowScore);
      bool showBadge = isLive || showScore;

      enterButtonImage.SetActive(showBadge);

      if (showScore) {
        SafeSet.SetText(enterButtonLabel, TextFormat.Stars(data.score));
      } else {
        SafeSet.SetText(enterButtonLabel, kEnter);
      }

      if (data == null) {
        if (UserManager.MyUserData.entryIndexMap.ContainsKey(mData.Id)) {
          int entryIndex = UserManager.MyUserData.entryIndexMap[mData.Id];
          UserManager.FetchMyEntries(entryIndex, entryIndex + 10, null);
        }
      }
    }

    /// <summary>
    /// Only live and voting challenges show a countdown, to EndTime and VoteEndTime respectively;
    /// the early return skips text updates while the group is hidden.
    /// </summary>
    private void SetTimer(bool isLive, bool isVoting)
    {
      timeGroup.SetActive(isLive || isVoting);

      if (!timeGroup.activeSelf) {
        return;
      }

      string timeString = string.Empty;

      if (isLive) {
        timeString = TextFormat.ChallengeTimeRemaining(mData.EndTime);
      }
      else if (isVoting) {
        timeString = TextFormat.ChallengeTimeRemaining(mData.VoteEndTime);
      }

      SafeSet.SetText(endLabel, timeString);
    }

    /// <summary>
    /// Returns its argument unchanged; a null or empty room type hides the graphics and leaves the
    /// label text as it was.
    /// </summary>
    private string SetRoomType(string roomType)
    {
      bool hasRoomType = !string.IsNullOrEmpty(roomType);
      
      if (hasRoomType) {
        SafeSet.SetText(roomTypeLabel, roomType.ToUpper());
      }
			
      for (int i = 0; i < roomTypeGraphics.Length; i ++) {
        roomTypeGraphics[i].SetActive(hasRoomType);
      }

      return roomType;
    }

    // user selected challenge
    public void StartChallenge() 
    {
      ChallengeManager.Instance.ShowChallengeInfo(mData, true);
    }

    /// <summary>
    /// Width is the canvas width rounded up, so 1079.4 becomes 1080; the image is sized for a
    /// 1080x1080 square before the details and series heights are added.
    /// </summary>
    public override Vector2 GetSize(object o = null, UIScroll scroll = null) 
    {
      ChallengeData data = o as ChallengeData;

      float width = Mathf.CeilToInt(CanvasLayers.Rect.width);
      float height = imageLayout.GetHeight(new Vector2(width, width));

      height += GetDetailsHeight(data);
      height += GetSeriesHeight(data);

      return new Vector2(width, height);
    }

    /// <summary>
    /// Adds 50 for a series header and 30 more when the series has a prize, giving 80 with rewards,
    /// 50 without rewards, and 0 with no series.
    /// </summary>
    private float GetSeriesHeight(ChallengeData challenge) 
    {
      int height = 0;

      SeriesData series = challenge.SeriesData;

      if (series != null) {
        height += 50;

        if(series.rewards.Count > 0) {
          height += 30;
        }
      }

      return height;
    }

    /// <summary>
    /// A fixed 212, plus, for available challenges only, the description height measured at canvas
    /// width minus 52 with a minimum of 70, and 50 more when in progress; for example, 40-high text
    /// in progress gives 212+70+50 = 332.
    /// </summary>
    public float GetDetailsHeight(ChallengeData challenge)
    {
      // the height of the layout minus the height of the description should always be the same
      float height = 212f;

      if (ChallengeManager.IsChallengeAvailable(challenge)) {
        float textHeight = Util.GetTextHeight(challenge.FeedImageText, descriptionLabel, Mathf.CeilToInt(CanvasLayers.Rect.width - 52f));

        if (textHeight < 70f) {
          textHeight = 70f;
        }

        height += textHeight;

        if (InProgress(challenge)) {
          height += 50f;
        }
      }

      return height;
    }
    
    /// <summary>
    /// True only for the manager's current challenge while its room data reports it as in progress;
    /// a null challenge or null room data gives false.
    /// </summary>
    private bool InProgress(ChallengeData challenge) 
    {
      return (challenge != null)
        && (challenge == ChallengeManager.Instance.CurrentChallenge)
        && (ChallengeManager.Instance.RoomData != null)
        && (ChallengeManager.Instance.RoomData.InProgress);
    }
  }
}
