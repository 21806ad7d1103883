using System;
using System.IO;
using System.Collections.Generic;
using Amazon.DynamoDBv2.DataModel;

/// <summary>
/// A player's stored profile as others see it: the "profile" row keyed by playerid. The player's
/// own row (MyPlayerProfileTable) is the same row with the private fields added.
/// </summary>
[DynamoDBTable("profile")]
public class PlayerProfileTable : IAmazonFunctions
{
	/// <summary>
	/// The weekly competitive events the player took part in, kept in the compEvs blob.
	/// </summary>
	public class CompetitiveEventInfo
	{
		public List<CompetitiveEvent> EventList = new List<CompetitiveEvent>();
		public bool RankPrizeClaimed;
	}

	public PlayerProfileTable() { }

	[DynamoDBHashKey]
	public uint playerid { get; set; }
	[DynamoDBProperty]
	public string pfid { get; set; }
	[DynamoDBProperty]
	public string name { get; set; }
	[DynamoDBProperty]
	public byte race { get; set; }
	[DynamoDBProperty]
	public uint xp { get; set; }
	[DynamoDBProperty]
	public int medals { get; set; }
	[DynamoDBProperty]
	public byte currentRank { get; set; }
	[DynamoDBProperty]
	public int attackRating { get; set; }
	[DynamoDBProperty]
	public int defenseRating { get; set; }

	[DynamoDBProperty]
	public uint allid { get; set; }
	/// <summary>
	/// Prestige points won for the alliance in the alliance event prestid.
	/// </summary>
	[DynamoDBProperty]
	public int prest { get; set; }
	[DynamoDBProperty]
	public ushort prestid { get; set; }

	// Stock and collection times, which is what a raid on the player can take.
	[DynamoDBProperty]
	public int iridium { get; set; }
	[DynamoDBProperty]
	public int carbon { get; set; }
	[DynamoDBProperty]
	public int uranium { get; set; }
	[DynamoDBProperty]
	public uint iridiumLastCollected { get; set; }
	[DynamoDBProperty]
	public uint carbonLastCollected { get; set; }
	[DynamoDBProperty]
	public uint uraniumLastCollected { get; set; }

	/// <summary>
	/// The unit on each landing pad of the home base, by pad index.
	/// </summary>
	[DynamoDBProperty]
	public List<UnitData> units { get; set; }

	[DynamoDBProperty]
	public MemoryStream compEvs { get; set; }

	/// <summary>
	/// Decodes compEvs into a new object; change it and hand it to SetCompEvList to keep the change.
	/// </summary>
	public CompetitiveEventInfo GetCompEvList()
	{
		var info = new CompetitiveEventInfo();
		if (compEvs == null || compEvs.Length == 0)
		{
			return info;
		}
		var br = new BinaryReader(new MemoryStream(compEvs.ToArray()));
		info.RankPrizeClaimed = br.ReadBoolean();
		int count = br.ReadUInt16();
		for (int i = 0; i < count; i++)
		{
			var ev = new CompetitiveEvent { eid = br.ReadUInt16(), vp = br.ReadUInt16() };
			ev.claimed = new bool[br.ReadByte()];
			for (int c = 0; c < ev.claimed.Length; c++)
			{
				ev.claimed[c] = br.ReadBoolean();
			}
			info.EventList.Add(ev);
		}
		return info;
	}

	public void SetCompEvList(CompetitiveEventInfo info)
	{
		var ms = new MemoryStream();
		var bw = new BinaryWriter(ms);
		bw.Write(info.RankPrizeClaimed);
		bw.Write((ushort)info.EventList.Count);
		foreach (CompetitiveEvent ev in info.EventList)
		{
			bw.Write(ev.eid);
			bw.Write(ev.vp);
			bool[] claimed = ev.claimed ?? new bool[0];
			bw.Write((byte)claimed.Length);
			foreach (bool c in claimed)
			{
				bw.Write(c);
			}
		}
		bw.Flush();
		compEvs = ms;
	}

	public void PreSave() { }
	public void PostLoad() { }
}
