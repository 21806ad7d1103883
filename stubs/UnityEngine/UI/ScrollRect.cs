// Stand-in for Unity's UI ScrollRect: headless; moves its content by drags and inertia, keeps it inside the viewport, reports normalized positions.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Moves its content with left-button drags, scroll input and decaying velocity, keeps it
    /// inside the view unless movement is Unrestricted, and reports normalized positions through
    /// onValueChanged.
    /// </summary>
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] RectTransform m_Content;
        [SerializeField] bool m_Horizontal = true;
        [SerializeField] bool m_Vertical = true;
        [SerializeField] MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] float m_Elasticity = 0.1f;
        [SerializeField] bool m_Inertia = true;
        [SerializeField] float m_DecelerationRate = 0.135f;
        [SerializeField] float m_ScrollSensitivity = 1f;
        [SerializeField] RectTransform m_Viewport;
        [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        Vector2 m_Velocity, m_PointerStart, m_ContentStart, m_PrevPosition;
        bool m_Dragging, m_HasPrev;

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public bool vertical { get => m_Vertical; set => m_Vertical = value; }
        public MovementType movementType { get => m_MovementType; set => m_MovementType = value; }
        public float elasticity { get => m_Elasticity; set => m_Elasticity = value; }
        public bool inertia { get => m_Inertia; set => m_Inertia = value; }
        public float decelerationRate { get => m_DecelerationRate; set => m_DecelerationRate = value; }
        public float scrollSensitivity { get => m_ScrollSensitivity; set => m_ScrollSensitivity = value; }
        public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public Vector2 velocity { get => m_Velocity; set => m_Velocity = value; }
        protected RectTransform viewRect => m_Viewport != null ? m_Viewport : transform as RectTransform;

        public void StopMovement() => m_Velocity = Vector2.zero;

        // Content corners in the view's local space.
        void Bounds(out Vector2 viewMin, out Vector2 viewMax, out Vector2 min, out Vector2 max)
        {
            var vr = viewRect.rect;
            viewMin = vr.min; viewMax = vr.max;
            var cr = m_Content.rect;
            Vector3 a = viewRect.InverseTransformPoint(m_Content.TransformPoint(new Vector3(cr.xMin, cr.yMin, 0f)));
            Vector3 b = viewRect.InverseTransformPoint(m_Content.TransformPoint(new Vector3(cr.xMax, cr.yMax, 0f)));
            min = new Vector2(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y));
            max = new Vector2(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y));
        }

        // 0 shows the content's left/bottom end, 1 its right/top end.
        float GetNormalized(int axis)
        {
            if (m_Content == null || viewRect == null) return 0f;
            Bounds(out var vMin, out var vMax, out var min, out var max);
            float hidden = (max[axis] - min[axis]) - (vMax[axis] - vMin[axis]);
            if (hidden <= 0f) return vMin[axis] > min[axis] ? 1f : 0f;
            return (vMin[axis] - min[axis]) / hidden;
        }

        void SetNormalized(float value, int axis)
        {
            if (m_Content == null || viewRect == null) return;
            Bounds(out var vMin, out var vMax, out var min, out var max);
            float hidden = (max[axis] - min[axis]) - (vMax[axis] - vMin[axis]);
            float delta = (vMin[axis] - value * hidden) - min[axis];
            if (Mathf.Abs(delta) < 0.01f) return;
            var p = m_Content.anchoredPosition;
            p[axis] += delta;
            m_Content.anchoredPosition = p;
            m_Velocity[axis] = 0f;
        }

        public float horizontalNormalizedPosition { get => GetNormalized(0); set => SetNormalized(value, 0); }
        public float verticalNormalizedPosition { get => GetNormalized(1); set => SetNormalized(value, 1); }
        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set { SetNormalized(value.x, 0); SetNormalized(value.y, 1); }
        }

        // How far the content must move so it covers the view (content smaller than the view stays around its pivot).
        Vector2 Offset(Vector2 delta)
        {
            var off = Vector2.zero;
            // Elastic acts like Clamped here and elasticity is never read: content is pushed back
            // inside the view at once, where Unity lets it overshoot and springs it back.
            if (m_MovementType == MovementType.Unrestricted) return off;
            Bounds(out var vMin, out var vMax, out var min, out var max);
            for (int i = 0; i < 2; i++)
            {
                if (i == 0 ? !m_Horizontal : !m_Vertical) continue;
                float lo = min[i] + delta[i], hi = max[i] + delta[i];
                float excess = (vMax[i] - vMin[i]) - (hi - lo);
                if (excess > 0f) { float piv = m_Content.pivot[i]; lo -= excess * piv; hi += excess * (1f - piv); }
                if (lo > vMin[i]) off[i] = vMin[i] - lo;
                else if (hi < vMax[i]) off[i] = vMax[i] - hi;
            }
            return off;
        }

        void MoveContent(Vector2 to)
        {
            var cur = m_Content.anchoredPosition;
            if (!m_Horizontal) to.x = cur.x;
            if (!m_Vertical) to.y = cur.y;
            to += Offset(to - cur);
            if (to != cur) m_Content.anchoredPosition = to;
        }

        float CanvasScale { get { var c = GetComponentInParent<Canvas>(); return c != null ? c.rootCanvas.scaleFactor : 1f; } }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) m_Velocity = Vector2.zero; }
        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
            m_PointerStart = eventData.position;
            m_ContentStart = m_Content.anchoredPosition;
            m_Dragging = true;
        }
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
            // Divides the screen delta by the root canvas scale factor. Unity converts pointer
            // positions into the view's local space through the press event camera.
            MoveContent(m_ContentStart + (eventData.position - m_PointerStart) / CanvasScale);
        }
        public virtual void OnEndDrag(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) m_Dragging = false; }
        public virtual void OnScroll(PointerEventData eventData)
        {
            if (!IsActive() || m_Content == null) return;
            var d = eventData.scrollDelta;
            d.y = -d.y;
            if (m_Vertical && !m_Horizontal) { if (Mathf.Abs(d.x) > Mathf.Abs(d.y)) d.y = d.x; d.x = 0; }
            if (m_Horizontal && !m_Vertical) { if (Mathf.Abs(d.y) > Mathf.Abs(d.x)) d.x = d.y; d.y = 0; }
            MoveContent(m_Content.anchoredPosition + d * m_ScrollSensitivity);
        }

        // Carries on a released drag with decaying speed, tracks drag speed, and reports position changes.
        protected virtual void LateUpdate()
        {
            if (m_Content == null) return;
            // Uses scaled time, so a time scale of 0 stops inertia here. Unity's ScrollRect uses
            // unscaled time.
            float dt = Time.deltaTime;
            var pos = m_Content.anchoredPosition;
            if (dt > 0f)
            {
                if (m_Dragging && m_Inertia && m_HasPrev) m_Velocity = Vector2.Lerp(m_Velocity, (pos - m_PrevPosition) / dt, dt * 10f);
                else if (!m_Dragging && m_Velocity != Vector2.zero)
                {
                    if (!m_Inertia) m_Velocity = Vector2.zero;
                    else
                    {
                        m_Velocity *= Mathf.Pow(m_DecelerationRate, dt);
                        if (Mathf.Abs(m_Velocity.x) < 1f) m_Velocity.x = 0f;
                        if (Mathf.Abs(m_Velocity.y) < 1f) m_Velocity.y = 0f;
                        MoveContent(pos + m_Velocity * dt);
                        if (Offset(Vector2.zero) != Vector2.zero || m_Content.anchoredPosition == pos) m_Velocity = Vector2.zero;
                    }
                }
            }
            pos = m_Content.anchoredPosition;
            if (m_HasPrev && pos != m_PrevPosition) m_OnValueChanged.Invoke(normalizedPosition);
            m_PrevPosition = pos;
            m_HasPrev = true;
        }

        protected override void OnDisable() { m_Dragging = false; m_Velocity = Vector2.zero; base.OnDisable(); }
    }
}
