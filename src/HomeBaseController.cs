/*
 * Drives the home base through a state machine and spawns one resource collector ship per resource
 * type while managing. startManage moves it to Init, which starts the homebase playlist and passes
 * straight through Intro to StartManage. Entering StartManage spawns any eligible ships and may
 * spawn the hero, and its update retries spawning. Ships live in m_collectorships, indexed by the
 * resource type's integer value, and are destroyed when StartManage is left or the game restarts.
 * shipIsFullyCollected sets a per-type cooldown that must pass before that ship appears again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
[Prefab("managers/CWHomeBaseController", true, "Controllers")]
public class HomeBaseController : PrefabSingleton<HomeBaseController>
{
	public enum StateID
	{
		None,
		Init,
		Intro,
		StartManage,
		LeaveHomebase,
	}

    //Public Variables//
	
	public int m_minimumAmountToCollect = 5;

    //Public Properties//

    public StateID state
    {
        get
        {
            // Before initStateMachine has run there is no machine, so the state reads as None.
            if (m_stateMachine == null)
            {
                return StateID.None;
            }
            return m_stateMachine.currentState;
        }
    }

    //Private Variables

    StateMachine<StateID> m_stateMachine;
	/// <summary>
	/// Seconds until the next spawn attempt in StartManage; it is only set after a spawn.
	/// </summary>
	float collectorshiptimer;
	/// <summary>
	/// Cooldown after a ship is fully collected: 5 * 60 = 300 seconds.
	/// </summary>
	float m_minimumTimeToAppearAgain = 5 * 60f;
	Dictionary<eResourceType, float> m_timesToAppearAgain = new Dictionary<eResourceType, float>();
	/// <summary>
	/// One slot per resource type value, sized from the enum so any (int)rtype indexes it; null
	/// means no ship of that type.
	/// </summary>
	ResourceCollectorShip[] m_collectorships = new ResourceCollectorShip[Enum.GetValues(typeof(eResourceType)).Length];

    //Unity Methods//

    void Awake()
    {
        onRestartGame();
    }

	public void onRestartGame()
	{
		destroyCollectorShips();

		// Every cooldown starts at the current time, so ships may appear at once after a restart.
		// Only these four keys exist, and updateCollectorShip reads them by indexer.
		m_timesToAppearAgain[eResourceType.Carbon] = Time.time;
		m_timesToAppearAgain[eResourceType.Iridium] = Time.time;
		m_timesToAppearAgain[eResourceType.Uranium] = Time.time;
		m_timesToAppearAgain[eResourceType.Quanta] = Time.time;

		initStateMachine();
	}

    void Update()
    {
        if (m_stateMachine != null)
        {
            m_stateMachine.update();
        }
    }

    void initStateMachine()
    {
        // Built only once; later calls from onRestartGame just reset the machine to None.
        if (m_stateMachine == null)
        {
            m_stateMachine = new StateMachine<StateID>();
            m_stateMachine.addState(StateID.None, onEnterNone);
            m_stateMachine.addState(StateID.Init, onEnterInit, onUpdateInit, onLeaveInit);
            m_stateMachine.addState(StateID.Intro, onEnterIntro, onUpdateIntro, onLeaveIntro);
            m_stateMachine.addState(StateID.StartManage, onEnterStartManage, onUpdateStartManage, onLeaveStartManage);
            m_stateMachine.addState(StateID.LeaveHomebase, onEnterLeaveHomebase, onUpdateLeaveHomebase, onLeaveLeaveHomebase);
        
        }
        m_stateMachine.changeState(StateID.None);
    }

	//********************************** [start] STATE: NONE ********************************************//	
	void onEnterNone()
	{
	}
	//*********************************** [end] STATE: NONE ********************************************//


	//*********************************** [start] STATE: INIT ********************************************//	
	void onEnterInit()
	{
		DarkTonic.MasterAudio.DelayBetweenSongs.StartPlaylistDelayed("Homebase",5f);
		// Changing state from inside an enter handler chains Init through Intro to StartManage in
		// one call.
		m_stateMachine.changeState(StateID.Intro);
	}

	void onUpdateInit()
	{
	}

	void onLeaveInit()
	{
	}
	//*********************************** [end] STATE: INIT ********************************************//	



	//*********************************** [start] STATE: INTRO ********************************************//	
	void onEnterIntro()
	{
		m_stateMachine.changeState(StateID.StartManage);
	}

	void onUpdateIntro()
	{
	}

	void onLeaveIntro()
	{
	}
	//*********************************** [end] STATE: INTRO ********************************************//	



	//*********************************** [start] STATE: START MANAGE *******************************************//	
	void onEnterStartManage()
	{
		if ( updateCollectorShip(eResourceType.Iridium) )
		{
			m_collectorships[1].startOverRock();
		}
		if ( updateCollectorShip(eResourceType.Carbon) )
		{
			m_collectorships[2].startOverRock();
		}
		if ( updateCollectorShip(eResourceType.Uranium) )
		{
			m_collectorships[3].startOverRock();
		}
		if ( updateCollectorShip(eResourceType.Quanta) )
		{
			m_collectorships[4].startOverRock();
		}
		
		// The hero spawns on entering only when the HQ special building is at level 3 or higher.
		if ( PrefabSingleton<CWPlayer>.instance.getSpecialBuildingLevel(Building.eSpecialBuildingType.Hq) >= 3 )
		{
			BasicSingleton<Playfield>.instance.spawnHero();
		}
	}

	public ResourceCollectorShip[] collectorships
	{
		get
		{
			return m_collectorships;
		}
	}

	void onUpdateStartManage()
	{
		// Spawns at most one ship per second: after a spawn the timer is set to 1, while with no
		// spawn it stays at or below zero and the types are retried every frame, Iridium first.
		collectorshiptimer -= Time.deltaTime;
		if (collectorshiptimer > 0)return;

		if ( updateCollectorShip(eResourceType.Iridium) )
		{
			collectorshiptimer = 1f;
			return;
		}
		if ( updateCollectorShip(eResourceType.Carbon) )
		{
			collectorshiptimer = 1f;
			return;
		}
		if ( updateCollectorShip(eResourceType.Uranium) )
		{
			collectorshiptimer = 1f;
			return;
		}
		if ( updateCollectorShip(eResourceType.Quanta) )
		{
			collectorshiptimer = 1f;
			return;
		}
	}

	// Returns true if the ship is spawned.
	bool updateCollectorShip(eResourceType rtype)
	{
		// An occupied slot blocks a second ship of the same type, and no ships spawn in the
		// tutorial galaxy.
		if ( m_collectorships[(int)rtype] != null || Singleton<StoryController>.instance.isInTutorialGalaxy() )
		{
			return false;
		}
		
		// Both the amount threshold and the cooldown must pass; a ship fully collected at
		// Time.time 100 blocks that type until 400.
		if ( PrefabSingleton<CWPlayer>.instance.GetUncollectedResourceFromBases(rtype , TimeUtil.UtcNowInUnix())  >= m_minimumAmountToCollect  && 
			 m_timesToAppearAgain[rtype] <= Time.time )
		{
            int typenum = (int)rtype;
            // Prefab names get the prefix T_ for Terran players and A_ for any other race.
            string race = (PrefabSingleton<CWPlayer>.instance.getRace() == CWPlayer.eRaceType.Terran) ? "T_" : "A_";

			switch (rtype)
			{
			case eResourceType.Iridium:
                m_collectorships[typenum] = Singleton<CWFactory>.instance.create(race + "Flyer_Cargoship_Iridium", -1, null, true).GetComponent<ResourceCollectorShip>();
				break;

			case eResourceType.Carbon:
                m_collectorships[typenum] = Singleton<CWFactory>.instance.create(race + "Flyer_Cargoship_Carbon", -1, null, true).GetComponent<ResourceCollectorShip>();
				break;

			case eResourceType.Uranium:
                m_collectorships[typenum] = Singleton<CWFactory>.instance.create(race + "Flyer_Cargoship_Uranium", -1, null, true).GetComponent<ResourceCollectorShip>();
				break;

			case eResourceType.Quanta:
                m_collectorships[typenum] = Singleton<CWFactory>.instance.create(race + "Flyer_Cargoship_Quanta", -1, null, true).GetComponent<ResourceCollectorShip>();
				break;
			}
			return true;
		}
		return false;
	}

	void onLeaveStartManage()
	{
		// Leaving management, to whatever state, removes every ship.
		destroyCollectorShips();
	}
	//*********************************** [end] STATE: START MANAGE *******************************************//	



	//*********************************** [start] STATE: LEAVE HOMEBASE **********************************************//	
	void onEnterLeaveHomebase()
	{
	}

	void onUpdateLeaveHomebase()
	{
	}

	void onLeaveLeaveHomebase()
	{
	}
	//*********************************** [end] STATE: LEAVE HOMEBASE **********************************************//	

	//Private Functions//

	void destroyCollectorShips()
	{
		for (int i = 0; i < m_collectorships.Length; ++i)
		{
			if (m_collectorships[i]  != null)
			{
				GameObject.Destroy(m_collectorships[i].gameObject);
				// Clearing the slot lets updateCollectorShip spawn this type again.
				m_collectorships[i] = null;
			}
		}
	}
	
	//Public Functions//

	public void setVisible(bool visible)
	{
		setCollectorShipsVisible(visible);
	}

	void setCollectorShipsVisible(bool visible)
	{
		for (int i = 0; i < m_collectorships.Length; ++i)
		{
			if (m_collectorships[i]  != null)
			{
				m_collectorships[i].setVisible(visible);
			}
		}
	}

	public void startManage()
	{
		m_stateMachine.changeState(StateID.Init);
	}

	public void leaveHomebase()
	{
		// Ignored unless management has started, so calls made in None, Init or Intro do nothing.
		if ( m_stateMachine.currentState == StateID.StartManage )
		{
			m_stateMachine.changeState(StateID.LeaveHomebase); 
		}
	}

	public void onReEnterHomebase()
	{
		setCollectorShipsVisible(true);
	}

	public void shipIsFullyCollected(eResourceType rtype )
	{
		// Overwrites this type's cooldown with now plus m_minimumTimeToAppearAgain.
		m_timesToAppearAgain[rtype] = Time.time + m_minimumTimeToAppearAgain;
	}
}
