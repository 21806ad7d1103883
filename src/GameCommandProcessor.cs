/*
 * Records and replays a battle as a stream of commands applied once per simulation step. In normal
 * play, queued commands are stamped with the current step counter, applied and stored in
 * replayData. Each step's delta time is also turned into a stored frame rate, and unit paths are
 * gathered per step. In replay mode the stored rates drive delta time, and stored commands are
 * applied when the counter reaches their step. Callers start with startProcessing, then call Step
 * and postStep for each step, and finish with endProcessing, which writes the replay into a stream
 * that LoadReplay and PreloadReplay read back.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

public class GameCommandProcessor
{
	
	#region Enumerations ///////////////////////////////////////////////////////

	public enum Mode
	{
		Normal,
		Replay
	}

	#endregion Enumerations ///////////////////////////////////////////////////////

  #region  Variables///////////////////////////////////////////////////////
	/// <summary>
	/// Number of steps finished since startProcessing; UpdateProcessing increments it at the end of
	/// each step, so while a step is processed it equals that step's index.
	/// </summary>
	public int PC {
		get{ return processCounter;}
	}

	public bool CommandProcessingStarted {
		get{ return m_commandProcessingStarted;}
	}

	private int processCounter = 0;
	private float replayTime;
	private bool processupdate;
	private bool m_commandProcessingStarted = false;

	/// <summary>
	/// Commands queued since the last step; processCommands applies and empties it.
	/// </summary>
	private List<GameCommandData> m_commandData = new List<GameCommandData> ();
	/// <summary>
	/// Reused buffer for the paths added during the current step; Step clears it and postStep
	/// stores a copy.
	/// </summary>
	private ReplayData.PathFrameData m_pathFrameData = new ReplayData.PathFrameData();

	/// <summary>
	/// Position in replayData.m_commandData of the next command still to replay; Replay only moves
	/// it forward.
	/// </summary>
	private int replayBufferActIndex = 0;

	public ReplayData replayData = new ReplayData();

	public ReplayData replayDataDebug = new ReplayData();

	private  float _replaySpeed = 1f;

	#endregion ///////////////////////////////////////////////////////

	//////////////////////////////////////////////////////////////////

  #region Creating GameCommandData
	public void deployTroop (int troopIdx, Vector2 groundPos)
	{
		addCommand (new DeployTroopCommandData (troopIdx, groundPos));
	}

	public void deployWeaponry (int weaponryIdx, Vector2 groundPos, Vector3 startPos)
	{
		addCommand (new DeployWeaponryCommandData (weaponryIdx, groundPos, startPos));
	}

	public void endBattle(){
		addCommand (new EndBattleCommandData ());
	}
  #endregion

  	public void addCommand (GameCommandData gcd)
	{
		// Commands given before startProcessing or after endProcessing are dropped, not held for
		// later.
		if (!m_commandProcessingStarted)
						return;
		m_commandData.Add (gcd);
	}

	public void startProcessing()
	{
		m_commandProcessingStarted = true;
		replayBufferActIndex = 0;

		m_commandData.Clear ();

		replayDataDebug = new ReplayData ();

		processCounter = 0;

		// Both modes set the seed to the same value so a replay's random sequence follows the
		// recorded one; normal play also snapshots buildings, troops and terrain as the replay's
		// starting state.
		if (Singleton<GameController>.instance.m_playMode == Mode.Normal)
		{
			replayData.Clear ();
			replayData.CollectBuildings ();
			replayData.CollectTroops();
			replayData.SetTerrain();
			CWRandom.seed = 1;
		} else if (Singleton<GameController>.instance.m_playMode == Mode.Replay){
			CWRandom.seed = 1;
			// This value was summed from the stored frame rates when the replay was loaded, and it
			// counts down each step.
			replayTime = replayData.replayTime;
		}
		// Reset in both modes so the counter starts at zero in a recorded battle and in its replay
		// alike.
		Unit.unitcounter = 0;
	}

	public void endProcessing(MemoryStream replaystream = null, uint timestamp = 0)
	{
		Debug.Log ("Random counter:" + CWRandom.counter + "   Seed:" + CWRandom.seed);
		m_commandProcessingStarted = false;
		
		// A replay is written only in normal play and only when a stream is given, so replay mode
		// never writes over what it plays.
		if (Singleton<GameController>.instance.m_playMode == Mode.Normal && replaystream != null) {
			SaveReplay (replaystream, timestamp);
		}
	}

	/// <summary>
	/// Appends each building's current hit points after the replay body: a count, then id and hit
	/// point pairs.
	/// </summary>
	private void SaveBuildings(BinaryWriter writer)
	{
		writer.Write (BasicSingleton<Playfield>.instance.buildings.Count);
		foreach (Building building in BasicSingleton<Playfield>.instance.buildings) {
			writer.Write (building.buildingId);
			writer.Write (building.curHP);
		}
	}

	/// <summary>
	/// Reads the layout SaveBuildings writes; SortedList.Add throws on a repeated key, so each
	/// building id must appear once.
	/// </summary>
	private void LoadBuildings(SortedList<short, float> blist, BinaryReader reader)
	{
		int count = reader.ReadInt32();
		for (int ix = 0; ix < count; ix++) {
			short buildingid = reader.ReadInt16();
			float curhp	= reader.ReadSingle();
			blist.Add(buildingid, curhp);
		}
	}
	 
	/// <summary>
	/// Rebuilds the paths stored for the step just processed and hands them to the units. Each
	/// stored array holds x, y pairs, so [1,2,3,4] becomes (1,2) and (3,4), and an odd trailing
	/// value is dropped by the integer division. Indices beyond the current unit list are skipped.
	/// </summary>
	public void ReplayProcessPathCallbacks()
	{
		ReplayData.PathFrameData pathData = GetActReplayPathData();
		if (pathData != null)
		{
			for (int ixp = 0; ixp < pathData.m_unitindices.Count; ixp++)
			{
				byte unitindex = pathData.m_unitindices[ixp];
				Vector2[] path = new Vector2[pathData.m_paths[ixp].Length / 2];

				for (int ixu = 0; ixu < path.Length; ixu++)
				{
					path[ixu].x = pathData.m_paths[ixp][2 * ixu];
					path[ixu].y = pathData.m_paths[ixp][2 * ixu + 1];
				}

				var units = PrefabSingleton<BattleController>.instance.Units;
				if (units == null || unitindex >= units.Count())
					continue;

				Unit unit = units[unitindex];
				Vehicle v = unit.GetComponent<Vehicle>();
				v.setPath(path, true);
			}

		}
	}

	public void AddPath(Vector2[] path, int unitindex)
	{
		m_pathFrameData.AddPath(path, unitindex);
	}
		
	/// <summary>
	/// postStep stamps entries with processCounter - 1 after the counter was incremented, so a
	/// lookup made after Step finds the paths stored for that same step. Returns null when that
	/// step stored none, because postStep skips empty steps.
	/// </summary>
	public ReplayData.PathFrameData GetActReplayPathData()
	{
		foreach (ReplayData.PathFrameData act in replayData.m_pathData)
		{
			if (act.frameCounter == processCounter - 1)
				return act;
		}
		return null;
	}

	public void Step()
	{
		// Clearing before the step means AddPath calls made during UpdateProcessing collect only
		// this step's paths.
		m_pathFrameData.m_paths.Clear();
		m_pathFrameData.m_unitindices.Clear();
		UpdateProcessing ();
	}

	public float replaySpeed
	{
		get {
				return _replaySpeed;
			}
		set {
				_replaySpeed = value;
			}
	}

	/// <summary>
	/// Call after Step. The buffer is copied because the next Step clears and reuses it; steps
	/// without paths are not stored.
	/// </summary>
	public void postStep()
	{
		if (m_pathFrameData.m_paths != null && m_pathFrameData.m_paths.Count > 0)
		{
			m_pathFrameData.frameCounter = processCounter - 1;
			replayData.m_pathData.Add(new ReplayData.PathFrameData(m_pathFrameData));
		}
	}

	public void InvokeLaunched(int framecount, CWUpdatable obj, string fname)
	{
	}

	public void RealDeploy()
	{
	}

	public void onProjectileStarted(string projectilename, float posx, float posy, float posz, float dirx, float diry, float dirz)
	{
	}

	public void onHit(string name, int unitindex, float damage, float posx, float posy, float hitposx, float hitposy)
	{
	}

	public void ProjectAllj()
	{
	}

	public void CarrierStart()
	{
	}

	public void UpdateProcessing()
	{
		if(processCounter == 0)
		{
			Debug.Log("CWRandom.counter:" + CWRandom.counter);
		}
		processupdate = true;
		switch (Singleton<GameController>.instance.m_playMode)
		{
		case Mode.Normal:

				if (m_commandProcessingStarted) {
						// Delta time is replaced by the value rebuilt from the stored byte rate,
						// so normal play advances by the same amount a replay will: 0.021 s
						// becomes 47 FPS and then 1/47 s.
						GameController.deltaTime = replayData.AddDeltaTime (GameController.deltaTime);
						processCommands ();
				}
						break;
		case Mode.Replay:
				if (m_commandProcessingStarted)
				{
						// Past the end of the stored rates, deltaTime keeps its previous value; a
						// stored 0 gives a zero step, and 50 gives 0.02 s.
						if (processCounter < replayData.m_FPS.Count)
						GameController.deltaTime = replayData.m_FPS [processCounter] != 0 ? 1f / replayData.m_FPS [processCounter] : 0f;
			replayTime -= GameController.deltaTime;

			if (ReplayScreen.instance != null) {
				// The cast truncates, so 12.9 s remaining shows as 12.
				ReplayScreen.instance.setTime ((int)replayTime);
			}

			Replay ();
		}
		break;
		}
		
		// Incremented after commands are applied, so a command recorded at counter N is replayed
		// when the counter is N again.
		processCounter ++;

		processupdate = false;
	}

	public void processCommands ()
	{
		if (!m_commandProcessingStarted)
			return;
		
		foreach (GameCommandData gcd in m_commandData) {
			// Only normal play records; in replay mode anything queued through addCommand is
			// applied but not stored.
			if (Singleton<GameController>.instance.m_playMode == Mode.Normal)
			{
				gcd.m_frame = processCounter;
				replayData.AddCommand (gcd);
			}
			gcd.ApplyCommand ();
		}
		
		// Cleared after the loop, so each queued command is applied once.
		m_commandData.Clear ();
	}
	
	private void Replay()
	{
		// Commands are taken in list order, which processCommands builds by step. The loop applies
		// every command whose step has been reached and stops at the first later one: for steps
		// [0,0,3], both first commands run at counter 0, none run at 1 and 2, and the third runs
		// at 3.
		while (replayBufferActIndex < replayData.m_commandData.Count)
		{

			if (processCounter < replayData.m_commandData [replayBufferActIndex].m_frame)
				break;
			
			replayData.m_commandData [replayBufferActIndex].ApplyCommand ();
			Debug.Log("Command Replay frame:" + processCounter);
			replayBufferActIndex++;
		}
	}

	/// <summary>
	/// The building hit points are appended with the same writer right after replayData's body,
	/// which is the layout PreloadReplay reads back.
	/// </summary>
	private void SaveReplay(MemoryStream stream, uint timestamp)
	{
		string filename = Application.persistentDataPath + "/replay" + timestamp.ToString () + ".dat";
		BinaryWriter writer = replayData.Save (stream, filename);
		SaveBuildings(writer);
	}

	/// <summary>
	/// Fills the given ReplayData rather than this instance's replayData, then reads the appended
	/// building hit points keyed by id, so a replay can be read without touching the playfield.
	/// </summary>
	public void PreloadReplay(ReplayData replayData, SortedList<short, float> buildingData, MemoryStream stream)
	{
		BinaryReader reader = replayData.Load (stream, null);
		LoadBuildings(buildingData, reader);
	}

	/// <summary>
	/// Resets the playfield, loads the replay and rebuilds the recorded base and army. Buildings
	/// are converted to the playfield's load format, and the under-construction ids are copied
	/// before initialize. The appended building hit points are not read here.
	/// </summary>
	public void LoadReplay(MemoryStream stream, uint timestamp)
	{
		BasicSingleton<Playfield>.instance.cleanUp (false, false);
		string filename = Application.persistentDataPath + "/replay" + timestamp.ToString () + ".dat";
		PrefabSingleton<CWPlayer>.instance.getAllWeaponriesForReplay ();
		BinaryReader reader = replayData.Load (stream, filename);
		
		PlayfieldSaveLoadData pdata = new PlayfieldSaveLoadData ();
		pdata.m_terrainPrefabName = replayData.m_terrainPrefabName;
		
		foreach (ReplayData.sBuildingData b in replayData.m_buildingData) {
			PlayfieldSaveLoadData.sBuildingData bdata = new PlayfieldSaveLoadData.sBuildingData ();
			bdata.PosX = b.PosX;
			bdata.PosY = b.PosY;
			bdata.Level = b.Level;
			bdata.PrefabName = b.PrefabName;
			pdata.m_buildingData.Add (bdata);
		}

		BasicSingleton<Playfield>.instance.m_buildingUnderConstr = replayData.m_buildingUnderConstruction;
		BasicSingleton<Playfield>.instance.m_buildingUnderConstr2 = replayData.m_buildingUnderConstruction2;

		BasicSingleton<Playfield>.instance.initialize (pdata, false);
		
		// backupTroops runs before clearTroops so the player's own troops are kept while the
		// recorded ones are added.
		PrefabSingleton<CWPlayer>.instance.backupTroops ();
		PrefabSingleton<CWPlayer>.instance.clearTroops ();
		for (int ix = 0; ix < replayData.m_troopData.Count; ix++) {
			ReplayData.sTroopData troopdata = replayData.m_troopData [ix];
			PrefabSingleton<CWPlayer>.instance.addTroop (troopdata.m_unitType, troopdata.m_unitCount, troopdata.m_level);
		}	
		
		// The camera comes with the terrain; one made under a hidden planet resets itself on its start.
		if (BasicSingleton<PlayfieldCameraController>.isCreated())
			BasicSingleton<PlayfieldCameraController>.instance.reset ();
	}
}
