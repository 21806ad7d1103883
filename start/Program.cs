// The host program: plays the part of the engine's player on a phone. It loads the first scene,
// runs frames, prints the log, and takes commands from standard input, one a line:
//   frames N      run N frames            seconds S   run S seconds of game time
//   tap PATH      tap the on-screen button or object at PATH (as GameObject.Find takes it)
//   screen        print the active screens and their texts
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
                case "seconds": RunFrames((int)Math.Ceiling(float.Parse(arg) / Time.fixedDeltaTime)); break;
                case "tap": Tap(arg); break;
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
        for (int i = 0; i < n && !EngineLoop.quitRequested; i++) EngineLoop.Frame();
    }

    static void Tap(string path)
    {
        GameObject go = GameObject.Find(path);
        if (go == null)
        {
            Console.WriteLine("host: nothing to tap at " + path);
            return;
        }
        if (EventSystem.Tap(go) == null) Console.WriteLine("host: " + path + " takes no tap");
        EngineLoop.Frame();
    }

    static void PrintScreen()
    {
        foreach (CWScreen screen in UnityEngine.Object.FindObjectsOfType<CWScreen>().Where(s => s.isActiveAndEnabled))
        {
            Console.WriteLine("screen " + screen.m_sceenType + " (" + PathOf(screen.transform) + ")");
            foreach (Text text in screen.GetComponentsInChildren<Text>().Where(t => !string.IsNullOrEmpty(t.text)))
            {
                Console.WriteLine("  " + PathOf(text.transform).Substring(PathOf(screen.transform).Length) + ": " + text.text);
            }
            foreach (Button button in screen.GetComponentsInChildren<Button>())
            {
                Console.WriteLine("  button " + PathOf(button.transform) + (button.interactable ? "" : " (disabled)"));
            }
        }
    }

    static string PathOf(Transform t)
    {
        return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
    }
}
