// Stand-in for the TouchInput library's finger tracking (FingerInput in the global namespace, as the game uses
// it unqualified, and TouchInput.FingerTracker): computed for real from UnityEngine.Input touches, or from the
// left mouse button as one finger when there are no touches. Call FingerTracker.Update() once a frame; it raises
// down / drag / up / tap per finger and pinch for two fingers.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class FingerInput
{
    public int m_fingerId;
    public Vector2 m_screenPosition;
    public Vector2 m_startScreenPosition;
    public Vector2 m_deltaPosition;
    public float m_startTime;
    public float m_endTime = -1f;
    public bool m_isDown;
    public bool m_isDrag;
    public bool m_wasMultiTouch;
    public bool IsOverGui;

    public Vector2 totalDelta { get { return m_screenPosition - m_startScreenPosition; } }
    public float totalDeltaMagnitude { get { return totalDelta.magnitude; } }
    public float scaledTotalDeltaMagnitude { get { return totalDeltaMagnitude / TouchInput.FingerTracker.scalingFactor; } }
    public float duration { get { return (m_isDown ? Time.time : m_endTime) - m_startTime; } }
}

namespace TouchInput
{
    public static class FingerTracker
    {
        public const int MouseFingerId = -1;

        // Screen pixels per reference unit; distances named "scaled" are divided by it.
        public static float scalingFactor = 1f;
        // A finger that stays within this scaled distance and is lifted within tapMaxDuration seconds taps.
        public static float tapMaxDistance = 10f;
        public static float tapMaxDuration = 0.5f;

        public static event Action<FingerInput> onFingerDown;
        public static event Action<FingerInput> onFingerDrag;
        public static event Action<FingerInput> onFingerUp;
        public static event Action<FingerInput> onFingerTap;
        // Ratio of the two first fingers' distance now to their distance last frame, and their midpoint.
        public static event Action<float, Vector2> onPinch;

        static readonly List<FingerInput> s_fingers = new List<FingerInput>();
        static int s_lastFrame = -1;

        public static List<FingerInput> fingers { get { return s_fingers; } }

        public static void Update()
        {
            if (Time.frameCount == s_lastFrame)
                return;
            s_lastFrame = Time.frameCount;

            float pinchBefore = s_fingers.Count >= 2 ? Vector2.Distance(s_fingers[0].m_screenPosition, s_fingers[1].m_screenPosition) : 0f;
            int countBefore = s_fingers.Count;
            List<int> seen = new List<int>();

            if (Input.touchCount > 0)
            {
                for (int i = 0; i < Input.touchCount; i++)
                {
                    Touch t = Input.GetTouch(i);
                    seen.Add(t.fingerId);
                    FingerInput f = find(t.fingerId);
                    bool ending = t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled;
                    if (f == null)
                    {
                        if (ending && t.phase == TouchPhase.Canceled)
                            continue;
                        f = down(t.fingerId, t.position);
                    }
                    else
                        move(f, t.position);
                    if (ending)
                        up(f);
                }
            }
            else
            {
                FingerInput mouse = find(MouseFingerId);
                Vector2 pos = Input.mousePosition;
                bool held = Input.GetMouseButton(0);
                // A press and release within one frame still makes a (short) finger.
                if (mouse == null && (held || (Input.GetMouseButtonDown(0) && Input.GetMouseButtonUp(0))))
                    mouse = down(MouseFingerId, pos);
                else if (mouse != null)
                    move(mouse, pos);
                if (mouse != null)
                {
                    seen.Add(MouseFingerId);
                    if (!held)
                        up(mouse);
                }
            }

            // A finger that vanished from the input without an end phase is lifted where it was last seen.
            foreach (FingerInput f in s_fingers.ToArray())
                if (!seen.Contains(f.m_fingerId))
                    up(f);

            if (countBefore >= 2 && s_fingers.Count >= 2 && pinchBefore > 0f && onPinch != null)
            {
                Vector2 a = s_fingers[0].m_screenPosition, b = s_fingers[1].m_screenPosition;
                float now = Vector2.Distance(a, b);
                if (now != pinchBefore)
                    onPinch(now / pinchBefore, (a + b) * 0.5f);
            }
        }

        public static void Reset()
        {
            s_fingers.Clear();
            s_lastFrame = -1;
        }

        static FingerInput find(int id)
        {
            return s_fingers.Find(f => f.m_fingerId == id);
        }

        static FingerInput down(int id, Vector2 position)
        {
            FingerInput f = new FingerInput
            {
                m_fingerId = id,
                m_screenPosition = position,
                m_startScreenPosition = position,
                m_startTime = Time.time,
                m_isDown = true,
                IsOverGui = overGui(id)
            };
            s_fingers.Add(f);
            // Fingers that share the screen with another make a gesture, not taps.
            if (s_fingers.Count > 1)
                foreach (FingerInput other in s_fingers)
                    other.m_wasMultiTouch = true;
            if (onFingerDown != null)
                onFingerDown(f);
            return f;
        }

        static void move(FingerInput f, Vector2 position)
        {
            f.m_deltaPosition = position - f.m_screenPosition;
            f.m_screenPosition = position;
            if (f.m_deltaPosition == Vector2.zero)
                return;
            if (f.scaledTotalDeltaMagnitude > tapMaxDistance)
                f.m_isDrag = true;
            if (onFingerDrag != null)
                onFingerDrag(f);
        }

        static void up(FingerInput f)
        {
            s_fingers.Remove(f);
            f.m_isDown = false;
            f.m_endTime = Time.time;
            if (onFingerUp != null)
                onFingerUp(f);
            if (!f.m_isDrag && !f.m_wasMultiTouch && f.duration <= tapMaxDuration && onFingerTap != null)
                onFingerTap(f);
        }

        static bool overGui(int id)
        {
            EventSystem es = EventSystem.current;
            if (es == null)
                return false;
            return id == MouseFingerId ? es.IsPointerOverGameObject() : es.IsPointerOverGameObject(id);
        }
    }
}
