/*
 * Keeps the player's counters and text values in two dictionaries. They are read from UserProfile
 * on first use, and the whole set is written back after every change. Event methods such as
 * battles, XP, resources, prizes and chat all pass through add or set, which update one value and
 * then save. Session time is measured from a start stamp that Awake and OnLogin set. onSessionEnd,
 * registered with SessionManager in Start, adds that time to the lifetime total, closes any open
 * chat and reports to TrackingManager. GetUserProperties merges the live player profile with the
 * stored counters into one analytics snapshot.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's running statistics for analytics: counters the game bumps as things happen, kept
/// on the device (UserProfile, key "gamestats") across sessions. Variables named Game_* add up
/// over the player's lifetime, WeeklyEvent_* over the current weekly event, Cache_* describe the
/// purchase being made and are cleared once it is reported.
/// </summary>
public class GameStats : Singleton<GameStats>
{
	public enum AdsScreen
	{
		Scout,
		Homebase,
		GalaxyMap,
	}

	public enum eVariables
	{
		Cache_ItemName,
		Cache_ItemCategory,
		Cache_PlanetName,

		Game_NumberOfSessions,
		Game_TimeInGame,
		Game_XpBuildings,
		Game_XpResearch,
		Game_PlanetsUnlocked,
		Game_PlanetsControlled,
		Game_QuantaFromAchievements,
		Game_TroopTimeReceived,
		Game_Spent_Quanta,
		Game_Bought_Iridium,
		Game_Bought_Carbon,
		Game_Bought_Uranium,
		Game_Collected_Iridium,
		Game_Collected_Carbon,
		Game_Collected_Uranium,
		Game_Battle_NPC_Attacks,
		Game_Battle_PvP_Attacks,
		Game_TutorialSkipped,
		Game_FactionChosen,
		Game_TutorialStepTime,

		Game_WeeklyEvent_Player_IsJoined,
		Game_WeeklyEvent_FirstAvailableEventID,
		Game_WeeklyEvent_CumulativeRank,
		Game_WeeklyEvent_Individual_Prize_WonToDate,
		Game_WeeklyEvent_Individual_Prize_ClaimedToDate,
		Game_WeeklyEvent_Event_Prize_WonToDate,
		Game_WeeklyEvent_Event_Prize_ClaimedToDate,

		WeeklyEvent_Player_IsJoined,
		WeeklyEvent_Medals_AtStart,
		WeeklyEvent_Player_Event_Rank,
		WeeklyEvent_Individual_Prize_Won,
		WeeklyEvent_Individual_Prize_Claimed,
		WeeklyEvent_Event_Prize_Won,
		WeeklyEvent_Event_Prize_Claimed,
		WeeklyEvent_Battle_NPC_Won,
		WeeklyEvent_Battle_NPC_Lost,
		WeeklyEvent_Battle_PvP_Won,
		WeeklyEvent_Battle_PvP_Lost,

		Session_Chat_Duration,
	}

	/// <summary>
	/// One stored variable (XmlSerializer form).
	/// </summary>
	public class StoredVar
	{
		public eVariables name;
		public long num;
		public string text;
	}

	/// <summary>
	/// All variables are stored together as one serialized string under this key.
	/// </summary>
	private const string StoreKey = "gamestats";

	/// <summary>
	/// Null until load runs; load treats a non-null m_nums as already loaded, so loading happens
	/// once per instance.
	/// </summary>
	private Dictionary<eVariables, long> m_nums;
	private Dictionary<eVariables, string> m_texts;
	/// <summary>
	/// Kept only in memory; it is never saved.
	/// </summary>
	private bool m_stealMode = false;
	/// <summary>
	/// A value of -1 means no chat is open; ChatEnded and onSessionEnd only count time when this is
	/// 0 or more.
	/// </summary>
	private float m_chatStartTime = -1.0f;
	/// <summary>
	/// Start of the part of the session that is not yet added to Game_TimeInGame; it is reset at
	/// each session end so no time is counted twice.
	/// </summary>
	private float m_sessionStartTime = 0.0f;

	private void load()
	{
		if (m_nums != null)
		{
			return;
		}
		m_nums = new Dictionary<eVariables, long>();
		m_texts = new Dictionary<eVariables, string>();
		// With nothing stored, both dictionaries stay empty and every getter returns its default.
		string stored = UserProfile.GetString(StoreKey, string.Empty);
		if (string.IsNullOrEmpty(stored))
		{
			return;
		}
		// If parsing fails, the error is logged and any entries read before the failure are kept.
		// The dictionaries stay non-null, so load is not retried, and the next save overwrites the
		// stored string.
		try
		{
			foreach (StoredVar v in GameStatsHelper.DeserializeFromString<List<StoredVar>>(stored))
			{
				// A non-null text decides the kind: such an entry goes to m_texts, and every other
				// entry counts as a number.
				if (v.text != null) m_texts[v.name] = v.text;
				else m_nums[v.name] = v.num;
			}
		}
		catch (Exception e)
		{
			PSLog.Game.X(e);
		}
	}

	private void save()
	{
		// The full set is rewritten each time, so ResourcesCollectedFromBase, for example,
		// serializes and stores three times.
		var vars = new List<StoredVar>();
		foreach (var kv in m_nums) vars.Add(new StoredVar { name = kv.Key, num = kv.Value });
		foreach (var kv in m_texts) vars.Add(new StoredVar { name = kv.Key, text = kv.Value });
		UserProfile.SetString(StoreKey, GameStatsHelper.SerializeToString(vars));
	}

	public long GetVarL(eVariables v)
	{
		load();
		long n;
		// A counter that was never set reads as 0.
		return m_nums.TryGetValue(v, out n) ? n : 0L;
	}

	public string GetVarS(eVariables v)
	{
		load();
		string s;
		return m_texts.TryGetValue(v, out s) ? s : string.Empty;
	}

	private void set(eVariables v, long n)
	{
		// Loading before the write keeps an early set from replacing stored values that were not
		// read yet.
		load();
		m_nums[v] = n;
		save();
	}

	private void set(eVariables v, string s)
	{
		load();
		m_texts[v] = s;
		save();
	}

	/// <summary>
	/// Reads, adds and saves with no overflow check; for example, a stored 120 plus 30 saves 150.
	/// </summary>
	private void add(eVariables v, long n)
	{
		set(v, GetVarL(v) + n);
	}

	private void Awake()
	{
		// Stamped here so play time before login is measured too.
		m_sessionStartTime = Time.realtimeSinceStartup;
	}

	private void Start()
	{
		// Paired with the detach in OnDestroy.
		SessionManager.instance.AttachToSessionPoint(SessionManager.SessionPoint.SessionEnd, onSessionEnd);
	}

	protected override void OnDestroy()
	{
		// The detach is skipped while the app quits or when no SessionManager exists.
		if (!SessionManager.m_appQuit && SessionManager.isCreated())
		{
			SessionManager.instance.DetachFromSessionPoint(SessionManager.SessionPoint.SessionEnd, onSessionEnd);
		}
		base.OnDestroy();
	}

	/// <summary>
	/// A session ends when the game goes to the background or quits: its play time is added up and
	/// the session is reported.
	/// </summary>
	private void onSessionEnd()
	{
		// An open chat is closed first so its time lands in Session_Chat_Duration before the
		// report reads it.
		if (m_chatStartTime >= 0.0f)
		{
			ChatEnded();
		}
		// Truncated to whole seconds: a start of 10.0 and a current time of 75.8 add 65, and the
		// 0.8 is lost.
		add(eVariables.Game_TimeInGame, (long)(Time.realtimeSinceStartup - m_sessionStartTime));
		m_sessionStartTime = Time.realtimeSinceStartup;
		// The report needs both tracking and a loaded profile; the chat duration is cleared
		// whether or not it is sent.
		if (TrackingManager.instance != null && CWPlayer.isCreated() && CWPlayer.instance.m_playerProfile != null)
		{
			var endParams = new TrackingManager.EndSessionParams { Chat_Duration = GetVarL(eVariables.Session_Chat_Duration) };
			TrackingManager.instance.EndSession(GetUserProperties(), endParams);
		}
		set(eVariables.Session_Chat_Duration, 0L);
	}

	public void OnLogin()
	{
		// Restarting the clock here drops any time since Awake or the last session end that was
		// not yet added.
		m_sessionStartTime = Time.realtimeSinceStartup;
		add(eVariables.Game_NumberOfSessions, 1L);
		if (TrackingManager.instance != null)
		{
			TrackingManager.instance.OpenSession(GetUserProperties());
		}
	}

	public void InitTutorial()
	{
		SaveTutorialStepTimeStamp();
	}

	public void SaveTutorialStepTimeStamp()
	{
		set(eVariables.Game_TutorialStepTime, (long)TimeUtil.UtcNowInUnix());
	}

	/// <summary>
	/// Seconds since the last tutorial step; 0 if no step was stamped yet.
	/// </summary>
	public long GetElapsedTimeFromLastTutorialStepSecond()
	{
		long last = GetVarL(eVariables.Game_TutorialStepTime);
		// A zero stamp means none was saved. Max clamps a backwards clock to 0; a stamp of 1000
		// with the time now 1045 gives 45.
		return last == 0L ? 0L : Math.Max(0L, (long)TimeUtil.UtcNowInUnix() - last);
	}

	public void TutorialSkipped()
	{
		set(eVariables.Game_TutorialSkipped, 1L);
	}

	public void FractionChoosed()
	{
		set(eVariables.Game_FactionChosen, PrefabSingleton<CWPlayer>.instance.m_playerProfile.race);
	}

	public void SetPlanetName(string name)
	{
		set(eVariables.Cache_PlanetName, name ?? string.Empty);
	}

	public void EnterBattle(Planet planet)
	{
		// A null planet or any owner other than OtherPlayer counts as an NPC attack.
		bool pvp = planet != null && planet.GetPlanetOwnerType() == ePlanetOwnerType.OtherPlayer;
		add(pvp ? eVariables.Game_Battle_PvP_Attacks : eVariables.Game_Battle_NPC_Attacks, 1L);
	}

	public void PlayerGetsXP(int buildingXp, int researchXp)
	{
		add(eVariables.Game_XpBuildings, buildingXp);
		add(eVariables.Game_XpResearch, researchXp);
	}

	public void QuantaRewardFromAchievements(int quanta)
	{
		add(eVariables.Game_QuantaFromAchievements, quanta);
	}

	public void AccumlateTroopTimeReceived(int seconds)
	{
		add(eVariables.Game_TroopTimeReceived, seconds);
	}

	public void ResourcesCollectedFromBase(int iridium, int carbon, int uranium)
	{
		add(eVariables.Game_Collected_Iridium, iridium);
		add(eVariables.Game_Collected_Carbon, carbon);
		add(eVariables.Game_Collected_Uranium, uranium);
	}

	public void ResourcePurchasedWithQuanta(int iridium, int carbon, int uranium, int quanta)
	{
		add(eVariables.Game_Bought_Iridium, iridium);
		add(eVariables.Game_Bought_Carbon, carbon);
		add(eVariables.Game_Bought_Uranium, uranium);
		add(eVariables.Game_Spent_Quanta, quanta);
	}

	/// <summary>
	/// Names the item the next purchase report is about.
	/// </summary>
	public void SetPurchaseItem(string itemName, PendingEconomyOperation.eOperationType category, int level)
	{
		set(eVariables.Cache_ItemName, itemName + "_" + level);
		set(eVariables.Cache_ItemCategory, category.ToString());
	}

	/// <summary>
	/// Clears only the item name and category; Cache_PlanetName stays set.
	/// </summary>
	public void ResetCacheVariables()
	{
		load();
		m_texts.Remove(eVariables.Cache_ItemName);
		m_texts.Remove(eVariables.Cache_ItemCategory);
		save();
	}

	/// <summary>
	/// Between BeginStealMode and EndStealMode the player's resources are being taken by a raid.
	/// </summary>
	public void BeginStealMode()
	{
		// Only these two methods change the flag, and IsStealModeEnabled reads it.
		m_stealMode = true;
	}

	public void EndStealMode()
	{
		m_stealMode = false;
	}

	public bool IsStealModeEnabled()
	{
		return m_stealMode;
	}

	public void ChatStarted()
	{
		// Calling this again before ChatEnded restarts the timer, so the earlier stretch is not
		// counted.
		m_chatStartTime = Time.realtimeSinceStartup;
	}

	public void ChatEnded()
	{
		if (m_chatStartTime >= 0.0f)
		{
			// Whole seconds add up over every chat in the session until onSessionEnd resets the
			// total to 0.
			add(eVariables.Session_Chat_Duration, (long)(Time.realtimeSinceStartup - m_chatStartTime));
			m_chatStartTime = -1.0f;
		}
	}

	public void WeeklyEvent_Individual_PrizeWon()
	{
		// Each prize counts toward the current event and toward the player's lifetime total.
		add(eVariables.WeeklyEvent_Individual_Prize_Won, 1L);
		add(eVariables.Game_WeeklyEvent_Individual_Prize_WonToDate, 1L);
	}

	public void WeeklyEvent_Individual_PrizeClaimed()
	{
		add(eVariables.WeeklyEvent_Individual_Prize_Claimed, 1L);
		add(eVariables.Game_WeeklyEvent_Individual_Prize_ClaimedToDate, 1L);
	}

	public void WeeklyEvent_Event_PrizeWon(int prizes)
	{
		add(eVariables.WeeklyEvent_Event_Prize_Won, prizes);
		add(eVariables.Game_WeeklyEvent_Event_Prize_WonToDate, prizes);
	}

	public void WeeklyEvent_Event_PrizeClaimed(int prizes)
	{
		add(eVariables.WeeklyEvent_Event_Prize_Claimed, prizes);
		add(eVariables.Game_WeeklyEvent_Event_Prize_ClaimedToDate, prizes);
	}

	/// <summary>
	/// Counts the planets the player has found on the map and those the player holds.
	/// </summary>
	public void CalcPlanetStats(PlanetController planets)
	{
		if (planets == null || planets.Planets == null)
		{
			return;
		}
		long unlocked = 0L;
		long controlled = 0L;
		foreach (Planet planet in planets.Planets)
		{
			if (planet == null)
			{
				continue;
			}
			// A planet with areaIndex -1 counts as unlocked without checking whether its area is
			// explored.
			if (planet.areaIndex == -1 || GalaxyDataUtility.isExplored((short)planet.areaIndex))
			{
				unlocked++;
			}
			if (planet.GetPlanetOwnerType() == ePlanetOwnerType.Me)
			{
				controlled++;
			}
		}
		// The recounted totals replace the stored values instead of adding to them, and both are
		// written in one save.
		load();
		m_nums[eVariables.Game_PlanetsUnlocked] = unlocked;
		m_nums[eVariables.Game_PlanetsControlled] = controlled;
		save();
	}

	public TrackingManager.UserParams GetUserProperties()
	{
		var up = new TrackingManager.UserParams();
		// Without a player or profile, the profile fields keep their defaults, but the stored
		// counters are still filled in.
		CWPlayer player = CWPlayer.isCreated() ? CWPlayer.instance : null;
		PlayerProfileData profile = player != null ? player.m_playerProfile : null;
		if (profile != null)
		{
			up.Resource_Balance_Iridium = profile.iridium;
			up.Resource_Balance_Carbon = profile.carbon;
			up.Resource_Balance_Uranium = profile.uranium;
			up.Resource_Balance_Quanta = profile.quanta;
			up.Player_Name = profile.name;
			up.Player_Medals = profile.medals;
			up.Player_XpAmount = profile.xp;
			up.Player_Level = player.m_xpLevel;
			up.Faction = CWUtil.getRaceName(profile.race);
			up.Base_Level_CommandCenter = player.getSpecialBuildingLevel(Building.eSpecialBuildingType.Hq);
			up.Base_Level_SpaceScanner = player.getSpecialBuildingLevel(Building.eSpecialBuildingType.Radar);
			up.Base_Level_ResearchLab = player.getSpecialBuildingLevel(Building.eSpecialBuildingType.ResearchCenter);
			up.Base_Level_Factory = player.getSpecialBuildingLevel(Building.eSpecialBuildingType.Factory);
		}
		up.Player_XpBuildings = GetVarL(eVariables.Game_XpBuildings);
		up.Player_XpResearch = GetVarL(eVariables.Game_XpResearch);
		// Lifetime points are the two XP counters added together; for example, 1200 building XP
		// and 300 research XP give 1500.
		up.Player_PointInLifetime = up.Player_XpBuildings + up.Player_XpResearch;
		up.Map_Planets_Unlocked = GetVarL(eVariables.Game_PlanetsUnlocked);
		up.Map_Planets_Controlled = GetVarL(eVariables.Game_PlanetsControlled);
		// Adds the current session's unsaved time: 3600 stored plus a session started 100 seconds
		// ago gives 3700.
		up.Total_Time_Spent_In_Game = GetVarL(eVariables.Game_TimeInGame) + (long)(Time.realtimeSinceStartup - m_sessionStartTime);
		up.Resource_TotalSpent_Quanta = GetVarL(eVariables.Game_Spent_Quanta);
		up.Total_Number_of_Sessions = GetVarL(eVariables.Game_NumberOfSessions);
		up.Battle_PvP_Attacks = GetVarL(eVariables.Game_Battle_PvP_Attacks);
		up.Battle_NPC_Attacks = GetVarL(eVariables.Game_Battle_NPC_Attacks);
		// Null when no PlayFab instance exists.
		up.Other_UserID = CWPlayFab.isCreated() ? CWPlayFab.instance.PlayFabId : null;
		up.Other_DeviceType = SystemInfo.deviceModel;
		up.Other_OS = SystemInfo.operatingSystem;
		up.Other_ClientVersion = Application.version;
		// The local offset from UTC, written as a TimeSpan string such as "02:00:00".
		up.Other_UTCoffset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).ToString();
		up.Other_TimeStamp = TimeUtil.UtcNowInUnix().ToString();
		return up;
	}
}
