/*
 * Exposes the placeholder's image so other code can hide or move it.
 */
using UnityEngine;
using UnityEngine.UI;

public class InventoryPlaceholderButton : MonoBehaviour {

	public Image placeholderImage;
}
