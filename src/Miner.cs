using UnityEngine;
using System;

public class Miner : MonoBehaviourExt, ISheetLoadable
{
    [LoadFromSheet("ProdType")]
    public eResourceType m_miningType;       // what mineral the miner mines

    [LoadFromSheet("ProdAmount")]
    public float m_miningAmount;          // how much is mined per hour

    [LoadFromSheet("ProdHarvestMinAmount")]
    public int m_miningMinHarvest;          // minimum amount to harvest to show the popup in the upper left

    [LoadFromSheet("ProdMaxHold")]
    public int m_maxHold = 200;       // the mining can hold this much of mineral before stop mining

    /// <summary>
    /// A zero timestamp makes the elapsed time enormous, so the first collection is capped at
    /// m_maxHold.
    /// </summary>
    public DateTime m_lastMiningTimeUtc = new DateTime(0);       // last time resources were collected

public int getCollectableResources() // how much we can collect right now
    {
        // 60 mins * 60 seconds
        double UTC_Diff = (DateTime.UtcNow - m_lastMiningTimeUtc).TotalSeconds;
        // Per-second rate from the hourly amount: 360 per hour gives 0.1 per second, so 600
        // seconds yields 60.
        float totalSecondsPerHour = (m_miningAmount / 3600.0f);
        // The cast drops any fraction, and the result never exceeds m_maxHold.
        return Math.Min(m_maxHold, (int)(UTC_Diff * totalSecondsPerHour));
    }

    public int collectResource()
    {
        int count = getCollectableResources();

        TransactionParams param = new TransactionParams();
        param.setAmountByType(m_miningType, count);
        PrefabSingleton<CWPlayer>.instance.AddResource(param, CWPlayer.Resource_Origination.CollectedOnHomebase);

        // The player may accept less than offered; only the added part is counted in stats and
        // returned.
        int resourcesToGive = param.getAddedByType(m_miningType);
        int remainingResources = param.getRemainedByType(m_miningType);

        Singleton<GameStats>.instance.ResourcesCollectedFromBase(
            m_miningType == eResourceType.Iridium ? resourcesToGive : 0,
            m_miningType == eResourceType.Carbon ? resourcesToGive : 0,
            m_miningType == eResourceType.Uranium ? resourcesToGive : 0);

        // Rewinding the timestamp by the unaccepted amount keeps it collectable on the next call.
        m_lastMiningTimeUtc = CalcOverflowTimestamp(remainingResources); // update its last collecting time
        Singleton<GameController>.instance.SavePlayerData(GameController.SaveFlags.Planet, System.Reflection.MethodBase.GetCurrentMethod().Name);     // save on Amazon

        return resourcesToGive;  // return previous count to the user
    }

    private DateTime CalcOverflowTimestamp(int remaining)
    {
        if (remaining<=0)
        {
            // this means that there were left some small resources that werent enough to add to the overall pool
            // don't add any time then            
            return DateTime.UtcNow;
        }
        else
        {
            // Example: 50 remaining at 360 per hour moves the timestamp 500 seconds into the past.
            return TimeUtil.ConvertUnixToDateTime(TimeUtil.UtcNowInUnix() - (uint)(remaining / (m_miningAmount / 3600f))); //it is substracted, so new date will be in the past. We want it in the past because it knows when the last harvesting was
        }
    }

    public bool hasEnoughHarvestedToShowUpButton()
    {
        return getCollectableResources() >= m_miningMinHarvest;
    }

    public bool hasEnoughHarvestedToShowInnerButton()
    {
        return (getCollectableResources() != 0);
    }
}
