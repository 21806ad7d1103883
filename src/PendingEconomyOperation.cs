using System.Linq;
using UnityEngine;

/// <summary>
/// One thing the player buys, rushes or cancels, queued with the EconomyController until it is
/// confirmed. fireOperation charges m_economyData (negative amounts are gains) and carries the
/// operation out; then it sends PlayerInteraction, which saves the player's data.
/// </summary>
public class PendingEconomyOperation
{
    /// <summary>
    /// Message sent after every economy action of the player.
    /// </summary>
    public const string PlayerInteraction = "Player interaction";

    public enum eOperationType
    {
        None,
        DeployBuilding,
        DeployMine,
        UpgradeBuilding,
        UpgradeBuildingInstant,
        UpgradeMine,
        UpgradeUnit,
        LoadUnit,
        RemoveTerrain,
        RushBuilding,
        RushUpgradeUnit,
        RushLoadUnit,
        RushAllTroops,
        ReinforceAllTroops,
        CancelDeployBuilding,
        CancelDeployMine,
        CancelUpgradeBuilding,
        CancelUpgradeMine,
        CancelUpgradeUnit,
        CancelLoadUnit,
        AttackPlanet,
        DiscoverGalaxyMapArea,
        LAST
    }

    public eOperationType m_operationType = eOperationType.None;
    public EconomyData m_economyData;
    /// <summary>
    /// The type bought, upgraded or loaded.
    /// </summary>
    public string m_prefabTypeName;
    public Building m_targetBuilding;
    public Planet m_targetPlanet;
    public GalaxyMapArea m_targetGalaxyMapArea;
    /// <summary>
    /// Runs for the economy's time; otherwise it ends at once.
    /// </summary>
    public bool m_timedUpgrade = true;

    /// <summary>
    /// The operation occupies a build team: a timed construction or building upgrade.
    /// </summary>
    public bool requiresBuildTeam()
    {
        switch (m_operationType)
        {
            case eOperationType.DeployBuilding:
            case eOperationType.DeployMine:
            case eOperationType.UpgradeBuilding:
                return m_timedUpgrade && (m_economyData == null || m_economyData.m_timeToFinish > 0);
        }
        return false;
    }

    /// <summary>
    /// The operation occupies the research (one unit type at a time).
    /// </summary>
    public bool requiresUpgradeTeam()
    {
        switch (m_operationType)
        {
            case eOperationType.UpgradeUnit:
            case eOperationType.UpgradeMine:
                return m_timedUpgrade;
        }
        return false;
    }

    public bool canUseBuildTeamIfRequired()
    {
        if (!requiresBuildTeam() || !Playfield.isCreated())
        {
            return true;
        }
        int busy = Playfield.instance.getUpgradingBuildings().Count(b => !ReferenceEquals(b, m_targetBuilding));
        return busy < Playfield.instance.getBuildTeamCount();
    }

    bool inTutorial()
    {
        return Singleton<StoryController>.isCreated() && Singleton<StoryController>.instance.isInTutorialMode();
    }

    /// <summary>
    /// Charges the cost; the tutorial lets the operation go on even when it cannot be paid.
    /// </summary>
    bool pay()
    {
        if (m_economyData == null || m_economyData.purchase(1, CWPlayer.Resource_Origination.Unknown))
        {
            return true;
        }
        Debug.LogWarningFormat("{0} of {1} cannot be paid: {2}", m_operationType, m_prefabTypeName, m_economyData);
        return inTutorial();
    }

    /// <summary>
    /// Charges a rush: the quanta in the cost and its remaining rush price.
    /// </summary>
    bool payRush()
    {
        if (m_economyData == null)
        {
            return true;
        }
        if (!m_economyData.purchase(1, CWPlayer.Resource_Origination.Unknown) ||
            (m_economyData.remainingRushQuanta > 0 && !m_economyData.rush()))
        {
            Debug.LogWarningFormat("Rush of {0} cannot be paid: {1}", m_prefabTypeName, m_economyData);
            return inTutorial();
        }
        return true;
    }

    CWPlayer.Troop targetTroop()
    {
        if (m_targetBuilding != null && m_targetBuilding.m_landingPadComponent != null)
        {
            return m_targetBuilding.m_landingPadComponent.m_troop;
        }
        return null;
    }

    /// <summary>
    /// Carries the operation out; false when it could not be paid or has nothing to act on.
    /// </summary>
    public bool fireOperation()
    {
        if ((m_operationType == eOperationType.DeployBuilding || m_operationType == eOperationType.DeployMine) && m_targetBuilding == null)
        {
            // First step of a purchase: the building is placed for the player to position and
            // confirm; its own operation (m_pendingEcOp) then buys it.
            return Playfield.isCreated() && Playfield.instance.placeBuildingToBuy(this) != null;
        }
        bool done = execute();
        if (done)
        {
            MessageDispatcher.sendMessage(PlayerInteraction);
            if (Singleton<EconomyController>.isCreated() && Singleton<EconomyController>.instance.OnEconomyChanged != null)
            {
                Singleton<EconomyController>.instance.OnEconomyChanged();
            }
            if (ResourceHUDScreenController.instance)
            {
                ResourceHUDScreenController.instance.setRefresh(false, true);
            }
        }
        return done;
    }

    bool execute()
    {
        switch (m_operationType)
        {
            case eOperationType.DeployBuilding:
            case eOperationType.DeployMine:
                if (m_targetBuilding == null || !pay())
                {
                    return false;
                }
                Playfield.instance.onBuildingBought(m_targetBuilding);
                m_targetBuilding.startUpgrade(m_economyData, m_timedUpgrade);
                return true;

            case eOperationType.UpgradeBuilding:
            case eOperationType.UpgradeBuildingInstant:
                if (m_targetBuilding == null || m_targetBuilding.isUpgrading() || !pay())
                {
                    return false;
                }
                bool timed = m_operationType == eOperationType.UpgradeBuilding && m_timedUpgrade;
                // An instant upgrade is paid in quanta but still rewards the upgrade's XP.
                m_targetBuilding.startUpgrade(timed ? m_economyData : m_targetBuilding.m_upgradeEconomy, timed);
                return true;

            case eOperationType.UpgradeMine:
            case eOperationType.UpgradeUnit:
            {
                UnitTypeDescriptor descriptor = PrefabSingleton<CWPlayer>.instance.getUnitTypeDescriptor(m_prefabTypeName);
                if (descriptor == null || descriptor.isUpgrading() || !pay())
                {
                    return false;
                }
                descriptor.startUpgrade(m_timedUpgrade);
                return true;
            }

            case eOperationType.LoadUnit:
            {
                CWPlayer.Troop troop = targetTroop();
                if (troop == null || (m_economyData != null && !m_economyData.isFulfilled(1) && !inTutorial()))
                {
                    return false;
                }
                // The troop weighs a unit's cost against the stock, so it loads before the payment.
                if (!troop.load(m_prefabTypeName, m_timedUpgrade))
                {
                    Debug.LogWarningFormat("Troop could not load {0}", m_prefabTypeName);
                    return false;
                }
                pay();
                if (m_targetBuilding.m_landingPadComponent != null)
                {
                    m_targetBuilding.m_landingPadComponent.updateDisplay();
                }
                return true;
            }

            case eOperationType.RemoveTerrain:
                if (m_targetBuilding == null || !pay())
                {
                    return false;
                }
                Playfield.instance.removeBuilding(m_targetBuilding);
                return true;

            case eOperationType.RushBuilding:
            case eOperationType.RushUpgradeUnit:
            case eOperationType.RushLoadUnit:
                if (m_targetBuilding == null || !m_targetBuilding.isUpgrading() || !payRush())
                {
                    return false;
                }
                m_targetBuilding.completeProcess();
                return true;

            case eOperationType.RushAllTroops:
                if (!pay())
                {
                    return false;
                }
                foreach (CWPlayer.Troop troop in PrefabSingleton<CWPlayer>.instance.getTroops())
                {
                    if (troop != null && troop.isLoading() && !troop.m_isLandingPadUpgrading)
                    {
                        troop.finishLoading(true);
                        if (troop.m_landingPadComponent != null)
                        {
                            troop.m_landingPadComponent.updateDisplay();
                        }
                    }
                }
                return true;

            case eOperationType.ReinforceAllTroops:
                if (!pay())
                {
                    return false;
                }
                foreach (CWPlayer.Troop troop in PrefabSingleton<CWPlayer>.instance.getTroops())
                {
                    if (troop != null && !troop.hasNoType() && !troop.isLoading() && !troop.m_isLandingPadUpgrading && troop.isPartial())
                    {
                        // The missing units are there at once: an untimed load completes them now.
                        troop.load(null, false);
                        if (troop.m_landingPadComponent != null)
                        {
                            troop.m_landingPadComponent.updateDisplay();
                        }
                    }
                }
                return true;

            case eOperationType.CancelDeployBuilding:
            case eOperationType.CancelDeployMine:
            case eOperationType.CancelUpgradeBuilding:
            case eOperationType.CancelUpgradeMine:
            case eOperationType.CancelUpgradeUnit:
            case eOperationType.CancelLoadUnit:
                if (m_targetBuilding == null || !m_targetBuilding.isUpgrading())
                {
                    return false;
                }
                m_targetBuilding.cancelProcess();
                return true;

            case eOperationType.AttackPlanet:
                if (m_targetPlanet == null || !pay())
                {
                    return false;
                }
                Singleton<GameController>.instance.attackPlanet(m_targetPlanet);
                return true;

            case eOperationType.DiscoverGalaxyMapArea:
                if (m_targetGalaxyMapArea == null || !pay())
                {
                    return false;
                }
                GalaxyMapController.instance.discoverArea(m_targetGalaxyMapArea);
                return true;
        }
        return false;
    }
}
