/*
 * Tracks one unit type's level, the costs of building it and of upgrading it to the next level,
 * and a timed upgrade stored as UTC start and end times, where a zero-tick DateTime means no
 * upgrade is running. The constructor loads costs through getValues, then restores an optional
 * saved start time and lets startUpgradeTimer derive the end time, finishing at once if that time
 * has passed. finishUpgrade grants XP, raises the level, reloads costs, clears the timer and
 * notifies mines, the HUD, messages and achievements. cancelUpgrade refunds half the upgrade cost
 * and clears the timer. getValues has to rerun after every level change because every cost is
 * looked up by level.
 */
using System;

using UnityEngine;

using System.Linq;



[Serializable]
public class UnitTypeDescriptor
{
	public int m_level;
	public string m_unitType;
	public int m_slotsNeeded;
	public EconomyData m_buildEconomy;
	public EconomyData m_upgradeEconomy;
	/// <summary>
	/// Zero ticks is the "no upgrade" marker: clearTimer writes it back, and startUpgradeTimer,
	/// checkUpgradeFinished and isUpgrading all test Ticks against zero.
	/// </summary>
	public DateTime m_upgradeStartTimeUtc = new DateTime(0);
	public DateTime m_upgradeEndTimeUtc = new DateTime(0);

	public UnitTypeDescriptor(string prefabName, int level, DateTime? upgradeStartTimeUtc = null)
	{
		m_unitType = prefabName;
		m_level = level;

		// Runs before the timer so m_upgradeEconomy is loaded; with it still null,
		// startUpgradeTimer would return without setting an end time.
		getValues();

		m_upgradeStartTimeUtc = upgradeStartTimeUtc.HasValue ? upgradeStartTimeUtc.Value : new DateTime(0);

		// Passing false keeps the restored start time instead of stamping now, so a saved upgrade
		// resumes where it was.
		startUpgradeTimer(false);
	}

	/// <summary>
	/// Example: m_timeToFinish 600 and a start 700 seconds ago give an end 100 seconds in the past,
	/// so remainingSeconds is -100 and the upgrade finishes immediately; exactly zero remaining
	/// does not finish here.
	/// </summary>
	void startUpgradeTimer(bool startFromNow)
	{
		//there is no upgrade potential, exit
		if (m_upgradeEconomy == null || m_upgradeEconomy.m_timeToFinish == 0)
			return;

		DateTime now = DateTime.UtcNow;
		if (startFromNow)
		{
			m_upgradeStartTimeUtc = now;
		}

		// if start time not set, no upgrade has been started, exit
		if (m_upgradeStartTimeUtc.Ticks == 0)
			return;

		m_upgradeEndTimeUtc = m_upgradeStartTimeUtc.AddSeconds(m_upgradeEconomy.m_timeToFinish);
		TimeSpan difference = m_upgradeEndTimeUtc - now;
		Single remainingSeconds = (Single)difference.TotalSeconds;
		if (remainingSeconds < 0)
		{
			finishUpgrade();
		}
	}

	// move timer when level was added
	public void startUpgrade(Boolean timedUpgrade)
	{
		if (timedUpgrade)
			startUpgradeTimer(true);
		else finishUpgrade();
	}

	// finish timer when upgraded
	public void finishUpgrade()
	{
		// The research center is only searched at home base; elsewhere b stays null and the XP is
		// credited without a source object.
		Building b = null;
		if (Singleton<GameController>.instance.isAtHomeBase())
		{
			b = Playfield.instance.getBuildings().FirstOrDefault(x=>(x != null && x.m_specialBuildingType == Building.eSpecialBuildingType.ResearchCenter));
		}

		// GameStats gets the reward scaled by the boost factor in force at the end time, then
		// rounded (100 with factor 1.5 gives 150), while CWPlayer.addXp gets the unscaled reward.
		GameStats.instance.PlayerGetsXP(0, Mathf.RoundToInt(m_upgradeEconomy.m_xpReward * OfferController.instance.getXPBoostFactor(m_upgradeEndTimeUtc)));
		CWPlayer.instance.addXp(m_upgradeEconomy.m_xpReward, (b != null) ? b.gameObject : null, false, true, m_upgradeEndTimeUtc);

		// The level goes up before getValues, so the build cost becomes that of the new level and
		// the upgrade cost that of the level after it.
		++m_level;
		getValues();

		clearTimer();

		// Mines also raise their level on the playfield, but only while at home base.
		if (CWFactory.instance.isMine(m_unitType) && Singleton<GameController>.instance.isAtHomeBase())
		{
			Playfield.instance.minesLevelUp(m_unitType, m_level, false, false);
		}

		SystemMessages.showMessage("Build/_Common/Upgrade finished", null, new object[] { CWUtil.getDisplayName(m_unitType), m_level });

		if (ResourceHUDScreenController.instance)
		{
			ResourceHUDScreenController.instance.setRefresh(false, true);
		}

		PrefabSingleton<AchievementController>.instance.GetAchievement(eAchievements.TechMaster).Increment(1);
		// Any type name containing "Hero" sets that achievement's progress to the new level
		// instead of adding to it.
		if (m_unitType.Contains("Hero"))
		{
			PrefabSingleton<AchievementController>.instance.GetAchievement(eAchievements.UnfairAdvantage).SetProgress(m_level);
		}
}

	// cancells an upgrade process
	// resets timer
	// gives half the resources back
	public void cancelUpgrade()
	{
		// Half of each resource in the upgrade cost, e.g. 1000 iridium becomes 500.
		EconomyData cancelMoney = EconomyData.multiply(m_upgradeEconomy, 0.5f);

		Building playerBase = Playfield.instance.buildings.Find(x => x != null && x.m_specialBuildingType == Building.eSpecialBuildingType.ResearchCenter);

		// A collect effect is spawned at the research center for each resource whose refund is
		// positive.
		if (cancelMoney.m_iridium > 0)
			CollectResourceSpawner.spawnCollectResource(eResourceType.Iridium, playerBase.gameObject, cancelMoney.m_iridium, false, false);
		if (cancelMoney.m_carbon > 0)
			CollectResourceSpawner.spawnCollectResource(eResourceType.Carbon, playerBase.gameObject, cancelMoney.m_carbon, false, false);
		if (cancelMoney.m_uranium > 0)
			CollectResourceSpawner.spawnCollectResource(eResourceType.Uranium, playerBase.gameObject, cancelMoney.m_uranium, false, false);
        cancelMoney.purchase(-1, CWPlayer.Resource_Origination.DoNotReport);

		clearTimer();
	}

	public void getValues()
	{
		// Returns with the fields unchanged when the type is empty, the level is zero or less, or
		// GameData does not exist yet.
		if (string.IsNullOrEmpty(m_unitType) || m_level <= 0 || !GameData.isCreated())
			return;

		m_buildEconomy = GameData.instance.getBuildRequirement(m_unitType, m_level);
		m_upgradeEconomy = GameData.instance.getUpgradeRequirement(m_unitType, m_level + 1);
		m_slotsNeeded = GameData.instance.getUnitSlotsNeeded(m_unitType, m_level);
	}

	public Boolean isUpgradable()
	{
		// A null upgrade cost makes the unit not upgradable; a null build cost in isLoadable
		// counts as loadable.
		return (m_upgradeEconomy != null && m_upgradeEconomy.isFulfilled()); 
	}

	public Boolean isLoadable()
	{
		return (m_buildEconomy == null || m_buildEconomy.isFulfilled());
	}

	public void clearTimer()
	{
		m_upgradeStartTimeUtc = new DateTime(0);
		m_upgradeEndTimeUtc = new DateTime(0);
	}

	public Boolean checkUpgradeFinished()
	{
		// True only when a start is set and the end time lies strictly before now.
		Boolean state = m_upgradeStartTimeUtc.Ticks != 0 && m_upgradeEndTimeUtc < DateTime.UtcNow;
		return state;
	}

	public Boolean isUpgrading()
	{
		checkUpgradeFinished();
		// Depends on the start time alone, so this stays true after the end time passes until
		// finishUpgrade or clearTimer resets it.
		return m_upgradeStartTimeUtc.Ticks != 0;
	}

	public Sprite getIcon()
	{
		// Always the level 1 sprite, whatever m_level is.
		return GameData.instance.getSprite(m_unitType, 1, eSpriteSize.Big);
	}

	public int calculateRemainingUpgradeQuanta()
	{
		if (!isUpgrading())
		{
			return 0;
		}

		// Clamped so an overdue upgrade asks for the quanta of zero seconds rather than a negative
		// time.
		float remainingSeconds = Mathf.Max(0f, (float)(m_upgradeEndTimeUtc - DateTime.UtcNow).TotalSeconds);
		return m_upgradeEconomy.calculateRemainingRushQuanta(remainingSeconds);
	}
}
