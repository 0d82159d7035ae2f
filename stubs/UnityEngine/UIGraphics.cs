// Stand-in for the Unity engine: the UI's drawn parts (UnityEngine.UI Graphic, Text, Image,
// RawImage, CanvasScaler, RectMask2D; Canvas, CanvasGroup, Font, Sprite). They hold what is set on
// them; nothing is drawn. A cross-fade sets the rendered tint at once. Text measures itself
// plainly: each character is half the font size wide and each line one font size high, lines
// wrapping at the rect's width.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class Font : Object { }
    public class Sprite : Object { }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        float mScaleFactor = 1f;

        public bool pixelPerfect { get; set; }

        /// <summary>Set by a CanvasScaler on the same object: the screen width over its reference width.</summary>
        public float scaleFactor
        {
            get
            {
                var scaler = GetComponent<UI.CanvasScaler>();
                return scaler != null && scaler.referenceResolution.x > 0f ? Screen.width / scaler.referenceResolution.x : mScaleFactor;
            }
            set { mScaleFactor = value; }
        }

        /// <summary>Lays out every active layout group, as Unity does before drawing.</summary>
        public static void ForceUpdateCanvases() { UI.LayoutRebuilder.RebuildAll(); }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public struct TextGenerationSettings
    {
        public int fontSize;
        public float scaleFactor;
        public Vector2 generationExtents;
    }

    public sealed class TextGenerator
    {
        public float GetPreferredWidth(string str, TextGenerationSettings settings)
        {
            return UI.Text.Measure(str, settings.fontSize, 0f).x * settings.scaleFactor;
        }

        /// <summary>Wrapped at the settings' extents' width.</summary>
        public float GetPreferredHeight(string str, TextGenerationSettings settings)
        {
            return UI.Text.Measure(str, settings.fontSize, settings.generationExtents.x).y * settings.scaleFactor;
        }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : UIBehaviour
    {
        [SerializeField] Color mColor = Color.white;
        [NonSerialized] Color mTint = Color.white;

        public virtual Color color { get { return mColor; } set { mColor = value; } }
        public bool raycastTarget { get; set; } = true;
        [SerializeField] Material mMaterial;
        [NonSerialized] static Material defaultMaterial;

        /// <summary>As in Unity, a graphic without its own material reports the default UI material.</summary>
        public Material material
        {
            get { return mMaterial != null ? mMaterial : defaultMaterial ?? (defaultMaterial = new Material(Shader.Find("UI/Default"))); }
            set { mMaterial = value; }
        }
        public RectTransform rectTransform { get { return transform as RectTransform; } }

        public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            mTint = useAlpha ? targetColor : new Color(targetColor.r, targetColor.g, targetColor.b, mTint.a);
        }

        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { mTint.a = alpha; }

        /// <summary>The screen pixels it covers (world units are pixels under a root canvas).</summary>
        internal Rect ScreenRect()
        {
            var r = rectTransform.rect;
            Vector2 a = transform.TransformPoint(r.min), b = transform.TransformPoint(r.max);
            return new Rect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Abs(b.x - a.x), Mathf.Abs(b.y - a.y));
        }

        internal bool BlocksRaycasts()
        {
            foreach (var g in GetComponentsInParent<CanvasGroup>())
                if (g.enabled && !g.blocksRaycasts) return false;
            return true;
        }
    }

    public class Text : Graphic
    {
        [SerializeField] string mText = "";
        [NonSerialized] TextGenerator mGenerator;

        public virtual string text { get { return mText; } set { mText = value ?? ""; } }
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }

        public float preferredWidth { get { return Measure(mText, fontSize, 0f).x; } }
        public float preferredHeight { get { return Measure(mText, fontSize, rectTransform.rect.width).y; } }

        public TextGenerator cachedTextGenerator { get { return mGenerator ?? (mGenerator = new TextGenerator()); } }

        public TextGenerationSettings GetGenerationSettings(Vector2 extents)
        {
            return new TextGenerationSettings { fontSize = fontSize, scaleFactor = 1f, generationExtents = extents };
        }

        internal static Vector2 Measure(string s, int fontSize, float wrapWidth)
        {
            float width = 0f;
            int lines = 0;
            foreach (var line in (s ?? "").Split('\n'))
            {
                float w = line.Length * fontSize * 0.5f;
                width = Mathf.Max(width, w);
                lines += wrapWidth > 0f && w > wrapWidth ? Mathf.CeilToInt(w / wrapWidth) : 1;
            }
            return new Vector2(width, lines * fontSize);
        }
    }

    public class Image : Graphic
    {
        float mFillAmount = 1f;

        public Sprite sprite { get; set; }
        public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public Texture mainTexture { get { return texture; } }
    }

    public class CanvasScaler : UIBehaviour
    {
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
    }

    public class RectMask2D : UIBehaviour { }
}
