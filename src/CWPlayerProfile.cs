using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The local player: the loaded profile (m_playerProfile), resources and their storage limits,
/// XP level and the levels of the special home base buildings. The troops, unit types, events and
/// galaxy map parts live in the other CWPlayer files.
/// </summary>
public partial class CWPlayer
{
    /// <summary>
    /// The race as stored in profiles (a byte). Human and Gem are names only the placeholder
    /// leaderboard rows use; no profile stores them.
    /// </summary>
    public enum eRaceType : byte
    {
        Alterian,
        Terran,
        LAST,
        Human,
        Gem,
    }

    /// <summary>
    /// Where a resource change comes from; DoNotReport keeps refunds and story purchases out of the
    /// economy log.
    /// </summary>
    public enum Resource_Origination
    {
        Unknown,
        DoNotReport,
        CollectedOnHomebase,
        CollectedFromResourcebase,
    }

    public enum ePlayerLoadingState
    {
        NEEDINIT,
        LOADING,
        LOADED,
        FAILED,
    }

    public static ePlayerLoadingState LoadingState = ePlayerLoadingState.NEEDINIT;

    /// <summary>
    /// The player's id in the profile table; 0 until the login gives it.
    /// </summary>
    public static uint m_playerid = 0;

    public PlayerProfileData m_playerProfile = null;

    public bool m_debugEconomyActions = false;
    public bool m_debugDisableStory = false;

    public int m_xpLevel = 0;

    // Storage limits, the sum of the built warehouses (and other buildings with storage).
    public int m_carbonMaxStorage = 0;
    public int m_iridiumMaxStorage = 0;
    public int m_uraniumMaxStorage = 0;

    public List<OfflineUpgradeTimer> m_offlineUpgradeTimers = new List<OfflineUpgradeTimer>();

    // False until the limits were worked out once, from the home base data or the playfield;
    // until then AddResource does not clip.
    private bool m_homeBaseKnown = false;
    private Dictionary<Building.eSpecialBuildingType, int> m_specialBuildingLevels = new Dictionary<Building.eSpecialBuildingType, int>();

    private float m_timerCheckCountdown = 0f;
    private const float c_timerCheckInterval = 1f;

    public uint m_allianceId
    {
        get { return m_playerProfile != null ? m_playerProfile.allid : 0u; }
        set
        {
            if (m_playerProfile != null)
            {
                m_playerProfile.allid = value;
            }
        }
    }

    #region profile

    /// <summary>
    /// Loads the profile of m_playerid (from the cloud, or a fresh local one without it) and sets
    /// LoadingState to LOADED when it is in place, or FAILED.
    /// </summary>
    public void initPlayerProfile(bool useAmazonCloud)
    {
        LoadingState = ePlayerLoadingState.LOADING;
        m_playerProfile = null;

        if (!useAmazonCloud)
        {
            onProfileLoaded(createLocalProfile());
            return;
        }

        Singleton<AmazonCloud>.instance.loadAsync<MyPlayerProfileTable, uint>(m_playerid, (res, id) =>
        {
            if (res.Exception != null || res.Result == null)
            {
                PSLog.Game.E("Loading the profile of player {0} failed: {1}", id, res.Exception != null ? res.Exception.Message : "no row");
                LoadingState = ePlayerLoadingState.FAILED;
                Singleton<GameController>.instance.connectionLost(NetworkError.ConnectionLost);
                return;
            }
            onProfileLoaded(res.Result);
        });
    }

    private MyPlayerProfileTable createLocalProfile()
    {
        uint now = TimeUtil.UtcNowInUnix();
        NewUserPrefab newUser = PrefabSingleton<NewUserPrefab>.instance;
        var table = new MyPlayerProfileTable
        {
            playerid = m_playerid,
            name = "Player",
            race = (byte)eRaceType.Alterian,
            iridium = newUser != null ? newUser.StartingIridium : 0,
            carbon = newUser != null ? newUser.StartingCarbon : 0,
            quanta = newUser != null ? newUser.StartingQuanta : 0,
            iridiumLastCollected = now,
            carbonLastCollected = now,
            uraniumLastCollected = now,
            dailyRewardLastCollected = getTodaysDailyRewardUnixTime(),
            tutorialState = (byte)StoryController.eTutorialStates.NotShowingStartupPopup,
            extraMedalPool = NewUserPrefab.ExtraMedalGainInitialPoolSize,
            galaxyData = new GalaxyData(),
        };
        if (newUser != null && newUser.AlterianScene != null)
        {
            table.homebase = Matchmaking.SavePlanetFromTxtToAWS(m_playerid, 0, newUser.AlterianScene.name, now, 0, null, false);
        }
        return table;
    }

    private void onProfileLoaded(MyPlayerProfileTable table)
    {
        if (table.galaxyData == null)
        {
            table.galaxyData = new GalaxyData();
        }
        if (table.dtask == null)
        {
            table.dtask = new List<DailyTaskData>();
        }

        m_playerProfile = new PlayerProfileData();
        m_playerProfile.SetPlayerProfileTable(table);

        updateXpLevel();
        resetPlayerState();
        m_homeBaseKnown = false;
        refreshHomeBaseLevels();
        refreshDailyTasks();
        loadAchievementProgress(table);

        LoadingState = ePlayerLoadingState.LOADED;
        // The session's first upload of the medals (and, from the radar's PvP level, the matchmaking rating).
        uploadMedals();
        PSLog.Game.N("Profile of player {0} loaded", m_playerid);
    }

    /// <summary>
    /// Writes the troops and unit levels into the profile row and stores it; done runs when the
    /// store has answered.
    /// </summary>
    public void savePlayerProfile(Action done = null)
    {
        if (m_playerProfile == null)
        {
            if (done != null) done();
            return;
        }

        MyPlayerProfileTable table = m_playerProfile.GetPlayerProfileTable();
        writePlayerState(table);
        writeAchievementProgress(table);

        if (Singleton<GameController>.isCreated() && !Singleton<GameController>.instance.m_useAmazonCloud)
        {
            if (done != null) done();
            return;
        }

        Singleton<AmazonCloud>.instance.saveAsync<MyPlayerProfileTable>(table, res =>
        {
            if (res.Exception != null)
            {
                PSLog.Game.E("Saving the profile of player {0} failed: {1}", table.playerid, res.Exception.Message);
            }
            if (done != null) done();
        });
    }

    /// <summary>
    /// A profile belongs to one PlayFab account: the first login stamps it, a later login from
    /// another account is refused.
    /// </summary>
    public bool CheckUidConsistency()
    {
        if (m_playerProfile == null)
        {
            return false;
        }

        MyPlayerProfileTable table = m_playerProfile.GetPlayerProfileTable();
        string pfid = Singleton<CWPlayFab>.instance.PlayFabId;

        if (table.playerid != m_playerid)
        {
            PSLog.Game.E("Profile row {0} loaded for player {1}", table.playerid, m_playerid);
            return false;
        }
        if (string.IsNullOrEmpty(table.pfid))
        {
            table.pfid = pfid;
            savePlayerProfile();
            return true;
        }
        if (table.pfid != pfid)
        {
            PSLog.Game.E("Profile of player {0} belongs to PlayFab id {1}, not {2}", m_playerid, table.pfid, pfid);
            return false;
        }
        return true;
    }

    public eRaceType getRace()
    {
        return m_playerProfile != null ? (eRaceType)m_playerProfile.race : eRaceType.LAST;
    }

    /// <summary>
    /// The start of today (UTC) in unix seconds; a daily reward collected at that time makes the
    /// next one due tomorrow.
    /// </summary>
    public uint getTodaysDailyRewardUnixTime()
    {
        return TimeUtil.ConvertDateTimeToUnix(DateTime.UtcNow.Date);
    }

    public string getResourcesString()
    {
        if (m_playerProfile == null)
        {
            return "No profile";
        }
        return string.Format("Player has:\n{0}/{4} carbon\n{1}/{5} iridium\n{2}/{6} uranium\n{3} quanta\n",
            m_playerProfile.carbon, m_playerProfile.iridium, m_playerProfile.uranium, m_playerProfile.quanta,
            m_carbonMaxStorage, m_iridiumMaxStorage, m_uraniumMaxStorage);
    }

    #endregion

    #region resources

    /// <summary>
    /// Adds the requested amounts (negative ones take). Carbon, iridium and uranium stop at the
    /// storage limit, what did not fit is reported in the o*Remained fields; takes stop at zero.
    /// Quanta has no limit.
    /// </summary>
    public void AddResource(TransactionParams parms, Resource_Origination origination)
    {
        if (m_playerProfile == null || parms == null)
        {
            return;
        }

        int value = m_playerProfile.iridium;
        applyAmount(ref value, parms.iridiumAmount, m_iridiumMaxStorage, out parms.oIridiumAdded, out parms.oIridiumRemained);
        m_playerProfile.iridium = value;

        value = m_playerProfile.carbon;
        applyAmount(ref value, parms.carbonAmount, m_carbonMaxStorage, out parms.oCarbonAdded, out parms.oCarbonRemained);
        m_playerProfile.carbon = value;

        value = m_playerProfile.uranium;
        applyAmount(ref value, parms.uraniumAmount, m_uraniumMaxStorage, out parms.oUraniumAdded, out parms.oUraniumRemained);
        m_playerProfile.uranium = value;

        value = m_playerProfile.quanta;
        applyAmount(ref value, parms.quantaAmount, int.MaxValue, out parms.oQuantaAdded, out parms.oQuantaRemained);
        m_playerProfile.quanta = value;

        if (m_debugEconomyActions && origination != Resource_Origination.DoNotReport)
        {
            Debug.LogFormat("AddResource ({0}): carbon {1}, iridium {2}, uranium {3}, quanta {4}\n{5}", origination,
                parms.oCarbonAdded, parms.oIridiumAdded, parms.oUraniumAdded, parms.oQuantaAdded, getResourcesString());
        }

        if (origination == Resource_Origination.CollectedOnHomebase || origination == Resource_Origination.CollectedFromResourcebase)
        {
            countDailyTask(GameData.DailyTaskInfo.Type.Collect_Resources, parms.oCarbonAdded + parms.oIridiumAdded + parms.oUraniumAdded);
        }

        if (parms.showOverflowNotification && (parms.oCarbonRemained > 0 || parms.oIridiumRemained > 0 || parms.oUraniumRemained > 0))
        {
            SystemMessages.showMessage("Home Base/Storage full");
        }
    }

    private void applyAmount(ref int current, int amount, int maxStorage, out int added, out int remained)
    {
        if (amount >= 0)
        {
            int room = m_homeBaseKnown ? Mathf.Max(0, maxStorage - current) : int.MaxValue - Mathf.Max(0, current);
            added = Mathf.Min(amount, room);
        }
        else
        {
            added = -Mathf.Min(Mathf.Max(0, current), -amount);
        }
        remained = amount - added;
        current += added;
    }

    #endregion

    #region xp

    /// <summary>
    /// Adds XP (with the offer boost valid at boostTime when useBoost), shows it flying up from
    /// flyUpSource and updates the XP level.
    /// </summary>
    public void addXp(int xp, GameObject flyUpSource, bool fromScreenSpace, bool useBoost, DateTime boostTime)
    {
        if (m_playerProfile == null || xp <= 0)
        {
            return;
        }

        if (useBoost && Singleton<OfferController>.isCreated())
        {
            xp = Mathf.RoundToInt(xp * Singleton<OfferController>.instance.getXPBoostFactor(boostTime));
        }

        m_playerProfile.xp += (uint)xp;

        if (flyUpSource != null)
        {
            CollectResourceSpawner.spawnCollectResource(eResourceType.XP, flyUpSource, xp, fromScreenSpace);
        }

        updateXpLevel();
        updateRank();
    }

    private void updateXpLevel()
    {
        m_xpLevel = (m_playerProfile != null && GameData.isCreated()) ? Singleton<GameData>.instance.getXpLevel(m_playerProfile.xp) : 0;
    }

    #endregion

    #region home base buildings

    /// <summary>
    /// The highest level of the given special building at the home base, 0 if there is none.
    /// </summary>
    public int getSpecialBuildingLevel(Building.eSpecialBuildingType type)
    {
        refreshHomeBaseLevels();

        int level;
        return m_specialBuildingLevels.TryGetValue(type, out level) ? level : 0;
    }

    /// <summary>
    /// Works out the special building levels and the storage limits: from the playfield while the
    /// home base is shown, else once from the stored home base layout.
    /// </summary>
    private void refreshHomeBaseLevels()
    {
        if (Singleton<GameController>.isCreated() && Singleton<GameController>.instance.isAtHomeBase()
            && BasicSingleton<Playfield>.instance != null && BasicSingleton<Playfield>.instance.buildings.Count > 0)
        {
            var levels = new Dictionary<Building.eSpecialBuildingType, int>();
            int carbon = 0, iridium = 0, uranium = 0;
            foreach (Building b in BasicSingleton<Playfield>.instance.buildings)
            {
                if (b == null || b.m_level == 0)
                {
                    continue;
                }
                addSpecialLevel(levels, b.m_specialBuildingType, b.m_level);
                if (b.m_warehouse != null && b.m_specialBuildingType != Building.eSpecialBuildingType.Nature)
                {
                    carbon += b.m_warehouse.m_carbonCapacity;
                    iridium += b.m_warehouse.m_iridiumCapacity;
                    uranium += b.m_warehouse.m_uraniumCapacity;
                }
            }
            setHomeBaseLevels(levels, carbon, iridium, uranium);
            return;
        }

        if (m_homeBaseKnown || m_playerProfile == null || !Singleton<CWFactory>.isCreated())
        {
            return;
        }

        PlanetData homebase = m_playerProfile.homebase;
        if (homebase == null || homebase.buildings == null)
        {
            return;
        }

        var storedLevels = new Dictionary<Building.eSpecialBuildingType, int>();
        int c = 0, i = 0, u = 0;
        int resolved = 0;
        foreach (BuildingData bd in homebase.buildings)
        {
            if (bd == null || bd.level == 0)
            {
                continue;
            }
            GameObject prefab = Singleton<CWFactory>.instance.getPrefab(Singleton<CWFactory>.instance.getBuildingPrefabName((int)bd.buildingId), bd.level, true);
            if (prefab == null)
            {
                continue;
            }
            resolved++;
            Building building = prefab.GetComponent<Building>();
            if (building != null)
            {
                addSpecialLevel(storedLevels, building.m_specialBuildingType, bd.level);
                if (building.m_specialBuildingType == Building.eSpecialBuildingType.Nature)
                {
                    continue;
                }
            }
            Warehouse w = prefab.GetComponent<Warehouse>();
            if (w != null)
            {
                c += w.m_carbonCapacity;
                i += w.m_iridiumCapacity;
                u += w.m_uraniumCapacity;
            }
        }

        // Nothing resolved means the factory cannot name the buildings yet; try again later.
        if (resolved > 0)
        {
            setHomeBaseLevels(storedLevels, c, i, u);
        }
    }

    /// <summary>
    /// The stored home base changed while it is not shown (an upgrade finished offline): its
    /// levels are worked out again, and with them the unlocked unit types.
    /// </summary>
    public void onHomeBaseChanged()
    {
        m_homeBaseKnown = false;
        m_unitTypesSignature = -1;
    }

    private static void addSpecialLevel(Dictionary<Building.eSpecialBuildingType, int> levels, Building.eSpecialBuildingType type, int level)
    {
        if (type == Building.eSpecialBuildingType.None)
        {
            return;
        }
        int old;
        if (!levels.TryGetValue(type, out old) || old < level)
        {
            levels[type] = level;
        }
    }

    private void setHomeBaseLevels(Dictionary<Building.eSpecialBuildingType, int> levels, int carbon, int iridium, int uranium)
    {
        m_specialBuildingLevels = levels;
        m_carbonMaxStorage = carbon;
        m_iridiumMaxStorage = iridium;
        m_uraniumMaxStorage = uranium;
        m_homeBaseKnown = true;
    }

    #endregion

    #region timers

    /// <summary>
    /// Once a second: finishes troop training and unit upgrades whose time is up, and runs the
    /// offline timers that expired.
    /// </summary>
    void Update()
    {
        if (m_playerProfile == null || LoadingState != ePlayerLoadingState.LOADED)
        {
            return;
        }

        m_timerCheckCountdown -= Time.deltaTime;
        if (m_timerCheckCountdown > 0f)
        {
            return;
        }
        m_timerCheckCountdown = c_timerCheckInterval;

        checkTimers();
        updateOnlineState();
    }

    private void checkTimers()
    {
        // Replays swap in recorded troops; the player's own ones wait in the backup.
        if (m_backupTroops == null && m_stateRestored)
        {
            foreach (Troop troop in m_troops)
            {
                if (troop == null || !troop.isLoading() || troop.m_isLandingPadUpgrading)
                {
                    continue;
                }
                if (troop.checkLoadingFinished())
                {
                    troop.finishLoading(true);
                }
                else
                {
                    troop.checkBuildCount();
                }
            }

            foreach (UnitTypeDescriptor descriptor in m_unitTypes.Values.ToList())
            {
                if (descriptor.checkUpgradeFinished())
                {
                    descriptor.finishUpgrade();
                }
            }
        }

        DateTime now = DateTime.UtcNow;
        foreach (OfflineUpgradeTimer timer in m_offlineUpgradeTimers.ToList())
        {
            if (timer != null && timer.m_state != OfflineUpgradeTimer.State.ToDestroy && timer.m_endTime <= now)
            {
                timer.finishUpgradeProcess();
            }
        }
        m_offlineUpgradeTimers.RemoveAll(x => x == null || x.m_state == OfflineUpgradeTimer.State.ToDestroy);
    }

    #endregion
}
