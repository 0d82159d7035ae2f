/*
 * A scroll row that stores an ItemCategory through UIRowBase's data hooks and returns it. Data of
 * any other type is stored as null, and both press handlers are empty.
 */
using UnityEngine;
using UnityEngine.UI;
using com.dalvalin.space;

public class BrandFilterButton : UIRowBase
{
    ItemCategory mData;

	public ImageLoader brandIcon;
	public Text brandName;

    protected override void SetData(object _data)
    {
		mData = _data as ItemCategory;
    }

    protected override object GetData()
    {
        return mData;
    }

	public void OnInfoPressed()
	{
        
    }

	public void OnBrandFilterPressed()
	{
        
	}
}
