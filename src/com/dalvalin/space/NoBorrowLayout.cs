/*
 * Placeholder row shown in the borrow list when borrowing is not possible. SetData picks the text,
 * button colour and click handler for the cooldown, no-friends or not-connected state. While in
 * cooldown, Update redraws the countdown each frame. Once NextBorrow has passed, it asks the
 * BorrowPanel for the current state and rebinds itself.
 */
using UnityEngine;
using UnityEngine.UI;
using com.dalvalin.space;

namespace com.dalvalin.space {
public class NoBorrowLayout : UIRowBase {

    BorrowState mData;
    public BorrowPanel borrowPanel;
    public RoomDesignScreen screen;
    public Button button;
    public Text buttonLabel;
    public Text label;

    protected override void SetData(object o)
    {
        // An unboxing cast, so any value that is not a boxed BorrowState throws here instead of
        // being logged.
        mData = (BorrowState) o;

        // Reset button
        button.gameObject.SetActive(mData != BorrowState.Unknown);

        if (mData == BorrowState.Cooldown)
        {
            SetCooldown();
        }
        else if (mData == BorrowState.NoFriends)
        {
            SetNoFriends();
        }
        else if (mData == BorrowState.NotConnected)
        {
            SetNotConnected();
        }
        else
        {
            Debug.LogError("invalid borrow state " + mData);
        }
    }

    protected override object GetData()
    {
        return mData;
    }

    void Update()
    {
        if (mData == BorrowState.Cooldown)
        {
            long cooldownEnd = UserManager.Instance.NextBorrow;
            buttonLabel.text = GameConstants.Icons.Clock + TextFormat.TimeRemainingShort(cooldownEnd, true);

            // Refresh state if the time has elapsed to update the ui
            if (cooldownEnd - CSTime.Now <= 0)
            {
                SetData(borrowPanel.GetBorrowState());
            }
        }
    }
    
    //--- Private methods ---
    private void SetNoFriends()
    {
        label.text = "INVITE FRIENDS TO START BORROWING";
        buttonLabel.text = "INVITE";
        SafeSet.SetListener(button, OnInvitePressed);

        button.targetGraphic.color = GameConstants.Colors.FacebookBlue;
    }

    private void SetCooldown()
    {
        label.text = "AVAILABLE AGAIN IN:";
        buttonLabel.text = GameConstants.Icons.Clock + TextFormat.TimeRemainingShort(UserManager.Instance.NextBorrow, true);
        button.targetGraphic.color = GameConstants.Colors.Grey;
        SafeSet.SetListener(button, OnTimerPressed);
    }

    private void SetNotConnected()
    {
        label.text = "SIGN IN TO FACEBOOK TO START BORROWING!";
        buttonLabel.text = "SIGN IN";
        SafeSet.SetListener(button, OnConnectPressed);

        button.targetGraphic.color = GameConstants.Colors.FacebookBlue;
    }

    public void OnConnectPressed()
    {
        borrowPanel.Connect();
    }

    public void OnInvitePressed()
    {
        // Passes "LeaderboardScreen" as the source name, whereas InviteFriendsButton passes the
        // open screen's name.
        FacebookManager.Instance.InviteFriends("LeaderboardScreen");
    }

    public void OnTimerPressed()
    {
    }

}
}
