/*
 * Drives the home base the way a player would, with GameRun taps on screen buttons and Program
 * touches and drags on buildings, then checks the results in the player profile, the playfield's
 * buildings and the rendered screen text. The helpers build on each other. build goes through the
 * build screen and the purchase popup. hourPasses moves a running upgrade's start back an hour and
 * waits a few frames. built is build followed by hourPasses. restart waits for cloud saves to
 * finish and then boots again on the same device. Tests that check persistence keep the device
 * string from the first boot for restart. After a restart they fetch buildings, troops and unit
 * descriptors again instead of reusing older references.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The home base's jobs as start/ drives them (taps on the screens' buttons, touches on the buildings),
// each kept after a restart, then the rules they rest on. The game's timers run on the clock: a test
// lets time pass by moving a running process's start back.
public class HomeBaseTests
{
    /// <summary>
    /// Read through the singleton on every use, so after a boot it returns the profile of whichever
    /// player is loaded at that moment.
    /// </summary>
    static PlayerProfileData profile { get { return CWPlayer.instance.m_playerProfile; } }

    /// <summary>
    /// Returns the first building of the type that is active and enabled, or null when there is
    /// none. The null case is what the cancellation test checks once a building has been taken
    /// away. With two of a type, only the earliest in the playfield's list is returned.
    /// </summary>
    static Building building(string type)
    {
        return Playfield.instance.buildings.FirstOrDefault(b => b != null && b.typeName == type && b.isActiveAndEnabled);
    }

    /// <summary>
    /// A property body, so each read renders the screen again and an assertion sees the state after
    /// the latest tap or frames.
    /// </summary>
    static string screen { get { return GameRun.ScreenText(); } }

    /// <summary>
    /// The path is the building's name, then its popup object, then the button. For example,
    /// tapIn("T_HQ", "Upgrade") taps T_HQ/BuildingPopupEnhanced(Clone)/Upgrade.
    /// </summary>
    static void tapIn(string building, string button)
    {
        GameRun.Tap(building + "/BuildingPopupEnhanced(Clone)/" + button);
    }

    /// <summary>
    /// Taps a button of the shared confirm dialog. The default pays with quanta. Tests pass Remove,
    /// Stop, Reinforce or FreeUpgrade for the dialog's other choices.
    /// </summary>
    static void confirm(string button = "BuyWithQuanta")
    {
        GameRun.Tap("GUIController/confirmDialog/" + button);
    }

    // Barracks and a research center built, and the marine's upgrade page opened from its research list.
    static void marineUpgradeOpened()
    {
        built("T_Barracks");
        built("T_Research_center");
        Program.Touch("T_Research_center");
        tapIn("T_Research_center", "Research");
        // Info on the marine's row opens the unit page, and ToUpgrade switches it to the upgrade
        // view that callers then start with Upgrade/Start.
        GameRun.Tap("GUIController/researchCenter/List/Viewport/Content/T_Marine/Info");
        GameRun.Tap("GUIController/buildingUpgrade/ToUpgrade");
    }

    // A landing pad and barracks built, and the pad loaded with marines from its Load button.
    static void marinesOrdered()
    {
        built("T_Landing_pad");
        built("T_Barracks");
        Program.Touch("T_Landing_pad");
        tapIn("T_Landing_pad", "Load");
        // Buying from the pad's list starts the troop loading. Callers rush, cancel or refill it
        // afterwards.
        GameRun.Tap("GUIController/landingPad/List/Viewport/Content/T_Marine/Buy");
    }

    // From the build screen: the type is placed where it fits, then bought with its popup's button.
    static Building build(string type)
    {
        // Three taps: open the economy list, pick the type so it appears on the field unpaid, then
        // pay with the popup's Buy at the spot the game chose.
        GameRun.Tap("GUIController/homebase/Build");
        GameRun.Tap("GUIController/economy/List/Viewport/Content/" + type + "/Buy");
        GameRun.Tap(type + "/Popup/Buy");
        // Looked up by type name, so when an earlier building of the same type exists this can
        // return that one instead of the new one.
        return building(type);
    }

    // An hour goes by for the building's construction or upgrade; it ends on the next frames.
    static Building hourPasses(string type)
    {
        // One hour back is more than the build times the tests see (20 s for the mine, 6 m for the
        // HQ), so the process counts as past its end. First throws when no building of the type is
        // upgrading.
        Playfield.instance.getUpgradingBuildings().First(b => b.typeName == type).m_activeStartUpgradeUTC -= TimeSpan.FromHours(1);
        // The frames give the game's update a chance to see the finished timer and raise the level
        // before it is read.
        GameRun.Frames(3);
        return building(type);
    }

    static Building built(string type)
    {
        build(type);
        // The building comes back after construction at level 1, as the first test checks for the
        // mine.
        return hourPasses(type);
    }

    // What the player did is stored (the game saves on every economy action) before the game is closed.
    static void saved()
    {
        // Frames come first so that a save started by the last action is already in flight when
        // the wait on in-flight calls begins.
        GameRun.Frames(3);
        GameRun.FramesUntil(() => !AmazonCloud.instance.hasCallsInFlight);
    }

    static string restart(string device)
    {
        // Booting before the calls drain could load the profile as it stood before the last
        // action.
        saved();
        return GameRun.BootToHomeBase(device);
    }

    [Fact]
    public void ANewPlayerBuildsAMineMovedIntoPlaceThatStaysAfterARestart()
    {
        // The new player's device is kept so restart boots the same player again.
        string device = GameRun.BootToHomeBase();
        int carbon = profile.carbon, iridium = profile.iridium;
        GameRun.Tap("GUIController/homebase/Build");
        // Built count against the allowed count: none of the uranium mine yet, with room for one
        // at this HQ level.
        Assert.Contains("T_Miner_Uranium/CurrentAndMax: 0 / 1", screen);
        Assert.Contains("T_Miner_Uranium/Details/BuildTime/Time: 20s", screen);
        GameRun.Tap("GUIController/economy/List/Viewport/Content/T_Miner_Uranium/Buy");
        // After the list's Buy the mine stands on the field unpaid, which is why it can still be
        // dragged into place.
        Assert.Equal(Building.eUpgradeProcessType.NotBoughtYet, building("T_Miner_Uranium").m_upgradeTypeInProgess);

        Program.Drag("T_Miner_Uranium 5 -7");
        Assert.Equal(new Vector2(5, -7), building("T_Miner_Uranium").position);
        GameRun.Tap("T_Miner_Uranium/Popup/Buy");
        // The 150 carbon and 150 iridium are charged only by the popup's Buy, not by placing the
        // mine.
        Assert.Equal(new[] { carbon - 150, iridium - 150 }, new[] { profile.carbon, profile.iridium });
        // The timer may show 19 s because up to a second can pass between paying and rendering.
        Assert.Matches("T_Miner_Uranium level 0 at \\(5, -7\\)\n  /Timer/Time: (19|20)s", screen);

        Assert.Equal(1, hourPasses("T_Miner_Uranium").m_level);
        Assert.Contains("T_Miner_Uranium level 1 at (5, -7)", screen);
        restart(device);
        Assert.Contains("T_Miner_Uranium level 1 at (5, -7)", screen);
        // The price is neither refunded nor charged again by the reload.
        Assert.Equal(new[] { carbon - 150, iridium - 150 }, new[] { profile.carbon, profile.iridium });
    }

    [Fact]
    public void TheHqIsUpgradedFromItsPopupWithTheMissingResourcesBoughtAndStaysUpgraded()
    {
        string device = GameRun.BootToHomeBase();
        Program.Touch("T_HQ");
        tapIn("T_HQ", "Info");
        // The HQ's stat at level 1 is 2000.
        Assert.Contains("/Stats/UnitInfoRow(Clone)/Value: 2000", screen);
        GameRun.Tap("GUIController/buildingUpgrade/Close");
        tapIn("T_HQ", "Upgrade");
        Assert.Contains("/Upgrade/Carbon/Amount: 1500", screen);
        Assert.Contains("/Upgrade/Time: 6m", screen);
        // The next level adds 3000, so the expected level-2 value is 2000 + 3000 = 5000, the
        // carbon storage checked after the upgrade.
        Assert.Contains("/Stats/UnitInfoRow(Clone)/Next: +3000", screen);

        // Starting without the 1500 carbon opens the resources panel and the quanta dialog instead
        // of starting at once.
        GameRun.Tap("GUIController/buildingUpgrade/Upgrade/Start");
        Assert.Contains("/Resources/Carbon/Amount: 500", screen);
        // The price is read from the dialog's own label, so the test holds whatever conversion to
        // quanta the game uses.
        int price = int.Parse(GameObject.Find("GUIController/confirmDialog/BuyWithQuanta/Quanta").GetComponent<UnityEngine.UI.Text>().text);
        int quanta = profile.quanta;
        confirm();
        Assert.Equal(quanta - price, profile.quanta);
        // Buying the shortfall with quanta still uses up what was on hand, leaving all three
        // stocks at zero.
        Assert.Equal(new[] { 0, 0, 0 }, new[] { profile.carbon, profile.iridium, profile.uranium });
        Assert.True(building("T_HQ").isUpgrading());

        restart(device);
        // The upgrade in progress was saved and comes back with the reload.
        Assert.True(building("T_HQ").isUpgrading());
        uint xp = profile.xp;
        Assert.Equal(2, hourPasses("T_HQ").m_level);
        // Reaching HQ level 2 grants 15 xp.
        Assert.Equal(xp + 15, profile.xp);
        Assert.Equal(5000, CWPlayer.instance.m_carbonMaxStorage);
        restart(device);
        Assert.Contains("T_HQ level 2", screen);
    }

    [Fact]
    public void TheHqUpgradeDialogListsWhatTheNextLevelUnlocks()
    {
        GameRun.BootToHomeBase();
        Program.Touch("T_HQ");
        tapIn("T_HQ", "Upgrade");
        Assert.Contains("/Unlocks/List/AttackingUnitElement(Clone)/Amount: x1\n  /Unlocks/List/AttackingUnitElement(Clone)/Level: Warehouse", screen);
        Assert.Contains("/Unlocks/List/AttackingUnitElement(Clone)/Amount: x2\n  /Unlocks/List/AttackingUnitElement(Clone)/Level: Land Mine", screen);
    }

    [Fact]
    public void AConstructionIsRushedForTheQuantaTheConfirmDialogShows()
    {
        string device = GameRun.BootToHomeBase();
        build("T_Warehouse");
        int quanta = profile.quanta;
        tapIn("T_Warehouse", "Rush");
        // A warehouse whose construction has just begun costs 1 quanta to rush.
        Assert.Contains("/BuyWithQuanta/Quanta: 1", screen);
        confirm();
        // Paying finishes the construction at once, with no frames needed.
        Assert.Equal(1, building("T_Warehouse").m_level);
        Assert.Equal(quanta - 1, profile.quanta);
        restart(device);
        Assert.Contains("T_Warehouse level 1", screen);
    }

    [Fact]
    public void ARockIsRemovedForItsCostAndGivesWhatItHolds()
    {
        string device = GameRun.BootToHomeBase();
        int carbon = profile.carbon, iridium = profile.iridium, quanta = profile.quanta;
        Program.Touch("Nature_Rock");
        tapIn("Nature_Rock", "Remove");
        Assert.Contains("/Remove/Iridium: 50", screen);
        confirm("Remove");
        // Removal costs 50 iridium and yields 100 carbon, 50 iridium and 1 quanta, so carbon rises
        // by 100, iridium ends where it started and quanta rises by 1.
        Assert.Equal(new[] { carbon + 100, iridium - 50 + 50, quanta + 1 }, new[] { profile.carbon, profile.iridium, profile.quanta });
        // Exactly one Nature_Rock entry is left in the playfield's list after the removal, and
        // again after the reload.
        Assert.Single(Playfield.instance.buildings, b => b.typeName == "Nature_Rock");
        restart(device);
        Assert.Single(Playfield.instance.buildings, b => b.typeName == "Nature_Rock");
    }

    [Fact]
    public void AMinesHourOfProductionIsCollectedIntoTheStockAndShownOnTheHud()
    {
        string device = GameRun.BootToHomeBase();
        int carbon = profile.carbon;
        // With the miner's clock as booted, the popup has no Collect button yet.
        Assert.DoesNotContain("T_Miner_Carbon/Popup/Collect", screen);
        // Moving the last mining time back an hour gives the mine an hour of output to collect.
        building("T_Miner_Carbon").m_miner.m_lastMiningTimeUtc -= TimeSpan.FromHours(1);
        GameRun.Frames(2);
        GameRun.Tap("T_Miner_Carbon/Popup/Collect");
        // The range 200 to 201 allows for the frames that pass between moving the clock and
        // collecting.
        Assert.InRange(profile.carbon - carbon, 200, 201);
        // The frames give the HUD time to show the new stock before it is compared with the
        // profile.
        GameRun.Frames(200);
        Assert.Contains("/Carbon/Frame/Carbon Bar/Amount: " + profile.carbon, screen);
        restart(device);
        Assert.Contains("/Carbon/Frame/Carbon Bar/Amount: " + profile.carbon, screen);
    }

    [Fact]
    public void ALandingPadIsLoadedWithMarinesWhoStandOnItAsTheyFinish()
    {
        string device = GameRun.BootToHomeBase();
        built("T_Landing_pad");
        built("T_Barracks");
        int iridium = profile.iridium;
        Program.Touch("T_Landing_pad");
        tapIn("T_Landing_pad", "Load");
        // One load is ten marines.
        Assert.Contains("T_Marine/BuildAmount: 10x", screen);
        GameRun.Tap("GUIController/landingPad/List/Viewport/Content/T_Marine/Buy");
        CWPlayer.Troop troop = building("T_Landing_pad").m_landingPadComponent.m_troop;
        Assert.True(troop.isLoading());
        // The ten marines cost 200 iridium, 20 each.
        Assert.Equal(iridium - 200, profile.iridium);

        // Start and end are both moved back so that the length of the loading is unchanged. After
        // 45 s, two marines are finished.
        troop.m_loadStartTimeUtc -= TimeSpan.FromSeconds(45);
        troop.m_loadingEnds -= TimeSpan.FromSeconds(45);
        GameRun.Frames(40);
        Assert.Equal(2, troop.m_unitCount);
        restart(device);
        // The troop is fetched again from the reloaded pad, and its loading carried over the
        // restart.
        troop = building("T_Landing_pad").m_landingPadComponent.m_troop;
        Assert.True(troop.isLoading());
        troop.m_loadStartTimeUtc -= TimeSpan.FromHours(1);
        troop.m_loadingEnds -= TimeSpan.FromHours(1);
        GameRun.Frames(40);
        // Counts the screen lines of marine units standing on the first pad. All ten are there
        // once an hour has passed.
        Assert.Equal(10, screen.Split('\n').Count(l => l.StartsWith("unit ") && l.Contains("/LandingPad1/T_Marine/")));
    }

    [Fact]
    public void TheResearchCenterUpgradesAUnitTypeAndItsXpRaisesThePlayer()
    {
        string device = GameRun.BootToHomeBase();
        marineUpgradeOpened();
        // The marine's upgrade to level 2 needs 50 uranium.
        Assert.Contains("/Upgrade/Uranium/Amount: 50", screen);
        Assert.Contains("/Level: Marine: level 2", screen);
        GameRun.Tap("GUIController/buildingUpgrade/Upgrade/Start");
        confirm();
        UnitTypeDescriptor marine = CWPlayer.instance.getUnitTypeDescriptor("T_Marine");
        Assert.True(marine.isUpgrading());

        restart(device);
        GameRun.Frames(3);
        marine = CWPlayer.instance.getUnitTypeDescriptor("T_Marine");
        // After the reload the research center is still busy with a unit upgrade, so the upgrade
        // was stored.
        Assert.Equal(Building.eUpgradeProcessType.UnitUpgrade, building("T_Research_center").m_upgradeTypeInProgess);
        // The value is set after the reload, so the xp the upgrade adds is measured from 90.
        profile.xp = 90;    // 10 short of level 2
        marine.m_upgradeStartTimeUtc -= TimeSpan.FromHours(1);
        marine.m_upgradeEndTimeUtc -= TimeSpan.FromHours(1);
        GameRun.Frames(40);
        Assert.Equal(2, marine.m_level);
        // 110 - 90 = 20 xp from the unit upgrade, which crosses the 100 needed for level 2.
        Assert.Equal(110u, profile.xp);
        Assert.Equal(2, CWPlayer.instance.m_xpLevel);
        restart(device);
        Assert.Equal(2, CWPlayer.instance.getUnitTypeDescriptor("T_Marine").m_level);
    }

    [Fact]
    public void AConstructionThatEndsWhileTheGameIsClosedIsFinishedOnTheNextStart()
    {
        string device = GameRun.BootToHomeBase();
        uint xp = profile.xp;
        build("T_Warehouse");
        saved();
        // An hour later the game is closed (it saves as it goes to the background) ...
        building("T_Warehouse").m_activeStartUpgradeUTC -= TimeSpan.FromHours(1);
        // Called directly, as going to the background would, with the start already an hour back,
        // so the stored construction is past its end.
        GameController.instance.SavePlayerData(GameController.SaveFlags.Profile | GameController.SaveFlags.Planet, "closed", true);
        while (AmazonCloud.instance.hasCallsInFlight) System.Threading.Thread.Sleep(5);
        // ... and started again.
        GameRun.BootToHomeBase(device);
        // The next start finishes the construction within three frames.
        GameRun.Frames(3);
        Assert.Equal(1, building("T_Warehouse").m_level);
        // Finishing a warehouse gives 5 xp.
        Assert.Equal(xp + 5, profile.xp);
    }

    [Fact]
    public void ACargoShipBringsWhatThePlayersResourceBaseMadeToTheHud()
    {
        GameRun.BootToHomeBase();
        GalaxyMapController.instance.discoverArea(GalaxyMapAreaEditor.instance.getArea(1));     // with Cydonia, a carbon base
        GameRun.FramesUntil(() => CWPlayer.instance.IsAreaDiscovered(1));
        CWPlayer.instance.OnResourcebaseConquered(PlanetController.instance.getPlanet("Cydonia"));   // as a battle won on it does
        // The table holds Unix seconds, so 3600 moves the last collection back one hour and gives
        // the conquered base an hour of output.
        profile.GetPlayerProfileTable().carbonLastCollected -= 3600;
        int carbon = profile.carbon;
        // The game's own figure for what is uncollected right now. The cargo ship should deliver
        // it, give or take one for the time in between.
        int made = CWPlayer.instance.GetUncollectedResourceFromBases(eResourceType.Carbon, TimeUtil.UtcNowInUnix());
        // Waits up to 300 frames for the cargo ship's collect popup to appear.
        Assert.True(GameRun.FramesUntil(() => GameObject.Find("T_Flyer_Cargoship_Carbon/FlyerCargoPopup(Clone)/Collect") != null, 300));
        GameRun.Tap("T_Flyer_Cargoship_Carbon/FlyerCargoPopup(Clone)/Collect");
        Assert.InRange(profile.carbon - carbon, made, made + 1);
        GameRun.Frames(200);
        Assert.Contains("/Carbon/Frame/Carbon Bar/Amount: " + profile.carbon, screen);
    }

    [Fact]
    public void AnUpgradeThatEndsWhileThePlayerIsOnTheMapIsFinishedOnTheWayBack()
    {
        GameRun.BootToHomeBase();
        build("T_Warehouse");
        uint xp = profile.xp;
        GameRun.Tap("GUIController/homebase/Map");
        Assert.True(GameRun.FramesUntil(() => GUIController.instance.isActive(ScreenType.map)));
        // On the map, the warehouse's construction runs as an offline timer held by the player
        // instead of on the building.
        OfflineUpgradeTimer timer = CWPlayer.instance.m_offlineUpgradeTimers.Single(t => t.m_typeName == "T_Warehouse");
        timer.m_endTime -= TimeSpan.FromHours(1);
        GameRun.Frames(40);
        // The stored homebase record identifies buildings by the MurMurHash3 of the type name. It
        // reaches level 1 while the player is still on the map.
        Assert.Equal(1, profile.homebase.buildings.Single(b => b.buildingId == (uint)MurMurHash3.Hash("T_Warehouse")).level);
        GameRun.Tap("GUIController/map/Home");
        Assert.True(GameRun.FramesUntil(GameRun.AtHomeBase));
        GameRun.Frames(3);
        // Back at the base, the live building matches the record and the 5 xp was granted once.
        Assert.Equal(1, building("T_Warehouse").m_level);
        Assert.Equal(xp + 5, profile.xp);
    }

    [Fact]
    public void AWonBattlesSurvivorsStandOnTheirPadBackHomeWithItsLoadAndRefill()
    {
        GameRun.BootToHomeBase();
        marinesOrdered();
        // Rushing all training fills the pad with its ten marines before leaving the base.
        GameRun.Tap("GUIController/homebase/Troops/RushAll");
        confirm();
        GameRun.Tap("GUIController/homebase/Map");
        Assert.True(GameRun.FramesUntil(() => GameController.instance.state == GameController.StateID.GalaxyMap, 300));
        GameRun.Frames(30);
        GameRun.Tap("GalaxyMapRoot/Planets/Brontes/PlanetOverlay(Clone)/Icon");
        GameRun.Tap("GUIController/map/PlanetPopup/Planet/Attack");
        // Attacking Brontes starts the battle. Up to 600 frames are allowed for it to reach the
        // prepare state.
        Assert.True(GameRun.FramesUntil(() => BattleController.instance.currentState == BattleController.StateID.Prepare, 600));
        GameRun.Frames(2);
        GameRun.Tap("GUIController/battle/Ship Units Layout Group/Unit Button 0 T_Marine");
        Program.Touch("DropzoneSouth");
        // Selecting the marine button and touching the south drop zone deploys all ten.
        Assert.True(GameRun.FramesUntil(() => BattleController.instance.activeUnitCount == 10, 120));
        // Each of four marines takes a hit equal to its current HP, leaving six survivors.
        foreach (Unit u in BattleController.instance.Units.Take(4)) u.onHit(u.curHP);
        // Destroying every building on the enemy field wins the battle.
        foreach (Building b in Playfield.instance.buildings) b.selfDestroy();
        Assert.True(GameRun.FramesUntil(() => GameRun.ScreenText().Contains("/Victory/Title: Victory"), 600));
        GameRun.Tap("GUIController/evaluate/Continue");
        Assert.True(GameRun.FramesUntil(() => GameController.instance.state == GameController.StateID.GalaxyMap, 300));
        GameRun.Frames(30);
        GameRun.Tap("GUIController/map/Home");
        Assert.True(GameRun.FramesUntil(GameRun.AtHomeBase, 300));
        GameRun.Frames(3);
        // The six survivors stand on their pad at home.
        Assert.Equal(6, screen.Split('\n').Count(l => l.StartsWith("unit ") && l.Contains("/LandingPad1/T_Marine/")));
        Program.Touch("T_Landing_pad");
        tapIn("T_Landing_pad", "Load");
        Assert.Contains("/Amount: 6x", screen);
        // The pad loads the six and offers to refill the other four of its ten.
        Assert.Contains("/Refill/Amount: 4x", screen);
    }

    // ---- the rules the jobs rest on ----

    [Fact]
    public void ABuildingAtItsMaximumForTheHqLevelIsNotPlaced()
    {
        GameRun.BootToHomeBase();
        GameRun.Tap("GUIController/homebase/Build");
        // The carbon mine is already at 1 of the 1 allowed.
        Assert.Contains("T_Miner_Carbon/CurrentAndMax: 1 / 1", screen);
        GameRun.Tap("GUIController/economy/List/Viewport/Content/T_Miner_Carbon/Buy");
        // Tapping Buy at the maximum adds no second carbon mine to the field.
        Assert.Single(Playfield.instance.buildings, b => b.typeName == "T_Miner_Carbon");
    }

    [Fact]
    public void ABuildingDroppedWhereItDoesNotFitGoesBackToWhereItWasLifted()
    {
        GameRun.BootToHomeBase();
        Vector2 place = built("T_Warehouse").position;
        Program.Touch("T_Warehouse");
        // (1, 1) is a spot where the warehouse does not fit, so after the drop it is back where it
        // stood.
        Program.Drag("T_Warehouse 1 1");
        Assert.Equal(place, building("T_Warehouse").position);
        // (5, -7) fits, as it did for the mine in the first test.
        Program.Drag("T_Warehouse 5 -7");
        Assert.Equal(new Vector2(5, -7), building("T_Warehouse").position);
    }

    [Fact]
    public void TouchesPanTheViewPastTheSelectedHqWithoutMovingItAndALongDragLandsWhereTold()
    {
        GameRun.BootToHomeBase();
        Program.Touch("T_HQ");
        Program.Touch("T_Miner_Iridium");
        // Touching the HQ and then another building leaves the HQ at the origin.
        Assert.Equal(Vector2.zero, building("T_HQ").position);
        Program.Touch("T_HQ");
        Program.Drag("T_HQ 10 -20");
        // Only the explicit drag moves the HQ to (10, -20).
        Assert.Equal(new Vector2(10, -20), building("T_HQ").position);
    }

    [Fact]
    public void CancellingAConstructionGivesHalfItsCostBackAndTakesTheBuildingAway()
    {
        GameRun.BootToHomeBase();
        int carbon = profile.carbon;
        build("T_Warehouse");
        tapIn("T_Warehouse", "Cancel");
        confirm("Stop");
        // Half comes back, so a net loss of 100 carbon means the warehouse cost 200.
        Assert.Equal(carbon - 100, profile.carbon);
        // The building is removed a frame or two after the cancel, so the lookup waits for that.
        GameRun.Frames(2);
        Assert.Null(building("T_Warehouse"));
    }

    [Fact]
    public void TheRushPriceFallsAsTheUpgradeRuns()
    {
        GameRun.BootToHomeBase();
        build("T_Warehouse");
        Building hq = building("T_HQ");
        hq.startUpgrade(GameData.instance.getUpgradeRequirement("T_HQ", 3), true);     // 24 minutes
        // The price for all 24 minutes still to run.
        int full = hq.calculateRemainingUpgradeQuanta();
        hq.m_activeStartUpgradeUTC -= TimeSpan.FromMinutes(18);
        // After 18 of 24 minutes a quarter remains, so the price is the full one divided by 4 and
        // rounded up. For example, a full price of 10 gives ceil(2.5) = 3.
        Assert.Equal(Mathf.CeilToInt(full / 4f), hq.calculateRemainingUpgradeQuanta());
    }

    [Fact]
    public void ABusyBuilderIsFinishedForQuantaBeforeTheNextConstruction()
    {
        GameRun.BootToHomeBase();
        build("T_Warehouse");
        int quanta = profile.quanta;
        GameRun.Tap("GUIController/homebase/Build");
        GameRun.Tap("GUIController/economy/List/Viewport/Content/T_Landing_pad/Buy");
        // The warehouse under construction occupies the builder, so ordering a pad asks to finish
        // it first.
        Assert.Contains("/Title: All builders are busy", screen);
        confirm();
        Assert.Equal(1, building("T_Warehouse").m_level);
        // Finishing the warehouse this way costs the same 1 quanta as a rush.
        Assert.Equal(quanta - 1, profile.quanta);
        // With the builder free again, the pad's own Buy starts its construction.
        GameRun.Tap("T_Landing_pad/Popup/Buy");
        Assert.True(building("T_Landing_pad").isUpgrading());
    }

    [Fact]
    public void TooFewQuantaOpenTheNotEnoughQuantaDialog()
    {
        GameRun.BootToHomeBase();
        build("T_Warehouse");
        // With zero quanta, the rush's confirm cannot be paid.
        profile.quanta = 0;
        tapIn("T_Warehouse", "Rush");
        confirm();
        Assert.True(GUIController.instance.isActive(ScreenType.notEnoughQuantaDialog));
        // The failed payment leaves the construction running.
        Assert.True(building("T_Warehouse").isUpgrading());
    }

    [Fact]
    public void AFreeUpgradeTokenPaysForAnInstantUpgrade()
    {
        GameRun.BootToHomeBase();
        // One token and no quanta, so only the token can pay for the instant upgrade.
        profile.instantUpgradeTokens = 1;
        profile.quanta = 0;
        Program.Touch("T_HQ");
        tapIn("T_HQ", "Upgrade");
        GameRun.Tap("GUIController/buildingUpgrade/Upgrade/Instant");
        confirm("FreeUpgrade");
        Assert.Equal(2, building("T_HQ").m_level);
        // The instant upgrade took the HQ to level 2 and used up the token.
        Assert.Equal(0, profile.instantUpgradeTokens);
    }

    [Fact]
    public void WhatDoesNotFitInTheStorageStaysInTheMine()
    {
        GameRun.BootToHomeBase();
        // 50 below the maximum leaves room for 50 of the roughly 200 an hour of mining yields.
        profile.carbon = CWPlayer.instance.m_carbonMaxStorage - 50;
        Miner miner = building("T_Miner_Carbon").m_miner;
        miner.m_lastMiningTimeUtc -= TimeSpan.FromHours(1);
        GameRun.Frames(2);
        GameRun.Tap("T_Miner_Carbon/Popup/Collect");
        Assert.Equal(CWPlayer.instance.m_carbonMaxStorage, profile.carbon);
        // About 200 - 50 = 150 stays in the mine, plus or minus one for timing.
        Assert.InRange(miner.getCollectableResources(), 149, 151);
    }

    [Fact]
    public void TrainingIsRushedRefilledAndCancelledFromTheHomeBase()
    {
        GameRun.BootToHomeBase();
        marinesOrdered();
        // Troop 0 is the one the pad from marinesOrdered loads.
        CWPlayer.Troop troop = CWPlayer.instance.getTroop(0);
        int quanta = profile.quanta;
        GameRun.Tap("GUIController/homebase/Troops/RushAll");
        confirm();
        Assert.Equal(10, troop.m_unitCount);
        // Rushing all training costs some quanta and completes the ten.
        Assert.True(profile.quanta < quanta);

        // The count is set directly, as if six had been lost.
        troop.m_unitCount = 4;
        // Asks the troop panel to refresh, so that the Reinforce button reflects the six missing.
        TroopInstantUpgrade.requestUpdate();
        GameRun.Frames(2);
        int iridium = profile.iridium;
        GameRun.Tap("GUIController/homebase/Troops/Reinforce");
        // Six marines at 20 iridium each cost 120.
        Assert.Contains("/Reinforce/Iridium: 120", screen);
        Assert.Contains("/Troops/AttackingUnitElement(Clone)/Amount: 6\n  /Troops/AttackingUnitElement(Clone)/Level: Marine", screen);
        confirm("Reinforce");
        Assert.Equal(iridium - 120, profile.iridium);
        Assert.Equal(10, troop.m_unitCount);

        troop.m_unitCount = 4;     // six fell in a battle
        Program.Touch("T_Landing_pad");
        tapIn("T_Landing_pad", "Load");
        // The pad's view shows the four it holds and the six it can refill.
        Assert.Contains("/Amount: 4x", screen);
        Assert.Contains("/Refill/Amount: 6x", screen);
        iridium = profile.iridium;
        GameRun.Tap("GUIController/landingPadOccupied/Refill");
        Assert.True(troop.isLoading());
        // The refill costs the same 120 for six and starts loading.
        Assert.Equal(iridium - 120, profile.iridium);
        GameRun.Frames(2);
        tapIn("T_Landing_pad", "Cancel");
        confirm("Stop");
        Assert.False(troop.isLoading());
        Assert.Equal(4, troop.m_unitCount);
        // Cancelling keeps the four and gives back part of the 120.
        Assert.True(profile.iridium > iridium - 120);
    }

    [Fact]
    public void CancellingAUnitUpgradeGivesHalfItsCostBack()
    {
        GameRun.BootToHomeBase();
        built("T_Barracks");
        built("T_Research_center");
        // Enough of every resource to start the upgrade without quanta.
        profile.carbon = 1000;
        profile.iridium = 1000;
        profile.uranium = 100;
        UnitTypeDescriptor marine = CWPlayer.instance.getUnitTypeDescriptor("T_Marine");
        // Started through the descriptor instead of the research screen.
        marine.startUpgrade(true);
        int carbon = profile.carbon;
        GameRun.Frames(3);
        Program.Touch("T_Research_center");
        tapIn("T_Research_center", "Cancel");
        confirm("Stop");
        Assert.False(marine.isUpgrading());
        // Half comes back, so 200 carbon returned means a carbon price of 400.
        Assert.Equal(carbon + 200, profile.carbon);
        Assert.Equal(1, marine.m_level);
    }

    [Fact]
    public void CancellingAUnitUpgradeWhoseUraniumWasBoughtGivesHalfItsRealCostBack()
    {
        GameRun.BootToHomeBase();
        marineUpgradeOpened();
        GameRun.Tap("GUIController/buildingUpgrade/Upgrade/Start");
        confirm();
        // Read after paying, so the refund is measured from what is left once the bought uranium
        // is charged.
        int carbon = profile.carbon, iridium = profile.iridium, quanta = profile.quanta;
        GameRun.Frames(3);
        Program.Touch("T_Research_center");
        tapIn("T_Research_center", "Cancel");
        confirm("Stop");
        // Carbon and iridium get 200 each back. Uranium ends at 25, half of the 50 listed, and the
        // quanta that bought it are not returned.
        Assert.Equal(new[] { carbon + 200, iridium + 200, 25, quanta }, new[] { profile.carbon, profile.iridium, profile.uranium, profile.quanta });
    }

    [Fact]
    public void EachLandingPadTakesTheNextFreeMarker()
    {
        GameRun.BootToHomeBase();
        // Enough carbon and iridium for two pads.
        profile.carbon = profile.iridium = 1000;
        built("T_Landing_pad");
        // The first pad takes marker 0.
        Assert.Equal(0, building("T_Landing_pad").m_landingPadComponent.m_markerIndex);
        Building hq = building("T_HQ");
        // Started directly on the HQ, followed by frames before the second pad is built.
        hq.startUpgrade(null, false);
        GameRun.Frames(3);
        built("T_Landing_pad");
        int[] markers = Playfield.instance.buildings.Where(b => b.typeName == "T_Landing_pad").Select(b => b.m_landingPadComponent.m_markerIndex).OrderBy(i => i).ToArray();
        // The second pad takes marker 1.
        Assert.Equal(new[] { 0, 1 }, markers);
        // The second pad stands at (-7, 25).
        Assert.Contains("T_Landing_pad level 1 at (-7, 25)", screen);
    }
}
