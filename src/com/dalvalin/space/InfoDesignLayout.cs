/*
 * Shows an entry's server render sized to the image loader's width. On press it closes the current
 * popup and opens the design info screen for that entry, seeding its room image with the texture
 * already loaded here.
 */
using UnityEngine;

namespace com.dalvalin.space
{
    public class InfoDesignLayout : MonoBehaviour
    {
        public ImageLoader imageLoader;

        private EntryData entryData;

        public object GetData()
        {
            return entryData;
        }

        public void SetData(object o) {
            entryData = o as EntryData;

            // Invalid data is logged, yet Refresh still runs.
            if (entryData == null)
            {
                Engine.log.LogInvalidArgument(GetType(), o, typeof(EntryData));
            }
            
            Refresh();
        }

        public void Clear() {
            entryData = null;
            imageLoader.Clear();
            imageLoader.SetLoading();
        }

        public void Refresh() {
            int maxSize = Util.GetImageHeight(imageLoader.GetImageWidth(), Constants.ROOM_RENDER_SIZES);
            string imageFile = entryData.image_resize_url;

            if (!string.IsNullOrEmpty(imageFile)) {
                // The resize URL is a format string whose {0} gets the size chosen from the room
                // render sizes for the loader's width.
                imageFile = string.Format(imageFile, maxSize);
                imageLoader.SetData(imageFile, DownloadType.ServerRender);
            }
        }


        public void OnPressed()
        {

            if (entryData == null) return;

            PopupManager.Instance.DismissPopup();

            ScreenManager.Instance.Transition("DesignInfoScreen", entryData, delegate(UIScreen screen) {

                if (imageLoader != null && imageLoader.textureWrapper != null) {
                    ((DesignInfoScreen)screen).roomImage.SetDefaultImage(imageLoader.textureWrapper.texture);
                }

            });
        }
    }
}
