/*
 * Data-less row that reports its size as the full canvas width by its own current height, whatever
 * data it is given.
 */
using UnityEngine;

namespace com.dalvalin.space
{
	/// <summary>
	/// Represents a Full-width Layout.
	/// </summary>
	public class FullCanvasWidthLayout : UIRowBase
	{
		public FullCanvasWidthLayout()
		{
		}

		protected override object GetData()
		{
			return null;
		}

		protected override void SetData (object o)
		{
		}

		public override Vector2 GetSize (object o, UIScroll scroll = null)
		{
			return new Vector2(CanvasLayers.Rect.width, RectTransform.rect.height); 
		}
	}
}
