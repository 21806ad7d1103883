/*
 * Battle commands that can be replayed, each serialised to a compact binary form. Save writes a
 * leading GameCommand byte that Load does not read back. A reader must consume that byte, for
 * instance to pick the type through Create, before calling Load on the result. ApplyCommand
 * forwards the stored data to BattleController.
 */
using UnityEngine;
using System.IO;

[System.Serializable]
public abstract class GameCommandData
{
	public int m_frame = 0;

	public abstract void ApplyCommand();
	public abstract void Save(BinaryWriter writer);
	public abstract void Load(BinaryReader reader);

	/// <summary>
	/// Returns null for any index that is not one of the three listed commands.
	/// </summary>
	public static GameCommandData Create(int typeindex)
	{
		switch((GameCommand)typeindex)
		{
		case GameCommand.DeployTroop:
			return new DeployTroopCommandData();
		case GameCommand.DeployWeaponry:
			return new DeployWeaponryCommandData();
		case GameCommand.EndBattle:
			return new EndBattleCommandData();
		}
		return null;
	}

}

[System.Serializable]
public class DeployWeaponryCommandData : GameCommandData
{
	public string weaponryname;
	public int weaponrylevel;
	public int weaponryIdx = -1;
	public float groundPosX;
	public float groundPosY;
	public Vector3 startPos;

	public DeployWeaponryCommandData() {  } // needed for serialization
	public DeployWeaponryCommandData(int _weaponryIdx, Vector2 _groundPos, Vector3 _startPos) 
	{
		Weaponry wp = PrefabSingleton<CWPlayer>.instance.getAvailableWeaponryPrefab(_weaponryIdx);
		UnitTypeDescriptor utd = PrefabSingleton<CWPlayer>.instance.getUnitTypeDescriptor(wp.typeName);
		weaponryname = wp.typeName;
		weaponrylevel = utd.m_level;
		weaponryIdx = _weaponryIdx;
		groundPosX = _groundPos.x;
		groundPosY = _groundPos.y;
		startPos = _startPos;
	}
	public override void Save(BinaryWriter writer)
	{
		writer.Write((byte)GameCommand.DeployWeaponry);
		writer.Write(weaponryname);
		// The level is written as one byte, so values above 255 wrap (300 is stored as 44).
		// m_frame is not written by any Save here.
		writer.Write((byte)weaponrylevel);
		writer.Write(groundPosX);
		writer.Write(groundPosY);
		writer.Write(startPos.x); writer.Write(startPos.y); writer.Write(startPos.z);
	}
	public override void Load(BinaryReader reader)
	{
		weaponryname = reader.ReadString();
		// The index is not stored. It is looked up again by weaponry name, so loading depends on
		// the current player's weaponry list.
		weaponryIdx = PrefabSingleton<CWPlayer>.instance.getWeaponryIdx(weaponryname);
		weaponrylevel = reader.ReadByte();
		groundPosX = reader.ReadSingle();
		groundPosY = reader.ReadSingle();
		startPos.x = reader.ReadSingle();
		startPos.y = reader.ReadSingle();
		startPos.z = reader.ReadSingle();
	}
	public override void ApplyCommand()
	{
		PrefabSingleton<BattleController>.instance.deployWeaponry(weaponryIdx, weaponrylevel, new Vector2(groundPosX, groundPosY), startPos);
		Debug.Log("Command: Deploy weaponry"); 
	}
}

[System.Serializable]
public class DeployTroopCommandData : GameCommandData
{
	public int troopIdx = -1;
	public float groundPosX;
	public float groundPosY;

	public DeployTroopCommandData() { /* needed for serialization*/ }
	public DeployTroopCommandData(int _troopIdx, Vector2 _groundPos) 
	{
		troopIdx = _troopIdx;
		groundPosX = _groundPos.x;
		groundPosY = _groundPos.y;
	}

	public override void Save(BinaryWriter writer)
	{
		writer.Write((byte)GameCommand.DeployTroop);
		// Written as one byte, so indices outside 0–255 wrap.
		writer.Write((byte)troopIdx);
		writer.Write(groundPosX);
		writer.Write(groundPosY);
	}
	public override void Load(BinaryReader reader)
	{
		troopIdx = reader.ReadByte();
		groundPosX = reader.ReadSingle();
		groundPosY = reader.ReadSingle();
	}

	public override void ApplyCommand()
	{
		// The message is logged only when deployTroop reports success.
		if (PrefabSingleton<BattleController>.instance.deployTroop(troopIdx, new Vector2(groundPosX, groundPosY)))
			Debug.Log("Command: Deploy troop");

	}
}


[System.Serializable]
public class EndBattleCommandData : GameCommandData
{
	public EndBattleCommandData() { }
	public override void ApplyCommand()
	{
		PrefabSingleton<BattleController>.instance.startRetreat();
		Debug.Log("Command: End battle"); 
	}

	public override void Save(BinaryWriter writer)
	{
		writer.Write((byte)GameCommand.EndBattle);
	}
	/// <summary>
	/// Only the type byte is written, so there is nothing left to read.
	/// </summary>
	public override void Load(BinaryReader reader)
	{
	}
}
