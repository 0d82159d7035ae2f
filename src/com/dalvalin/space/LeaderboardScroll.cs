/*
 * Builds one leaderboard section from a dictionary: a header title, icon and colour, a grid of
 * rows tinted that colour, and a social mode. The social mode chooses the invite, sign-in and
 * cover elements and the section's minimum height. Null data, or following mode with the feature
 * off, hides the whole section. After a Facebook login the cover is re-evaluated and a web service
 * login refreshes the screen.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;


namespace com.dalvalin.space {

	public class LeaderboardScroll : MonoBehaviour {
		/// <summary>
		/// Minimum heights for the full list, the section collapsed to the sign-in button, and the
		/// cover message.
		/// </summary>
		private const int kFullHeight = 340;
		private const int kCollapsedHeight = 75;
		private const int kNoLoginHeight = 215;
		/// <summary>
		/// Config key for the threshold compared with the locally stored count; it defaults to 5.
		/// </summary>
		private const string kShowFBCount = "SHOW_LB_FB_COUNT";

		public LayoutElement layoutElement;
		public Text header;
		public Text headerIcon;
	    public UIGrid grid;
	    public TwoScrollRect scrollRect;
	    public Image headerBG;
	    public LeaderboardScreen screen;
	    public GameObject cover;
		public Button button;
		public Text bodyHeader;
		public Text bodyDescription;
		public Text buttonLabel;
		public GameObject inviteButton;
		public GameObject signInButton;

		[HideInInspector]
		public string anchor;
		[HideInInspector]
		public Color color;

		private int layoutHeight;
		private string social;

	    public virtual void SetData(Dictionary<string,object> scrollData)
	    {
	    	if (scrollData == null)
	        {
	        	gameObject.SetActive(false);
	        	return;
	      	}

	      	gameObject.SetActive(true);
	      	List<LeaderboardData> leaderboardData = new List<LeaderboardData>();
       		List<object> pageList = Util.GetList(scrollData, "leaderboard");
 		    string title = Util.GetString(scrollData, "title", string.Empty);
 		    string colorString = Util.GetString(scrollData, "color", "#106678FF");
	        
	        string icon = Util.GetString(scrollData, "icon", string.Empty);
	        anchor = Util.GetString(scrollData, "anchor", string.Empty);

	        color = new Color();
	        // A missing or unparseable colour falls back to the default hex value.
	        if (!ColorUtility.TryParseHtmlString(colorString, out color))
	        {
	          ColorUtility.TryParseHtmlString("#106678FF", out color);
	        }

	        //Color text
	        SafeSet.SetColor(headerBG, color);
	        SafeSet.SetColor(header, color);
	        SafeSet.SetColor(headerIcon, color);

	        if (!string.IsNullOrEmpty(title))
	        {
	        	title = title.ToUpper();
	        }
	        SafeSet.SetText(header, title);
	        SafeSet.SetText(headerIcon, icon);

	        //Leaderboard Data
	        for (int i = 0; i < pageList.Count; i++)
	        {
	          Dictionary<string, object> leaderboardDict = pageList[i] as Dictionary<string, object>;
	          LeaderboardData story = new LeaderboardData(leaderboardDict);
	          story.color = color;
	          leaderboardData.Add(story);
	        }
	        // Clearing first keeps rows from an earlier SetData out of the grid.
	        grid.Clear();
	        grid.AddList<LeaderboardData>(leaderboardData);

	        // SetSocial must run before layoutHeight is applied because it sets that height.
	        SetSocial(scrollData);
	        layoutElement.minHeight = layoutHeight;
	        grid.Refresh();
	    }

	    private void SetSocial(Dictionary<string, object> scrollData) {
	    	// The value is lowercased so matching ignores case. Any social value other than the
	    	// two handled below keeps full height and leaves the buttons and cover as they were.
	    	social = Util.GetString(scrollData, "social", string.Empty).ToLower();


	    	//By Default, the layout is fullHeight
	    	layoutHeight = kFullHeight;
	    	//If no social, it's not a button
	    	if (string.IsNullOrEmpty(social)) {
	    		SafeSet.SafeSetActive(inviteButton, false);
	    		SafeSet.SafeSetActive(signInButton, false);
	    		cover.SetActive(false);
	    		return;
	    	}

	    	if (social.Equals("following")) {
	    		if (!Util.GetBool(Engine.GameData.config, "FEATURE_FOLLOWERS", false)) {
	    			gameObject.SetActive(false);
	    			return;
	    		}

	    		SafeSet.SafeSetActive(inviteButton, false);
	    		SafeSet.SafeSetActive(signInButton, false);

	    		List<object> pageList = Util.GetList(scrollData, "leaderboard");
	    		// An empty following list shows the cover with no button at the shorter height.
	    		bool showCover = pageList.Count == 0;
	    		cover.SetActive(showCover);
	    		if (showCover) {
	    			layoutHeight = kNoLoginHeight;
	    			bodyHeader.text = "NOT FOLLOWING ANYONE";
	    			bodyDescription.text = "Visit another player's profile and\nclick <b>Follow</b> to add them to your list.";
	    			SafeSet.SafeSetActive(button.gameObject, false);
	    		}

	    	} else if (social.Equals("friends")) {
	    		bool isLoggedIn = FacebookManager.Instance.IsLoggedIn;
	    		int showFBCount = PlayerPrefs.GetInt(GameConstants.PlayerPrefKeys.ShowLBFBCount);
	    		int sendFBCount = Util.GetInt(Engine.GameData.config, kShowFBCount, 5);
	    		// The sign-in row appears only when logged out and the stored count exceeds the
	    		// config value. With count 6 and value 5 the section collapses to 75 with the
	    		// sign-in button; with count 3 the cover and login button show at 215; when logged
	    		// in, the invite button shows at full height.
	    		bool showFBLogin = !isLoggedIn && showFBCount > sendFBCount;
	    		
	    		SafeSet.SafeSetActive(inviteButton, isLoggedIn);
	    		SafeSet.SafeSetActive(signInButton, !isLoggedIn && showFBLogin);
	    		bool showCover = !isLoggedIn && !showFBLogin;
	    		cover.SetActive(showCover);

	    		if (showFBLogin) {
	    			layoutHeight = kCollapsedHeight;
	    		}

	    		if (showCover) {
	    			layoutHeight = kNoLoginHeight;
	    			bodyHeader.text = "SIGN IN WITH FACEBOOK TO SEE YOUR FRIENDS!";
	    			bodyDescription.text = "Signing into Facebook will allow you\nto Borrow from your friends";
	    			SafeSet.SafeSetActive(button.gameObject, true);
	    			SafeSet.SetListener(button, FacebookLogin);
	    		}
	    	}
	    }

	    public void FacebookLogin() {
	    	FacebookManager.Instance.EnsureFullyLoggedIn(OnLogin);
	    }

	    private void OnLogin() {
	    	// Only friends mode depends on the Facebook state.
	    	if (social.Equals("friends")) {
	    		bool showCover = !FacebookManager.Instance.IsLoggedIn;
	    		cover.SetActive(showCover);
	    	}

			WebServiceManager.Login(screen.Refresh);
	    }

		public void SetRow(object o) {

		  // Only leaderboard layouts are handed this section; other objects are ignored.
		  LeaderboardLayout layout = o as LeaderboardLayout;
		  if (layout != null) {
		    layout.SetScroll(this);
		  }
		}
	}
}
