using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The tutorial: a new account made in the login scene with the Tutorial toggle starts on the
// tutorial's home base; StoryController's steps show the stories "Tutorial 1".."Tutorial 4", the name
// dialog, the attack on planet 1 (its own marines land by themselves and win it) and the choice of race,
// which gives the race's home base. The skip button goes straight to the choice of race. Neither end
// logs an error.
public class TutorialTests
{
    static StoryController Story => StoryController.instance;
    static MyPlayerProfileTable Table => CWPlayer.instance.m_playerProfile.GetPlayerProfileTable();
    static readonly List<string> Errors = new List<string>(); // errors and exceptions logged since the login

    // A new account made with the login dialog's toggle (Tutorial, or Tutorial Intro).
    static string Login(string toggle)
    {
        // The login scene on a new device: the game waits there for the login dialog.
        string device = GameRun.Boot(scene: "login");
        Application.logMessageReceived += (line, stack, type) => { if (type == LogType.Error || type == LogType.Exception) Errors.Add(line); };
        Assert.True(GameRun.FramesUntil(() => GameController.instance.state == GameController.StateID.Login));
        GameRun.Tap("LoginDialog/Options/" + toggle);
        GameObject.Find("LoginDialog/Name").GetComponent<UnityEngine.UI.InputField>().text = "Rookie" + Guid.NewGuid().ToString("N").Substring(0, 8);
        GameRun.Tap("LoginDialog/Login");
        GameRun.AcceptPrivacyAndTerms();
        return device;
    }

    // A new account in the tutorial, on its home base.
    static string NewTutorialPlayer()
    {
        string device = Login("Tutorial");
        Assert.True(GameRun.FramesUntil(GameRun.AtHomeBase, 2000), "no home base; state " + GameController.instance.state);
        return device;
    }

    static bool StoryShows(string line) => GameRun.FramesUntil(() => GUIController.instance != null && GUIController.instance.isActive(ScreenType.story) && GameRun.ScreenText().Contains(line));

    // A tap on the story dialog once its line may be skipped (after half a second).
    static void TapStory()
    {
        GameRun.Frames(20);
        GameRun.Tap("GUIController/story/Tap");
        GameRun.Frames(10);
    }

    static bool Shows(ScreenType screen) => GameRun.FramesUntil(() => GUIController.instance.isActive(screen));

    // Choosing a race ends the tutorial: the game starts over on the race's home base.
    static void ChooseRace(string race)
    {
        Assert.True(Shows(ScreenType.tutorialRaceSelect));
        GameRun.Tap("GUIController/tutorialRaceSelect/" + race + "/Join");
        Assert.True(Shows(ScreenType.tutorialRaceConfirmDialog));
        GameRun.Tap("GUIController/tutorialRaceConfirmDialog/Confirm");
        Assert.True(GameRun.FramesUntil(() => GameController.instance.state == GameController.StateID.WarmingUp));
        Assert.True(GameRun.FramesUntil(GameRun.AtHomeBase, 2000), "no home base after the tutorial; state " + GameController.instance.state);
        GameRun.Frames(30);
        Assert.Empty(Errors);
    }

    [Fact]
    public void ANewPlayerGoesThroughTheTutorialToItsEnd()
    {
        NewTutorialPlayer();
        Assert.Equal((byte)StoryController.eTutorialStates.InTutorial, Table.tutorialState);
        Assert.True(StoryShows("Welcome to your base"));
        TapStory();
        Assert.True(StoryShows("how shall we call you"));
        TapStory();

        // The name: too short is refused, then taken.
        Assert.True(Shows(ScreenType.tutorialNameInputDialog));
        var name = GameObject.Find("GUIController/tutorialNameInputDialog/Name").GetComponent<CWInputField>();
        name.text = "Al";
        GameRun.Tap("GUIController/tutorialNameInputDialog/OK");
        Assert.True(GUIController.instance.isActive(ScreenType.tutorialNameInputDialog));
        Assert.Contains("The name needs at least 3 characters.", GameRun.ScreenText());
        name.text = " Ace ";
        GameRun.Tap("GUIController/tutorialNameInputDialog/OK");
        Assert.Equal("Ace", CWPlayer.instance.m_playerProfile.name);

        // The attack on planet 1 of the tutorial's map.
        Assert.True(StoryShows("Open the galaxy map and attack them"));
        TapStory();
        GameRun.Tap("GUIController/homebase/Map");
        Assert.True(Shows(ScreenType.map));
        GameRun.Tap("GalaxyMapRoot/Planets/Aurelia/PlanetOverlay(Clone)/Icon");
        Assert.True(StoryShows("Use an ability"));
        Assert.True(GameRun.FramesUntil(() => GameController.instance.state == GameController.StateID.Planet && GUIController.instance.isActive(ScreenType.battle)));
        Assert.Equal(1, GameController.instance.activePlanet.planetid);
        TapStory();
        // The attack's own marines land by themselves.
        Assert.True(GameRun.FramesUntil(() => BattleController.instance.activeUnitCount == 5, 300));

        // The flare (the tutorial base's factory unlocks it) dropped on the enemy's miner; the battle is won, then the last story.
        GameRun.Tap("GUIController/battle/Abilities Layout Group/Ability Button 3 T_Homing_beacon");
        Program.Touch("PlanetRoot/PlayfieldRoot/Buildings/A_Miner_Carbon");
        Assert.True(GameRun.FramesUntil(() => GUIController.instance.isActive(ScreenType.evaluate), 6000));
        Assert.True(BattleController.instance.m_victory);
        Assert.True(StoryShows("Choose your side"));
        TapStory();
        ChooseRace("Terrans");

        Assert.False(Story.isInTutorialMode());
        Assert.Equal((byte)StoryController.eTutorialStates.NotShowingStartupPopup, Table.tutorialState);
        Assert.Equal("Ace", Table.name);
        Assert.Contains(Playfield.instance.buildings, b => b.typeName == "T_HQ");
    }

    [Fact]
    public void TheIntroTellsTheStoryAndItsAnimationTimesThePilotsLines()
    {
        Login("Tutorial Intro");
        Assert.True(GameRun.FramesUntil(() => GameController.instance.state == GameController.StateID.Intro, 2000));
        Assert.True(StoryShows("The old empire has fallen"));
        Assert.True(StoryShows("Now a new commander arrives in the Rim."));
        Assert.True(StoryShows("Approaching the Rim."));
        Assert.True(StoryShows("It is ours now."));
        Assert.True(StoryShows("Landing in three, two, one"));
        Assert.True(GameRun.FramesUntil(GameRun.AtHomeBase, 2000), "no home base after the intro; state " + GameController.instance.state);
        Assert.True(StoryShows("Welcome to your base"));
        Assert.Null(GameObject.Find("Intro"));
    }

    [Fact]
    public void SkippingTheIntroGoesToTheTutorialsBase()
    {
        Login("Tutorial Intro");
        Assert.True(StoryShows("The old empire has fallen"));
        GameRun.Tap("Intro/Canvas/Skip");
        Assert.True(GameRun.FramesUntil(GameRun.AtHomeBase, 300));
        Assert.True(StoryShows("Welcome to your base"));
    }

    [Fact]
    public void AnotherPlayerSkipsTheTutorial()
    {
        NewTutorialPlayer();
        Assert.True(Story.isInTutorialMode());
        int tracked = Amplitude.Instance.Events.Count;
        GameRun.Tap("GUIController/resources/SkipTutorial");
        Assert.True(Shows(ScreenType.skipTutorialDialog));
        GameRun.Tap("GUIController/skipTutorialDialog/Skip");
        ChooseRace("Alterians");

        Assert.False(Story.isInTutorialMode());
        Assert.Equal((byte)StoryController.eTutorialStates.NotShowingStartupPopup, Table.tutorialState);
        Assert.Equal((byte)CWPlayer.eRaceType.Alterian, Table.race);
        Assert.Contains(Playfield.instance.buildings, b => b.typeName == "A_HQ");
        Assert.False(GameObject.Find("GUIController/resources/SkipTutorial"));

        // The analytics got the skip as a tutorial step, and the end of the tutorial, for this player.
        var skip = Amplitude.Instance.Events.Skip(tracked).First(e => e.Type == "Tutorial");
        Assert.Equal("00_skip_tutorial", skip.Properties["Action"]);
        Assert.Equal(CWPlayFab.instance.PlayFabId, skip.UserId);
        Assert.Contains(Appboy.AppboyBinding.CustomEvents, e => e.Name == "Tutorial completed");
        Assert.Equal(CWPlayFab.instance.PlayFabId, Appboy.AppboyBinding.CurrentUserId);
    }

    [Fact]
    public void TheTutorialGoesOnWhereThePlayerLeftIt()
    {
        string device = NewTutorialPlayer();
        Assert.True(StoryShows("Welcome to your base"));
        TapStory();
        TapStory();
        Assert.True(Shows(ScreenType.tutorialNameInputDialog));

        GameRun.BootToHomeBase(device);
        Assert.True(Story.isInTutorialMode());
        Assert.True(Shows(ScreenType.tutorialNameInputDialog));
        Assert.False(GUIController.instance.isActive(ScreenType.story));
        var name = GameObject.Find("GUIController/tutorialNameInputDialog/Name").GetComponent<CWInputField>();
        name.text = new string('x', 22);
        GameRun.Tap("GUIController/tutorialNameInputDialog/OK");
        Assert.True(GUIController.instance.isActive(ScreenType.tutorialNameInputDialog));
    }
}
