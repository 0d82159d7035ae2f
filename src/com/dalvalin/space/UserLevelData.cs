using System.Collections.Generic;

namespace com.dalvalin.space
{
    /// <summary>
    /// A player level, reached at designValue, with the rewards given on reaching it.
    /// </summary>
    public class UserLevelData
    {
        public int level;
        public int designValue;
        public int image_version;
        /// <summary>
        /// The level's name, e.g. "Decorator"; empty shows "Level N".
        /// </summary>
        public string levelTitle;
        /// <summary>
        /// Heading of the level-up popup.
        /// </summary>
        public string title;
        public TransactionItem[] rewards;

        public UserLevelData(Dictionary<string, object> data)
        {
            level = Util.GetInt(data, "level");
            designValue = Util.GetInt(data, "designValue");
            image_version = Util.GetInt(data, "image_version");
            levelTitle = Util.GetString(data, "level_title");
            title = Util.GetString(data, "title");

            List<object> list = Util.GetList(data, "rewards") ?? new List<object>();
            rewards = new TransactionItem[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                rewards[i] = new TransactionItem(list[i] as Dictionary<string, object>);
            }
        }
    }
}
