using UnityEngine;
using UnityEngine.UI;
using System.IO;

namespace com.dalvalin.space
{
  /// <summary>
  /// Shares the design image once it has been downloaded locally. The button stays disabled until
  /// sharing completes.
  /// </summary>
  public class ShareDesignButton : MonoBehaviour
  {
    
    string designImagePath;
    string designImageUrl;
    
    void OnDestroy ()
    {
      EventManager.RemoveListener (GameEvent.OnSharingCompleted, HandleOnSharingCompleted);
    }
    
    void OnDisable ()
    {
      EventManager.RemoveListener (GameEvent.OnSharingCompleted, HandleOnSharingCompleted);
    }
    
    void OnEnable ()
    {
      // Paired with the removal in OnDisable. Re-enabling also re-enables the button.
      EventManager.AddListener (GameEvent.OnSharingCompleted, HandleOnSharingCompleted);
      
      //button should be interactable when screen is first opened
      GetComponent<Button> ().interactable = true;
    }
    
    public void SetData (string imageUrl)
    {
      designImageUrl = imageUrl;
      //using the url, get the local file name of the downloaded image:
      designImagePath = Application.persistentDataPath + "/" + AssetManager.ConvertHTTPToLocal (imageUrl);
    }
    
    public void ShareDesign ()
    {
      string screenName = ScreenManager.Instance.OpenScreen.name;
      if (screenName == "DesignInfoScreen") {
        DesignInfoScreen cs = (DesignInfoScreen)ScreenManager.Instance.OpenScreen;
        Debug.Log("The Spinner is going " + cs.roomImage.spinner.activeSelf);
        // While the design image spinner shows, the image is still loading, so the press is
        // ignored.
        if (cs.roomImage.spinner.activeSelf) return;
      }

      Debug.Log ("Image original Url : " + designImageUrl);

      //check to see if the image exists
      if (File.Exists (designImagePath)) {
				// Disabled only when sharing starts. If the file is missing, the button stays
				// usable.
				GetComponent<Button> ().interactable = false;
        SharingManager.Instance.LoadReadableCopyOfTexture (designImageUrl, ShareWhenReady);
      } else {
        Debug.LogError ("image not found " + designImagePath);
      }
    }
    
    void HandleOnSharingCompleted (object o)
    {
      GetComponent<Button> ().interactable = true;
    }
    
    void ShareWhenReady (Texture loadedTex)
    {
      //create a new, modified image for sharing
      Texture2D newRoom = SharingManager.Instance.ModifyImageForSharing (loadedTex as Texture2D);
      
      //save the new, modified image to the local device and update the designImagePath variable:
      designImagePath = SharingManager.Instance.SaveExistingTextureOnDevice (newRoom);
      
      //then, share the image at the <designImagePath>:
      SharingManager.Instance.Share (designImagePath);
      
      //destroy the newRoom and loadedTex
      Destroy (loadedTex);
      loadedTex = null;
      Destroy (newRoom);
      newRoom = null;
    }

  }
}
