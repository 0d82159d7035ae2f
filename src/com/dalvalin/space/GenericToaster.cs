/*
 * Shows a toast built from a string-keyed dictionary. The "image" entry gives a server-rendered
 * image and the "text" entry gives the label, and each missing key falls back to an empty string.
 */
using com.dalvalin.space;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space {
    public class GenericToaster : Toaster {
        private Dictionary<string, object> mData;
        public ImageLoader imageLoader;
        public Text text;

		#region implemented abstract members of Toaster
		
		protected override void SetData(object data) {
			base.SetData(data);
			mData = data as Dictionary<string, object>;
			// When the data is not a dictionary, this logs the error and returns. The toast stays
			// open with its previous content, since the base SetData has already played Open.
			if (mData == null) {
				Engine.log.LogInvalidArgument(GetType(), data, typeof(Dictionary<string, object>));
				return;
			}
			imageLoader.SetData(Util.GetString(mData, "image", string.Empty), DownloadType.ServerRender);
			text.text = Util.GetString(mData, "text", string.Empty);
		}
		
		protected override object GetData() {
			return mData;
		}
		#endregion
	}
}
