/*
 * Marks a profile sub-menu label as selected or not through its color and weight.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProfileSubMenuButton : MonoBehaviour
{
  public Color TextActive;

  public Color TextInactive;

  public Text label;
  
  public Image underline;
  
  
  public void Activate()
  {
    label.color = TextActive;
    // Needs CanvasLayers.Instance to exist, because the bold and regular fonts are read from it.
    label.font = CanvasLayers.Instance.covetBold;
  }
  
  public void Deactivate()
  {
    label.color = TextInactive;
    label.font = CanvasLayers.Instance.covetRegular;
  }

}
