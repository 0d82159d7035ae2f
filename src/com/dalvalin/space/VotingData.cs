using System.Collections.Generic;

namespace com.dalvalin.space
{
    /// <summary>
    /// A batch of designs to judge, in pairs, for one challenge. token identifies the batch when
    /// the votes are sent back.
    /// </summary>
    public class VotingData
    {
        public EntryData[][] voting_pairs;
        public com.dalvalin.space.WebData.ChallengeData challenge;
        public string token;
        public string error;

        public VotingData(Dictionary<string, object> data)
        {
            Dictionary<string, object> challengeDict = Util.GetDict(data, "challenge");
            if (challengeDict != null)
            {
                challenge = new com.dalvalin.space.WebData.ChallengeData(challengeDict);
            }

            List<object> pairs = Util.GetList(data, "voting_pairs");
            if (pairs != null)
            {
                voting_pairs = new EntryData[pairs.Count][];
                for (int i = 0; i < pairs.Count; i++)
                {
                    List<object> pair = pairs[i] as List<object>;
                    voting_pairs[i] = new EntryData[pair.Count];
                    for (int j = 0; j < pair.Count; j++)
                    {
                        voting_pairs[i][j] = new EntryData(pair[j] as Dictionary<string, object>);
                    }
                }
            }

            token = Util.GetString(data, "token");
            error = Util.GetString(data, "error");
        }
    }

    /// <summary>
    /// One vote as sent to the server: score 1 for the chosen design, 0 for the other.
    /// </summary>
    public class VoteData
    {
        public int user_id;
        public int score;
        public int challenge_entry_id;
    }
}
