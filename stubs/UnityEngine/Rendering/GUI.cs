// Stand-in for Unity's immediate-mode GUI (GUI, GUIStyle): headless; draws nothing; a button reports a click when the mouse is released inside it (from Input), windows call their contents with their offset. Host hooks list the buttons drawn this frame and tap one by its label.
namespace UnityEngine
{
    public class GUIStyleState
    {
        public Color textColor { get; set; } = new Color(0, 0, 0, 1);
    }

    public class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        static Vector2 s_offset;

        public static Color color { get; set; } = new Color(1, 1, 1, 1);

        // Mouse position in GUI space: origin top-left of the current window.
        static bool ClickedIn(Rect r)
        {
            if (!Input.GetMouseButtonUp(0)) return false;
            Vector3 m = Input.mousePosition;
            var p = new Vector2(m.x - s_offset.x, Screen.height - m.y - s_offset.y);
            return r.Contains(p);
        }

        public static bool Button(Rect position, string text)
        {
            if (s_frame != Time.frameCount) { s_frame = Time.frameCount; s_buttons.Clear(); }
            s_buttons.Add((text, new Rect(position.x + s_offset.x, position.y + s_offset.y, position.width, position.height), color));
            return ClickedIn(position);
        }

        // Host hooks (not Unity API): the buttons OnGUI drew this frame (screen rect, top-left origin), and a tap on
        // the one with the given label (mouse pressed and released on its centre, seen by the next frame).
        static int s_frame = -1;
        static readonly System.Collections.Generic.List<(string text, Rect position, Color color)> s_buttons = new System.Collections.Generic.List<(string, Rect, Color)>();
        public static (string text, Rect position, Color color)[] buttons => s_frame == Time.frameCount ? s_buttons.ToArray() : new (string, Rect, Color)[0];
        public static bool Tap(string text)
        {
            foreach (var b in buttons)
            {
                if (b.text != text) continue;
                var p = new Vector2(b.position.x + b.position.width / 2, Screen.height - (b.position.y + b.position.height / 2));
                Input.SimulateMouse(p, true);
                Input.SimulateMouse(p, false);
                return true;
            }
            return false;
        }
        public static string TextArea(Rect position, string text) => text;

        public static Rect ModalWindow(int id, Rect clientRect, WindowFunction func, string text)
        {
            Vector2 saved = s_offset;
            s_offset = new Vector2(saved.x + clientRect.x, saved.y + clientRect.y);
            try { func?.Invoke(id); }
            finally { s_offset = saved; }
            return clientRect;
        }
    }
}
