using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Locks the ScrollRect while its content fits in the view, so short content does not scroll.
/// </summary>
[RequireComponent(typeof(ScrollRect))]
public class ContentSizeScrollLock : MonoBehaviour
{
    /// <summary>
    /// Runs every frame; callers also run it at once after changing the content.
    /// </summary>
    public void Update()
    {
        ScrollRect scroll = GetComponent<ScrollRect>();
        scroll.vertical = scroll.content.rect.height > scroll.viewport.rect.height;
    }
}
