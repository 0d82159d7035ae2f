/*
 * Shows a toast for a store bundle, with its image and a " + title" label. When the image finishes
 * loading, the layout width is set to match the texture's aspect ratio and the layout is rebuilt.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space {
	public class BundleToaster : Toaster {
		public LayoutElement imageLayout;
        public ImageLoader image;
		public Text label;

		private StoreData mData;
        
		/// <summary>
		/// The image-changed handler is attached once in Awake and removed in OnDestroy, so a
		/// pooled instance keeps one subscription for its whole life.
		/// </summary>
		protected override void Awake() {
			base.Awake();
            image.OnImageChanged += HandleOnImageLoaded;
        }

		void OnDestroy() {
            image.OnImageChanged -= HandleOnImageLoaded;
        }

		#region implemented abstract members of Toaster
		
		protected override void SetData(object data) {
			base.SetData(data);
			// This assumes data is a StoreData, because nothing here checks for null.
			mData = data as StoreData;
			image.SetData(mData.imageUrl, DownloadType.WWW);
			label.text = string.Format(" + {0}", mData.title);
		}

		private void HandleOnImageLoaded()
		{
			var texture = image.image.texture as Texture2D;
			if(texture != null)
			{
				var sizeV2 = new Vector2(texture.width, texture.height);
				var aspect = sizeV2.x / sizeV2.y;
				// The width follows the fixed minimum height. For example, a 200×100 texture with
				// minHeight 80 gives minWidth 160.
				imageLayout.minWidth = imageLayout.minHeight * aspect;
				LayoutRebuilder.ForceRebuildLayoutImmediate(base.transform as RectTransform);
			}
		}
		#endregion
	}
}
