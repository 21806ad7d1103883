using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Runs one battle: the troops and weaponries brought along, the action points that pay for
/// deploying them, the units on the field and the orders they get, and the flow
/// Prepare -> Battle -> (Retreat) -> Eval -> CloseBattle. GameController steps it once per game
/// step through CWLateUpdate, after every CWUpdatable, so a replay runs it frame by frame as the
/// battle did.
/// </summary>
[Prefab("managers/CWBattleController", true, "Controllers")]
public class BattleController : PrefabSingleton<BattleController>
{
	public enum StateID
	{
		None,
		Prepare,
		Battle,
		Retreat,
		Eval,
		CloseBattle,
	}

	public enum PrimaryOrder
	{
		None,
		GoToDestination,
		AttackTarget,
		FreeRoam,
	}

	/// <summary>
	/// Bonus per BoosterType as a fraction (0.25 is +25%); a replay stores and restores them.
	/// </summary>
	public static float[] m_boosters = new float[Enum.GetNames(typeof(BoosterType)).Length];

	public int m_initialActionPoints = 10;
	public float m_prepareTime = 30f;
	public float m_battleTime = 180f;
	public float m_retreatTimeout = 20f;
	public float m_evalTime = 3f;
	public string m_terranCarrier = "T_Carrier";
	public string m_alterianCarrier = "A_Carrier";
	public string m_terranRetreatCarrier = "T_CarrierRetreat";
	public string m_alterianRetreatCarrier = "A_CarrierRetreat";

	[HideInInspector] public Unit m_hero;
	[HideInInspector] public int m_calculatedActionPoints;
	[HideInInspector] public bool m_victory;
	/// <summary>
	/// Share of the destroyable buildings already destroyed, 0 to 1.
	/// </summary>
	[HideInInspector] public float m_chanceToGet;

	public event Action m_onRetreat;
	public event Action m_onBattleFinished;
	public event Action m_onBattleClose;

	StateID m_state = StateID.None;
	float m_timeLeft;
	float m_stateTime;
	float m_elapsed;
	int m_shownSeconds = -1;
	string m_endCondition = string.Empty;

	List<BattleTroop> m_troops = new List<BattleTroop>();
	List<Unit> m_activeUnits = new List<Unit>();
	List<Unit> m_units = new List<Unit>();
	List<FlareWeaponry> m_flares = new List<FlareWeaponry>();
	HashSet<BattleTroop> m_arrivedTroops = new HashSet<BattleTroop>();

	int[] m_weaponryUsage = new int[0];
	float[] m_weaponryReadyTime = new float[0];
	bool[] m_weaponryWasReady = new bool[0];

	List<Building> m_targets = new List<Building>();
	int m_destroyedCount;
	bool m_hqDestroyed;

	MemoryStream m_replayStream;

	public StateID currentState
	{
		get { return m_state; }
	}

	public List<Unit> activeUnits
	{
		get { return m_activeUnits; }
	}

	public int activeUnitCount
	{
		get { return m_activeUnits.Count; }
	}

	public Unit getActiveUnit(int index)
	{
		return m_activeUnits[index];
	}

	/// <summary>
	/// Every unit that entered the field, in order of arrival; a unit's m_index is its place here,
	/// which recorded paths refer to.
	/// </summary>
	public List<Unit> Units
	{
		get { return m_units; }
	}

	public float getBooster(BoosterType type)
	{
		return 1f + m_boosters[(int)type];
	}

	#region battle flow

	/// <summary>
	/// Starts a battle on the playfield that is already built: the player's battle troops are made
	/// (their units wait hidden), the buildings they can attack are counted, command recording (or a
	/// replay's playback) starts and the battle GUI is shown. Nothing fights until the first
	/// deploy or the end of the prepare time.
	/// </summary>
	public void startBattle()
	{
		reset();
		// The battle's clock starts at zero, so its timers fall on the same steps in its replay.
		GameController.time = 0f;
		GameController gc = Singleton<GameController>.instance;
		gc.gcp.startProcessing();

		CWPlayer player = PrefabSingleton<CWPlayer>.instance;
		player.getBattleTroopsAndWeaponries();
		for (int i = 0; i < player.nAvailableTroops(); i++)
		{
			var troop = player.getAvailableTroop(i);
			if (troop == null)
				continue;
			BattleTroop bt = new BattleTroop();
			bt.initialize(troop);
			m_troops.Add(bt);
			if (bt.m_autoDeployTutorial != null)
				gc.gcp.deployTroop(m_troops.Count - 1, bt.m_autoDeployTutorial.m_groundPos);
		}

		int nWeaponries = player.nAvailableWeaponries();
		m_weaponryUsage = new int[nWeaponries];
		m_weaponryReadyTime = new float[nWeaponries];
		m_weaponryWasReady = new bool[nWeaponries];
		for (int i = 0; i < nWeaponries; i++)
			m_weaponryWasReady[i] = true;

		if (BasicSingleton<Playfield>.instance != null)
		{
			foreach (Building b in BasicSingleton<Playfield>.instance.buildings)
			{
				if (b != null && b.isAlive && b.m_destroyable && b.m_attackable)
				{
					m_targets.Add(b);
					b.m_onKilled += onBuildingKilled;
				}
			}
		}

		m_calculatedActionPoints = getStartActionPoints(player);
		changeState(StateID.Prepare);

		if (GUIController.instance != null)
		{
			if (gc.m_playMode == GameCommandProcessor.Mode.Replay)
			{
				GUIController.instance.hideAllScreens();
				GUIController.instance.showScreen(ScreenType.replay, (CWScreen s) => {
					ReplayScreen rs = s as ReplayScreen;
					if (rs != null)
						rs.init();
				});
			}
			else
			{
				GUIController.instance.showScreen(ScreenType.battle, (CWScreen s) => {
					BattleScreenController bsc = s as BattleScreenController;
					if (bsc != null)
						bsc.reset();
				});
			}
		}
		BattleScreenController.requestGuiRefresh = true;
	}

	/// <summary>
	/// The energy of the player's spaceport at its level ("SpacePortEnergy" of the race's
	/// spaceport); m_initialActionPoints without a spaceport or that value.
	/// </summary>
	int getStartActionPoints(CWPlayer player)
	{
		if (player.m_playerProfile == null)
			return m_initialActionPoints;
		int level = player.getSpecialBuildingLevel(Building.eSpecialBuildingType.SpacePort);
		if (level < 1)
			return m_initialActionPoints;
		string raceName = CWUtil.getRaceName(player.m_playerProfile.race);
		string port = (string.IsNullOrEmpty(raceName) ? "T" : raceName.Substring(0, 1)) + "_SpacePort";
		return Singleton<GameData>.instance.getParamInt(port, "SpacePortEnergy", level, m_initialActionPoints);
	}

	/// <summary>
	/// A replay applies the recorded deploys whatever the points: the viewer's own spaceport may
	/// differ from the attacker's.
	/// </summary>
	public bool canAfford(int cost)
	{
		return cost <= m_calculatedActionPoints || Singleton<GameController>.instance.m_playMode == GameCommandProcessor.Mode.Replay;
	}

	void pay(int cost)
	{
		m_calculatedActionPoints = Mathf.Max(0, m_calculatedActionPoints - cost);
	}

	/// <summary>
	/// Ends the fight early: every unit heads back to its deploy point to be picked up. Carriers
	/// still on their way drop nothing.
	/// </summary>
	public void startRetreat()
	{
		if (m_state != StateID.Battle && m_state != StateID.Prepare)
			return;

		m_endCondition = "Retreat";
		changeState(StateID.Retreat);
		if (m_onRetreat != null)
			m_onRetreat();

		foreach (Unit u in m_activeUnits.ToArray())
		{
			if (u != null && u.isAlive)
				u.moveToDeploy();
		}
		BattleScreenController.requestGuiRefresh = true;
	}

	/// <summary>
	/// Destroying the HQ wins the battle; the fight goes on for the rest of the base.
	/// </summary>
	public void onHqDestroyed()
	{
		m_hqDestroyed = true;
		if (m_state == StateID.Battle || m_state == StateID.Prepare)
			m_victory = true;
		BattleScreenController.requestGuiRefresh = true;
	}

	/// <summary>
	/// Drops the battle: units of its troops are destroyed and everything is forgotten, without
	/// raising any battle event.
	/// </summary>
	public void cleanUp()
	{
		reset();
	}

	void reset()
	{
		// Shot templates carry the boosters of the battle they were made for (and go with its objects).
		ProjectileTemplateCatalog.cleanUp();
		foreach (Building b in m_targets)
		{
			if (b != null)
				b.m_onKilled -= onBuildingKilled;
		}
		foreach (BattleTroop troop in m_troops)
		{
			if (troop.m_units == null)
				continue;
			foreach (Unit u in troop.m_units)
			{
				if (u != null)
					Destroy(u.gameObject);
			}
		}
		m_troops.Clear();
		m_activeUnits.Clear();
		m_units.Clear();
		m_flares.Clear();
		m_arrivedTroops.Clear();
		m_targets.Clear();
		m_destroyedCount = 0;
		m_hqDestroyed = false;
		m_weaponryUsage = new int[0];
		m_weaponryReadyTime = new float[0];
		m_weaponryWasReady = new bool[0];
		m_hero = null;
		m_calculatedActionPoints = 0;
		m_victory = false;
		m_chanceToGet = 0f;
		m_endCondition = string.Empty;
		m_timeLeft = 0f;
		m_elapsed = 0f;
		m_shownSeconds = -1;
		m_state = StateID.None;
	}

	void changeState(StateID state)
	{
		m_state = state;
		m_stateTime = 0f;
		m_shownSeconds = -1;
		switch (state)
		{
			case StateID.Prepare:
				m_timeLeft = m_prepareTime;
				break;
			case StateID.Battle:
				m_timeLeft = m_battleTime;
				if (BattleScreenController.instance != null)
					BattleScreenController.instance.switchMode(false);
				break;
			case StateID.Eval:
				enterEval();
				break;
			case StateID.CloseBattle:
				if (m_onBattleClose != null)
					m_onBattleClose();
				break;
		}
	}

	/// <summary>
	/// One battle step: timers, the end conditions, and the GUI when something changed. A replay
	/// ends exactly where the recorded battle did, after as many steps as were recorded.
	/// </summary>
	public void CWLateUpdate()
	{
		if (m_state == StateID.None)
			return;

		float dt = GameController.deltaTime;
		m_stateTime += dt;
		bool fighting = m_state == StateID.Prepare || m_state == StateID.Battle || m_state == StateID.Retreat;
		if (fighting)
			m_elapsed += dt;

		GameCommandProcessor gcp = Singleton<GameController>.instance.gcp;
		if (fighting && Singleton<GameController>.instance.m_playMode == GameCommandProcessor.Mode.Replay)
		{
			if (m_state != StateID.Retreat)
			{
				m_timeLeft -= dt;
				updateWeaponryReadiness();
				if (m_state == StateID.Prepare && m_timeLeft <= 0f)
					changeState(StateID.Battle);
			}
			if (gcp.PC >= gcp.replayData.m_FPS.Count)
			{
				if (m_targets.Count > 0 && m_destroyedCount >= m_targets.Count)
					m_victory = true;
				changeState(StateID.Eval);
			}
			return;
		}

		switch (m_state)
		{
			case StateID.Prepare:
				m_timeLeft -= dt;
				updateTimer();
				if (m_timeLeft <= 0f)
					changeState(StateID.Battle);
				break;

			case StateID.Battle:
				m_timeLeft -= dt;
				updateTimer();
				updateWeaponryReadiness();
				if (m_targets.Count > 0 && m_destroyedCount >= m_targets.Count)
				{
					m_victory = true;
					m_endCondition = "Destroyed";
					changeState(StateID.Eval);
				}
				else if (m_timeLeft <= 0f)
				{
					m_endCondition = "TimeOut";
					changeState(StateID.Eval);
				}
				else if (!anyDeployedUnitAlive() && !anyTroopDeployable())
				{
					m_endCondition = "Defeated";
					changeState(StateID.Eval);
				}
				break;

			case StateID.Retreat:
				if (m_activeUnits.Count == 0 || m_stateTime >= m_retreatTimeout)
					changeState(StateID.Eval);
				break;

			case StateID.Eval:
				if (m_stateTime >= m_evalTime)
					changeState(StateID.CloseBattle);
				break;
		}
	}

	void updateTimer()
	{
		int seconds = Mathf.Max(0, Mathf.CeilToInt(m_timeLeft));
		if (seconds != m_shownSeconds)
		{
			m_shownSeconds = seconds;
			BattleScreenController bsc = BattleScreenController.instance;
			if (bsc != null && bsc.timeText != null && bsc.minutesBar != null && bsc.secondsBar != null)
				bsc.updateTimer(seconds);
		}
	}

	/// <summary>
	/// A weaponry whose repeat delay ran out lights its button up again.
	/// </summary>
	void updateWeaponryReadiness()
	{
		for (int i = 0; i < m_weaponryReadyTime.Length; i++)
		{
			bool ready = isWeaponryReady(i);
			if (ready && !m_weaponryWasReady[i])
			{
				BattleScreenController.flashNewlyActivatedButtons = true;
				BattleScreenController.requestGuiRefresh = true;
			}
			m_weaponryWasReady[i] = ready;
		}
	}

	/// <summary>
	/// A unit of a deployed troop still lives: fighting, or on its way in (carrier, teleporter).
	/// </summary>
	bool anyDeployedUnitAlive()
	{
		foreach (BattleTroop troop in m_troops)
		{
			if (!troop.m_deployed)
				continue;
			foreach (Unit u in troop.m_units)
			{
				if (u != null && u.isAlive)
					return true;
			}
		}
		return false;
	}

	bool anyTroopDeployable()
	{
		foreach (BattleTroop troop in m_troops)
		{
			if (!troop.m_deployed && troop.getDeployCost() <= m_calculatedActionPoints)
				return true;
		}
		return false;
	}

	/// <summary>
	/// The fight is over: listeners stop fighting, the surviving units celebrate or idle, and in a
	/// real battle the survivors go back to the roster, the loot of a won battle is paid, the
	/// battle is tracked and its replay written before the evaluation screen shows.
	/// </summary>
	void enterEval()
	{
		if (m_hqDestroyed)
			m_victory = true;
		if (m_onBattleFinished != null)
			m_onBattleFinished();

		foreach (Unit u in m_activeUnits.ToArray())
		{
			if (u != null && u.isAlive)
				u.startEval();
		}

		GameController gc = Singleton<GameController>.instance;
		if (gc.m_playMode == GameCommandProcessor.Mode.Replay)
		{
			if (ReplayScreen.instance != null)
				ReplayScreen.instance.onReplayEnd();
			return;
		}

		foreach (BattleTroop troop in m_troops)
			troop.commitChanges();
		if (m_victory)
			Singleton<StoryController>.instance.onBattleWon();

		Loot loot = null;
		Planet planet = gc.activePlanet;
		if (m_victory && planet != null)
		{
			loot = planet.GetPlanetLoot();
			if (loot != null && loot.Iridium >= 0)
			{
				TransactionParams tp = new TransactionParams();
				tp.iridiumAmount = loot.Iridium;
				tp.carbonAmount = loot.Carbon;
				tp.uraniumAmount = loot.getUranium();
				PrefabSingleton<CWPlayer>.instance.AddResource(tp, CWPlayer.Resource_Origination.Unknown);
			}
		}
		countBattle(loot, planet);

		if (TrackingManager.instance != null)
		{
			TrackingManager.EndBattleParams p = new TrackingManager.EndBattleParams();
			GalaxyData.Opponent opponent = planet != null ? planet.GetOpponent() : null;
			p.Battle_Type = opponent != null && opponent.opponentId != 0 ? "PvP" : "NPC";
			p.Battle_Result = m_victory;
			p.Battle_EndCondition = m_endCondition;
			p.Battle_TimeTotal = (long)m_elapsed;
			p.Battle_TimeRemaining = (long)Mathf.Max(0f, m_timeLeft);
			if (loot != null && m_victory)
			{
				p.Resource_Earned_Iridium = loot.Iridium;
				p.Resource_Earned_Carbon = loot.Carbon;
				p.Resource_Earned_Uranium = loot.getUranium();
				p.Medal_Earned = loot.Medal;
			}
			TrackingManager.instance.EndBattle(p, m_troops);
		}

		uint timestamp = TimeUtil.UtcNowInUnix();
		m_replayStream = new MemoryStream();
		gc.gcp.endProcessing(m_replayStream, timestamp);
		uploadBattle(planet, timestamp);
		if (m_victory && planet != null && planet.isResourceBase())
			PrefabSingleton<CWPlayer>.instance.OnResourcebaseConquered(planet);
		gc.SavePlayerData(GameController.SaveFlags.Profile, System.Reflection.MethodBase.GetCurrentMethod().Name);

		if (GUIController.instance != null)
			GUIController.instance.showScreen(ScreenType.evaluate);
	}

	/// <summary>
	/// What a battle out of the tutorial counts toward: destroyed buildings, and for a victory the
	/// raid's medal (the one a raided player loses, LootController.HomebaseRaided), shown with the
	/// loot; medals won are the weekly event's points and, for an alliance member, the alliance's.
	/// </summary>
	void countBattle(Loot loot, Planet planet)
	{
		if (Singleton<StoryController>.instance.isInTutorialMode())
			return;
		CWPlayer player = PrefabSingleton<CWPlayer>.instance;
		AchievementController achievements = PrefabSingleton<AchievementController>.instance;
		player.countDailyTask(GameData.DailyTaskInfo.Type.Destroy_Buildings, m_destroyedCount);
		if (m_destroyedCount > 0)
		{
			foreach (eAchievements a in new[] { eAchievements.Marauder, eAchievements.WarHammer, eAchievements.MetalWarrior, eAchievements.BlazeOfGlory })
				achievements.GetAchievement(a).Increment(m_destroyedCount);
		}
		if (!m_victory || loot == null || loot.Iridium < 0)
			return;
		loot.Medal = 1;
		player.addMedals(loot.Medal);
		player.countDailyTask(GameData.DailyTaskInfo.Type.Win_Battles, 1);
		player.addCompetitiveEventPoints(loot.Medal, planet.GetOpponent().opponentId, 1);
		achievements.GetAchievement(eAchievements.RaidOActive).Increment();
		achievements.GetAchievement(eAchievements.BloodHonor).Increment();
		if (m_chanceToGet > 0.6f)
			achievements.GetAchievement(eAchievements.MedalOfHonor).Increment();
		AllianceData alliance = Alliance.GetMyAlliance();
		if (alliance != null)
			Singleton<CWPlayFab>.instance.WonMedalsForAlliance(alliance.leaderpfid, loot.Medal);
	}

	/// <summary>
	/// The replay is stored under the attacker's id and the battle's time, which both players'
	/// HomebaseAttacked events name: the attacker's own (attack set, filed in his log at once)
	/// and, on another player's home base, the raid in that player's log, whose cost
	/// (AttackedInfoUpload) he works out when he processes it; another player's resource base that
	/// was won reaches him as ResourceBaseAttacked, which gives it to the attacker.
	/// </summary>
	void uploadBattle(Planet planet, uint timestamp)
	{
		uint me = CWPlayer.m_playerid;
		ReplayAWS.saveReplay(new ReplayAWS { ts = timestamp, id = me, data = m_replayStream });
		GalaxyData.Opponent opponent = planet != null ? planet.GetOpponent() : null;
		uint opponentId = opponent != null ? opponent.opponentId : 0;
		OfflineEventTools.UploadEvent(me, new HomebaseAttacked { timestamp = timestamp, attack = true, attackerID = me, opponentID = opponentId,
			opponentName = planet != null ? planet.getFriendlyName(true) : string.Empty }, result => Singleton<MailSystem>.instance.checkMail());
		if (opponentId != 0 && !planet.isResourceBase())
		{
			OfflineEventTools.UploadEvent(opponentId, new HomebaseAttacked { timestamp = timestamp, attack = false, attackerID = me, opponentID = me,
				opponentName = PrefabSingleton<CWPlayer>.instance.m_playerProfile.name });
		}
		else if (opponentId != 0 && m_victory)
		{
			OfflineEventTools.UploadEvent(opponentId, new ResourceBaseAttacked { timestamp = timestamp, attack = false, attackerID = me, opponentID = me,
				opponentName = PrefabSingleton<CWPlayer>.instance.m_playerProfile.name, planetID = planet.planetid, opponentPlayfabId = Singleton<CWPlayFab>.instance.PlayFabId });
		}
	}

	void onBuildingKilled(Killable k)
	{
		Building b = k as Building;
		if (b == null)
			return;
		b.m_onKilled -= onBuildingKilled;
		m_destroyedCount++;
		m_chanceToGet = m_targets.Count > 0 ? Mathf.Clamp01((float)m_destroyedCount / m_targets.Count) : 0f;
		if (m_state == StateID.Battle || m_state == StateID.Retreat)
		{
			m_calculatedActionPoints += b.m_actionPoints;
			if (b.m_actionPoints > 0)
			{
				if (BattleScreenController.instance != null)
					BattleScreenController.instance.showEnergyCollectingEffect(b);
				BattleScreenController.flashNewlyActivatedButtons = true;
			}
		}
		BattleScreenController.requestGuiRefresh = true;
	}

	#endregion

	#region troops

	public int nTroops()
	{
		return m_troops.Count;
	}

	public BattleTroop getTroop(int index)
	{
		return index >= 0 && index < m_troops.Count ? m_troops[index] : null;
	}

	/// <summary>
	/// Pays for a troop and sends a carrier to the slot of the drop zone tapped at groundPos; the
	/// units land there and walk to groundPos. The first deploy starts the fight. Without a carrier
	/// prefab the units land at once.
	/// </summary>
	public bool deployTroop(int troopIdx, Vector2 groundPos)
	{
		BattleTroop troop = getTroop(troopIdx);
		if (troop == null || troop.m_deployed || troop.m_units == null || troop.m_units.Length == 0)
			return false;
		if (m_state != StateID.Prepare && m_state != StateID.Battle)
			return false;
		int cost = troop.getDeployCost();
		if (!canAfford(cost))
			return false;
		DropZoneSlot slot;
		if (!findDropSlot(groundPos, out slot))
			return false;

		if (m_state == StateID.Prepare)
			changeState(StateID.Battle);
		pay(cost);
		troop.deploy(groundPos);
		troop.m_dropzoneSlot = slot;

		bool terran = CWUtil.getRaceFromString(troop.m_unitTypeName) == CWPlayer.eRaceType.Terran;
		GameObject go = Singleton<CWFactory>.instance.create(terran ? m_terranCarrier : m_alterianCarrier, -1, null, true);
		Carrier carrier = go != null ? go.GetComponent<Carrier>() : null;
		if (carrier != null)
		{
			carrier.SetTroop(troop, slot.position, groundPos);
			carrier.invoke_deploy();
		}
		else
		{
			if (go != null)
				Destroy(go);
			troop.setDeployPos(slot.position);
			foreach (Unit u in troop.m_units)
			{
				u.gameObject.SetActive(true);
				u.enabled = true;
				addActiveUnit(u);
			}
			RealDeploy(troop, slot.position, groundPos);
			Singleton<GameController>.instance.gcp.RealDeploy();
		}
		BattleScreenController.requestGuiRefresh = true;
		return true;
	}

	/// <summary>
	/// The troop's units stand on the field: each gets its start point near startPos and the
	/// roster gives them up. A second call for the same troop does nothing.
	/// </summary>
	public void RealDeploy(BattleTroop troop, Vector2 deployPos, Vector2 startPos)
	{
		if (troop == null || !m_arrivedTroops.Add(troop))
			return;

		Pathfinder pf = BasicSingleton<Pathfinder>.instance;
		if (pf != null && pf.Polygons.Count > 0 && pf.isPointValid(startPos, false))
		{
			troop.setStartPos(startPos);
		}
		else
		{
			foreach (Unit u in troop.m_units)
				u.m_startPos = startPos;
		}
		troop.deployed();

		Unit first = troop.m_units[0];
		if (first != null && !string.IsNullOrEmpty(first.m_deployVoice))
			PrefabSingleton<UnitVoiceManager>.instance.playVoice(first, first.m_deployVoice);
		BattleScreenController.requestGuiRefresh = true;
	}

	/// <summary>
	/// The slot of the drop zone under pos; false when the field has drop zones and pos is in none
	/// of them. A field without drop zones takes troops anywhere.
	/// </summary>
	bool findDropSlot(Vector2 pos, out DropZoneSlot slot)
	{
		slot = null;
		Playfield pf = BasicSingleton<Playfield>.instance;
		if (pf != null && pf.dropzones.Count > 0)
		{
			PlayfieldDropzone dz = pf.findDropzone(pos);
			if (dz == null)
				return false;
			slot = dz.getClosestDropPointSlot(pos);
		}
		if (slot == null)
		{
			slot = new DropZoneSlot();
			slot.position = pos;
		}
		return true;
	}

	public void addActiveUnit(Unit u)
	{
		if (u == null)
			return;
		if (!m_activeUnits.Contains(u))
			m_activeUnits.Add(u);
		if (!m_units.Contains(u))
		{
			u.m_index = m_units.Count;
			m_units.Add(u);
		}
		BattleScreenController.requestGuiRefresh = true;
	}

	public void removeActiveUnit(Unit u, bool killed)
	{
		m_activeUnits.Remove(u);
		BattleScreenController.requestGuiRefresh = true;
	}

	#endregion

	#region retreat

	/// <summary>
	/// Calls a carrier over a slot that units came back to; one carrier serves a slot. Without a
	/// carrier prefab the slot takes the units at once.
	/// </summary>
	public void sendRetreatCarrier(DropZoneSlot slot, CWPlayer.eRaceType race)
	{
		if (slot == null || slot.m_retreatOccupied)
			return;
		slot.m_retreatOccupied = true;

		GameObject go = Singleton<CWFactory>.instance.create(race == CWPlayer.eRaceType.Terran ? m_terranRetreatCarrier : m_alterianRetreatCarrier, -1, null, true);
		CarrierRetreat carrier = go != null ? go.GetComponent<CarrierRetreat>() : null;
		if (carrier == null)
		{
			if (go != null)
				Destroy(go);
			slot.occupied = 10000f;
			return;
		}
		go.transform.position = new Vector3(slot.position.x, 0f, slot.position.y);
		go.transform.rotation = Quaternion.LookRotation(Vector3.left);
		carrier.Slot = slot;
	}

	public bool isUnitRetreated(DropZoneSlot slot)
	{
		return slot != null && slot.unit_retreated;
	}

	public void clearUnitRetreatFlag(DropZoneSlot slot)
	{
		if (slot != null)
			slot.unit_retreated = false;
	}

	#endregion

	#region weaponries

	public int getWeaponryCount()
	{
		return m_weaponryUsage.Length;
	}

	public int getWeaponryUsage(int index)
	{
		return index >= 0 && index < m_weaponryUsage.Length ? m_weaponryUsage[index] : 0;
	}

	public int getWeaponryDeployCost(int index)
	{
		Weaponry wp = PrefabSingleton<CWPlayer>.instance.getAvailableWeaponryPrefab(index);
		if (wp == null)
			return 0;
		UnitTypeDescriptor utd = PrefabSingleton<CWPlayer>.instance.getUnitTypeDescriptor(wp.typeName);
		return getWeaponryDeployCost(wp, utd != null ? utd.m_level : 1);
	}

	int getWeaponryDeployCost(Weaponry wp, int level)
	{
		return Singleton<GameData>.instance.getParamInt(wp.typeName, "DeployCost", Mathf.Max(1, level), 0);
	}

	/// <summary>
	/// Ready during the fight once its repeat delay since the last use has passed.
	/// </summary>
	public bool isWeaponryReady(int index)
	{
		if (m_state != StateID.Prepare && m_state != StateID.Battle)
			return false;
		if (index < 0 || index >= m_weaponryReadyTime.Length)
			return false;
		return GameController.time >= m_weaponryReadyTime[index];
	}

	public bool isHeroActive()
	{
		return m_hero != null && m_hero.isAlive && m_hero.isActive && !m_hero.isStunned && m_hero.gameObject.activeInHierarchy
			&& m_activeUnits.Contains(m_hero) && (m_state == StateID.Battle);
	}

	public void deployWeaponry(int weaponryIdx, int level, Vector2 groundPos, Vector3 startPos)
	{
		if (!isWeaponryReady(weaponryIdx))
			return;
		Weaponry wp = PrefabSingleton<CWPlayer>.instance.getAvailableWeaponryPrefab(weaponryIdx);
		if (wp == null || (wp.m_isHeroWeaponry && !isHeroActive()))
			return;
		int cost = getWeaponryDeployCost(wp, level);
		if (!canAfford(cost))
			return;

		GameObject go = Singleton<CWFactory>.instance.create(wp.typeName, Mathf.Max(1, level), null, true);
		Weaponry weaponry = go != null ? go.GetComponent<Weaponry>() : null;
		if (weaponry == null)
		{
			if (go != null)
				Destroy(go);
			return;
		}
		if (m_state == StateID.Prepare)
			changeState(StateID.Battle);
		pay(cost);
		weaponry.targetPos = groundPos;
		weaponry.startPos = startPos;
		weaponry.initialize();

		m_weaponryUsage[weaponryIdx]++;
		m_weaponryReadyTime[weaponryIdx] = GameController.time + weaponry.m_repeatDelay;
		m_weaponryWasReady[weaponryIdx] = false;
		BattleScreenController.requestGuiRefresh = true;
	}

	#endregion

	#region flares and orders

	public bool hasFlare()
	{
		return m_flares.Count > 0;
	}

	/// <summary>
	/// A beacon calls every fighting unit to it.
	/// </summary>
	public void addFlare(FlareWeaponry flare)
	{
		if (flare == null || m_flares.Contains(flare))
			return;
		m_flares.Add(flare);
		foreach (Unit u in m_activeUnits.ToArray())
		{
			if (canTakeOrder(u))
				requestOrderForUnit(u);
		}
	}

	/// <summary>
	/// Units still heading to the beacon go to the previous one, or roam free when none is left.
	/// </summary>
	public void removeFlare(FlareWeaponry flare)
	{
		if (!m_flares.Remove(flare))
			return;
		foreach (Unit u in m_activeUnits.ToArray())
		{
			if (u == null || u.m_flareReached)
				continue;
			if (m_flares.Count == 0)
			{
				u.m_flareReached = true;
				u.m_order = PrimaryOrder.None;
				if (canTakeOrder(u))
					requestFreeRoamForUnit(u);
			}
			else if (canTakeOrder(u))
			{
				requestOrderForUnit(u);
			}
		}
	}

	bool canTakeOrder(Unit u)
	{
		return u != null && u.isAlive && u.isActive && !u.isStunned && m_state == StateID.Battle;
	}

	/// <summary>
	/// The primary order: during a retreat back to the deploy point; with a beacon up, to the
	/// beacon's building or spot; otherwise free roam.
	/// </summary>
	public void requestOrderForUnit(Unit unit)
	{
		if (unit == null || !unit.isAlive)
			return;
		if (m_state == StateID.Retreat)
		{
			unit.moveToDeploy();
			return;
		}
		if (m_state != StateID.Battle && !Singleton<GameController>.instance.isFreestyle())
			return;

		FlareWeaponry flare = m_flares.Count > 0 ? m_flares[m_flares.Count - 1] : null;
		if (flare == null)
		{
			requestFreeRoamForUnit(unit);
			return;
		}
		unit.m_flareReached = false;
		Building b = flare.m_targetBuilding;
		if (b != null && b.isAlive && b.m_attackable)
		{
			unit.m_order = PrimaryOrder.AttackTarget;
			attackBuilding(unit, b);
		}
		else
		{
			unit.m_order = PrimaryOrder.GoToDestination;
			unit.setTarget(flare.targetPos);
		}
	}

	/// <summary>
	/// The unit picks the closest attackable building and takes a free spot around it.
	/// </summary>
	public void requestFreeRoamForUnit(Unit unit)
	{
		if (unit == null || !unit.isAlive)
			return;
		if (m_state == StateID.Retreat)
		{
			unit.moveToDeploy();
			return;
		}
		if (m_state != StateID.Battle && !Singleton<GameController>.instance.isFreestyle())
			return;

		unit.m_order = PrimaryOrder.FreeRoam;
		Building target = findClosestTarget(unit.position);
		if (target == null)
		{
			unit.target = null;
			return;
		}
		attackBuilding(unit, target);
	}

	Building findClosestTarget(Vector2 pos)
	{
		Playfield pf = BasicSingleton<Playfield>.instance;
		if (pf == null)
			return null;
		Building best = null;
		float bestDist = float.MaxValue;
		foreach (Building b in pf.buildings)
		{
			if (b == null || !b.isAlive || !b.m_attackable)
				continue;
			float d = b.distanceFrom(pos);
			if (d < bestDist)
			{
				bestDist = d;
				best = b;
			}
		}
		return best;
	}

	void attackBuilding(Unit unit, Building b)
	{
		PlayfieldOccupiable pfo = null;
		if (b.m_playfieldObstacle != null)
		{
			PlayfieldOccupiableGroup group = b.m_playfieldObstacle.getOccupiableGroupFor(unit);
			if (group != null)
			{
				pfo = group.findClosestOccupiable(unit.position);
				if (pfo == null)
				{
					// Every spot is taken: share the nearest one.
					float bestDist = float.MaxValue;
					foreach (PlayfieldOccupiable occ in group.occupiables)
					{
						float d = (occ.position - unit.position).sqrMagnitude;
						if (d < bestDist)
						{
							bestDist = d;
							pfo = occ;
						}
					}
				}
			}
		}
		if (pfo == null)
		{
			// No spots around this building: stand within weapon reach on the unit's side.
			Vector2 closest = b.position;
			b.distanceFrom(unit.position, ref closest);
			Vector2 dir = unit.position - closest;
			if (dir.sqrMagnitude < 1e-6f)
				dir = Vector2.up;
			float reach = unit.hasWeapon ? Mathf.Max(1f, unit.weapon.m_fireRangeMax * 0.8f) : 1f;
			pfo = new PlayfieldOccupiable();
			pfo.position = closest + dir.normalized * reach;
		}
		unit.setTarget(pfo, b);
	}

	#endregion

	#region spatial queries

	public bool anyUnitInRadius(Vector2 pos, float radius)
	{
		float r2 = radius * radius;
		foreach (Unit u in m_activeUnits)
		{
			if (u.isAlive && u.isVisible && (u.position - pos).sqrMagnitude <= r2)
				return true;
		}
		return false;
	}

	public bool anyUnitInRange(Vector2 pos, float minRange, float maxRange)
	{
		foreach (Unit u in m_activeUnits)
		{
			if (isInRange(u, pos, minRange, maxRange))
				return true;
		}
		return false;
	}

	public bool anyNonIntactUnitsInRadius(Vector2 pos, float radius)
	{
		float r2 = radius * radius;
		foreach (Unit u in m_activeUnits)
		{
			if (u.isAlive && !u.isIntact() && (u.position - pos).sqrMagnitude <= r2)
				return true;
		}
		return false;
	}

	public List<Unit> findUnitsInRadius(Vector2 pos, float radius)
	{
		List<Unit> result = new List<Unit>();
		float r2 = radius * radius;
		foreach (Unit u in m_activeUnits)
		{
			if (u.isAlive && (u.position - pos).sqrMagnitude <= r2)
				result.Add(u);
		}
		return result;
	}

	/// <summary>
	/// Visible living units whose edge lies between minRange and maxRange from pos.
	/// </summary>
	public List<Unit> findUnitsInRange(Vector2 pos, float minRange, float maxRange)
	{
		List<Unit> result = new List<Unit>();
		foreach (Unit u in m_activeUnits)
		{
			if (isInRange(u, pos, minRange, maxRange))
				result.Add(u);
		}
		return result;
	}

	public Unit findClosestUnitInRange(Vector2 pos, float minRange, float maxRange)
	{
		Unit best = null;
		float bestDist = float.MaxValue;
		foreach (Unit u in m_activeUnits)
		{
			if (!u.isAlive || !u.isVisible)
				continue;
			float d = u.distanceFrom(pos);
			if (d >= minRange && d <= maxRange && d < bestDist)
			{
				bestDist = d;
				best = u;
			}
		}
		return best;
	}

	/// <summary>
	/// Squared ground distance to the closest visible living unit; float.MaxValue with none.
	/// </summary>
	public float findClosestUnitDistanceSq(Vector2 pos)
	{
		float best = float.MaxValue;
		foreach (Unit u in m_activeUnits)
		{
			if (!u.isAlive || !u.isVisible)
				continue;
			float d = (u.position - pos).sqrMagnitude;
			if (d < best)
				best = d;
		}
		return best;
	}

	public List<Killable> findKillableUnitsInRadius(Vector2 pos, float radius)
	{
		List<Killable> result = new List<Killable>();
		foreach (Unit u in m_activeUnits)
		{
			if (u.isAlive && u.distanceFrom(pos) <= radius)
				result.Add(u);
		}
		return result;
	}

	public Killable findKClosestUnitInRadius(Vector2 pos, float radius)
	{
		Unit best = null;
		float bestDist = float.MaxValue;
		foreach (Unit u in m_activeUnits)
		{
			if (!u.isAlive)
				continue;
			float d = u.distanceFrom(pos);
			if (d <= radius && d < bestDist)
			{
				bestDist = d;
				best = u;
			}
		}
		return best;
	}

	/// <summary>
	/// Living units within width of the segment from start to end.
	/// </summary>
	public List<Killable> findKillableUnitsInLine(Vector2 start, Vector2 end, float width)
	{
		List<Killable> result = new List<Killable>();
		Vector2 seg = end - start;
		float len2 = seg.sqrMagnitude;
		foreach (Unit u in m_activeUnits)
		{
			if (!u.isAlive)
				continue;
			Vector2 p = u.position;
			float t = len2 > 0f ? Mathf.Clamp01(Vector2.Dot(p - start, seg) / len2) : 0f;
			float d = (start + seg * t - p).magnitude - u.getSize();
			if (d <= width)
				result.Add(u);
		}
		return result;
	}

	bool isInRange(Unit u, Vector2 pos, float minRange, float maxRange)
	{
		if (!u.isAlive || !u.isVisible)
			return false;
		float d = u.distanceFrom(pos);
		return d >= minRange && d <= maxRange;
	}

	#endregion
}
