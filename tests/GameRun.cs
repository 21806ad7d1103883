using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Xunit.Sdk;

[assembly: TestOnItsOwn]

// Boots the game as start/ does (the "main" scene, then GameController's own start) on a device of the
// test's choosing, runs it frame by frame as start/ does, taps and reads the screen through start/'s
// host. The local DynamoDB is started once (db/start.sh); the PlayFab and chat stand-ins keep their
// players and channels in folders of the test's own (TestOnItsOwn), like servers that outlive the game.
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
    /// Starts the game as a new process on a phone would: a clean engine, stand-ins and game statics,
    /// the device (PlayerPrefs, device id) in deviceFolder (a new, empty one when null), the scene
    /// loaded ("main", as start/ does). Returns the device folder, for a later start of the same device.
    /// </summary>
    public static string Boot(string deviceFolder = null, string scene = "main")
    {
        deviceFolder = NewProcess(deviceFolder);
        SceneManager.LoadScene(scene);
        Program.Frame();
        return deviceFolder;
    }

    /// <summary>
    /// What Boot does before it loads a scene: the process as new, on the device in deviceFolder.
    /// </summary>
    public static string NewProcess(string deviceFolder = null)
    {
        EngineLoop.Reset();
        TouchInput.FingerTracker.Reset();
        UnityEngine.Purchasing.StandInStore.Reset();
        VideoAds.VideoAdNetwork.Reset();
        ExitGames.Client.Photon.Chat.LocalChatServer.Reset();
        Pushwoosh.Reset();
        Fabric.Crashlytics.Crashlytics.Reset();
        Amplitude.Reset();
        Appboy.AppboyBinding.Reset();
        AppsFlyer.Reset();
        DarkTonic.MasterAudio.MasterAudio.Reset();
        Input.SetTouches(null);
        TouchScreenKeyboard.visibleKeyboard?.HostCancel();
        FreshStatics.Restore();
        // The AWS SDK's own caches (the tables' descriptions) start empty too.
        Amazon.Runtime.Internal.Util.SdkCache.Clear();

        deviceFolder = deviceFolder ?? Path.Combine(Path.GetTempPath(), "gamerun", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(deviceFolder);
        Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", deviceFolder);
        // The language is the device's (I2 reads it from PlayerPrefs when first used).
        I2.Loc.LocalizationManager.UpdateSources();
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
        // A new player accepts the privacy and terms on the loading screen first.
        FramesUntil(() => AtHomeBase() || GameObject.Find(PrivacyAndTerms) != null);
        if (GameObject.Find(PrivacyAndTerms) != null) AcceptPrivacyAndTerms();
        Assert.True(FramesUntil(AtHomeBase), "the game did not reach the home base; it is in " + GameController.instance.state);
        return deviceFolder;
    }

    const string PrivacyAndTerms = "LoadingScreen/PrivacyAndTerms";

    /// <summary>
    /// A new player's first start: runs until the loading screen asks for the privacy and terms (once
    /// the player is logged in), and accepts them.
    /// </summary>
    public static void AcceptPrivacyAndTerms()
    {
        Assert.True(FramesUntil(() => GameObject.Find(PrivacyAndTerms) != null), "no privacy and terms dialog; state " + GameController.instance.state);
        Tap(PrivacyAndTerms + "/OK");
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

// Each test runs on its own: with servers of its own, fresh folders for the PlayFab and chat stand-ins
// (the settings playfab.state.path and chat.state.path) that the test's boots share as a server outlives
// the game, and after it the process is made new, so the next test (its constructor too) starts as a new
// process would. The local DynamoDB is one for all; tests make rows of their own there.
public class TestOnItsOwnAttribute : BeforeAfterTestAttribute
{
    public override void Before(MethodInfo test)
    {
        string servers = Path.Combine(Path.GetTempPath(), "gamerun", Guid.NewGuid().ToString("N"));
        GameRun.SetSetting("playfab.state.path", Path.Combine(servers, "playfab"));
        GameRun.SetSetting("chat.state.path", Path.Combine(servers, "chat"));
    }

    public override void After(MethodInfo test)
    {
        GameRun.SetSetting("playfab.state.path", null);
        GameRun.SetSetting("chat.state.path", null);
        GameRun.NewProcess();
    }
}

// The game's static fields as a new process has them: each class's (with its generic bases, Singleton<T>
// ...) as its static initializer leaves them, read before the first test runs. Restore gives them back;
// an array gets its elements back, and a list, set or dictionary that was empty is emptied (a readonly
// one too). PSLog, which keeps the process's log files open, is left as it is.
static class FreshStatics
{
    static readonly List<(FieldInfo field, object value, object elements, bool empty)> s_fields = new List<(FieldInfo, object, object, bool)>();

    [ModuleInitializer]
    internal static void Read()
    {
        var types = new HashSet<Type>();
        foreach (Type type in typeof(GameController).Assembly.GetTypes())
            for (Type t = type; t != null && t.Assembly == type.Assembly; t = t.BaseType)
                if (!t.ContainsGenericParameters && !t.Name.Contains('<') && t != typeof(PSLog)) types.Add(t);
        foreach (Type type in types)
        {
            RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (field.IsLiteral) continue;
                object value = field.GetValue(null);
                var count = value?.GetType().GetProperty("Count");
                s_fields.Add((field, value, (value as Array)?.Clone(), count != null && count.GetValue(value) is int n && n == 0));
            }
        }
    }

    public static void Restore()
    {
        foreach (var (field, value, elements, empty) in s_fields)
        {
            if (!field.IsInitOnly) field.SetValue(null, value);
            if (elements != null) Array.Copy((Array)elements, (Array)value, ((Array)value).Length);
            if (empty) value.GetType().GetMethod("Clear", Type.EmptyTypes)?.Invoke(value, null);
        }
    }
}
