/*
 * Switches a profile menu button between active and inactive looks by swapping its icon glyph and
 * the colors of its icon, count and background.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProfileMenuButton : MonoBehaviour
{
  public Color TextActive;

  public Color TextInactive;

  public Color BGInActive;

  public Color BGActive;
  public string ActiveIcon;
  public string InActiveIcon;

  public Text icon;
  
  public Text count;
  
  public Image bg;
  

  public void Activate()
  {
    icon.text = ActiveIcon;
    SafeSet.SetColor (icon, TextActive);
    SafeSet.SetColor (count, TextActive);
    SafeSet.SetColor (bg, BGActive);
  }
  
  public void Deactivate()
  {
    icon.text = InActiveIcon;
    SafeSet.SetColor (icon, TextInactive);
    SafeSet.SetColor (count, TextInactive);
    SafeSet.SetColor (bg, BGInActive);
  }
}
