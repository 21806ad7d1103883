using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Boots the game as start/ does (the "main" scene, then GameController's own start) on a device of the
// test's choosing, runs it frame by frame as start/ does, taps and reads the screen through start/'s
// host. The local DynamoDB is started once (db/start.sh); the PlayFab stand-in keeps its players in the
// setting playfab.state.path, like a server that outlives the game.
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

    /// <summary>
    /// Makes sure the local DynamoDB runs, for a test that needs it before a boot: the first use of
    /// GameRun starts it.
    /// </summary>
    public static void StartDatabase()
    {
    }

    /// <summary>
    /// Starts the game as a new process on a phone would: a clean engine and stand-ins, the device
    /// (PlayerPrefs, device id) in deviceFolder (a new, empty one when null), the "main" scene
    /// loaded. Returns the device folder, for a later start of the same device.
    /// </summary>
    public static string Boot(string deviceFolder = null)
    {
        EngineLoop.Reset();
        TouchInput.FingerTracker.Reset();
        UnityEngine.Purchasing.StandInStore.Reset();
        VideoAds.VideoAdNetwork.Reset();
        ExitGames.Client.Photon.Chat.LocalChatServer.Reset();
        Pushwoosh.Reset();
        Fabric.Crashlytics.Crashlytics.Reset();
        // The game's statics as a new process has them: a quit (the exit dialog) forbids making
        // singletons for the rest of a process, and the login reads the player's loading state.
        foreach (Type type in typeof(GameController).Assembly.GetTypes())
            for (Type b = type.BaseType; b != null; b = b.BaseType)
                if (b.IsGenericType && b.GetGenericTypeDefinition() == typeof(Singleton<>) && !b.ContainsGenericParameters)
                    b.GetField("m_appQuit").SetValue(null, false);
        CWPlayer.LoadingState = CWPlayer.ePlayerLoadingState.NEEDINIT;
        CWPlayer.m_playerid = 0;

        deviceFolder = deviceFolder ?? Path.Combine(Path.GetTempPath(), "gamerun", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(deviceFolder);
        Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", deviceFolder);
        SceneManager.LoadScene("main");
        Program.Frame();
        return deviceFolder;
    }

    /// <summary>
    /// Overrides a setting for the boots that follow, as an environment variable GAME_&lt;KEY&gt;
    /// does (HostSettings); null drops the override. (The local DynamoDB is started with the
    /// project's own settings before the first override.)
    /// </summary>
    public static void SetSetting(string key, string value)
    {
        Environment.SetEnvironmentVariable("GAME_" + key.ToUpperInvariant().Replace('.', '_'), value);
    }

    /// <summary>
    /// Boots and runs until the player is at the home base with its screen up.
    /// </summary>
    public static string BootToHomeBase(string deviceFolder = null)
    {
        deviceFolder = Boot(deviceFolder);
        Assert.True(FramesUntil(AtHomeBase), "the game did not reach the home base; it is in " + GameController.instance.state);
        return deviceFolder;
    }

    public static bool AtHomeBase()
    {
        return GameController.isCreated() && GameController.instance.state == GameController.StateID.Planet
            && GameController.instance.isAtHomeBase() && GUIController.instance != null && GUIController.instance.isActive(ScreenType.homebase);
    }

    /// <summary>
    /// Runs frames as start/ does (each waits a little for the server's answers) until done() holds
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
    /// Taps the object at path (as GameObject.Find takes it), then runs a frame; fails the test when
    /// nothing there takes a tap.
    /// </summary>
    public static void Tap(string path)
    {
        Assert.True(Program.Tap(path), "nothing to tap at " + path);
    }

    /// <summary>
    /// What start/'s `screen` prints: the shown screens with their texts and buttons.
    /// </summary>
    public static string ScreenText()
    {
        return Program.ScreenText();
    }
}
