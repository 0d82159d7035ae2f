/*
 * Shows the voting intro for a challenge. SetData stores the ChallengeData, and Refresh loads the
 * feed image for the current screen width, fills the title and description, and picks the continue
 * label from VotingManager's PairIndex. SetAlpha fades the image, description and title in over
 * 0.2 seconds when data is present, or hides them instantly when it is null. Each button handler
 * dismisses the popup, and the loaded image is cleared once dismissal ends.
 */
using UnityEngine;
using UnityEngine.UI;
using com.dalvalin.space;

public class VoteStartPopup : EmbeddedPopup
{
    const float descriptionSize = 125.0f;
    const float headerSize = 100.0f;
    const float footerSize = 100.0f;

    public ImageLoader image;
    public Text title;
    public Text description;
    public Text continueLabel;
    ChallengeData mData;

    public override void SetData(object o)
    {
        base.SetData(o);

        mData = o as ChallengeData;
        Refresh();
    }

    void Refresh()
    {
        if (mData == null)
        {
            SetAlpha(false);
            return;
        }

        string url = ChallengeData.GetFeedImageName(mData, Screen.width);
        image.SetData(url, DownloadType.WWW);

        SafeSet.SetText(description, mData.VotingDescription);
        SafeSet.SetText(title, mData.Title);
        // A PairIndex above zero selects the resume wording; zero or below gives the vote wording.
        continueLabel.text = VotingManager.Instance.PairIndex > 0 ? "RESUME \uE005" : "VOTE \uE005";

        SetAlpha(true);
    }

    public void OnVotePressed()
    {
        base.StartDismiss();
    }

    public void OnAboutVotingPresser()
    {
        ScreenManager.Instance.Transition("AboutVotingScreen");
        base.StartDismiss();
    }

    void SetAlpha(bool b)
    {
        int finalAlpha = b ? 1 : 0;
        float time = b ? 0.2f : 0.0f;

        // The third argument makes the fade ignore Time.timeScale.
        image.image.CrossFadeAlpha(finalAlpha, time, true);
        description.CrossFadeAlpha(finalAlpha, time, true);
        title.CrossFadeAlpha(finalAlpha, time, true);
    }

    public void OnClosePressed()
    {
        ScreenManager.Instance.Transition("ChallengeFeedScreen");
        base.StartDismiss();
    }

    public override void OnDismissEnded()
    {
        base.OnDismissEnded();
        image.Clear();
    }
}
