/*
 * Plain holder for an icon's name, image, size, alpha and offset.
 */
using UnityEngine;

public class IconData
{
	public string name;
	public string icon;

	public int iconSize;
	public float iconAlpha;
	public float iconOffset;
	
	public IconData()
	{
	}
}
