using System.Collections.Generic;

namespace com.dalvalin.space
{
/// <summary>
/// 
/// This object is passed between NotificationManager & the platspecific notifiaction mngr
/// 
/// The data members will have support, but may be ignored depending on the platform
///
/// This is a means of hiding the plat specfic info about notification
/// </summary>
	public class HomeNofication
	{
		/// <summary>
		/// An ID for this notification
		/// </summary>
		public int id;

		/// <summary>
		/// How many seconds from now the message should be delivered
		/// </summary>
		public int seconds;

		/// <summary>
		/// The matching key in the i18n file to the Title to be displayed with the notificaiton
		/// </summary>
		public string title;
		
		/// <summary>
		/// The matching key in the i18n file to the Notify message to be displayed with the notificaiton
		/// </summary>
		public string text;

		/// <summary>
		/// User data to be attatch to the notification to help identity it when it fires
		/// </summary>
		public Dictionary<string,string> userData;
		
		/// <summary>
		/// If there are sound & vibrate proflies, set this to the name of it.
		/// </summary>
		public string notificationProfile;

		/// <summary>
		/// The constructor default is -1. Nothing here reads it, so its meaning rests with the
		/// platform notification code.
		/// </summary>
		public int badgeNum;

		/// <summary>
		/// Initializes a new instance of the HomeNofication class.
		/// </summary>
		/// <param name="id">An ID for the notification</param>
		/// <param name="seconds">how many seconds from now should it fire</param>
		/// <param name="title">Title message (i18n key)</param>
		/// <param name="text">Notification message (i18n key)</param>
		/// <param name="userData">Optional set of key/value pairs that will be passed back with notification fires</param>
		public HomeNofication(int id = 0, int seconds = 1, string title = "Note Title", string text = "Note Text", Dictionary<string,string> userData = null, string notificationProfile = null, int badgeNum = -1)
		{
			// The defaults give a notification firing 1 second from now, with placeholder title
			// and text keys. userData and the profile default to null.
			this.id = id;
			this.seconds = seconds;
			this.title = title;
			this.text = text;
			// The dictionary is stored by reference, so later changes by the caller show through.
			this.userData = userData;
			this.notificationProfile = notificationProfile;
			this.badgeNum = badgeNum;
		}
	}
}
