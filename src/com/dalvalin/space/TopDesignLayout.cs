using UnityEngine;

namespace com.dalvalin.space
{
    /// <summary>
    /// A page of the top designs carousel: one entry's room image at the size that fits it.
    /// </summary>
    public class TopDesignLayout : UIRowBase
    {
        public ImageLoader imageLoader;

        private EntryData mData;

        protected override object GetData()
        {
            return mData;
        }

        protected override void SetData(object o)
        {
            mData = o as EntryData;
            if (mData == null)
            {
                Engine.log.LogInvalidArgument(GetType(), o, typeof(EntryData));
                return;
            }

            int size = Util.GetImageHeight(imageLoader.GetImageWidth(), Constants.ROOM_RENDER_SIZES);
            imageLoader.SetData(string.Format(mData.image_resize_url, size), DownloadType.ServerRender);
        }

        public override void Clear()
        {
            imageLoader.Clear();
        }
    }
}
