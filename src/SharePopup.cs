/*
 * Popup type with no members of its own; all behaviour comes from PopupBase.
 */
using UnityEngine;
using UnityEngine.UI;

public class SharePopup : PopupBase
{
}
