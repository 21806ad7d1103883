using System;
using System.Collections.Generic;
using Amazon.DynamoDBv2.DataModel;

/// <summary>
/// An alliance: the "alliance" row keyed by allid (EditableAllianceData maps the part its leaders
/// edit). Members, join requests, invites and bans are lists inside the row; the leader's PlayFab id
/// (leaderpfid) names the account that carries the alliance's weekly statistics. cachedRank and
/// weeklyPrestige come from the weekly alliance leaderboard and are not stored.
/// </summary>
[Serializable]
[DynamoDBTable("alliance")]
public class AllianceData : IAmazonFunctions
{
    public enum JoinType
    {
        Open = 0,
        Request,
        InviteOnly,
    }

    /// <summary>
    /// Ordered: a role has every right of the roles below it.
    /// </summary>
    public enum Role
    {
        Member = 0,
        Officer,
        CoLeader,
        Official_Leader,
    }

    public class AllianceMember
    {
        [DynamoDBProperty]
        public uint awsid { get; set; }
        [DynamoDBProperty]
        public byte role { get; set; }

        [DynamoDBIgnore]
        public Role Role
        {
            get { return (Role)role; }
            set { role = (byte)value; }
        }
    }

    /// <summary>
    /// A join request, an invite or a ban: the player and when it was made (unix seconds).
    /// </summary>
    public class Request
    {
        [DynamoDBProperty]
        public uint awsid { get; set; }
        [DynamoDBProperty]
        public uint ts { get; set; }
    }

    [DynamoDBHashKey]
    public uint allid { get; set; }
    [DynamoDBProperty]
    public string name { get; set; }
    [DynamoDBProperty]
    public string info { get; set; }
    [DynamoDBProperty]
    public string logo { get; set; }
    [DynamoDBProperty]
    public string leaderpfid { get; set; }
    [DynamoDBProperty]
    public int minmedals { get; set; }
    [DynamoDBProperty]
    public byte jointype { get; set; }
    [DynamoDBProperty]
    public byte faction { get; set; }
    [DynamoDBProperty]
    public int maxmembercount { get; set; } = 50;

    [DynamoDBProperty]
    public List<AllianceMember> mems { get; set; } = new List<AllianceMember>();
    [DynamoDBProperty]
    public List<Request> requests { get; set; } = new List<Request>();
    [DynamoDBProperty]
    public List<Request> invites { get; set; } = new List<Request>();
    [DynamoDBProperty]
    public List<Request> bans { get; set; } = new List<Request>();

    /// <summary>
    /// Zero-based position on the weekly alliance leaderboard; -1 while unknown.
    /// </summary>
    [DynamoDBIgnore]
    public int cachedRank = -1;

    /// <summary>
    /// The weekly leaderboard value; -1 while the alliance has no entry.
    /// </summary>
    [DynamoDBIgnore]
    public int weeklyPrestige = -1;

    private int m_prestige = -1;

    public AllianceData() { }

    [DynamoDBIgnore]
    public JoinType joinType
    {
        get { return (JoinType)jointype; }
        set { jointype = (byte)value; }
    }

    [DynamoDBIgnore]
    public AllianceLogo.RaceType Faction
    {
        get { return (AllianceLogo.RaceType)faction; }
        set { faction = (byte)value; }
    }

    public virtual void PreSave() { }

    public virtual void PostLoad()
    {
        if (mems == null) mems = new List<AllianceMember>();
        if (requests == null) requests = new List<Request>();
        if (invites == null) invites = new List<Request>();
        if (bans == null) bans = new List<Request>();
    }

    public AllianceMember get_member(uint awsid)
    {
        return mems == null ? null : mems.Find(m => m.awsid == awsid);
    }

    /// <summary>
    /// A copy of one of the lists (mems, requests, invites, bans), empty for a missing one, so the
    /// caller may filter it freely.
    /// </summary>
    public static List<T> get_members<T>(IEnumerable<T> list)
    {
        return list == null ? new List<T>() : new List<T>(list);
    }

    /// <summary>
    /// The prestige the alliance has in the current alliance event: the leader's weekly statistic.
    /// It is read once and then kept, unless reload is set.
    /// </summary>
    public void getPrestige(bool reload, Action<int> cb)
    {
        if (!reload && m_prestige >= 0)
        {
            cb(m_prestige);
            return;
        }
        string leader = leaderpfid;
        if (string.IsNullOrEmpty(leader))
        {
            m_prestige = 0;
            cb(m_prestige);
            return;
        }
        string stat = "all_weekly" + CWPlayer.instance.GetCalendarEventIdAllianceStatID(0);
        Singleton<CWPlayFab>.instance.GetLeaderboardAroundPlayer(leader, stat, 1, entries =>
        {
            var entry = entries == null ? null : entries.Find(e => e.PlayFabId == leader);
            int prestige = entry != null ? entry.StatValue : 0;
            // A failed read is not kept, so the next call asks again.
            if (entries != null) m_prestige = prestige;
            cb(prestige);
        });
    }

    /// <summary>
    /// Marks the alliance for reload and sends the message (e.g. "Alliance state refresh required")
    /// with the alliance id as its data.
    /// </summary>
    public static void sendRefreshRequestMessage(uint allid, string messageType)
    {
        Alliance.SetDirty(allid);
        MessageDispatcher.sendMessage(new Message { type = messageType, data = allid });
    }
}
