/*
 * Shows the player's mail list and opens individual messages. MailManager events only set a dirty
 * flag, and Update then rebuilds the list on the next frame while keeping the scroll position.
 * OpenMail picks a handler by message type from a table built in Awake. For unread mail it runs
 * the handler only after MailManager.ReadMail calls back.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace com.dalvalin.space
{
	public class InboxScreen : UIScreen
	{
		public InboxPanel inboxPanel;
		public UIList mailGrid;
		public UIList notificationsGrid;
		public Text inboxEmptyText;
		private bool isDirty;

		/// <summary>
		/// Maps each mail type to the method that opens it; types not in the table go to
		/// MissingHandler.
		/// </summary>
		private Dictionary<MailData.Type, System.Action<MailData>> messageHandler;
		private void Awake()
		{
			messageHandler = new Dictionary<MailData.Type, System.Action<MailData>>();
			
			//type
			messageHandler.Add(MailData.Type.event_results, OpenResults);
			// Plain messages, daily allowances and gifts all open in the same inbox panel.
			messageHandler.Add(MailData.Type.message, OpenMessage);
			messageHandler.Add(MailData.Type.daily_allowance, OpenMessage);
			messageHandler.Add(MailData.Type.gift, OpenMessage);
		}

		private void Start()
		{
			var bgs = CanvasLayers.Rect.size;
			inboxPanel.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, bgs.x);
		}

		private void OnEnable()
		{
			// Each subscription is removed again in OnDisable, so a disabled screen gets no mail
			// events.
			MailManager.OnMailDeleted += OnMailDeletedHandler;
			MailManager.OnMailReceived +=OnMailReceivedHandler;
		}

		private void OnDisable()
		{
			MailManager.OnMailDeleted -= OnMailDeletedHandler;
			MailManager.OnMailReceived -=OnMailReceivedHandler;
		}

		public override void TransitionToSelf(object o)
		{
			base.TransitionToSelf(o);
			// If a message panel is open when the screen is entered again, it is dismissed.
			if (inboxPanel.gameObject.activeSelf)
				inboxPanel.StartDismiss();
		}

		public override void open()
		{
			inboxPanel.gameObject.SetActive(false);
			mailGrid.Clear();
			// The list stays empty until mail arrives through the OnMailReceived handler and sets
			// the dirty flag.
			MailManager.Instance.FetchMail();
		}

		void Update()
		{
			// Several events in one frame cause only one rebuild.
			if (isDirty)
				Refresh();
		}

		private void Refresh()
		{
			isDirty = false;
			// The normalized scroll position is saved before the list is rebuilt and restored
			// afterwards, so the view does not jump back to the top.
			Vector2 savePos = mailGrid.scroll.normalizedPosition;
			mailGrid.Clear();
			mailGrid.AddList(MailManager.Instance.inbox);
			inboxEmptyText.gameObject.SetActive(MailManager.Instance.inbox.Count == 0);
			mailGrid.scroll.normalizedPosition = savePos;
		}

		public void OpenMail(InboxItem inboxItem)
		{
			var mailData = inboxItem.Data as MailData;
			if (mailData == null)
			{
				Debug.LogError("cannot Open null mail");
				return;
			}
			System.Action<MailData> handler;
			if (!messageHandler.TryGetValue(mailData.MessageType, out handler))
				handler = MissingHandler;
			
			// optimistically show the inbox message click
			if (mailData.is_read)
			{
				// Mail that is already read opens at once, with no server round trip.
				handler(mailData);
				return;
			}
			
			// For unread mail, the callback opens the message and then refreshes the list item so
			// that it shows as read.
			System.Action<MailData> callback = (data) =>
			{
				handler(data);
				inboxItem.Refresh();
			};
			MailManager.Instance.ReadMail(mailData, callback);
		}
	
		
		public void OpenMessage(MailData mailData)
		{
			inboxPanel.gameObject.SetActive(true);
			inboxPanel.SetData(mailData);
		}

		public void OpenResults(MailData mailData)
		{
			ResultData resultData = mailData.result;
			// Passes the mail's result data to the results screen.
			ScreenManager.Instance.Transition("ResultsScreen", resultData);
		}

		private void OnMailDeletedHandler(MailData mailData)
		{
			isDirty = true;
		}
		
		private void OnMailReceivedHandler()
		{
			isDirty = true;
		}

		private void MissingHandler(MailData mailData)
		{
			Debug.LogError("No handler found for type " + mailData.MessageType);
		}
	}
}
