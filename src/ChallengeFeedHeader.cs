/*
 * Header row of a scroll list that shows a FeedHeaderData's text on its background color and, when
 * pressed, asks its scroll to animate to this header's position.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChallengeFeedHeader : UIScrollHeader 
{
	public class FeedHeaderData
	{
		public string text;
		public Color color;
		
		public FeedHeaderData(string text, Color color)
		{
			this.text = text;
			this.color = color;
		}
	}
	FeedHeaderData mData;
	public Image background;

	protected override object GetData()
	{
		return mData;
	}

	protected override void SetData(object o)
	{
		mData = o as FeedHeaderData;
		label.text = mData.text;
		background.color = mData.color;
	}

	public override void OnPressed()
	{
		mUIScroll.ScrollToPositionAnimated(position);
	}


}
