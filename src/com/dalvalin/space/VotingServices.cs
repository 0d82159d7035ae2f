/*
 * Sends the player's votes on pairs of challenge entries. Votes go either one request per pair or
 * as one batch after the last pair, chosen by the CLIENT_BATCH_VOTING config flag. The flag is
 * read once and cached for the rest of the session. PrepForJudging uses the same flag to pick the
 * matching setup endpoint.
 */
using System;
using System.Collections.Generic;
using com.dalvalin.space;
using UnityEngine;
using MovementEffects;

using com.dalvalin.space.WebData;
using MiniJSON;

namespace com.dalvalin.space
{
	// Voting webservice methods
	public static class VotingServices
	{
		/// <summary>
		/// Null means the flag has not been read yet. Once it is set, later changes to the config
		/// are not seen.
		/// </summary>
		static bool? _usingBatchVoting = null;
		private static bool usingBatchVoting {
			get {
				if (_usingBatchVoting == null) {
					_usingBatchVoting = Util.GetBool(Engine.GameData.config, "CLIENT_BATCH_VOTING", false);
				}
				return _usingBatchVoting.Value;
			}
		}

		public static void SubmitVote(VotingData votingData, int pairIndex, EntryData winner, Action<string> callback = null)
		{
			if (usingBatchVoting) {
				VotingServices.SubmitVoteBatch (votingData, pairIndex, winner, callback);
			} else {
				VotingServices.SubmitVoteSingle (votingData, pairIndex, winner, callback);
			}
		}

		/// <summary>
		/// Each entry of the pair scores 1 if it compares equal to winner and 0 otherwise, and one
		/// request is sent per pair.
		/// </summary>
		private static void SubmitVoteSingle(VotingData votingData, int pairIndex, EntryData winner, Action<string> callback)
		{
			var json = new Dictionary<string, object>();
			
			var challenge = votingData.challenge;
			
			EntryData[] pair = votingData.voting_pairs[pairIndex];
			
			var votes = new VoteData[pair.Length];
			for(int i = 0; i < pair.Length;i++)
			{
				votes[i] = new VoteData { 
					user_id = pair[i].user_id, 
					score = pair[i] == winner ? 1 : 0,
				};
			}
			json.Add("challenge", challenge);
			json.Add("votes", votes);
			
			string jsonString = Json.Serialize(json);
			WebServiceManager.CallWebService ("SubmitVote", jsonString, callback, callback);
		}

		/// <summary>
		/// Records each choice in the entries' IsVotedFor flags, so earlier votes stay stored on
		/// votingData until the last pair sends them all.
		/// </summary>
		private static void SubmitVoteBatch(VotingData votingData, int pairIndex, EntryData winner, Action<string> callback)
		{
			{ //set the IsVotedFor flags for the appropriate entries
				EntryData[] pair = votingData.voting_pairs[pairIndex];
				for(int i = 0; i < pair.Length;i++) {
					pair[i].IsVotedFor = pair[i] == winner;
				}
			}
			
			// Only the last pair sends a request. For example, with 5 pairs, indices 0 to 3 only
			// set flags, and index 4 sends all five.
			if (pairIndex == votingData.voting_pairs.Length-1)
			{
				var json = new Dictionary<string, object>();
				
				var challenge = votingData.challenge;

				var votes = new VoteData[votingData.voting_pairs.Length][];

				for (int i = 0; i < votes.Length; i++) {
					// Each row is fixed at two votes, so every pair must hold at least two
					// entries.
					votes[i] = new VoteData[2];
					for (int j = 0; j < votes[i].Length; j++) {
						votes[i][j] = new VoteData {
							user_id = votingData.voting_pairs[i][j].user_id, 
							score = votingData.voting_pairs[i][j].IsVotedFor ? 1 : 0,
							challenge_entry_id = votingData.voting_pairs[i][j].challengeEntryId,
						};
					}
				}

				json.Add("challenge", challenge);
				json.Add("voteBatch", votes);
				json.Add("token", votingData.token);
				
				string jsonString = Json.Serialize(json);
				WebServiceManager.CallWebService ("SubmitVoteBatch", jsonString, callback, callback);

				Debug.LogWarning("Submit voting: " + Json.Serialize(votes));
			}
			else
			{
				// Earlier pairs get a fake success response, deferred through Timing.CallDelayed
				// with delay 0 rather than invoked inline.
				Timing.CallDelayed(0, () => {
					if (callback != null)
						callback("{\"success\":true}");
				});
			}
		}

		public static void PrepForJudging(Action<string> callback = null) {
			if (usingBatchVoting) {
				WebServiceManager.Fetch("PrepForJudgingBatch", callback, callback);
			} else {
				WebServiceManager.Fetch("PrepForJudging", callback, callback);
			}
		}
	}
}
