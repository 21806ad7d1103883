/*
 * Computes the resources an attack can take. GenerateLoot fills an opponent's loot once: for
 * player bases it uses stored plus accrued resources minus bunker cover, fitted into a band by
 * headquarters level through PvpLootCalc. For non-player bases it uses random rolls, either a few
 * hours of output or normal draws around per-level means. GetLoot supplies the accrued amounts,
 * the bunker and the headquarters from the planet's building list. HomebaseRaided works the other
 * way round: it computes what an attacker took from the local player, uploads it, then deducts it
 * locally.
 */
using Meta.Numerics.Statistics.Distributions;
using System;
using UnityEngine;

public static class LootController
{
    /// <summary>
    /// Reads the prefab for each building record, so the miner rates, bunker values and levels come
    /// from prefab data at the record's level. When several buildings match, the last protecting
    /// warehouse and the last headquarters win.
    /// </summary>
    public static Loot GetLoot(Planet pp, out Warehouse bunker, out Building hq)
    {
        bunker = null;
        hq = null;

        Loot loot = new Loot();

        foreach (BuildingData b in pp.data.buildings)
        {
            GameObject g = Singleton<CWFactory>.instance.getPrefab(Singleton<CWFactory>.instance.getBuildingPrefabName((int)b.buildingId), b.level, true);
            if (g == null)
            {
                PSLog.Log(PSLog.FileFlag.Game, PSLog.Level.Error, "LootController.GetLoot(): Could not find building (name) from hash {0}, level {1}, poisitioned at {2},{3}! This should not happen ever. Now skipping this building.", b.buildingId, b.level, b.xpos, b.ypos);
                continue;
            }

            Miner m = g.GetComponent<Miner>();
            if (m)
            {
                // Accrual is rate per hour times hours since the last collection, clamped at zero.
                // For example, 100 per hour over 7200 seconds gives 200.
                int amount = Math.Max(0, (int)(m.m_miningAmount * (TimeUtil.UtcNowInUnix() - b.resourceCollectedAt) / 3600.0f));
                switch (m.m_miningType)
                {
                    case eResourceType.Iridium:
                        loot.Iridium += amount;
                        break;
                    case eResourceType.Carbon:
                        loot.Carbon += amount;
                        break;
                    case eResourceType.Uranium:
                        loot.Uranium += amount;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            Warehouse w = g.GetComponent<Warehouse>();
            if (w != null)
            {
                if (w.m_protectPercent > 0)
                {
                    bunker = w;
                }
            }

            Building bld = g.GetComponent<Building>();
            if (bld != null)
            {
                if (bld.m_specialBuildingType == Building.eSpecialBuildingType.Hq)
                    hq = bld;
            }
        }

        return loot;
    }

    /// <summary>
    /// Returns false and changes nothing when the planet has no opponent or its loot is already
    /// filled. Otherwise it always returns true, even when no branch below sets any amount.
    /// </summary>
    public static bool GenerateLoot(Planet pp)
    {
        GalaxyData.Opponent opp = pp.GetOpponent();
        if (opp == null || !opp.loot.isEmpty())
        {
            return false;
        }

        Loot loot = new Loot();
        // A fresh Loot is attached before any branch runs. The player-base branch later replaces
        // it with the one from GetLoot.
        opp.loot = loot;

        if (opp.opponentId != 0)
        {
            //PvP loot:
            PlayerProfileTable playerProfileTable = pp.m_ownerPlayerProfile;

            if (pp.isResourceBase())
            {
                switch (pp.resourceType)
                {
                    case eResourceType.Carbon:
                        // Elapsed hours are capped at 36. At 50 per hour, 10 hours give 500, and
                        // 48 hours give 50 × 36 = 1800.
                        loot.Carbon = (int)(pp.resourcePerHour *
                                            Mathf.Min(36.0f, (TimeUtil.UtcNowInUnix() - playerProfileTable.carbonLastCollected) / 3600.0f));
                        break;

                    case eResourceType.Uranium:
                        loot.Uranium = (int)(pp.resourcePerHour *
                                             Mathf.Min(36.0f, (TimeUtil.UtcNowInUnix() - playerProfileTable.uraniumLastCollected) / 3600.0f));
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            else
            {
                Building hq;
                Warehouse bunker;
                //open the planet and grab resource and object info to calculate some loot for this opponent.
                opp.loot = loot = GetLoot(pp, out bunker, out hq);

                float bunkerProtectP = 1.0f; //1.0f means nothing is protected.
                int bunkerLimitIr = 0;
                int bunkerLimitCb = 0;
                int bunkerLimitUr = 0;
                if (bunker)
                {
                    bunkerProtectP = 1.0f - bunker.m_protectPercent;
                    bunkerLimitIr = bunker.m_iridiumCapacity;
                    bunkerLimitCb = bunker.m_carbonCapacity;
                    bunkerLimitUr = bunker.m_uraniumCapacity;
                }

                // Accrued plus stored minus bunker capacity, scaled by the unprotected share. For
                // example, 200 + 5000 - 1000 = 4200 with 25 percent protection gives 3150. No
                // clamp to zero happens here.
                loot.Iridium = (int)((loot.Iridium + playerProfileTable.iridium - bunkerLimitIr) * bunkerProtectP);
                loot.Carbon = (int)((loot.Carbon + playerProfileTable.carbon - bunkerLimitCb) * bunkerProtectP);
                loot.Uranium = (int)((loot.Uranium + playerProfileTable.uranium - bunkerLimitUr) * bunkerProtectP);

                PSLog.Log(PSLog.FileFlag.Game, PSLog.Level.Normal, "PVP opponent's unprotected resources: Ir {0} C {1} U {2}", loot.Iridium, loot.Carbon, loot.Uranium);

                // hq.m_level selects the row of the per-level limits, so a headquarters is needed
                // at this point.
                PvpLootCalc(ref loot.Iridium, GameData.LootInfo.eResTypes.Iridium, hq.m_level);
                PvpLootCalc(ref loot.Carbon, GameData.LootInfo.eResTypes.Carbon, hq.m_level);
                PvpLootCalc(ref loot.Uranium, GameData.LootInfo.eResTypes.Uranium, hq.m_level);

                PSLog.Log(PSLog.FileFlag.Game, PSLog.Level.Normal, "PVP opponent's final loot: Ir {0} C {1} U {2} (Hq lvl {3})", loot.Iridium, loot.Carbon, loot.Uranium, hq.m_level);
            }
        }
        else
        {
            //Pve loot:

            //for resource base, we have a random trickle/miniburst
            if (pp.isResourceBase())
            {
                switch (pp.resourceType)
                {
                    case eResourceType.Carbon:
                        // The integer Range overload excludes its maximum, so this is 1 to 4 hours
                        // of output.
                        loot.Carbon = (int)(pp.resourcePerHour * UnityEngine.Random.Range(1, 5));
                        break;

                    case eResourceType.Uranium:
                        loot.Uranium = (int)(pp.resourcePerHour * UnityEngine.Random.Range(1, 5));
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            //other layout are CC layouts.
            else if (opp.scavengerLayoutId != 0)
            {
                //This is a very questionable way to figure out player Hq level.
                //It is better to acquire the Hq level from kingpin + playerjsoncorefunctions.cs because the CCLevel member can be weird sometimes.
                GameData.LevelInfo level = Singleton<GameData>.instance.m_LevelInfos[(int)opp.scavengerLayoutId];

                // CCLevel is 1-based, so level 1 reads row 0 of the NPC loot table.
                GameData.NPCLoot loots = Singleton<GameData>.instance.m_NPCLootInfo[level.CCLevel - 1];

                Distribution dist;
                if (loots.Iridium > 0)
                {
                    // A normal draw with mean m and standard deviation m / 10. A uniform p of 0.5
                    // returns the mean, and p near 0.84 returns about 1.1 m. A mean of zero or
                    // less leaves that resource untouched.
                    dist = new NormalDistribution(loots.Iridium, loots.Iridium / 10f);
                    loot.Iridium = (int)dist.InverseLeftProbability(UnityEngine.Random.Range(0.0f, 1.0f));
                }
                if (loots.Carbon > 0)
                {
                    dist = new NormalDistribution(loots.Carbon, loots.Carbon / 10f);  //Parameterized by mean and standard deviation.
                    loot.Carbon = (int)dist.InverseLeftProbability(UnityEngine.Random.Range(0.0f, 1.0f));
                }

                if (loots.Uranium > 0)
                {
                    dist = new NormalDistribution(loots.Uranium, loots.Uranium / 10f); //Parameterized by mean and standard deviation.
                    loot.Uranium = (int)dist.InverseLeftProbability(UnityEngine.Random.Range(0.0f, 1.0f));
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Leaves the value as is when it lies inside the band for this resource and headquarters
    /// level. Otherwise it replaces it with the average of the band's middle value and a random
    /// point in the band.
    /// </summary>
    private static void PvpLootCalc(ref int result, GameData.LootInfo.eResTypes res, int hqLevel)
    {
        float[,] percents = Singleton<GameData>.instance.m_LootInfo.Percentages;
        float[,] maxs = Singleton<GameData>.instance.m_LootInfo.MaxLoot;

        // MaxLoot is indexed by level then resource, and Percentages by resource then column 0
        // (low), 1 (middle) or 2 (high).
        float sMin = maxs[hqLevel - 1, (int)res] * percents[(int)res, 0];
        float sMax = maxs[hqLevel - 1, (int)res] * percents[(int)res, 2];
        string s = string.Format("Limits for resource {0} is [{1}-{2}]", res, sMin, sMax);

        if (sMin > result || sMax < result)
        {
            float sDiff = maxs[hqLevel - 1, (int)res] * percents[(int)res, 1];
            float sRandom = UnityEngine.Random.Range(sMin, sMax);
            // For example, a max of 10000 with percentages 0.1, 0.2 and 0.3 gives the band 1000 to
            // 3000 and a middle of 2000. A value of 500 with a roll of 2500 becomes 2250.
            result = (int)((sDiff + sRandom) / 2);
            s += ", randomizing new value of " + result;
        }
        PSLog.Log(PSLog.FileFlag.Game, PSLog.Level.Normal, s);
    }

    /// <summary>
    /// Runs between BeginStealMode and EndStealMode, so the deduction below happens inside that
    /// mode.
    /// </summary>
    public static void HomebaseRaided(HomebaseAttacked hba)
    {
        PSLog.Game.N("HomebaseRaided function", new object[] { });

        Singleton<GameStats>.instance.BeginStealMode();

        System.Collections.Generic.List<Building> buildings = BasicSingleton<Playfield>.instance.getBuildings();
        int[] bunkerLimits = new int[6] { 0, 0, 0, 0, 0, 0 };
        // Protection adds up across living bunkers, so with several bunkers it can reach 1 or
        // more. It is capped at 1, and a total of 1 zeroes the loot.
        float bunkerProtectP = 0.0f;
        //calculate bunker limit and protection percentages.
        foreach (Building b in buildings)
        {
            // Only living buildings count, so destroyed bunkers add neither capacity nor
            // protection.
            if (b.isAlive)
            {
                Warehouse bunker = b.GetComponent<Warehouse>();
                if (bunker != null)
                {
                    if (bunker.m_protectPercent > 0)
                    {
                        // Slots 1 to 3 hold iridium, carbon and uranium capacity, and the totals
                        // across protecting bunkers cover that much of each resource.
                        bunkerLimits[1] += bunker.m_iridiumCapacity;
                        bunkerLimits[2] += bunker.m_carbonCapacity;
                        bunkerLimits[3] += bunker.m_uraniumCapacity;
                        bunkerProtectP += bunker.m_protectPercent;
                    }
                }
            }
        }

        bunkerProtectP = Mathf.Min(1.0f, bunkerProtectP);

        //protection is a percentage value,
        //so player = (playerHas - bunkerLimit)*(1 - protectionPercentage)
        hba.attackInfo.loot.Carbon = (int)(Math.Max(0, PrefabSingleton<CWPlayer>.instance.m_playerProfile.carbon - bunkerLimits[2]) * (1.0f - bunkerProtectP));
        // For example, 8000 stored minus 3000 covered, with 0.2 protection, gives a loss of 4000.
        // Anything at or below the covered amount loses nothing.
        hba.attackInfo.loot.Iridium = (int)(Math.Max(0, PrefabSingleton<CWPlayer>.instance.m_playerProfile.iridium - bunkerLimits[1]) * (1.0f - bunkerProtectP));
        hba.attackInfo.loot.Uranium = (int)(Math.Max(0, PrefabSingleton<CWPlayer>.instance.m_playerProfile.uranium - bunkerLimits[3]) * (1.0f - bunkerProtectP));
        hba.attackInfo.loot.Medal = 1;

        // The loss is uploaded before the local balance changes.
        hba.attackInfo.Upload();

        //update local cache immediately, UI.
        TransactionParams tp = new TransactionParams();
        // Negated amounts make AddResource subtract the loss from the local player, which updates
        // the cached totals and the UI right away.
        tp.iridiumAmount = -hba.attackInfo.loot.Iridium;
        tp.carbonAmount = -hba.attackInfo.loot.Carbon;
        tp.uraniumAmount = -hba.attackInfo.loot.Uranium;

        PrefabSingleton<CWPlayer>.instance.AddResource(tp, CWPlayer.Resource_Origination.Unknown);

        Singleton<GameStats>.instance.EndStealMode();
    }
}
