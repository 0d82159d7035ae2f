/*
 * Room-design badge showing owned copies not yet placed in the current room. GetCount stores the
 * owned and placed counts in fields that Refresh then reads, so GetCount must run first.
 * Visibility follows ownership rather than the remaining count, so an owned item that is fully
 * placed still shows 0.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space
{
	public class RoomDesignInventoryBadge : InventoryBadge
	{
		private int ownedCount;
		private int roomCount;
		
		protected override void Awake() {
			base.Awake();
			ChallengeManager.OnRoomDataChanged += OnRoomDataChangedHandler;
		}
		
		protected override void OnDestroy() {
			base.OnDestroy();
			ChallengeManager.OnRoomDataChanged -= OnRoomDataChangedHandler;
		}
		
		public override int GetCount()
		{
			ownedCount = 0;
			roomCount = 0;

			if (UserManager.Instance != null)
			{
				ownedCount = UserManager.GetItemCount(itemId);
			}
			
			RoomData room = ChallengeManager.Instance.RoomData;
			
			if (room != null)
			{
				// Borrowed copies in the room do not use owned stock; for example, 3 owned and 4
				// in the room, 2 of them borrowed, leaves 3 - 2 = 1.
				roomCount = RoomUtilities.GetCount(room, itemId) - RoomUtilities.GetBorrowCount(room, itemId);
			}
			
			return ownedCount - roomCount;
		}
		
		public override void Refresh()
		{
			int count = GetCount();

			if (ownedCount <= 0)
			{
				gameObject.SetActive(false);
			}
			else
			{
				gameObject.SetActive(true); 
				
				count = Mathf.Clamp(count, 0, kMaxCount);
				bool isDoublePlusGood = (count > 9);
				string bg = isDoublePlusGood ? kPill : kCircle;
				
				SafeSet.SetText(BG, bg);
				SafeSet.SetText(counter, count);
			}
		}

		#region events
		
		void OnRoomDataChangedHandler()
		{
			Refresh ();
		}
		
		#endregion
	}
}
