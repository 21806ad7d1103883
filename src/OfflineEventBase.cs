/*
 * Defines the binary records for events queued while a player is offline, plus plain data types
 * for buildings and nature objects. Each record writes a header made of a marked version word and
 * a timestamp. Subclasses call the base first and then append their own fields, so a reader must
 * replay the same order. EventBase puts a type byte in front of that header, and its deserialize
 * does not read that byte back, so whoever decodes a blob must consume it first to pick the
 * subclass. Processing hands decoded events to the CWPlayer singleton, which also receives
 * re-uploads when an attack upload's flags change.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using Amazon.DynamoDBv2.DataModel;

public abstract class MessageBase
{
	public uint timestamp;
	public MemoryStream memStream;

	public ushort version = 0;

	public bool delete = false;

	//////////////////////////////
	// Required to be overloaded
	//////////////////////////////
	public abstract string tableName {get ;}
	public abstract string tableItemName {get ;}

	//////////////////////////////
	// Optionally overloadable
	//////////////////////////////
	public virtual short getMinimalVersion() {return 0;}
	public virtual ushort getActualVersion() {return 0;}
	public virtual void process()
	{ PSLog.Log(PSLog.FileFlag.Game, PSLog.Level.Normal, "Processing MessageBase"); }

	/// <summary>
	/// Reads the header in one of two layouts. A first word with all top 16 bits set, such as
	/// 0xFFFF0002, gives version 2, and the timestamp is in the next word. Any other first word is
	/// itself the timestamp from the older layout, and version stays 1.
	/// </summary>
	public virtual void deserialize(BinaryReader br)
	{
		version = 1;
		var v1 = br.ReadUInt32();
		if((v1 & 0xFFFF0000) == 0xFFFF0000) // New format, we have read the version
		{
			version = (ushort)(v1 & 0x0000FFFF);
			timestamp = br.ReadUInt32();
		}
		else // Old 
		{
			timestamp = v1; // This is timestamp
		}
	}

	/// <summary>
	/// The version is refreshed from getActualVersion on every write, so a subclass that does not
	/// override it writes 0xFFFF0000, which reads back as version 0.
	/// </summary>
	public virtual void serialize(BinaryWriter bw)
	{
		version = getActualVersion();
		bw.Write(0xFFFF0000 | (uint)version);
		bw.Write(timestamp);
	}
}

public abstract class EventBase : MessageBase
{
	public eOfflineEventTypes offlineEventType;
	public int slotId = -1;

	//////////////////////////////
	// Required to be overloaded
	//////////////////////////////
	public override string tableName    {get {return "events";} }
	public override string tableItemName {get {return "events";} }
	
	//////////////////////////////
	// Optionally overloadable
	//////////////////////////////
	public override void process()
	{ PSLog.Log(PSLog.FileFlag.Game, PSLog.Level.Normal, "Processing offline event of type {0}", offlineEventType.ToString()); }
	public virtual void alreadyProcessed (List<EventBase> deb) {}

	/// <summary>
	/// The type byte goes ahead of the version and timestamp, while the inherited deserialize
	/// starts straight at the version word.
	/// </summary>
	public override void serialize(BinaryWriter bw)
	{
		bw.Write((byte)offlineEventType);
		base.serialize(bw);
	}

	public void Upload()
	{
		PrefabSingleton<CWPlayer>.instance.UploadEventInfo(this);
	}
}

public class NullEvent : EventBase {
	public NullEvent() { offlineEventType = eOfflineEventTypes.NoEvent; }
}

public class UnitsDeployedAndCasualties {
	public int UnitType;
	public ushort UnitDeployed;
	public ushort UnitDied;
	public byte UnitLevel;
	
	public void deserialize(BinaryReader br) {
		UnitType = br.ReadInt32();
		UnitDeployed = br.ReadUInt16();
		UnitDied = br.ReadUInt16();
		UnitLevel = br.ReadByte();
	}

	public void serialize(BinaryWriter bw) {
		bw.Write(UnitType);
    	bw.Write(UnitDeployed);
		bw.Write(UnitDied);
		bw.Write(UnitLevel);
	}
}

public class AttackedInfoUpload : EventBase
{
	// Set a flag with setFlag(flags flag) to reissue the upload
	[Flags]
	public enum Flags : byte {
		RewardCollected = 1,
		AdUsedToDoubleLoot = 2
	}

	public Loot loot;
	protected Flags _flags;

	public AttackedInfoUpload() {
		 offlineEventType = eOfflineEventTypes.AttackedInfoUpload;
		 loot = new Loot();
	}

	/// <summary>
	/// Only a real change triggers Upload, so setting a flag that is already set, or clearing one
	/// that is already clear, sends nothing.
	/// </summary>
	protected Flags flags {
		get { return _flags; } 
		set {
			if (value != _flags) {
				_flags = value;
				Upload();
			}
		}
	}

	/// <summary>
	/// Returns true when any bit of the given mask is set, so a combined mask needs just one of its
	/// flags.
	/// </summary>
	public bool isFlagSet( Flags flag ) { return (_flags & flag) > 0; }
	public void setFlag( Flags flag ) { flags = (flags | flag); }
	public void clearFlag( Flags flag ) { flags = (flags & ~flag); }

	public override ushort getActualVersion()
	{
		return 2;
	}

	public override string ToString() {
		return string.Format ("AIU C {0} I {1} U {2} M {3}, flags {4}", 
		                      loot.Carbon, loot.Iridium, loot.Uranium, loot.Medal, flags);
	}
	
	public override void serialize(BinaryWriter bw)
	{
		base.serialize (bw);

		bw.Write((byte)_flags);
		bw.Write(loot.Carbon);
		bw.Write(loot.Iridium);
		bw.Write(loot.getUranium());
		bw.Write(loot.Medal);
	}

	/// <summary>
	/// Assigns _flags directly rather than through the property, so loading a record never triggers
	/// an upload.
	/// </summary>
	public override void deserialize(BinaryReader br)
	{
		base.deserialize (br);

		_flags = (Flags)br.ReadByte();
		loot = new Loot {
			Carbon = br.ReadInt32(),
			Iridium = br.ReadInt32(),
			Uranium = br.ReadInt32()
		};
		// Medals are stored only from version 2 on; for older records this reader leaves Medal
		// untouched.
		if(version >= 2) // we may not have read the medals in

		{ loot.Medal = br.ReadByte(); }
	}

	
}

public class ResourceBaseAttacked : HomebaseAttacked
{
	public short planetID;
	public string opponentPlayfabId;

	public ResourceBaseAttacked() { offlineEventType = eOfflineEventTypes.ResourcebaseAttacked; }

	/// <summary>
	/// A null opponentPlayfabId is written as an empty string, because BinaryWriter.Write(string)
	/// rejects null. The planet ID and opponent ID follow the fields written by HomebaseAttacked.
	/// </summary>
	public override void serialize(BinaryWriter bw) {
		base.serialize(bw);
		bw.Write(planetID);
		bw.Write(opponentPlayfabId ?? string.Empty);
	}

	public override void deserialize(BinaryReader br) {
		base.deserialize(br);
		planetID = br.ReadInt16();

		// Records below version 4 do not carry the opponent ID, so after reading one it stays
		// null.
		if(version >= 4)
		{ opponentPlayfabId = br.ReadString(); }
	}
	
	public override void process()
	{
		base.process();
		PrefabSingleton<CWPlayer>.instance.OnResourcebaseAttacked( this );
	}

}

public class ColonyLost : EventBase {
	public short planetID;
	/// <summary>
	/// Starts empty rather than null so serialize can write it before any name is assigned.
	/// </summary>
	public string playerName = string.Empty;
	
	public ColonyLost() {
		offlineEventType = eOfflineEventTypes.ColonyLost;
	}
	
	public override void serialize(BinaryWriter bw) {
		base.serialize (bw);
		bw.Write(planetID);
		bw.Write(playerName);
	}
	public override void deserialize(BinaryReader br) {
		base.deserialize (br);
		planetID = br.ReadInt16();
		playerName = br.ReadString();
	}

	public override void process()
	{
		base.process();
		PrefabSingleton<CWPlayer>.instance.OnColonyLost( this );
	}
}

public class HomebaseScouted : EventBase {
	public uint opponentID;
	
	public HomebaseScouted() {
		offlineEventType = eOfflineEventTypes.HomebaseScouted;
	}
	
	public override void serialize(BinaryWriter bw) {
		base.serialize (bw);
		bw.Write(opponentID);
	}
	public override void deserialize(BinaryReader br) {
		base.deserialize (br);
		opponentID = br.ReadUInt32();
	}
}

[System.Serializable]
	public class BuildingData {
	public uint buildingId { get; set; }
	public byte level { get; set; }
	public short xpos { get; set; }
	public short ypos { get; set; }
	public uint resourceCollectedAt { get; set; }
}

/// <summary>
/// Unlike BuildingData, its properties carry DynamoDB attributes for the object persistence model
/// to map.
/// </summary>
[System.Serializable]
public class NatureData {
	[DynamoDBProperty]
	public UInt32 buildingId { get; set; }
	[DynamoDBProperty]
	public Int16 xpos { get; set; }
	[DynamoDBProperty]
	public Int16 ypos { get; set; }
	[DynamoDBProperty]
	public byte level { get; set; }
}
