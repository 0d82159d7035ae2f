using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space
{
	/// <summary>
	/// Screen that only passes init, open and close through to UIScreen and exposes title, name and
	/// image fields.
	/// </summary>
	public class HomeScreen : UIScreen
	{
		public Text title;
		public Text nameLabel;
		public Image facebookImage;

		public override void init()
		{
			base.init();
		}

		public override void open()
		{
			base.open();
		}

		public override void close()
		{
			base.close();
		}


	}
}
