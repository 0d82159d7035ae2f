using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Setters that do nothing when the target is null (or destroyed), so optional inspector
/// references can be left empty.
/// </summary>
public static class SafeSet
{
	public static void SafeSetActive(this GameObject go, bool active)
	{
		if (go != null && go.activeSelf != active)
		{
			go.SetActive(active);
		}
	}

	public static void SafeSetActive(this Component component, bool active)
	{
		if (component != null)
		{
			SafeSetActive(component.gameObject, active);
		}
	}

	/// <summary>
	/// Numbers are shown with ToString(), e.g. a level of 3 as "3".
	/// </summary>
	public static void SetText(this Text label, object text)
	{
		if (label != null)
		{
			label.text = text == null ? string.Empty : text.ToString();
		}
	}

	public static void SafeSetText(this Text label, string text)
	{
		SetText(label, text);
	}

	/// <summary>
	/// Cuts text and adds suffix until it fits maxWidth; a maxWidth of 0 means the label's width.
	/// </summary>
	public static void SetTextTruncated(this Text label, string text, float maxWidth = 0f, string suffix = "...")
	{
		if (label == null)
		{
			return;
		}
		if (maxWidth <= 0f)
		{
			maxWidth = label.rectTransform.rect.width;
		}
		string shown = text ?? string.Empty;
		for (int length = shown.Length; length > 0 && TextWidth(label, shown) > maxWidth; length--)
		{
			shown = text.Substring(0, length - 1) + suffix;
		}
		label.text = shown;
	}

	static float TextWidth(Text label, string text)
	{
		return label.cachedTextGenerator.GetPreferredWidth(text, label.GetGenerationSettings(Vector2.zero));
	}

	public static void SetColor(this Graphic graphic, Color color)
	{
		if (graphic != null)
		{
			graphic.color = color;
		}
	}

	public static void SetColor(this Graphic[] graphics, Color color)
	{
		if (graphics == null)
		{
			return;
		}
		foreach (Graphic graphic in graphics)
		{
			SetColor(graphic, color);
		}
	}

	public static void SetSprite(this Image image, Sprite sprite)
	{
		if (image != null)
		{
			image.sprite = sprite;
		}
	}

	public static void SetTexture(this RawImage image, Texture texture)
	{
		if (image != null)
		{
			image.texture = texture;
		}
	}

	public static void SafeSetTexture(this RawImage image, Texture texture)
	{
		SetTexture(image, texture);
	}

	public static void SetValue(this Slider slider, float value)
	{
		if (slider != null)
		{
			slider.value = value;
		}
	}

	public static void AddListener(this Button button, UnityAction action)
	{
		if (button != null)
		{
			button.onClick.AddListener(action);
		}
	}

	/// <summary>
	/// Replaces every listener of the button with action.
	/// </summary>
	public static void SetListener(this Button button, UnityAction action)
	{
		if (button != null)
		{
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(action);
		}
	}

	public static void SafeInvoke(this Action action)
	{
		if (action != null)
		{
			action();
		}
	}

	public static void SafeInvoke<T>(this Action<T> action, T arg)
	{
		if (action != null)
		{
			action(arg);
		}
	}
}
