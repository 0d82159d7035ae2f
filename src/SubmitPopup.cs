/*
 * Shows the confirmation after a room design is submitted to a challenge. SetData takes a
 * ChallengeData, points the image at the room design screen's captured texture, and fills the
 * reward and time-remaining labels before calling SetSponsor and SetSeries. Both helpers read
 * mChallengeData, so they only work after SetData has assigned it. If the argument is not a
 * ChallengeData, SetData logs and returns with the labels untouched. OnSharePressed shares a
 * modified copy of the shown texture and then destroys that copy.
 */
using UnityEngine;
using UnityEngine.UI;
using com.dalvalin.space;

public class SubmitPopup : PopupBase 
{
    public SeriesTimeline seriesTimeline;
    public Text rewardLabel;
    public Text timeRemainingLabel;
    public Text designValueLabel;
    public Text seriesRewardLabel;
    public RawImage image;
    public GameObject linkButton;
    public Text linkText;
    public GameObject linkSpacer;
    public SponsorGroup sponsorGroup;

    /// <summary>
    /// Assigned by SetData. SetSponsor and SetSeries dereference it without their own null check;
    /// SetData's early return is what guards them.
    /// </summary>
    ChallengeData mChallengeData;

    public void OnSharePressed()
    {
        if(image.texture != null)
        {
            //product a copy of the image to share with our logo if enabled.
            Texture2D shareTexture = SharingManager.Instance.ModifyImageForSharing(image.texture as Texture2D);

            SharingManager.Instance.Share(SharingManager.Instance.SaveExistingTextureOnDevice(shareTexture));
            // The texture returned by ModifyImageForSharing is destroyed once it has been saved
            // and shared, so repeated presses do not pile up extra Texture2D objects.
            Destroy(shareTexture);
            shareTexture = null;
        }
        else
        {
            Debug.LogError("Design Image to share is NULL");
        }
    }

    public override void SetData(object o)
    {
        base.SetData(o);

        mChallengeData = o as ChallengeData;
        if (mChallengeData == null)
        {
            Debug.LogError("[SubmitPopup] Challenge Data is null");
            return;
        }
        SafeSet.SetTexture(image, null);
        // The image shows the live texture of RoomDesignScreen's screenCap, so it displays
        // whatever that capture holds when SetData runs.
        SafeSet.SetTexture(image, ScreenManager.Instance.GetScreen("RoomDesignScreen").GetComponent<RoomDesignScreen>().screenCap.texture);
        // Rewards needs at least one entry, because only index 0 is read.
        rewardLabel.text = string.Format("You have earned \uE020{0}", mChallengeData.Rewards[0].count_i);
        timeRemainingLabel.text = string.Format("Results will be ready in {0}.", TextFormat.TimeRemaining(mChallengeData.VoteEndTime));
        SetSponsor();
        SetSeries();
    }

    void OnDisable()
    {
        SafeSet.SetTexture(image, null);
    }

    public void SetDesignValueLabel(int value)
    {
        SafeSet.SetText(designValueLabel, string.Format("Room Design Value \uE040{0}", TextFormat.DesignValue(value)));
    }

    void SetSeries()
    {
        SeriesData series = mChallengeData.SeriesData;
        bool showSeries = series != null;
        seriesTimeline.gameObject.SetActive(showSeries);
        SafeSet.SafeSetActive(seriesRewardLabel, showSeries);
        if (!showSeries)
        {
            return;
        }

        seriesTimeline.SetData(series, mChallengeData.Id);

        // The reward label is shown only when the series has at least one reward. Its text
        // combines the first reward's entryCountRequired with the total number of challengeIds.
        SafeSet.SafeSetActive(seriesRewardLabel, series.rewards.Count > 0);
        if (series.rewards.Count > 0)
        {
            SafeSet.SetText(seriesRewardLabel, TextFormat.SeriesPrize(series.rewards[0].entryCountRequired, series.challengeIds.Count));
        }
    }

    void SetSponsor()
    {
        SponsorData sponsorData = mChallengeData.Sponsor;
        sponsorGroup.SetData(sponsorData);

        // Forcing the layout rebuild makes rect.width current before that width is used to pick a
        // height from SPONSOR_TAG_IMAGE_SIZES.
        LayoutRebuilder.ForceRebuildLayoutImmediate(linkButton.transform as RectTransform);
        int width = (int)(linkButton.transform as RectTransform).rect.width;
        int height = Util.GetImageHeight(width, Constants.SPONSOR_TAG_IMAGE_SIZES);
        sponsorGroup.linkImage.SetData(sponsorData, "link_img", height);

        // With no sponsor, or a URL that fails ValidateURL, the link button is hidden. Otherwise
        // it shows only when a link_img logo or non-empty linkText exists.
        if(sponsorData == null || !WebUtil.ValidateURL(sponsorData.url))
        {
            SafeSet.SafeSetActive(linkButton, false);
            return;
        }

        bool showLink = sponsorData.HasLogo("link_img") || !string.IsNullOrEmpty(sponsorData.linkText);
        bool validUrl = !string.IsNullOrEmpty(sponsorData.url);
        bool showButton = showLink && validUrl;
        
        SafeSet.SafeSetActive(linkButton, showButton);
    }
}
