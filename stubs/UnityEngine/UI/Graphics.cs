// Stand-in for UnityEngine.UI graphics and layout: Graphic, Text, Image, RawImage, CanvasScaler, AspectRatioFitter, LayoutRebuilder.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Color m_Color = Color.white;
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public bool raycastTarget = true;
        public virtual Material material { get; set; }
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>(true);
        /// <summary>
        /// Sets color at once and ignores duration and useAlpha in this stub, unlike Unity, which
        /// tweens the CanvasRenderer's color over the duration and leaves color unchanged.
        /// </summary>
        public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) => color = targetColor;
        /// <summary>
        /// Likewise sets color's alpha at once instead of tweening the CanvasRenderer's alpha.
        /// </summary>
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { var c = color; c.a = alpha; color = c; }
        /// <summary>
        /// Empty in this stub; Unity marks the layout, vertices and material for rebuild.
        /// </summary>
        public virtual void SetAllDirty() { }
    }

    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable = true;
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = "";
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public Font font;
        public int fontSize = 14;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool supportRichText = true;
        public bool resizeTextForBestFit;
        public int resizeTextMinSize = 10, resizeTextMaxSize = 40;
        public float lineSpacing = 1f;
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        float fill = 1f;
        public Sprite sprite;
        public Sprite overrideSprite;
        public Type type;
        public FillMethod fillMethod = FillMethod.Radial360;
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
        public bool fillClockwise = true;
        public int fillOrigin;
        public bool fillCenter = true;
        public bool preserveAspect;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
        public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
    }

    /// <summary>Sets the canvas's scale factor from its mode; ScaleWithScreenSize blends width and height ratios logarithmically.</summary>
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }
        float factor = 1f;
        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution = new Vector2(800f, 600f);
        public ScreenMatchMode screenMatchMode;
        public float matchWidthOrHeight;
        public float referencePixelsPerUnit = 100f;
        public float scaleFactor { get => factor; set { factor = Mathf.Max(0.01f, value); Apply(); } }

        void OnEnable() => Apply();
        void Update() => Apply();

        void Apply()
        {
            var canvas = GetComponent<Canvas>();
            if (canvas == null) return;
            float s = factor;
            if (uiScaleMode == ScaleMode.ScaleWithScreenSize)
            {
                float w = Mathf.Log(Screen.width / referenceResolution.x, 2f), h = Mathf.Log(Screen.height / referenceResolution.y, 2f);
                float log = screenMatchMode == ScreenMatchMode.Expand ? Mathf.Min(w, h)
                    : screenMatchMode == ScreenMatchMode.Shrink ? Mathf.Max(w, h) : Mathf.Lerp(w, h, matchWidthOrHeight);
                s = Mathf.Pow(2f, log);
            }
            canvas.scaleFactor = s;
        }
    }

    /// <summary>Resizes its RectTransform to the aspect ratio when either value is set.</summary>
    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }
        AspectMode mode;
        float ratio = 1f;
        public AspectMode aspectMode { get => mode; set { mode = value; SetLayout(); } }
        public float aspectRatio { get => ratio; set { ratio = Mathf.Max(0.001f, value); SetLayout(); } }

        void OnEnable() => SetLayout();

        void SetLayout()
        {
            if (!(transform is RectTransform rt)) return;
            Vector2 size = rt.sizeDelta;
            Vector2 parent = rt.parent is RectTransform p ? p.rect.size : new Vector2(Screen.width, Screen.height);
            switch (mode)
            {
                case AspectMode.WidthControlsHeight: size.y = size.x / ratio; break;
                case AspectMode.HeightControlsWidth: size.x = size.y * ratio; break;
                case AspectMode.FitInParent:
                case AspectMode.EnvelopeParent:
                    bool wide = parent.x / Mathf.Max(parent.y, 0.001f) > ratio;
                    size = wide == (mode == AspectMode.FitInParent) ? new Vector2(parent.y * ratio, parent.y) : new Vector2(parent.x, parent.x / ratio);
                    break;
                default: return;
            }
            rt.sizeDelta = size;
        }
    }

    public static class LayoutRebuilder
    {
        /// <summary>How many layout rebuilds were asked for.</summary>
        public static int RebuildCount { get; private set; }
        /// <summary>
        /// Neither method lays anything out in this stub, both only count, whereas Unity rebuilds
        /// the layout immediately or at the next canvas update.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) => RebuildCount++;
        public static void MarkLayoutForRebuild(RectTransform rect) => RebuildCount++;
    }
}
