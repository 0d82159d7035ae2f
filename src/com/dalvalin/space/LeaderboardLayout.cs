/*
 * Leaderboard row. SetData fills the profile group, rank and score for one LeaderboardData,
 * formats the score by its type and sets bold text on the current user's row. Pressing the row
 * opens either the user's own profile screen or a foreign profile screen.
 */
using UnityEngine;
using UnityEngine.UI;
using com.dalvalin.space;

namespace com.dalvalin.space {
public class LeaderboardLayout : UIRowBase 
{
    LeaderboardData mData;
    LeaderboardScroll mLeaderboardScroll;

    public UserDataGroup profileGroup;
    public Text rankLabel;
    public Text scoreLabel;
    public Image levelBadge;

    UserData mUserData;

    protected override void SetData(object o)
    {
        var leaderboardData = o as LeaderboardData;

        if(leaderboardData == null)
        {
            Engine.log.LogInvalidArgument(GetType(), o, typeof(LeaderboardData));
            return;
        }

        // Skip work if we're just refreshing the same data
        if(leaderboardData == mData)
        {
            return;
        }
        mData = leaderboardData;
        mUserData = mData.userData;
        profileGroup.SetData(mUserData);

        SafeSet.SetTextTruncated(profileGroup.userName, mUserData.GetName());
        SafeSet.SetText(rankLabel, (float)mData.rank);

        string scoreText = string.Empty;
        // Type 1 is shown as a design value, with the score truncated to an int; type 2 is shown
        // as stars; any other type leaves the label empty.
        if(mData.type == 1)
        {
            scoreText = DisplayDesignValue(mData);
        }
        else if(mData.type == 2)
        {
            scoreText = DisplayStarScore(mData);
        }
        SafeSet.SetText(scoreLabel, scoreText);

        // Bold for the signed-in user's row and regular otherwise; both fonts are set every time,
        // so the previous font is never kept.
        Font font = (leaderboardData.userId == UserManager.MyUserData.user_id) ? CanvasLayers.Instance.covetBold : CanvasLayers.Instance.covetRegular;
        profileGroup.userName.font = font;
        scoreLabel.font = font;
    }

    protected override object GetData()
    {
        return mData;
    }
    
    public override void OnPressed()
    {       
        base.OnPressed();
        string screenName = (mUserData.user_id == UserManager.MyUserData.user_id) ? GameConstants.Screens.MyProfileScreen : GameConstants.Screens.ForeignProfileScreen;
        ScreenManager.Instance.Transition(screenName, mUserData, null);        
    }

    string DisplayDesignValue(LeaderboardData leaderboardData)
    {
        return TextFormat.DesignValue( (int)leaderboardData.score);
    }

    string DisplayStarScore(LeaderboardData leaderboardData)
    {
        return TextFormat.Stars(leaderboardData.score);
    }

    public void SetScroll(LeaderboardScroll leaderScroll)
    {
        mLeaderboardScroll = leaderScroll;
        // The badge colour comes from the owning scroll and is applied only here, not in SetData.
        levelBadge.color = mLeaderboardScroll.color;
    }

    public override void Clear()
    {
        base.Clear();
        profileGroup.profileImage.Clear();
    }
}
}
