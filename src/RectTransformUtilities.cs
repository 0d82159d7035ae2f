using UnityEngine;

public static class RectTransformUtilities
{
	public static void SetAnchor(this RectTransform t, Vector2 min, Vector2 max)
	{
		t.anchorMin = min;
		t.anchorMax = max;
	}

	/// <summary>
	/// Stretches t across its parent's full width, keeping its vertical layout.
	/// </summary>
	public static void ExpandWidth(this RectTransform t)
	{
		t.anchorMin = new Vector2(0f, t.anchorMin.y);
		t.anchorMax = new Vector2(1f, t.anchorMax.y);
		t.sizeDelta = new Vector2(0f, t.sizeDelta.y);
		t.anchoredPosition = new Vector2(0f, t.anchoredPosition.y);
	}

	/// <summary>
	/// Stretches t across its parent's full height, keeping its horizontal layout.
	/// </summary>
	public static void ExpandHeight(this RectTransform t)
	{
		t.anchorMin = new Vector2(t.anchorMin.x, 0f);
		t.anchorMax = new Vector2(t.anchorMax.x, 1f);
		t.sizeDelta = new Vector2(t.sizeDelta.x, 0f);
		t.anchoredPosition = new Vector2(t.anchoredPosition.x, 0f);
	}

	public static Vector2 FloorToInt(Vector2 v)
	{
		return new Vector2(Mathf.Floor(v.x), Mathf.Floor(v.y));
	}
}
