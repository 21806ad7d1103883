using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// The event calendar (weekly individual competitions and weekend alliance competitions), the
/// player's standing in them, effects that wait for the right scene, and the daily tasks.
/// </summary>
public partial class CWPlayer
{
    public enum ErrorCodes
    {
        EVENTID_MISMATCH,
        INSUFFICIENT_RADAR_LEVEL,
        ENTER_COMPETITION,
        REST_DAY,
        PLAYER_DATA_LOAD_FAILED,
    }

    public enum PostponedEffectType
    {
        AchievementUnlocked,
        HeroDied,
        ColonyLost,
        ChallengeStarted,
        AllianceChallengeStarted,
    }

    public enum PostponedEffectLocation
    {
        HomeBase,
        GalaxyMap,
    }

    private class PostponedEffect
    {
        public PostponedEffectType m_type;
        public Dictionary<string, string> m_data;
    }

    private List<PostponedEffect> m_postponedEffects = new List<PostponedEffect>();

    // The calendar runs on the game's clock (GameController.m_dateTimeInsp). Week n (from 1)
    // starts on the Monday n-1 weeks after the epoch. Its individual event runs Monday to
    // Saturday, Sunday is the rest day; its alliance event runs Friday to Sunday.
    private static readonly DateTime s_calendarEpoch = new DateTime(2017, 1, 2, 0, 0, 0, DateTimeKind.Utc);
    private static readonly TimeSpan s_week = TimeSpan.FromDays(7);
    private static readonly TimeSpan s_eventLength = TimeSpan.FromDays(6);
    private static readonly TimeSpan s_allianceEventOffset = TimeSpan.FromDays(4);
    private static readonly TimeSpan s_allianceEventLength = TimeSpan.FromDays(3);

    // Radar level from which the individual competition is open.
    public const int c_eventRadarLevel = 2;

    #region calendar

    private static DateTime calendarNow()
    {
        return Singleton<GameController>.isCreated() ? Singleton<GameController>.instance.m_dateTimeInsp.GetTime() : DateTime.UtcNow.AddHours(-5);
    }

    private static int weekIndex(DateTime time)
    {
        return (int)Math.Floor((time - s_calendarEpoch).TotalDays / 7.0) + 1;
    }

    private static void getEventTimes(int eventId, out DateTime start, out DateTime end)
    {
        start = s_calendarEpoch + TimeSpan.FromTicks(s_week.Ticks * (eventId - 1));
        end = start + s_eventLength;
    }

    /// <summary>
    /// The individual event running now; 0 on the rest day.
    /// </summary>
    public ushort GetCalendarEventId()
    {
        DateTime now = calendarNow();
        int id = weekIndex(now);
        DateTime start, end;
        getEventTimes(id, out start, out end);
        return (ushort)(now >= start && now < end ? id : 0);
    }

    /// <summary>
    /// The individual event running now with its times. On the rest day the week's event stays
    /// the active one while the player has points in it and its prizes are not claimed; else the
    /// next one (its start still ahead) when orNext, or 0.
    /// </summary>
    public ushort GetActiveEventId(out DateTime startTime, out DateTime endTime, bool orNext)
    {
        DateTime now = calendarNow();
        int id = weekIndex(now);
        getEventTimes(id, out startTime, out endTime);
        if (now < endTime)
        {
            return (ushort)id;
        }
        PlayerProfileTable.CompetitiveEventInfo info = m_playerProfile != null ? m_playerProfile.GetPlayerProfileTable().GetCompEvList() : null;
        if (info != null && !info.RankPrizeClaimed && info.EventList.Exists(x => x.eid == id && x.vp > 0))
        {
            return (ushort)id;
        }
        if (!orNext)
        {
            return 0;
        }
        getEventTimes(id + 1, out startTime, out endTime);
        return (ushort)(id + 1);
    }

    public void GetCurrentCalendarEventAllianceTimes(out DateTime startTime, out DateTime endTime, int eventId)
    {
        startTime = s_calendarEpoch + TimeSpan.FromTicks(s_week.Ticks * (eventId - 1)) + s_allianceEventOffset;
        endTime = startTime + s_allianceEventLength;
    }

    /// <summary>
    /// The alliance event running now (0 when none) or, with onlyRunning false, the latest one
    /// that has started.
    /// </summary>
    public ushort GetCalendarEventIdAlliance(bool onlyRunning = true)
    {
        DateTime now = calendarNow();
        int id = weekIndex(now);
        DateTime start, end;
        GetCurrentCalendarEventAllianceTimes(out start, out end, id);
        if (now < start)
        {
            id--;
            GetCurrentCalendarEventAllianceTimes(out start, out end, id);
        }
        if (onlyRunning && now >= end)
        {
            return 0;
        }
        return (ushort)Mathf.Max(0, id);
    }

    /// <summary>
    /// The suffix of the alliance event's leaderboard statistic; 0 means the latest event.
    /// </summary>
    public string GetCalendarEventIdAllianceStatID(int eventId)
    {
        return (eventId != 0 ? eventId : GetCalendarEventIdAlliance(false)).ToString();
    }

    /// <summary>
    /// Where the player stands in an alliance event: not started (or id 0 with none running),
    /// running and joined (the player's prestid) or not, or finished. With checkLevel, a player
    /// whose HQ cannot join alliances yet gets AllianceNotEnoughLvl.
    /// </summary>
    public WeeklyEventGuiController.EventGuiStateEnum getStateOfAllianceCompetitiveEvent(int eventId, bool checkLevel = false)
    {
        if (checkLevel && m_allianceId == 0 && getSpecialBuildingLevel(Building.eSpecialBuildingType.Hq) < Singleton<GameData>.instance.m_allianceMisc.MinimumHQLevelToJoinAFaction)
        {
            return WeeklyEventGuiController.EventGuiStateEnum.AllianceNotEnoughLvl;
        }

        if (eventId == 0)
        {
            return GetCalendarEventIdAlliance(true) != 0 ? WeeklyEventGuiController.EventGuiStateEnum.AllianceNotJoined : WeeklyEventGuiController.EventGuiStateEnum.AllianceNoEvent;
        }

        DateTime now = calendarNow();
        DateTime start, end;
        GetCurrentCalendarEventAllianceTimes(out start, out end, eventId);
        if (now < start)
        {
            return WeeklyEventGuiController.EventGuiStateEnum.AllianceNoEvent;
        }
        if (now >= end)
        {
            return WeeklyEventGuiController.EventGuiStateEnum.AllianceFinished;
        }
        bool joined = m_playerProfile != null && m_playerProfile.prestid == eventId && m_allianceId != 0;
        return joined ? WeeklyEventGuiController.EventGuiStateEnum.AllianceJoined : WeeklyEventGuiController.EventGuiStateEnum.AllianceNotJoined;
    }

    /// <summary>
    /// True when an individual event the player can take part in has started since they last
    /// looked; markSeen remembers the current one as seen.
    /// </summary>
    public bool IsThereNewEvent(bool markSeen)
    {
        DateTime start, end;
        ushort eventId = GetActiveEventId(out start, out end, true);
        bool started = eventId != 0 && start <= calendarNow();
        bool isNew = started && UserProfile.GetInt("EventID", -1) != eventId && getSpecialBuildingLevel(Building.eSpecialBuildingType.Radar) >= c_eventRadarLevel;
        if (markSeen && started)
        {
            UserProfile.SetInt("EventID", eventId);
        }
        return isNew;
    }

    #endregion

    #region competitive events

    /// <summary>
    /// The standings of the running individual event among the player and the opponents met in
    /// it: cb(list of (victory points, profile) best first, index of the player), or cb(null,
    /// error code) when there are none to show.
    /// </summary>
    public void CurrentStandingsofCompetitiveEvent(Action<List<KeyValuePair<ushort, PlayerProfileTable>>, int> cb)
    {
        if (m_playerProfile == null)
        {
            cb(null, (int)ErrorCodes.PLAYER_DATA_LOAD_FAILED);
            return;
        }
        if (getSpecialBuildingLevel(Building.eSpecialBuildingType.Radar) < c_eventRadarLevel)
        {
            cb(null, (int)ErrorCodes.INSUFFICIENT_RADAR_LEVEL);
            return;
        }

        DateTime start, end;
        ushort eventId = GetActiveEventId(out start, out end, true);
        if (eventId == 0 || start > calendarNow())
        {
            cb(null, (int)ErrorCodes.REST_DAY);
            return;
        }
        MyPlayerProfileTable myTable = m_playerProfile.GetPlayerProfileTable();
        CompetitiveEvent mine = myTable.GetCompEvList().EventList.Find(x => x.eid == eventId);
        if (mine == null)
        {
            cb(null, (int)ErrorCodes.ENTER_COMPETITION);
            return;
        }

        var entries = new List<KeyValuePair<ushort, PlayerProfileTable>>();
        entries.Add(new KeyValuePair<ushort, PlayerProfileTable>(mine.vp, myTable));

        List<uint> opponents = getCompetitiveEventOpps().Where(x => x.eid == eventId).SelectMany(x => x.opps)
            .Where(x => x != 0 && x != m_playerid).Distinct().ToList();

        Action finish = () =>
        {
            List<KeyValuePair<ushort, PlayerProfileTable>> sorted = entries.OrderByDescending(x => x.Key).ToList();
            cb(sorted, sorted.FindIndex(x => x.Value == myTable));
        };

        int pending = opponents.Count;
        if (pending == 0)
        {
            finish();
            return;
        }
        foreach (uint opponentId in opponents)
        {
            Singleton<AmazonCloud>.instance.loadAsync<PlayerProfileTable, uint>(opponentId, (res, id) =>
            {
                if (res.Exception == null && res.Result != null)
                {
                    CompetitiveEvent theirs = res.Result.GetCompEvList().EventList.Find(x => x.eid == eventId);
                    entries.Add(new KeyValuePair<ushort, PlayerProfileTable>(theirs != null ? theirs.vp : (ushort)0, res.Result));
                }
                if (--pending == 0)
                {
                    finish();
                }
            });
        }
    }

    /// <summary>
    /// Victory points won in a battle of the running event against opponentId (result: the
    /// battle's outcome, 1 won, -1 lost). The first points of an event enter the player in it.
    /// </summary>
    public void addCompetitiveEventPoints(int points, uint opponentId, sbyte result)
    {
        ushort eventId = GetCalendarEventId();
        if (m_playerProfile == null || eventId == 0 || getSpecialBuildingLevel(Building.eSpecialBuildingType.Radar) < c_eventRadarLevel)
        {
            return;
        }
        MyPlayerProfileTable table = m_playerProfile.GetPlayerProfileTable();
        PlayerProfileTable.CompetitiveEventInfo info = table.GetCompEvList();
        CompetitiveEvent mine = info.EventList.Find(x => x.eid == eventId);
        if (mine == null)
        {
            mine = new CompetitiveEvent { eid = eventId };
            info.EventList.Add(mine);
            info.RankPrizeClaimed = false;
        }
        mine.vp = (ushort)Mathf.Clamp(mine.vp + points, 0, ushort.MaxValue);
        table.SetCompEvList(info);

        List<CompetitiveEventOpps> opps = getCompetitiveEventOpps();
        CompetitiveEventOpps entry = opps.Find(x => x.eid == eventId && x.result == result);
        if (entry == null)
        {
            entry = new CompetitiveEventOpps { eid = eventId, result = result };
            opps.Add(entry);
        }
        if (opponentId != 0 && !entry.opps.Contains(opponentId))
        {
            entry.opps.Add(opponentId);
        }
        var ms = new MemoryStream();
        var bw = new BinaryWriter(ms);
        bw.Write((ushort)opps.Count);
        foreach (CompetitiveEventOpps e in opps)
        {
            bw.Write(e.result);
            bw.Write(e.eid);
            bw.Write((ushort)e.opps.Count);
            e.opps.ForEach(bw.Write);
        }
        bw.Flush();
        table.compEvOpps = ms;
        Singleton<GameController>.instance.SavePlayerData(GameController.SaveFlags.Profile, System.Reflection.MethodBase.GetCurrentMethod().Name);
    }

    /// <summary>
    /// The compEvOpps blob: a count, then per entry the result (sbyte), the event id and the
    /// opponents' player ids.
    /// </summary>
    private List<CompetitiveEventOpps> getCompetitiveEventOpps()
    {
        var list = new List<CompetitiveEventOpps>();
        MemoryStream blob = m_playerProfile != null ? m_playerProfile.GetPlayerProfileTable().compEvOpps : null;
        if (blob == null || blob.Length == 0)
        {
            return list;
        }
        try
        {
            var br = new BinaryReader(new MemoryStream(blob.ToArray()));
            int count = br.ReadUInt16();
            for (int i = 0; i < count; i++)
            {
                var entry = new CompetitiveEventOpps { result = br.ReadSByte(), eid = br.ReadUInt16() };
                int opps = br.ReadUInt16();
                for (int o = 0; o < opps; o++)
                {
                    entry.opps.Add(br.ReadUInt32());
                }
                list.Add(entry);
            }
        }
        catch (EndOfStreamException e)
        {
            PSLog.Game.X(e);
        }
        return list;
    }

    #endregion

    #region postponed effects

    /// <summary>
    /// Keeps an effect until the scene it belongs to is shown (firePostponedEffects). One effect
    /// per type waits, except colony losses, one per planet.
    /// </summary>
    public void addPostponedEffectEvent(PostponedEffectType type, Dictionary<string, string> data)
    {
        if (type == PostponedEffectType.ColonyLost)
        {
            string planetId = data != null && data.ContainsKey("planetId") ? data["planetId"] : null;
            m_postponedEffects.RemoveAll(x => x.m_type == type && x.m_data != null && x.m_data.ContainsKey("planetId") && x.m_data["planetId"] == planetId);
        }
        else
        {
            m_postponedEffects.RemoveAll(x => x.m_type == type);
        }
        m_postponedEffects.Add(new PostponedEffect { m_type = type, m_data = data });
    }

    private static PostponedEffectLocation getEffectLocation(PostponedEffectType type)
    {
        return type == PostponedEffectType.ColonyLost ? PostponedEffectLocation.GalaxyMap : PostponedEffectLocation.HomeBase;
    }

    /// <summary>
    /// Another player took a colony of the player's: the galaxy map tells it when it shows next.
    /// </summary>
    public void OnColonyLost(ColonyLost ev)
    {
        addPostponedEffectEvent(PostponedEffectType.ColonyLost, new Dictionary<string, string> { { "planetId", ev.planetID.ToString() } });
    }

    public void firePostponedEffects(PostponedEffectLocation location)
    {
        List<PostponedEffect> due = m_postponedEffects.Where(x => getEffectLocation(x.m_type) == location).ToList();
        m_postponedEffects.RemoveAll(x => due.Contains(x));

        foreach (PostponedEffect effect in due)
        {
            firePostponedEffect(effect);
        }
    }

    private void firePostponedEffect(PostponedEffect effect)
    {
        if (m_playerProfile == null || GUIController.instance == null)
        {
            return;
        }
        switch (effect.m_type)
        {
            case PostponedEffectType.AchievementUnlocked:
                string achievement = effect.m_data != null && effect.m_data.ContainsKey("lastAchieved") ? effect.m_data["lastAchieved"] : string.Empty;
                SystemMessages.showMessage("Achievements/Achievement unlocked", null, I2.Loc.LocalizationManager.GetTermTranslation(string.Format("Achievements/{0}/Title", achievement)));
                break;

            case PostponedEffectType.HeroDied:
                SystemMessages.showMessage("Home Base/Hero died");
                break;

            case PostponedEffectType.ColonyLost:
                string planetName = string.Empty;
                short planetId;
                if (effect.m_data != null && effect.m_data.ContainsKey("planetId") && short.TryParse(effect.m_data["planetId"], out planetId) && Singleton<PlanetController>.isCreated())
                {
                    Planet planet = Singleton<PlanetController>.instance.getPlanet(planetId);
                    if (planet != null)
                    {
                        planetName = planet.getFriendlyName();
                    }
                }
                SystemMessages.showMessage("Map/Colony lost", null, planetName);
                break;

            case PostponedEffectType.ChallengeStarted:
                {
                    DateTime start, end;
                    ushort eventId = GetActiveEventId(out start, out end, true);
                    UserProfile.SetInt("EventID", eventId);
                    CompetitiveEvent mine = m_playerProfile.GetPlayerProfileTable().GetCompEvList().EventList.Find(x => x.eid == eventId);
                    var parms = new WeeklyEventGuiController.Params
                    {
                        EventStartTime = start,
                        EventEndTime = end,
                        RadarLevelRequirementMet = getSpecialBuildingLevel(Building.eSpecialBuildingType.Radar) >= c_eventRadarLevel,
                        VictoryPointsEarned = mine != null ? mine.vp : 0,
                    };
                    GUIController.instance.showScreen(ScreenType.weeklyEventsAnnouncementDialog, screen =>
                    {
                        var announcement = screen as WeeklyEventAnnouncementScreen;
                        if (announcement != null)
                        {
                            announcement.init(parms, false);
                        }
                    });
                }
                break;

            case PostponedEffectType.AllianceChallengeStarted:
                UserProfile.SetInt("AllEventID", GetCalendarEventIdAlliance());
                GUIController.instance.showScreen(ScreenType.weeklyEventsAnnouncementDialog, screen =>
                {
                    var announcement = screen as WeeklyEventAnnouncementScreen;
                    if (announcement != null)
                    {
                        announcement.init(null, true);
                    }
                });
                break;
        }
    }

    #endregion

    #region daily tasks

    /// <summary>
    /// Two new tasks for each whole day since the last ones, up to five tasks; the day's change
    /// count starts over.
    /// </summary>
    private void refreshDailyTasks()
    {
        if (m_playerProfile == null || !GameData.isCreated())
        {
            return;
        }

        MyPlayerProfileTable table = m_playerProfile.GetPlayerProfileTable();
        uint now = TimeUtil.UtcNowInUnix();
        if (table.lastdtask > now)
        {
            table.lastdtask = now;
        }
        int days = (int)((now - table.lastdtask) / 86400u);
        if (days <= 0)
        {
            return;
        }

        int newTasks = Mathf.Min(days * DailyTaskData.NEW_TASK_PER_DAY, DailyTaskData.MAX_TASK_COUNT);
        for (int i = 0; i < newTasks && table.dtask.Count(x => x != null) < DailyTaskData.MAX_TASK_COUNT; i++)
        {
            DailyTaskData task = createDailyTask(table.dtask, null);
            if (task == null)
            {
                break;
            }
            table.dtask.Add(task);
        }

        // Whole days only, so the part of today already gone still counts toward tomorrow.
        table.lastdtask += (uint)days * 86400u;
        table.dtaskchangestoday = 0;
    }

    /// <summary>
    /// A task of a type the list does not have yet (nor the excluded one); null when every type
    /// is taken.
    /// </summary>
    private DailyTaskData createDailyTask(List<DailyTaskData> current, GameData.DailyTaskInfo.Type? excluded)
    {
        List<GameData.DailyTaskInfo> candidates = Singleton<GameData>.instance.m_DailyTasks
            .Where(x => x != null && x.m_type != excluded && !current.Any(t => t != null && t.Type == x.m_type)).ToList();
        if (candidates.Count == 0)
        {
            return null;
        }
        GameData.DailyTaskInfo info = candidates[UnityEngine.Random.Range(0, candidates.Count)];
        return new DailyTaskData { Type = info.m_type, Cntr = 0, Tg = info.m_target, QR = info.m_quantaReward, XR = info.m_xpReward };
    }

    /// <summary>
    /// Counts what the player did toward the task of this type; a task whose target is reached
    /// is completed (its counter COMPLETED) and waits to be claimed.
    /// </summary>
    public void countDailyTask(GameData.DailyTaskInfo.Type type, int amount)
    {
        if (m_playerProfile == null || amount <= 0)
        {
            return;
        }
        DailyTaskData task = m_playerProfile.GetPlayerProfileTable().dtask.Find(x => x != null && x.Type == type && x.Cntr != DailyTaskData.COMPLETED);
        if (task == null)
        {
            return;
        }
        task.Cntr = (int)Mathf.Min((long)task.Cntr + amount, task.Tg);
        if (task.Cntr >= task.Tg)
        {
            task.Cntr = DailyTaskData.COMPLETED;
            MessageDispatcher.sendMessage(DailyTasksScreen.c_refreshDailyTaskEventName, 0f);
            SystemMessages.showMessageAt("Daily Tasks/Task completed", SystemMessages.Location.NonBattle_AnyPlanetOrMap, null,
                string.Format(I2.Loc.LocalizationManager.GetTermTranslation("Daily Tasks/Description/" + type), task.Tg));
        }
        Singleton<GameController>.instance.SavePlayerData(GameController.SaveFlags.Profile, System.Reflection.MethodBase.GetCurrentMethod().Name);
    }

    /// <summary>
    /// The reward of the finished task of this type (its quanta, else its XP), 0 when there is
    /// none to claim; claiming takes the task off the list.
    /// </summary>
    public int GetDailyTaskReward(GameData.DailyTaskInfo.Type type, bool claim)
    {
        if (m_playerProfile == null)
        {
            return 0;
        }
        List<DailyTaskData> tasks = m_playerProfile.GetPlayerProfileTable().dtask;
        DailyTaskData task = tasks.Find(x => x != null && x.Type == type && (x.Cntr == DailyTaskData.COMPLETED || x.Cntr >= x.Tg));
        if (task == null)
        {
            return 0;
        }
        if (claim)
        {
            tasks.Remove(task);
            PrefabSingleton<AchievementController>.instance.GetAchievement(eAchievements.DailyTask).Increment(1);
            Singleton<GameController>.instance.SavePlayerData(GameController.SaveFlags.Profile, System.Reflection.MethodBase.GetCurrentMethod().Name);
        }
        return task.QR != 0 ? task.QR : task.XR;
    }

    /// <summary>
    /// Swaps the task of this type for one of another type (the caller has taken the price).
    /// </summary>
    public void ChangeDailyTask(GameData.DailyTaskInfo.Type type)
    {
        if (m_playerProfile == null)
        {
            return;
        }
        MyPlayerProfileTable table = m_playerProfile.GetPlayerProfileTable();
        int index = table.dtask.FindIndex(x => x != null && x.Type == type);
        if (index < 0)
        {
            return;
        }
        DailyTaskData replacement = createDailyTask(table.dtask, type);
        if (replacement == null)
        {
            return;
        }
        table.dtask[index] = replacement;
        table.dtaskchangestoday = (byte)Mathf.Min(table.dtaskchangestoday + 1, byte.MaxValue);
    }

    #endregion
}
