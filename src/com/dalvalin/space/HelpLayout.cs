/*
 * Expandable help row: its data's open flag decides whether the body text and arrow show, the
 * background colour and the row height. Toggling flips that flag and passes the data to the
 * enclosing help popup.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space {
	public class HelpLayout : UIRowBase
	{
		// Public Inspector Fields
		public Text title;
		public Text body;
		public GameObject bodyGroup;
		public Image BG;
		public GameObject arrowButton;
		
	    // Private Instance Fields
		private HelpData mData;

	    // Constructors
		public HelpLayout() { }

		// Inherited from UIRowBase
		protected override object GetData() {
			return mData;
		}

		// Inherited from UIRowBase
		protected override void SetData(object o) {
			  mData = o as HelpData;

			  // Non-HelpData input is logged and skipped, and Refresh assumes data is set.
			  if (mData == null) {

	        	Engine.log.LogInvalidArgument(GetType(), o, typeof(HelpData));
	        	return;
	      	}
			Refresh();
		}

		public override void Refresh() {
			//Set data
			SafeSet.SetText(title, mData.title);
			SafeSet.SetText(body, mData.body);
			SafeSet.SafeSetActive(bodyGroup, mData.isOpen);
			SafeSet.SafeSetActive(arrowButton, mData.isOpen);

			BG.color = mData.isOpen ? GameConstants.Colors.HelpGrey : Color.white;
		}

		public void ToggleIsOpen() {
			mData.isOpen = !mData.isOpen;
			gameObject.GetComponentInParent<HelpPopup>().ToggleIsOpen(mData);
		}

	    // Inherited From UIRowBase
	    public override Vector2 GetSize(object o = null, UIScroll scroll = null)
	    {
			HelpData body = o as HelpData;
			float mWidth = 700;
			float mTextWidth = 600;
            float mHeight = 90;

			// Closed rows are 700 by 90; open rows add the body's measured height at 600 width
			// plus 50, so a 120 unit body gives 90 + 170 = 260.
			if (body.isOpen) {
				//Set Height
				float textHeight = Util.GetTextHeight(body.body, this.body, mTextWidth) + 50;
				mHeight += textHeight;
			}

			return new Vector2(mWidth, mHeight);
	    }
	}
}
