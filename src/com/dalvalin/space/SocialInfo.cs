using System.Collections.Generic;

namespace com.dalvalin.space
{
    /// <summary>
    /// Follow counts of a user, and whether the local player follows them.
    /// </summary>
    public class SocialInfo
    {
        public int followers;
        public int following;
        public bool followed;

        public SocialInfo(Dictionary<string, object> data)
        {
            followers = Util.GetInt(data, "followers");
            following = Util.GetInt(data, "following");
            followed = Util.GetBool(data, "followed");
        }
    }
}
