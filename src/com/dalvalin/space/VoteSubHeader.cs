/*
 * Holds two voting subheaders. The start one opens the voting info screen. The other fills a
 * progress bar and shows the current challenge's voting instructions, refreshing when enabled,
 * after each vote and when a new challenge arrives.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space
{
	public class VoteStartSubHeader : SubHeaderBase
	{
		public void OnInfoPressed()
		{
			ScreenManager.Instance.Transition("AboutVotingScreen");
		}
	}

	public class VoteSubHeader : SubHeaderBase
	{
		public Image progressBar;

		private void Awake()
		{
			VotingManager.OnVoteSubmitted += OnVoteSubmittedHandler;
			VotingManager.OnNewChallenge += Refresh;
		}

		private void OnDestroy()
		{
            VotingManager.OnVoteSubmitted -= OnVoteSubmittedHandler;
			VotingManager.OnNewChallenge -= Refresh;
		}

		private void OnEnable()
		{
			Refresh();
		}

		private void OnVoteSubmittedHandler(EntryData data)
		{
			Refresh();
		}

		private void Refresh()
		{
			progressBar.fillAmount = VotingManager.Instance.VoteProgress;

			ChallengeData challengeData = VotingManager.Instance.GetCurrentChallenge();
			// With no current challenge, the label is emptied.
			string instructions = challengeData != null ? challengeData.VotingSubHeader : string.Empty;
			
			SafeSet.SetText(instructionsLabel, instructions);
		}

		public void OnSkipPressed()
		{
			// Skipping submits a null vote.
			VotingManager.Instance.SubmitVote(null);
		}
	}
}
