using System;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;

/// <summary>
/// A planet of the galaxy map. Its kind, id, area and layout name are set in the map scene. Who
/// holds it comes from the player's galaxy data (the opponent stored for its id); its stored
/// layout (data) is loaded when the player goes there.
/// </summary>
public class Planet : MonoBehaviour
{
    public enum ePlanetType
    {
        Colony,
        HomeBase,
        ResourceBase,
    }

    public ePlanetType m_planetType = ePlanetType.Colony;
    public short planetid;
    /// <summary>
    /// The planet's layout file, also the key of its name term ("Map/Planet name/...").
    /// </summary>
    public string planetName;
    /// <summary>
    /// Index of the planet's area in GalaxyMapAreaEditor.area (which is also the area's ID); -1
    /// when it lies in no area, 0 is the home area.
    /// </summary>
    public int areaIndex = -1;
    public CWTerrain.Type cwTerrainType;
    /// <summary>
    /// The playfield terrain prefab of a resource base; its name is the terrain prefab name.
    /// </summary>
    public GameObject terrain;
    public eResourceType resourceType = eResourceType.None;
    public float resourcePerHour;
    [SerializeField]
    private bool m_canBeAttacked = true;

    [NonSerialized]
    public PlanetData data;
    /// <summary>
    /// The opponent's profile, loaded with the planet of a player opponent (its stock is loot).
    /// </summary>
    [NonSerialized]
    public PlayerProfileTable m_ownerPlayerProfile;

    public bool canBeAttacked
    {
        get { return m_canBeAttacked; }
        set { m_canBeAttacked = value; }
    }

    public bool isHomeBase()
    {
        return m_planetType == ePlanetType.HomeBase;
    }

    public bool isResourceBase()
    {
        return m_planetType == ePlanetType.ResourceBase;
    }

    public bool isColony()
    {
        return m_planetType == ePlanetType.Colony;
    }

    public virtual GalaxyData.Opponent GetOpponent()
    {
        if (isHomeBase() || planetid < 0 || !PrefabSingleton<CWPlayer>.isCreated())
            return null;
        return GalaxyDataUtility.GetOpponent(planetid);
    }

    bool isAreaDiscovered()
    {
        if (areaIndex == 0)
            return true;
        return areaIndex > 0 && PrefabSingleton<CWPlayer>.isCreated() && GalaxyDataUtility.isExplored((short)areaIndex);
    }

    /// <summary>
    /// The home base is the player's; an opponent holds the planet for a player or the scavengers.
    /// A resource base of a discovered area without an opponent is the player's (winning it clears
    /// its opponent); any other planet without an opponent has no owner.
    /// </summary>
    public ePlanetOwnerType GetPlanetOwnerType()
    {
        if (isHomeBase())
            return ePlanetOwnerType.Me;

        GalaxyData.Opponent opp = GetOpponent();
        if (opp != null)
            return opp.opponentId != 0 ? ePlanetOwnerType.OtherPlayer : ePlanetOwnerType.Scavenger;

        if (isResourceBase() && isAreaDiscovered())
            return ePlanetOwnerType.Me;

        return ePlanetOwnerType.None;
    }

    /// <summary>
    /// An empty colony of a discovered area waits for an opponent that findNewOpponent can bring;
    /// the opponent of a colony or of a resource base can be replaced once he has held it for the
    /// days the economy sheet sets.
    /// </summary>
    public bool canFindNewOpponent()
    {
        if (planetid <= 0 || isHomeBase() || !isAreaDiscovered())
            return false;
        GalaxyData.Opponent opp = GetOpponent();
        if (opp == null)
            return isColony();
        EconomyController economy = Singleton<EconomyController>.instance;
        float days = isColony() ? economy.m_daysBeforeNewOpponentButtonIsEnabledForColonies : economy.m_daysBeforeNewOpponentButtonIsEnabledForResourceBases;
        return TimeUtil.UtcNowInUnix() >= opp.discoverTime + days * 86400.0;
    }

    /// <summary>
    /// A player opponent's name, the player's own name for the home base, else the planet's name
    /// term. playerPanelCompatible gives the stored form of a map name ("&lt;MAP_FAMILY&gt;" and the
    /// key), which the replay screen translates when it shows it.
    /// </summary>
    public virtual string getFriendlyName(bool playerPanelCompatible = false, bool unusedBool = false, GalaxyData.Opponent unusedOpponent = null)
    {
        GalaxyData.Opponent opp = GetOpponent();
        if (opp != null && opp.opponentId != 0)
            return opp.cached_opponentName ?? string.Empty;

        if (isHomeBase() && PrefabSingleton<CWPlayer>.isCreated() && PrefabSingleton<CWPlayer>.instance.m_playerProfile != null)
            return PrefabSingleton<CWPlayer>.instance.m_playerProfile.name ?? string.Empty;

        if (string.IsNullOrEmpty(planetName))
            return string.Empty;

        return playerPanelCompatible ? "<MAP_FAMILY>" + planetName : LocalizationManager.GetTermTranslation("Map/Planet name/" + planetName);
    }

    /// <summary>
    /// The loot waiting on the planet; Iridium -1 tells that the planet has none (no opponent).
    /// </summary>
    public Loot GetPlanetLoot()
    {
        GalaxyData.Opponent opp = GetOpponent();
        if (opp == null || opp.loot == null)
            return new Loot { Iridium = -1 };
        return opp.loot;
    }

    /// <summary>
    /// Loads data, then calls cb (also when nothing could be loaded: data stays null). The home base
    /// comes from the profile; the player's other planets stay as loaded once. A player opponent's
    /// planet is his stored one (his home base, or his resource base of this id) with his profile;
    /// a scavenger's or an empty planet is built from the planet's layout.
    /// </summary>
    public void LoadPlanetData(Action cb)
    {
        GalaxyData.Opponent opp = GetOpponent();
        m_ownerPlayerProfile = null;

        if (isHomeBase())
        {
            data = PrefabSingleton<CWPlayer>.instance.m_playerProfile.homebase;
            if (data != null)
            {
                if (cb != null) cb();
                return;
            }
            loadStoredPlanet(CWPlayer.m_playerid, 0, false, cb);
        }
        else if (opp != null && opp.opponentId != 0)
        {
            data = null;
            int pending = 2;
            Action done = delegate()
            {
                if (--pending == 0 && cb != null) cb();
            };
            loadStoredPlanet(opp.opponentId, isResourceBase() ? planetid : (short)0, true, done);
            Singleton<AmazonCloud>.instance.loadAsync<PlayerProfileTable, uint>(opp.opponentId, (result, id) =>
            {
                if (result.isValid())
                {
                    m_ownerPlayerProfile = result.Result;
                    opp.updateCache(m_ownerPlayerProfile);
                }
                else
                {
                    Debug.LogWarning("Profile of opponent " + id + " not loaded: " + (result.Exception != null ? result.Exception.Message : "no row"));
                    // Unknown stock counts as none.
                    m_ownerPlayerProfile = new PlayerProfileTable { playerid = id };
                }
                done();
            });
        }
        else if (opp == null && GetPlanetOwnerType() == ePlanetOwnerType.Me)
        {
            if (data != null && data.playerid == CWPlayer.m_playerid)
            {
                if (cb != null) cb();
                return;
            }
            loadStoredPlanet(CWPlayer.m_playerid, planetid, true, cb);
        }
        else
        {
            data = null;
            data = buildFromLayout(0);
            if (cb != null) cb();
        }
    }

    void loadStoredPlanet(uint playerId, short id, bool layoutIfMissing, Action cb)
    {
        Singleton<AmazonCloud>.instance.loadAsync<PlanetData, uint, short>(playerId, id, (result, pid, plid) =>
        {
            if (result.isValid())
            {
                data = result.Result;
            }
            else
            {
                Debug.LogWarning("Planet " + plid + " of player " + pid + " not loaded: " + (result.Exception != null ? result.Exception.Message : "no row"));
                data = null;
                if (layoutIfMissing)
                    data = buildFromLayout(pid);
            }
            if (cb != null) cb();
        });
    }

    /// <summary>
    /// The planet as its layout file sets it out (not saved); null when there is no layout.
    /// </summary>
    PlanetData buildFromLayout(uint playerId)
    {
        if (string.IsNullOrEmpty(planetName) || !FileIndexing.Files.ContainsKey(planetName + ".txt"))
        {
            Debug.LogWarning("Planet " + planetid + ": no layout " + planetName);
            return null;
        }

        PlayfieldData layout = new PlayfieldData();
        if (!layout.load(planetName))
            return null;

        // data is null here, so the level comes from the opponent's or the player's level cache.
        int level = Math.Max(0, (int)GalaxyDataUtility.getPlanetLevel(this));
        PlanetData pd = Matchmaking.SavePlanetFromTxtToAWS(playerId, planetid, planetName, 0, level, null, false);
        if (pd != null)
        {
            pd._npcTerrainName = layout.m_playfieldSaveLoadData.m_terrainPrefabName;
        }
        return pd;
    }

    /// <summary>
    /// Takes the buildings of the playfield (which shows this planet) into data, stores it, then
    /// calls action.
    /// </summary>
    public void SavePlanetUpdatedByPlayfield(Action action)
    {
        if (data == null)
        {
            data = new PlanetData();
        }
        data.playerid = CWPlayer.m_playerid;
        data.planetid = isHomeBase() ? (short)0 : planetid;

        uint now = TimeUtil.UtcNowInUnix();
        List<BuildingData> buildings = new List<BuildingData>();
        foreach (Building b in BasicSingleton<Playfield>.instance.getBuildings())
        {
            if (b == null)
                continue;
            buildings.Add(new BuildingData
            {
                buildingId = (uint)MurMurHash3.Hash(CWUtil.getPrefabBaseClassName(b.typeName)),
                level = (byte)b.m_level,
                xpos = (short)Mathf.RoundToInt(b.transform.position.x),
                ypos = (short)Mathf.RoundToInt(b.transform.position.z),
                resourceCollectedAt = b.m_miner != null ? TimeUtil.ConvertDateTimeToUnix(b.m_miner.m_lastMiningTimeUtc) : now,
            });
        }
        data.buildings = buildings;

        Singleton<AmazonCloud>.instance.saveAsync(data, result =>
        {
            if (result.Exception != null)
            {
                Debug.LogError("Planet " + planetid + " not saved: " + result.Exception.Message);
            }
            if (action != null) action();
        });
    }
}
