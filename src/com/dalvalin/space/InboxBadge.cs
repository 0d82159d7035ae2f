/*
 * Badge for the unread mail count, refreshed when mail is received or claimed and when a tutorial
 * step completes. It shows nothing while either manager is missing or while the tutorial is on
 * rails.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space
{
	public class InboxBadge : BadgeBase
	{
		void Awake()
		{
			MailManager.OnMailReceived += Refresh;
			MailManager.OnMailClaimed += EventHandler;
			TutorialManager.OnStepCompleted += EventHandler;
		}

		void OnDestroy()
		{
			MailManager.OnMailReceived -= Refresh;
			MailManager.OnMailClaimed -= EventHandler;
			TutorialManager.OnStepCompleted -= EventHandler;
		}

		public override int GetCount()
		{
			if (MailManager.Instance == null)
			{
				return 0;
			}
			
			if (TutorialManager.Instance == null || TutorialManager.OnRails)
			{
				return 0;
			}

			return MailManager.Instance.UnreadCount;
		}
	}
}
