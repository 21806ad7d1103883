/*
 * Turns game state into localized local notifications when a session ends. On SessionEnd,
 * ScheduleNotifications clears what is pending, runs each Schedule* builder, and then flushes.
 * Every builder goes through ScheduleNotification, which drops times already past, picks a
 * localized text, fills macros and queues a delay measured from UtcNow.
 * FlushScheduledNotifications hands that queue to the Pushwoosh-backed LocalNotificationSystem,
 * and nothing reaches the platform before it runs. SessionStart clears notifications again through
 * the same system.
 */
using System;
using UnityEngine;
using I2.Loc;
using System.Linq;
using System.Collections.Generic;

public class NotificationSystem : Singleton<NotificationSystem>
{
    public class NotificationHolder
    {
        public TimeSpan deltaTime;
        public string message;
    }

    private const string                        m_Term = "Notifications/";
    /// <summary>
    /// Race prefixes for term keys, indexed by m_playerProfile.race. GetNotificationText uses "C: "
    /// when no race applies.
    /// </summary>
    private string[]                            m_Races = new string[]{"A: ", "T: "};

    private LocalNotificationSystem             m_LocalNotificationSystem = null;

    /// <summary>
    /// Number of passes in ScheduleTimedEventNotifications; each pass schedules two event cycles.
    /// </summary>
    const int                                   m_ScheduledForWeeks = 1;
    private List<NotificationHolder>            notifications = new List<NotificationHolder>();

    //  Init ------------------------------------
    private void Awake()
    {
        m_LocalNotificationSystem = new LocalNotificationSystemPushwoosh();

        // These handlers pair up, so notifications built at the end of one session are cleared
        // once the next session starts.
        SessionManager.instance.AttachToSessionPoint(SessionManager.SessionPoint.SessionStart, ClearNotifications);
        SessionManager.instance.AttachToSessionPoint(SessionManager.SessionPoint.SessionEnd, ScheduleNotifications);

    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (!SessionManager.m_appQuit)
        {
            SessionManager.instance.DetachFromSessionPoint(SessionManager.SessionPoint.SessionStart, ClearNotifications);
            SessionManager.instance.DetachFromSessionPoint(SessionManager.SessionPoint.SessionEnd, ScheduleNotifications);
        }
    }

    public void EnableNotifications()
    {
        m_LocalNotificationSystem.ShowPermissionWindow();
    }
    
    private DateTime AddDays(DateTime srcDays, int days)
    {
        var date = srcDays.AddDays(days);
        return date;
    }

    private void ScheduleInactivityNotifications()
    {
        // Players who have finished the tutorial and have a loaded profile get inactivity
        // reminders at 2, 4 and 7 days; everyone else gets them sooner, at 1, 3 and 5 days.
        if (PrefabSingleton<CWPlayer>.prefab!=null && PrefabSingleton<CWPlayer>.instance.m_playerProfile!=null && Singleton<StoryController>.instance.isTutorialEnded())
        {
            ScheduleNotification("Short term inactivity", null, AddDays(DateTime.UtcNow, 2));
            ScheduleNotification("Medium term inactivity", null, AddDays(DateTime.UtcNow, 4));
            ScheduleNotification("Long term inactivity", null, AddDays(DateTime.UtcNow, 7));
        }
        else
        {
            ScheduleNotification("Short term inactivity", null, AddDays(DateTime.UtcNow, 1));
            ScheduleNotification("Medium term inactivity", null, AddDays(DateTime.UtcNow, 3));
            ScheduleNotification("Long term inactivity", null, AddDays(DateTime.UtcNow, 5));
        }
    }

    public void ScheduleUpgradeAndConstructNotification()
    {
        if (!Singleton<GameController>.instance.isAtHomeBase()) return;

        var playfield = BasicSingleton<Playfield>.instance;
        if (playfield != null)
        {
            var buildings = playfield.buildings;
            foreach (var building in buildings)
            {
                // Remaining time is truncated to whole seconds, and buildings with nothing in
                // progress give 0 or less and are skipped.
                int delayUntilComplete = (int) building.getRemainingUpgradeTime();
                if (delayUntilComplete > 0)
                {
                    var endTime = DateTime.UtcNow.AddSeconds(delayUntilComplete);

                    if (building.m_upgradeTypeInProgess == Building.eUpgradeProcessType.SelfUpgrade)
                    {
                        string keyPrefix = "Upgrade completed";
                        var buildingType = building.typeName;
                        string displayName = LocalizationManager.GetTermTranslation("Game Objects/" + buildingType + "/Display name");

                        // The level shown is the one being reached, so a level 0 building switches
                        // to the construction term. For example, m_level 0 gives "Construction
                        // completed" with %LEVEL% 1, and m_level 3 gives "Upgrade completed" with
                        // %LEVEL% 4.
                        var buildingLevel = building.m_level + 1;
                        if (buildingLevel == 1)
                        {
                            keyPrefix = "Construction completed";
                        }

                        ScheduleNotification(keyPrefix,
                                             new Dictionary<string, string>() { { "%UNIT%", displayName }, { "%LEVEL%", buildingLevel.ToString() } },
                                             endTime);
                    }
                    else if (building.m_upgradeTypeInProgess == Building.eUpgradeProcessType.UnitUpgrade)
                    {
                        var keyPrefix = "Research lab upgrade completed";

                        // The finish time comes from the lab building, but the unit and level come
                        // from the player's upgrading unit descriptor. Types for which isMine is
                        // true get no notification.
                        var upgradingUnitTypeDescriptor = PrefabSingleton<CWPlayer>.instance.getUpgradingUnitTypeDescriptor();
                        if (!Singleton<CWFactory>.instance.isMine(upgradingUnitTypeDescriptor.m_unitType))
                        {
                            var unitLevel = upgradingUnitTypeDescriptor.m_level + 1;
                            var troopName = CWUtil.getDisplayName(upgradingUnitTypeDescriptor.m_unitType);
                            ScheduleNotification(keyPrefix,
                                                 new Dictionary<string, string>()
                                                 {
                                                     { "%UNIT%", troopName },
                                                     { "%LEVEL%", unitLevel.ToString() }
                                                 },
                                                 endTime);
                        }
                    }
                }
            }
        }
    }

    public void ScheduleAllTroopsTrainedNotification()
    {
        var maxRemainingSeconds = 0.0f;
        if (PrefabSingleton<CWPlayer>.instance.getTroops().Count != 0)
        {
            foreach (var troop in PrefabSingleton<CWPlayer>.instance.getTroops())
            {
                if (troop == null || troop.hasNoType() || troop.isLoading())
                {
                    continue;
                }

                maxRemainingSeconds = Mathf.Max(maxRemainingSeconds, troop.getSelfRemainingSeconds());
            }

            // The time used is the latest m_loadingEnds among non-null troops; null entries map to
            // DateTime(0), which is never later than now, and nothing is queued if the latest time
            // has already passed.
            var latestDateTime = PrefabSingleton<CWPlayer>.instance.getTroops().Max(x => x != null ? x.m_loadingEnds : new DateTime(0));
            if (latestDateTime > DateTime.UtcNow)
            {
                ScheduleNotification("Full army trained", null, latestDateTime);
            }
        }
    }

    public void ScheduleTimedEventNotifications()
    {
        // One shared macro map blanks %EVENTNAME%. ScheduleNotification may add %PLAYERNAME% to
        // this same dictionary on the first call, and later calls reuse it.
        var macros = new Dictionary<string, string>() { { "%EVENTNAME%", string.Empty } };

        if (PrefabSingleton<CWPlayer>.instance.getSpecialBuildingLevel(Building.eSpecialBuildingType.Radar) >= 2)
        {
            DateTime eventStartTime, eventEndTime;
            ushort eventId = PrefabSingleton<CWPlayer>.instance.GetActiveEventId(out eventStartTime, out eventEndTime, true);

            DateTime utcNow = DateTime.UtcNow;
            DateTime playerTime = Singleton<GameController>.instance.m_dateTimeInsp.GetTime();
            // Event times are on the player's game clock, so they are shifted by that clock's
            // offset from UtcNow. For example, game time 10:00, event start 12:00 and UtcNow 08:00
            // give a start of 10:00 UTC.
            DateTime eventStart = utcNow + (eventStartTime - playerTime);
            DateTime eventEnd = utcNow + (eventEndTime - playerTime);

            DateTime originalEventEnd = eventEnd;

            PSLog.Log(PSLog.FileFlag.Game, PSLog.Level.Normal, "==> PushWoosh - UtcNow: " + utcNow + " - ActTime: " + playerTime);
            PSLog.Log(PSLog.FileFlag.Game, PSLog.Level.Normal, "==> PushWoosh - eventStart: " + eventStart + " - eventEnd: " + eventEnd);

            // The "ended" message is queued only while the event is still running and the player
            // has an entry for it with vp above zero. It uses the end time saved before
            // ScheduleTimedEvent moves eventEnd by ref.
            if (eventEndTime > playerTime)
            {
                CompetitiveEvent competitiveEvent = PrefabSingleton <CWPlayer>.instance.m_playerProfile.GetPlayerProfileTable().GetCompEvList().EventList.Find(x => x.eid == eventId);
                if (competitiveEvent != null && competitiveEvent.vp >0)
                {
                    ScheduleNotification("Timed event ended", macros, originalEventEnd);
                }
            }

            for (int iterations = 0; iterations < m_ScheduledForWeeks; ++iterations)
            {
                ScheduleTimedEvent(macros, ref eventStart, ref eventEnd);
                ScheduleTimedEvent(macros, ref eventStart, ref eventEnd);
            }
        }
    }

    /// <summary>
    /// Queues the start notice and a reminder one day before the end, then moves both times by ref
    /// to the next cycle. A Monday start advances 4 days to Friday, and any other start advances 3
    /// days, so Friday moves to Monday; the next start also gains 5 minutes.
    /// </summary>
    public void ScheduleTimedEvent(Dictionary<string, string> macros, ref DateTime eventStart, ref DateTime eventEnd)
    {
        ScheduleNotification("Timed event started", macros, eventStart);
        ScheduleNotification("Timed event about to end", macros, eventEnd.AddDays(-1));

        int days = eventStart.DayOfWeek == DayOfWeek.Monday ? 4 : 3;
        eventStart = eventStart.AddDays(days).AddMinutes(5);
        eventEnd = eventEnd.AddDays(days);
    }

    public void ScheduleDailyRewardNotifications()
    {
		var date = DateTime.Now;
		if (date.Hour > 6) 
		{
            date.AddDays(1);
        }

		date = new DateTime(date.Year, date.Month, date.Day, 6, date.Minute, date.Second);
		for (var days = 0; days < 7; days++) 
		{
			date = date.AddDays(1);
		}
    }
    
    private void ScheduleNotifications()
    {
        // Clearing first stops a repeated session end from leaving older copies pending next to
        // the new ones.
        ClearNotifications();

        ScheduleInactivityNotifications();
        ScheduleAllTroopsTrainedNotification();
        ScheduleUpgradeAndConstructNotification();
        ScheduleTimedEventNotifications();
        ScheduleDailyRewardNotifications();

        FlushScheduledNotifications();
    }

    public void ClearNotifications()
    {
        m_LocalNotificationSystem.ClearNotifications();
    }

    public void ScheduleNotification(string key, Dictionary<string, string> vars, DateTime scheduleTime)
    {
        // Times at or before now are dropped, so callers may pass past times without checking
        // them.
        if (DateTime.UtcNow >= scheduleTime)
            return;

        var messageText = GetNotificationText(key);

        // %PLAYERNAME% is added only when a PlayFab id is set and a profile exists, and it never
        // overrides a value the caller supplied. A null vars map is created for this.
        if (Singleton<CWPlayFab>.instance.PlayFabId != null && Singleton<CWPlayFab>.instance.PlayFabId != string.Empty)
        {
            if (vars == null)
                vars = new Dictionary<string, string>();

            if (!vars.ContainsKey("%PLAYERNAME%"))
            {
                if (PrefabSingleton<CWPlayer>.instance.m_playerProfile != null)
                {
                    vars.Add("%PLAYERNAME%", PrefabSingleton<CWPlayer>.instance.m_playerProfile.name);
                }
            }
        }

        if (vars!=null)
        {
            foreach (var variable in vars)
            {
                // Each macro key is replaced literally wherever it appears; keys that are not in
                // the text have no effect.
                messageText = messageText.Replace(variable.Key, variable.Value);
            }
        }

        var deltaTime = scheduleTime - DateTime.UtcNow;
        notifications.Add(new NotificationHolder() {deltaTime = deltaTime, message = messageText});
    }

    private void FlushScheduledNotifications()
    {
        // Sorted by ascending delay, so the platform receives the earliest notification first.
        notifications.Sort((NotificationHolder t1, NotificationHolder t2) => t1.deltaTime.CompareTo(t2.deltaTime));
        foreach (var notificationHolder in notifications)
        {
            // Truncated to whole seconds; for example, 90.9 s becomes 90.
            int deltaTime = (int) notificationHolder.deltaTime.TotalSeconds;
            m_LocalNotificationSystem.ScheduleLocalNotification(notificationHolder.message, deltaTime);
        }

        notifications.Clear();
    }

    public string GetNotificationText(string key)
    {
        // The term key is "Notifications/" + race prefix + key. For example, "Notifications/C:
        // Full army trained" is used before the tutorial ends, and "Notifications/A: Full army
        // trained" is used afterwards for race 0.
        string race = "C: ";
        if ( PrefabSingleton<CWPlayer>.instance.m_playerProfile != null && Singleton<StoryController>.instance.isTutorialEnded())
        {
            int race_ = PrefabSingleton<CWPlayer>.instance.m_playerProfile.race;
            race = m_Races[race_];
        }

        var notificationTerms = LocalizationManager.GetTermTranslation(m_Term + race + key);

        // A translation may hold several variants, one per line. Random.Range with int bounds
        // excludes the upper bound, so each line can be picked, including an empty one left by a
        // trailing newline.
        var notifications = notificationTerms.Split('\n');

        int notificationNo = UnityEngine.Random.Range(0, notifications.Length);
        string message = notifications[notificationNo];

        return message;
    }
}
