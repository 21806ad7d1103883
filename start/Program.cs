// The host program: plays the part of the engine's player on a phone. It loads the first scene,
// runs frames, prints the log, and takes commands from standard input, one a line:
//   frames N      run N frames            seconds S   run S seconds of game time
//   wait S        run frames for S seconds of real time (the game's timers, mines and offline processes go by the clock)
//   tap PATH      tap the on-screen button or object at PATH (as GameObject.Find takes it), or the GUI button so labelled
//   touch PATH    a finger tap on the playfield where the object at PATH (a building) is seen, the view panned there
//                 first when it is off the screen; or touch X Y (screen pixels)
//   drag PATH X Z a finger from the object at PATH to the ground point (X, Z), in steps (pieces across the screen, the view
//                 panned between them, when the way is longer than the screen)
//   drag X1 Y1 X2 Y2   a finger from screen point (X1, Y1) to (X2, Y2) (pixels), in steps
//   pinch X Y D1 D2    two fingers about screen point (X, Y), from D1 to D2 pixels apart, in steps
//   screen        print the shown screens (the loading screen too) and their texts, the galaxy map's overlays, the GUI buttons, the buildings (level, place, their popup's
//                 and timer's texts and buttons) and units; in a scene without screens the game's scripted objects
//   back          the phone's back button
//   type TEXT     type TEXT on the on-screen keyboard (open while an input field has the focus) and press Done
//   (in a PATH, "Name#N" is the N-th child of that name, from 0: Options/DropdownElement(Clone)#1)
//   quit          stop (as does the end of the input)
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    public static int Main(string[] args)
    {
        SceneManager.LoadScene(args.Length > 0 ? args[0] : "main");
        EngineLoop.Frame();
        string line;
        while (!EngineLoop.quitRequested && (line = Console.ReadLine()) != null)
        {
            string[] words = line.Trim().Split(' ', 2);
            string arg = words.Length > 1 ? words[1].Trim() : "";
            switch (words[0])
            {
                case "": break;
                case "frames": RunFrames(int.Parse(arg)); break;
                case "seconds": RunFrames((int)Math.Ceiling(float.Parse(arg) / Time.unscaledDeltaTime)); break;
                case "wait": Wait(float.Parse(arg)); break;
                case "tap": Tap(arg); break;
                case "touch": Touch(arg); break;
                case "drag": Drag(arg); break;
                case "pinch": Pinch(arg); break;
                case "back": Back(); break;
                case "type": Type(arg); break;
                case "screen": PrintScreen(); break;
                case "quit": EngineLoop.Quit(); break;
                default: Console.WriteLine("host: unknown command " + words[0]); break;
            }
        }
        if (!EngineLoop.quitRequested) EngineLoop.Quit();
        return 0;
    }

    static void RunFrames(int n)
    {
        for (int i = 0; i < n && !EngineLoop.quitRequested; i++) Frame();
    }

    /// <summary>
    /// One frame; then, as a phone's frame would take that long, up to a frame's time (frame.step) of
    /// real time for the answers of the game's server calls that are on their way.
    /// </summary>
    public static void Frame()
    {
        EngineLoop.Frame();
        var wait = System.Diagnostics.Stopwatch.StartNew();
        while (AmazonCloud.isCreated() && AmazonCloud.instance.hasCallsInFlight && wait.Elapsed.TotalSeconds < Time.unscaledDeltaTime)
        {
            System.Threading.Thread.Sleep(1);
        }
    }

    static void Wait(float seconds)
    {
        DateTime end = DateTime.UtcNow.AddSeconds(seconds);
        while (DateTime.UtcNow < end && !EngineLoop.quitRequested)
        {
            Frame();
            System.Threading.Thread.Sleep((int)(Time.fixedDeltaTime * 1000));
        }
    }

    /// <summary>
    /// The phone's back button (Android's arrives as the Escape key, 27), pressed and let go in a frame.
    /// </summary>
    public static void Back()
    {
        Input.SimulateKey((KeyCode)27, true);
        Input.SimulateKey((KeyCode)27, false);
        Frame();
    }

    /// <summary>
    /// Taps the GUI button so labelled or the object at path, then runs a frame; false (and says why)
    /// when there is nothing there that takes a tap.
    /// </summary>
    public static bool Tap(string path)
    {
        if (GUI.Tap(path))
        {
            Frame();
            return true;
        }
        GameObject go = Find(path);
        if (go == null)
        {
            Console.WriteLine("host: nothing to tap at " + path);
            return false;
        }
        // What took the tap may be gone by now (a restart button unloads its own screen).
        bool tapped = !ReferenceEquals(EventSystem.Tap(go), null);
        if (!tapped) Console.WriteLine("host: " + path + " takes no tap");
        Frame();
        return tapped;
    }

    /// <summary>
    /// GameObject.Find, where "Name#N" in the path is the N-th active child of that name (from 0).
    /// </summary>
    public static GameObject Find(string path)
    {
        if (!path.Contains('#')) return GameObject.Find(path);
        string[] parts = path.Split('/');
        GameObject go = null;
        for (int i = 0; i < parts.Length; i++)
        {
            string[] nameIndex = parts[i].Split('#');
            int index = nameIndex.Length > 1 ? int.Parse(nameIndex[1]) : 0;
            if (go == null)
            {
                go = GameObject.Find(nameIndex[0]);
                continue;
            }
            go = go.transform.Cast<Transform>().Where(t => t.name == nameIndex[0] && t.gameObject.activeInHierarchy).Skip(index).FirstOrDefault()?.gameObject;
            if (go == null) return null;
        }
        return go;
    }

    /// <summary>
    /// Types text on the on-screen keyboard and presses Done; false when no keyboard is open.
    /// </summary>
    public static bool Type(string text)
    {
        if (TouchScreenKeyboard.visibleKeyboard == null)
        {
            Console.WriteLine("host: no keyboard open");
            return false;
        }
        TouchScreenKeyboard.visibleKeyboard.HostSubmit(text);
        Frame();
        return true;
    }

    // Where the player sees a point of the world: the main camera's screen pixels; null without a camera.
    static Vector2? ScreenPoint(Vector3 world)
    {
        Camera cam = PlayfieldCameraController.isCreated() ? PlayfieldCameraController.instance.getCamera() : Camera.main;
        if (cam == null) { Console.WriteLine("host: no camera"); return null; }
        Vector3 p = cam.WorldToScreenPoint(world);
        return new Vector2(p.x, p.y);
    }

    static Vector2? ScreenPointOf(string path)
    {
        string[] xy = path.Split(' ');
        if (xy.Length == 2 && float.TryParse(xy[0], out float x) && float.TryParse(xy[1], out float y)) return new Vector2(x, y);
        // A building or unit of that name first (screens may have elements so named), else the object at PATH.
        Killable k = UnityEngine.Object.FindObjectsOfType<Killable>().FirstOrDefault(x => x.name == path && x.isActiveAndEnabled);
        GameObject go = k != null ? k.gameObject : GameObject.Find(path);
        if (go == null) { Console.WriteLine("host: nothing at " + path); return null; }
        return ScreenPoint(go.transform.position);
    }

    // One finger on the screen for a frame each: down at the first point, then moved along, then up at the last.
    static void Finger(params Vector2[] points)
    {
        for (int i = 0; i < points.Length; i++)
        {
            TouchPhase phase = i == 0 ? TouchPhase.Began : i == points.Length - 1 ? TouchPhase.Ended : TouchPhase.Moved;
            Input.SetTouches(new[] { new Touch { fingerId = 0, position = points[i], phase = phase, tapCount = 1, deltaTime = Time.deltaTime } });
            Frame();
        }
        Input.SetTouches(null);
        Frame();
    }

    static bool OnScreen(Vector2 p)
    {
        return p.x >= 0 && p.x <= Screen.width && p.y >= 0 && p.y <= Screen.height;
    }

    // The player pans the view by `move` (pixels): a finger down near the middle and dragged by `move`, then a moment to
    // settle. The game lifts the selected building when it is seen under the finger's first point on a move, and the
    // ground seen there goes by as the view follows the finger: the finger goes down where the building won't pass.
    static void Pan(Vector2 move)
    {
        Vector2 middle = new Vector2(Screen.width, Screen.height) * 0.5f;
        Building selected = PlayfieldPlayerController.isCreated() ? PlayfieldPlayerController.instance.selectedBuilding : null;
        Func<Vector2, Vector2> ground = s => PlayfieldCameraController.instance.getWorldPoint(s);
        Func<Vector2, bool> clear = s => Enumerable.Range(0, 13).All(i => Playfield.instance.findBuildingOnGrid(ground(s) + (ground(s) - ground(s + move)) * (i / 10f)) != selected);
        Vector2 from = Enumerable.Range(0, 16 * 9).Select(i => new Vector2((i % 16 + 0.5f) * Screen.width / 16, (i / 16 + 0.5f) * Screen.height / 9))
            .Where(s => OnScreen(s + move) && (selected == null || clear(s)))
            .OrderBy(s => (s + move * 0.5f - middle).sqrMagnitude).DefaultIfEmpty(middle).First();
        Finger(Enumerable.Range(0, 21).Select(i => Vector2.Lerp(from, from + move, i / 20f)).Append(from + move).Append(from + move).ToArray());
        RunFrames(30);
    }

    // A tap on what is seen at PATH (or X Y); an object off the screen is brought to the middle first, as the player
    // would pan the view there, once for each screen's width it is away.
    public static void Touch(string arg)
    {
        Vector2 middle = new Vector2(Screen.width, Screen.height) * 0.5f;
        Vector2? p = ScreenPointOf(arg);
        for (int pans = 0; p != null && pans < 5 && (Mathf.Abs(p.Value.x - middle.x) > middle.x * 0.8f || Mathf.Abs(p.Value.y - middle.y) > middle.y * 0.8f); pans++)
        {
            Pan(Vector2.ClampMagnitude(middle - p.Value, middle.y * 0.9f));
            p = ScreenPointOf(arg);
        }
        if (p != null) Finger(p.Value, p.Value);
    }

    // A finger from the building to the ground point; a way longer than the screen goes in pieces, as the player's
    // would: the view is panned so that the building is seen where a piece across the screen begins, the finger takes
    // it along that piece to a place where it fits and is lifted, and so on.
    public static void Drag(string arg)
    {
        string[] w = arg.Split(' ');
        if (w.Length == 4)
        {
            float[] v = w.Select(float.Parse).ToArray();
            Finger(Enumerable.Range(0, 11).Select(i => Vector2.Lerp(new Vector2(v[0], v[1]), new Vector2(v[2], v[3]), i / 10f)).Prepend(new Vector2(v[0], v[1])).ToArray());
            return;
        }
        Vector2 middle = new Vector2(Screen.width, Screen.height) * 0.5f;
        for (int steps = 0; steps < 20; steps++)
        {
            Vector2? from = w.Length == 3 ? ScreenPointOf(w[0]) : null;
            Vector2? to = w.Length == 3 ? ScreenPoint(new Vector3(float.Parse(w[1]), 0f, float.Parse(w[2]))) : null;
            if (from == null || to == null) { Console.WriteLine("host: drag PATH X Z"); return; }
            Vector2 piece = Vector2.ClampMagnitude(to.Value - from.Value, middle.y * 1.6f);
            if (!(OnScreen(from.Value) && OnScreen(to.Value)) && Vector2.Distance(from.Value, middle - piece * 0.5f) > middle.y * 0.2f)
            {
                Pan(Vector2.ClampMagnitude(middle - piece * 0.5f - from.Value, middle.y * 0.9f));
                continue;
            }
            Building b = PlayfieldPlayerController.isCreated() ? PlayfieldPlayerController.instance.selectedBuilding : null;
            if (piece != to.Value - from.Value && b != null)
            {
                Func<Vector2, Vector2> ground = s => PlayfieldCameraController.instance.getWorldPoint(s);
                Vector2 whole = piece, offset = b.position - ground(from.Value);
                piece = Enumerable.Range(0, 8).Select(i => whole * (1f - i * 0.1f)).FirstOrDefault(p => Playfield.instance.isBuildingPosValid(b, Playfield.instance.snapPosition(b, ground(from.Value + p) + offset)), whole);
            }
            Finger(Enumerable.Range(0, 11).Select(i => Vector2.Lerp(from.Value, from.Value + piece, i / 10f)).Prepend(from.Value).ToArray());
            if (piece == to.Value - from.Value) return;
        }
    }

    // Two fingers (ids 0 and 1) for a frame each: down, moved apart or together about the centre, then up.
    static void Pinch(string arg)
    {
        float[] v = arg.Split(' ').Select(float.Parse).ToArray();
        for (int i = 0; i <= 11; i++)
        {
            float half = Mathf.Lerp(v[2], v[3], Mathf.Clamp01((i - 1) / 10f)) * 0.5f;
            TouchPhase phase = i == 0 ? TouchPhase.Began : i == 11 ? TouchPhase.Ended : TouchPhase.Moved;
            Input.SetTouches(new[] { -1, 1 }.Select((side, id) => new Touch { fingerId = id, position = new Vector2(v[0] + side * half, v[1]), phase = phase, deltaTime = Time.deltaTime }).ToArray());
            EngineLoop.Frame();
        }
        Input.SetTouches(null);
        EngineLoop.Frame();
    }

    static void PrintContents(System.IO.TextWriter output, Transform root, string indent)
    {
        foreach (Text text in root.GetComponentsInChildren<Text>().Where(t => !string.IsNullOrEmpty(t.text)))
        {
            output.WriteLine(indent + PathOf(text.transform).Substring(PathOf(root).Length) + ": " + text.text);
        }
        foreach (Button button in root.GetComponentsInChildren<Button>())
        {
            output.WriteLine(indent + "button " + PathOf(button.transform) + (button.interactable ? "" : " (disabled)"));
        }
    }

    static void PrintScreen()
    {
        Console.Write(ScreenText());
    }

    /// <summary>
    /// The active screens with their texts and buttons, the GUI buttons, and in a scene without screens
    /// the game's scripted objects: what `screen` prints.
    /// </summary>
    public static string ScreenText()
    {
        var output = new System.IO.StringWriter();
        CWScreen[] screens = UnityEngine.Object.FindObjectsOfType<CWScreen>().Where(s => s.isActiveAndEnabled && s.isVisible()).ToArray();
        foreach (CWScreen screen in screens)
        {
            output.WriteLine("screen " + screen.m_sceenType + " (" + PathOf(screen.transform) + ")");
            foreach (Text text in screen.GetComponentsInChildren<Text>().Where(t => !string.IsNullOrEmpty(t.text)))
            {
                output.WriteLine("  " + PathOf(text.transform).Substring(PathOf(screen.transform).Length) + ": " + text.text);
            }
            foreach (Button button in screen.GetComponentsInChildren<Button>())
            {
                output.WriteLine("  button " + PathOf(button.transform) + (button.interactable ? "" : " (disabled)"));
            }
        }
        foreach (LoadingScreen loading in UnityEngine.Object.FindObjectsOfType<LoadingScreen>().Where(l => l.isActiveAndEnabled))
        {
            output.WriteLine("loading screen (" + PathOf(loading.transform) + ")");
            PrintContents(output, loading.transform, "  ");
        }
        foreach (Killable k in UnityEngine.Object.FindObjectsOfType<Killable>().Where(k => k.isActiveAndEnabled))
        {
            Vector3 p = k.transform.position;
            output.WriteLine((k is Building ? "building " : "unit ") + PathOf(k.transform) + " level " + k.m_level + " at (" + p.x + ", " + p.z + ")");
            if (k is Building) PrintContents(output, k.transform, "  ");
        }
        foreach (GalaxymapCameraController map in UnityEngine.Object.FindObjectsOfType<GalaxymapCameraController>().Where(c => c.isActiveAndEnabled))
        {
            output.WriteLine("map camera at " + map.transform.position + " fov " + map.camera.fieldOfView.ToString("0.0"));
        }
        foreach (Canvas overlay in UnityEngine.Object.FindObjectsOfType<Canvas>().Where(c => c.isActiveAndEnabled && c.renderMode == RenderMode.WorldSpace && c.GetComponentInParent<GalaxyMapRoot>() != null))
        {
            output.WriteLine("overlay " + PathOf(overlay.transform));
            foreach (Text text in overlay.GetComponentsInChildren<Text>().Where(t => !string.IsNullOrEmpty(t.text))) output.WriteLine("  " + text.name + ": " + text.text);
            foreach (Image image in overlay.GetComponentsInChildren<Image>().Where(i => i.sprite != null && i.GetComponent<Button>() == null)) output.WriteLine("  " + image.name + ": " + image.sprite.name);
            foreach (Button button in overlay.GetComponentsInChildren<Button>()) output.WriteLine("  button " + PathOf(button.transform));
        }
        foreach (var b in GUI.buttons) output.WriteLine("gui button " + b.text + " at (" + b.position.x + ", " + b.position.y + ") " + b.color);
        if (screens.Length > 0) return output.ToString();
        foreach (MonoBehaviour mb in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().Where(m => m.isActiveAndEnabled && m.GetType().Namespace == null))
        {
            output.WriteLine("object " + PathOf(mb.transform) + " " + mb.GetType().Name + " at " + mb.transform.position);
        }
        return output.ToString();
    }

    static string PathOf(Transform t)
    {
        return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
    }
}
