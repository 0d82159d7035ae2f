/*
 * Report form for another user with two toggles, one for the name and one for the picture. SetData
 * stores the UserData and clears both flags. Each toggle flips one flag and redraws both rows, and
 * submit sends the flags to UserManager before closing.
 */
namespace com.dalvalin.space
{
	using UnityEngine;
	using UnityEngine.UI;

	public class ReportUserPopup : PopupBase
	{
		public Text nameIcon;
		public Text nameLabel;

		public Text pictureIcon;
		public Text pictureLabel;

		UserData mData;

		bool flagPicture;
		bool flagName;

		public override void SetData(object o)
		{
			base.SetData(o);

			mData = o as UserData;

			if (mData == null)
			{
				Engine.log.LogInvalidArgument(this.GetType(), o, typeof(UserData));
				return;
			}

			flagPicture = false;
			flagName = false;

			Refresh();
		}

		public void OnSubmitPressed()
		{
			UserManager.Instance.FlagUser(mData.user_id, flagName, flagPicture);
			OnExitPressed();

			// The report is sent even with neither flag set; only the confirmation message depends
			// on a flag.
			if (flagName || flagPicture)
			{
				PopupManager.Instance.Message("REPORT SUBMITTED", "A report has been submitted.\nThank you for your continued interest in the Design Home Community.");
			}
		}

		public void OnUsernamePressed()
		{
			flagName = !flagName;
			Refresh();
		}

		public void OnProfilePicturePressed()
		{
			flagPicture = !flagPicture;
			Refresh();
		}

		public override void Refresh()
		{
			base.Refresh();

			SetLabel(nameLabel, nameIcon, flagName);
			SetLabel(pictureLabel, pictureIcon, flagPicture);
		}

		private void SetLabel(Text label, Text icon, bool b)
		{
			// Checked rows get the check icon and black, unchecked rows the empty square and light
			// grey.
			icon.text = b ? GameConstants.Icons.SquareCheck : GameConstants.Icons.SquareEmpty;
			SafeSet.SetColor(icon, b ? Color.black : GameConstants.Colors.LightGrey);
			SafeSet.SetColor(label, b ? Color.black : GameConstants.Colors.LightGrey);
		}

	}

}
