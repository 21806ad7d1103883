using System;
using System.Collections.Generic;
using System.Linq;
using Amazon.DynamoDBv2.Model;
using UnityEngine;

/// <summary>
/// The player's galaxy map: discovered areas, the opponents on the planets (players found by
/// matchmaking, else scavengers), the output of the player's resource bases, the online/attack
/// state other players check, and the offline events about the player.
/// </summary>
public partial class CWPlayer
{
    public enum eUserStateFlag
    {
        USER_ONLINE = 1,
        USER_WANTS_TO_ATTACK = 2,
    }

    // A user state younger than this blocks an attack on the player.
    private const uint c_userStateSeconds = 90;
    private const float c_onlineRefreshSeconds = 60f;
    // Resource bases stop filling the cargo ship after this long.
    private const float c_maxUncollectedHours = 36f;

    private float m_onlineStateCountdown = 0f;

    public GalaxyData galaxyData
    {
        get { return m_playerProfile != null ? m_playerProfile.GetPlayerProfileTable().galaxyData : null; }
    }

    #region areas and opponents

    /// <summary>
    /// Area 0, the home area, is always discovered.
    /// </summary>
    public bool IsAreaDiscovered(int areaIndex)
    {
        if (areaIndex == 0)
        {
            return true;
        }
        return galaxyData != null && areaIndex > 0 && galaxyData.exploredAreas.Contains((byte)areaIndex);
    }

    public void SetAreaDiscovered(int areaIndex, bool discovered)
    {
        if (galaxyData == null || areaIndex <= 0 || areaIndex > byte.MaxValue)
        {
            return;
        }
        galaxyData.exploredAreas.Remove((byte)areaIndex);
        if (discovered)
        {
            galaxyData.exploredAreas.Add((byte)areaIndex);
        }
        Singleton<GameController>.instance.SavePlayerData(GameController.SaveFlags.Profile, System.Reflection.MethodBase.GetCurrentMethod().Name);
    }

    /// <summary>
    /// Puts an opponent on every empty colony and resource base of the area, one after the other,
    /// then calls cb.
    /// </summary>
    public void populatePlanets(int areaIndex, Action cb)
    {
        List<Planet> planets = Singleton<PlanetController>.instance.Planets
            .Where(x => x != null && x.areaIndex == areaIndex && !x.isHomeBase() && x.GetOpponent() == null).ToList();
        populateNext(planets, 0, cb);
    }

    private void populateNext(List<Planet> planets, int index, Action cb)
    {
        if (index >= planets.Count)
        {
            if (cb != null)
            {
                cb();
            }
            return;
        }
        findNewOpponent(planets[index], id => populateNext(planets, index + 1, cb));
    }

    /// <summary>
    /// Replaces the planet's opponent: a player found by matchmaking (for a resource base one
    /// holding that base), else a scavenger layout of the player's strength. In the tutorial only
    /// scavengers are used. cb gets the planet's id.
    /// </summary>
    public void findNewOpponent(Planet planet, Action<short> cb)
    {
        if (planet == null || galaxyData == null)
        {
            return;
        }

        short planetId = planet.planetid;
        Action<GalaxyData.Opponent> done = opp =>
        {
            if (opp != null)
            {
                galaxyData.AddEnemy(opp);
            }
            if (cb != null)
            {
                cb(planetId);
            }
        };

        if (Singleton<StoryController>.instance.isInTutorialMode())
        {
            done(planet.isResourceBase() ? null : createScavenger(planetId));
            return;
        }

        GalaxyData.Opponent previous = planet.GetOpponent();
        bool resourceBase = planet.isResourceBase();
        string statName = resourceBase ? "vp_" + planetId : "vp";
        string previousPlayer = previous != null && previous.opponentId != 0 ? previous.opponentPlayfabId : string.Empty;

        Singleton<CWPlayFab>.instance.LeaderboardMatchmaking(statName, resourceBase, false, answer =>
        {
            if (answer == null || answer.err != 0 || answer.uid == 0 || answer.uid == m_playerid || string.IsNullOrEmpty(answer.pfid))
            {
                done(createScavenger(planetId));
                return;
            }

            var opp = new GalaxyData.Opponent
            {
                opponentId = answer.uid,
                opponentPlayfabId = answer.pfid,
                planetId = planetId,
                discoverTime = TimeUtil.UtcNowInUnix(),
            };
            Singleton<AmazonCloud>.instance.loadAsync<PlayerProfileTable, uint>(answer.uid, (res, id) =>
            {
                if (res.Exception == null && res.Result != null)
                {
                    opp.updateCache(res.Result);
                }
                done(opp);
            });
        }, previousPlayer);
    }

    /// <summary>
    /// A scavenger opponent on a layout whose rating is nearest the player's XP level (a random
    /// one of the nearest).
    /// </summary>
    private GalaxyData.Opponent createScavenger(short planetId)
    {
        Dictionary<int, GameData.LevelInfo> levels = Singleton<GameData>.instance.m_LevelInfos;
        short layout = 0;
        if (levels.Count > 0)
        {
            int best = levels.Values.Min(x => Mathf.Abs(x.Rating - m_xpLevel));
            List<int> nearest = levels.Where(x => Mathf.Abs(x.Value.Rating - m_xpLevel) == best).Select(x => x.Key).ToList();
            layout = (short)nearest[UnityEngine.Random.Range(0, nearest.Count)];
        }
        return new GalaxyData.Opponent
        {
            opponentId = 0,
            planetId = planetId,
            scavengerLayoutId = layout,
            discoverTime = TimeUtil.UtcNowInUnix(),
        };
    }

    /// <summary>
    /// The PlayFab ids of the players on the player's colonies, kept out of colony matchmaking.
    /// </summary>
    public List<string> GetPCOppsPfidOnColonies()
    {
        var list = new List<string>();
        if (galaxyData == null)
        {
            return list;
        }
        foreach (GalaxyData.Opponent opp in galaxyData.enemyPlanets)
        {
            if (opp == null || opp.opponentId == 0 || string.IsNullOrEmpty(opp.opponentPlayfabId))
            {
                continue;
            }
            Planet planet = Singleton<PlanetController>.isCreated() ? Singleton<PlanetController>.instance.getPlanet(opp.planetId) : null;
            if (planet == null || planet.isColony())
            {
                list.Add(opp.opponentPlayfabId);
            }
        }
        return list;
    }

    #endregion

    #region resource bases

    /// <summary>
    /// What the player's resource bases of this resource yield in an hour.
    /// </summary>
    public float GetResourcePerHour(eResourceType type)
    {
        if (!Singleton<PlanetController>.isCreated())
        {
            return 0f;
        }
        return Singleton<PlanetController>.instance.Planets
            .Where(x => x != null && x.isResourceBase() && x.resourceType == type && x.GetPlanetOwnerType() == ePlanetOwnerType.Me)
            .Sum(x => x.resourcePerHour);
    }

    /// <summary>
    /// What the resource bases made since the last collection of this resource (at most 36
    /// hours' worth), as of unixNow.
    /// </summary>
    public int GetUncollectedResourceFromBases(eResourceType type, uint unixNow)
    {
        uint last;
        if (!getLastCollected(type, out last) || unixNow <= last)
        {
            return 0;
        }
        float hours = Mathf.Min(c_maxUncollectedHours, (unixNow - last) / 3600f);
        return Mathf.FloorToInt(GetResourcePerHour(type) * hours);
    }

    /// <summary>
    /// Moves what the resource bases made into the stock, as far as storage allows; what did not
    /// fit stays on the ship (currentLoad) and counts as uncollected.
    /// </summary>
    public void CollectResourceFromBases(eResourceType type, out int collectedAmount, out int currentLoad)
    {
        collectedAmount = 0;
        currentLoad = 0;

        uint now = TimeUtil.UtcNowInUnix();
        int amount = GetUncollectedResourceFromBases(type, now);
        if (amount <= 0)
        {
            return;
        }

        var parms = new TransactionParams();
        parms.setAmountByType(type, amount);
        AddResource(parms, Resource_Origination.CollectedFromResourcebase);
        collectedAmount = parms.getAddedByType(type);
        currentLoad = parms.getRemainedByType(type);

        float perHour = GetResourcePerHour(type);
        uint left = currentLoad > 0 && perHour > 0f ? (uint)Mathf.CeilToInt(currentLoad / perHour * 3600f) : 0u;
        setLastCollected(type, now - Math.Min(now, left));

        Singleton<GameController>.instance.SavePlayerData(GameController.SaveFlags.Profile, System.Reflection.MethodBase.GetCurrentMethod().Name);
    }

    /// <summary>
    /// The player won the resource base: it is his (no opponent), it makes its resource from now
    /// on while what his other bases made so far stays on the ship, and other players' matchmaking
    /// finds him holding it.
    /// </summary>
    public void OnResourcebaseConquered(Planet planet)
    {
        uint now = TimeUtil.UtcNowInUnix();
        int made = GetUncollectedResourceFromBases(planet.resourceType, now);
        galaxyData.enemyPlanets.Remove(planet.GetOpponent());
        uint left = (uint)Mathf.CeilToInt(made / GetResourcePerHour(planet.resourceType) * 3600f);
        setLastCollected(planet.resourceType, now - Math.Min(now, left));
        Singleton<CWPlayFab>.instance.IHaveConqueredAResourcebaseFromScavenger(planet.planetid, m_playerProfile.medals);
    }

    private bool getLastCollected(eResourceType type, out uint last)
    {
        last = 0;
        if (m_playerProfile == null)
        {
            return false;
        }
        MyPlayerProfileTable table = m_playerProfile.GetPlayerProfileTable();
        switch (type)
        {
            case eResourceType.Iridium: last = table.iridiumLastCollected; return true;
            case eResourceType.Carbon: last = table.carbonLastCollected; return true;
            case eResourceType.Uranium: last = table.uraniumLastCollected; return true;
        }
        return false;
    }

    private void setLastCollected(eResourceType type, uint time)
    {
        MyPlayerProfileTable table = m_playerProfile.GetPlayerProfileTable();
        switch (type)
        {
            case eResourceType.Iridium: table.iridiumLastCollected = time; break;
            case eResourceType.Carbon: table.carbonLastCollected = time; break;
            case eResourceType.Uranium: table.uraniumLastCollected = time; break;
        }
    }

    #endregion

    #region offline events

    public void UploadEventInfo(EventBase ev)
    {
        OfflineEventTools.UploadEvent(m_playerid, ev);
    }

    /// <summary>
    /// A player took one of the player's resource bases: he holds it now, and the galaxy map shows
    /// the invasion.
    /// </summary>
    public void OnResourcebaseAttacked(ResourceBaseAttacked ev)
    {
        if (galaxyData == null)
        {
            return;
        }

        galaxyData.clearLevelCacheForPlanet(ev.planetID);
        var opp = new GalaxyData.Opponent
        {
            opponentId = ev.attackerID != 0 ? ev.attackerID : ev.opponentID,
            opponentPlayfabId = ev.opponentPlayfabId,
            planetId = ev.planetID,
            cached_opponentName = ev.opponentName,
            discoverTime = ev.timestamp,
        };
        galaxyData.AddEnemy(opp);

        string invasions = UserProfile.GetString(GalaxymapCameraController.NewInvasion, string.Empty);
        UserProfile.SetString(GalaxymapCameraController.NewInvasion, string.IsNullOrEmpty(invasions) ? ev.planetID.ToString() : invasions + "|" + ev.planetID);

        Singleton<GameController>.instance.SavePlayerData(GameController.SaveFlags.Profile, System.Reflection.MethodBase.GetCurrentMethod().Name);
    }

    #endregion

    #region user state

    /// <summary>
    /// Claims the opponent for an attack: cb(false) when he was online or under another attack
    /// within the last 90 seconds, else his state becomes flag and cb(true).
    /// </summary>
    public static void checkSetUserState(uint opponentId, eUserStateFlag flag, Action<bool> cb)
    {
        uint now = TimeUtil.UtcNowInUnix();
        var request = new UpdateItemRequest
        {
            TableName = "profile",
            Key = new Dictionary<string, AttributeValue> { { "playerid", new AttributeValue { N = opponentId.ToString() } } },
            UpdateExpression = "SET ustate = :state, ustatets = :now",
            ConditionExpression = "attribute_exists(playerid) AND (attribute_not_exists(ustatets) OR ustatets < :since)",
            ExpressionAttributeValues = new Dictionary<string, AttributeValue>
            {
                { ":state", new AttributeValue { N = ((int)flag).ToString() } },
                { ":now", new AttributeValue { N = now.ToString() } },
                { ":since", new AttributeValue { N = (now - c_userStateSeconds).ToString() } },
            },
        };
        Singleton<AmazonCloud>.instance.updateItem(request, result =>
        {
            bool claimed = result.Exception == null;
            if (!claimed && !(result.Exception is ConditionalCheckFailedException))
            {
                PSLog.Game.E("User state of {0} not set: {1}", opponentId, result.Exception.Message);
            }
            if (cb != null)
            {
                cb(claimed);
            }
        });
    }

    /// <summary>
    /// Tells other players (checkSetUserState) that the player is online, once a minute.
    /// </summary>
    private void updateOnlineState()
    {
        m_onlineStateCountdown -= c_timerCheckInterval;
        if (m_onlineStateCountdown > 0f || m_playerid == 0 || !Singleton<GameController>.isCreated() || !Singleton<GameController>.instance.m_useAmazonCloud)
        {
            return;
        }
        m_onlineStateCountdown = c_onlineRefreshSeconds;

        var request = new UpdateItemRequest
        {
            TableName = "profile",
            Key = new Dictionary<string, AttributeValue> { { "playerid", new AttributeValue { N = m_playerid.ToString() } } },
            UpdateExpression = "SET ustate = :state, ustatets = :now",
            ConditionExpression = "attribute_exists(playerid)",
            ExpressionAttributeValues = new Dictionary<string, AttributeValue>
            {
                { ":state", new AttributeValue { N = ((int)eUserStateFlag.USER_ONLINE).ToString() } },
                { ":now", new AttributeValue { N = TimeUtil.UtcNowInUnix().ToString() } },
            },
        };
        Singleton<AmazonCloud>.instance.updateItem(request, null);
    }

    #endregion
}
