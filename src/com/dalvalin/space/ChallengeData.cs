/*
 * Builds one challenge from a MiniJSON-style dictionary, turning each field into a typed value and
 * each nested list into reward, prize, light-setting or spawner objects. Util's readers supply
 * defaults for missing or unconvertible fields, so a partly filled record still constructs. The
 * properties look up the challenge's series and sponsor in Engine.GameData on each read. The
 * static helpers build asset and bundle names from the id, version and room-render numbers, padded
 * to fixed widths, with sizes chosen by Engine.device; GetDependencies starts from
 * GetChallengeAssetBundleName.
 */
using System.Collections.Generic;
using UnityEngine;

namespace com.dalvalin.space
{
    /// <summary>
    /// One design challenge from game data. Times are Unix seconds: it is live from StartTime to
    /// EndTime, then voted on from VoteStartTime to VoteEndTime. Its room comes from the room
    /// render Room_Render_ID at Room_Render_Version.
    /// </summary>
    public class ChallengeData
    {
        public int Id;
        public int Version;
        public bool Enabled;
        public ChallengeCategory Category;
        public string CategoryString;

        public string Title;
        public string Subtitle;
        public string Description;
        public string RequirementDescription;
        public string RoomType;
        public string FeedImageText;
        public string VotingDescription;
        public string VotingSubHeader;

        public long StartTime;
        public long EndTime;
        public long VoteStartTime;
        public long VoteEndTime;
        public int Cost;

        /// <summary>
        /// Rule ids, see GameDataBlob.rulesDict.
        /// </summary>
        public int[] Requirements;
        public TransactionItem[] Rewards;
        public PrizeData[] Prizes;
        public int sponsorId;
        public Color Color;
        public DeviceLightSetting[] DeviceLightSettings;

        public int Room_Render_ID;
        public int Room_Render_Version;

        public List<SpawnerToolData> SpawnerData;
        /// <summary>
        /// The spawner settings as loaded, holding the same entries as SpawnerData until the
        /// spawner tool replaces them.
        /// </summary>
        public List<SpawnerToolData> OriginalSpawnerData;

        public ChallengeData() { }

        /// <summary>
        /// A category that is not a ChallengeCategory name reads as None, while CategoryString
        /// keeps the text to show.
        /// </summary>
        public ChallengeData(Dictionary<string, object> data)
        {
            Id = Util.GetInt(data, "id");
            Version = Util.GetInt(data, "version_i");
            Enabled = Util.GetBool(data, "enabled_b");
            // The raw text defaults to "None" when the key is missing, so the shown text and the
            // parsed Category agree for an empty record.
            CategoryString = Util.GetString(data, "category", "None");
            // GetEnum parses names ignoring case, so "daily" gives Daily; a number maps by value,
            // so 2 gives Tutorial.
            Category = Util.GetEnum<ChallengeCategory>(data, "category");

            Title = Util.GetString(data, "title", string.Empty);
            Subtitle = Util.GetString(data, "subtitle", string.Empty);
            Description = Util.GetString(data, "desc", string.Empty);
            RequirementDescription = Util.GetString(data, "requirement_desc", string.Empty);
            RoomType = Util.GetString(data, "room_type", string.Empty);
            FeedImageText = Util.GetString(data, "feed_text", string.Empty);
            VotingDescription = Util.GetString(data, "voting_desc", string.Empty);
            VotingSubHeader = Util.GetString(data, "voting_subheader", string.Empty);

            // A missing date reads as 0.
            StartTime = Util.GetLong(data, "start_date");
            EndTime = Util.GetLong(data, "end_date");
            VoteStartTime = Util.GetLong(data, "vote_start_date");
            VoteEndTime = Util.GetLong(data, "vote_end_date");
            Cost = Util.GetInt(data, "cost");

            // A missing key gives an empty array rather than null. Each element is converted from
            // MiniJSON's long to int, and here an element that does not convert throws instead of
            // falling back to a default.
            Requirements = (Util.GetList<int>(data, "requirements") ?? new List<int>()).ToArray();
            // ReadList returns an empty list for a missing key, so Rewards, Prizes and
            // DeviceLightSettings are never null after this constructor.
            Rewards = ReadList(data, "rewards", d => new TransactionItem(d)).ToArray();
            Prizes = ReadList(data, "prizes", d => new PrizeData(d)).ToArray();
            DeviceLightSettings = ReadList(data, "light_settings", d => new DeviceLightSetting(d)).ToArray();
            sponsorId = Util.GetInt(data, "sponsor_id");
            // With no "color_c" key the colour is opaque white; the text is parsed as an HTML
            // colour such as "#FF8800FF".
            ColorUtility.TryParseHtmlString(Util.GetString(data, "color_c", "#FFFFFFFF"), out Color);

            Room_Render_ID = Util.GetInt(data, "room_render_id");
            Room_Render_Version = Util.GetInt(data, "room_render_ver_i");

            SpawnerData = ReadList(data, "spawners", d => new SpawnerToolData(d));
            // A separate list with the same entries, so adding, removing or replacing entries in
            // SpawnerData leaves this list as loaded.
            OriginalSpawnerData = new List<SpawnerToolData>(SpawnerData);
        }

        public com.dalvalin.space.WebData.ChallengeData WebData
        {
            // A new object on each read, holding only the id and version.
            get { return new com.dalvalin.space.WebData.ChallengeData { id = Id, version_i = Version }; }
        }

        public SeriesData SeriesData
        {
            get
            {
                SeriesData series;
                // TryGetValue leaves series at its default when the id has no entry, so an
                // unlisted challenge does not throw.
                Engine.GameData.challengeIDToSeriesDict.TryGetValue(Id, out series);
                return series;
            }
        }

        public SponsorData Sponsor
        {
            get
            {
                SponsorData sponsor;
                // A sponsorId of 0, which a missing key gives, is looked up like any other id.
                Engine.GameData.sponsorDict.TryGetValue(sponsorId, out sponsor);
                return sponsor;
            }
        }

        static List<T> ReadList<T>(Dictionary<string, object> data, string key, System.Func<Dictionary<string, object>, T> read)
        {
            var result = new List<T>();
            List<object> list = Util.GetList(data, key);
            if (list != null)
            {
                foreach (object entry in list)
                {
                    // An entry that is not a dictionary reaches read as null.
                    result.Add(read(entry as Dictionary<string, object>));
                }
            }
            return result;
        }

        /// <summary>
        /// Asset path of the feed picture at the device's size for the given width, e.g.
        /// "challenges/feed/ch_c00204_v01_fd_s750.jpg".
        /// </summary>
        public static string GetFeedImageName(ChallengeData challenge, int width)
        {
            // Trace: Id 204 gives "00204" and Version 1 gives "01". The width is turned into a
            // size suffix by Engine.device, which gives "s750" in the example above.
            return Constants.CMS_CHALLENGE_FOLDER + "/" + Constants.CMS_CHALLENGE_FEED_FOLDER + "/"
                + Constants.CHALLENGE_PREFIX + Constants.CHALLENGE_ID_PREFIX + challenge.Id.ToString("00000")
                + Constants.VERSION_PREFIX + challenge.Version.ToString("00")
                + Constants.FEED_POSTFIX + Constants.SIZE_PREFIX + Engine.device.GetChallengeFeedImageSize(width)
                + Constants.CHALLENGE_FEED_EXTENSION;
        }

        /// <summary>
        /// The room render's bundle, e.g. "room_renders/rr_r00001_v01".
        /// </summary>
        public static string GetChallengeAssetBundleName(ChallengeData challenge)
        {
            // ToString("00000") pads Room_Render_ID 1 to "00001"; an id above 99999 prints all its
            // digits, so the name grows longer.
            return Constants.CMS_ROOMRENDER_FOLDER + "/" + Constants.ROOMRENDER_PREFIX + Constants.ROOMRENDER_ID_PREFIX
                + challenge.Room_Render_ID.ToString("00000") + Constants.VERSION_PREFIX + challenge.Room_Render_Version.ToString("00");
        }

        /// <summary>
        /// The background bundle, then the skybox bundle, at the device's sizes, e.g.
        /// "room_renders/rr_r00001_v01_bg_s1024" and "room_renders/rr_r00001_v01_sb_s256".
        /// </summary>
        public static string[] GetDependencies(ChallengeData challenge)
        {
            // Both dependency names extend the main bundle name, background first and skybox
            // second, each with the size Engine.device picks for this device.
            string bundle = GetChallengeAssetBundleName(challenge);
            return new string[]
            {
                bundle + Constants.BG_POSTFIX + Constants.SIZE_PREFIX + Engine.device.GetBackgroundTextureSize(),
                bundle + Constants.SB_POSTFIX + Constants.SIZE_PREFIX + Engine.device.GetSkyboxTextureSize()
            };
        }
    }
}
