// Stand-in for Unity's UI graphics (Graphic, MaskableGraphic, Image, RawImage, Text, Mask, RectMask2D, Shadow/Outline): headless; keep their state and hand the material for rendering to the CanvasRenderer; build no meshes.
using System;
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }
}

namespace UnityEngine.UI
{
    public interface IMaterialModifier { Material GetModifiedMaterial(Material baseMaterial); }

    public abstract class Graphic : UIBehaviour
    {
        static Material s_DefaultUI;
        public static Material defaultGraphicMaterial => s_DefaultUI ??= new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };

        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;
        CanvasRenderer m_CanvasRenderer;
        bool m_UpdatingMaterial;

        public virtual Color color { get => m_Color; set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); } }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public virtual Material defaultMaterial => defaultGraphicMaterial;
        public virtual Material material
        {
            get => m_Material != null ? m_Material : defaultMaterial;
            set { if (m_Material == value) return; m_Material = value; SetMaterialDirty(); }
        }
        public virtual Texture mainTexture => null;
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();
        public CanvasRenderer canvasRenderer
        {
            get
            {
                if (m_CanvasRenderer == null) m_CanvasRenderer = GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();
                return m_CanvasRenderer;
            }
        }

        // The material after every material modifier on this object (masking, effects) has had its turn.
        public virtual Material materialForRendering
        {
            get
            {
                var m = material;
                // Disabled behaviours are skipped here; Unity passes the material through every
                // IMaterialModifier component and leaves the enabled check to each modifier.
                foreach (var c in GetComponents<Component>())
                    if (c is IMaterialModifier mod && (c is not Behaviour b || b.isActiveAndEnabled)) m = mod.GetModifiedMaterial(m);
                return m;
            }
        }

        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
        public virtual void SetLayoutDirty() { if (IsActive() && rectTransform != null) LayoutRebuilder.MarkLayoutForRebuild(rectTransform); }
        // No vertices are built headless; geometry changes need no work.
        public virtual void SetVerticesDirty() { }
        // Materials are brought up to date at once (re-entrant calls from modifiers are ignored).
        public virtual void SetMaterialDirty()
        {
            if (!IsActive() || m_UpdatingMaterial) return;
            m_UpdatingMaterial = true;
            try { UpdateMaterial(); } finally { m_UpdatingMaterial = false; }
        }

        protected virtual void UpdateMaterial()
        {
            var cr = canvasRenderer;
            cr.materialCount = 1;
            cr.SetMaterial(materialForRendering, 0);
            cr.SetTexture(mainTexture);
        }

        public virtual void Rebuild() => SetMaterialDirty();

        protected override void OnEnable() { base.OnEnable(); SetAllDirty(); }
        protected override void OnDisable() { if (m_CanvasRenderer != null) m_CanvasRenderer.Clear(); base.OnDisable(); }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) => CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
        // Headless fades end at once.
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            if (!useRGB && !useAlpha) return;
            var c = canvasRenderer.GetColor();
            if (useRGB) { c.r = targetColor.r; c.g = targetColor.g; c.b = targetColor.b; }
            if (useAlpha) c.a = targetColor.a;
            canvasRenderer.SetColor(c);
        }
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => canvasRenderer.SetAlpha(alpha);

        /// <summary>
        /// Image doesn't override this here, so it leaves the size alone; Unity's Image sizes its
        /// rect to the sprite.
        /// </summary>
        public virtual void SetNativeSize() { }
    }

    /// <summary>
    /// No RectMask2D clipping or culling is done here; Unity's MaskableGraphic registers with
    /// RectMask2D parents and is clipped and culled by them.
    /// </summary>
    public abstract class MaskableGraphic : Graphic, IMaterialModifier
    {
        [SerializeField] bool m_Maskable = true;
        Material m_MaskMaterial, m_MaskBase;

        public bool maskable { get => m_Maskable; set { if (m_Maskable == value) return; m_Maskable = value; SetMaterialDirty(); } }

        // Inside an active Mask the graphic draws with a stencil-testing copy of its material (one per base material).
        public virtual Material GetModifiedMaterial(Material baseMaterial)
        {
            int depth = m_Maskable ? MaskDepth() : 0;
            if (depth == 0 || baseMaterial == null) return baseMaterial;
            if (m_MaskMaterial == null || m_MaskBase != baseMaterial)
            {
                m_MaskBase = baseMaterial;
                m_MaskMaterial = new Material(baseMaterial) { name = baseMaterial.name + " (Masked)" };
            }
            // Only the stencil reference and comparison are set, on a copy owned by this graphic;
            // Unity takes a shared material from StencilMaterial with stencil operation, read and
            // write masks and color mask set as well.
            m_MaskMaterial.SetFloat("_Stencil", (1 << depth) - 1);
            m_MaskMaterial.SetFloat("_StencilComp", 3f);
            return m_MaskMaterial;
        }

        int MaskDepth()
        {
            int depth = 0;
            for (var t = transform; t != null; t = t.parent)
            {
                var m = t.GetComponent<Mask>();
                if (m != null && m.MaskEnabled() && (t != transform)) depth++;
                if (t.GetComponent<Canvas>() is Canvas c && c.overrideSorting) break;
            }
            return depth;
        }
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

        [SerializeField] Sprite m_Sprite;
        [NonSerialized] Sprite m_OverrideSprite;
        [SerializeField] Type m_Type = Type.Simple;
        [SerializeField] bool m_PreserveAspect;
        [SerializeField] bool m_FillCenter = true;
        [SerializeField] FillMethod m_FillMethod = FillMethod.Radial360;
        [Range(0, 1)] [SerializeField] float m_FillAmount = 1f;
        [SerializeField] bool m_FillClockwise = true;
        [SerializeField] int m_FillOrigin;

        public Sprite sprite { get => m_Sprite; set { if (m_Sprite == value) return; m_Sprite = value; SetAllDirty(); } }
        public Sprite overrideSprite { get => m_OverrideSprite != null ? m_OverrideSprite : sprite; set { if (m_OverrideSprite == value) return; m_OverrideSprite = value; SetAllDirty(); } }
        public Type type { get => m_Type; set { if (m_Type == value) return; m_Type = value; SetVerticesDirty(); } }
        public bool preserveAspect { get => m_PreserveAspect; set { m_PreserveAspect = value; SetVerticesDirty(); } }
        public bool fillCenter { get => m_FillCenter; set { m_FillCenter = value; SetVerticesDirty(); } }
        public FillMethod fillMethod { get => m_FillMethod; set { m_FillMethod = value; m_FillOrigin = 0; SetVerticesDirty(); } }
        public float fillAmount { get => m_FillAmount; set { var v = Mathf.Clamp01(value); if (m_FillAmount == v) return; m_FillAmount = v; SetVerticesDirty(); } }
        public bool fillClockwise { get => m_FillClockwise; set { m_FillClockwise = value; SetVerticesDirty(); } }
        public int fillOrigin { get => m_FillOrigin; set { m_FillOrigin = value; SetVerticesDirty(); } }
        /// <summary>
        /// Always false here; Unity reports whether the active sprite has a border.
        /// </summary>
        public bool hasBorder => false;
        public override Texture mainTexture => overrideSprite != null ? overrideSprite.texture : null;
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        [SerializeField] Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture { get => m_Texture; set { if (m_Texture == value) return; m_Texture = value; SetVerticesDirty(); SetMaterialDirty(); } }
        public Rect uvRect { get => m_UVRect; set { m_UVRect = value; SetVerticesDirty(); } }
        public override Texture mainTexture => m_Texture;
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] int m_FontSize = 14;
        [SerializeField] FontStyle m_FontStyle = FontStyle.Normal;
        [SerializeField] float m_LineSpacing = 1f;
        [SerializeField] TextAnchor m_Alignment = TextAnchor.UpperLeft;
        [SerializeField] bool m_AlignByGeometry;
        [SerializeField] bool m_RichText = true;
        [SerializeField] bool m_BestFit;
        [SerializeField] int m_MinSize = 10;
        [SerializeField] int m_MaxSize = 40;
        [SerializeField] HorizontalWrapMode m_HorizontalOverflow = HorizontalWrapMode.Wrap;
        [SerializeField] VerticalWrapMode m_VerticalOverflow = VerticalWrapMode.Truncate;

        public virtual string text
        {
            get => m_Text;
            set { value ??= string.Empty; if (m_Text == value) return; m_Text = value; SetVerticesDirty(); SetLayoutDirty(); }
        }
        public int fontSize { get => m_FontSize; set { if (m_FontSize == value) return; m_FontSize = value; SetVerticesDirty(); SetLayoutDirty(); } }
        public FontStyle fontStyle { get => m_FontStyle; set { m_FontStyle = value; SetVerticesDirty(); SetLayoutDirty(); } }
        public float lineSpacing { get => m_LineSpacing; set { if (m_LineSpacing == value) return; m_LineSpacing = value; SetVerticesDirty(); SetLayoutDirty(); } }
        public TextAnchor alignment { get => m_Alignment; set { m_Alignment = value; SetVerticesDirty(); } }
        public bool alignByGeometry { get => m_AlignByGeometry; set => m_AlignByGeometry = value; }
        public bool supportRichText { get => m_RichText; set { m_RichText = value; SetVerticesDirty(); SetLayoutDirty(); } }
        public bool resizeTextForBestFit { get => m_BestFit; set { m_BestFit = value; SetVerticesDirty(); SetLayoutDirty(); } }
        public int resizeTextMinSize { get => m_MinSize; set { m_MinSize = value; SetVerticesDirty(); SetLayoutDirty(); } }
        public int resizeTextMaxSize { get => m_MaxSize; set { m_MaxSize = value; SetVerticesDirty(); SetLayoutDirty(); } }
        public HorizontalWrapMode horizontalOverflow { get => m_HorizontalOverflow; set { m_HorizontalOverflow = value; SetVerticesDirty(); SetLayoutDirty(); } }
        public VerticalWrapMode verticalOverflow { get => m_VerticalOverflow; set { m_VerticalOverflow = value; SetVerticesDirty(); SetLayoutDirty(); } }

        // Plain size estimate headless: a glyph is half the font size wide, a line 1.15 font sizes tall.
        const float GlyphWidth = 0.5f, LineHeight = 1.15f;
        static readonly Regex s_Tags = new Regex("<[^>]*>");
        string[] Lines() => (m_RichText ? s_Tags.Replace(m_Text, "") : m_Text).Split('\n');

        public virtual float preferredWidth
        {
            get { float w = 0; foreach (var l in Lines()) w = Mathf.Max(w, l.Length * m_FontSize * GlyphWidth); return w; }
        }
        public virtual float preferredHeight
        {
            get
            {
                float width = rectTransform != null ? rectTransform.rect.width : 0f;
                // Wraps by character count here; Unity's text generator breaks lines at word
                // boundaries.
                int perLine = m_HorizontalOverflow == HorizontalWrapMode.Wrap && width > 0 ? Mathf.Max(1, (int)(width / (m_FontSize * GlyphWidth))) : int.MaxValue;
                int lines = 0;
                foreach (var l in Lines()) lines += l.Length == 0 ? 1 : (l.Length + perLine - 1) / perLine;
                return lines * m_FontSize * LineHeight * m_LineSpacing;
            }
        }
    }

    public class Mask : UIBehaviour, IMaterialModifier
    {
        [SerializeField] bool m_ShowMaskGraphic = true;
        Material m_MaskMaterial, m_MaskBase;
        public bool showMaskGraphic { get => m_ShowMaskGraphic; set { if (m_ShowMaskGraphic == value) return; m_ShowMaskGraphic = value; graphic?.SetMaterialDirty(); } }
        public RectTransform rectTransform => transform as RectTransform;
        public Graphic graphic => GetComponent<Graphic>();
        public virtual bool MaskEnabled() => IsActive() && graphic != null;

        // The mask's own graphic writes the stencil (and shows only when showMaskGraphic is set).
        public virtual Material GetModifiedMaterial(Material baseMaterial)
        {
            if (!MaskEnabled() || baseMaterial == null) return baseMaterial;
            if (m_MaskMaterial == null || m_MaskBase != baseMaterial)
                m_MaskMaterial = new Material(m_MaskBase = baseMaterial) { name = baseMaterial.name + " (Mask)" };
            // Only stencil operation and color mask are set, whatever the nesting; Unity also sets
            // the stencil reference and comparison by mask depth and gives the CanvasRenderer a
            // pop material that restores the stencil afterwards.
            m_MaskMaterial.SetFloat("_StencilOp", 2f);
            m_MaskMaterial.SetFloat("_ColorMask", m_ShowMaskGraphic ? 15f : 0f);
            return m_MaskMaterial;
        }

        protected override void OnEnable() { base.OnEnable(); DirtyChildren(); }
        protected override void OnDisable() { base.OnDisable(); DirtyChildren(); }
        void DirtyChildren() { foreach (var g in GetComponentsInChildren<Graphic>()) g.SetMaterialDirty(); }
    }

    // Clips children to its rect; headless nothing is drawn, so it only marks the clipping area.
    public class RectMask2D : UIBehaviour
    {
        public RectTransform rectTransform => transform as RectTransform;
        /// <summary>
        /// The local rect, not converted into the canvas's space as in Unity.
        /// </summary>
        public Rect canvasRect => rectTransform != null ? rectTransform.rect : default;
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
        protected Graphic graphic => GetComponent<Graphic>();
        protected override void OnEnable() { base.OnEnable(); graphic?.SetVerticesDirty(); }
        protected override void OnDisable() { graphic?.SetVerticesDirty(); base.OnDisable(); }
    }

    public class Shadow : BaseMeshEffect
    {
        [SerializeField] Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        [SerializeField] Vector2 m_EffectDistance = new Vector2(1f, -1f);
        [SerializeField] bool m_UseGraphicAlpha = true;
        public Color effectColor { get => m_EffectColor; set { m_EffectColor = value; graphic?.SetVerticesDirty(); } }
        public Vector2 effectDistance { get => m_EffectDistance; set { m_EffectDistance = value; graphic?.SetVerticesDirty(); } }
        public bool useGraphicAlpha { get => m_UseGraphicAlpha; set { m_UseGraphicAlpha = value; graphic?.SetVerticesDirty(); } }
    }

    /// <summary>
    /// Same as Shadow here; Unity's Outline draws the effect at four offsets.
    /// </summary>
    public class Outline : Shadow { }
}
