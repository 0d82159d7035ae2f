/*
 * Brand tile that loads the brand icon from its data and opens the brand info screen when its info
 * control is pressed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space
{
  public class ShopBrandButton: UIRowBase
  {
    public ImageLoader icon;

    BrandData mData;

    protected override object GetData ()
    {
      return mData;
    }

    protected override void SetData (object o)
    {
      mData = o as BrandData;
      if (mData == null)
      {
        // Non-brand data leaves the icon as it was.
        return;
      }

      icon.SetData (mData.IconString, DownloadType.WWW);
    }

    public void OnInfoPressed ()
    {
      ScreenManager.Instance.Transition ("BrandInfoScreen", mData);
    }
  }
}
