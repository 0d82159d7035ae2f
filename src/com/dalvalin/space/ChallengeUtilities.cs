/*
 * Extension methods that classify challenges against the current time from CSTime.Now or a time
 * the caller passes, plus comparison delegates for sorting challenges and entries and a list
 * filter. Several look up full challenge data by id in ChallengeManager and combine it with
 * UserManager's record of entered challenges.
 */
using UnityEngine;
using System.Collections.Generic;
using WebData = com.dalvalin.space.WebData;

namespace com.dalvalin.space 
{
	public static class ChallengeUtilities
	{	
		/// <summary>
		/// Available means the end time has not passed and the user has not entered. Unlike
		/// IsChallengeAvailableFilter, this does not check StartTime, so a challenge not yet
		/// started also counts.
		/// </summary>
		public static bool IsChallengeAvailable(this ChallengeData challenge)
		{
			return challenge.EndTime > CSTime.Now && !UserManager.ChallengeIsEntered(challenge);
		}
		/// <summary>
		/// The overloads taking currentTime let a caller test many challenges against one
		/// timestamp.
		/// </summary>
		public static bool IsChallengeAvailable(this ChallengeData challenge, long currentTime)
		{
			return challenge.EndTime > currentTime && !UserManager.ChallengeIsEntered(challenge);
		}
		
		public static bool IsChallengeInVoting(this ChallengeData challenge)
		{
			var now = CSTime.Now;
			// Both bounds are strict, so at exactly VoteStartTime or VoteEndTime the challenge is
			// not in voting.
			return challenge.VoteEndTime > now && challenge.VoteStartTime < now;
		}
		
		public static bool IsChallengeInVoting(this ChallengeData challenge, long currentTime)
		{
			return challenge.VoteEndTime > currentTime && challenge.VoteStartTime < currentTime;
		}
		
		public static bool IsChallengeInPast(this ChallengeData challenge)
		{
			var now = CSTime.Now;
			return challenge.VoteEndTime < now;
		}
		
		public static bool IsChallengeInPast(this ChallengeData challenge, long currentTime)
		{
			return challenge.VoteEndTime < currentTime;
		}

		public static bool IsVotingOver(this EntryData entry)
		{
			var now = CSTime.Now;
			var challengeData = ChallengeManager.Instance.GetChallengeByID(entry.challenge.id);
			// Voting counts as over only when the vote end has passed and the entry has a nonzero
			// score.
			return (challengeData.VoteEndTime < now && entry.score != 0);
		}

		/// <summary>
		/// The comparison is reversed, so entries sort by VoteEndTime, latest first.
		/// </summary>
		public static int EntrySortByEndDate(EntryData a, EntryData b)
		{
			var challengeA = ChallengeManager.Instance.GetChallengeByID(a.challenge.id);
			var challengeB = ChallengeManager.Instance.GetChallengeByID(b.challenge.id);
			return challengeB.VoteEndTime.CompareTo(challengeA.VoteEndTime);
		}
		
		public static bool IsChallengeNUF(this ChallengeData challengeData)
		{
			return challengeData.Category == ChallengeCategory.Tutorial;
		}
		
		public static bool IsChallengeAvailableFilter(ChallengeData challenge)
		{
			var now = CSTime.Now;
			return challenge.EndTime > now && challenge.StartTime < now && !UserManager.ChallengeIsEntered(challenge);
		}
		
		public static int SortByEndDate(WebData.ChallengeData a, WebData.ChallengeData b)
		{
			var challengeA = ChallengeManager.Instance.GetChallengeByID(a.id);
			var challengeB = ChallengeManager.Instance.GetChallengeByID(b.id);
            // Returns 1 when either id is unknown; otherwise sorts by EndTime, latest first.
            if (challengeA == null || challengeB == null) {
                return 1;
            }
			return challengeB.EndTime.CompareTo(challengeA.EndTime);
		}
		
		public static int SortByEndDate(int a, int b)
		{
            if (ChallengeManager.Instance == null) {
                return 1;
            }
			var challengeA = ChallengeManager.Instance.GetChallengeByID(a);
			var challengeB = ChallengeManager.Instance.GetChallengeByID(b);
            if (challengeA == null || challengeB == null) {
                return 1;
            }
			// Sorts in ascending order, earliest EndTime first, which is the opposite of the
			// ChallengeData overload.
			return challengeA.EndTime.CompareTo(challengeB.EndTime);
		}
		
		public static void RemovePending(this List<WebData.ChallengeData> challenges)
		{
			var currentTime = CSTime.Now;
			// Keeps only challenges whose voting ended before the time captured once above.
			// Unknown ids and challenges not yet past are removed.
			System.Predicate<WebData.ChallengeData> predicate = delegate(WebData.ChallengeData challenge) {
				var challengeData = ChallengeManager.Instance.GetChallengeByID(challenge.id);
				if(challengeData == null)
					return true;
				return !challengeData.IsChallengeInPast(currentTime);
			};
			challenges.RemoveAll(predicate);
		}
		
		public static string ResultsTimeRemaining(this ChallengeData challengeData)
		{
			var diff = challengeData.VoteEndTime - CSTime.Now;
			// With VoteEndTime 1000 and now 900, diff is 100 and the text is "Results in "
			// followed by the short remaining time. At diff 0 or below it reads "Awaiting
			// Results".
			return diff > 0 ? string.Format("Results in {0}", TextFormat.TimeRemainingShort(challengeData.VoteEndTime, false)) : "Awaiting Results";
		}
		
	}
}
