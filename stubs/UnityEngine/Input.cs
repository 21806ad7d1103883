// Stand-in for Unity's Input (with Touch, TouchPhase, KeyCode, Gyroscope): no device; it reports only what the host
// delivers through Input.SetTouches / SimulateMouse / SimulateKey. What the host delivers holds for the first frame
// (Time.frameCount) that reads it; after that "down"/"up" edges clear, Began/Moved touches turn Stationary and
// Ended/Canceled touches go away, as on a device.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    /// <summary>
    /// Only these three keys exist here. Unity's KeyCode covers the whole keyboard and the mouse
    /// and joystick buttons.
    /// </summary>
    public enum KeyCode { None = 0, Return = 13, KeypadEnter = 271 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    /// <summary>
    /// Nothing in this stub fills in gravity, and it is settable. Unity reports it read-only from
    /// the device.
    /// </summary>
    public class Gyroscope
    {
        public bool enabled { get; set; }
        public Vector3 gravity { get; set; }
    }

    public static class Input
    {
        static readonly object s_lock = new object();
        static int s_frame = int.MinValue;
        static bool s_fresh;
        static Touch[] s_touches = new Touch[0];
        static Vector3 s_mouse;
        static bool s_held, s_down, s_up;
        static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>(), s_keysDown = new HashSet<KeyCode>();
        static readonly Gyroscope s_gyro = new Gyroscope();

        // Ages what an earlier frame has already seen.
        static void Sync()
        {
            int f = Time.frameCount;
            if (s_fresh) { s_fresh = false; s_frame = f; return; }
            if (f == s_frame) return;
            s_frame = f;
            s_down = s_up = false;
            s_keysDown.Clear();
            s_touches = s_touches.Where(t => t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled)
                .Select(t => { t.phase = TouchPhase.Stationary; t.deltaPosition = Vector2.zero; return t; }).ToArray();
        }

        // Host hooks (not Unity API): input for the current frame.
        public static void SetTouches(Touch[] touches)
        {
            lock (s_lock) { Sync(); s_touches = touches == null ? new Touch[0] : (Touch[])touches.Clone(); s_fresh = true; }
        }
        public static void SimulateMouse(Vector2 position, bool down)
        {
            lock (s_lock)
            {
                Sync();
                s_mouse = new Vector3(position.x, position.y, 0f);
                if (down && !s_held) s_down = true;
                if (!down && s_held) s_up = true;
                s_held = down;
                s_fresh = true;
            }
        }
        public static void SimulateKey(KeyCode key, bool down)
        {
            lock (s_lock)
            {
                Sync();
                if (down && s_keys.Add(key)) s_keysDown.Add(key);
                if (!down) s_keys.Remove(key);
                s_fresh = true;
            }
        }

        public static int touchCount { get { lock (s_lock) { Sync(); return s_touches.Length; } } }
        public static Touch[] touches { get { lock (s_lock) { Sync(); return (Touch[])s_touches.Clone(); } } }
        public static Touch GetTouch(int index)
        {
            lock (s_lock)
            {
                Sync();
                if (index < 0 || index >= s_touches.Length) throw new System.ArgumentException("Index out of bounds.");
                return s_touches[index];
            }
        }
        public static Vector3 mousePosition { get { lock (s_lock) { Sync(); return s_mouse; } } }
        /// <summary>
        /// Only button 0 can read as pressed here. Unity also reports the right and middle buttons.
        /// </summary>
        public static bool GetMouseButton(int button) { lock (s_lock) { Sync(); return button == 0 && s_held; } }
        public static bool GetMouseButtonDown(int button) { lock (s_lock) { Sync(); return button == 0 && s_down; } }
        public static bool GetMouseButtonUp(int button) { lock (s_lock) { Sync(); return button == 0 && s_up; } }
        public static bool GetKey(KeyCode key) { lock (s_lock) { Sync(); return s_keys.Contains(key); } }
        public static bool GetKeyDown(KeyCode key) { lock (s_lock) { Sync(); return s_keysDown.Contains(key); } }
        public static Gyroscope gyro => s_gyro;
    }
}
