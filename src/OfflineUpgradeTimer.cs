using System;
using UnityEngine;

/// <summary>
/// A process that runs on while the home base is not shown (a building upgrade, troop training,
/// unit research; offers derive their own). CWPlayer keeps them in m_offlineUpgradeTimers, calls
/// finishUpgradeProcess once m_endTime has passed and drops those marked ToDestroy; the playfield
/// puts a still running building upgrade back when the home base is shown again.
/// </summary>
public class OfflineUpgradeTimer
{
    public enum State
    {
        Running,
        ToDestroy,
    }

    public string m_typeName;
    public DateTime m_endTime;
    public State m_state = State.Running;
    public Building.eUpgradeProcessType m_type = Building.eUpgradeProcessType.None;

    // A building upgrade: which building (type, level, position) and how it ran.
    public int m_level;
    public Vector2 m_position;
    public DateTime m_startTime;
    public float m_duration;
    public EconomyData m_economy;
    public int m_teamIndex;

    /// <summary>
    /// The troop a LandingPadLoad timer belongs to.
    /// </summary>
    public Troop m_troop;
    /// <summary>
    /// The unit type an UnitUpgrade timer belongs to.
    /// </summary>
    public UnitTypeDescriptor m_unitTypeDescriptor;

    public static OfflineUpgradeTimer forBuilding(Building b)
    {
        return new OfflineUpgradeTimer
        {
            m_type = Building.eUpgradeProcessType.SelfUpgrade,
            m_typeName = b.typeName,
            m_level = b.m_level,
            m_position = b.position,
            m_startTime = b.m_activeStartUpgradeUTC,
            m_duration = b.upgradeDuration,
            m_economy = b.m_upgradeEconomy,
            m_teamIndex = b.underConstructionIndex,
            m_endTime = b.m_activeStartUpgradeUTC.AddSeconds(b.upgradeDuration),
        };
    }

    public static OfflineUpgradeTimer forTroop(Troop troop)
    {
        return new OfflineUpgradeTimer
        {
            m_type = Building.eUpgradeProcessType.LandingPadLoad,
            m_typeName = troop.m_unitType,
            m_troop = troop,
            m_startTime = troop.m_loadStartTimeUtc,
            m_endTime = troop.m_loadingEnds,
        };
    }

    public static OfflineUpgradeTimer forUnitType(UnitTypeDescriptor descriptor)
    {
        return new OfflineUpgradeTimer
        {
            m_type = Building.eUpgradeProcessType.UnitUpgrade,
            m_typeName = descriptor.m_unitType,
            m_level = descriptor.m_level,
            m_unitTypeDescriptor = descriptor,
            m_startTime = descriptor.m_upgradeStartTimeUtc,
            m_endTime = descriptor.m_upgradeEndTimeUtc,
        };
    }

    /// <summary>
    /// The time is up. A building upgrade raises the building's level in the stored home base and
    /// pays its XP; training and research finish as CWPlayer's own timer check would. Then the
    /// timer is done.
    /// </summary>
    public virtual void finishUpgradeProcess()
    {
        switch (m_type)
        {
            case Building.eUpgradeProcessType.SelfUpgrade:
                finishBuildingUpgrade();
                break;
            case Building.eUpgradeProcessType.LandingPadLoad:
                if (m_troop != null && m_troop.checkLoadingFinished())
                {
                    m_troop.finishLoading(true);
                }
                break;
            case Building.eUpgradeProcessType.UnitUpgrade:
                if (m_unitTypeDescriptor != null && m_unitTypeDescriptor.checkUpgradeFinished())
                {
                    m_unitTypeDescriptor.finishUpgrade();
                }
                break;
        }
        m_state = State.ToDestroy;
    }

    private void finishBuildingUpgrade()
    {
        CWPlayer player = PrefabSingleton<CWPlayer>.instance;
        PlanetData homebase = player.m_playerProfile != null ? player.m_playerProfile.homebase : null;
        if (homebase == null || homebase.buildings == null)
        {
            return;
        }

        uint id = (uint)MurMurHash3.Hash(CWUtil.getPrefabBaseClassName(m_typeName));
        short x = (short)Mathf.RoundToInt(m_position.x);
        short y = (short)Mathf.RoundToInt(m_position.y);
        BuildingData stored = homebase.buildings.Find(b => b != null && b.buildingId == id && b.level == m_level && Mathf.Abs(b.xpos - x) <= 1 && Mathf.Abs(b.ypos - y) <= 1);
        if (stored == null)
        {
            PSLog.Game.W("Offline upgrade of {0} level {1} at {2} finds no stored building", m_typeName, m_level, m_position);
            return;
        }

        bool isMine = Singleton<CWFactory>.isCreated() && Singleton<CWFactory>.instance.isMine(m_typeName);
        int newLevel = isMine && m_level == 0 ? Mathf.Max(1, Singleton<EconomyController>.instance.getMineLevel(m_typeName)) : m_level + 1;
        if (stored.level == 0)
        {
            // A new miner produces from the end of its construction.
            stored.resourceCollectedAt = TimeUtil.ConvertDateTimeToUnix(m_endTime);
        }
        stored.level = (byte)newLevel;

        int xpReward = m_economy != null ? m_economy.m_xpReward : 0;
        if (xpReward > 0)
        {
            if (Singleton<GameStats>.isCreated() && Singleton<OfferController>.isCreated())
            {
                Singleton<GameStats>.instance.PlayerGetsXP(0, Mathf.RoundToInt(xpReward * Singleton<OfferController>.instance.getXPBoostFactor(m_endTime)));
            }
            player.addXp(xpReward, null, false, true, m_endTime);
        }

        SystemMessages.showMessage("Build/_Common/Upgrade finished", null, new object[] { CWUtil.getDisplayName(m_typeName), newLevel });
        player.countDailyTask(GameData.DailyTaskInfo.Type.Upgrade_Buildings, 1);
        player.onHomeBaseChanged();
        Singleton<GameController>.instance.SavePlayerData(GameController.SaveFlags.Profile, System.Reflection.MethodBase.GetCurrentMethod().Name);
    }
}
