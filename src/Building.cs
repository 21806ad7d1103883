using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A building placed on the playfield. Besides taking damage like any Killable it runs the one
/// timed process it can have at the home base: its own construction or upgrade (SelfUpgrade, done
/// by a build team), the loading of the troop on its landing pad (LandingPadLoad) or, for the
/// research center, the research of a unit type (UnitUpgrade). The last two belong to the player's
/// troop and unit type; the building only mirrors them for its timer and popup.
/// </summary>
[AddComponentMenu("CW/Building")]
public class Building : Killable
{
    public enum eSpecialBuildingType
    {
        None,
        Hq,
        Barracks,
        Factory,
        ResearchCenter,
        Radar,
        Mine,
        Nature,
        SpacePort,
    }

    public enum eUpgradeProcessType
    {
        None,
        /// <summary>
        /// Placed for a purchase that was not confirmed yet; m_pendingEcOp buys it.
        /// </summary>
        NotBoughtYet,
        SelfUpgrade,
        LandingPadLoad,
        UnitUpgrade,
    }

    public eSpecialBuildingType m_specialBuildingType = eSpecialBuildingType.None;
    public bool isMoveable = true;

    [HideInInspector] public eUpgradeProcessType m_upgradeTypeInProgess = eUpgradeProcessType.None;
    /// <summary>
    /// The cost of the next level (of removal, for nature); while an upgrade runs, the cost of the
    /// running one. Null at the last level.
    /// </summary>
    [HideInInspector] public EconomyData m_upgradeEconomy;
    /// <summary>
    /// The purchase of a building that is NotBoughtYet.
    /// </summary>
    [HideInInspector] public PendingEconomyOperation m_pendingEcOp;
    /// <summary>
    /// Start of the timed process shown on the building; zero ticks when none runs.
    /// </summary>
    [HideInInspector] public DateTime m_activeStartUpgradeUTC = new DateTime(0);
    /// <summary>
    /// Which build team (1 or 2) constructs this building; 0 when none does.
    /// </summary>
    [HideInInspector] public int underConstructionIndex = 0;
    /// <summary>
    /// Index of the building in its playfield; replays refer to buildings by it.
    /// </summary>
    [HideInInspector] public short buildingId = -1;

    public LandingPadComponent m_landingPadComponent;
    public PlayfieldObstacle m_playfieldObstacle;
    public HumanReadableTimer m_humanReadableTimer;
    public Miner m_miner;
    public Warehouse m_warehouse;

    /// <summary>
    /// Energy a battle gains when this building is destroyed.
    /// </summary>
    [LoadFromSheet("ActionPoints")] public int m_actionPoints;

    public event Action BuildingIsRemoved;

    float m_upgradeDuration;
    eUpgradeProcessType m_shownProcess = eUpgradeProcessType.None;
    DateTime m_shownStart = new DateTime(0);

    public override void Awake()
    {
        base.Awake();
        findComponents();
    }

    void findComponents()
    {
        if (m_landingPadComponent == null) m_landingPadComponent = GetComponent<LandingPadComponent>();
        if (m_playfieldObstacle == null) m_playfieldObstacle = getComponentInHierarchy<PlayfieldObstacle>();
        if (m_humanReadableTimer == null) m_humanReadableTimer = GetComponentInChildren<HumanReadableTimer>(true);
        if (m_miner == null) m_miner = GetComponent<Miner>();
        if (m_warehouse == null) m_warehouse = GetComponent<Warehouse>();
        if (m_popupController == null) m_popupController = GetComponentInChildren<PopupController>(true);
        if (m_popupController != null) m_popup = m_popupController.gameObject;
    }

    public override void factoryInit(int level)
    {
        // A building made under a hidden planet wakes only when it shows; its footprint is needed now.
        if (m_playfieldObstacle == null) m_playfieldObstacle = getComponentInHierarchy<PlayfieldObstacle>();
        base.factoryInit(level);
        refreshUpgradeEconomy();
    }

    /// <summary>
    /// Called by the BuildingController on its first frame, before it picks its starting state.
    /// </summary>
    public void controllerInitialize()
    {
        findComponents();
        if (m_playfieldObstacle != null)
        {
            m_playfieldObstacle.refresh();
        }
        if (m_upgradeEconomy == null && !isUpgrading())
        {
            refreshUpgradeEconomy();
        }
        syncProcessState();
        updateHumanReadableTimer();
    }

    /// <summary>
    /// Reads the cost of the next level from the sheet; null means there is none.
    /// </summary>
    public void refreshUpgradeEconomy()
    {
        if (!GameData.isCreated() || string.IsNullOrEmpty(typeName))
        {
            return;
        }
        m_upgradeEconomy = GameData.instance.getUpgradeRequirement(typeName, m_level + 1);
    }

    #region queries

    public bool isUpgrading()
    {
        return m_upgradeTypeInProgess == eUpgradeProcessType.SelfUpgrade ||
               m_upgradeTypeInProgess == eUpgradeProcessType.LandingPadLoad ||
               m_upgradeTypeInProgess == eUpgradeProcessType.UnitUpgrade;
    }

    public bool hasMoreLevels()
    {
        return !EconomyData.isNullOrZero(m_upgradeEconomy);
    }

    /// <summary>
    /// The next level can be started: one exists and its requirements are met, the resources too
    /// when currenciesAlso is set.
    /// </summary>
    public bool upgradeAvailable(bool currenciesAlso)
    {
        if (isUpgrading() || m_upgradeTypeInProgess == eUpgradeProcessType.NotBoughtYet || !hasMoreLevels())
        {
            return false;
        }
        return m_upgradeEconomy.isFulfilled(currenciesAlso ? 1 : 0);
    }

    public bool isUnitUpgraderBuilding()
    {
        return m_specialBuildingType == eSpecialBuildingType.ResearchCenter;
    }

    CWPlayer.Troop landingPadTroop
    {
        get { return m_landingPadComponent != null ? m_landingPadComponent.m_troop : null; }
    }

    bool isHomeBaseBuilding()
    {
        return Singleton<GameController>.isCreated() && Singleton<GameController>.instance.isAtHomeBase() &&
               (!BasicSingleton<PlayfieldPlayerController>.isCreated() ||
                BasicSingleton<PlayfieldPlayerController>.instance.mode == PlayfieldPlayerController.Mode.Editor);
    }

    /// <summary>
    /// Start and length of the running timed process; false when none runs.
    /// </summary>
    bool getProcessTimes(out DateTime start, out float duration)
    {
        start = new DateTime(0);
        duration = 0f;
        switch (m_upgradeTypeInProgess)
        {
            case eUpgradeProcessType.SelfUpgrade:
                start = m_activeStartUpgradeUTC;
                duration = m_upgradeDuration;
                break;
            case eUpgradeProcessType.LandingPadLoad:
                CWPlayer.Troop troop = landingPadTroop;
                if (troop != null && troop.isLoading())
                {
                    start = troop.m_loadStartTimeUtc;
                    duration = (float)(troop.m_loadingEnds - troop.m_loadStartTimeUtc).TotalSeconds;
                }
                break;
            case eUpgradeProcessType.UnitUpgrade:
                UnitTypeDescriptor descriptor = upgradingUnit();
                if (descriptor != null)
                {
                    start = descriptor.m_upgradeStartTimeUtc;
                    duration = (float)(descriptor.m_upgradeEndTimeUtc - descriptor.m_upgradeStartTimeUtc).TotalSeconds;
                }
                break;
        }
        return start.Ticks != 0;
    }

    public DateTime getUpgradeEndTime()
    {
        DateTime start;
        float duration;
        return getProcessTimes(out start, out duration) ? start.AddSeconds(duration) : new DateTime(0);
    }

    /// <summary>
    /// Seconds until the running process ends; 0 when none runs or it is overdue.
    /// </summary>
    public float getRemainingUpgradeTime()
    {
        DateTime end = getUpgradeEndTime();
        if (end.Ticks == 0)
        {
            return 0f;
        }
        return Mathf.Max(0f, (float)(end - DateTime.UtcNow).TotalSeconds);
    }

    UnitTypeDescriptor upgradingUnit()
    {
        return PrefabSingleton<CWPlayer>.instance != null ? PrefabSingleton<CWPlayer>.instance.getUpgradingUnitTypeDescriptor() : null;
    }

    /// <summary>
    /// Quanta that finish the running process now; the price is also stored in the economy of
    /// that process (remainingRushQuanta), which rush() then charges.
    /// </summary>
    public int calculateRemainingUpgradeQuanta()
    {
        switch (m_upgradeTypeInProgess)
        {
            case eUpgradeProcessType.SelfUpgrade:
                if (m_upgradeEconomy == null)
                {
                    return 0;
                }
                if (m_upgradeEconomy.m_timeToFinish == 0)
                {
                    m_upgradeEconomy.m_timeToFinish = Mathf.RoundToInt(m_upgradeDuration);
                }
                return m_upgradeEconomy.calculateRemainingRushQuanta(getRemainingUpgradeTime());
            case eUpgradeProcessType.LandingPadLoad:
                CWPlayer.Troop troop = landingPadTroop;
                return troop != null ? troop.calculateRemainingRushQuanta() : 0;
            case eUpgradeProcessType.UnitUpgrade:
                UnitTypeDescriptor descriptor = upgradingUnit();
                return descriptor != null ? descriptor.calculateRemainingUpgradeQuanta() : 0;
        }
        return 0;
    }

    /// <summary>
    /// The icon of what the running process makes: the next level of this building, the unit
    /// being loaded or the unit type being researched. It is also put on the building's timer.
    /// </summary>
    public Sprite getUpgradingIcon()
    {
        if (!GameData.isCreated())
        {
            return null;
        }
        Sprite sprite = null;
        switch (m_upgradeTypeInProgess)
        {
            case eUpgradeProcessType.SelfUpgrade:
                sprite = GameData.instance.getSprite(typeName, m_level + 1, eSpriteSize.Big);
                break;
            case eUpgradeProcessType.LandingPadLoad:
                CWPlayer.Troop troop = landingPadTroop;
                if (troop != null && !troop.hasNoType())
                {
                    sprite = GameData.instance.getSprite(troop.m_unitType, troop.m_level, eSpriteSize.Big);
                }
                break;
            case eUpgradeProcessType.UnitUpgrade:
                UnitTypeDescriptor descriptor = upgradingUnit();
                if (descriptor != null)
                {
                    sprite = descriptor.getIcon();
                }
                break;
            default:
                sprite = GameData.instance.getSprite(typeName, Mathf.Max(1, m_level), eSpriteSize.Big);
                break;
        }
        if (sprite != null && m_humanReadableTimer != null && m_humanReadableTimer.icon != null)
        {
            m_humanReadableTimer.icon.sprite = sprite;
        }
        return sprite;
    }

    /// <summary>
    /// Offset (x, y) and size (z) of the selection rect drawn by the popup, in footprint cells.
    /// </summary>
    public Vector3 getPopupRectOffsetAndHeight()
    {
        float size = m_playfieldObstacle != null ? Mathf.Max(m_playfieldObstacle.m_cellWidth, m_playfieldObstacle.m_cellHeight) : 2f;
        return new Vector3(0f, 0f, size);
    }

    /// <summary>
    /// The outline units aim at: the obstacle's impact outline.
    /// </summary>
    public Vector2[] attackablePoly
    {
        get
        {
            if (m_playfieldObstacle == null)
            {
                return new Vector2[0];
            }
            if (m_playfieldObstacle.m_impactVertices == null)
            {
                m_playfieldObstacle.refresh();
            }
            return m_playfieldObstacle.m_impactVertices ?? m_playfieldObstacle.m_vertices ?? new Vector2[0];
        }
    }

    bool hasOutline()
    {
        return m_playfieldObstacle != null && m_playfieldObstacle.m_impactVertices != null && m_playfieldObstacle.m_impactVertices.Length > 2;
    }

    public override float distanceFrom(Vector2 p)
    {
        if (hasOutline())
        {
            return m_playfieldObstacle.contains(p) ? 0f : m_playfieldObstacle.impactDistanceFrom(p);
        }
        return base.distanceFrom(p);
    }

    public override float distanceFrom(Vector2 p, ref Vector2 closestPoint)
    {
        if (hasOutline())
        {
            if (m_playfieldObstacle.contains(p))
            {
                closestPoint = p;
                return 0f;
            }
            return m_playfieldObstacle.impactDistanceFrom(p, ref closestPoint);
        }
        return base.distanceFrom(p, ref closestPoint);
    }

    public override float getSize()
    {
        return m_playfieldObstacle != null ? Mathf.Max(m_playfieldObstacle.m_cellWidth, m_playfieldObstacle.m_cellHeight) * 2f : 0f;
    }

    public override Vector3 getExtents()
    {
        if (m_playfieldObstacle == null)
        {
            return Vector3.zero;
        }
        // Footprint half sizes on the ground; the height is taken as the larger of them.
        float x = m_playfieldObstacle.m_cellWidth;
        float z = m_playfieldObstacle.m_cellHeight;
        return new Vector3(x, Mathf.Max(x, z), z);
    }

    #endregion

    #region selection and looks

    public override void setSelected(bool selected)
    {
        base.setSelected(selected);
        if (selected && m_popupController != null)
        {
            m_popupController.onBuildingSelected();
        }
    }

    public void removeShadows()
    {
        foreach (BasicShadow shadow in GetComponentsInChildren<BasicShadow>(true))
        {
            shadow.enabled = false;
            if (shadow.GetComponent<Renderer>() != null)
            {
                shadow.GetComponent<Renderer>().enabled = false;
            }
        }
    }

    public void setEnableShadows(bool enable)
    {
        foreach (BasicShadow shadow in GetComponentsInChildren<BasicShadow>(true))
        {
            shadow.enabled = enable;
            if (shadow.GetComponent<Renderer>() != null)
            {
                shadow.GetComponent<Renderer>().enabled = enable;
            }
        }
    }

    /// <summary>
    /// Fires a trigger ("Show", "Hide now") on the building popup's animators and resets the
    /// others of that pair.
    /// </summary>
    public void setPopupAnimator(string trigger)
    {
        if (m_popup == null)
        {
            return;
        }
        string[] reset = trigger == "Show" ? new string[] { "Hide now" } : new string[] { "Show" };
        foreach (Animator animator in m_popup.GetComponentsInChildren<Animator>(true))
        {
            CWUtil.setResetAnimationTriggersIfExist(animator, new string[] { trigger }, reset);
        }
    }

    #endregion

    #region timed processes

    /// <summary>
    /// Starts constructing (from level 0) or upgrading this building with one build team; an
    /// untimed or zero-length one ends at once.
    /// </summary>
    public void startUpgrade(EconomyData economy, bool timed)
    {
        if (economy != null)
        {
            m_upgradeEconomy = economy;
        }
        m_upgradeTypeInProgess = eUpgradeProcessType.SelfUpgrade;
        m_pendingEcOp = null;
        underConstructionIndex = Playfield.isCreated() ? Playfield.instance.getFreeBuildTeamIndex(this) : 1;
        m_activeStartUpgradeUTC = DateTime.UtcNow;
        m_upgradeDuration = m_upgradeEconomy != null ? m_upgradeEconomy.m_timeToFinish : 0f;

        if (m_landingPadComponent != null && m_landingPadComponent.m_troop != null)
        {
            m_landingPadComponent.m_troop.m_isLandingPadUpgrading = true;
        }

        if (!timed || m_upgradeDuration <= 0f)
        {
            finishUpgrade();
            return;
        }
        updateHumanReadableTimer();
        getUpgradingIcon();
    }

    /// <summary>
    /// Puts back an upgrade that ran while the home base was not shown.
    /// </summary>
    public void restoreUpgrade(DateTime startUtc, float duration, EconomyData economy, int teamIndex)
    {
        m_upgradeTypeInProgess = eUpgradeProcessType.SelfUpgrade;
        m_activeStartUpgradeUTC = startUtc;
        m_upgradeDuration = duration;
        if (economy != null)
        {
            m_upgradeEconomy = economy;
        }
        underConstructionIndex = teamIndex;
        updateHumanReadableTimer();
    }

    public float upgradeDuration
    {
        get { return m_upgradeDuration; }
    }

    /// <summary>
    /// Ends the construction or upgrade: the XP reward and message (unless given already), the
    /// next level (a new object from the level's prefab where there is one) and a save.
    /// </summary>
    public void finishUpgrade(bool reward = true)
    {
        if (m_upgradeTypeInProgess != eUpgradeProcessType.SelfUpgrade)
        {
            return;
        }
        DateTime endTime = m_activeStartUpgradeUTC.AddSeconds(m_upgradeDuration);
        int xpReward = m_upgradeEconomy != null ? m_upgradeEconomy.m_xpReward : 0;
        bool isMine = m_specialBuildingType == eSpecialBuildingType.Mine ||
                      (Singleton<CWFactory>.isCreated() && Singleton<CWFactory>.instance.isMine(typeName));
        int newLevel = isMine && m_level == 0 ? Mathf.Max(1, Singleton<EconomyController>.instance.getMineLevel(typeName)) : m_level + 1;
        bool wasConstruction = m_level == 0;

        clearSelfUpgrade();

        if (reward && xpReward > 0 && PrefabSingleton<CWPlayer>.instance != null)
        {
            if (Singleton<GameStats>.isCreated() && Singleton<OfferController>.isCreated())
            {
                Singleton<GameStats>.instance.PlayerGetsXP(0, Mathf.RoundToInt(xpReward * Singleton<OfferController>.instance.getXPBoostFactor(endTime)));
            }
            PrefabSingleton<CWPlayer>.instance.addXp(xpReward, gameObject, false, true, endTime);
        }

        if (reward)
        {
            SystemMessages.showMessage("Build/_Common/Upgrade finished", null, new object[] { CWUtil.getDisplayName(typeName), newLevel });
            PrefabSingleton<CWPlayer>.instance.countDailyTask(GameData.DailyTaskInfo.Type.Upgrade_Buildings, 1);
        }

        Building result = this;
        if (Playfield.isCreated() && Playfield.instance.buildings.Contains(this))
        {
            result = Playfield.instance.replaceBuilding(this, newLevel);
        }
        else
        {
            factoryInit(newLevel);
        }
        if (result != null)
        {
            if (wasConstruction && result.m_miner != null)
            {
                // A new miner produces from the end of its construction (a rushed one from now).
                result.m_miner.m_lastMiningTimeUtc = endTime < DateTime.UtcNow ? endTime : DateTime.UtcNow;
            }
            result.updateHumanReadableTimer();
            if (result.m_landingPadComponent != null && result.isHomeBaseBuilding())
            {
                result.m_landingPadComponent.attachToTroop();
            }
        }

        if (ResourceHUDScreenController.instance)
        {
            ResourceHUDScreenController.instance.setRefresh(false, true);
        }
        notifyEconomyChanged();
    }

    /// <summary>
    /// Pays the remaining rush price stored in the running process's economy and ends the process.
    /// </summary>
    public bool rush()
    {
        switch (m_upgradeTypeInProgess)
        {
            case eUpgradeProcessType.SelfUpgrade:
                if (m_upgradeEconomy != null && !m_upgradeEconomy.rush())
                {
                    return false;
                }
                break;
            case eUpgradeProcessType.LandingPadLoad:
                CWPlayer.Troop troop = landingPadTroop;
                if (troop == null || !troop.rushWithQuanta())
                {
                    return false;
                }
                break;
            case eUpgradeProcessType.UnitUpgrade:
                UnitTypeDescriptor descriptor = upgradingUnit();
                if (descriptor == null || descriptor.m_upgradeEconomy == null || !descriptor.m_upgradeEconomy.rush())
                {
                    return false;
                }
                break;
            default:
                return false;
        }
        completeProcess();
        return true;
    }

    /// <summary>
    /// Ends the running process now without charging anything (it was paid for already).
    /// </summary>
    public void completeProcess()
    {
        if (m_upgradeTypeInProgess == eUpgradeProcessType.SelfUpgrade)
        {
            finishUpgrade();
            return;
        }
        endProcess(true);
    }

    /// <summary>
    /// Stops the running process. A construction or upgrade of the building itself gives half its
    /// cost back; a construction also removes the building. Troops and unit types refund
    /// themselves.
    /// </summary>
    public void cancelProcess()
    {
        switch (m_upgradeTypeInProgess)
        {
            case eUpgradeProcessType.SelfUpgrade:
                refundHalf(m_upgradeEconomy);
                bool wasConstruction = m_level == 0;
                clearSelfUpgrade();
                if (wasConstruction && Playfield.isCreated())
                {
                    Playfield.instance.removeBuilding(this);
                    notifyEconomyChanged();
                    return;
                }
                refreshUpgradeEconomy();
                break;
            case eUpgradeProcessType.LandingPadLoad:
            case eUpgradeProcessType.UnitUpgrade:
                break;
            default:
                return;
        }
        endProcess(false);
    }

    /// <summary>
    /// Finishes (or cancels) the troop loading or unit type upgrade that runs here, then clears
    /// the process.
    /// </summary>
    void endProcess(bool finish)
    {
        switch (m_upgradeTypeInProgess)
        {
            case eUpgradeProcessType.LandingPadLoad:
                CWPlayer.Troop troop = landingPadTroop;
                if (troop != null && !finish)
                {
                    troop.cancelLoading();
                }
                else if (troop != null && troop.isLoading())
                {
                    troop.finishLoading(true);
                }
                if (m_landingPadComponent != null)
                {
                    m_landingPadComponent.updateDisplay();
                }
                break;
            case eUpgradeProcessType.UnitUpgrade:
                UnitTypeDescriptor descriptor = upgradingUnit();
                if (descriptor != null && finish)
                {
                    descriptor.finishUpgrade();
                }
                else if (descriptor != null)
                {
                    descriptor.cancelUpgrade();
                }
                break;
        }
        m_upgradeTypeInProgess = eUpgradeProcessType.None;
        m_activeStartUpgradeUTC = new DateTime(0);
        updateHumanReadableTimer();
        notifyEconomyChanged();
    }

    void clearSelfUpgrade()
    {
        m_upgradeTypeInProgess = eUpgradeProcessType.None;
        m_activeStartUpgradeUTC = new DateTime(0);
        m_upgradeDuration = 0f;
        underConstructionIndex = 0;
        if (m_landingPadComponent != null && m_landingPadComponent.m_troop != null)
        {
            m_landingPadComponent.m_troop.m_isLandingPadUpgrading = false;
        }
    }

    void refundHalf(EconomyData cost)
    {
        if (cost == null)
        {
            return;
        }
        // Only the currencies come back, so the level requirements of the cost do not block it.
        EconomyData refund = new EconomyData();
        refund.m_carbon = Mathf.RoundToInt(cost.m_carbon * 0.5f);
        refund.m_iridium = Mathf.RoundToInt(cost.m_iridium * 0.5f);
        refund.m_uranium = Mathf.RoundToInt(cost.m_uranium * 0.5f);
        refund.m_quanta = Mathf.RoundToInt(cost.m_quanta * 0.5f);
        if (refund.m_iridium > 0)
            CollectResourceSpawner.spawnCollectResource(eResourceType.Iridium, gameObject, refund.m_iridium, false, false);
        if (refund.m_carbon > 0)
            CollectResourceSpawner.spawnCollectResource(eResourceType.Carbon, gameObject, refund.m_carbon, false, false);
        if (refund.m_uranium > 0)
            CollectResourceSpawner.spawnCollectResource(eResourceType.Uranium, gameObject, refund.m_uranium, false, false);
        if (refund.m_quanta > 0)
            CollectResourceSpawner.spawnCollectResource(eResourceType.Quanta, gameObject, refund.m_quanta, false, false);
        refund.purchase(-1, CWPlayer.Resource_Origination.DoNotReport);
    }

    void notifyEconomyChanged()
    {
        MessageDispatcher.sendMessage(PendingEconomyOperation.PlayerInteraction);
        if (Singleton<EconomyController>.isCreated() && Singleton<EconomyController>.instance.OnEconomyChanged != null)
        {
            Singleton<EconomyController>.instance.OnEconomyChanged();
        }
    }

    /// <summary>
    /// Follows the troop on the landing pad and, for the research center, the unit research, so
    /// the building shows them as its running process.
    /// </summary>
    void syncProcessState()
    {
        if (m_upgradeTypeInProgess == eUpgradeProcessType.SelfUpgrade || m_upgradeTypeInProgess == eUpgradeProcessType.NotBoughtYet)
        {
            return;
        }
        eUpgradeProcessType process = eUpgradeProcessType.None;
        if (isHomeBaseBuilding())
        {
            CWPlayer.Troop troop = landingPadTroop;
            if (troop != null && troop.isLoading())
            {
                process = eUpgradeProcessType.LandingPadLoad;
            }
            else if (isUnitUpgraderBuilding() && upgradingUnit() != null)
            {
                process = eUpgradeProcessType.UnitUpgrade;
            }
        }
        if (process != m_upgradeTypeInProgess)
        {
            bool troopFinished = m_upgradeTypeInProgess == eUpgradeProcessType.LandingPadLoad;
            m_upgradeTypeInProgess = process;
            DateTime start;
            float duration;
            m_activeStartUpgradeUTC = getProcessTimes(out start, out duration) ? start : new DateTime(0);
            if (troopFinished && m_landingPadComponent != null)
            {
                m_landingPadComponent.updateDisplay();
            }
        }
    }

    /// <summary>
    /// Shows the running process on the building's timer, or hides the timer when none runs.
    /// </summary>
    public void updateHumanReadableTimer()
    {
        DateTime start;
        float duration;
        bool running = getProcessTimes(out start, out duration);
        if (running)
        {
            m_activeStartUpgradeUTC = start;
        }
        else if (m_upgradeTypeInProgess != eUpgradeProcessType.SelfUpgrade)
        {
            m_activeStartUpgradeUTC = new DateTime(0);
        }
        m_shownProcess = m_upgradeTypeInProgess;
        m_shownStart = start;
        if (m_humanReadableTimer == null)
        {
            return;
        }
        if (running)
        {
            if (!m_humanReadableTimer.gameObject.activeSelf)
            {
                m_humanReadableTimer.gameObject.SetActive(true);
            }
            m_humanReadableTimer.selfHandledTimer = true;
            if (!m_humanReadableTimer.setDuration(start, duration))
            {
                m_humanReadableTimer.setDuration(0f);
            }
            getUpgradingIcon();
        }
        else if (m_humanReadableTimer.gameObject.activeSelf)
        {
            m_humanReadableTimer.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Sent upwards by the timer when its countdown ends.
    /// </summary>
    void OnTimerExpired()
    {
        updateProcess();
    }

    void updateProcess()
    {
        if (m_upgradeTypeInProgess == eUpgradeProcessType.SelfUpgrade)
        {
            if (DateTime.UtcNow >= m_activeStartUpgradeUTC.AddSeconds(m_upgradeDuration) && isHomeBaseBuilding())
            {
                finishUpgrade();
            }
            return;
        }
        syncProcessState();
        DateTime start;
        float duration;
        getProcessTimes(out start, out duration);
        if (m_shownProcess != m_upgradeTypeInProgess || m_shownStart != start)
        {
            updateHumanReadableTimer();
        }
    }

    public override void CWUpdate()
    {
        base.CWUpdate();
        updateProcess();
    }

    /// <summary>
    /// The reduce time button of the building's timer offers to finish the process for quanta.
    /// </summary>
    public void onReduceTimeClicked()
    {
        if (!isUpgrading())
        {
            return;
        }
        PendingEconomyOperation operation = new PendingEconomyOperation();
        operation.m_economyData = new EconomyData();
        operation.m_economyData.remainingRushQuanta = calculateRemainingUpgradeQuanta();
        switch (m_upgradeTypeInProgess)
        {
            case eUpgradeProcessType.LandingPadLoad:
                operation.m_operationType = PendingEconomyOperation.eOperationType.RushLoadUnit;
                break;
            case eUpgradeProcessType.UnitUpgrade:
                operation.m_operationType = PendingEconomyOperation.eOperationType.RushUpgradeUnit;
                break;
            default:
                operation.m_operationType = PendingEconomyOperation.eOperationType.RushBuilding;
                break;
        }
        operation.m_prefabTypeName = typeName;
        operation.m_targetBuilding = this;
        operation.m_timedUpgrade = false;
        Singleton<EconomyController>.instance.queueOperation(operation);

        QuantaStoreScreen.setScreenNameToReShow(ScreenType.confirmDialog);
        GUIController.instance.showScreen(ScreenType.confirmDialog, screen =>
        {
            SmallCommonConfirmDialog confirmDialog = screen as SmallCommonConfirmDialog;
            if (confirmDialog != null)
            {
                confirmDialog.createRush(false);
            }
        });
    }

    #endregion

    /// <summary>
    /// Called by the playfield just before the building is taken away.
    /// </summary>
    public void onRemoved()
    {
        if (BuildingIsRemoved != null)
        {
            BuildingIsRemoved();
        }
    }
}
