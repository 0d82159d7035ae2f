/*
 * Shows a toast with an image loaded from Resources and a body text whose font size comes from the
 * data. Data that is null or of another type closes the toast.
 */
namespace com.dalvalin.space {
    public class TapjoyToaster : Toaster {
        private TapjoyToasterData mData;
        public ImageLoader imageLoader;
        public UnityEngine.UI.Text text;

		#region implemented abstract members of Toaster

		protected override void SetData(object data) {
			base.SetData(data);
			mData = data as TapjoyToasterData;
			if (mData == null) {
				Close();
				return;
			}
			// The image path is loaded through Resources, so it must be a Resources path, not a
			// URL.
			imageLoader.SetData(mData.imagePath, DownloadType.Resources);
			text.text = mData.bodyText;
			text.fontSize = mData.fontSize;
		}

		protected override object GetData() {
			return mData;
		}
		#endregion
		
		public class TapjoyToasterData {
			public string imagePath;
			public string bodyText;
			public int fontSize;
		}
	}
}
