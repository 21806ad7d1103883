/*
 * Boots a player with GameRun, then changes progress through the UI or directly through the game's
 * singletons. Results are read from the profile, its table and slices of the rendered screen text.
 * Screen keeps only the block of one screen, so text from another open screen cannot match. Show
 * and Close open and shut dialogs from the home base and wait for them to be active or gone; for
 * the weekly events dialog, Show also waits for its loading to end. ClockTo moves the game's own
 * clock for the weekly cases. Cloud-backed cases wait for in-flight calls before booting again
 * with a saved device.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Achievements, daily tasks, XP and ranks, leaderboards, weekly events, offline events, reminders and
// system messages, from the home base that GameRun boots to.
public class ProgressTests
{
    /// <summary>
    /// Properties read through singletons on every use, so they follow the player loaded by the
    /// latest boot.
    /// </summary>
    static PlayerProfileData Profile => CWPlayer.instance.m_playerProfile;
    static MyPlayerProfileTable Table => Profile.GetPlayerProfileTable();
    static AchievementData Achievement(eAchievements a) => AchievementController.instance.GetAchievement(a);

    /// <summary>
    /// Cuts the screen text from the line "screen &lt;type&gt; " up to the next "\nscreen ", or to
    /// the end when it is the last screen. For example, in "screen homebase …\nscreen map …" the
    /// homebase slice stops just before "\nscreen map". The assertion fails with a message when the
    /// screen is not shown at all.
    /// </summary>
    static string Screen(ScreenType type)
    {
        string text = GameRun.ScreenText();
        int start = text.IndexOf("screen " + type + " ");
        Assert.True(start >= 0, type + " is not shown");
        int end = text.IndexOf("\nscreen ", start + 1);
        return end < 0 ? text.Substring(start) : text.Substring(start, end - start);
    }

    static void Show(ScreenType type, string button)
    {
        GameRun.Tap("GUIController/homebase/" + button);
        Assert.True(GameRun.FramesUntil(() => GUIController.instance.isActive(type)), type + " did not open");
        // For any type other than the weekly events dialog, this condition is true at once.
        Assert.True(GameRun.FramesUntil(() => type != ScreenType.weeklyEventsDialog || !WeeklyEventGuiController.instance.m_stillLoading));
        // Two more frames for the opened screen's content to render.
        GameRun.Frames(2);
    }

    static void Close(ScreenType type)
    {
        // The Close path is built from the screen type's name under GUIController.
        GameRun.Tap("GUIController/" + type + "/Close");
        Assert.True(GameRun.FramesUntil(() => !GUIController.instance.isActive(type)));
    }

    // Builds a mine from the build screen and rushes it with quanta: an upgrade the base finishes.
    static void BuildAndRushMine(int index)
    {
        GameRun.Tap("GUIController/homebase/Build");
        GameRun.Tap("GUIController/economy/List/Viewport/Content/T_Mine/Buy");
        // Mines are told apart by an index after "#", so two calls build T_Mine#0 and then
        // T_Mine#1.
        string mine = "PlanetRoot/PlayfieldRoot/Buildings/T_Mine#" + index;
        GameRun.Tap(mine + "/Popup/Buy");
        // The rush is reached through the building's timer and then its popup, and it is paid with
        // quanta.
        GameRun.Tap(mine + "/Timer/Rush");
        GameRun.Tap(mine + "/BuildingPopupEnhanced(Clone)/Rush");
        GameRun.Tap("GUIController/confirmDialog/BuyWithQuanta");
        GameRun.Frames(5);
    }

    // The game's clock (GameController.m_dateTimeInsp, UTC-5) moved on to the next such day and hour.
    static void ClockTo(DayOfWeek day, int hour)
    {
        var clock = GameController.instance.m_dateTimeInsp;
        DateTime now = clock.GetTime();
        // Days ahead to the wanted weekday, wrapped into 0 to 6. From a Friday (5) to a Wednesday
        // (3): (3 - 5 + 7) % 7 = 5 days.
        DateTime target = now.Date.AddDays(((int)day - (int)now.DayOfWeek + 7) % 7).AddHours(hour);
        // If the wanted day is today and the hour has already passed, the next week's one is used.
        if (target < now) target = target.AddDays(7);
        // Minutes are rounded up, so the clock lands on or just after the target, never before it.
        clock.AddMinutes((int)Math.Ceiling((target - now).TotalMinutes));
    }

    static void BuildRadar(int level)
    {
        // The radar's type name depends on the player's race. It is placed at the given level on a
        // fixed spot.
        Playfield.instance.createBuilding(CWPlayer.instance.getRace() == CWPlayer.eRaceType.Terran ? "T_Radar" : "A_Radar", level, new Vector2(-14, -10));
    }

    // ---- the jobs ----

    [Fact]
    public void DiscoveringAnAreaReachesAnAchievementWhoseRewardIsClaimedOnTheAchievementsScreen()
    {
        GameRun.BootToHomeBase();
        // Stargazer has no progress before the first area is discovered.
        Assert.Equal(0, Achievement(eAchievements.Stargazer).GetProgress());
        GameRun.Tap("GUIController/homebase/Map");
        // Waits until the map is shown and area 1 has been discovered.
        Assert.True(GameRun.FramesUntil(() => GUIController.instance.isActive(ScreenType.map) && GalaxyMapAreaEditor.instance.getArea(1).discovered == GalaxyMapArea.eDiscoverState.discovered));
        GameRun.Tap("GalaxyMapRoot/Areas/Rim popup/Discover");
        GameRun.Tap("GUIController/map/AreaPopup/Discover");
        GameRun.Frames(10);
        Assert.Contains("Stargazer reached level 1", GameRun.ScreenText());
        GameRun.Tap("GUIController/map/Home");
        Assert.True(GameRun.FramesUntil(GameRun.AtHomeBase));
        GameRun.Frames(2);
        // The home base shows one achievement waiting to be claimed.
        Assert.Contains("/Achievements/Bubble/Number: 1", Screen(ScreenType.homebase));

        Show(ScreenType.achievements, "Achievements");
        string rows = Screen(ScreenType.achievements);
        Assert.StartsWith("/List/Viewport/Content/Stargazer/Title: Stargazer", rows.Split('\n')[1].Trim());
        // The reward is 5 quanta.
        Assert.Contains("/Stargazer/Claim/Amount: 5", rows);
        int quanta = Profile.quanta;
        GameRun.Tap("GUIController/achievements/List/Viewport/Content/Stargazer/Claim");
        Assert.Equal(quanta + 5, Profile.quanta);
        rows = Screen(ScreenType.achievements);
        // The home area, discovered as the player first left the base, and the rim.
        Assert.Contains("/Stargazer/ProgressValue: 2/5", rows);
        // After claiming, the row has no Claim button.
        Assert.DoesNotContain("Stargazer/Claim", rows);
        Assert.False(Achievement(eAchievements.Stargazer).HasRewardAvailable());
    }

    [Fact]
    public void ADailyTaskIsChangedForQuantaCountedByTheBaseAndClaimedForItsReward()
    {
        GameRun.BootToHomeBase();
        Show(ScreenType.dailyTasks, "DailyTasks");
        Assert.Contains("/MissionCount: 5 / 5", Screen(ScreenType.dailyTasks));
        // Five tasks of the six types: a change gives the one missing.
        var types = Enum.GetValues(typeof(GameData.DailyTaskInfo.Type)).Cast<GameData.DailyTaskInfo.Type>();
        // Single throws unless exactly one type is absent, which is the five-of-six rule.
        GameData.DailyTaskInfo.Type missing = types.Single(t => !Table.dtask.Any(x => x.Type == t));
        // Takes the first row that is not the upgrade task, so the change leaves that task for the
        // two mines below.
        int row = Enumerable.Range(1, 5).First(i => GameObject.Find("GUIController/dailyTasks/List/Task" + i + "/Description").GetComponent<Text>().text != "Upgrade 2 buildings");
        int quanta = Profile.quanta;
        GameRun.Tap("GUIController/dailyTasks/List/Task" + row + "/Change");
        // The first change of the day costs 5 quanta.
        Assert.Equal(quanta - 5, Profile.quanta);
        Assert.Contains(Table.dtask, x => x.Type == missing);
        Assert.Equal(1, Table.dtaskchangestoday);
        Close(ScreenType.dailyTasks);

        BuildAndRushMine(0);
        BuildAndRushMine(1);
        // Two rushed mines count as two upgrades and complete the task.
        Assert.Contains("Daily task completed: Upgrade 2 buildings", GameRun.ScreenText());
        GameRun.Frames(2);
        Assert.Contains("/DailyTasks/Bubble/Number: !", Screen(ScreenType.homebase));

        Show(ScreenType.dailyTasks, "DailyTasks");
        Assert.Contains("/List/Task1/Description: Upgrade 2 buildings", Screen(ScreenType.dailyTasks));
        // The completed task is in the first row, at 2 of 2.
        Assert.Contains("/List/Task1/ProgressText: 2 / 2", Screen(ScreenType.dailyTasks));
        uint xp = Profile.xp;
        GameRun.Tap("GUIController/dailyTasks/List/Task1/Claim");
        // Claiming pays 60 xp.
        Assert.Equal(xp + 60, Profile.xp);
        Assert.Contains("/List/Task1/Claimed: Claimed", Screen(ScreenType.dailyTasks));
        // The claimed task is gone from the profile's table.
        Assert.DoesNotContain(Table.dtask, x => x.Type == GameData.DailyTaskInfo.Type.Upgrade_Buildings);
        // Claiming advanced the DailyTask achievement to a level with a reward.
        Assert.True(Achievement(eAchievements.DailyTask).HasRewardAvailable());
    }

    [Fact]
    public void XpPromotesThePlayerTheRankUpPaysTheFirstPromotionAndTheRankListShowsIt()
    {
        GameRun.BootToHomeBase();
        // 50 xp takes a new player to level 2.
        CWPlayer.instance.addXp(50, null, false, false, DateTime.UtcNow);
        Assert.True(GameRun.FramesUntil(() => GUIController.instance.isActive(ScreenType.rankUp)));
        Assert.Equal(2, CWPlayer.instance.m_xpLevel);
        Assert.Contains("/Promoted: Promoted", Screen(ScreenType.rankUp));
        Assert.Contains("/RankName: Private", Screen(ScreenType.rankUp));
        // The first promotion, to Private, pays 10 quanta.
        Assert.Contains("/Reward/Amount: 10", Screen(ScreenType.rankUp));
        int quanta = Profile.quanta;
        GameRun.Tap("GUIController/rankUp/Continue");
        Assert.True(GameRun.FramesUntil(() => !GUIController.instance.isActive(ScreenType.rankUp)));
        Assert.Equal(quanta + 10, Profile.quanta);
        // Rank 1 is both the current rank and the highest reached.
        Assert.Equal(1, Profile.currentRank);
        Assert.Equal(1, Profile.highestRank);

        GameRun.Tap("GUIController/homebase/Map");
        Assert.True(GameRun.FramesUntil(() => GUIController.instance.isActive(ScreenType.map)));
        GameRun.Tap("GUIController/map/PlayerPanel/Rank");
        Assert.True(GameRun.FramesUntil(() => GUIController.instance.isActive(ScreenType.rankList)));
        Assert.Contains("/CurrentRank: Private", Screen(ScreenType.rankList));
        // Rank rows in their list order.
        var rows = UnityEngine.Object.FindObjectsOfType<RankListElement>().OrderBy(x => x.transform.GetSiblingIndex()).ToList();
        // There are six of them.
        Assert.Equal(6, rows.Count);
        Assert.True(rows[1].m_currentRankMarker.activeSelf);
        // The current rank is at index 1, and the next one, at index 2, needs 100 medals.
        Assert.True(rows[2].m_nextRankMarker.activeSelf);
        Assert.Equal("100", rows[2].m_medalsText.text);
    }

    [Fact]
    public void TheLeaderboardsShowTheHallOfFameThePlayersAroundAndTheFriends()
    {
        GameRun.BootToHomeBase();
        // The same promotion as in the rank test, with its dialog closed before the leaderboard
        // opens.
        CWPlayer.instance.addXp(50, null, false, false, DateTime.UtcNow);
        GameRun.Frames(5);
        GameRun.Tap("GUIController/rankUp/Continue");
        Assert.True(GameRun.FramesUntil(() => !GUIController.instance.isActive(ScreenType.rankUp), 100));
        string me = CWPlayFab.instance.PlayFabId;
        Func<LeaderboardElement> myRow = () => UnityEngine.Object.FindObjectsOfType<LeaderboardElement>().FirstOrDefault(x => x.m_ownHighlight.activeSelf);

        Show(ScreenType.leaderboard, "Leaderboard");
        // The hall of fame tab opens first and shows position 1.
        Assert.Contains("/Position: 1", Screen(ScreenType.leaderboard));
        // With rank 1 and no medals, (1 + 1) * 100000 + 0 = 200000.
        foreach (string tab in new[] { "AroundMe", "Friends" })
        {
            GameRun.Tap("GUIController/leaderboard/Tabs/" + tab);
            // Waits up to 100 frames on each tab for the player's own highlighted row.
            Assert.True(GameRun.FramesUntil(() => myRow() != null, 100), "no row of the player's own on " + tab);
            // Rank 1 and no medals: the "rvp" statistic packs (rank + 1) * 100000 + medals.
            Assert.Equal("200000", myRow().m_scoreText.text);
        }
    }

    [Fact]
    public void AWeeklyEventIsJoinedByAWinItsGoalClaimedAndItsPrizesClaimedAllAtTheEnd()
    {
        GameRun.BootToHomeBase();
        // Wednesday noon on the game clock falls within a running weekly event.
        ClockTo(DayOfWeek.Wednesday, 12);
        // A level-2 radar, which opens PvP as the matchmaking test shows.
        BuildRadar(2);
        // Back at the home base, the running event is announced once.
        GameRun.Tap("GUIController/homebase/Map");
        Assert.True(GameRun.FramesUntil(() => GUIController.instance.isActive(ScreenType.map)));
        GameRun.Tap("GUIController/map/Home");
        Assert.True(GameRun.FramesUntil(() => GUIController.instance.isActive(ScreenType.weeklyEventsAnnouncementDialog)));
        // 3d 11h left from just after Wednesday 12:00 puts the end late on Saturday, before the
        // Sunday 06:00 used below.
        Assert.Contains("/EndTimer/Text: 3d 11h", Screen(ScreenType.weeklyEventsAnnouncementDialog));
        GameRun.Tap("GUIController/weeklyEventsAnnouncementDialog/GoToEvent");
        Assert.True(GameRun.FramesUntil(() => GUIController.instance.isActive(ScreenType.weeklyEventsDialog) && !WeeklyEventGuiController.instance.m_stillLoading));
        GameRun.Frames(2);
        // Until the player wins a battle, the dialog only invites them to join.
        Assert.Contains("Win a battle to join the event", Screen(ScreenType.weeklyEventsDialog));
        Close(ScreenType.weeklyEventsDialog);

        // The event's prizes: by place, then goal and prize three times (CompetitiveRewards).
        var prizes = GameData.instance.m_competitiveRewards[CWPlayer.instance.GetCalendarEventId() % GameData.instance.m_competitiveRewards.Count];
        // A battle won in the event, as the end of a battle hands it on.
        CWPlayer.instance.addCompetitiveEventPoints(prizes[15], 0, 1);
        // Positions 15 and 16 are the first goal and its prize. Adding exactly the goal's points
        // reaches Goal1. The table is chosen by event id modulo the number of tables, so id 7 with
        // 3 tables uses table 1.
        Show(ScreenType.weeklyEventsDialog, "Events");
        string screen = Screen(ScreenType.weeklyEventsDialog);
        Assert.Contains("/Event/Standings/Row1/Points: " + prizes[15], screen);
        Assert.Contains("/Event/Goals/Goal1/Claim/Prize: " + prizes[16], screen);
        int quanta = Profile.quanta;
        GameRun.Tap("GUIController/weeklyEventsDialog/Event/Goals/Goal1/Claim");
        // Claiming the goal pays its prize in quanta.
        Assert.Equal(quanta + prizes[16], Profile.quanta);
        Close(ScreenType.weeklyEventsDialog);

        ClockTo(DayOfWeek.Sunday, 6);
        Show(ScreenType.weeklyEventsDialog, "Events");
        // By Sunday 06:00 the event has finished, with the player first.
        Assert.Contains("/Event/Finished/Place: You finished 1", Screen(ScreenType.weeklyEventsDialog));
        quanta = Profile.quanta;
        GameRun.Tap("GUIController/weeklyEventsDialog/Event/Finished/ClaimAll");
        // Claim all pays only the first place's prize, prizes[0]; the goal prize already claimed
        // is not paid again.
        Assert.Equal(quanta + prizes[0], Profile.quanta);
        // Finishing an event counts once toward the WeeklyEvent achievement.
        Assert.Equal(1, Achievement(eAchievements.WeeklyEvent).GetProgress());
        Assert.True(GameRun.FramesUntil(() => !GUIController.instance.isActive(ScreenType.weeklyEventsDialog)));
        Show(ScreenType.weeklyEventsDialog, "Events");
        // Reopening the dialog shows the countdown to the next event.
        Assert.Contains("The next event starts in", Screen(ScreenType.weeklyEventsDialog));
    }

    [Fact]
    public void AnAttackOnAnotherPlayerReachesHisProfileJournalAndMessagesOnHisNextStart()
    {
        string defenderDevice = GameRun.BootToHomeBase();
        uint defender = CWPlayer.m_playerid;
        // The defender has 10 medals before the raid.
        CWPlayer.instance.addMedals(10);
        GameRun.Frames(2);
        // The defender's profile is stored before another player is booted.
        Assert.True(GameRun.FramesUntil(() => !AmazonCloud.instance.hasCallsInFlight));
        // Booting without a device gives a second player, the attacker.
        GameRun.BootToHomeBase();
        // The attacker's end of the battle uploads the raid into the defender's queue.
        bool uploaded = false;
        OfflineEventTools.UploadEvent(defender, new HomebaseAttacked { timestamp = TimeUtil.UtcNowInUnix(), attackerID = CWPlayer.m_playerid, opponentID = defender, opponentName = "Raider" }, r => uploaded = r.Exception == null);
        Assert.True(GameRun.FramesUntil(() => uploaded));

        GameRun.BootToHomeBase(defenderDevice);
        // The raid waits in the defender's queue until his next start reads it into one event and
        // a system message.
        Assert.True(GameRun.FramesUntil(() => MailSystem.instance.events.Count == 1 && Screen(ScreenType.systemMessages).Contains("Raider attacked your base")));
        // A raid costs a medal; the headquarters keeps what it holds (its bunker) from the loot.
        Assert.Equal(9, Profile.medals);
        Assert.Equal(1000, Profile.carbon);
        GameRun.Tap("GUIController/homebase/Map");
        Assert.True(GameRun.FramesUntil(() => GUIController.instance.isActive(ScreenType.map)));
        GameRun.Tap("GUIController/map/Journal");
        GameRun.Frames(2);
        string journal = Screen(ScreenType.journal);
        // The journal counts one attack and names the raider.
        Assert.Contains("/Attacks: 1", journal);
        Assert.Contains("/Title: Your base was attacked", journal);
        Assert.Contains("/Name: Raider", journal);
    }

    [Fact]
    public void APlayerWhoseRadarOpensPvpIsFoundByMatchmakingAfterHisNextStart()
    {
        string device = GameRun.BootToHomeBase();
        uint defender = CWPlayer.m_playerid;
        BuildRadar(2);
        // Stores the profile and planet with the radar, so the next start loads a base that has
        // it.
        GameController.instance.SavePlayerData(GameController.SaveFlags.Profile | GameController.SaveFlags.Planet, "test", true);
        Assert.True(GameRun.FramesUntil(() => !AmazonCloud.instance.hasCallsInFlight));
        GameRun.BootToHomeBase(device);
        // Frames after that start, so the loaded profile is in place before another player looks
        // for it.
        GameRun.Frames(10);
        GameRun.BootToHomeBase();
        CWPlayFab.MMAnswer answer = null;
        CWPlayFab.instance.LeaderboardMatchmaking("vp", false, false, a => answer = a);
        Assert.True(GameRun.FramesUntil(() => answer != null));
        // Matchmaking on "vp" by the new player returns the defender.
        Assert.Equal(defender, answer.uid);
    }

    [Fact]
    public void RemindersAreScheduledAtTheSessionEndAndClearedAtTheNextStart()
    {
        string device = GameRun.BootToHomeBase();
        GameRun.Tap("GUIController/homebase/Build");
        GameRun.Tap("GUIController/economy/List/Viewport/Content/T_Mine/Buy");
        GameRun.Tap("PlanetRoot/PlayfieldRoot/Buildings/T_Mine/Popup/Buy");
        // Ending the session schedules the local reminders.
        EngineLoop.Quit();
        var reminders = Pushwoosh.Instance.ScheduledLocalNotifications;
        // The mine under construction first, then the reminders of a player away for days.
        Assert.Equal(4, reminders.Count);
        Assert.Equal("Land Mine is built.", reminders[0].Message);
        // The Land Mine is the T_Mine whose construction started just before quitting.
        Assert.InRange(reminders[0].Seconds, 1, 5);
        Assert.Equal(new[] { "Your base awaits your orders.", "Your mines have been busy. Come back and collect!", "Your base misses its commander. Come back!" },
            reminders.Skip(1).Select(x => x.Message));
        // The first of the absence reminders is at least a day away: 86400 s, less one for
        // rounding.
        Assert.True(reminders[1].Seconds >= 86400 - 1);
        GameRun.Boot(device);
        GameRun.Frames(2);
        // The next start clears every scheduled reminder.
        Assert.Empty(Pushwoosh.Instance.ScheduledLocalNotifications);
    }

    [Fact]
    public void SystemMessagesWaitForTheirPlaceShowAndFadeOut()
    {
        GameRun.BootToHomeBase();
        Transform lines = GameObject.Find("GUIController/systemMessages/Messages").transform;
        // Starts from an empty list of messages.
        SystemMessages.clearAllMessages();
        GameRun.Frames(1);
        // Only messages allowed even in battle are shown.
        SystemMessages.enableMessages(SystemMessages.Location.EvenInBattle);
        SystemMessages.showMessageAt("Home only", SystemMessages.Location.NonBattle_HomeBaseOrMap);
        SystemMessages.showMessageAt("Anywhere", SystemMessages.Location.EvenInBattle);
        GameRun.Frames(1);
        // "Home only" waits because its location is not enabled yet.
        Assert.Equal(new[] { "Anywhere" }, lines.GetComponentsInChildren<Text>().Select(x => x.text));
        SystemMessages.enableMessages(SystemMessages.Location.NonBattle_HomeBaseOrMap);
        GameRun.Frames(1);
        // Enabling its location shows it after the one already on screen.
        Assert.Equal(new[] { "Anywhere", "Home only" }, lines.GetComponentsInChildren<Text>().Select(x => x.text));
        // 10 s on the screen, the last 3 fading.
        GameRun.Frames((int)(8.5f / Time.deltaTime));
        float alpha = lines.GetChild(0).GetComponent<CanvasGroup>().alpha;
        // 8.5 s in is 1.5 s into the 3 s fade, so alpha is about 0.5.
        Assert.InRange(alpha, 0.3f, 0.7f);
        // Two more seconds take it past 10 s, so every line is gone.
        GameRun.Frames((int)(2f / Time.deltaTime));
        Assert.Equal(0, lines.childCount);
    }

    [Fact]
    public void TheAllianceEventShowsTheAlliancesStandingAndPaysTheFinishedEventsReward()
    {
        GameRun.BootToHomeBase();
        // The player leads an alliance that came first in the alliance event before the one running now
        // (its leader's statistic above those of earlier runs).
        uint allid = 880000 + CWPlayer.m_playerid;
        var alliance = new AllianceData { allid = allid, name = "Eventers" + allid, logo = "M11", leaderpfid = CWPlayFab.instance.PlayFabId };
        alliance.mems.Add(new AllianceData.AllianceMember { awsid = CWPlayer.m_playerid, Role = AllianceData.Role.Official_Leader });
        Amazon.DynamoDBv2.AmazonDynamoDBResult saved = null;
        // Stores the alliance record in the cloud and waits for the result.
        AmazonCloud.instance.saveAsync(alliance, r => saved = r);
        Assert.True(GameRun.FramesUntil(() => saved != null));
        Profile.allid = allid;
        ushort running = CWPlayer.instance.GetCalendarEventIdAlliance();
        // The previous alliance event is one below the running id. When none runs (0), the id that
        // GetCalendarEventIdAlliance(false) returns is used instead.
        Profile.prestid = running != 0 ? (ushort)(running - 1) : CWPlayer.instance.GetCalendarEventIdAlliance(false);
        bool stored = false;
        // A statistic named after that event id, with the current Unix time as its value.
        CWPlayFab.instance.UpdatePlayerStats(new System.Collections.Generic.List<PlayFab.ClientModels.StatisticUpdate> {
            new PlayFab.ClientModels.StatisticUpdate { StatisticName = "all_weekly" + Profile.prestid, Value = (int)TimeUtil.UtcNowInUnix() } }, ok => stored = ok);
        Assert.True(GameRun.FramesUntil(() => stored && Alliance.GetMyAlliance() != null));
        // A new process starts without the alliances an earlier test read.
        typeof(ResourcebaseFixer).GetField("s_allianceCache", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);

        Show(ScreenType.weeklyEventsDialog, "Events");
        GameRun.Tap("GUIController/weeklyEventsDialog/Tabs/Alliance");
        // Waits until the finished event's Claim button exists.
        Assert.True(GameRun.FramesUntil(() => GameObject.Find("GUIController/weeklyEventsDialog/Alliance/Finished/Claim") != null));
        // Its row among the alliances of the event (other runs' alliances may share the leaderboard).
        string screen = Screen(ScreenType.weeklyEventsDialog);
        // Single throws unless exactly one of the first four rows names this alliance.
        int place = Enumerable.Range(1, 4).Single(i => screen.Contains("/Alliance/Rows/Row" + i + "/Name: Eventers" + allid));
        Assert.Contains("/Alliance/Finished/Place: " + place, screen);
        // The table is chosen by event id modulo the number of tables, and place 1 reads index 0.
        int reward = GameData.instance.m_allianceRewards[Profile.prestid % GameData.instance.m_allianceRewards.Count][place - 1];
        Assert.Contains("/Alliance/Finished/Claim/Amount: " + reward, screen);
        int quanta = Profile.quanta;
        GameRun.Tap("GUIController/weeklyEventsDialog/Alliance/Finished/Claim");
        // Waits on frames for the quanta to arrive.
        Assert.True(GameRun.FramesUntil(() => Profile.quanta == quanta + reward));
        // Claiming sets prestid back to 0.
        Assert.Equal(0, Profile.prestid);
    }

    // ---- the rules ----

    [Fact]
    public void AchievementProgressAndClaimsAreKeptInTheProfileAcrossARestart()
    {
        string device = GameRun.BootToHomeBase();
        Achievement(eAchievements.BloodHonor).SetProgress(150);
        // Progress is capped, so 99999 is stored as 50.
        Achievement(eAchievements.DailyTask).SetProgress(99999);
        Assert.Equal(50, Achievement(eAchievements.DailyTask).GetProgress());
        Show(ScreenType.achievements, "Achievements");
        // Both levels reached in one go are claimed together: 10 + 30.
        Assert.Contains("/BloodHonor/Claim/Amount: 40", Screen(ScreenType.achievements));
        int quanta = Profile.quanta;
        GameRun.Tap("GUIController/achievements/List/Viewport/Content/BloodHonor/Claim");
        GameRun.Frames(2);
        // Waits for the save before booting again.
        Assert.True(GameRun.FramesUntil(() => !AmazonCloud.instance.hasCallsInFlight));

        GameRun.BootToHomeBase(device);
        Assert.Equal(quanta + 40, Profile.quanta);
        Assert.Equal(150, Achievement(eAchievements.BloodHonor).GetProgress());
        // After the reload, entry 1 is collected and entry 2, which 150 does not reach, is not.
        Assert.Equal(AchievementDataBase.eRewardState.COLLECTED, Achievement(eAchievements.BloodHonor).m_RewardState[1]);
        Assert.Equal(AchievementDataBase.eRewardState.NOT_REACHED, Achievement(eAchievements.BloodHonor).m_RewardState[2]);
        // At 50, DailyTask is at level 3 with a reward still to claim.
        Assert.Equal(3, Achievement(eAchievements.DailyTask).GetCurrentLevel());
        Assert.True(Achievement(eAchievements.DailyTask).HasRewardAvailable());
    }

    [Fact]
    public void LostMedalsDemoteWithoutAReward()
    {
        GameRun.BootToHomeBase();
        // 250 xp and 100 medals put the player at rank 2.
        CWPlayer.instance.addXp(250, null, false, false, DateTime.UtcNow);
        CWPlayer.instance.addMedals(100);
        Assert.Equal(2, Profile.currentRank);
        GameRun.Frames(2);
        GameRun.Tap("GUIController/rankUp/Continue");
        Assert.True(GameRun.FramesUntil(() => !GUIController.instance.isActive(ScreenType.rankUp), 100));

        // A raid's medal: below the rank's 100 medals.
        CWPlayer.instance.addMedals(-1);
        Assert.Equal(1, Profile.currentRank);
        Assert.Equal(2, Profile.highestRank);
        // Dropping below 100 medals opens the rank dialog again.
        Assert.True(GameRun.FramesUntil(() => GUIController.instance.isActive(ScreenType.rankUp)));
        Assert.Contains("/Demoted: Demoted", Screen(ScreenType.rankUp));
        int quanta = Profile.quanta;
        GameRun.Tap("GUIController/rankUp/Continue");
        // Demotion pays nothing.
        Assert.Equal(quanta, Profile.quanta);

        // Back up to a rank held before: no second reward.
        CWPlayer.instance.addMedals(1);
        Assert.True(GameRun.FramesUntil(() => GUIController.instance.isActive(ScreenType.rankUp)));
        // Regaining rank 2 shows no reward, since the player has held it before.
        Assert.DoesNotContain("/Reward/Amount", Screen(ScreenType.rankUp));
    }

    [Fact]
    public void TasksComeTwoADayUpToFiveAndEachChangeOfTheDayCostsMore()
    {
        string device = GameRun.BootToHomeBase();
        // Four of the five tasks are removed, leaving one.
        Table.dtask.RemoveRange(0, 4);
        // Moves the last task grant back one day, in seconds.
        Table.lastdtask -= 86400;
        GameController.instance.SavePlayerData(GameController.SaveFlags.Profile, "test", true);
        Assert.True(GameRun.FramesUntil(() => !AmazonCloud.instance.hasCallsInFlight));
        // A new profile got five at once; a day later two more come as the profile loads.
        GameRun.BootToHomeBase(device);
        // The one left plus the two granted makes 3.
        Assert.Equal(3, Table.dtask.Count);

        Show(ScreenType.dailyTasks, "DailyTasks");
        int quanta = Profile.quanta;
        GameRun.Tap("GUIController/dailyTasks/List/Task1/Change");
        GameRun.Tap("GUIController/dailyTasks/List/Task1/Change");
        GameRun.Tap("GUIController/dailyTasks/List/Task1/Change");
        GameRun.Tap("GUIController/dailyTasks/List/Task1/Change");
        // Rank 0: 5, 10, 20, then the last price again.
        Assert.Equal(quanta - 55, Profile.quanta);
        // The price shown for the next change stays at 20.
        Assert.Contains("/List/Task1/Change/Cost/Amount: 20", Screen(ScreenType.dailyTasks));
    }

    [Fact]
    public void OnTheRestDayAnEventWithoutPointsGivesWayToTheNextAndTheAllianceEventWantsAnAlliance()
    {
        GameRun.BootToHomeBase();
        BuildRadar(2);
        ClockTo(DayOfWeek.Sunday, 6);
        Show(ScreenType.weeklyEventsDialog, "Events");
        // Sunday 06:00 with no points shows no event.
        Assert.Equal(WeeklyEventGuiController.EventGuiStateEnum.NoEvent, WeeklyEventGuiController.instance.eventState);
        Assert.Contains("The next event starts in", Screen(ScreenType.weeklyEventsDialog));
        GameRun.Tap("GUIController/weeklyEventsDialog/Tabs/Alliance");
        GameRun.Frames(3);
        // A player without an alliance is asked to join one.
        Assert.Contains("Join an alliance to take part", Screen(ScreenType.weeklyEventsDialog));
    }

    [Fact]
    public void AnEventProcessedInAnEarlierSessionIsOnlyFiledAtTheNextStart()
    {
        string device = GameRun.BootToHomeBase();
        uint me = CWPlayer.m_playerid;
        bool uploaded = false;
        // A scouting event uploaded to the player's own queue.
        OfflineEventTools.UploadEvent(me, new HomebaseScouted { timestamp = TimeUtil.UtcNowInUnix(), opponentID = 77 }, r => uploaded = true);
        Assert.True(GameRun.FramesUntil(() => uploaded));
        // Reads the queue now, without waiting for the next start.
        MailSystem.instance.checkMail();
        Assert.True(GameRun.FramesUntil(() => MailSystem.instance.events.Count == 1 && Screen(ScreenType.systemMessages).Contains("Your base was scouted")));
        Assert.True(GameRun.FramesUntil(() => !AmazonCloud.instance.hasCallsInFlight));

        // Waits for the save before booting the same player again.
        GameRun.BootToHomeBase(device);
        Assert.True(GameRun.FramesUntil(() => MailSystem.instance.events.Count == 1));
        // The event is listed again after the restart, already marked read.
        Assert.Equal(0, MailSystem.instance.unreadCount);
        // No new system message is shown for it.
        Assert.DoesNotContain("Your base was scouted", Screen(ScreenType.systemMessages));
    }
}
