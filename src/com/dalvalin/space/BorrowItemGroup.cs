/*
 * Fills a borrowed-item row from BorrowData: the user and furniture subgroups receive their ids,
 * then after 0.2 seconds the item name is checked. If the name label shows an ellipsis, its parent
 * is hidden and the full display name runs in the text carousel; otherwise the label stays and the
 * carousel is switched off.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space
{
	public class BorrowItemGroup : MonoBehaviour
	{
		public FurnitureGroup furnitureGroup;
		public FacebookGroup facebookGroup;
		public TextCarousel textCarousel;

		public void SetData(BorrowData borrowData)
		{
			facebookGroup.SetData(borrowData.userId);
			furnitureGroup.SetData(borrowData.itemId);
			StartCoroutine(DelayScrollText(borrowData));
		}

		private IEnumerator DelayScrollText(BorrowData borrowData)
		{
			yield return new WaitForSeconds(0.2f);
			ScrollText(borrowData);
		}

		private void ScrollText(BorrowData borrowData)
		{
			if (furnitureGroup.nameLabel.text.Contains("..."))
			{
				SafeSet.SafeSetActive(furnitureGroup.nameLabel.transform.parent.gameObject, false);
				if (textCarousel)
				{
					textCarousel.EnableDisableTextCarousel(ItemManager.GetByItemID(borrowData.itemId).displayName, true);
				}
			}
			else
			{
				SafeSet.SafeSetActive(furnitureGroup.nameLabel.transform.parent.gameObject, true);
				if (textCarousel)
				{
					textCarousel.EnableDisableTextCarousel(ItemManager.GetByItemID(borrowData.itemId).displayName, false);
				}
			}
		}
	}
}
