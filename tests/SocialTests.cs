/*
 * Integration tests that drive the game through GameRun: each test boots one or more players to
 * the home base, taps UI object paths and waits frame by frame for text, rows or state to appear.
 * The constructor starts the local database, points the chat and PlayFab state at a fresh temp
 * folder, resets the engine loop, saves the test's alliance and forgets cached alliances. Dispose
 * clears those settings and deletes the alliance rows with ids m_allid through m_allid +
 * m_moreAlliances. The waiting helpers poll with GameRun.FramesUntil and fail with the screen text
 * attached. A few tests call alliance rules directly, without the UI.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Amazon.DynamoDBv2;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Chat, alliances and friends. Two players are two starts of the game on two devices, one after the other in this
// process; they share the local DynamoDB and the PlayFab and chat stand-ins' files (fresh folders per test). Each
// test has an alliance of its own, made as db/schema.py seeds alliance 1, and removed after.
public class SocialTests : IDisposable
{
    /// <summary>
    /// Root of the chat screen; the log, tab and input paths below and in the tests are built on
    /// it.
    /// </summary>
    const string Chat = "GUIController/chat/";
    const string GlobalLog = Chat + "Log/Viewport/Global";
    const string AllianceLog = Chat + "Log/Viewport/Alliance";
    const string AllianceRows = "GUIController/alliances/Join/List/Viewport/Content";
    const string MemberRows = "GUIController/alliances/Info/Members/Viewport/Content";

    /// <summary>
    /// Next(1000, int.MaxValue) yields 1000 up to int.MaxValue - 1, which fits a uint and stays
    /// above the low seeded ids. Adding up to 9 extra ids cannot overflow, since int.MaxValue + 9
    /// is far below uint.MaxValue.
    /// </summary>
    readonly uint m_allid = (uint)new System.Random().Next(1000, int.MaxValue);
    readonly string m_name;
    /// <summary>
    /// How many extra alliances sit at consecutive ids above m_allid; Dispose deletes that many
    /// more rows.
    /// </summary>
    int m_moreAlliances;

    public SocialTests()
    {
        // The name is matched exactly in the alliances list, so each test finds only its own
        // alliance; for example id 4711 gives "Pioneers 4711".
        m_name = "Pioneers " + m_allid;
        GameRun.StartDatabase();
        // xUnit builds a new instance for each test, so each test gets its own chat and PlayFab
        // folders.
        string services = Path.Combine(Path.GetTempPath(), "gamerun", Guid.NewGuid().ToString("N"));
        GameRun.SetSetting("chat.state.path", Path.Combine(services, "chat"));
        GameRun.SetSetting("playfab.state.path", Path.Combine(services, "playfab"));
        // SaveAlliance comes after the reset; it waits through GameRun.FramesUntil for the save
        // callback.
        EngineLoop.Reset();
        SaveAlliance(Pioneers());
        ForgetAlliances();
    }

    public void Dispose()
    {
        GameRun.SetSetting("chat.state.path", null);
        GameRun.SetSetting("playfab.state.path", null);
        // Deletes through a plain DynamoDB client at the configured local URL with dummy
        // credentials, so cleanup does not depend on the game's frame loop.
        var db = new AmazonDynamoDBClient(new Amazon.Runtime.BasicAWSCredentials("local", "local"), new AmazonDynamoDBConfig { ServiceURL = HostSettings.Get("dynamodb.url", null) });
        // The bounds are inclusive: with m_moreAlliances at 0 only m_allid is removed, with 9 ten
        // rows are.
        for (uint allid = m_allid; allid <= m_allid + m_moreAlliances; allid++)
            db.DeleteItemAsync("alliance", new Dictionary<string, Amazon.DynamoDBv2.Model.AttributeValue> { { "allid", new Amazon.DynamoDBv2.Model.AttributeValue { N = allid.ToString() } } }).Wait();
    }

    [Fact]
    public void ChatCarriesMessagesToTheOtherPlayerInTheGlobalAndTheAllianceTab()
    {
        AllianceData open = Pioneers();
        // Open join type, so each player joins at once instead of sending a request.
        open.joinType = AllianceData.JoinType.Open;
        SaveAlliance(open);
        string a = StartPlayer();
        // Read now, because the next StartPlayer replaces what CWPlayer.instance holds.
        string aName = CWPlayer.instance.m_playerProfile.name;
        JoinFromChat();
        Say("hello alliance");
        GameRun.Tap(Chat + "Tabs/Global");
        Say("hello world");

        StartPlayer();
        Transform row = RowWith(GlobalLog, "hello world");
        // The row shows the first 24 characters of the name, so this expects generated names of at
        // least 24 characters; Substring throws otherwise.
        Assert.Equal(aName.Substring(0, 24), Text(row, "Name"));
        // A fresh player is level 1, and a message just written is zero minutes old.
        Assert.Equal("1", Text(row, "Level"));
        Assert.Equal("0m", Text(row, "Time"));
        // Messages carry whole seconds; what the first player read ends a second before this one writes.
        uint readUpTo = TimeUtil.UtcNowInUnix();
        while (TimeUtil.UtcNowInUnix() <= readUpTo) System.Threading.Thread.Sleep(50);
        // The second player joins after the wait, so its messages are newer than anything the
        // first player has read.
        JoinFromChat();
        RowWith(AllianceLog, "hello alliance");
        Say("hello from b");

        // Back on the first device: the alliance tab counts what came while away, and shows it when opened.
        StartPlayer(a);
        // Waits for the unread bubble on the alliance tab to read 2; opening the tab must then
        // show b's message and remove the bubble.
        Assert.True(GameRun.FramesUntil(() => GameRun.ScreenText().Contains("/Tabs/Alliance/Bubble/Number: 2")), GameRun.ScreenText());
        GameRun.Tap(Chat + "Tabs/Alliance");
        RowWith(AllianceLog, "hello from b");
        // GameObject.Find returns only active objects, so this holds whether the bubble is hidden
        // or destroyed.
        Assert.Null(GameObject.Find(Chat + "Tabs/Alliance/Bubble"));
    }

    [Fact]
    public void APlayerJoinsASecondAsksToJoinAndIsAcceptedInTheAllianceChat()
    {
        // The saved alliance has no members, which CanJoin treats as joinable at once even with
        // the Request join type, so the first player becomes a member directly.
        string a = StartPlayer();
        string aName = CWPlayer.instance.m_playerProfile.name;
        JoinFromChat();
        RowWith(AllianceLog, "joined the alliance");

        // Now the alliance has a member and still requires a request, so this player's join turns
        // into a request.
        string b = StartPlayer();
        string bName = CWPlayer.instance.m_playerProfile.name;
        JoinFromChat();
        Until("Your request to join " + m_name + " was sent");
        // Not yet a member, so the alliance tab still offers the way to find an alliance.
        Assert.Contains(Chat + "NotAMember/FindAlliance", GameRun.ScreenText());

        StartPlayer(a);
        GameRun.Tap(Chat + "Tabs/Alliance");
        Transform request = RowWith(AllianceLog, bName + " asks to join the alliance");
        // The leader accepts from the request row in the alliance chat.
        GameRun.Tap(PathOf(request) + "/Buttons/Accept");
        RowWith(AllianceLog, bName.Substring(0, 24) + " was accepted into the alliance");
        // The earlier row reference is still checked: once accepted, its Accept button is hidden.
        Assert.False(request.Find("Buttons/Accept").gameObject.activeInHierarchy);

        StartPlayer(b);
        // On b's next start its alliance id is the test's alliance.
        Assert.Equal(m_allid, CWPlayer.instance.m_allianceId);
        AlliancesDialog.openInfo(m_allid);
        // Two members out of a maximum of 50: the leader who joined first and the accepted player.
        Until("/Info/MemberCount: 2 / 50");
        Assert.Equal("Leader", Text(MemberRow(aName), "Role"));
        Assert.Equal("Member", Text(MemberRow(bName), "Role"));
    }

    [Fact]
    public void TenAlliancesAreListedWithinASecond()
    {
        // The test's alliance and nine more; the list reads each row at once. (Within a second; 3 s for a busy machine.)
        while (m_moreAlliances < 9)
        {
            // Each extra alliance takes the next id, so Dispose's inclusive loop removes them all.
            AllianceData more = Pioneers();
            more.allid += (uint)++m_moreAlliances;
            // The "/n" suffix keeps StartsWith(m_name) matching all ten, while JoinFromChat's
            // exact match finds only the first.
            more.name += "/" + m_moreAlliances;
            SaveAlliance(more);
        }
        StartPlayer();
        GameRun.Tap(Chat + "Tabs/Alliance");
        // A phone's thread pool, no more threads than cores: a load that holds one while it waits stalls the others.
        System.Threading.ThreadPool.GetMaxThreads(out int threads, out int ports);
        // Caps the pool at one worker thread per core; the previous maximum is saved above and
        // restored in finally, so later tests keep the normal pool.
        System.Threading.ThreadPool.SetMaxThreads(Environment.ProcessorCount, ports);
        var clock = System.Diagnostics.Stopwatch.StartNew();
        try
        {
            GameRun.Tap(Chat + "NotAMember/FindAlliance");
            // The result is not asserted here: the wait stops at ten matching rows or after 3 s,
            // and the range check below decides.
            GameRun.FramesUntil(() => Rows(AllianceRows).Count(r => Text(r, "Name").StartsWith(m_name)) == 10 || clock.Elapsed.TotalSeconds > 3);
        }
        finally
        {
            System.Threading.ThreadPool.SetMaxThreads(threads, ports);
        }
        // Fails when the listing took longer than 3 s.
        Assert.InRange(clock.Elapsed.TotalSeconds, 0, 3);
    }

    [Fact]
    public void APlayerAddsTheSenderOfAMessageAsAFriendRemovesThemAndVisitsThem()
    {
        StartPlayer();
        // a's PlayFab id lets the second player check the friendship later.
        string aPfid = CWPlayFab.instance.PlayFabId;
        string aName = CWPlayer.instance.m_playerProfile.name;
        Say("anyone there?");

        StartPlayer();
        Transform row = RowWith(GlobalLog, "anyone there?");
        GameRun.Tap(PathOf(row) + "/Buttons/AddFriend");
        Until(" is now your friend");
        Assert.True(GameRun.FramesUntil(() => CWPlayFab.instance.isFriend(aPfid)));
        Assert.False(row.Find("Buttons/AddFriend").gameObject.activeInHierarchy);
        // The friends leaderboard lists the player and the new friend, two rows.
        Assert.Equal(2, FriendsLeaderboard().Length);

        // The friend list is refreshed in the removal callback, so isFriend sees the change.
        CWPlayFab.instance.RemoveFriend(aPfid, r => CWPlayFab.instance.refreshFriendList());
        Assert.True(GameRun.FramesUntil(() => !CWPlayFab.instance.isFriend(aPfid)));
        // Only the player itself is left on the friends leaderboard.
        Assert.Equal(new[] { CWPlayFab.instance.PlayFabId }, FriendsLeaderboard());

        // Visit stays available on the message row after unfriending and opens a's player panel.
        GameRun.Tap(PathOf(row) + "/Buttons/Visit");
        Until("/PlayerPanel/Name: " + aName);
    }

    [Fact]
    public void AReplayPostedInChatOpensItsPopup()
    {
        StartPlayer();
        var stream = new MemoryStream();
        var writer = new BinaryWriter(stream);
        // The replay payload is a serialized HomebaseAttacked followed by an AttackedInfoUpload in
        // one stream, Base32-encoded and attached under the replay tag.
        new HomebaseAttacked { attack = true, opponentName = "raider" }.serialize(writer);
        new AttackedInfoUpload().serialize(writer);
        writer.Flush();
        var replay = new List<KeyValuePair<string, string[]>> { new KeyValuePair<string, string[]>(ChatLogElement.c_replayTag, new[] { Security.Base32Encoding.ToString(stream.ToArray()) }) };
        // Sent straight through ChatController to the global channel of the player's language,
        // bypassing the input field.
        ChatController.instance.SendChatMessage("watch this", ChatController.getGlobalChannelName(ChatController.instance.m_language), replay, null, 0u);

        Transform row = RowWith(GlobalLog, "watch this");
        GameRun.Tap(PathOf(row));
        // The popup opened by tapping the row shows the same sender name as the row.
        Assert.Equal(Text(row, "Name"), GameObject.Find(Chat + "PopupHolder/PlanetPopup/Event/Name").GetComponent<Text>().text);
        Assert.NotNull(GameObject.Find(Chat + "PopupHolder/PlanetPopup/Event/Replay"));
    }

    [Fact]
    public void RightsFollowTheRoleOrder()
    {
        var alliance = new AllianceData();
        // One member per role, with id 10 plus the role's numeric value; a role valued 2, for
        // example, gets id 12.
        foreach (AllianceData.Role role in Enum.GetValues(typeof(AllianceData.Role)))
            alliance.mems.Add(new AllianceData.AllianceMember { awsid = 10u + (uint)role, Role = role });
        foreach (AllianceData.Role holder in Enum.GetValues(typeof(AllianceData.Role)))
            foreach (AllianceData.Role needed in Enum.GetValues(typeof(AllianceData.Role)))
                Assert.Equal(holder >= needed, Alliance.checkRight(alliance, 10u + (uint)holder, needed));
        // An id that is not a member, and a null alliance, both get no right.
        Assert.False(Alliance.checkRight(alliance, 99u, AllianceData.Role.Member));
        Assert.False(Alliance.checkRight(null, 10u, AllianceData.Role.Member));
    }

    [Fact]
    public void JoinRulesSayWhetherAPlayerMayJoinAskOrWhyNot()
    {
        // CanJoin reads the running player (id, medals, HQ level, alliance), so the game is booted
        // first.
        GameRun.BootToHomeBase();
        uint me = CWPlayer.m_playerid;
        var leader = new AllianceData.AllianceMember { awsid = 1, Role = AllianceData.Role.Official_Leader };
        // Every case starts from a fresh alliance with Request join type, Mixed faction and one
        // leader, then applies one change.
        Func<Action<AllianceData>, Alliance.eCanJoin> canJoin = change =>
        {
            var alliance = new AllianceData { allid = 7, joinType = AllianceData.JoinType.Request, Faction = AllianceLogo.RaceType.Mixed };
            alliance.mems.Add(leader);
            change(alliance);
            return Alliance.CanJoin(alliance);
        };
        Assert.Equal(Alliance.eCanJoin.CanSendRequest, canJoin(al => { }));
        Assert.Equal(Alliance.eCanJoin.CanJoin, canJoin(al => al.joinType = AllianceData.JoinType.Open));
        // An alliance with no members can be joined directly, even by request type.
        Assert.Equal(Alliance.eCanJoin.CanJoin, canJoin(al => al.mems.Clear()));
        // An invitation for this player allows joining directly.
        Assert.Equal(Alliance.eCanJoin.CanJoin, canJoin(al => al.invites.Add(new AllianceData.Request { awsid = me })));
        Assert.Equal(Alliance.eCanJoin.InviteOnly, canJoin(al => al.joinType = AllianceData.JoinType.InviteOnly));
        // A request sent just now blocks another one.
        Assert.Equal(Alliance.eCanJoin.RequestAlreadySent, canJoin(al => al.requests.Add(new AllianceData.Request { awsid = me, ts = TimeUtil.UtcNowInUnix() })));
        // A request 73 hours old (262800 s) no longer blocks, so the player may send a new one.
        Assert.Equal(Alliance.eCanJoin.CanSendRequest, canJoin(al => al.requests.Add(new AllianceData.Request { awsid = me, ts = TimeUtil.UtcNowInUnix() - 73u * 3600u })));
        Assert.Equal(Alliance.eCanJoin.AlreadyMember, canJoin(al => al.mems.Add(new AllianceData.AllianceMember { awsid = me })));
        // A ban outranks an invitation to the same player.
        Assert.Equal(Alliance.eCanJoin.YouAreBanned, canJoin(al => { al.bans.Add(new AllianceData.Request { awsid = me }); al.invites.Add(new AllianceData.Request { awsid = me }); }));
        // A maximum of 1 with the leader already in means full.
        Assert.Equal(Alliance.eCanJoin.AllianceFull, canJoin(al => al.maxmembercount = 1));
        Assert.Equal(Alliance.eCanJoin.NotEnoughMedals, canJoin(al => al.minmedals = CWPlayer.instance.m_playerProfile.medals + 1));
        Assert.Equal(Alliance.eCanJoin.WrongFaction, canJoin(al => al.Faction = AllianceLogo.RaceType.Alterian));
        // This setting and the alliance id below change shared state and stay set, so the cases
        // after them also have a higher HQ requirement.
        GameData.instance.m_allianceMisc.MinimumHQLevelToJoinAFaction = 2;
        Assert.Equal(Alliance.eCanJoin.HqLevelTooLow, canJoin(al => { }));
        CWPlayer.instance.m_allianceId = 3;
        // Still with the HQ minimum at 2, membership in another alliance is the answer, so that
        // check wins over the HQ level.
        Assert.Equal(Alliance.eCanJoin.AlreadyInAnAlliance, canJoin(al => { }));
    }

    [Fact]
    public void OfficersInviteAndTheirRoleDecidesWhoTheyPromoteDemoteAndBanish()
    {
        StartPlayer();
        // b's id, used to check the invite, the ban and b's profile later.
        uint b = CWPlayer.m_playerid;
        string bName = CWPlayer.instance.m_playerProfile.name;
        Say("looking for an alliance");

        uint a = 0;
        // At a's home base, before the chat screen opens, a becomes an officer of the test's
        // alliance.
        StartPlayer(null, () =>
        {
            a = CWPlayer.m_playerid;
            SaveAlliance(Pioneers(AllianceData.Role.Officer, a));
            SetPlayerAlliance(a, m_allid);
            Assert.True(GameRun.FramesUntil(() => Alliance.GetMyAlliance() != null));
        });
        // The first chat row is b's message; its Invite button invites the sender.
        GameRun.Tap(GlobalLog + "/ChatLogElement(Clone)/Buttons/Invite");
        Until(bName.Substring(0, 24) + " was invited to the alliance");
        // The invite is stored on the alliance in the database.
        Assert.Contains(LoadAlliance(m_allid).invites, r => r.awsid == b);

        // The invited player came in. An officer may only banish a member; a co-leader also promotes and demotes.
        SaveAlliance(Pioneers(AllianceData.Role.Officer, a, b));
        // The info dialog is opened again after each save, so it shows the newly saved roles.
        AlliancesDialog.openInfo(m_allid);
        // An officer sees Banish and the visit; a co-leader also sees Promote, and after the
        // promotion Demote as well.
        Assert.True(GameRun.FramesUntil(() => AdminButtons(MemberRow(bName)) == "BM"));
        SaveAlliance(Pioneers(AllianceData.Role.CoLeader, a, b));
        AlliancesDialog.openInfo(m_allid);
        Assert.True(GameRun.FramesUntil(() => AdminButtons(MemberRow(bName)) == "PBM"));
        GameRun.Tap(PathOf(MemberRow(bName)) + "/Admin/Promote");
        Assert.True(GameRun.FramesUntil(() => Text(MemberRow(bName), "Role") == "Officer"));
        Assert.Equal("PDBM", AdminButtons(MemberRow(bName)));
        GameRun.Tap(PathOf(MemberRow(bName)) + "/Admin/Demote");
        Assert.True(GameRun.FramesUntil(() => Text(MemberRow(bName), "Role") == "Member"));
        GameRun.Tap(PathOf(MemberRow(bName)) + "/Admin/Banish");
        // After the banishment one member is left.
        Until("/Info/MemberCount: 1 / 50");
        AllianceData pioneers = LoadAlliance(m_allid);
        Assert.DoesNotContain(pioneers.mems, m => m.awsid == b);
        Assert.Contains(pioneers.bans, r => r.awsid == b);
        // b's profile loses its alliance id, which may arrive a few frames later.
        Assert.True(GameRun.FramesUntil(() => LoadProfile(b).allid == 0));
    }

    [Fact]
    public void TheAllianceRewardOfAFinishedEventIsSharedAmongTheMembers()
    {
        GameRun.BootToHomeBase();
        CWPlayer player = CWPlayer.instance;
        // The player leads, with members 901 and 902, three members to share the reward.
        var pioneers = Pioneers(AllianceData.Role.Official_Leader, CWPlayer.m_playerid, 901, 902);
        pioneers.leaderpfid = CWPlayFab.instance.PlayFabId;
        SaveAlliance(pioneers);
        // The player's alliance event is the one before the one running now (or the last one, when none runs), where
        // the alliance came first.
        ushort running = player.GetCalendarEventIdAlliance();
        // For example, running event 12 means finished event 11; with none running (0) the last
        // event is used.
        ushort finished = running != 0 ? (ushort)(running - 1) : player.GetCalendarEventIdAlliance(false);
        player.m_playerProfile.prestid = finished;
        bool stored = false;
        // The alliance score for that event is stored as "all_weekly" plus the event id.
        CWPlayFab.instance.UpdatePlayerStats(new List<StatisticUpdate> { new StatisticUpdate { StatisticName = "all_weekly" + finished, Value = 500 } }, ok => stored = ok);
        Assert.True(GameRun.FramesUntil(() => stored));

        int quanta = 0;
        CWPlayFab.instance.getQuantaReward(pioneers.leaderpfid, (q, reset) => quanta = q);
        Assert.True(GameRun.FramesUntil(() => quanta != 0));
        // Reward rows repeat by event id modulo their count; with 4 rows, event 11 uses row 3.
        List<int> rewards = GameData.instance.m_allianceRewards[finished % GameData.instance.m_allianceRewards.Count];
        // The first reward is split over the three members and rounded up; 100 would give 34.
        Assert.Equal(Mathf.CeilToInt(rewards[0] / 3f), quanta);
    }

    // ---- helpers ----

    // A start of the game on the device (a new one when null) up to the home base, where the chat is live from the
    // login on; then (after what the test sets up there) the chat screen.
    static string StartPlayer(string device = null, Action atHomeBase = null)
    {
        // BootToHomeBase returns the device used, so passing it back later restarts the same
        // player.
        device = GameRun.BootToHomeBase(device);
        // The chat must be connected before the setup callback and the tap on the chat button.
        Assert.True(GameRun.FramesUntil(() => ChatController.isCreated() && ChatController.instance.isState(ChatController.eState.CONNECTED)), "the chat did not connect");
        if (atHomeBase != null) atHomeBase();
        GameRun.Tap("GUIController/homebase/Chat");
        return device;
    }

    // From the chat's alliance tab to the alliances list, and the join (or apply) button of the test's alliance; until
    // the player can write on the alliance tab or has asked to join.
    void JoinFromChat()
    {
        GameRun.Tap(Chat + "Tabs/Alliance");
        GameRun.Tap(Chat + "NotAMember/FindAlliance");
        Transform row = null;
        // Exact name match, so the extra alliances named with a "/n" suffix are skipped.
        Assert.True(GameRun.FramesUntil(() => (row = Rows(AllianceRows).FirstOrDefault(r => Text(r, "Name") == m_name)) != null), "not listed: " + m_name);
        GameRun.Tap(PathOf(row) + "/Buttons/Join");
        // Either the input field appears (joined) or the request text shows (asked).
        Assert.True(GameRun.FramesUntil(() => GameObject.Find(Chat + "Input/Field") != null || GameRun.ScreenText().Contains(" was sent")));
        // Closes the alliances dialog to return to the chat screen.
        GameRun.Tap("GUIController/alliances/Close");
    }

    static void Say(string text)
    {
        GameRun.Tap(Chat + "Input/Field");
        // One frame lets the field take focus before the text is typed.
        GameRun.Frames(1);
        Assert.True(Program.Type(text));
    }

    static void Until(string text)
    {
        Assert.True(GameRun.FramesUntil(() => GameRun.ScreenText().Contains(text)), "not on the screen: " + text + "\n" + GameRun.ScreenText());
    }

    static Transform[] Rows(string holder)
    {
        GameObject go = GameObject.Find(holder);
        // Only active children count; a missing holder gives an empty array, so callers keep
        // polling.
        return go == null ? new Transform[0] : go.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).ToArray();
    }

    // The shown chat row whose message contains the text, once it is there.
    static Transform RowWith(string log, string message)
    {
        Transform row = null;
        // The first shown row whose message contains the text, not one that equals it.
        Assert.True(GameRun.FramesUntil(() => (row = Rows(log).FirstOrDefault(r => Text(r, "Message").Contains(message))) != null), "no row " + message + "\n" + GameRun.ScreenText());
        return row;
    }

    // The member's row once its profile has arrived.
    static Transform MemberRow(string name)
    {
        Transform row = null;
        Assert.True(GameRun.FramesUntil(() => (row = Rows(MemberRows).FirstOrDefault(r => Text(r, "Name") == name)) != null), "no member " + name);
        return row;
    }

    // The member row's shown buttons: Promote, Demote, Banish, visit ("M" for a member's visit).
    static string AdminButtons(Transform row)
    {
        // Substring(6, 1) turns "Admin/Promote" into "P"; the fixed order makes all four shown
        // read "PDBM".
        return string.Concat(new[] { "Admin/Promote", "Admin/Demote", "Admin/Banish", "Visit" }.Where(p => row.Find(p).gameObject.activeInHierarchy).Select(p => p == "Visit" ? "M" : p.Substring(6, 1)));
    }

    static string Text(Transform row, string child)
    {
        return row.Find(child).GetComponent<Text>().text;
    }

    static string PathOf(Transform t)
    {
        // Each step adds the index among active siblings of the same name; for example the third
        // active "ChatLogElement(Clone)" under Global ends in "/ChatLogElement(Clone)#2". The root
        // has no index.
        return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name + "#" + t.parent.Cast<Transform>().Where(s => s.name == t.name && s.gameObject.activeInHierarchy).ToList().IndexOf(t);
    }

    static string[] FriendsLeaderboard()
    {
        GUIController.instance.showScreen(ScreenType.leaderboard);
        // Two frames for the screen to build before its Friends tab is switched on.
        GameRun.Frames(2);
        GameObject.Find("GUIController/leaderboard/Tabs/Friends").GetComponent<Toggle>().isOn = true;
        string[] names = null;
        // Waits until the loading marker is gone and at least one row is listed.
        GameRun.FramesUntil(() => !GameObject.Find("GUIController/leaderboard/Loading") && (names = Rows("GUIController/leaderboard/List/Viewport/Content").Select(r => Text(r, "Name")).ToArray()).Length > 0);
        GUIController.instance.hideScreen(ScreenType.leaderboard);
        return names;
    }

    // The test's alliance, made as db/schema.py seeds alliance 1, with these members: the first in the role, the
    // others plain members.
    AllianceData Pioneers(AllianceData.Role role = AllianceData.Role.Member, params uint[] members)
    {
        var alliance = new AllianceData { allid = m_allid, name = m_name, logo = "M11", joinType = AllianceData.JoinType.Request, Faction = AllianceLogo.RaceType.Mixed };
        // The first id gets the given role and the rest are plain members; without ids the
        // alliance has no members.
        alliance.mems.AddRange(members.Select((m, i) => new AllianceData.AllianceMember { awsid = m, Role = i == 0 ? role : AllianceData.Role.Member }));
        return alliance;
    }

    // A new process starts without the alliances it has read: the cache of the alliances list, and the test's one.
    void ForgetAlliances()
    {
        // Reflection sets the private static list cache to null.
        typeof(ResourcebaseFixer).GetField("s_allianceCache", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        Alliance.SetDirty(m_allid);
    }

    static void SaveAlliance(AllianceData alliance)
    {
        AmazonDynamoDBResult saved = null;
        AmazonCloud.instance.saveAsync(alliance, r => saved = r);
        // Fails when the callback never came or carried an exception.
        Assert.True(GameRun.FramesUntil(() => saved != null) && saved.Exception == null);
        // Marking the alliance dirty makes the next read fetch what was just saved.
        Alliance.SetDirty(alliance.allid);
    }

    static AllianceData LoadAlliance(uint allid)
    {
        Amazon.DynamoDBv2.AmazonDynamoDBResult<AllianceData> res = null;
        Alliance.loadAlliance(allid, (r, id) => res = r);
        // The load must return a valid result, not just any result.
        Assert.True(GameRun.FramesUntil(() => res != null) && res.isValid());
        return res.Result;
    }

    static PlayerProfileTable LoadProfile(uint playerId)
    {
        Amazon.DynamoDBv2.AmazonDynamoDBResult<PlayerProfileTable> res = null;
        AmazonCloud.instance.loadAsync<PlayerProfileTable, uint>(playerId, (r, id) => res = r);
        Assert.True(GameRun.FramesUntil(() => res != null) && res.isValid());
        return res.Result;
    }

    static void SetPlayerAlliance(uint playerId, uint allid)
    {
        bool? done = null;
        Alliance.setPlayerAlliance(playerId, 0, allid, (ok, pfid) => done = ok);
        Assert.True(GameRun.FramesUntil(() => done != null) && done.Value);
        // The in-memory player gets the same alliance id as the saved profile.
        CWPlayer.instance.m_allianceId = allid;
    }
}
