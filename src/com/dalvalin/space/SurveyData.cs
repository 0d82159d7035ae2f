using System.Collections.Generic;

namespace com.dalvalin.space
{
    /// <summary>
    /// A survey offered for a reward, open from startTime to endTime (Unix seconds; an endTime of
    /// 0 keeps it always open). Each criteria entry gives the link for players whose level is in
    /// its range.
    /// </summary>
    public class SurveyData
    {
        public int id;
        public long startTime;
        public long endTime;
        /// <summary>
        /// The first of the rewards, which the store shows.
        /// </summary>
        public TransactionItem MainReward;
        public List<SurveyCriteriaData> criteria = new List<SurveyCriteriaData>();

        public SurveyData(Dictionary<string, object> data)
        {
            id = Util.GetInt(data, "id");
            startTime = Util.GetLong(data, "start_date");
            endTime = Util.GetLong(data, "end_date");
            List<object> rewards = Util.GetList(data, "rewards");
            if (rewards != null && rewards.Count > 0)
            {
                MainReward = new TransactionItem(rewards[0] as Dictionary<string, object>);
            }

            List<object> list = Util.GetList(data, "criteria") ?? new List<object>();
            foreach (object item in list)
            {
                criteria.Add(new SurveyCriteriaData(this, item as Dictionary<string, object>));
            }
        }

        public bool AlwaysActive
        {
            get { return endTime == 0; }
        }

        /// <summary>
        /// Open now and not yet completed by the player.
        /// </summary>
        public bool IsValid
        {
            get
            {
                long now = CSTime.Now;
                return startTime <= now && (AlwaysActive || now < endTime) && !UserManager.MyUserData.completedSurveys.Contains(id);
            }
        }

        /// <summary>
        /// The first criteria entry that fits the player's level, or null.
        /// </summary>
        public SurveyCriteriaData GetAvailableSurvey()
        {
            int level = UserManager.MyProfile.userLevel;
            return criteria.Find(c => level >= c.minLevel && (c.maxLevel == 0 || level <= c.maxLevel));
        }
    }

    public class SurveyCriteriaData
    {
        public SurveyData surveyData;
        public string surveyLink;
        public int minLevel;
        /// <summary>
        /// 0 means no upper bound.
        /// </summary>
        public int maxLevel;

        public SurveyCriteriaData(SurveyData survey, Dictionary<string, object> data)
        {
            surveyData = survey;
            surveyLink = Util.GetString(data, "link");
            minLevel = Util.GetInt(data, "min_level");
            maxLevel = Util.GetInt(data, "max_level");
        }
    }
}
