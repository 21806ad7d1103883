/*
 * Drives the running game through its galaxy map with xUnit facts, each of which boots a fresh
 * player, opens the map through OpenMap, then taps, touches or mails events and checks the printed
 * screen text and the game's singletons. Small helpers wrap the singleton lookups for areas,
 * planets, overlays, the map camera and the profile, and feed touches to the game one frame per
 * step. Tests that need another player or mailbox events first create them through OtherPlayer and
 * Mail, whose waits run frames until the server calls finish. The first group checks what the map
 * does, and the second checks the rules that refuse purchases, limit opponent replacement and
 * count journal events.
 */
using System.Collections.Generic;
using System.Linq;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The galaxy map: a new player goes from the home base to the map, whose first area beside
// the home area (Outer: Aurelia, Brontes, Cydonia) is discovered as he leaves the base. Rim (Dravik,
// Eos) costs 300 iridium, Core needs radar level 3 (scenes/galaxymap.view).
// Each test has PlayFab players of its own (GameRun's TestOnItsOwn), so matchmaking finds only the players it makes.
public class GalaxyMapTests
{
    /// <summary>
    /// Boots a new device to the home base, taps the map button and waits until the map screen is
    /// active, area 1 is discovered and Brontes's overlay is active in the hierarchy. The overlay
    /// check makes sure the area's planets are laid out before a test reads or taps them. Every
    /// test calls this first.
    /// </summary>
    static void OpenMap()
    {
        GameRun.BootToHomeBase();
        GameRun.Tap("GUIController/homebase/Map");
        // Overlay is looked up twice, so the null check guards the second lookup; the
        // activeInHierarchy check is needed because the lookup also finds inactive overlays.
        Assert.True(GameRun.FramesUntil(() => GUIController.instance.isActive(ScreenType.map) && Area(1).discovered == GalaxyMapArea.eDiscoverState.discovered
            && Overlay("Brontes") != null && Overlay("Brontes").gameObject.activeInHierarchy), "the map did not open");
    }

    static GalaxyMapArea Area(int id) => GalaxyMapAreaEditor.instance.getArea(id);
    static Planet P(string name) => PlanetController.instance.getPlanet(name);
    /// <summary>
    /// Passing true to GetComponentInChildren also finds inactive overlays, so a non-null result
    /// alone does not mean the overlay is shown.
    /// </summary>
    static PlanetOverlay Overlay(string planet) => P(planet).GetComponentInChildren<PlanetOverlay>(true);
    static Camera MapCamera => GalaxymapCameraController.instance.camera;
    static PlayerProfileData Profile => CWPlayer.instance.m_playerProfile;

    // Fingers on the screen, one frame per step (each step: the fingers' positions, finger ids 0, 1 ...).
    static void Fingers(params Vector2[][] steps)
    {
        for (int i = 0; i < steps.Length; i++)
        {
            // The first step begins the touches, the last ends them and every step between moves
            // them. For example, two steps give Began then Ended. With a single step Began wins,
            // and that touch never gets an Ended phase from this loop.
            TouchPhase phase = i == 0 ? TouchPhase.Began : i == steps.Length - 1 ? TouchPhase.Ended : TouchPhase.Moved;
            // Finger ids come from each finger's index within its step, so the same index across
            // steps tracks one finger, and all fingers in a step share that step's phase.
            Input.SetTouches(steps[i].Select((p, id) => new Touch { fingerId = id, position = p, phase = phase }).ToArray());
            GameRun.Frames(1);
        }
        // Clearing the touches and running one more frame leaves no finger down for whatever input
        // comes next.
        Input.SetTouches(null);
        GameRun.Frames(1);
    }

    static void TouchPlanet(string name)
    {
        // Projects the planet's world position through the map camera, so the touch lands where
        // the planet is drawn at the camera's current pan and zoom.
        Vector2 p = MapCamera.WorldToScreenPoint(P(name).transform.position);
        // Two steps at the same point give Began then Ended with no movement, which is a tap
        // rather than a drag.
        Fingers(new[] { p }, new[] { p });
    }

    /// <summary>
    /// Taps the planet's overlay icon by its scene path, while TouchPlanet goes through screen
    /// touches. The path expects the overlay to be an instantiated clone under the planet.
    /// </summary>
    static void TapPlanet(string name) => GameRun.Tap("GalaxyMapRoot/Planets/" + name + "/PlanetOverlay(Clone)/Icon");

    static void Scout(string planet)
    {
        TapPlanet(planet);
        // Presses Scout in the planet popup that the tap opened, then waits for the scout screen.
        GameRun.Tap("GUIController/map/PlanetPopup/Planet/Scout");
        Assert.True(GameRun.FramesUntil(() => GUIController.instance.isActive(ScreenType.scout)), "no scout screen");
    }

    // Another player, who can be found by matchmaking for colonies (his "pdr" rating statistic).
    static (uint id, string name) OtherPlayer()
    {
        // Boots a separate new device so that a second account exists, then writes its pdr
        // statistic.
        GameRun.BootToHomeBase();
        bool done = false;
        // Through the game's queue of PlayFab writes, so it lands after the new account's own.
        PlayfabCall.UpdatePlayerStatistics(new UpdatePlayerStatisticsRequest { Statistics = new List<StatisticUpdate> { new StatisticUpdate { StatisticName = "pdr", Value = 0 } } }, r => done = true, e => Assert.Fail(e.ErrorMessage));
        Assert.True(GameRun.FramesUntil(() => done));
        // Read now, before the caller's next boot restores the game's statics and replaces this
        // player.
        return (CWPlayer.m_playerid, Profile.name);
    }

    // Offline events about the player, in his queue and taken into the mailbox.
    static void Mail(params EventBase[] events)
    {
        // Each upload callback raises the counter, so an upload whose callback never runs shows up
        // as a timeout in the wait below.
        int sent = 0;
        foreach (EventBase ev in events)
            OfflineEventTools.UploadEvent(CWPlayer.m_playerid, ev, r => sent++);
        Assert.True(GameRun.FramesUntil(() => sent == events.Length));
        // checkMail is called again every frame until the mailbox holds exactly as many events as
        // were sent, so any other events in it would keep the count from matching.
        Assert.True(GameRun.FramesUntil(() => { MailSystem.instance.checkMail(); return MailSystem.instance.events.Count == events.Length; }));
    }

    // ---- the jobs ----

    [Fact]
    public void TheMapShowsThePlanetsAndThePlayerAndItsCameraFollowsTheFingers()
    {
        OpenMap();
        // ScreenText prints each shown object's path followed by its indented texts. The checks
        // below match a header line and the text line after it.
        string screen = GameRun.ScreenText();
        Assert.Contains("/PlayerPanel/Name: " + Profile.name, screen);
        // Carriage returns are stripped so that the newline in the expected text matches whatever
        // line ending the printout uses.
        Assert.Contains("overlay GalaxyMapRoot/Planets/Cydonia/PlanetOverlay(Clone)\n  Name: Cydonia", screen.Replace("\r", ""));
        Assert.Contains("overlay GalaxyMapRoot/Areas/Rim popup\n  Price: 300", screen.Replace("\r", ""));
        // Dravik belongs to the still undiscovered Rim area, so no overlay for it is printed yet.
        Assert.DoesNotContain("Planets/Dravik", screen);

        Vector3 before = MapCamera.transform.position;
        // Eight steps drag one finger from (1000, 600) to (720, 460), 40 pixels left and 20 down
        // per frame. The camera is expected to move the opposite way, right and up, with its depth
        // almost unchanged.
        Fingers(Enumerable.Range(0, 8).Select(i => new[] { new Vector2(1000 - 40 * i, 600 - 20 * i) }).ToArray());
        Vector3 panned = MapCamera.transform.position;
        Assert.True(panned.x > before.x + 5 && panned.y > before.y + 2 && Mathf.Abs(panned.z - before.z) < 0.5f, "the map did not follow the finger: " + panned);

        float fov = MapCamera.fieldOfView;
        // The two fingers start 800 pixels apart (240 and 1040) and close to 380 apart (450 and
        // 830). The pinch must widen the field of view by more than two degrees.
        Fingers(Enumerable.Range(0, 8).Select(i => new[] { new Vector2(240 + 30 * i, 360), new Vector2(1040 - 30 * i, 360) }).ToArray());
        float zoomedOut = MapCamera.fieldOfView;
        Assert.True(zoomedOut > fov + 2f, "pinching did not zoom out");
        // The reverse gesture spreads the fingers from 400 pixels apart (440 and 840) to 820 apart
        // (230 and 1050), which must narrow the view.
        Fingers(Enumerable.Range(0, 8).Select(i => new[] { new Vector2(440 - 30 * i, 360), new Vector2(840 + 30 * i, 360) }).ToArray());
        Assert.True(MapCamera.fieldOfView < zoomedOut - 2f, "spreading the fingers did not zoom in");
    }

    [Fact]
    public void TappingAPlanetOpensWhatThePlanetOffers()
    {
        OpenMap();
        // Aurelia is a colony in the discovered Outer area, so its popup offers an attack costing
        // 50 and scouting, but no GoHere.
        TapPlanet("Aurelia");
        string screen = GameRun.ScreenText();
        Assert.Contains("/PlanetPopup/Planet/Name: Aurelia", screen);
        Assert.Contains("/PlanetPopup/Planet/Attack/Cost: 50", screen);
        Assert.Contains("button GUIController/map/PlanetPopup/Planet/Scout", screen);
        Assert.DoesNotContain("PlanetPopup/Planet/GoHere", screen);

        // The home planet is reached by a touch at its projected position rather than an icon tap.
        // Its popup carries the player's name and offers GoHere instead of Attack.
        TouchPlanet("HomeBase");
        screen = GameRun.ScreenText();
        Assert.Contains("/PlanetPopup/Planet/Name: " + Profile.name, screen);
        Assert.Contains("button GUIController/map/PlanetPopup/Planet/GoHere", screen);
        Assert.DoesNotContain("PlanetPopup/Planet/Attack", screen);
    }

    [Fact]
    public void BuyingAnAreaDiscoversItAndItsPlanetsGetOpponents()
    {
        OpenMap();
        // Iridium is read before buying so that the 300 price can be checked as a difference.
        int iridium = Profile.iridium;
        // The first tap opens the area's popup from its map overlay, and the second confirms the
        // purchase in the GUI popup.
        GameRun.Tap("GalaxyMapRoot/Areas/Rim popup/Discover");
        GameRun.Tap("GUIController/map/AreaPopup/Discover");
        // Waiting for Dravik's overlay as well makes sure the new area's planets exist before they
        // are read.
        Assert.True(GameRun.FramesUntil(() => Area(2).discovered == GalaxyMapArea.eDiscoverState.discovered && Overlay("Dravik") != null));

        Assert.Equal(iridium - 300, Profile.iridium);
        Assert.True(CWPlayer.instance.IsAreaDiscovered(2));
        // The planets of a freshly bought area are expected to start out owned by scavengers.
        Assert.Equal(ePlanetOwnerType.Scavenger, P("Dravik").GetPlanetOwnerType());
        Assert.Equal(ePlanetOwnerType.Scavenger, P("Eos").GetPlanetOwnerType());
        string screen = GameRun.ScreenText();
        Assert.Contains("overlay GalaxyMapRoot/Planets/Eos/PlanetOverlay(Clone)", screen);
        // Once the area is discovered, its purchase overlay is no longer printed.
        Assert.DoesNotContain("Rim popup", screen);
    }

    [Fact]
    public void FindingANewOpponentReplacesAnOpponentOfOldAndSavesTheProfile()
    {
        OpenMap();
        // Keeps a reference to the current opponent, so the wait below can detect the replacement
        // by reference.
        GalaxyData.Opponent old = P("Brontes").GetOpponent();
        TapPlanet("Brontes");
        // A freshly found opponent does not offer a replacement yet.
        Assert.DoesNotContain("FindNewOpponent", GameRun.ScreenText());

        // Moving the discovery time back four days (345600 seconds) passes the three-day limit
        // that the rules test checks, so the button appears.
        old.discoverTime -= 4 * 24 * 3600;
        TapPlanet("Brontes");
        GameRun.Tap("GUIController/map/PlanetPopup/Planet/FindNewOpponent");
        // The replacement is a different object, so reference inequality shows that it was found.
        Assert.True(GameRun.FramesUntil(() => P("Brontes").GetOpponent() != old));
        GalaxyData.Opponent found = P("Brontes").GetOpponent();
        // No other players were made in this test, so the found opponent is expected to have id 0.
        Assert.Equal(0u, found.opponentId);
        Assert.True(found.discoverTime > old.discoverTime);
        Assert.DoesNotContain("FindNewOpponent", GameRun.ScreenText());

        MyPlayerProfileTable saved = null;
        GameRun.FramesUntil(() => !AmazonCloud.instance.hasCallsInFlight);   // the save has landed before it is read
        // Loads the profile row from DynamoDB rather than from memory, so the check proves that
        // the save reached the database.
        AmazonCloud.instance.loadAsync<MyPlayerProfileTable, uint>(CWPlayer.m_playerid, (r, id) => saved = r.Result);
        // Matching both the planet and the discovery time tells the new opponent apart from the
        // old one on the same planet.
        Assert.True(GameRun.FramesUntil(() => saved != null && saved.galaxyData.enemyPlanets.Any(o => o.planetId == found.planetId && o.discoverTime == found.discoverTime)), "the new opponent was not saved");
    }

    [Fact]
    public void ScoutingShowsAPlanetWithoutAFightAndGoesBackToTheMap()
    {
        OpenMap();
        Scout("Aurelia");
        string screen = GameRun.ScreenText();
        // With no player on Aurelia, the scout screen's panel shows the planet's name.
        Assert.Contains("/PlayerPanel/Name: Aurelia", screen);
        Assert.Contains("/Attack/Cost: 50", screen);
        Assert.Equal(PlayfieldPlayerController.Mode.Scout, PlayfieldPlayerController.instance.mode);
        // Null entries are skipped, and the scouted base is expected to hold three buildings.
        Assert.Equal(3, Playfield.instance.buildings.Count(b => b != null));

        GameRun.Tap("GUIController/scout/Map");
        // Going back must return both the controller state and the GUI to the map.
        Assert.True(GameRun.FramesUntil(() => GameController.instance.state == GameController.StateID.GalaxyMap && GUIController.instance.isActive(ScreenType.map)));
    }

    [Fact]
    public void AnotherPlayersHomeBaseIsVisitedFromTheMapAndFromChat()
    {
        // OtherPlayer runs first so that matchmaking can find him when the map opens for the new
        // player booted afterwards.
        var other = OtherPlayer();
        OpenMap();
        // Matchmaking put him on the first colony of the area found as the map opened.
        Assert.Equal(other.id, P("Aurelia").GetOpponent().opponentId);
        Assert.Contains("Name: " + other.name, GameRun.ScreenText());
        Scout("Aurelia");
        Assert.Contains("/PlayerPanel/Name: " + other.name, GameRun.ScreenText());
        // His own home base is shown, recognized by a building whose type starts with T_HQ.
        Assert.Contains(Playfield.instance.buildings, b => b != null && b.typeName.StartsWith("T_HQ"));
        GameRun.Tap("GUIController/scout/Map");
        Assert.True(GameRun.FramesUntil(() => GUIController.instance.isActive(ScreenType.map)));

        // A chat visit goes through initiateVisit with only the opponent id filled in.
        GameController.instance.initiateVisit(new GalaxyData.Opponent { opponentId = other.id }, GameController.ScoutFrom.ChatVisit);
        Assert.True(GameRun.FramesUntil(() => GUIController.instance.isActive(ScreenType.scout)));
        string screen = GameRun.ScreenText();
        Assert.Contains("/PlayerPanel/Name: " + other.name, screen);
        // A visit from chat offers no attack button.
        Assert.DoesNotContain("scout/Attack", screen);
        GameRun.Tap("GUIController/scout/Map");
        // Leaving a chat visit returns to the home base, not to the map.
        Assert.True(GameRun.FramesUntil(GameRun.AtHomeBase));
    }

    [Fact]
    public void TheOwnResourceBaseShowsWhatItMakesAndLeadsBackToTheMap()
    {
        OpenMap();
        // Waits for Cydonia to get its opponent before the conquest is applied.
        Assert.True(GameRun.FramesUntil(() => P("Cydonia").GetOpponent() != null));
        CWPlayer.instance.OnResourcebaseConquered(P("Cydonia"));   // as a battle won on it does
        TapPlanet("Cydonia");
        GameRun.Tap("GUIController/map/PlanetPopup/Planet/GoHere");
        Assert.True(GameRun.FramesUntil(() => GUIController.instance.isActive(ScreenType.visit)));
        string screen = GameRun.ScreenText();
        Assert.Contains("/PlayerPanel/Name: Cydonia", screen);
        // The visit screen's production text and the player's own per-hour rate both give 60
        // Carbon.
        Assert.Contains("/Production: 60 Carbon an hour", screen);
        Assert.Equal(60f, CWPlayer.instance.GetResourcePerHour(eResourceType.Carbon));
        // The conquest also records the planet among the player's resource bases.
        Assert.Contains(CWPlayer.instance.galaxyData.myResBases, c => c.planetId == P("Cydonia").planetid);

        GameRun.Tap("GUIController/visit/Map");
        Assert.True(GameRun.FramesUntil(() => GameController.instance.state == GameController.StateID.GalaxyMap && GUIController.instance.isActive(ScreenType.map)));
    }

    [Fact]
    public void TheJournalCountsTheDaysEventsAndOpensADaysSummaryAtTheHomePlanet()
    {
        OpenMap();
        // A single scouting event stamped now lands in today's journal day.
        Mail(new HomebaseScouted { timestamp = TimeUtil.UtcNowInUnix(), opponentID = 7 });

        GameRun.Tap("GUIController/map/Journal");
        string screen = GameRun.ScreenText();
        Assert.Contains("/List/Viewport/Content/JournalDayElement(Clone)/Scouts: 1", screen);
        Assert.Contains("/List/Viewport/Content/JournalElement(Clone)/Title: Your base was scouted", screen);

        GameRun.Tap("GUIController/journal/List/Viewport/Content/JournalDayElement(Clone)/Open");
        // Opening a day pans the map to the home planet and shows that day's summary popup, and
        // waiting on the screen text gives the pan frames to run.
        Assert.True(GameRun.FramesUntil(() => GameRun.ScreenText().Contains("/PlanetPopup/DailySummary/Scouts: 1")));
        Vector3 home = P("HomeBase").transform.position;
        // Vector2.Distance takes x and y only, because the implicit conversion drops the camera's
        // depth.
        Assert.True(Vector2.Distance(MapCamera.transform.position, home) < 15f, "the camera did not pan to the home planet");
        // It goes where the journal's PopupTarget is seen (0.27 of the screen's width), beside the list (from 0.55).
        Assert.True(GameRun.FramesUntil(() => Mathf.Abs(MapCamera.WorldToScreenPoint(home).x - 0.27f * Screen.width) < 50f), "the home planet is not beside the journal's list: " + MapCamera.WorldToScreenPoint(home));
    }

    [Fact]
    public void TheHomeButtonLeadsBackToTheHomeBase()
    {
        OpenMap();
        GameRun.Tap("GUIController/map/Home");
        Assert.True(GameRun.FramesUntil(GameRun.AtHomeBase));
        // The map screen must no longer be active, not merely covered by the home base.
        Assert.False(GUIController.instance.isActive(ScreenType.map));
    }

    // ---- the rules ----

    [Fact]
    public void AnAreaBeyondTheRadarOrTheIridiumIsNotBought()
    {
        OpenMap();
        // Core needs radar level 3, so tapping its overlay shows the requirement instead of a
        // purchase.
        GameRun.Tap("GalaxyMapRoot/Areas/Core popup/Discover");
        Assert.Contains("Radar level 3 needed", GameRun.ScreenText());
        Assert.Contains("Radar: 3", GameRun.ScreenText());

        // Iridium is set directly on the profile, below Rim's price of 300.
        Profile.iridium = 100;
        GameRun.Tap("GalaxyMapRoot/Areas/Rim popup/Discover");
        GameRun.Tap("GUIController/map/AreaPopup/Discover");
        // Ten frames let the refused purchase settle. It is expected to end on a confirm dialog,
        // with the iridium untouched and no area discovered.
        GameRun.Frames(10);
        Assert.True(GUIController.instance.isActive(ScreenType.confirmDialog));
        Assert.Equal(100, Profile.iridium);
        Assert.False(CWPlayer.instance.IsAreaDiscovered(2));
        // Neither area 2 (Rim) nor area 3 is discovered.
        Assert.False(CWPlayer.instance.IsAreaDiscovered(3));
    }

    [Fact]
    public void ANewOpponentCanBeFoundForAnEmptyColonyOrAnOpponentHeldLongerThanTheSheetSays()
    {
        OpenMap();
        Planet brontes = P("Brontes");
        // The limit comes from the economy settings, and the times below assume three days.
        float days = EconomyController.instance.m_daysBeforeNewOpponentButtonIsEnabledForColonies;
        Assert.Equal(3f, days);
        Assert.False(brontes.canFindNewOpponent());
        // Sets the discovery 60 seconds short of the limit, now minus 259200 plus 60, so the
        // button stays off.
        brontes.GetOpponent().discoverTime = TimeUtil.UtcNowInUnix() - (uint)(days * 24 * 3600) + 60;
        Assert.False(brontes.canFindNewOpponent());
        // Another 120 seconds back puts it 60 seconds past the limit.
        brontes.GetOpponent().discoverTime -= 120;
        Assert.True(brontes.canFindNewOpponent());
        // With no opponent recorded for Brontes, the colony counts as empty and can take a new
        // one.
        CWPlayer.instance.galaxyData.enemyPlanets.Remove(brontes.GetOpponent());
        Assert.True(brontes.canFindNewOpponent());
        Assert.False(P("Dravik").canFindNewOpponent());   // undiscovered area
        Assert.False(P("Cydonia").canFindNewOpponent());  // a resource base's scavenger of today
    }

    [Fact]
    public void TheScoutScreenShowsTheAttackCostInRedWhenThePlayerIsShort()
    {
        OpenMap();
        // 49 is one short of the attack cost of 50 that the screen shows.
        Profile.iridium = 49;
        Scout("Brontes");
        Text cost = GameObject.Find("GUIController/scout/Attack/Cost").GetComponent<Text>();
        Assert.Equal("50", cost.text);
        Assert.Equal(Color.red, cost.color);
        // Besides turning red, the cost text has its outline enabled.
        Assert.True(cost.GetComponent<Outline>().enabled);
    }

    [Fact]
    public void TheJournalGroupsEventsByDayAndCountsOnlyAttacksOnThePlayer()
    {
        OpenMap();
        uint now = TimeUtil.UtcNowInUnix();
        // Three events fall on today and one falls two days back. Of the two HomebaseAttacked
        // events, only one is expected to count, and the attack flag tells them apart.
        Mail(new HomebaseScouted { timestamp = now, opponentID = 7 },
            new HomebaseAttacked { timestamp = now, opponentName = "Raider", attack = false },
            new HomebaseAttacked { timestamp = now, opponentName = "Me", attack = true },
            new HomebaseScouted { timestamp = now - 2 * 24 * 3600, opponentID = 8 });
        GameRun.Tap("GUIController/map/Journal");
        JournalDayElement[] days = GameObject.Find("GUIController/journal/List/Viewport/Content").GetComponentsInChildren<JournalDayElement>();
        // There are two day rows: today's and the one from two days back.
        Assert.Equal(2, days.Length);
        // Days are listed newest first: today has one scout and one counted attack, and the
        // earlier day has one scout and no attacks.
        Assert.Equal(new[] { "1", "1" }, new[] { days[0].m_scoutsText.text, days[0].m_attacksText.text });
        Assert.Equal(new[] { "1", "0" }, new[] { days[1].m_scoutsText.text, days[1].m_attacksText.text });
    }
}
