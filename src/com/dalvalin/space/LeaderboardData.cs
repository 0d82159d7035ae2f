/*
 * Holds one leaderboard row. The constructor fetches the row's user from UserManager by userId and
 * updates that user's profile and Facebook info from the same dictionary; color is not set from
 * data.
 */
using System.Collections.Generic;
using UnityEngine;

namespace com.dalvalin.space
{
	public class LeaderboardData
	{
		public int rank;
		public int userId;
		public int type;
		public float score;
		public Color color;

		public UserData userData;

		public LeaderboardData() {}

		public LeaderboardData( Dictionary<string, object> data )
		{
			rank = Util.GetInt( data, "rank" );
			userId = Util.GetInt( data, "userId" );
			score = Util.GetFloat( data, "score" );
			type = Util.GetInt( data, "type" );

			userData = UserManager.GetUser( userId );
			userData.ParseProfile( data );
			userData.ParseFacebookInfo( data );
		}
	}
}
