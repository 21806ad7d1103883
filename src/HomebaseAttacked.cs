using System.IO;

/// <summary>
/// An attack on a home base, kept in both players' event queues: attack is true in the
/// attacker's copy. The battle's replay is stored under the attacker's id and the attack time.
/// The raid's cost travels separately as an AttackedInfoUpload (attackInfo).
/// </summary>
public class HomebaseAttacked : EventBase
{
	public bool attack;
	public uint attackerID;
	public uint opponentID;
	public string opponentName = string.Empty;

	public AttackedInfoUpload attackInfo;

	public HomebaseAttacked() { offlineEventType = eOfflineEventTypes.HomebaseAttacked; }

	public override ushort getActualVersion()
	{
		return 4;
	}

	public override void serialize(BinaryWriter bw)
	{
		base.serialize(bw);
		bw.Write(attack);
		bw.Write(attackerID);
		bw.Write(opponentID);
		bw.Write(opponentName ?? string.Empty);
	}

	public override void deserialize(BinaryReader br)
	{
		base.deserialize(br);
		attack = br.ReadBoolean();
		attackerID = br.ReadUInt32();
		opponentID = br.ReadUInt32();
		opponentName = br.ReadString();
	}

	/// <summary>
	/// The defender's copy of a home base raid charges the raid's cost to the player's stock and
	/// medals.
	/// </summary>
	public override void process()
	{
		base.process();
		if (offlineEventType == eOfflineEventTypes.HomebaseAttacked && !attack)
		{
			if (attackInfo == null)
			{
				attackInfo = new AttackedInfoUpload { timestamp = timestamp, slotId = slotId };
			}
			LootController.HomebaseRaided(this);
			PrefabSingleton<CWPlayer>.instance.addMedals(-attackInfo.loot.Medal);
		}
	}
}
