// Stand-in for Unity's Canvas, CanvasGroup, CanvasRenderer and CanvasScaler: headless; keeps settings, sizes screen-space root canvases to the screen, draws nothing.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public sealed class Canvas : Behaviour
    {
        RenderMode m_RenderMode;
        float m_ScaleFactor = 1f;

        public RenderMode renderMode { get => m_RenderMode; set { m_RenderMode = value; UpdateRootRect(); } }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public bool overrideSorting { get; set; }
        public bool pixelPerfect { get; set; }
        public float planeDistance { get; set; } = 100f;
        public Camera worldCamera { get; set; }
        public float referencePixelsPerUnit { get; set; } = 100f;
        public float scaleFactor { get => m_ScaleFactor; set { m_ScaleFactor = value > 0f ? value : 1f; UpdateRootRect(); } }
        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (var t = transform.parent; t != null; t = t.parent) { var c = t.GetComponent<Canvas>(); if (c != null) root = c; }
                return root;
            }
        }

        public static event Action willRenderCanvases;
        public static Material GetDefaultCanvasMaterial() => UI.Graphic.defaultGraphicMaterial;

        // Sizes root screen-space canvases to the screen, lays out what was marked for rebuild, then tells the listeners.
        public static void ForceUpdateCanvases()
        {
            foreach (var c in FindObjectsOfType<Canvas>()) c.UpdateRootRect();
            UI.LayoutRebuilder.RebuildMarked();
            willRenderCanvases?.Invoke();
        }

        // A screen-space root canvas covers the screen: its rect is the screen size divided by the scale factor.
        internal void UpdateRootRect()
        {
            if (m_RenderMode == RenderMode.WorldSpace || !(transform is RectTransform rt) || !isRootCanvas) return;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(Screen.width / m_ScaleFactor, Screen.height / m_ScaleFactor);
            rt.localScale = new Vector3(m_ScaleFactor, m_ScaleFactor, m_ScaleFactor);
            if (m_RenderMode == RenderMode.ScreenSpaceOverlay) rt.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public sealed class CanvasRenderer : Component
    {
        Material[] m_Materials = Array.Empty<Material>();
        Color m_Color = Color.white;

        public Mesh mesh { get; private set; }
        public Texture texture { get; private set; }
        public bool cull { get; set; }
        public bool cullTransparentMesh { get; set; }
        /// <summary>
        /// Fixed at false here, unlike Unity, which reports true after a change that invalidates
        /// the renderer's generated geometry positions.
        /// </summary>
        public bool hasMoved => false;
        /// <summary>
        /// Fixed at -1 here, unlike Unity, which gives the renderer's depth relative to its root
        /// canvas.
        /// </summary>
        public int absoluteDepth => -1;

        public int materialCount
        {
            get => m_Materials.Length;
            set => Array.Resize(ref m_Materials, Math.Max(0, value));
        }

        public void SetMesh(Mesh mesh) => this.mesh = mesh;
        public Mesh GetMesh() => mesh;
        public void SetMaterial(Material material, int index)
        {
            if (index >= m_Materials.Length) materialCount = index + 1;
            m_Materials[index] = material;
        }
        public void SetMaterial(Material material, Texture texture) { SetMaterial(material, 0); SetTexture(texture); }
        public Material GetMaterial() => GetMaterial(0);
        public Material GetMaterial(int index) => index >= 0 && index < m_Materials.Length ? m_Materials[index] : null;
        public void SetTexture(Texture texture) => this.texture = texture;
        public void SetColor(Color color) => m_Color = color;
        public Color GetColor() => m_Color;
        public void SetAlpha(float alpha) => m_Color.a = alpha;
        public float GetAlpha() => m_Color.a;

        // Alpha the renderer shows: its own alpha times that of the CanvasGroups above it (up to one that ignores its parents).
        public float GetInheritedAlpha()
        {
            float a = m_Color.a;
            for (var t = transform; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (var g in t.GetComponents<CanvasGroup>())
                    if (g.enabled) { a *= g.alpha; stop |= g.ignoreParentGroups; }
                if (stop) break;
            }
            return a;
        }

        // Removes the geometry; the renderer then draws nothing until a mesh is set again.
        public void Clear() { mesh = null; }
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }
        public enum Unit { Centimeters, Millimeters, Inches, Points, Picas }

        [SerializeField] ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] float m_ReferencePixelsPerUnit = 100;
        [SerializeField] float m_ScaleFactor = 1;
        [SerializeField] Vector2 m_ReferenceResolution = new Vector2(800, 600);
        [SerializeField] ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        [Range(0, 1)] [SerializeField] float m_MatchWidthOrHeight = 0;
        [SerializeField] Unit m_PhysicalUnit = Unit.Points;
        [SerializeField] float m_FallbackScreenDPI = 96;
        [SerializeField] float m_DefaultSpriteDPI = 96;

        public ScaleMode uiScaleMode { get => m_UiScaleMode; set => m_UiScaleMode = value; }
        public float referencePixelsPerUnit { get => m_ReferencePixelsPerUnit; set => m_ReferencePixelsPerUnit = value; }
        public float scaleFactor { get => m_ScaleFactor; set => m_ScaleFactor = Mathf.Max(0.01f, value); }
        public Vector2 referenceResolution { get => m_ReferenceResolution; set => m_ReferenceResolution = value; }
        public ScreenMatchMode screenMatchMode { get => m_ScreenMatchMode; set => m_ScreenMatchMode = value; }
        public float matchWidthOrHeight { get => m_MatchWidthOrHeight; set => m_MatchWidthOrHeight = value; }
        public Unit physicalUnit { get => m_PhysicalUnit; set => m_PhysicalUnit = value; }
        public float fallbackScreenDPI { get => m_FallbackScreenDPI; set => m_FallbackScreenDPI = value; }
        public float defaultSpriteDPI { get => m_DefaultSpriteDPI; set => m_DefaultSpriteDPI = value; }

        protected override void OnEnable() { base.OnEnable(); Handle(); }
        protected virtual void Update() => Handle();

        // Sets the root canvas's scale factor from the screen size and the chosen mode.
        protected virtual void Handle()
        {
            var canvas = GetComponent<Canvas>();
            if (canvas == null || !canvas.isRootCanvas || canvas.renderMode == RenderMode.WorldSpace) return;
            float scale = m_ScaleFactor;
            // For ConstantPhysicalSize, physicalUnit is ignored here, unlike Unity, which divides
            // the screen dpi (or the fallback when none is known) by the unit's dots per unit, 72
            // for points, and uses defaultSpriteDPI only to adjust referencePixelsPerUnit.
            if (m_UiScaleMode == ScaleMode.ScaleWithScreenSize && m_ReferenceResolution.x > 0 && m_ReferenceResolution.y > 0)
            {
                float sx = Screen.width / m_ReferenceResolution.x, sy = Screen.height / m_ReferenceResolution.y;
                scale = m_ScreenMatchMode == ScreenMatchMode.Expand ? Mathf.Min(sx, sy)
                      : m_ScreenMatchMode == ScreenMatchMode.Shrink ? Mathf.Max(sx, sy)
                      : Mathf.Pow(2f, Mathf.Lerp(MathF.Log2(sx), MathF.Log2(sy), m_MatchWidthOrHeight));
            }
            else if (m_UiScaleMode == ScaleMode.ConstantPhysicalSize)
            {
                // Headless there is no screen dpi: the fallback dpi stands for it; sprites authored at defaultSpriteDPI keep their physical size.
                scale = m_FallbackScreenDPI / Mathf.Max(1f, m_DefaultSpriteDPI);
            }
            if (scale > 0 && !Mathf.Approximately(canvas.scaleFactor, scale)) canvas.scaleFactor = scale;
            canvas.referencePixelsPerUnit = m_ReferencePixelsPerUnit;
        }
    }

    public class GraphicRaycaster : BaseRaycaster
    {
        public enum BlockingObjects { None = 0, TwoD = 1, ThreeD = 2, All = 3 }
        [SerializeField] bool m_IgnoreReversedGraphics = true;
        [SerializeField] BlockingObjects m_BlockingObjects = BlockingObjects.None;
        public bool ignoreReversedGraphics { get => m_IgnoreReversedGraphics; set => m_IgnoreReversedGraphics = value; }
        public BlockingObjects blockingObjects { get => m_BlockingObjects; set => m_BlockingObjects = value; }
        /// <summary>
        /// A ScreenSpaceCamera or WorldSpace canvas with no worldCamera gives null here, unlike
        /// Unity, where a WorldSpace canvas with no worldCamera falls back to Camera.main.
        /// </summary>
        public override Camera eventCamera { get { var c = GetComponent<Canvas>(); return c == null || c.renderMode == RenderMode.ScreenSpaceOverlay ? null : c.worldCamera; } }
    }
}
