using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Boots the game the way start/ does (the "main" scene, GameController's own start) on a device of the
// test's choosing, and runs it frame by frame. The local DynamoDB is started once (db/start.sh).
public static class GameRun
{
    static GameRun()
    {
        string root = Path.GetDirectoryName(HostSettings.ResourcesPath);
        var start = Process.Start(new ProcessStartInfo("bash", "db/start.sh") { WorkingDirectory = root, RedirectStandardOutput = true });
        start.StandardOutput.ReadToEnd();
        start.WaitForExit();
        Assert.Equal(0, start.ExitCode);
    }

    public static void StartDatabase() { }

    /// <summary>
    /// A clean engine and stand-ins, the device (PlayerPrefs, device id) in deviceFolder (a new empty
    /// folder when null), and the first scene loaded: the game starts as a new process would. Returns
    /// the device folder, for a later boot of the same device.
    /// </summary>
    public static string Boot(string deviceFolder = null)
    {
        EngineLoop.Reset();
        deviceFolder = deviceFolder ?? Path.Combine(Path.GetTempPath(), "gamerun", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(deviceFolder);
        Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", deviceFolder);
        SceneManager.LoadScene("main");
        Program.Frame();
        return deviceFolder;
    }

    /// <summary>
    /// Boots and runs until the player is at the home base with its screen shown.
    /// </summary>
    public static string BootToHomeBase(string deviceFolder = null)
    {
        deviceFolder = Boot(deviceFolder);
        Assert.True(FramesUntil(AtHomeBase), "the game did not reach the home base; state " + GameController.instance.state);
        return deviceFolder;
    }

    public static bool AtHomeBase()
    {
        return GameController.isCreated() && GameController.instance.state == GameController.StateID.Planet
            && GameController.instance.isAtHomeBase() && GUIController.instance != null && GUIController.instance.isActive(ScreenType.homebase);
    }

    /// <summary>
    /// Runs frames as start/ does (a frame waits a little for the server's answers) until done() holds
    /// (true) or maxFrames have run (false).
    /// </summary>
    public static bool FramesUntil(Func<bool> done, int maxFrames = 1000)
    {
        for (int i = 0; i < maxFrames; i++)
        {
            if (done()) return true;
            Program.Frame();
        }
        return done();
    }

    public static void Frames(int n)
    {
        for (int i = 0; i < n; i++) Program.Frame();
    }

    /// <summary>
    /// Taps the object at path (as GameObject.Find takes it) and runs a frame; fails the test when
    /// nothing there takes a tap.
    /// </summary>
    public static void Tap(string path)
    {
        Assert.True(Program.Tap(path), "nothing to tap at " + path);
    }

    /// <summary>
    /// What start/'s `screen` prints: the active screens, their texts and buttons.
    /// </summary>
    public static string ScreenText()
    {
        return Program.ScreenText();
    }
}
