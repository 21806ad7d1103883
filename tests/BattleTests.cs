/*
 * Drives whole battles through the UI as a player would. Helpers boot a player, give him troops
 * and optional buildings, open the galaxy map and attack a planet, then deploy troops by tapping a
 * troop button and the south drop zone. Tests either let the fight run or force an outcome by
 * hitting units, destroying buildings or shortening the timer. They then check BattleController,
 * the player profile, the replay data and the screen text. Several tests keep a device folder and
 * later boot back into it with BootToHomeBase(device), so the order of boots decides whose profile
 * CWPlayer.instance holds at each step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Amazon.DynamoDBv2.Model;
using PlayFab.ClientModels;
using UnityEngine;
using Xunit;

// Battles as the player fights them: a new player with troops taps Brontes on the galaxy map (an NPC
// base: HQ, two miners, a turret) and its attack button, taps a troop's button on the battle screen
// and a drop zone on the playfield, and watches the fight, its end and its replay.
public class BattleTests
{
    /// <summary>
    /// Read through the property on each use, so it follows whichever controller instance is
    /// current after a boot.
    /// </summary>
    static BattleController Battle { get { return BattleController.instance; } }

    // A new player of the troops' race at home with these troops ("type count"; a factory unlocks
    // the race's weaponries, a radar of level 2 the weekly events) attacks Brontes from the map.
    static void Attack(bool factory, params string[] troops)
    {
        Attack("Brontes", factory, troops);
    }

    // The same player attacks the planet of that name; his device folder is returned.
    static string Attack(string planet, bool factory, params string[] troops)
    {
        // Boots a fresh player and keeps his device folder, so a test can later boot back into
        // him.
        string device = GameRun.BootToHomeBase();
        // The race comes from the first troop's two-letter prefix: "A_" means Alterian and
        // anything else Terran. For example, "T_Marine 4" gives "T_" and Terran, and the same
        // prefix builds the names "T_Factory" and "T_Radar".
        string race = troops[0].Substring(0, 2);
        CWPlayer.instance.m_playerProfile.race = (byte)(race == "A_" ? CWPlayer.eRaceType.Alterian : CWPlayer.eRaceType.Terran);
        if (factory)
        {
            // Placed at fixed playfield spots, with the factory at level 1 and the radar at level
            // 2.
            Playfield.instance.createBuilding(race + "Factory", 1, new Vector2(20, -20));
            Playfield.instance.createBuilding(race + "Radar", 2, new Vector2(-14, -10));
        }
        foreach (string troop in troops)
        {
            // Each entry is split on its space into type and count, so "T_Marine 4" adds four
            // T_Marine. An entry without a count, or with a count that isn't a number, throws
            // here.
            CWPlayer.instance.addTroop(troop.Split(' ')[0], int.Parse(troop.Split(' ')[1]), 1);
        }
        GameRun.Tap("GUIController/homebase/Map");
        // Waits up to 300 frames for the map state. The planet's overlay icon is then waited for
        // on its own before it is tapped.
        Assert.True(GameRun.FramesUntil(() => GameController.instance.state == GameController.StateID.GalaxyMap, 300));
        Assert.True(GameRun.FramesUntil(() => GameObject.Find("GalaxyMapRoot/Planets/" + planet + "/PlanetOverlay(Clone)/Icon")));
        GameRun.Tap("GalaxyMapRoot/Planets/" + planet + "/PlanetOverlay(Clone)/Icon");
        GameRun.Tap("GUIController/map/PlanetPopup/Planet/Attack");
        // Prepare is the state in which the first test reads the countdown; up to 600 frames are
        // allowed to reach it.
        Assert.True(GameRun.FramesUntil(() => Battle.currentState == BattleController.StateID.Prepare, 600));
        GameRun.Frames(2);
        return device;
    }

    // A troop's button, then the south drop zone on the playfield (panned to it).
    static void Deploy(string button)
    {
        // The button path names the layout slot and troop type, e.g. "Unit Button 0 T_Marine".
        // Program.Touch then touches the object named "DropzoneSouth".
        GameRun.Tap("GUIController/battle/Ship Units Layout Group/" + button);
        Program.Touch("DropzoneSouth");
    }

    // Another player, new (his base has rocks), with a radar under construction, whom matchmaking
    // for colonies (his "pdr" statistic) puts on Aurelia; away for longer than the 90 seconds an
    // online player is shielded from attacks (CWPlayer.checkSetUserState). Returns his device.
    static string OtherPlayer()
    {
        string device = GameRun.BootToHomeBase();
        // Builds a radar from the economy screen: Build, then the T_Radar entry's Buy, then the
        // popup's confirm.
        GameRun.Tap("GUIController/homebase/Build");
        GameRun.Tap("GUIController/economy/List/Viewport/Content/T_Radar/Buy");
        GameRun.Tap("T_Radar/Popup/Buy");
        bool done = false, away = false;
        // Sets the "pdr" statistic to 0 through PlayFab; an error fails the test from inside its
        // callback.
        PlayfabCall.UpdatePlayerStatistics(new UpdatePlayerStatisticsRequest { Statistics = new List<StatisticUpdate> { new StatisticUpdate { StatisticName = "pdr", Value = 0 } } }, r => done = true, e => Assert.Fail(e.ErrorMessage));
        // The profile table is keyed by the numeric player id, sent as a DynamoDB N attribute in
        // its string form.
        var key = new Dictionary<string, AttributeValue> { { "playerid", new AttributeValue { N = CWPlayer.m_playerid.ToString() } } };
        // Removes the ustatets attribute from this player's profile row. Success is read as the
        // callback's Exception being null.
        AmazonCloud.instance.updateItem(new UpdateItemRequest { TableName = "profile", Key = key, UpdateExpression = "REMOVE ustatets" }, r => away = r.Exception == null);
        // Waits for both callbacks and for AmazonCloud to have no calls in flight, so the next
        // boot begins with nothing of this player still pending.
        Assert.True(GameRun.FramesUntil(() => done && away && !AmazonCloud.instance.hasCallsInFlight));
        return device;
    }

    static bool Ended()
    {
        // Either state counts as a finished battle.
        return Battle.currentState == BattleController.StateID.Eval || Battle.currentState == BattleController.StateID.CloseBattle;
    }

    static Building Building(string type)
    {
        // First throws if no building has that name, so a missing type fails the test at once.
        return Playfield.instance.buildings.First(b => b.name == type);
    }

    static string EndState()
    {
        // A one-line fingerprint of the outcome: the victory flag, each unit's name, position and
        // HP, then each building's name and HP. Replays are compared on this string, so any drift
        // in a position or an HP breaks equality.
        return Battle.m_victory + " " + string.Join(" ", Battle.Units.Select(u => u.name + u.position + u.curHP))
            + " | " + string.Join(" ", Playfield.instance.buildings.Select(b => b.name + b.curHP));
    }

    [Fact]
    public void BattleScreenShowsTheTroopsWeaponriesEnergyAndTimer()
    {
        // The factory and radar unlock the Terran weaponries; four marines and one hero fill two
        // troop buttons.
        Attack(true, "T_Marine 4", "T_Hero 1");

        string screen = GameRun.ScreenText();
        Assert.Contains("Unit Button 0 T_Marine/Amount Text: x4", screen);
        Assert.Contains("Unit Button 1 T_Hero/Amount Text: x1", screen);
        foreach (string weaponry in new[] { "T_rage", "T_Photon_torpedoes", "T_Medkit", "T_Homing_beacon", "T_EMP", "T_Hero_missile" })
        {
            // Slot numbers are matched by \d, so the check doesn't depend on the order of the
            // ability buttons. The trailing newline ends the name, so no longer name can satisfy a
            // shorter one.
            Assert.Matches("button GUIController/battle/Abilities Layout Group/Ability Button \\d " + weaponry + "\n", screen);
        }
        // A fresh battle shows 10 energy and a 30-second countdown before anything is deployed.
        Assert.Contains("/Energy Amount/Text: 10", screen);
        Assert.Contains("/Countdown/Remaining Time: 0:30", screen);
        Assert.Contains("/Countdown/Battle Starts Text: Battle starts in", screen);
    }

    [Fact]
    public void TroopButtonAndDropZoneTapRecordADeployThatTheCarrierLands()
    {
        // No factory, so the player has troops only.
        Attack(false, "T_Marine 4", "T_Tank 2");

        Deploy("Unit Button 0 T_Marine");

        // One tap and one touch must leave exactly one command in the replay: for troop slot 0,
        // landing in the south zone's band of y from -50 to -35.
        DeployTroopCommandData deploy = Assert.IsType<DeployTroopCommandData>(GameController.instance.gcp.replayData.m_commandData.Single());
        Assert.Equal(0, deploy.troopIdx);
        Assert.InRange(deploy.groundPosY, -50f, -35f);
        // Deploying takes the battle from Prepare straight into Battle, without waiting out the
        // countdown.
        Assert.Equal(BattleController.StateID.Battle, Battle.currentState);
        // Each marine costs one energy (ten marines take all ten in a later test), so four marines
        // leave 6 of 10.
        Assert.Contains("/Energy Amount/Text: 6", GameRun.ScreenText());
        // The four marines become active within 120 frames, all inside the same band as the
        // recorded drop point.
        Assert.True(GameRun.FramesUntil(() => Battle.activeUnitCount == 4, 120));
        Assert.All(Battle.activeUnits, u => Assert.InRange(u.position.y, -50f, -35f));
        // With 6 energy left, the tank button must still be enabled.
        Assert.DoesNotContain("Unit Button 1 T_Tank (disabled)", GameRun.ScreenText());
    }

    [Fact]
    public void UnitsWalkAroundTheBuildingsDestroyThemTheTurretFiresBackAndTheLootIsPaidOnce()
    {
        Attack(false, "T_Marine 4", "T_Tank 2");
        // Read before the fight, because it is what the victory screen and the profile must show
        // afterwards.
        Loot loot = PlanetController.instance.getPlanet("Brontes").GetPlanetLoot();
        PlayerProfileData profile = CWPlayer.instance.m_playerProfile;
        // Baselines for checking that the loot is added exactly once.
        int iridium = profile.iridium, carbon = profile.carbon;
        Deploy("Unit Button 0 T_Marine");
        Deploy("Unit Button 1 T_Tank");

        // Up to 3000 frames for the units to take the whole base.
        Assert.True(GameRun.FramesUntil(Ended, 3000));

        Assert.True(Battle.m_victory);
        Assert.All(Playfield.instance.buildings, b => Assert.False(b.isAlive));
        // Some unit ended below full HP, which shows the defence hit back.
        Assert.Contains(Battle.Units, u => u.curHP < u.m_maxHP);
        // Paths that don't run straight were searched around the buildings and recorded for the replay.
        Assert.NotEmpty(GameController.instance.gcp.replayData.m_pathData);
        Assert.True(loot.Iridium > 0 && loot.Carbon > 0);
        string screen = GameRun.ScreenText();
        Assert.Contains("/Victory/Title: Victory", screen);
        Assert.Contains("/Victory/Reward/Iridium/Amount: " + loot.Iridium, screen);
        Assert.Contains("/Victory/Reward/Carbon/Amount: " + loot.Carbon, screen);
        // Iridium is already paid when the battle ends, before Continue is tapped.
        Assert.Equal(iridium + loot.Iridium, profile.iridium);
        GameRun.Tap("GUIController/evaluate/Continue");
        Assert.True(GameRun.FramesUntil(() => GameController.instance.state == GameController.StateID.GalaxyMap, 300));
        // Sixty frames on the map, then the same totals again: leaving the evaluation screen must
        // not pay the loot a second time.
        GameRun.Frames(60);
        Assert.Equal(iridium + loot.Iridium, profile.iridium);
        Assert.Equal(carbon + loot.Carbon, profile.carbon);
    }

    [Theory]
    [InlineData("T_Marine", "T_Hero")]
    [InlineData("A_Trooper", "A_Hero")]
    public void WeaponriesDoWhatTheySay(string t, string hero)
    {
        // The factory and radar make the race's weaponries available alongside the hero's own.
        Attack(true, t + " 4", hero + " 1");
        Deploy("Unit Button 0 " + t);
        Deploy("Unit Button 1 " + hero);
        // Lets the units land and move in before any weaponry is used.
        GameRun.Frames(300);
        Battle.m_calculatedActionPoints = 100; // enough for every weaponry in turn
        int raged = 0;
        // Counts rage starts on every unit; the T_rage case waits on this counter.
        foreach (Unit u in Battle.Units) u.m_onStartRage += () => raged++;
        CWPlayer player = CWPlayer.instance;
        // The hero's own first: EMP and hacking stun the units near their target too.
        foreach (int i in Enumerable.Range(0, player.nAvailableWeaponries()).OrderBy(i => player.getAvailableWeaponryPrefab(i).m_isHeroWeaponry ? 0 : 1))
        {
            // Buildings and their HP are re-read on each pass, because earlier weaponries have
            // already damaged them.
            string name = player.getAvailableWeaponryPrefab(i).typeName;
            Building hq = Building("T_HQ"), iridium = Building("T_Miner_Iridium"), carbon = Building("T_Miner_Carbon"), turret = Building("T_Turret");
            float hqHP = hq.curHP, iridiumHP = iridium.curHP, carbonHP = carbon.curHP;
            // The units' centroid. Weaponries without a building target, such as rage, medkit or
            // shield, are aimed here.
            Vector2 units = Battle.Units.Aggregate(Vector2.zero, (sum, u) => sum + u.position) / Battle.Units.Count;
            Vector2 at = units;
            // Each weaponry is aimed, by a substring of its name, at the building whose HP or
            // state its wait below checks.
            if (name.Contains("Photon") || name.Contains("Pulse")) at = iridium.position;
            if (name.Contains("Seismic") || name.Contains("beacon")) at = carbon.position;
            if (name.Contains("EMP") || name.Contains("Hacking")) at = turret.position;
            if (name.Contains("missile")) at = hq.position;
            if (name.Contains("Medkit") || name.Contains("healing"))
            {
                // Healing needs something to heal, so every unit first loses 50 HP.
                foreach (Unit u in Battle.Units) u.onHit(50f);
            }
            if (name.Contains("healing"))
            {
                // The hero's wave heals what is on its right as it faces the target.
                Vector2 toUnits = (units - Battle.m_hero.position).normalized;
                // Turning the direction to the units, (x, y), a quarter turn gives (-y, x), and
                // the aim point is 10 units from the hero along it. For example, units due east,
                // (1, 0), give (0, 1), a point 10 units north of the hero, which puts the units on
                // the wave's right.
                at = Battle.m_hero.position + new Vector2(-toUnits.y, toUnits.x) * 10f;
            }
            // HP snapshot taken after the damage and before the deploy, indexed like Battle.Units,
            // for the heal checks.
            float[] hp = Battle.Units.Select(u => u.curHP).ToArray();
            // Deploys weaponry i at the aim point directly through the game controller, rather
            // than by tapping its button.
            GameController.instance.gcp.deployWeaponry(i, at, Camera.main.transform.position);
            Func<bool> done;
            // Each weaponry is judged by its own visible effect. The HP thresholds of 300, 100 and
            // 3000 are the least damage one use must do.
            switch (name)
            {
                case "T_rage": done = () => raged > 0; break;
                case "T_Medkit": case "A_Hero_healing": done = () => Battle.Units.Where(u => u != Battle.m_hero).All(u => u.curHP > hp[Battle.Units.IndexOf(u)]); break;
                case "A_Shield": done = () => Battle.Units.All(u => ShieldAbility.IsInShieldRange(u.transform.position) != null); break;
                case "A_Invisibility": done = () => Battle.Units.All(u => !u.isVisible); break;
                case "T_Homing_beacon": case "A_Homing_beacon": done = () => Battle.hasFlare(); break;
                case "T_EMP": case "A_Hacking": done = () => turret.isStunned; break;
                case "T_Photon_torpedoes": case "A_Pulse_cannon": done = () => iridiumHP - iridium.curHP >= 300f; break;
                case "A_Seismic_disruptor": done = () => carbonHP - carbon.curHP >= 100f; break;
                case "T_Hero_missile": done = () => hqHP - hq.curHP >= 3000f; break;
                // A name without a case here never completes, so it fails after 360 frames with
                // the name as the message.
                default: done = () => false; break;
            }
            Assert.True(GameRun.FramesUntil(done, 360), name);
        }
        // The count is six for Terrans and seven for Alterians, so an added or removed weaponry
        // fails here even when every listed one works.
        Assert.Equal(t == "A_Trooper" ? 7 : 6, player.nAvailableWeaponries());
    }

    [Fact]
    public void AnAbilitysEnergyCostIsTakenFromTheBar()
    {
        // After the marines' deploy, the torpedo button shows its cost of 4.
        Attack(true, "T_Marine 4");
        Deploy("Unit Button 0 T_Marine");
        Assert.Contains("Ability Button 1 T_Photon_torpedoes/Cost/Energy Text: 4", GameRun.ScreenText());

        // The ability button, then a touch on the HQ to aim it.
        GameRun.Tap("GUIController/battle/Abilities Layout Group/Ability Button 1 T_Photon_torpedoes");
        Program.Touch("T_HQ");

        // Six energy left after four marines, minus the torpedo's 4, leaves 2 within 30 frames.
        Assert.True(GameRun.FramesUntil(() => GameRun.ScreenText().Contains("/Energy Amount/Text: 2"), 30));
    }

    // Ten marines take all ten energy: a torpedo tapped then is refused, and left out of the replay.
    [Fact]
    public void AnAbilityTappedWithoutTheEnergyForItIsNotRecorded()
    {
        Attack(true, "T_Marine 10");
        Deploy("Unit Button 0 T_Marine");
        GameRun.Tap("GUIController/battle/Abilities Layout Group/Ability Button 1 T_Photon_torpedoes");
        Program.Touch("T_HQ");
        GameRun.Frames(2);

        // Only the troop deploy is recorded; the refused torpedo leaves no command behind.
        Assert.Equal(new[] { "DeployTroopCommandData" }, GameController.instance.gcp.replayData.m_commandData.Select(c => c.GetType().Name));
    }

    // A fallen building's energy goes to the bar, and pays for the beacon.
    [Fact]
    public void ADestroyedBuildingsEnergyPaysForAnAbility()
    {
        Attack(true, "T_Marine 10");
        Deploy("Unit Button 0 T_Marine");
        // With all ten energy spent on marines, energy returns above zero only when a building's
        // energy is paid in.
        Assert.True(GameRun.FramesUntil(() => Battle.m_calculatedActionPoints > 0, 3000));

        // Slot 3 holds the homing beacon, aimed at the turret.
        GameRun.Tap("GUIController/battle/Abilities Layout Group/Ability Button 3 T_Homing_beacon");
        Program.Touch("T_Turret");

        Assert.True(GameRun.FramesUntil(Battle.hasFlare, 300));
    }

    [Fact]
    public void EndButtonRetreatsTheTroopsToTheirCarriersBackToTheRosterAndHome()
    {
        Attack(false, "T_Marine 4");
        Deploy("Unit Button 0 T_Marine");
        GameRun.Frames(150);
        // The first unit's vehicle is slowed by an Alterian turret shot before the retreat.
        Vehicle slowed = Battle.Units.First().vehicle;
        slowed.GetComponent<Unit>().onHit(Shot("A_Turret_projectile"));

        GameRun.Tap("GUIController/battle/End");

        Assert.Equal(BattleController.StateID.Retreat, Battle.currentState);
        // A slowed unit retreats at the retreat speed, slowed.
        Assert.True(GameRun.FramesUntil(() => slowed.mode == Vehicle.Mode.Retreat, 30));
        // The retreat speed is the max speed times the retreat multiplier, halved by the slow. For
        // example, a max speed of 4 and a multiplier of 1.5 give 3.
        Assert.Equal(slowed.m_maxSpeed * slowed.m_retreatSpeedMultiplier * 0.5f, slowed.m_curMaxSpeed);
        Assert.True(GameRun.FramesUntil(Ended, 900));
        // Every unit is back aboard, so none is left active.
        Assert.All(Battle.Units, u => Assert.False(u.gameObject.activeSelf));
        // All four marines return to the roster; the retreat lost none.
        Assert.Equal(4, CWPlayer.instance.getTroops().Single().m_unitCount);
        Assert.Contains("/Defeat: Defeat", GameRun.ScreenText());
        GameRun.Tap("GUIController/evaluate/Continue");
        Assert.True(GameRun.FramesUntil(() => GameController.instance.state == GameController.StateID.GalaxyMap, 300));
        GameRun.Frames(30);
        GameRun.Tap("GUIController/map/Home");
        Assert.True(GameRun.FramesUntil(GameRun.AtHomeBase, 300));
        // Home again, with the HQ standing.
        Assert.Contains(Playfield.instance.buildings, b => b.typeName == "T_HQ" && b.isAlive);
    }

    [Fact]
    public void TheAttackersJournalReplaysTheBattleToTheSameEnd()
    {
        Attack(false, "T_Marine 4", "T_Tank 2");
        Deploy("Unit Button 0 T_Marine");
        Deploy("Unit Button 1 T_Tank");
        Assert.True(GameRun.FramesUntil(Ended, 3000));
        // Fingerprint, iridium and roster at the end of the real fight, for comparison with the
        // replay.
        string end = EndState();
        int iridium = CWPlayer.instance.m_playerProfile.iridium;
        // One entry per troop: its type followed by its count.
        Func<string> roster = () => string.Join(" ", CWPlayer.instance.getTroops().Select(t => t.m_unitType + t.m_unitCount));
        string troops = roster();
        GameRun.Tap("GUIController/evaluate/Continue");
        Assert.True(GameRun.FramesUntil(() => GameController.instance.state == GameController.StateID.GalaxyMap, 300));

        // The attack is in the player's own log (attack set) once it is filed.
        Assert.True(GameRun.FramesUntil(() => MailSystem.instance.events.OfType<HomebaseAttacked>().Any(e => e.attack), 300));
        GameRun.Tap("GUIController/map/Journal");
        Assert.Contains("JournalElement(Clone)/Title: You attacked", GameRun.ScreenText());
        Assert.Contains("JournalElement(Clone)/Name: Brontes\n", GameRun.ScreenText());
        GameRun.Tap("GUIController/journal/List/Viewport/Content/JournalElement(Clone)/Replay");
        Assert.True(GameRun.FramesUntil(() => GameController.instance.state == GameController.StateID.Replay, 300));
        Assert.Contains("/Name: Brontes", GameRun.ScreenText());
        GameRun.Tap("GUIController/replay/Speed");
        Assert.Contains("/Speed/Amount: 2x", GameRun.ScreenText());
        GameRun.Tap("GUIController/replay/Pause");
        // Pausing freezes the game clock, whose value must not move over 30 frames; the second tap
        // resumes.
        float paused = GameController.time;
        GameRun.Frames(30);
        Assert.Equal(paused, GameController.time);
        GameRun.Tap("GUIController/replay/Pause");

        Assert.True(GameRun.FramesUntil(Ended, 3000));
        // The replay must reach the same fingerprint. An unchanged iridium total shows that a
        // replay pays no loot.
        Assert.Equal(end, EndState());
        Assert.Equal(iridium, CWPlayer.instance.m_playerProfile.iridium);
        // Again restarts the replay at Prepare. After Map, the roster must be as the real fight
        // left it, so a replay spends no troops.
        GameRun.Tap("GUIController/replay/Again");
        Assert.True(GameRun.FramesUntil(() => Battle.currentState == BattleController.StateID.Prepare, 300));
        GameRun.Tap("GUIController/replay/Map");
        Assert.True(GameRun.FramesUntil(() => GameController.instance.state == GameController.StateID.GalaxyMap, 300));
        Assert.Equal(troops, roster());
    }

    // A scavenger's resource base won in battle is the player's, making its carbon from then on;
    // another player's matchmaking finds him holding it, and that player's win on it reaches him as
    // a raid in his journal.
    [Fact]
    public void AResourceBaseWonFromItsScavengerIsHeldAndAnotherPlayersWinOnItReachesTheHolder()
    {
        // A function, so the planet is looked up again after each boot.
        Func<Planet> cydonia = () => PlanetController.instance.getPlanet("Cydonia");
        Action win = () =>
        {
            // Lands the four marines, then destroys every building directly, iterating over a copy
            // of the list.
            Deploy("Unit Button 0 T_Marine");
            Assert.True(GameRun.FramesUntil(() => Battle.activeUnitCount == 4, 120));
            foreach (Building b in Playfield.instance.buildings.ToList()) b.selfDestroy();
            Assert.True(GameRun.FramesUntil(Ended, 300) && Battle.m_victory);
        };
        string holder = Attack("Cydonia", false, "T_Marine 4");
        uint holderId = CWPlayer.m_playerid;
        // Moves the last carbon collection ten hours back before the base is won.
        CWPlayer.instance.m_playerProfile.GetPlayerProfileTable().carbonLastCollected -= 10 * 3600;
        win();
        Assert.Equal(ePlanetOwnerType.Me, cydonia().GetPlanetOwnerType());
        // Asked an hour ahead of now, the holder's bases report exactly 60 uncollected carbon.
        Assert.Equal(60, CWPlayer.instance.GetUncollectedResourceFromBases(eResourceType.Carbon, TimeUtil.UtcNowInUnix() + 3600));
        GameRun.Tap("GUIController/evaluate/Continue");
        Assert.True(GameRun.FramesUntil(() => GameController.instance.state == GameController.StateID.GalaxyMap, 300));
        GameRun.Frames(30);

        // The other player attacks as the map's attack button does once the holder's online claim is past.
        GameRun.BootToHomeBase();
        // A Terran with four marines, set up by hand as Attack does.
        CWPlayer.instance.m_playerProfile.race = (byte)CWPlayer.eRaceType.Terran;
        CWPlayer.instance.addTroop("T_Marine", 4, 1);
        GameRun.Tap("GUIController/homebase/Map");
        // Matchmaking must give Cydonia an opponent within 600 frames, and that opponent must be
        // the holder.
        Assert.True(GameRun.FramesUntil(() => cydonia() != null && cydonia().GetOpponent() != null, 600));
        Assert.Equal(holderId, cydonia().GetOpponent().opponentId);
        // Attacks directly rather than through the popup's button.
        GameController.instance.attackPlanet(cydonia());
        Assert.True(GameRun.FramesUntil(() => Battle.currentState == BattleController.StateID.Prepare, 600));
        GameRun.Frames(2);
        win();
        // The attacker's id, which the holder must then see as Cydonia's opponent.
        uint attackerId = CWPlayer.m_playerid;
        GameRun.Frames(30);

        // Back on the holder's device.
        GameRun.BootToHomeBase(holder);
        Assert.True(GameRun.FramesUntil(() => MailSystem.instance.events.OfType<ResourceBaseAttacked>().Any(), 300));
        Assert.Equal(attackerId, cydonia().GetOpponent().opponentId);
        GameRun.Tap("GUIController/homebase/Map");
        Assert.True(GameRun.FramesUntil(() => GameController.instance.state == GameController.StateID.GalaxyMap, 300));
        GameRun.Tap("GUIController/map/Journal");
        // The raid appears in the day's count in the holder's journal.
        Assert.Contains("JournalDayElement(Clone)/Raids: 1", GameRun.ScreenText());
    }

    // Shots as the views make them: the walker's stuns, the Alterian turret's slows, the tank's
    // pushes; a hit that takes the last HP kills.
    [Fact]
    public void ShotsDamageStunSlowAndPushThroughKillable()
    {
        Attack(false, "T_Marine 4", "T_Tank 2");
        Deploy("Unit Button 0 T_Marine");
        Deploy("Unit Button 1 T_Tank");
        // All six units must be active: four marines and two tanks.
        Assert.True(GameRun.FramesUntil(() => Battle.activeUnitCount == 6, 120));
        Unit marine = Battle.Units.First(u => u.name == "T_Marine"), tank = Battle.Units.First(u => u.name == "T_Tank");
        // Each shot does 10 damage, set by Shot.
        Projectile stun = Shot("A_Walker_projectile"), slow = Shot("A_Turret_projectile"), push = Shot("T_Tank_projectile");

        marine.onHit(stun);
        // The stun shot takes its 10 HP and stuns, and the stun wears off within 30 frames.
        Assert.Equal(marine.m_maxHP - stun.m_damage, marine.curHP);
        Assert.True(marine.isStunned);
        Assert.True(GameRun.FramesUntil(() => !marine.isStunned, 30));

        marine.onHit(slow);
        Assert.True(marine.vehicle.isSlowed);
        // The slow halves the max speed until it expires, within 90 frames.
        Assert.Equal(marine.vehicle.m_maxSpeed * 0.5f, marine.vehicle.m_curMaxSpeed);
        Assert.True(GameRun.FramesUntil(() => !marine.vehicle.isSlowed, 90));
        Assert.Equal(marine.vehicle.m_maxSpeed, marine.vehicle.m_curMaxSpeed);

        Vector3 before = tank.transform.position;
        // The tank shot faces left, so within 10 frames the push must move the tank more than one
        // unit toward negative x.
        push.transform.rotation = Quaternion.LookRotation(Vector3.left);
        tank.onHit(push);
        GameRun.Frames(10);
        Assert.True(tank.transform.position.x < before.x - 1f);

        bool killed = false;
        marine.m_onKilled += k => killed = true;
        // Damage equal to the remaining HP kills: m_onKilled fires and the marine leaves the
        // active units.
        marine.onHit(marine.curHP);
        Assert.True(killed && !marine.isAlive);
        Assert.DoesNotContain(marine, Battle.activeUnits);
    }

    static Projectile Shot(string type)
    {
        // Created inactive so it doesn't run by itself; the test only passes it to onHit, with a
        // known 10 damage.
        GameObject go = Singleton<CWFactory>.instance.create(type);
        go.SetActive(false);
        Projectile p = go.GetComponent<Projectile>();
        p.m_damage = 10f;
        return p;
    }

    // The HQ's fall wins a battle that runs out of time: the raid's medal, shown with the loot, the
    // daily tasks and the weekly event's points. Losing every unit loses it and wins none of them.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void TheBattleEndsOnItsTimeOrWhenTheTroopsAreGoneAndCountsWhatItWon(bool hqFalls)
    {
        Attack(true, "T_Marine 4", "T_Tank 2");
        PlayerProfileData profile = CWPlayer.instance.m_playerProfile;
        // Five medals to start, so a win shows as 6.
        profile.medals = 5;
        var tasks = profile.GetPlayerProfileTable().dtask;
        // Replaces the daily tasks with two known ones, win three battles and destroy ten
        // buildings, both starting from zero.
        tasks.Clear();
        tasks.Add(new DailyTaskData { Type = GameData.DailyTaskInfo.Type.Win_Battles, Tg = 3 });
        tasks.Add(new DailyTaskData { Type = GameData.DailyTaskInfo.Type.Destroy_Buildings, Tg = 10 });
        if (GameController.instance.m_dateTimeInsp.GetTime().DayOfWeek == DayOfWeek.Sunday)
            GameController.instance.m_dateTimeInsp.AddDays(1); // the weekly event's rest day
        // 5 seconds is 150 frames at the 30 frames a second implied by 3 minutes being 5400
        // frames, well within the 300 frames waited for below.
        Battle.m_battleTime = 5f;
        Deploy("Unit Button 0 T_Marine");
        Assert.True(GameRun.FramesUntil(() => Battle.activeUnitCount == 4, 120));

        if (hqFalls)
        {
            // Either the HQ alone falls, or every unit takes its full HP and dies.
            Building("T_HQ").selfDestroy();
        }
        else
        {
            foreach (Unit u in Battle.Units) u.onHit(u.curHP);
        }

        Assert.True(GameRun.FramesUntil(Ended, 300));
        Assert.Equal(hqFalls, Battle.m_victory);
        Assert.Contains(hqFalls ? "/Victory/Title: Victory" : "/Defeat: Defeat", GameRun.ScreenText());
        // A building survives either way, so a win here comes from the HQ, not from clearing the
        // base.
        Assert.Contains(Playfield.instance.buildings, b => b.isAlive);
        int won = hqFalls ? 1 : 0;
        Assert.Equal(won == 1, GameRun.ScreenText().Contains("/Victory/Reward/Medals/Amount: 1"));
        // 5 + won gives 6 medals after a win and 5 after a loss.
        Assert.Equal(5 + won, profile.medals);
        Assert.Equal(won, tasks[0].Cntr);
        // Destroy_Buildings counts the fallen buildings, win or lose.
        Assert.Equal(Playfield.instance.buildings.Count(b => !b.isAlive), tasks[1].Cntr);
        ushort eventId = CWPlayer.instance.GetCalendarEventId();
        // The weekly event's points, summed over this event's entries, equal the wins: 1 or 0.
        Assert.Equal(won, profile.GetPlayerProfileTable().GetCompEvList().EventList.Where(e => e.eid == eventId).Sum(e => e.vp));
    }

    // A new player's base has rocks, which units can't attack: the battle is won and over once
    // the rest has fallen, long before its 3 minutes (5400 frames) are up.
    [Fact]
    public void ABattleOnABaseWithRocksEndsWhenItsAttackableBuildingsHaveFallen()
    {
        // The defender is set up first, so the attack finds him on Aurelia.
        OtherPlayer();
        Attack("Aurelia", false, "T_Marine 10");
        Deploy("Unit Button 0 T_Marine");

        Assert.True(GameRun.FramesUntil(Ended, 3000));
        Assert.True(Battle.m_victory);
        // Exactly the attackable buildings fell; the rocks are not attackable and still stand.
        Assert.All(Playfield.instance.buildings, b => Assert.Equal(b.m_attackable, !b.isAlive));
        Assert.Contains(Playfield.instance.buildings, b => b.typeName == "Nature_Rock");
    }

    // The replay in the defender's journal, on his device (where his own base was shown last),
    // plays the battle as it was fought.
    [Fact]
    public void TheDefendersJournalReplaysABattleBetweenTwoPlayersToTheSameEnd()
    {
        // The defender's device is kept, so the test can boot back into him after the attack.
        string defender = OtherPlayer();
        Attack("Aurelia", false, "T_Marine 10");
        Deploy("Unit Button 0 T_Marine");
        Assert.True(GameRun.FramesUntil(Ended, 3000));
        string end = EndState();
        GameRun.Tap("GUIController/evaluate/Continue");
        Assert.True(GameRun.FramesUntil(() => GameController.instance.state == GameController.StateID.GalaxyMap, 300));

        GameRun.BootToHomeBase(defender);
        // Waits for the attack to reach his mail before the journal is opened.
        Assert.True(GameRun.FramesUntil(() => MailSystem.instance.events.OfType<HomebaseAttacked>().Any()));
        GameRun.Tap("GUIController/homebase/Map");
        Assert.True(GameRun.FramesUntil(() => GUIController.instance.isActive(ScreenType.map)));
        GameRun.Tap("GUIController/map/Journal");
        Assert.Contains("JournalElement(Clone)/Title: Your base was attacked", GameRun.ScreenText());
        GameRun.Tap("GUIController/journal/List/Viewport/Content/JournalElement(Clone)/Replay");
        Assert.True(GameRun.FramesUntil(() => GameController.instance.state == GameController.StateID.Replay, 300));
        Assert.True(GameRun.FramesUntil(Ended, 3000));
        // His replay must reach the attacker's fingerprint.
        Assert.Equal(end, EndState());
    }

    // Scouting another player's base from the map reaches his journal on his next start.
    [Fact]
    public void AScoutedPlayerFindsTheScoutInHisJournal()
    {
        string scouted = OtherPlayer();
        GameRun.BootToHomeBase();
        GameRun.Tap("GUIController/homebase/Map");
        Assert.True(GameRun.FramesUntil(() => GameController.instance.state == GameController.StateID.GalaxyMap, 300));
        Assert.True(GameRun.FramesUntil(() => GameObject.Find("GalaxyMapRoot/Planets/Aurelia/PlanetOverlay(Clone)/Icon")));
        GameRun.Tap("GalaxyMapRoot/Planets/Aurelia/PlanetOverlay(Clone)/Icon");
        GameRun.Tap("GUIController/map/PlanetPopup/Planet/Scout");
        // Waits for the scout screen and for AmazonCloud to have no calls in flight, so the scout
        // is filed before the device switch.
        Assert.True(GameRun.FramesUntil(() => GUIController.instance.isActive(ScreenType.scout) && !AmazonCloud.instance.hasCallsInFlight));

        GameRun.BootToHomeBase(scouted);
        Assert.True(GameRun.FramesUntil(() => MailSystem.instance.events.OfType<HomebaseScouted>().Any()));
        GameRun.Tap("GUIController/homebase/Map");
        Assert.True(GameRun.FramesUntil(() => GUIController.instance.isActive(ScreenType.map)));
        GameRun.Tap("GUIController/map/Journal");
        Assert.Contains("JournalElement(Clone)/Title: Your base was scouted", GameRun.ScreenText());
    }
}
