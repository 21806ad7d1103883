// Stand-in for Unity's UI auto layout (LayoutElement, Horizontal/Vertical/Grid layout groups, ContentSizeFitter, LayoutRebuilder, RectOffset): headless; plain stacking of children by their preferred sizes.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>
    /// Setting a layout property marks the outermost chain of layout groups above it for a later
    /// rebuild. Layout groups and size fitters also lay themselves out again in every LateUpdate.
    /// </summary>
    [Serializable]
    public class RectOffset
    {
        [SerializeField] int m_Left, m_Right, m_Top, m_Bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { m_Left = left; m_Right = right; m_Top = top; m_Bottom = bottom; }
        public int left { get => m_Left; set => m_Left = value; }
        public int right { get => m_Right; set => m_Right = value; }
        public int top { get => m_Top; set => m_Top = value; }
        public int bottom { get => m_Bottom; set => m_Bottom = value; }
        public int horizontal => m_Left + m_Right;
        public int vertical => m_Top + m_Bottom;
        public Rect Add(Rect rect) => new Rect(rect.x - m_Left, rect.y - m_Bottom, rect.width + horizontal, rect.height + vertical);
        public Rect Remove(Rect rect) => new Rect(rect.x + m_Left, rect.y + m_Bottom, rect.width - horizontal, rect.height - vertical);
        public override string ToString() => $"RectOffset (l:{m_Left} r:{m_Right} t:{m_Top} b:{m_Bottom})";
    }
}

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        [SerializeField] bool m_IgnoreLayout;
        [SerializeField] float m_MinWidth = -1, m_MinHeight = -1, m_PreferredWidth = -1, m_PreferredHeight = -1, m_FlexibleWidth = -1, m_FlexibleHeight = -1;
        [SerializeField] int m_LayoutPriority = 1;

        public bool ignoreLayout { get => m_IgnoreLayout; set { m_IgnoreLayout = value; SetDirty(); } }
        public float minWidth { get => m_MinWidth; set { m_MinWidth = value; SetDirty(); } }
        public float minHeight { get => m_MinHeight; set { m_MinHeight = value; SetDirty(); } }
        public float preferredWidth { get => m_PreferredWidth; set { m_PreferredWidth = value; SetDirty(); } }
        public float preferredHeight { get => m_PreferredHeight; set { m_PreferredHeight = value; SetDirty(); } }
        public float flexibleWidth { get => m_FlexibleWidth; set { m_FlexibleWidth = value; SetDirty(); } }
        public float flexibleHeight { get => m_FlexibleHeight; set { m_FlexibleHeight = value; SetDirty(); } }
        public int layoutPriority { get => m_LayoutPriority; set { m_LayoutPriority = value; SetDirty(); } }
        void SetDirty() { if (IsActive() && transform is RectTransform rt) LayoutRebuilder.MarkLayoutForRebuild(rt); }
    }

    public static class LayoutUtility
    {
        // Preferred size along an axis: a LayoutElement's preferred (or min) size, else a layout group's or text's own, else the current size.
        public static float GetPreferredSize(RectTransform rect, int axis)
        {
            // When no active LayoutElement sets a size, this stub falls back to a layout group,
            // then to Text, then to the rect's current size, and it ignores layoutPriority. Unity
            // uses the element with the highest priority and gives 0 when nothing sets a size.
            float v = -1;
            foreach (var le in rect.GetComponents<LayoutElement>())
                if (le.isActiveAndEnabled)
                    v = Mathf.Max(v, axis == 0 ? Mathf.Max(le.minWidth, le.preferredWidth) : Mathf.Max(le.minHeight, le.preferredHeight));
            if (v >= 0) return v;
            var g = rect.GetComponent<LayoutGroup>();
            if (g != null && g.isActiveAndEnabled) return g.GetPreferredSize(axis);
            var t = rect.GetComponent<Text>();
            if (t != null && t.isActiveAndEnabled) return axis == 0 ? t.preferredWidth : t.preferredHeight;
            return axis == 0 ? rect.rect.width : rect.rect.height;
        }
        public static float GetPreferredWidth(RectTransform rect) => GetPreferredSize(rect, 0);
        public static float GetPreferredHeight(RectTransform rect) => GetPreferredSize(rect, 1);
        public static float GetFlexibleSize(RectTransform rect, int axis)
        {
            float v = 0;
            foreach (var le in rect.GetComponents<LayoutElement>())
                if (le.isActiveAndEnabled) v = Mathf.Max(v, axis == 0 ? le.flexibleWidth : le.flexibleHeight);
            return v;
        }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        public RectOffset padding { get => m_Padding; set { m_Padding = value; SetDirty(); } }
        public TextAnchor childAlignment { get => m_ChildAlignment; set { m_ChildAlignment = value; SetDirty(); } }
        public RectTransform rectTransform => transform as RectTransform;

        // Active children that take part in the layout.
        protected List<RectTransform> rectChildren
        {
            get
            {
                var list = new List<RectTransform>();
                for (int i = 0; i < transform.childCount; i++)
                {
                    if (!(transform.GetChild(i) is RectTransform c) || !c.gameObject.activeInHierarchy) continue;
                    if (c.GetComponents<LayoutElement>().Any(le => le.isActiveAndEnabled && le.ignoreLayout)) continue;
                    list.Add(c);
                }
                return list;
            }
        }

        public abstract float GetPreferredSize(int axis);
        public abstract void SetLayout();

        protected float AlignFraction(int axis) => axis == 0 ? (int)m_ChildAlignment % 3 * 0.5f : (int)m_ChildAlignment / 3 * 0.5f;

        // Places a child with its top-left corner at `pos` from the parent's top-left corner, `size` long along the axis.
        protected static void SetChildAlongAxis(RectTransform child, int axis, float pos, float size)
        {
            if (child == null) return;
            Vector2 amin = child.anchorMin, amax = child.anchorMax;
            if (axis == 0) { amin.x = amax.x = 0f; } else { amin.y = amax.y = 1f; }
            child.anchorMin = amin; child.anchorMax = amax;
            var sd = child.sizeDelta; sd[axis] = size; child.sizeDelta = sd;
            var ap = child.anchoredPosition;
            ap[axis] = axis == 0 ? pos + size * child.pivot.x : -pos - size * (1f - child.pivot.y);
            child.anchoredPosition = ap;
        }

        protected void SetDirty() { if (IsActive() && rectTransform != null) LayoutRebuilder.MarkLayoutForRebuild(rectTransform); }
        protected override void OnEnable() { base.OnEnable(); SetDirty(); }
        /// <summary>
        /// This stub lays the group out again in every LateUpdate. Unity lays groups out only in
        /// canvas rebuilds after they are marked dirty.
        /// </summary>
        protected virtual void LateUpdate() => SetLayout();
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        [SerializeField] protected bool m_ChildForceExpandWidth = true, m_ChildForceExpandHeight = true;
        [SerializeField] protected bool m_ChildControlWidth = true, m_ChildControlHeight = true;
        [SerializeField] protected bool m_ReverseArrangement;

        public float spacing { get => m_Spacing; set { m_Spacing = value; SetDirty(); } }
        public bool childForceExpandWidth { get => m_ChildForceExpandWidth; set { m_ChildForceExpandWidth = value; SetDirty(); } }
        public bool childForceExpandHeight { get => m_ChildForceExpandHeight; set { m_ChildForceExpandHeight = value; SetDirty(); } }
        public bool childControlWidth { get => m_ChildControlWidth; set { m_ChildControlWidth = value; SetDirty(); } }
        public bool childControlHeight { get => m_ChildControlHeight; set { m_ChildControlHeight = value; SetDirty(); } }
        public bool reverseArrangement { get => m_ReverseArrangement; set { m_ReverseArrangement = value; SetDirty(); } }

        protected abstract bool isVertical { get; }
        bool Control(int axis) => axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
        bool Expand(int axis) => axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
        float Size(RectTransform c, int axis) => Control(axis) ? LayoutUtility.GetPreferredSize(c, axis) : (axis == 0 ? c.rect.width : c.rect.height);
        float Pad(int axis) => axis == 0 ? m_Padding.horizontal : m_Padding.vertical;

        public override float GetPreferredSize(int axis)
        {
            var kids = rectChildren;
            bool along = (axis == 1) == isVertical;
            float total = 0;
            foreach (var c in kids) total = along ? total + Size(c, axis) : Mathf.Max(total, Size(c, axis));
            if (along && kids.Count > 1) total += m_Spacing * (kids.Count - 1);
            return total + Pad(axis);
        }

        public override void SetLayout()
        {
            var rt = rectTransform;
            if (rt == null) return;
            var kids = rectChildren;
            if (m_ReverseArrangement) kids.Reverse();
            int main = isVertical ? 1 : 0, cross = 1 - main;
            float avail = (main == 0 ? rt.rect.width : rt.rect.height) - Pad(main);
            float availCross = (cross == 0 ? rt.rect.width : rt.rect.height) - Pad(cross);
            var sizes = kids.Select(c => Size(c, main)).ToList();
            float used = sizes.Sum() + (kids.Count > 1 ? m_Spacing * (kids.Count - 1) : 0);
            float extra = avail - used;
            // When space is short, children keep their full sizes here and overflow the group.
            // Unity shrinks them toward their minimum sizes.
            if (extra > 0 && Control(main))
            {
                var flex = kids.Select(c => Expand(main) ? Mathf.Max(1f, LayoutUtility.GetFlexibleSize(c, main)) : LayoutUtility.GetFlexibleSize(c, main)).ToList();
                float sum = flex.Sum();
                if (sum > 0) { for (int i = 0; i < kids.Count; i++) sizes[i] += extra * flex[i] / sum; extra = 0; }
            }
            float pos = (main == 0 ? m_Padding.left : m_Padding.top) + (extra > 0 ? extra * AlignFraction(main) : 0);
            for (int i = 0; i < kids.Count; i++)
            {
                var c = kids[i];
                float cs = Control(cross) ? (Expand(cross) ? availCross : Mathf.Min(availCross, LayoutUtility.GetPreferredSize(c, cross))) : (cross == 0 ? c.rect.width : c.rect.height);
                float cp = (cross == 0 ? m_Padding.left : m_Padding.top) + (availCross - cs) * AlignFraction(cross);
                SetChildAlongAxis(c, main, pos, sizes[i]);
                SetChildAlongAxis(c, cross, cp, cs);
                pos += sizes[i] + m_Spacing;
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { protected override bool isVertical => false; }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { protected override bool isVertical => true; }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft = 0, UpperRight = 1, LowerLeft = 2, LowerRight = 3 }
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

        [SerializeField] protected Corner m_StartCorner = Corner.UpperLeft;
        [SerializeField] protected Axis m_StartAxis = Axis.Horizontal;
        [SerializeField] protected Vector2 m_CellSize = new Vector2(100, 100);
        [SerializeField] protected Vector2 m_Spacing = Vector2.zero;
        [SerializeField] protected Constraint m_Constraint = Constraint.Flexible;
        [SerializeField] protected int m_ConstraintCount = 2;

        public Corner startCorner { get => m_StartCorner; set { m_StartCorner = value; SetDirty(); } }
        public Axis startAxis { get => m_StartAxis; set { m_StartAxis = value; SetDirty(); } }
        public Vector2 cellSize { get => m_CellSize; set { m_CellSize = value; SetDirty(); } }
        public Vector2 spacing { get => m_Spacing; set { m_Spacing = value; SetDirty(); } }
        public Constraint constraint { get => m_Constraint; set { m_Constraint = value; SetDirty(); } }
        public int constraintCount { get => m_ConstraintCount; set { m_ConstraintCount = Mathf.Max(1, value); SetDirty(); } }

        // Columns and rows for n cells: fixed by the constraint, else as many columns as fit the width.
        void Grid(int n, out int cols, out int rows)
        {
            int k = Mathf.Max(1, m_ConstraintCount);
            if (m_Constraint == Constraint.FixedColumnCount) { cols = k; rows = Mathf.Max(1, (n + k - 1) / k); return; }
            if (m_Constraint == Constraint.FixedRowCount) { rows = k; cols = Mathf.Max(1, (n + k - 1) / k); return; }
            float w = rectTransform != null ? rectTransform.rect.width - m_Padding.horizontal : 0;
            cols = Mathf.Max(1, Mathf.FloorToInt((w + m_Spacing.x + 0.001f) / (m_CellSize.x + m_Spacing.x)));
            if (m_StartAxis == Axis.Vertical) { rows = Mathf.Max(1, Mathf.FloorToInt((rectTransform.rect.height - m_Padding.vertical + m_Spacing.y + 0.001f) / (m_CellSize.y + m_Spacing.y))); cols = Mathf.Max(1, (n + rows - 1) / rows); }
            else rows = Mathf.Max(1, (n + cols - 1) / cols);
        }

        public override float GetPreferredSize(int axis)
        {
            Grid(rectChildren.Count, out int cols, out int rows);
            int cnt = axis == 0 ? cols : rows;
            // With a Flexible constraint, the column count here follows the current width. Unity's
            // preferred width for that case uses the ceiling of the square root of the child count
            // as its column count.
            return (axis == 0 ? m_Padding.horizontal : m_Padding.vertical) + cnt * m_CellSize[axis] + Mathf.Max(0, cnt - 1) * m_Spacing[axis];
        }

        public override void SetLayout()
        {
            var rt = rectTransform;
            if (rt == null) return;
            var kids = rectChildren;
            Grid(kids.Count, out int cols, out int rows);
            int usedCols = m_StartAxis == Axis.Horizontal ? Mathf.Min(cols, kids.Count) : Mathf.Max(1, (kids.Count + rows - 1) / rows);
            int usedRows = m_StartAxis == Axis.Horizontal ? Mathf.Max(1, (kids.Count + cols - 1) / cols) : Mathf.Min(rows, kids.Count);
            float w = usedCols * m_CellSize.x + Mathf.Max(0, usedCols - 1) * m_Spacing.x;
            float h = usedRows * m_CellSize.y + Mathf.Max(0, usedRows - 1) * m_Spacing.y;
            float x0 = m_Padding.left + (rt.rect.width - m_Padding.horizontal - w) * AlignFraction(0);
            float y0 = m_Padding.top + (rt.rect.height - m_Padding.vertical - h) * AlignFraction(1);
            for (int i = 0; i < kids.Count; i++)
            {
                int x = m_StartAxis == Axis.Horizontal ? i % cols : i / rows;
                int y = m_StartAxis == Axis.Horizontal ? i / cols : i % rows;
                if ((int)m_StartCorner % 2 == 1) x = usedCols - 1 - x;
                if ((int)m_StartCorner / 2 == 1) y = usedRows - 1 - y;
                SetChildAlongAxis(kids[i], 0, x0 + x * (m_CellSize.x + m_Spacing.x), m_CellSize.x);
                SetChildAlongAxis(kids[i], 1, y0 + y * (m_CellSize.y + m_Spacing.y), m_CellSize.y);
            }
        }
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        [SerializeField] protected FitMode m_HorizontalFit = FitMode.Unconstrained;
        [SerializeField] protected FitMode m_VerticalFit = FitMode.Unconstrained;
        /// <summary>
        /// These setters do not mark the layout for rebuild, unlike Unity's.
        /// </summary>
        public FitMode horizontalFit { get => m_HorizontalFit; set => m_HorizontalFit = value; }
        public FitMode verticalFit { get => m_VerticalFit; set => m_VerticalFit = value; }

        // Sizes its own rect to the preferred size of its content on the fitted axes.
        public virtual void SetLayout()
        {
            if (!(transform is RectTransform rt)) return;
            for (int axis = 0; axis < 2; axis++)
            {
                // MinSize is fitted to the preferred size here, where Unity uses the minimum size.
                // Only a layout group or Text is consulted.
                var fit = axis == 0 ? m_HorizontalFit : m_VerticalFit;
                if (fit == FitMode.Unconstrained) continue;
                float size;
                var g = GetComponent<LayoutGroup>();
                if (g != null && g.isActiveAndEnabled) size = g.GetPreferredSize(axis);
                else { var t = GetComponent<Text>(); if (t == null) continue; size = axis == 0 ? t.preferredWidth : t.preferredHeight; }
                rt.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, size);
            }
        }
        protected virtual void LateUpdate() => SetLayout();
    }

    public static class LayoutRebuilder
    {
        static readonly HashSet<RectTransform> s_Marked = new HashSet<RectTransform>();

        // The nearest layout root above (the outermost of a chain of layout groups) is laid out at the next canvas update.
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            if (rect == null) return;
            var root = rect;
            for (var t = rect.parent as RectTransform; t != null && t.GetComponent<LayoutGroup>() != null; t = t.parent as RectTransform) root = t;
            if (s_Marked.Count > 256) s_Marked.RemoveWhere(r => r == null);
            s_Marked.Add(root);
        }

        // Children's own sizes first (deepest first), then every group places its children from the top down.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            var fitters = layoutRoot.GetComponentsInChildren<ContentSizeFitter>().Where(f => f.isActiveAndEnabled).ToList();
            var groups = layoutRoot.GetComponentsInChildren<LayoutGroup>().Where(g => g.isActiveAndEnabled).ToList();
            // Each group is laid out once for both axes here. Unity sets all horizontal layout
            // before any vertical layout.
            for (int i = fitters.Count - 1; i >= 0; i--) fitters[i].SetLayout();
            foreach (var g in groups) g.SetLayout();
        }

        internal static void RebuildMarked()
        {
            var marked = s_Marked.ToList();
            s_Marked.Clear();
            foreach (var rt in marked) if (rt != null) ForceRebuildLayoutImmediate(rt);
        }
    }
}
