using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// One row of the reinforce dialog: a unit type and how many of it are missing.
/// </summary>
public class ReinforcableTroop
{
    public string m_typeName;
    public int m_unitCount;
}

/// <summary>
/// The player's unit types (levels and research timers), the troops on the landing pads, what a
/// battle can deploy, and how all of it is kept in the profile row.
/// </summary>
public partial class CWPlayer
{
    public const int c_maxLandingPads = 8;

    private const byte c_playerStateVersion = 1;

    private List<Troop> m_troops = new List<Troop>();
    // The player's own troops while a replay has put recorded ones in their place.
    private List<Troop> m_backupTroops = null;

    private List<Troop> m_availableTroops = new List<Troop>();
    private List<Weaponry> m_availableWeaponries = new List<Weaponry>();

    private Dictionary<string, UnitTypeDescriptor> m_unitTypes = new Dictionary<string, UnitTypeDescriptor>();
    // The building and XP levels the unlocked unit types were last worked out for.
    private int m_unitTypesSignature = -1;

    // Troops and unit types are rebuilt from the profile on first use, once the factory can name
    // their prefabs.
    private bool m_stateRestored = false;
    private bool m_restoringState = false;

    #region unit types

    /// <summary>
    /// The player's descriptor of a unit, weaponry or mine type; null for a type the player does
    /// not have (yet).
    /// </summary>
    public UnitTypeDescriptor getUnitTypeDescriptor(string unitType)
    {
        if (string.IsNullOrEmpty(unitType))
        {
            return null;
        }
        ensureStateRestored();
        updateUnitTypeDescriptors();

        UnitTypeDescriptor descriptor;
        if (m_unitTypes.TryGetValue(unitType, out descriptor))
        {
            return descriptor;
        }
        return m_unitTypes.TryGetValue(CWUtil.getPrefabBaseClassName(unitType), out descriptor) ? descriptor : null;
    }

    /// <summary>
    /// The unit type whose research is running; one at a time.
    /// </summary>
    public UnitTypeDescriptor getUpgradingUnitTypeDescriptor()
    {
        ensureStateRestored();
        return m_unitTypes.Values.FirstOrDefault(x => x.isUpgrading());
    }

    /// <summary>
    /// Gives the player level 1 of every unit, weaponry and mine type of their race whose level 1
    /// requirements (building and XP levels) are met. Runs again only when those levels changed.
    /// </summary>
    public void updateUnitTypeDescriptors()
    {
        if (m_playerProfile == null || m_restoringState || !GameData.isCreated() || !Singleton<CWFactory>.isCreated())
        {
            return;
        }

        refreshHomeBaseLevels();
        int signature = m_xpLevel;
        foreach (KeyValuePair<Building.eSpecialBuildingType, int> kv in m_specialBuildingLevels.OrderBy(x => x.Key))
        {
            signature = signature * 31 + (int)kv.Key * 101 + kv.Value;
        }
        if (signature == m_unitTypesSignature)
        {
            return;
        }
        m_unitTypesSignature = signature;

        GameData gameData = Singleton<GameData>.instance;
        CWFactory factory = Singleton<CWFactory>.instance;
        foreach (string type in gameData.m_unitsAndBuildings.Keys.ToList())
        {
            if (m_unitTypes.ContainsKey(type) || !gameData.isRaceCompatible(type))
            {
                continue;
            }
            if (!factory.isUnit(type) && !factory.isWeaponry(type) && !factory.isMine(type))
            {
                continue;
            }
            EconomyData unlock = gameData.getUpgradeRequirement(type, 1);
            if (unlock != null && !unlock.isFulfilled(0))
            {
                continue;
            }
            m_unitTypes[type] = new UnitTypeDescriptor(type, 1);
        }
    }

    #endregion

    #region troops

    /// <summary>
    /// The troop of a landing pad, by the pad's index; made empty on first use.
    /// </summary>
    public Troop getTroop(int index)
    {
        ensureStateRestored();
        while (m_troops.Count <= index)
        {
            m_troops.Add(new Troop());
        }
        if (m_troops[index] == null)
        {
            m_troops[index] = new Troop();
        }
        return m_troops[index];
    }

    public int nTroops()
    {
        ensureStateRestored();
        return m_troops.Count;
    }

    public List<Troop> getTroops()
    {
        ensureStateRestored();
        return m_troops;
    }

    /// <summary>
    /// Lists the pads that are not full (and not training or upgrading) with the units they miss,
    /// and the iridium refilling all of them costs.
    /// </summary>
    public void getReinforcableTroops(List<ReinforcableTroop> o_troops, out int o_cost)
    {
        o_cost = 0;
        foreach (Troop troop in getTroops())
        {
            if (troop == null || troop.hasNoType() || troop.isLoading() || troop.m_isLandingPadUpgrading || !troop.isPartial())
            {
                continue;
            }

            int amount;
            EconomyData economy;
            if (!troop.getTheoreticalMultipliedCost(troop.m_unitType, out amount, out economy, Troop.TheoreticalMode.RefillIfThereAreSome_GetOnlyAliveCosts) || amount <= 0)
            {
                continue;
            }

            o_cost += economy.m_iridium;
            if (o_troops != null)
            {
                o_troops.Add(new ReinforcableTroop { m_typeName = troop.m_unitType, m_unitCount = amount });
            }
        }
    }

    /// <summary>
    /// The ad's reward: every training troop's remaining time goes down by the seconds that
    /// TroopInstantUpgrade shows on the ad button; those that are done finish at once.
    /// </summary>
    public void reduceVideoAdsTimeFromTroopTraining(float reduceSeconds)
    {
        foreach (Troop troop in getTroops())
        {
            if (troop == null || !troop.isLoading() || troop.m_isLandingPadUpgrading)
            {
                continue;
            }
            float reduce = Mathf.Min(Mathf.Max(0f, troop.getSelfRemainingSeconds()), reduceSeconds);
            if (troop.reduceTrainingTime(reduce))
            {
                Singleton<GameStats>.instance.AccumlateTroopTimeReceived((int)reduce);
                if (troop.checkLoadingFinished())
                {
                    troop.finishLoading(true);
                }
                else
                {
                    troop.checkBuildCount();
                }
            }
        }
        Singleton<GameController>.instance.SavePlayerData(GameController.SaveFlags.Profile, System.Reflection.MethodBase.GetCurrentMethod().Name);
    }

    /// <summary>
    /// Keeps the player's troops aside while a replay puts the recorded ones on the pads.
    /// </summary>
    public void backupTroops()
    {
        ensureStateRestored();
        if (m_backupTroops == null)
        {
            m_backupTroops = m_troops;
        }
    }

    public void clearTroops()
    {
        m_troops = new List<Troop>();
    }

    /// <summary>
    /// Adds a troop of a recorded battle (replays) or of the tutorial's attack; its level is the
    /// given one, not the player's.
    /// </summary>
    public void addTroop(string unitType, int unitCount, int level)
    {
        var troop = new Troop();
        troop.m_unitType = unitType;
        troop.m_unitTypeDescriptor = new UnitTypeDescriptor(unitType, level);
        troop.m_level = level;
        troop.m_unitCount = unitCount;
        m_troops.Add(troop);
    }

    public void restoreTroops()
    {
        if (m_backupTroops != null)
        {
            m_troops = m_backupTroops;
            m_backupTroops = null;
        }
    }

    public void clearBackupTroops()
    {
        m_backupTroops = null;
    }

    #endregion

    #region battle

    /// <summary>
    /// Collects what the coming battle can deploy: the pads with ready units, and the unlocked
    /// weaponries (a hero's own weaponry only with a hero along). During a replay the weaponries
    /// stay the recorded ones.
    /// </summary>
    public void getBattleTroopsAndWeaponries()
    {
        ensureStateRestored();
        m_availableTroops = m_troops.Where(x => x != null && !x.hasNoType() && x.m_unitCount > 0).ToList();

        if (m_backupTroops != null)
        {
            return;
        }

        bool hasHero = m_availableTroops.Any(x => x.isHero());
        m_availableWeaponries = new List<Weaponry>();
        foreach (UnitTypeDescriptor descriptor in m_unitTypes.Values.OrderBy(x => Singleton<GameData>.instance.getBuildMenuOrder(x.m_unitType)))
        {
            if (descriptor.m_level < 1 || !Singleton<CWFactory>.instance.isWeaponry(descriptor.m_unitType))
            {
                continue;
            }
            Weaponry weaponry = getWeaponryPrefab(descriptor.m_unitType);
            if (weaponry == null || (weaponry.m_isHeroWeaponry && !hasHero))
            {
                continue;
            }
            m_availableWeaponries.Add(weaponry);
        }
    }

    /// <summary>
    /// Every weaponry of the game, of both races: a replay may show the other race's attack.
    /// </summary>
    public void getAllWeaponriesForReplay()
    {
        m_availableWeaponries = new List<Weaponry>();
        foreach (string type in Singleton<GameData>.instance.m_unitsAndBuildings.Keys.OrderBy(x => Singleton<GameData>.instance.getBuildMenuOrder(x)))
        {
            if (!Singleton<CWFactory>.instance.isWeaponry(type))
            {
                continue;
            }
            Weaponry weaponry = getWeaponryPrefab(type);
            if (weaponry != null)
            {
                m_availableWeaponries.Add(weaponry);
            }
        }
    }

    private Weaponry getWeaponryPrefab(string type)
    {
        GameObject prefab = Singleton<CWFactory>.instance.getPrefab(type, -1, true);
        return prefab != null ? prefab.GetComponent<Weaponry>() : null;
    }

    public int nAvailableTroops()
    {
        return m_availableTroops.Count;
    }

    public Troop getAvailableTroop(int index)
    {
        return index >= 0 && index < m_availableTroops.Count ? m_availableTroops[index] : null;
    }

    public int nAvailableWeaponries()
    {
        return m_availableWeaponries.Count;
    }

    public Weaponry getAvailableWeaponryPrefab(int index)
    {
        return index >= 0 && index < m_availableWeaponries.Count ? m_availableWeaponries[index] : null;
    }

    public int getWeaponryIdx(string weaponryName)
    {
        return m_availableWeaponries.FindIndex(x => x != null && x.typeName == weaponryName);
    }

    #endregion

    #region stored state

    private void resetPlayerState()
    {
        m_troops = new List<Troop>();
        m_backupTroops = null;
        m_availableTroops = new List<Troop>();
        m_availableWeaponries = new List<Weaponry>();
        m_unitTypes = new Dictionary<string, UnitTypeDescriptor>();
        m_unitTypesSignature = -1;
        m_stateRestored = false;
    }

    /// <summary>
    /// Rebuilds the unit types and pad troops from the profile's playerState blob: a version byte,
    /// the unit types (name, level, research start ticks), the pads (type, unit count, pad level,
    /// training start and end ticks; 0 ticks when idle) and the running constructions (type, level,
    /// place, start ticks, seconds, build team).
    /// </summary>
    private void ensureStateRestored()
    {
        if (m_stateRestored || m_restoringState || m_playerProfile == null || !Singleton<CWFactory>.isCreated() || !GameData.isCreated())
        {
            return;
        }

        m_restoringState = true;
        try
        {
            MemoryStream blob = m_playerProfile.GetPlayerProfileTable().playerState;
            if (blob != null && blob.Length > 0)
            {
                var br = new BinaryReader(new MemoryStream(blob.ToArray()));
                byte version = br.ReadByte();
                if (version == c_playerStateVersion)
                {
                    int typeCount = br.ReadUInt16();
                    for (int i = 0; i < typeCount; i++)
                    {
                        string type = br.ReadString();
                        int level = br.ReadInt16();
                        long upgradeStart = br.ReadInt64();
                        m_unitTypes[type] = new UnitTypeDescriptor(type, level, upgradeStart != 0 ? new DateTime(upgradeStart, DateTimeKind.Utc) : (DateTime?)null);
                    }

                    int troopCount = br.ReadByte();
                    for (int i = 0; i < troopCount; i++)
                    {
                        string type = br.ReadString();
                        int count = br.ReadInt16();
                        int padLevel = br.ReadByte();
                        long start = br.ReadInt64();
                        long end = br.ReadInt64();

                        var troop = new Troop();
                        troop.m_landingPadLevel = padLevel;
                        if (!string.IsNullOrEmpty(type))
                        {
                            // A pad's type always has a descriptor, even one no longer unlocked.
                            if (!m_unitTypes.ContainsKey(type))
                            {
                                m_unitTypes[type] = new UnitTypeDescriptor(type, 1);
                            }
                            troop.loadSerializedData(type, count, padLevel,
                                start != 0 ? new DateTime(start, DateTimeKind.Utc) : (DateTime?)null,
                                end != 0 ? new DateTime(end, DateTimeKind.Utc) : (DateTime?)null);
                        }
                        m_troops.Add(troop);
                    }

                    // The constructions and upgrades the build teams run come back as offline timers,
                    // which the home base puts back on their buildings (or which end while away).
                    int buildCount = br.BaseStream.Position < br.BaseStream.Length ? br.ReadByte() : 0;
                    for (int i = 0; i < buildCount; i++)
                    {
                        var timer = new OfflineUpgradeTimer { m_type = Building.eUpgradeProcessType.SelfUpgrade };
                        timer.m_typeName = br.ReadString();
                        timer.m_level = br.ReadInt16();
                        timer.m_position = new Vector2(br.ReadSingle(), br.ReadSingle());
                        timer.m_startTime = new DateTime(br.ReadInt64(), DateTimeKind.Utc);
                        timer.m_duration = br.ReadSingle();
                        timer.m_teamIndex = br.ReadByte();
                        timer.m_endTime = timer.m_startTime.AddSeconds(timer.m_duration);
                        timer.m_economy = timer.m_level == 0 && Singleton<CWFactory>.instance.isMine(timer.m_typeName)
                            ? Singleton<GameData>.instance.getBuildRequirement(timer.m_typeName, Mathf.Max(1, Singleton<EconomyController>.instance.getMineLevel(timer.m_typeName)))
                            : Singleton<GameData>.instance.getUpgradeRequirement(timer.m_typeName, timer.m_level + 1);
                        m_offlineUpgradeTimers.Add(timer);
                    }
                }
                else
                {
                    PSLog.Game.E("Player state version {0} is unknown; troops and unit levels start afresh", version);
                }
            }
        }
        catch (EndOfStreamException e)
        {
            PSLog.Game.X(e);
        }
        finally
        {
            m_restoringState = false;
        }

        m_stateRestored = true;
        updateUnitTypeDescriptors();
    }

    /// <summary>
    /// Stores the unit types and troops (the player's own ones, also during a replay) in the row,
    /// and the unit of each pad in units for other players to see.
    /// </summary>
    private void writePlayerState(MyPlayerProfileTable table)
    {
        ensureStateRestored();
        if (!m_stateRestored)
        {
            return;
        }

        List<Troop> troops = m_backupTroops ?? m_troops;

        var ms = new MemoryStream();
        var bw = new BinaryWriter(ms);
        bw.Write(c_playerStateVersion);

        bw.Write((ushort)m_unitTypes.Count);
        foreach (UnitTypeDescriptor descriptor in m_unitTypes.Values)
        {
            bw.Write(descriptor.m_unitType);
            bw.Write((short)descriptor.m_level);
            bw.Write(descriptor.isUpgrading() ? descriptor.m_upgradeStartTimeUtc.Ticks : 0L);
        }

        int troopCount = Mathf.Min(troops.Count, byte.MaxValue);
        bw.Write((byte)troopCount);
        for (int i = 0; i < troopCount; i++)
        {
            Troop troop = troops[i];
            bool typed = troop != null && !troop.hasNoType();
            bool loading = typed && troop.isLoading();
            bw.Write(typed ? troop.m_unitType : string.Empty);
            bw.Write(typed ? troop.getSerializedUnitCount() : (short)0);
            bw.Write((byte)(troop != null ? Mathf.Clamp(troop.m_landingPadLevel, 0, byte.MaxValue) : 0));
            bw.Write(loading ? troop.m_loadStartTimeUtc.Ticks : 0L);
            bw.Write(loading ? troop.m_loadingEnds.Ticks : 0L);
        }
        // While the home base is shown its buildings run the constructions; else the offline timers do.
        List<OfflineUpgradeTimer> builds = m_offlineUpgradeTimers.Where(t => t != null && t.GetType() == typeof(OfflineUpgradeTimer) &&
            t.m_type == Building.eUpgradeProcessType.SelfUpgrade && t.m_state == OfflineUpgradeTimer.State.Running).ToList();
        if (Singleton<GameController>.isCreated() && Singleton<GameController>.instance.state == GameController.StateID.Planet &&
            Singleton<GameController>.instance.isAtHomeBase() && Playfield.isCreated())
        {
            builds = Playfield.instance.getUpgradingBuildings().Select(OfflineUpgradeTimer.forBuilding).ToList();
        }
        bw.Write((byte)Mathf.Min(builds.Count, byte.MaxValue));
        foreach (OfflineUpgradeTimer timer in builds.Take(byte.MaxValue))
        {
            bw.Write(timer.m_typeName);
            bw.Write((short)timer.m_level);
            bw.Write(timer.m_position.x);
            bw.Write(timer.m_position.y);
            bw.Write(timer.m_startTime.Ticks);
            bw.Write(timer.m_duration);
            bw.Write((byte)timer.m_teamIndex);
        }
        bw.Flush();
        table.playerState = ms;

        // Other players' pads read their unit by index, so every pad index has an entry.
        var units = new List<UnitData>();
        for (int i = 0; i < Mathf.Max(troops.Count, c_maxLandingPads); i++)
        {
            Troop troop = i < troops.Count ? troops[i] : null;
            units.Add(new UnitData { unitID = (troop == null || troop.hasNoType()) ? 0 : MurMurHash3.Hash(troop.m_unitType) });
        }
        table.units = units;
    }

    #endregion
}
