/*
 * Shows a user's social picture and name for a user id looked up through UserManager; an unknown
 * id clears both so earlier content is not left behind.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space
{
  public class FacebookGroup : MonoBehaviour
  {
    public ImageLoader facebookImage;
    public Text facebookName;

    public void SetData(int userId) 
    {
      UserData user = UserManager.GetUser(userId);

      if (user == null) {
        Clear();
        return;
      }

      facebookImage.SetData(user.GetSocialImageUrl(), DownloadType.ServerRender);
      SafeSet.SetText(facebookName, user.GetSocialName());
    }

    private void Clear()
    {
      SafeSet.SetText(facebookName, string.Empty);
      facebookImage.Clear();
    }
  }
}
