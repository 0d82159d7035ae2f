/*
 * Holds the game's shared constant values: path formats, support identifiers, screen names, time
 * spans in seconds, icon glyphs, UI colors, PlayerPrefs keys, search group names, and the backend
 * URL and server name tables. Most classes here only hold values. Colors is the one with logic: it
 * converts 0–255 channel values to Unity's 0–1 Color range when the type is initialized.
 */
using UnityEngine;

namespace GameConstants
{
    public class Paths {
        /// <summary>
        /// Takes four format arguments; for example, string.Format(userLevelImages, "abc", 2,
        /// "abc", 2) gives "images/levels/abc/v2/abc_v2.jpg".
        /// </summary>
        public static readonly string userLevelImages = "images/levels/{0}/v{1}/{2}_v{3}.jpg";
    }
    
    public class Strings {
		
		public static readonly string SupportFeedbackEmail = "support@helpdesk.example";
		public static readonly string ITunesAppID = "YOUR_ITUNES_APP_ID";
    }
    
    /// <summary>
    /// These values are screen names matched as strings, and they need not equal the field name:
    /// MyProfileScreen holds "ProfileScreen".
    /// </summary>
    public class Screens {
        public static readonly string ChallengeFeedScreen = "ChallengeFeedScreen";
        public static readonly string VoteScreen = "VoteScreen";
        public static readonly string VoteStartScreen = "VoteStartScreen";
        public static readonly string AboutVotingScreen = "AboutVotingScreen";
        public static readonly string RoomDesignScreen = "RoomDesignScreen";
        public static readonly string MyProfileScreen = "ProfileScreen";
        public static readonly string ForeignProfileScreen = "ForeignProfileScreen";
    }
    
    /// <summary>
    /// All values are in seconds. twoDays is written as 2 × 86400 and week as 7 × 86400, so
    /// changing day does not update them.
    /// </summary>
    public class TimeIntervals  {
        public const long minute = 60;
        public const long hour = 3600;
        public const long day = 86400;
        public const long twoDays = 172800;
        public const long week = 604800;
    }

    public class TimeInSeconds {
        /// <summary>
        /// DAY is a compile-time alias of TimeIntervals.day, so the two always hold the same value.
        /// </summary>
        public const long DAY = TimeIntervals.day;
    }
    
    public class Icons
    {
        /// <summary>
        /// Each value is a single character from the Unicode Private Use Area. It shows as an icon
        /// only when drawn with a font that maps these code points.
        /// </summary>
        public static readonly string Cash = "\ue020";
        public static readonly string Keys = "\ue400";
        public static readonly string Diamonds = "\ue024";
        public static readonly string X = "\ue017";
        public static readonly string Plus = "\ue057";
        public static readonly string Likes = "\ue029";
        public static readonly string StarEmpty = "\ue026";
        public static readonly string StarFull = "\ue028";
        public static readonly string Room = "\ue041";
        public static readonly string MapPin = "\ue077";
        public static readonly string CollectionOutline = "\ue040";
        public static readonly string Clock = "\ue055";
        public static readonly string SquareCheck = "\ue099";
        public static readonly string SquareEmpty = "\ue098";
    }

    public class Colors {
		public static readonly Color Grey                       = new Color(0.443f, 0.443f, 0.443f);
		/// <summary>
		/// Channels given as 0–255 are divided by 255, so LightGrey becomes 197 / 255 ≈ 0.773 on
		/// each of r, g and b, with alpha 1.
		/// </summary>
		public static readonly Color LightGrey                  = ConvertPhotoshop(197, 197, 197);
		public static readonly Color DimGrey                    = ConvertPhotoshop(187, 187, 187);
		public static readonly Color HelpGrey                   = ConvertPhotoshop(245, 245, 245);
		public static readonly Color IconPurple                 = ConvertPhotoshop(119, 68, 112, 204);
		public static readonly Color IconGreen                  = ConvertPhotoshop(29, 69, 81, 204);
		/// <summary>
		/// Static initializers run in declaration order, so IconPurple and IconGreen must stay
		/// above these lines. The copies keep their RGB and set alpha to 100 / 255 ≈ 0.392 instead
		/// of 204 / 255 = 0.8.
		/// </summary>
		public static readonly Color	IconPurpleLessAlpha = new Color(IconPurple.r, IconPurple.g, IconPurple.b, 100 / 255.0f);
		public static readonly Color	IconGreenLessAlpha = new Color(IconGreen.r, IconGreen.g, IconGreen.b, 100 / 255.0f);
		public static readonly Color OwnedGreen                 = ConvertPhotoshop(0, 152, 125);
		public static readonly Color ConfirmBlue                = ConvertPhotoshop(0, 87, 106);
		public static readonly Color Blue                       = ConvertPhotoshop(63, 181, 251);
		public static readonly Color ButtonGrey                 = ConvertPhotoshop(103, 103, 103);
		public static readonly Color ButtonGreyPressed          = ConvertPhotoshop(65, 65, 65);
		public static readonly Color RuleRed                    = ConvertPhotoshop(199, 94, 102);
		public static readonly Color RuleRedPressed             = ConvertPhotoshop(199, 62, 72);
		public static readonly Color OptionalPurple             = ConvertPhotoshop(145, 106, 140);
		public static readonly Color RequiredBlue               = ConvertPhotoshop(53, 121, 135);
		public static readonly Color FollowBlue                 = ConvertPhotoshop(19, 119, 140);
		public static readonly Color FacebookBlue               = new Color(0.2313f, 0.349f, 0.596f);
		public static readonly Color ToggleSelectedGreen        = new Color(0.0f, 160f / 255f, 0.0f);
		public static readonly Color SaleRed                    = ConvertPhotoshop(160, 7, 16);
		public static readonly Color BadgeRed                   = ConvertPhotoshop(183, 53, 64);
		public static readonly Color TransparentWhite           = ConvertPhotoshop(255, 255, 255, 180);
        public static readonly Color MultiplyDarken             = ConvertPhotoshop(128, 128, 128, 255);

		/// <summary>
		/// No clamping is done, so a channel above 255 yields a component above 1. Alpha defaults
		/// to 255, which makes colors opaque unless a fourth value is given.
		/// </summary>
		private static Color ConvertPhotoshop(int r, int g, int b, int a = 255) {
            return new Color(r / 255.0f, g / 255.0f, b / 255.0f, a / 255.0f);
        }
    }
    
    /// <summary>
    /// Changing any of these strings makes values already saved under the old key unreachable.
    /// UserId, unlike the others, carries no "PlayerPrefKeys_" prefix.
    /// </summary>
    public  class PlayerPrefKeys {

        public static readonly string UserId = "UserId";

        
        public static readonly string LastVersionRated = "PlayerPrefKeys_LastVersionRated";
        public static readonly string RateUs = "PlayerPrefKeys_RateUs";
        public static readonly string RateUsSubmission = "PlayerPrefKeys_RateUsSubmission";
        public static readonly string LastRateUsPromptTime = "PlayerPrefKeys_LastRateUsPromptTime";
        public static readonly string ChallengesWithoutVoting = "PlayerPrefKeys_ChallengesWithoutVoting";
        public static readonly string ShowLBFBCount = "PlayerPrefKeys_ShowLBFBCount";
    }

    public class SearchGroups {
        public static readonly string Material = "Material";
        public static readonly string Brand = "Brand";
        public static readonly string Color = "Color";
    }
    
    /// <summary>
    /// Indexes BackendUrl.Urls and ServerName. PROD is another name for Production.
    /// </summary>
    public enum Backend { Production, PROD = Production, Stage, Dev }

    public static class BackendUrl {
        private static readonly string Prod  = "https://api.backend.example/";
        
        /// <summary>
        /// Index 0 is Backend.Production (and its alias PROD), which selects the Prod URL here and
        /// the display name "Prod" in ServerName.
        /// </summary>
        public static readonly string[] Urls = new string[] { Prod };
        public static readonly string[] ServerName = new string[] { "Prod", "QA", "Dev", "Test" };
    }
}
