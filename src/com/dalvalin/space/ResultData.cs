/*
 * Holds one challenge result parsed from a dictionary, with challenge and profile sub-records that
 * stay null when their keys are absent, and derives combined scores from its parts. The "score"
 * key fills votingScore, and userScore is read separately rather than computed from the other
 * scores.
 */
using System.Collections.Generic;
using UnityEngine;

namespace com.dalvalin.space
{
    public class ResultData
    {
        public string user_id;
        public string image_url;
        public string image_resize_url;
        public float votingScore;
        public float unusedBonus;
        public float levelBonus;
        public float userScore;

        public ProfileData profile;
        
        public WebData.ChallengeData webChallengeData;

        public bool firstViewing;

        public ResultData()
        {
        }

        public ResultData( Dictionary<string, object> data )
        {
            user_id = Util.GetString( data, "user_id" );
            image_url = Util.GetString( data, "image_url" );
            image_resize_url = Util.GetString( data, "image_resize_url" );

            votingScore = Util.GetFloat( data, "score" );
            unusedBonus = Util.GetFloat( data, "unusedBonus" );
            levelBonus = Util.GetFloat( data, "levelBonus" );
            userScore = Util.GetFloat( data, "userScore" );

            Dictionary<string, object> dictBuffer = Util.GetDict( data, "challenge" );
            if ( dictBuffer != null )
            {
                webChallengeData = new WebData.ChallengeData( dictBuffer );
            }

            dictBuffer = Util.GetDict( data, "profile" );
            if ( dictBuffer != null )
            {
                profile = new ProfileData( dictBuffer );
            }
        }

        public float RoomScore
        {
            get
            {
                // For example, a votingScore of 4.2 plus an unusedBonus of 0.1 gives 4.3.
                return votingScore + unusedBonus;
            }
        }

        public float StyleScore
        {
            get
            {
                // Adds levelBonus on top of RoomScore, so 4.3 with a level bonus of 1.5 gives 5.8.
                return RoomScore + levelBonus;
            }
        }

        public static ResultData GenerateFake( int challengeIndex = 102 )
        {
            // Test values are random: a room score from 4 to 5, and a user score equal to that
            // plus 0 to 2. The bonuses are drawn independently, so StyleScore and userScore need
            // not agree, and the challenge data always has id 102 and version 1.
            float roomScore = UnityEngine.Random.Range( 4f, 5f );
            float totalScore = roomScore + UnityEngine.Random.Range( 0f, 2f );
            return new ResultData()
            {
                webChallengeData = new WebData.ChallengeData() { id = 102, version_i = 1 },
                votingScore = roomScore,
                unusedBonus = UnityEngine.Random.Range( 0f, 0.3f ),
                levelBonus = UnityEngine.Random.Range( 0f, 3f ),
                userScore = totalScore,
            };
        }
    }
}
