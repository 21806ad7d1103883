/*
 * Holds what is needed to replay a battle and converts it to and from a binary stream. The data
 * covers the starting buildings, troops and terrain, one frame rate per step, the commands stamped
 * with their step, the unit paths per step and the booster values. Save writes a version and
 * player id, then buildings, troops, frame rates, commands, paths and boosters in that order. Load
 * reads them back in the same order after Clear, so the two sides must change together. Both
 * return their writer or reader positioned at the end, so callers can append or read more.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;

[System.Serializable]
public class ReplayData
{
  #region Constants ///////////////////////////////////////////////////////

	/// <summary>
	/// Written at the start of every saved replay.
	/// </summary>
	const short version = 4;

	#endregion ///////////////////////////////////////////////////////

  #region Structs ///////////////////////////////////////////////////////

	[System.Serializable]
	public struct sBuildingData
	{
		public string PrefabName;
		public float PosX;
		public float PosY;
		public int Level;
	}
	[System.Serializable]
	public struct sTroopData
	{
		public string m_unitType;
		public int m_unitCount;
		public int m_level;
	}

	/// <summary>
	/// Paths recorded in one step: m_paths[i] holds flattened x, y pairs for the unit at
	/// m_unitindices[i], so the two lists keep the same length.
	/// </summary>
	[System.Serializable]
	public class PathFrameData
	{
		public int frameCounter;
		public List<float[]> m_paths = new List<float[]>();
		public List<byte> m_unitindices = new List<byte>();

		public PathFrameData ()
		{
		}

		/// <summary>
		/// Copies the lists but not the float arrays inside them; each AddPath creates a new array,
		/// and nothing here changes one afterwards.
		/// </summary>
		public PathFrameData (PathFrameData other)
		{
			frameCounter = other.frameCounter;
			m_paths = new List<float[]>(other.m_paths);
			m_unitindices = new List<byte>(other.m_unitindices);
		}
		
		/// <summary>
		/// The index is stored as a byte, so it must stay within 0 to 255; a path of n points
		/// becomes 2n floats.
		/// </summary>
		public void AddPath(Vector2[] path, int unitindex)
		{
			float[] path2 = new float[2*path.Length];
			for (int ix = 0; ix < path.Length; ix++)
			{
				path2[2*ix] = path[ix].x;
				path2[2*ix+1] = path[ix].y;
			}
			
			m_paths.Add(path2);		
			m_unitindices.Add((byte) unitindex);
		}
	}

	#endregion //////////////////////////////////////////////////////

  #region Variables ///////////////////////////////////////////////////////

	/// <summary>
	/// Player id read from a loaded replay; LoadBuildings compares it with the current player's id.
	/// </summary>
	public uint pid;

	public float replayTime;

	public List<PathFrameData> m_pathData = new List<PathFrameData>();

	public List<sBuildingData> m_buildingData = new List<sBuildingData>();

	/// <summary>
	/// Id of the building whose under-construction index is 1, or -1 when there is none; the next
	/// field does the same for index 2.
	/// </summary>
	public short m_buildingUnderConstruction = -1;
	
	public short m_buildingUnderConstruction2 = -1;

	public List<sTroopData> m_troopData = new List<sTroopData>();

	public List<GameCommandData> m_commandData = new List<GameCommandData>();

	/// <summary>
	/// One rate per recorded step, written by AddDeltaTime; 0 marks a zero-length step.
	/// </summary>
	public List<byte> m_FPS = new List<byte>();
	
	public ulong m_randomSeed = 1;

	public string m_terrainPrefabName = string.Empty;

	public float[] m_boosters = new float[Enum.GetNames(typeof(BoosterType)).Length];

	#endregion ///////////////////////////////////////////////////////

	/// <summary>
	/// pid and replayTime are left unchanged here; Load sets both afterwards.
	/// </summary>
	public void Clear()
	{
		m_pathData.Clear ();
		m_buildingData.Clear ();
		m_troopData.Clear ();
		m_commandData.Clear ();
		m_FPS.Clear ();
		m_randomSeed = 1;
		m_terrainPrefabName = string.Empty;
		m_buildingUnderConstruction = -1;
		m_buildingUnderConstruction2 = -1;
	}
	
	public void CollectBuildings()
	{
		m_buildingData.Clear ();
		foreach (Building building in BasicSingleton<Playfield>.instance.buildings) {
			sBuildingData bdata = new sBuildingData ();
			bdata.PrefabName = building.name;
			// Unity adds a "(Clone)" suffix to the names of instantiated objects, and it is cut so
			// the prefab's name is stored; ix > 0 leaves a name that starts with the suffix
			// unchanged.
			int ix = bdata.PrefabName.IndexOf ("(Clone)");
			if (ix > 0)
				bdata.PrefabName = bdata.PrefabName.Remove (ix);
			// The ground plane is x and z, so world z is stored as PosY.
			bdata.PosX = building.transform.position.x;
			bdata.PosY = building.transform.position.z;
			bdata.Level = building.m_level;
			m_buildingData.Add (bdata);

			// If several buildings share an index, the last one in the list wins.
			if (building.underConstructionIndex == 1){
				m_buildingUnderConstruction = building.buildingId;
			}
			else if (building.underConstructionIndex == 2){
				m_buildingUnderConstruction2 = building.buildingId;
			}
		}
	}
	
	public void CollectTroops()
	{
		m_troopData.Clear ();
		PrefabSingleton<CWPlayer>.instance.getBattleTroopsAndWeaponries ();
		for (int ixt = 0; ixt < PrefabSingleton<CWPlayer>.instance.nAvailableTroops(); ixt++)
		{
			Troop troop = PrefabSingleton<CWPlayer>.instance.getAvailableTroop(ixt);
			sTroopData tdata = new sTroopData();
			tdata.m_unitType = troop.m_unitType;
			tdata.m_unitCount = troop.m_unitCount;
			tdata.m_level = troop.m_level;
			m_troopData.Add(tdata);
		}
	}

	public void SetTerrain()
	{
		m_terrainPrefabName = Singleton<PlayfieldDataController>.instance.playfieldData.m_playfieldSaveLoadData.m_terrainPrefabName;
	}

	public void AddCommand(GameCommandData gcd)
	{
		m_commandData.Add (gcd);
	}

	/// <summary>
	/// Stores the frame rate as a byte. For example, dt = 0.02 gives 50, and the returned delta is
	/// 0.02. A dt below 0.016 is clamped to 60, so the returned delta is 1/60. A very large dt
	/// is clamped to 1, so the returned delta is 1.
	/// </summary>
	public float AddDeltaTime(float dt)
	{
		// A zero or negative dt is stored as 0 and returns 0, which replay mode turns back into a
		// zero step.
		if (dt <= Mathf.Epsilon) {
			m_FPS.Add ((byte)0);
			return 0f;
		}
		
		byte val = 0;
		// The byte cast truncates: dt = 0.016 gives 62.5, stored as 62, and dt = 0.021 gives 47.
		// Rates here never exceed 62, so the cast does not wrap.
		if (dt >= 0.016)
			val = (byte)Mathf.Max(1f, 1.0f / dt);
		else
			val = 60;
		
		m_FPS.Add (val);
		
		return 1f / val;
	}

	/// <summary>
	/// Layout: terrain name, a ushort building count, then per building a byte level, two floats
	/// and the prefab name, then both under-construction ids as shorts. Levels must stay within 0
	/// to 255 to survive the cast.
	/// </summary>
	private void SaveBuildings(BinaryWriter writer)
	{
		writer.Write (m_terrainPrefabName);
		writer.Write ((ushort)m_buildingData.Count);
		foreach (sBuildingData b in m_buildingData) {
			writer.Write ((byte)b.Level);
			writer.Write (b.PosX);
			writer.Write (b.PosY);
			writer.Write (b.PrefabName);
		}

		writer.Write (m_buildingUnderConstruction);
		writer.Write (m_buildingUnderConstruction2);
	}

	/// <summary>
	/// Writes the static booster array with no count, so Load reads as many values as that array
	/// holds, and both sides need the same length.
	/// </summary>
	private void SaveBoosters(BinaryWriter writer)
	{
		float[] values = BattleController.m_boosters;
		for (int ix = 0; ix < values.Length; ix++) 
		{
			writer.Write(values[ix]);		
		}
	}
	
	/// <summary>
	/// The unit count is written as a byte and the level as a signed byte that LoadTroops reads
	/// back unsigned, so counts round-trip within 0 to 255 and levels within 0 to 127.
	/// </summary>
	private void SaveTroops(BinaryWriter writer)
	{
		writer.Write ((ushort)m_troopData.Count);
		foreach (sTroopData b in m_troopData) {
			writer.Write ((byte)b.m_unitCount);
			writer.Write ((sbyte)b.m_level);
			writer.Write (b.m_unitType);
		}
	}
	
	/// <summary>
	/// BinaryWriter.Write(byte[]) adds no length prefix, so the count is written first for LoadFPS.
	/// </summary>
	private void SaveFPS(BinaryWriter writer)
	{
		writer.Write ((ushort)m_FPS.Count);
		writer.Write (m_FPS.ToArray());
	}

	/// <summary>
	/// LoadCommands reads a type byte after the frame and passes it to GameCommandData.Create, so
	/// each command's Save must begin with that byte. Frames are written as ushort, so only steps
	/// up to 65535 round-trip.
	/// </summary>
	private void SaveCommands(BinaryWriter writer)
	{
		writer.Write ((ushort)m_commandData.Count);
		foreach (GameCommandData gcd in m_commandData) {
			writer.Write ((ushort)gcd.m_frame);
			gcd.Save (writer);
		}
	}

	/// <summary>
	/// For each step: a ushort step, a ushort path count, and each path as a byte float count
	/// followed by its floats. Then come the unit indices as raw bytes with no count, and LoadPaths
	/// reads as many indices as there are paths. A path's float count must fit in a byte.
	/// </summary>
	private void SavePaths(BinaryWriter writer)
	{
		writer.Write ((ushort) m_pathData.Count);
		Debug.Log ("pathdata count="	+ m_pathData.Count);
		for (int ixp = 0; ixp < m_pathData.Count; ixp++)
		{
			Debug.Log("pathdata #" + ixp);
			Debug.Log("framecounter="	+ m_pathData[ixp].frameCounter);
			Debug.Log("pathcount="		+ m_pathData[ixp].m_paths.Count);
			writer.Write((ushort)m_pathData[ixp].frameCounter);
			writer.Write((ushort)m_pathData[ixp].m_paths.Count);
			
			for (int ixx = 0; ixx < m_pathData[ixp].m_paths.Count; ixx++)
			{
				Debug.Log("path #" + ixp + " length=" + m_pathData[ixp].m_paths[ixx].Length);
				writer.Write((byte) m_pathData[ixp].m_paths[ixx].Length);
				for (int ixy = 0; ixy < m_pathData[ixp].m_paths[ixx].Length; ixy++)
				{
					writer.Write(m_pathData[ixp].m_paths[ixx][ixy]);
				}
			}
			
			Debug.Log ("unitindex count=" + m_pathData[ixp].m_unitindices.Count);
			writer.Write (m_pathData[ixp].m_unitindices.ToArray());
		}
	}

	#region Save
	/// <summary>
	/// Writes from the stream's current position, while Load seeks to the start before reading.
	/// </summary>
	public BinaryWriter Save(MemoryStream stream, string filename)
	{
		BinaryWriter writer = new BinaryWriter (stream);
		writer.Write (version);
    writer.Write (CWPlayer.m_playerid);
		
		SaveBuildings (writer);
		
		SaveTroops (writer);
		
		SaveFPS (writer);

    SaveCommands(writer);
    
    SavePaths(writer);

		SaveBoosters (writer);

		return writer;
	}
	#endregion

	private void LoadBuildings(BinaryReader reader)
	{
		m_terrainPrefabName = reader.ReadString ();

		// For a replay recorded by another player whose terrain name lacks "_npc_", the terrain is
		// replaced by one of two prefabs, chosen by whether the current player's race value is 0.
		if (pid != CWPlayer.m_playerid && !m_terrainPrefabName.Contains ("_npc_")) {
			m_terrainPrefabName = PrefabSingleton<CWPlayer>.instance.m_playerProfile.race == 0 ? "PlayfieldPrefabIce" : "PlayfieldPrefabMars";
		}

		ushort num = reader.ReadUInt16 ();
		for (int ix = 0; ix < num; ix++) {
			byte level = reader.ReadByte ();
			float px = reader.ReadSingle ();
			float py = reader.ReadSingle ();
			string prefab = reader.ReadString ();
			
			sBuildingData b = new sBuildingData ();
			b.Level = level;
			b.PosX = px;
			b.PosY = py;
			b.PrefabName = prefab;
			m_buildingData.Add (b);
		}

		m_buildingUnderConstruction = reader.ReadInt16 ();
		m_buildingUnderConstruction2 = reader.ReadInt16 ();
	}

	private void loadBoosters(BinaryReader reader)
	{
		float[] values = BattleController.m_boosters;
		for (int ix = 0; ix < values.Length; ix++) 
		{
			values[ix] = reader.ReadSingle();
		}
	}

	private void LoadTroops(BinaryReader reader)
	{
		ushort num = reader.ReadUInt16();
		for (int ix = 0; ix < num; ix++)
		{
			byte count = reader.ReadByte();
			byte level = reader.ReadByte();
			string unittype = reader.ReadString();
			
			sTroopData t = new sTroopData();
			t.m_unitCount = count;
			t.m_unitType = unittype;
			t.m_level = level;
			m_troopData.Add(t);
		}
	}

	/// <summary>
	/// replayTime is the sum of the stored step lengths: [50, 50, 0] gives 0.02 + 0.02 + 0 = 0.04
	/// s.
	/// </summary>
	private void LoadFPS(BinaryReader reader)
	{
		ushort num = reader.ReadUInt16 ();
		byte[] list = reader.ReadBytes (num);
		m_FPS = new List<byte> (list);
		replayTime = 0;
		foreach (byte b in m_FPS)
			replayTime += b != 0 ? 1f / b : 0;
	}

	private void LoadCommands(BinaryReader reader)
	{
		ushort num = reader.ReadUInt16();
		for (int ix = 0; ix < num; ix++) {
			ushort frame = reader.ReadUInt16();
			byte type = reader.ReadByte();
			// The type byte picks the command class, which then reads its own fields.
			GameCommandData gcd = GameCommandData.Create(type);
			gcd.Load(reader);
			gcd.m_frame = frame;
			m_commandData.Add(gcd);
		}
	}

	private void LoadPaths(BinaryReader reader)
	{
		ushort numpathdata = reader.ReadUInt16();
		
		for (int ixp = 0; ixp < numpathdata; ixp++)
		{
			PathFrameData pathd = new PathFrameData();
			ushort frameCounter = reader.ReadUInt16();
			ushort numpath = reader.ReadUInt16();
			pathd.frameCounter = frameCounter;
			pathd.m_paths = new List<float[]>();
			for (int ixu = 0; ixu < numpath; ixu++)
			{
				byte numpoint = reader.ReadByte();
				float[] floats = new float[numpoint];
				for (int ixn = 0; ixn < numpoint; ixn++)
				{
					floats[ixn] = reader.ReadSingle();
				}
				pathd.m_paths.Add(floats);
			}
			// One index byte per path, matching the raw array SavePaths writes.
			byte[] unitindices = reader.ReadBytes(numpath);
			pathd.m_unitindices = new List<byte>(unitindices);
			m_pathData.Add(pathd);
		}
	}

	#region Load
	/// <summary>
	/// Clear runs first so a second load does not append to earlier data, and the stream is rewound
	/// so reading starts at the beginning whatever its position.
	/// </summary>
	public BinaryReader Load(MemoryStream stream, string filename)
	{
		Clear ();
		stream.Seek (0, SeekOrigin.Begin);
		BinaryReader reader = new BinaryReader (stream);
		short ver = reader.ReadInt16 ();
    pid = reader.ReadUInt32();
		
		LoadBuildings (reader);
		
		LoadTroops (reader);
		
		LoadFPS (reader);

    LoadCommands(reader);
    
    LoadPaths(reader);
    
    // The returned reader sits after the booster values, where PreloadReplay reads the appended
    // building hit points.
    loadBoosters(reader);
		
		return reader;
	}
	#endregion
}
