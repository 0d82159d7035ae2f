/*
 * Builds a scrollable help list from TutorialManager's help entries as headers and layouts, then
 * scrolls to the section matching the open screen or active footer. Toggling an entry open scrolls
 * it into view, and support opens an email that includes device info.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.SceneManagement;
using Prime31;

namespace com.dalvalin.space
{
    public class HelpPopup : PopupBase
    {
        public UIScroll helpScroll;

        bool mInitialized = false;

		List<HelpData> helpList;

		HashSet<string> screens = new HashSet<string>(){"RoomDesignScreen"};
        public override void SetData(object o)
        {
			helpScroll.Init();
			helpList = TutorialManager.Instance.helpList;
			for (int i = 0; i < helpList.Count; ++i) {
				var help = helpList[i];
				if (help.isHeader) {
					helpScroll.AddHeader(help.title);
				}
				else {
					helpScroll.AddLayout(help);					
				}
			}
            helpScroll.Refresh();
            ScrollToSection();
        }

		public void ToggleIsOpen(HelpData data){
			helpScroll.Rebuild();
			var cell = helpScroll.FindCell(data);
			if(cell != null)
			{
				// If the toggled cell's bottom lies below the visible area, scroll so that bottom
				// meets the viewport's bottom. For example, a cell bottom at 900 with a 600
				// viewport scrolls to 300.
				if(Mathf.Abs(cell.position.y + cell.size.y) > Mathf.Abs(helpScroll.Scroll.content.anchoredPosition.y + helpScroll.Scroll.viewport.rect.size.y))
				{
					helpScroll.ScrollToPositionAnimated(new Vector2(0, cell.position.y + cell.size.y - helpScroll.Scroll.viewport.rect.size.y));
				}
			}
		}

        private void ScrollToSection()
        {
            // The footer name is the default. Screens in the set override it, and the first entry
            // with that section gives the title used as the scroll key.
            string section = Footer.Instance.GetActiveFooter().name;
			string screenName = ScreenManager.Instance.OpenScreen.name;
			if (screens.Contains(screenName)) {
				section = screenName;
			}
			var help = helpList.Find((match) => match.section == section);
			if (help != null){
				section = help.title;
			}
            helpScroll.SetScrollNormalizedPosition(section);
        }

        public void OnHiddenDebugButtonPressed()
        {
        }

        void OnDestroy()
        {
            helpScroll.Clear(true);
        }

		public void OnContactSupportPressed() {
			var subject = "Support & Feedback";
			var text = "Please leave the following info, as it will assist us in helping you with your specific issue:\n\n" + 
				UserManager.CollectUserDeviceInfo() +
				"Thank you for contacting the Design Home team!\n\n[Briefly type your feedback here]\n";
			EtceteraAndroid.showEmailComposer(GameConstants.Strings.SupportFeedbackEmail, subject, text, false);
		}
    }
}
