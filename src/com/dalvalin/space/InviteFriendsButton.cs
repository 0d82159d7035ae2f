/*
 * Data-less scroll row that asks FacebookManager to invite friends, passing the open screen's
 * name, and takes its size from the room design screen's cells.
 */
using UnityEngine;
using com.dalvalin.space;

namespace com.dalvalin.space {
public class InviteFriendsButton : UIRowBase
{
	protected override void SetData(object o)
	{
	}

	protected override object GetData()
	{
		return null;
	}

	public void OnInvitePressed()
	{
		string openScreen = ScreenManager.Instance.OpenScreen.name;

		FacebookManager.Instance.InviteFriends(openScreen);
	}

	public override Vector2 GetSize(object o = null, UIScroll scroll = null)
	{
		return (scroll.screen as RoomDesignScreen).GetCellSize();
	}
}
}
