// Stand-in for Unity's immediate-mode GUI (GUI, GUIStyle): headless; draws nothing; a button reports a click when the mouse is released inside it (from Input), windows call their contents with their offset.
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

        public static bool Button(Rect position, string text) => ClickedIn(position);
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
