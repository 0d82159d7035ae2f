using System.Collections.Generic;

namespace com.dalvalin.space.WebData
{
    /// <summary>
    /// The form of a challenge that goes to and from the server: its id and version. Its public
    /// fields are what MiniJSON writes.
    /// </summary>
    public class ChallengeData
    {
        public int id;
        public int version_i;

        public ChallengeData() { }

        public ChallengeData(Dictionary<string, object> data)
        {
            id = Util.GetInt(data, "id");
            version_i = Util.GetInt(data, "version_i");
        }

        /// <summary>
        /// Latest EndTime first. Ids missing from the game data sort as if they ended at 0.
        /// </summary>
        public static int SortByEndDate(ChallengeData a, ChallengeData b)
        {
            return EndTime(b).CompareTo(EndTime(a));
        }

        static long EndTime(ChallengeData challenge)
        {
            com.dalvalin.space.ChallengeData data;
            Engine.GameData.challengeDict.TryGetValue(challenge.id, out data);
            return data == null ? 0 : data.EndTime;
        }
    }
}
