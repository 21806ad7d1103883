using System;
using System.Collections.Generic;
using System.Linq;
using Amazon.DynamoDBv2;
using Amazon.DynamoDBv2.Model;
using PlayFab.ClientModels;

/// <summary>
/// The alliances as the client knows them: a cache of the "alliance" rows read so far, the player's
/// own alliance (CWPlayer.m_allianceId), rights and join checks, and the weekly alliance leaderboard.
/// A cached alliance marked dirty is read again on its next use.
/// </summary>
public static class Alliance
{
    public enum eCanJoin
    {
        CanJoin,
        CanSendRequest,
        YouAreBanned,
        AlreadyMember,
        AlreadyInAnAlliance,
        RequestAlreadySent,
        AllianceFull,
        NotEnoughMedals,
        HqLevelTooLow,
        WrongFaction,
        InviteOnly,
    }

    public const string c_allianceRefreshRequired = "Alliance state refresh required";
    public const string c_allianceRefreshFinished = "Alliance state refresh finished";
    public const string c_playerRefreshRequired = "Player's alliance state refresh required";
    public const string c_playerRefreshFinished = "Player's alliance state refresh finished";

    // A null entry is an alliance known not to exist.
    private static Dictionary<uint, AllianceData> s_alliances = new Dictionary<uint, AllianceData>();
    private static HashSet<uint> s_dirty = new HashSet<uint>();
    private static HashSet<uint> s_loading = new HashSet<uint>();
    // The AmazonCloud carrying the loads in flight: one torn down (a restart) answers none of them.
    private static AmazonCloud s_loadingCloud;

    private static uint myAllianceId
    {
        get { return PrefabSingleton<CWPlayer>.isCreated() ? CWPlayer.instance.m_allianceId : 0u; }
    }

    public static AllianceData GetMyAlliance()
    {
        return GetAlliance(myAllianceId);
    }

    /// <summary>
    /// The cached alliance, or null. One not cached yet, or dirty, is read in the background; when it
    /// arrives, "Alliance state refresh finished" is sent (and, for the player's own,
    /// "Player's alliance state refresh finished").
    /// </summary>
    public static AllianceData GetAlliance(uint allid)
    {
        if (allid == 0)
        {
            return null;
        }
        AllianceData alliance;
        bool known = s_alliances.TryGetValue(allid, out alliance);
        if ((!known || s_dirty.Contains(allid)) && !isLoading(allid))
        {
            loadAlliance(allid, (res, id) =>
            {
                if (res.Exception == null)
                {
                    sendRefreshFinished(id);
                }
            });
        }
        return alliance;
    }

    /// <summary>
    /// Reads the alliance row and caches it; cb (if any) gets the result and the id.
    /// </summary>
    public static void loadAlliance(uint allid, Action<AmazonDynamoDBResult<AllianceData>, uint> cb)
    {
        isLoading(allid);
        s_loading.Add(allid);
        Singleton<AmazonCloud>.instance.loadAsync<AllianceData, uint>(allid, (res, id) =>
        {
            s_loading.Remove(id);
            if (res.Exception == null)
            {
                s_alliances[id] = res.Result;
                s_dirty.Remove(id);
            }
            if (cb != null)
            {
                cb(res, id);
            }
        });
    }

    private static bool isLoading(uint allid)
    {
        if (s_loadingCloud != Singleton<AmazonCloud>.instance)
        {
            s_loading.Clear();
            s_loadingCloud = Singleton<AmazonCloud>.instance;
        }
        return s_loading.Contains(allid);
    }

    public static void SetDirty(uint allid)
    {
        if (allid != 0)
        {
            s_dirty.Add(allid);
        }
    }

    public static bool checkRight(AllianceData alliance, uint playerId, AllianceData.Role role)
    {
        AllianceData.AllianceMember member = alliance == null ? null : alliance.get_member(playerId);
        return member != null && member.Role >= role;
    }

    /// <summary>
    /// Whether the player may join the alliance now, may ask to, or why not.
    /// </summary>
    public static eCanJoin CanJoin(AllianceData alliance)
    {
        uint me = CWPlayer.m_playerid;
        if (alliance.get_member(me) != null)
        {
            return eCanJoin.AlreadyMember;
        }
        if (AllianceData.get_members(alliance.bans).Any(b => b.awsid == me))
        {
            return eCanJoin.YouAreBanned;
        }
        if (myAllianceId != 0)
        {
            return eCanJoin.AlreadyInAnAlliance;
        }
        if (alliance.mems.Count >= alliance.maxmembercount)
        {
            return eCanJoin.AllianceFull;
        }
        CWPlayer player = CWPlayer.instance;
        if (player.getSpecialBuildingLevel(Building.eSpecialBuildingType.Hq) < Singleton<GameData>.instance.m_allianceMisc.MinimumHQLevelToJoinAFaction)
        {
            return eCanJoin.HqLevelTooLow;
        }
        // An Alterian or Terran alliance takes only players of that race; Mixed and Any take both.
        if (player.m_playerProfile != null && (alliance.Faction == AllianceLogo.RaceType.Alterian || alliance.Faction == AllianceLogo.RaceType.Terran) && (byte)alliance.Faction != player.m_playerProfile.race)
        {
            return eCanJoin.WrongFaction;
        }
        if (player.m_playerProfile != null && player.m_playerProfile.medals < alliance.minmedals)
        {
            return eCanJoin.NotEnoughMedals;
        }
        // An invite opens any alliance, and so does an empty one: nobody there could answer a request.
        if (alliance.mems.Count == 0 || AllianceData.get_members(alliance.invites).Any(i => i.awsid == me))
        {
            return eCanJoin.CanJoin;
        }
        switch (alliance.joinType)
        {
            case AllianceData.JoinType.Open:
                return eCanJoin.CanJoin;
            case AllianceData.JoinType.Request:
                uint expire = Singleton<GameData>.instance.m_allianceMisc.getRequestExpireDate();
                return AllianceData.get_members(alliance.requests).Any(r => r.awsid == me && r.ts >= expire) ? eCanJoin.RequestAlreadySent : eCanJoin.CanSendRequest;
            default:
                return eCanJoin.InviteOnly;
        }
    }

    public static ResourcebaseFixer.AllianceDataCache FindInCacheByLeaderId(List<ResourcebaseFixer.AllianceDataCache> cache, string leaderId)
    {
        if (cache == null || string.IsNullOrEmpty(leaderId))
        {
            return null;
        }
        return cache.Find(a => a.leaderpfid == leaderId);
    }

    /// <summary>
    /// Handler of "Alliance state refresh required" (data: the alliance id, else the player's) and
    /// "Player's alliance state refresh required" (the player's alliance id is read again from the
    /// profile row, which others change on accept or banish, then that alliance).
    /// </summary>
    public static void reloadAllianceOrPlayerState(IMessage message)
    {
        if (message != null && message.type == c_playerRefreshRequired)
        {
            reloadPlayerState();
            return;
        }
        uint allid = message != null && message.data is uint ? (uint)message.data : myAllianceId;
        if (allid == 0)
        {
            return;
        }
        SetDirty(allid);
        loadAlliance(allid, (res, id) =>
        {
            if (res.Exception != null)
            {
                return;
            }
            // The player's own alliance no longer lists the player: the profile says where the
            // player is now.
            if (id == myAllianceId && (res.Result == null || res.Result.get_member(CWPlayer.m_playerid) == null))
            {
                reloadPlayerState();
                return;
            }
            sendRefreshFinished(id);
        });
    }

    private static void reloadPlayerState()
    {
        if (CWPlayer.m_playerid == 0)
        {
            return;
        }
        Singleton<AmazonCloud>.instance.loadAsync<PlayerProfileTable, uint>(CWPlayer.m_playerid, (res, rid) =>
        {
            if (!res.isValid() || !PrefabSingleton<CWPlayer>.isCreated())
            {
                return;
            }
            uint allid = res.Result.allid;
            CWPlayer.instance.m_allianceId = allid;
            if (allid == 0)
            {
                MessageDispatcher.sendMessage(c_playerRefreshFinished);
                return;
            }
            loadAlliance(allid, (res2, id) =>
            {
                if (res2.Exception != null)
                {
                    return;
                }
                // Membership is the alliance's list: a profile still naming an alliance that no
                // longer lists the player (banished while a save was under way) is cleared.
                if (res2.Result == null || res2.Result.get_member(CWPlayer.m_playerid) == null)
                {
                    CWPlayer.instance.m_allianceId = 0;
                    setPlayerAlliance(CWPlayer.m_playerid, id, 0, (done, pfid) => { });
                    MessageDispatcher.sendMessage(c_playerRefreshFinished);
                    return;
                }
                sendRefreshFinished(id);
            });
        });
    }

    private static void sendRefreshFinished(uint allid)
    {
        MessageDispatcher.sendMessage(new Message { type = c_allianceRefreshFinished, data = allid });
        if (allid == myAllianceId)
        {
            MessageDispatcher.sendMessage(c_playerRefreshFinished);
        }
    }

    /// <summary>
    /// The weekly alliance leaderboard (a statistic of the leaders' accounts): count entries around
    /// the given leader, or the top count without one; cb gets the entries and the alliances led by
    /// their players (both empty if the leaderboard could not be read).
    /// </summary>
    public static void getAllianceLeaderboard(string leaderPfId, string statName, int count, Action<List<PlayerLeaderboardEntry>, List<AllianceData>> cb)
    {
        if (count <= 0)
        {
            cb(new List<PlayerLeaderboardEntry>(), new List<AllianceData>());
            return;
        }
        Action<List<PlayerLeaderboardEntry>> withEntries = players =>
        {
            if (players == null)
            {
                players = new List<PlayerLeaderboardEntry>();
            }
            ResourcebaseFixer.LoadAllianceCache(cache =>
            {
                var alliances = new List<AllianceData>();
                List<uint> ids = players.Select(p => FindInCacheByLeaderId(cache, p.PlayFabId)).Where(a => a != null).Select(a => a.allid).Distinct().ToList();
                int pending = ids.Count;
                if (pending == 0)
                {
                    cb(players, alliances);
                    return;
                }
                foreach (uint allid in ids)
                {
                    loadAlliance(allid, (res, id) =>
                    {
                        if (res.isValid())
                        {
                            alliances.Add(res.Result);
                        }
                        if (--pending == 0)
                        {
                            cb(players, alliances);
                        }
                    });
                }
            });
        };
        if (!string.IsNullOrEmpty(leaderPfId))
        {
            Singleton<CWPlayFab>.instance.GetLeaderboardAroundPlayer(leaderPfId, statName, count, withEntries);
        }
        else
        {
            PlayfabCall.GetLeaderboard(new GetLeaderboardRequest { StatisticName = statName, StartPosition = 0, MaxResultsCount = count },
                result => withEntries(result.Leaderboard), error => withEntries(null));
        }
    }

    /// <summary>
    /// Moves a player between alliances in the player's profile row: sets allid to newAllid only
    /// while it is still expectedAllid (0: in none). cb gets whether it was done and the player's
    /// PlayFab id.
    /// </summary>
    public static void setPlayerAlliance(uint playerId, uint expectedAllid, uint newAllid, Action<bool, string> cb)
    {
        var request = new UpdateItemRequest
        {
            TableName = "profile",
            Key = new Dictionary<string, AttributeValue> { { "playerid", new AttributeValue { N = playerId.ToString() } } },
            UpdateExpression = "SET allid = :new",
            ConditionExpression = expectedAllid == 0
                ? "attribute_exists(playerid) AND (attribute_not_exists(allid) OR allid = :old)"
                : "attribute_exists(playerid) AND allid = :old",
            ExpressionAttributeValues = new Dictionary<string, AttributeValue>
            {
                { ":new", new AttributeValue { N = newAllid.ToString() } },
                { ":old", new AttributeValue { N = expectedAllid.ToString() } },
            },
            ReturnValues = ReturnValue.ALL_NEW,
        };
        Singleton<AmazonCloud>.instance.updateItem(request, res =>
        {
            AttributeValue pfid = null;
            bool done = res.Exception == null && res.Response != null;
            if (done && res.Response.Attributes != null)
            {
                res.Response.Attributes.TryGetValue("pfid", out pfid);
            }
            cb(done, pfid != null ? pfid.S : null);
        });
    }
}
