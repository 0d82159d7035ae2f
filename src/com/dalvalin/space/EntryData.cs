using System.Collections.Generic;

namespace com.dalvalin.space
{
    /// <summary>
    /// One user's design entered in a challenge, as the server sends it.
    /// </summary>
    public class EntryData
    {
        public com.dalvalin.space.WebData.ChallengeData challenge;
        public int challengeEntryId;
        public int user_id;
        public int likes;
        public float score;
        public IEnumerable<int> items;
        /// <summary>
        /// A format string: {0} takes the image height.
        /// </summary>
        public string image_resize_url;
        public string pinterestUrl;

        public ProfileData profile { get; set; }
        public bool IsVotedFor { get; set; }

        /// <summary>
        /// When this copy was received, to tell whether results came in since.
        /// </summary>
        long fetchTime;

        public EntryData(Dictionary<string, object> data)
        {
            challenge = new com.dalvalin.space.WebData.ChallengeData(Util.GetDict(data, "challenge"));
            challengeEntryId = Util.GetInt(data, "challengeEntryId");
            user_id = Util.GetInt(data, "user_id");
            likes = Util.GetInt(data, "likes");
            score = Util.GetFloat(data, "score");
            items = Util.GetList<int>(data, "items") ?? new List<int>();
            image_resize_url = Util.GetString(data, "image_resize_url");
            pinterestUrl = Util.GetString(data, "pinterestUrl");
            profile = new ProfileData(Util.GetDict(data, "profile"));
            fetchTime = CSTime.Now;
        }

        /// <summary>
        /// Scores are shown once the challenge's voting has ended.
        /// </summary>
        public bool ShouldShowScore
        {
            get { return VoteEndTime < CSTime.Now; }
        }

        /// <summary>
        /// True when voting ended after this copy was received, so its score is out of date.
        /// </summary>
        public bool StatusChanged
        {
            get { return fetchTime <= VoteEndTime && ShouldShowScore; }
        }

        long VoteEndTime
        {
            get
            {
                ChallengeData data;
                return Engine.GameData.challengeDict.TryGetValue(challenge.id, out data) ? data.VoteEndTime : 0;
            }
        }
    }
}
