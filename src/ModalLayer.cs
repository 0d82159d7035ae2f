using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// modal layer for when the popups open
/// </summary>
public class ModalLayer : MonoBehaviour
{
    public void OnPressed()
    {
        // Presses on the scrim behind popups are forwarded to PopupManager.
        PopupManager.Instance.OnScrimPressed();
    }
}
