/*
 * Runs the game's top-level flow as a state machine: boot (scene load, warm-up with a server
 * version check, login, initial loading), planet and galaxy-map views, replays, intro and network
 * errors. Update polls the scheduler and cloud client, animates the loading bar, records input,
 * flushes queued saves and checks for a background timeout. LateUpdate ticks the state machine
 * and, on a planet or in a replay, steps the command processor and updatable objects, several
 * times per frame at higher replay speeds. Navigation calls set the play and controller modes and
 * then call visitPlanet. visitPlanet either re-enters Planet or goes through PlanetLoading, where
 * loadPlanetDataCB builds the playfield. Save requests collect as flags plus the names of the
 * methods that asked, and are written once per frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Amazon.CognitoIdentity;
using Amazon.DynamoDBv2;
using Amazon.DynamoDBv2.Model;
using Amazon.Runtime;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

/// <summary>
/// Persistent singleton that owns the state machine and the shared navigation state. Until Start
/// runs, m_stateMachine is null: state then reports None and LateUpdate returns early.
/// </summary>
public class GameController : Singleton<GameController>
{
    public bool m_useAmazonCloudAlwaysLogin = false;

    [Tooltip("Download latest Google Sheets data on every start (otherwise load from local cache)")]
    public bool m_alwaysDownloadSheets = false;

	/// <summary>
	/// Command processor that LateUpdate steps during combat and replays, and that
	/// onEnterReplayLoading fills with replay data.
	/// </summary>
	private GameCommandProcessor _gcp = new GameCommandProcessor();
	
	protected ResourcebaseFixer m_resourcebaseFixer;
    [HideInInspector] public Matchmaking m_matchMaking;
    
    /// <summary>
    /// Names of the methods that asked for a profile or planet save since the last write. They are
    /// only printed in the save log line and cleared when that save runs.
    /// </summary>
    private HashSet<string> m_saveOrigProfile = new HashSet<string>();
    private HashSet<string> m_saveOrigPlanet = new HashSet<string>();

    /// <summary>
    /// Compared with the numeric "ID" attribute of the server version item in onServerVersion; any
    /// difference halts loading.
    /// </summary>
    private int GameVersion = 2;
    
    public bool m_freestyle = false;
    public bool m_showIntro = false;
    public bool m_alwaysAttackPlanet = false;

    /// <summary>
    /// Indexed by level through getPVPTurretModifier, which clamps out-of-range levels.
    /// </summary>
    public List<PVPTurretModifier> m_PVPTurretModifiers = new List<PVPTurretModifier>();
    public ResourceEmitter.ResourceEmitterParams resourceEmitterParams = new ResourceEmitter.ResourceEmitterParams();
    public bool m_useAmazonCloud = true;
    public bool m_loadPropsFromSheetOnFreestyle = true;
    public float m_gmZoomInFrom = 100f;
    public float m_gmZoomInTo = 2f;
    public float m_gmZoomOutFrom = 100f;
    public float m_gmZoomOutTo = 1f;
    public float m_gmZoomSpeed = 100f;
    public float m_userTimeoutSec = 300f;
    public float m_fadeSpeed = 6f;
    
    /// <summary>
    /// Current planet. Null stands for the home base: isAtHomeBase returns true and
    /// loadPlanetDataCB uses m_homeBasePlanetData.
    /// </summary>
    private Planet m_activePlanet = null;
    /// <summary>
    /// Snapshot taken in visitPlanet before the switch. isActivePlanetChanged compares it, and the
    /// opponent ids below, with the current values.
    /// </summary>
    private Planet m_lastVisitedPlanet = null;
    private uint m_lastOpponentId = 0;
    private uint m_curOppId = 0;
    /// <summary>
    /// True only while LateUpdate is running the update loop for Planet or Replay.
    /// </summary>
    private bool _updatelateupdate = false;
    /// <summary>
    /// Advanced by the clamped frame time once per game-loop pass, so at replay speed 2 it grows
    /// twice per frame.
    /// </summary>
    public static float time = 0;

    /// <summary>
    /// With an empty list, returns a newly built default modifier. A level past the end uses the
    /// last entry: with 3 entries, level 7 reads index 2.
    /// </summary>
    public PVPTurretModifier getPVPTurretModifier(int level)
    {
        if (m_PVPTurretModifiers.Count == 0)
        {
            return new PVPTurretModifier();
        }
        if (level >= m_PVPTurretModifiers.Count)
        {
            level = m_PVPTurretModifiers.Count - 1;
        }
        return m_PVPTurretModifiers[level];
    }

    public ResourcebaseFixer ResourcebaseFixer
    {
        get { return m_resourcebaseFixer; }
    }

    public Planet activePlanet
    {
        get { return m_activePlanet; }
        set { m_activePlanet = value; }
    }

    public bool updatelateupdate
    {
        get { return _updatelateupdate; }
    }

    /// <summary>
    /// Handler registered in Awake for player-interaction messages. It always queues a profile
    /// save, and also a planet save when the player owns the active home or resource base. Both are
    /// deferred, so in tutorial mode they are dropped.
    /// </summary>
    public void onPlayerInteraction(IMessage m)
    {
        if (activePlanet &&
            activePlanet.GetPlanetOwnerType() == ePlanetOwnerType.Player)
        {
            if (activePlanet.isHomeBase() || activePlanet.isResourceBase())
            {
                SavePlayerData(SaveFlags.Planet, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            }
        }
        SavePlayerData(SaveFlags.Profile, System.Reflection.MethodInfo.GetCurrentMethod().Name);
    }

    //must be flags
    [Flags]
    public enum SaveFlags
    {
        /// <summary>
        /// Bit values so that requests can be OR-combined and tested with a mask.
        /// </summary>
        None    = 0x00000,
        Profile = 0x00001,
        Planet  = 0x00002,
    }

    /// <summary>
    /// Pending save bits. Every Update in Normal play mode passes them by ref to
    /// SavePlayerData_impl, which resets them to None.
    /// </summary>
    protected SaveFlags m_saveUserData = SaveFlags.None;

    /// <summary>
    /// Always records the origination. An instant save runs at once on the parameter copy, so
    /// pending bits are untouched. Otherwise the bits are OR-ed into m_saveUserData unless the
    /// story is in tutorial mode, where the request is discarded. Example: Profile and then Planet
    /// in one frame leave Profile|Planet pending, and both are written by one flush.
    /// </summary>
    public void SavePlayerData(SaveFlags flags, string origination, bool instant=false, System.Action action=null)
    {
        if ((flags & SaveFlags.Profile) > 0 && !m_saveOrigProfile.Contains(origination)) m_saveOrigProfile.Add(origination);
        if ((flags & SaveFlags.Planet) > 0 && !m_saveOrigPlanet.Contains(origination)) m_saveOrigPlanet.Add(origination);

        if (instant)
        {
            SavePlayerData_impl(ref flags, action);
        }
        else if (!StoryController.instance.isInTutorialMode())
        {
            m_saveUserData |= flags;
        }
    }

    /// <summary>
    /// The Planet bit counts only when the active planet is the one on the playfield, is
    /// player-owned and is a home or resource base. A home-base save also copies the planet data
    /// into the profile and adds the Profile bit, so the profile written below holds the new base.
    /// Planet requests that fail these checks are not retried, because the bits are cleared at the
    /// end.
    /// </summary>
    private void SavePlayerData_impl(ref SaveFlags flags, System.Action action=null)
    {
        if ((flags & SaveFlags.Planet) != 0 
            && activePlanet && Playfield.instance.m_planet == activePlanet 
            && activePlanet.GetPlanetOwnerType() == ePlanetOwnerType.Player)
        {
            if (activePlanet.isHomeBase() || activePlanet.isResourceBase())
            {
                // Lists every collected caller in one line, e.g. "Saving planet [
                // onPlayerInteraction genLoot ]", then forgets them.
                PSLog.Game.N("Saving planet [ " + m_saveOrigPlanet.Aggregate(string.Empty,(current, p) => current + p + " ") + "]");
                m_saveOrigPlanet.Clear();

                activePlanet.SavePlanetUpdatedByPlayfield(action);
                  
                if (activePlanet.isHomeBase())
                {
					// The profile's homebase now refers to the active planet's data object, and
					// the forced Profile save below writes it.
					CWPlayer.instance.m_playerProfile.homebase = activePlanet.data;

                    flags |= SaveFlags.Profile;
                    
                    // Adds this method's own name, so the profile log shows the save was forced by
                    // a home-base save.
                    if (!m_saveOrigProfile.Contains(System.Reflection.MethodInfo.GetCurrentMethod().Name))
                    {
                        m_saveOrigProfile.Add(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                    }
                }
            }
        }

        if ((flags & SaveFlags.Profile) != 0)
        {
            PSLog.Game.N("Saving profile [ " + m_saveOrigProfile.Aggregate(string.Empty,(current, p) => current + p + " ") + "]");
            m_saveOrigProfile.Clear();
            CWPlayer.instance.savePlayerProfile();
        }

        // Clears the caller's variable. When called from Update, this empties m_saveUserData.
        flags = SaveFlags.None;
    }

    public GameCommandProcessor gcp { get { return _gcp; } }

    public StateID state
    {
        get
        {
            if (m_stateMachine == null)
            {
                return StateID.None;
            }
            return m_stateMachine.currentState;
        }
    }
    
    /// <summary>
    /// Normal or Replay. It decides whether Update flushes saves and how many game-loop passes
    /// LateUpdate runs.
    /// </summary>
    public GameCommandProcessor.Mode m_playMode = GameCommandProcessor.Mode.Normal;

    private StateMachine<StateID> m_stateMachine = null;
    
	public bool m_restart = false;
	/// <summary>
	/// Set to -3 on warm-up entry. RunWarmupAsync adds one and onWarmupAsyncItemComplete subtracts
	/// one, changing to Login at zero. Login is also entered from onUpdateWarmingUp once the
	/// loading screen exists.
	/// </summary>
	private int m_WarmupAsyncCounter = 0;
	private AsyncOperation m_planetLoadAP = null;
	private AsyncOperation m_uiLoadAP = null;

	/// <summary>
	/// Set only after a passing version check. onUpdateInitialLoading waits on it, so loading
	/// cannot get past InitialLoading without that check.
	/// </summary>
	private bool m_isServerCheckFinished=false;
	/// <summary>
	/// Reset to 0 on entering Login. onUpdateLogin waits for it to become nonzero before starting
	/// profile init, unless the cloud is disabled.
	/// </summary>
	public uint playerID = 0;

	private int m_nLoadJobs;
	/// <summary>
	/// Count of finished load steps. updateLoadingBar uses it as an index into lbAddSliceSizes.
	/// </summary>
	private int m_loadedCnt = 0;
	private float m_loadingPerc = 0;
	private float[] lbAddSliceSizes;
	public float m_loadingBarSpeed = 30f;
	private int lbFullTime;
	/// <summary>
	/// Fraction of the bar per slice unit. The slice table below sums to 64, so one unit is 1/64.
	/// </summary>
	private float lbPercSize;
    //						    Matchmaking, CWFactory,  OffCtrl,  PlanetSc, UIscene, FileIndex, Homebas, ResBase,  Finalize
    private float[] lbSliceSizes = { 4,       3,        1,        1,        1,       2,         21,       21,       10 };

	/// <summary>
	/// Parent job from onEnterLogin with four child jobs. onUpdateInitialLoading waits until it
	/// stops running.
	/// </summary>
	private Job factoryInitJob;
	/// <summary>
	/// True after boot or restart. The first Planet entry clears it and schedules
	/// OfferController.onLogin 2 s later.
	/// </summary>
	private bool m_firstPlanetEnter = true;

	/// <summary>
	/// Limits profile init in onUpdateLogin to one call per login. restartGame resets it.
	/// </summary>
	private bool OnlyOnce=false;
	/// <summary>
	/// Limits the uid check and privacy dialog to one attempt per login. If the check fails, it is
	/// not retried and the state stays Login.
	/// </summary>
	private bool m_chOnce = false;

	/// <summary>
	/// Order matters: Update enables the background timeout only for states after InitialLoading.
	/// GoogleTest is never registered with the state machine.
	/// </summary>
	public enum StateID
	{
		None,
		LoadingScene,
		WarmingUp,
		Login,
		InitialLoading,
		PlanetLoading,
		Intro,
		Planet,
		GalaxyMap,
		ReplayLoading,
		Replay,
		GoogleTest,
		NetworkError,
		Paused,
	}

	/// <summary>
	/// showScene acts only on GalaxyMap and Planet. Login and Title do nothing, and the other
	/// values have no case.
	/// </summary>
	private enum SceneID
	{
		GalaxyMap,
		Planet,
		Title,
		Login,
		Loading,
		Last
	}

	/// <summary>
	/// Values of the numeric "ServerStatus" attribute on the server version item.
	/// </summary>
	private enum ServerStatus
	{
		OK = 0,
		Maintenance = 1,
	}

	private bool m_gmapLoaded;

    /// <summary>
    /// Set during warm-up on devices with under 1600 MB of memory. When true, onEnterPlanetLoading
    /// takes the empty branch instead of the home-base Resources.UnloadUnusedAssets call.
    /// </summary>
    private bool m_cleanupEveryLoad = false;

	/// <summary>
	/// Progress of the network error screen. At 0 it ensures the UI scene, at 1 it shows the
	/// screen, and at int.MaxValue it is finished.
	/// </summary>
	int m_onNetworkErrorCounter = 0;
	NetworkError m_networkError;
	/// <summary>
	/// Home-base data used whenever activePlanet is null; filled by loadHomeBasePlanetData.
	/// </summary>
	PlanetData m_homeBasePlanetData = new PlanetData();

	/// <summary>
	/// Set by the replayBattle callback together with replayStream and read by
	/// onEnterReplayLoading.
	/// </summary>
	private uint m_replayTimeStamp;
	private System.IO.MemoryStream replayStream;
	[NonSerialized]
	[HideInInspector]
	public HomebaseAttacked replayEvent;

	/// <summary>
	/// Starts true. Only a passing version check clears it, and entering Paused sets it again.
	/// </summary>
	private bool m_errorPaused = true;

	private bool m_isAnimPLaying;
	private float m_zoomFrom;
	private float m_zoomTo;
	private float m_zoomAnimPos;
	private float m_zoomAnimSpeed;
	private System.Action m_zoomEndCallBack;
	private Vector3 m_zoomAnimTargetPos = default(Vector3);
	private Vector3 m_zoomAnimTargetPosOri = default(Vector3);

	/// <summary>
	/// Requests a troop-upgrade refresh and does nothing else in freestyle. GalaxyMap deactivates
	/// the playfield objects, activates the map scene (the tutorial one if needed), swaps the roots
	/// and fires the map's postponed effects. Planet activates the planet scene and swaps the
	/// roots. At the home base it queues challenge effects and fires the home-base ones, then
	/// reactivates the playfield.
	/// </summary>
	private void showScene(SceneID sid)
	{
		TroopInstantUpgrade.requestUpdate();
			
		if (isFreestyle())
		{
			return;
		}
        
        CollectResourceSpawner.destroyAllParticles();
        
		switch (sid)
		{
			case SceneID.GalaxyMap:
				BasicSingleton<PlayfieldPlayerController>.instance.gameObject.SetActive(false);
				BasicSingleton<Playfield>.instance.gameObject.SetActive(false);
				PrefabSingleton<HomeBaseController>.instance.setVisible(false);

				// Must be the same scene name that onEnterInitialLoading loaded, or SetActiveScene
				// gets an invalid scene.
				Scene galaxyScene = SceneManager.GetSceneByName(StoryController.instance.isInTutorialGalaxy() ? "galaxymap_tutorial" : "galaxymap");
				SceneManager.SetActiveScene(galaxyScene);

				//galaxyMap
				CWScene<PlanetRoot>.instance.hide();

                FlyerCargoAmountDisplay.destroyAllInstances();
    
				CWScene<GalaxyMapRoot>.instance.show();

                CWPlayer.instance.firePostponedEffects(CWPlayer.PostponedEffectLocation.GalaxyMap);
                
				break;
			case SceneID.Planet:
                var galaxyMapSceneProfiler = Profiler.start("SceneID.Planet");

                Scene planetScene = SceneManager.GetSceneByName("planet");
                SceneManager.SetActiveScene(planetScene);
                
                //hide gmap if not made already
                if( CWScene<GalaxyMapRoot>.instance ) CWScene<GalaxyMapRoot>.instance.hide();

                CWScene<PlanetRoot>.instance.show();

                PSLog.Log(PSLog.FileFlag.Game, PSLog.Level.Normal, "showScene SceneID.Planet finished in {0}ms", galaxyMapSceneProfiler.stop());
                LoadingAnimation.hideAnimation("ViewLeaderboardPlanet");
                
                if (isAtHomeBase())
                {
                    var radarLevel = CWPlayer.instance.getSpecialBuildingLevel(Building.eSpecialBuildingType.Radar);
                    // The challenge effect needs a radar. It is queued when the active event id
                    // equals the calendar id, is nonzero and differs from the stored "EventID",
                    // which reads as -1 when missing.
                    if (radarLevel > 0)
                    {
                        var lastKnownEventId = UserProfile.GetInt("EventID", -1);
                        DateTime cd1, cd2;
                        var eventId = CWPlayer.instance.GetActiveEventId(out cd1, out cd2, true);
                        var eventId2 = CWPlayer.instance.GetCalendarEventId();
                        if (eventId2 == eventId && eventId != 0 && eventId != lastKnownEventId)
                        {
                            CWPlayer.instance.addPostponedEffectEvent(CWPlayer.PostponedEffectType.ChallengeStarted, null);
                        }
                    }
                    // Only for players already in an alliance, or whose HQ level meets the minimum
                    // to join a faction.
                    if (CWPlayer.instance.m_playerProfile.allid != 0 || CWPlayer.instance.getSpecialBuildingLevel(Building.eSpecialBuildingType.Hq) >= Singleton<GameData>.instance.m_allianceMisc.MinimumHQLevelToJoinAFaction)
                    {
                        var lastKnownEventId = UserProfile.GetInt("AllEventID", -1);
                        var playerAllianceCompetitiveEventId = CWPlayer.instance.m_playerProfile.prestid;
                        
                        var six = CWPlayer.instance.GetCalendarEventIdAlliance();
                        
                        
                        // Queued only for a new calendar alliance event that differs from the
                        // player's prestid, when the player has not joined it, or has finished it
                        // while in an alliance.
                        if (lastKnownEventId != six && playerAllianceCompetitiveEventId!=six )
                        {
                            var activeState = CWPlayer.instance.getStateOfAllianceCompetitiveEvent(playerAllianceCompetitiveEventId);
                            if (activeState == WeeklyEventGuiController.EventGuiStateEnum.AllianceNotJoined || (activeState == WeeklyEventGuiController.EventGuiStateEnum.AllianceFinished && CWPlayer.instance.m_playerProfile.allid != 0))
                            {
                                CWPlayer.instance.addPostponedEffectEvent(CWPlayer.PostponedEffectType.AllianceChallengeStarted, null);
                            }
                            
                        }
                    }
                    CWPlayer.instance.firePostponedEffects(CWPlayer.PostponedEffectLocation.HomeBase);
                }
                
                BasicSingleton<PlayfieldPlayerController>.instance.gameObject.SetActive(true);
                BasicSingleton<Playfield>.instance.gameObject.SetActive(true);
                PrefabSingleton<HomeBaseController>.instance.setVisible(true);

                LoadingAnimation.hideAnimation("planetLoading");
                
                break;
			case SceneID.Login:
				break;
			case SceneID.Title:
				break;
		};

	}

	/// <summary>
	/// Registers the handlers once, then changes to None. None's enter handler moves on to
	/// LoadingScene at once, so each call starts the boot chain. Paused has only an enter handler.
	/// </summary>
	private void initStateMachine()
	{
		if (m_stateMachine == null)
		{
			m_stateMachine = new StateMachine<StateID>();

            m_stateMachine.logToFile = PSLog.FileFlag.Game;
			
			m_stateMachine.addState(StateID.None, this.onEnterNone);
			m_stateMachine.addState(StateID.LoadingScene, this.onEnterLS, onUpdateLS);
			m_stateMachine.addState(StateID.WarmingUp, this.onEnterWarmingUp, this.onUpdateWarmingUp, this.onLeaveWarmingUp);
			m_stateMachine.addState(StateID.Login, this.onEnterLogin, this.onUpdateLogin, this.onLeaveLogin);
			m_stateMachine.addState(StateID.InitialLoading, this.onEnterInitialLoading, this.onUpdateInitialLoading, this.onLeaveInitialLoading);
			m_stateMachine.addState(StateID.Intro, this.onEnterIntro, this.onUpdateIntro, this.onLeaveIntro);
			m_stateMachine.addState(StateID.PlanetLoading, this.onEnterPlanetLoading, this.onUpdatePlanetLoading, this.onLeavePlanetLoading);
			m_stateMachine.addState(StateID.Planet, this.onEnterPlanet, this.onUpdatePlanet, this.onLeavePlanet);
			m_stateMachine.addState(StateID.GalaxyMap, this.onEnterGalaxyMap, this.onUpdateGalaxyMap, this.onLeaveGalaxyMap);
			m_stateMachine.addState(StateID.ReplayLoading, this.onEnterReplayLoading, this.onUpdateReplayLoading, this.onLeaveReplayLoading);
			m_stateMachine.addState(StateID.Replay, this.onEnterReplay, this.onUpdateReplay, this.onLeaveReplay);
			m_stateMachine.addState(StateID.NetworkError, this.onEnterNetworkError, this.onUpdateNetworkError, this.onLeaveNetworkError);
			m_stateMachine.addState(StateID.Paused, this.onEnterPaused);
		}

		m_stateMachine.changeState(StateID.None);
	}

	void onEnterLS()
	{

	}

	/// <summary>
	/// Stays here until the active scene reports loaded, then starts warm-up.
	/// </summary>
	void onUpdateLS()
	{
		if (SceneManager.GetActiveScene().isLoaded)
		{
			m_stateMachine.changeState(StateID.WarmingUp);
		}
	}

	private void onEnterPaused()
	{
		m_errorPaused = true;
	}

	private void onEnterNone()
	{
		m_stateMachine.changeState(StateID.LoadingScene);
	}

	/// <summary>
	/// Coroutines run as Job children from onEnterLogin. Each does its work synchronously and then
	/// yields once.
	/// </summary>
	private IEnumerator CWFactoryInitCR()
	{
		CWFactory.instance.initialize();
		yield return null;
	}

	private IEnumerator GameDataInitCR()
	{
		Singleton<GameData>.instance.loadData(m_alwaysDownloadSheets);
        yield return null;
	}

	private IEnumerator FileIndexInitCR()
	{
		FileIndexing.Init();
		yield return null;
	}

	private IEnumerator OfferInitCR()
	{
		PSLog.IAP.V("OfferController.initialize at {0}", Time.realtimeSinceStartup);
		yield return OfferController.instance.initialize();
		PSLog.IAP.V("OfferController.initialize finished at {0}, offers should be ready", Time.realtimeSinceStartup);
	}

	private IEnumerator PlanetSceneLoadCR()
	{
		// Additive, so the planet scene sits next to the loading and map scenes.
		SceneManager.LoadScene("planet", LoadSceneMode.Additive);
		yield return null;
	}

	private IEnumerator UISceneLoadCR()
	{
		SceneManager.LoadScene("uiscene", LoadSceneMode.Additive);
		yield return null;
	}

	/// <summary>
	/// On restart, destroys the game singletons so the next access builds fresh ones, and re-arms
	/// the first-planet offer. Then it starts the identity fetch and creates the scheduler and
	/// attribution singletons. It logs the device, lowers some resolutions, picks quality by
	/// memory, keeps the screen awake, loads the loading screen, and starts the version check and
	/// game data load.
	/// </summary>
	void onEnterWarmingUp()
	{
		if (m_restart)
		{
            Singleton<GoogleSheetsData>.destroy();
            
            IntroCamera.destroy();
    
            if( BasicShadowManager.isCreated() )
            {
                BasicShadowManager.instance.cleanUp();
                BasicShadowManager.destroy();
            }
            
			MailSystem.destroy();
			EconomyController.destroy();
			GameData.destroy();
			ChatController.destroy();
			IAPController.destroy();
			PlanetController.destroy();
			CWPlayFab.destroy();
			Scheduler.destroy();
			StoryController.destroy();
			UIElementModifierController.destroy();
			IntroController.destroy();
			CWFactory.destroy();
			AppsFlyerController.destroy();
			AchievementController.destroy();
			BattleController.destroy();
			HomeBaseController.destroy();
			NewUserPrefab.destroy();
			CWPlayer.destroy();
			ResourceBaseController.destroy();
			UnitVoiceManager.destroy();
			AmazonCloud.destroy();
			ScreenFader.destroy();
            Playfield.destroy();
			PlayfieldDataController.destroy();
			PlayfieldCameraController.destroy();
            PlayfieldPlayerController.destroy();
            CWTerrain.clear();
			GalaxyMapAreaEditor.destroy();
			GalaxyMapController.destroy();
            Pathfinder.destroy();
            SceneLoader.destroy();
            ScreenFader.destroy();
			OfferController.destroy();
        
			m_firstPlanetEnter = true;
			m_restart = false;
		}

        AmazonCloud.instance.getIdentityId(); //start fetching identity

		// Reading instance creates these singletons; the locals are not used further.
		Scheduler scheduler = Scheduler.instance;
		AppsFlyerController appsFlyer = AppsFlyerController.instance;
        
        PSLog.Log(PSLog.FileFlag.Common, PSLog.Level.Normal, "Device: " + SystemInfo.deviceModel + ", DeviceName: " + SystemInfo.deviceName + ", DeviceType: " + SystemInfo.deviceType);
        var sysmem = SystemInfo.systemMemorySize;
        PSLog.Log(PSLog.FileFlag.Common, PSLog.Level.Normal, "System Memory Size: " + sysmem);

        m_cleanupEveryLoad = false;

        //1440p device issue
        if (Screen.width == 2560 && Screen.height == 1440)
        {
            Screen.SetResolution(1920, 1080, true);
        }
        else if (Screen.width == 1440 && Screen.height == 2560)
        {
            Screen.SetResolution(1080, 1920, true);
        }
        //almost perfect 4:3 device
        else if (Screen.width == 2048 && Screen.height == 1536)
        {
            Screen.SetResolution(2048, 1536, true);
        }
        else if (Screen.width == 1536 && Screen.height == 2048)
        {
            Screen.SetResolution(1536, 2048, true);
        }
        else if (Screen.width == 1920 && Screen.height == 1080)
        {
            // Full-HD screens render at 1280x720 and 1440p screens at 1920x1080. The 2048x1536
            // branches set the size they already have.
            Screen.SetResolution(1280, 720, true);
        }
        else if (Screen.width == 1080 && Screen.height == 1920)
        {
            Screen.SetResolution(720, 1280, true);
        }
            
		// systemMemorySize is in MB. 1500 MB gives quality 2, memory profile 3 and cleanup on
		// every load. 2000 gives quality 1 and profile 2. 3000 gives quality 0 and profile 1. 5000
		// gives quality 0 and profile 0.
		if (sysmem < 1600)
		{
			PSLog.Log(PSLog.FileFlag.Common, PSLog.Level.Normal, "Switch graphics quality to Very Low");
			QualitySettings.SetQualityLevel(2, true);
            CWScreen.m_memoryProfile = 3;
            m_cleanupEveryLoad = true;
		}
		else if (sysmem < 2600)
		{
			PSLog.Log(PSLog.FileFlag.Common, PSLog.Level.Normal, "Switch graphics quality to Low");
			QualitySettings.SetQualityLevel(1, true);
            CWScreen.m_memoryProfile = 2;
		}
		else
		{
			PSLog.Log(PSLog.FileFlag.Common, PSLog.Level.Normal, "Switch graphics quality to High");
			QualitySettings.SetQualityLevel(0, true);
			if (sysmem < 4000)
            {
                CWScreen.m_memoryProfile = 1;
            }
            else
            {
                CWScreen.m_memoryProfile = 0;
            }
		}
		// Stays on until NetworkError entry restores the system setting.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		PSLog.Log(PSLog.FileFlag.Common, PSLog.Level.Normal, "Set Screen Timeout to inifinite!");

		LoadingScreen.load();

		// Resets the idle and background timers so a restarted session does not time out at once.
		m_WarmupAsyncCounter = -3;
		m_lastTouch = 0;
		m_lastUpdate = 0;
		startCheckServerVersion();
		Singleton<GameData>.instance.loadData(m_alwaysDownloadSheets);
	}

	/// <summary>
	/// Goes to Login as soon as the loading screen exists, without waiting for the version check.
	/// That check is enforced later: failure moves to Paused, and InitialLoading waits for
	/// m_isServerCheckFinished.
	/// </summary>
	void onUpdateWarmingUp()
	{
		if (!LoadingScreen.hasInstance())
		{
			return;
		}

		m_stateMachine.changeState(StateID.Login);
	}

    /// <summary>
    /// Reads the item with NextID "Version" from the "NextPlayerID" DynamoDB table using public
    /// read-only access. onServerVersion handles the result.
    /// </summary>
    void startCheckServerVersion()
    {
        GetItemRequest gir = new GetItemRequest
        {
            TableName = "NextPlayerID",
            Key = new Dictionary<string, AttributeValue> { { "NextID", new AttributeValue { S = "Version" } } }
        };

        RunWarmupAsync(() => AmazonCloud.instance.getItem(gir, onServerVersion, GameData.AccessRights.READONLY_PUBLIC));
    }

	/// <summary>
	/// Counts the request before running it, so a completion that fires synchronously decrements a
	/// count that already includes it.
	/// </summary>
	public void RunWarmupAsync(Action a)
	{
		m_WarmupAsyncCounter++;
		a();
	}

	/// <summary>
	/// An exception moves to Paused. Allowed app versions come from the comma lists "AltVersion",
	/// "AltVersions" and "AndroidVersion". Loading goes on only when the numeric "ID" equals
	/// GameVersion and Application.version is in the list. Example: "AltVersions" "1.2,1.3", app
	/// "1.3", ID 2 passes.
	/// </summary>
	void onServerVersion(AmazonServiceResult<GetItemRequest, GetItemResponse> result)
	{
		if (result.Exception != null)
		{
			PSLog.Log(PSLog.FileFlag.Network, PSLog.Level.Error, "Server version exception " + result.Exception);
			m_stateMachine.changeState(StateID.Paused);
			return;
		}

		GetItemResponse gir = result.Response;
		var tags = gir.Item;

		String userAppVersion = Application.version;
		String altVers = null;
		var allowedVersions = new List<string>();
		// If alternate appversions available, add those
		if (tags.ContainsKey("AltVersion"))
		{
			altVers = tags["AltVersion"].S;
			if (!String.IsNullOrEmpty(altVers))
			{
				allowedVersions.AddRange(altVers.Split(','));
			}
		}
		// allow multiple versions by using a Set
		if (tags.ContainsKey("AltVersions"))
		{
			altVers = tags["AltVersions"].S;
			if (!String.IsNullOrEmpty(altVers))
			{
				allowedVersions.AddRange(altVers.Split(','));
			}
		}

		// Maintenance mode status - server is intentionally prevented from accepting connections
		if (!allowedVersions.Contains(userAppVersion) && tags.ContainsKey("ServerStatus"))
		{
			int sStatus = int.Parse(tags["ServerStatus"].N);
			switch (sStatus)
			{
				case (int) ServerStatus.Maintenance:
					LoadingScreen.instance.showMessageWindow(LoadingScreen.MessageType.ServerMaintenance);
					return;
				case (int) ServerStatus.OK:
				default:
					break;
			}
		}

		string rawAppVersion = null;
		if (tags.ContainsKey("AndroidVersion"))
		{
			rawAppVersion = tags["AndroidVersion"].S;
		}
		if (!String.IsNullOrEmpty(rawAppVersion))
		{
			allowedVersions.AddRange(rawAppVersion.Split(','));
		}

		int gameversion = int.Parse(tags["ID"].N);
		if (GameVersion == gameversion &&
		    allowedVersions.Contains(userAppVersion))
		{
			onWarmupAsyncItemComplete();
		}
		else
		{
			Debug.LogError("Player game version differs from server-required version. Game load halted.");
			LoadingScreen.instance.showMessageWindow(LoadingScreen.MessageType.ServerVersionMismatch);
			m_stateMachine.changeState(StateID.Paused);
			return;
		}

		// Lets InitialLoading finish and clears the pause flag.
		m_isServerCheckFinished = true;
		m_errorPaused = false;
	}

	void onWarmupAsyncItemComplete()
	{
		if ((--m_WarmupAsyncCounter) == 0)
		{
			m_stateMachine.changeState(StateID.Login);
		}
	}

	/// <summary>
	/// Reading instance creates the mail singleton before login continues.
	/// </summary>
	void onLeaveWarmingUp()
	{
		var mms = MailSystem.instance;
	}

	/// <summary>
	/// Unloads the first loaded scene with that name. Does nothing if none is loaded.
	/// </summary>
	public static void UnloadSceneIfLoaded(String scene)
	{
		for (int i = 0; i < SceneManager.sceneCount; i++)
		{
			if (SceneManager.GetSceneAt(i).name == scene)
			{
				SceneManager.UnloadScene(scene);
                PSLog.Log(PSLog.FileFlag.Game, PSLog.Level.Normal, "Unloading loaded " + scene);
				return;
			}
		}
	}

	/// <summary>
	/// A scene that is already loaded is made active instead of loaded twice. The logged time
	/// covers only the LoadScene call, since Unity finishes the load on a later frame.
	/// </summary>
	public static void LoadSceneIfNotLoaded(string scene, LoadSceneMode mode)
	{
		for (int i = 0; i < SceneManager.sceneCount; i++)
		{
			if (SceneManager.GetSceneAt(i).name == scene)
			{
                //loaded scene should be active
                SceneManager.SetActiveScene(SceneManager.GetSceneAt(i));
                PSLog.Log(PSLog.FileFlag.Game, PSLog.Level.Normal, "Not loading scene, already loaded " + scene);
                return;
            }
		}

        var loadSceneProfiler = Profiler.start("loadscene: " + scene);
		SceneManager.LoadScene(scene, mode);
        Debug.Log("scene " + scene + " loaded in: " + loadSceneProfiler.elapsedTime);
	}

	/// <summary>
	/// Cleans up and resets the loading and login guards. m_restart makes warm-up entry destroy the
	/// singletons and makes onLeavePlanet skip its work. Then it unloads the loaded scenes, returns
	/// to WarmingUp and marks the player as needing init.
	/// </summary>
	public void restartGame()
	{
		PSLog.Game.W("GAME IS RESTARTING");
        
		cleanUp();

		PlayfieldCameraController.onRestart();
		m_loadedCnt = 0;
		m_loadingPerc = 0;
		m_chOnce = false;
        
        CWPlayer.instance.clearBackupTroops();
        
        ScreenFader.instance.enableRender( false );

		OnlyOnce = false;
		m_restart = true;
		if (HomeBaseController.instance)
		{
			HomeBaseController.instance.onRestartGame();
		}
        
		GUIController.instance.onRestartGame();
		OfferController.instance.onRestartGame();
		UnloadSceneIfLoaded("uiscene");
		UnloadSceneIfLoaded("loadingscreen");
		UnloadSceneIfLoaded("planet");
		LoginUser.destroy();
		AdsManager.instance.onRestartGame();
		m_stateMachine.changeState(StateID.WarmingUp);
		CWPlayer.LoadingState = CWPlayer.ePlayerLoadingState.NEEDINIT;
		
		FileIndexing.reset();
		
		UnloadSceneIfLoaded("galaxymap");
		UnloadSceneIfLoaded("galaxymap_tutorial");

        DBG.GLOBAL.clear();
	}
    
	/// <summary>
	/// Moves the bar to the next slice and restarts the in-slice animation. Does nothing while the
	/// loading screen is hidden. Both variants match the job callback signature and ignore their
	/// argument.
	/// </summary>
	void nudgeLoadingProgressBar(bool killed)
	{
		if (!LoadingScreen.isVisible())
		{
			return;
		}
		m_loadingPerc = 0;
		m_loadedCnt++;
	}
	void nudgeLoadingProgressBar2(bool killed)
	{
		if (!LoadingScreen.isVisible())
		{
			return;
		}
		m_loadingPerc = 0;
		m_loadedCnt++;
	}

	/// <summary>
	/// With the slice table this gives cumulative fractions 4/64=0.0625, 7/64, 8/64, 9/64, 10/64,
	/// 12/64=0.1875, 33/64, 54/64 and 64/64=1. Must run before updateLoadingBar reads
	/// lbAddSliceSizes.
	/// </summary>
	private void initLoadingBar()
	{
		lbFullTime = 0;
		foreach (var s in lbSliceSizes)
		{
			int tt = (int)s;
			lbFullTime += tt;
		}

		lbPercSize = 1f / lbFullTime;
		lbAddSliceSizes = new float[lbSliceSizes.Length];
		float add = 0;
		for (int i = 0; i < lbSliceSizes.Length; i++)
		{
			add = add + lbSliceSizes[i] * lbPercSize;
			lbAddSliceSizes[i] = add;
		}
	}

	/// <summary>
	/// The bar is the end of slice m_loadedCnt plus m_loadingPerc, which grows by m_loadingBarSpeed
	/// per second, capped at the end of the next slice. Example: max 100, m_loadedCnt 0, after 0.5
	/// s: 15 + 6.25 = 21.25, capped to 100*7/64 ≈ 10.94.
	/// </summary>
	void updateLoadingBar()
	{
		if (!LoadingScreen.isVisible())
		{
			return;
		}
        

		m_loadingPerc += Time.deltaTime * m_loadingBarSpeed;

		int mls =  Mathf.Max(m_loadedCnt, 0);
		if (mls >= lbAddSliceSizes.Length) { mls = lbAddSliceSizes.Length - 1; }
		float plusAvailable = LoadingScreen.instance.getProgressBarMaxValue() * lbAddSliceSizes[mls];
		float perc_add = m_loadingPerc + plusAvailable;

		mls = m_loadedCnt + 1;
		if (mls >= lbAddSliceSizes.Length)
		{
			mls = lbAddSliceSizes.Length - 1;
		}
		if (perc_add > LoadingScreen.instance.getProgressBarMaxValue() * lbAddSliceSizes[mls])
		{
			perc_add = LoadingScreen.instance.getProgressBarMaxValue() * lbAddSliceSizes[mls];
		}

		LoadingScreen.instance.setProgressBar( perc_add );
	}

	/// <summary>
	/// Starts the factory job with children for offers, the planet scene, the UI scene and the file
	/// index. Each child and the parent nudge the bar when done. LoginUser.touch creates the login
	/// object, which supplies playerID.
	/// </summary>
	private void onEnterLogin()
	{
		PSLog.Game.V("onEnterLogin - begin");

		playerID = 0;
		factoryInitJob = Job.create(CWFactoryInitCR(), /*abortOnException=*/ false, nudgeLoadingProgressBar2);
        
		factoryInitJob.createAndAddChildJob(OfferInitCR(), nudgeLoadingProgressBar);
        
		Job planetSceneLoadJob = factoryInitJob.createAndAddChildJob(PlanetSceneLoadCR(), nudgeLoadingProgressBar);
		Job uiSceneLoadJob = factoryInitJob.createAndAddChildJob(UISceneLoadCR(), nudgeLoadingProgressBar);
        Job fileIndexJob = factoryInitJob.createAndAddChildJob(FileIndexInitCR(), nudgeLoadingProgressBar);

		// Four child jobs plus two gives 6.
		m_nLoadJobs = factoryInitJob.nChildJobs + 2;
		factoryInitJob.start();

        
		LoginUser.touch();
	}
    
	/// <summary>
	/// Once playerID arrives, or the cloud is off, starts profile init once. After the profile is
	/// loaded and SceneLoader has finished, and once the PlayFab id and the profile exist, runs the
	/// uid check. If it passes, InitialLoading follows when the privacy and terms dialog is done.
	/// </summary>
	void onUpdateLogin()
	{
		if (!OnlyOnce)
		{
			if (playerID != 0 || !m_useAmazonCloud)
			{
				OnlyOnce = true;
				PSLog.Log(PSLog.FileFlag.Game, PSLog.Level.Normal, "Player profile init needed");
				CWPlayer.LoadingState = CWPlayer.ePlayerLoadingState.NEEDINIT;
				CWPlayer.m_playerid = playerID;

				CWPlayer.instance.initPlayerProfile(m_useAmazonCloud);
			}
		}

		if (CWPlayer.LoadingState == CWPlayer.ePlayerLoadingState.LOADED
		    && SceneLoader.instance.isFinished())
		{
			PSLog.Log(PSLog.FileFlag.Game, PSLog.Level.Normal, "Player profile loaded");
			if (!m_chOnce && CWPlayFab.isCreated() && !string.IsNullOrEmpty(CWPlayFab.instance.PlayFabId) &&
				CWPlayer.isCreated() && CWPlayer.instance.m_playerProfile != null)
			{
				m_chOnce = true;
				if (CWPlayer.instance.CheckUidConsistency())
				{
					LoginUser.instance.RegisterOnConversionTable();
					// Loading goes on once the player has accepted the privacy and terms (at once if they did before).
					PrivacyAndTermsDialog.sm_doneAction = () => m_stateMachine.changeState(StateID.InitialLoading);
					LoadingScreen.instance.m_privacyAndTerms.showIfNecessary();
    
				}
			}
		}
	}

	/// <summary>
	/// Runs the post-login setup (tracking id, stats, story init, login teardown, bar nudge) only
	/// when the next state continues loading, not for NetworkError or Paused.
	/// </summary>
	private void onLeaveLogin()
	{
		if (m_stateMachine.m_nextState.m_label != StateID.NetworkError
			&& m_stateMachine.m_nextState.m_label != StateID.Paused)
		{
			PSLog.Game.V("GameController onLeaveLogin begin");
            
            PSLog.Game.N("LOGIN - TrackingManager.SetUserID");
			TrackingManager.instance.SetUserID();
            
            PSLog.Game.N("LOGIN - GameStats.OnLogin");
			GameStats.instance.OnLogin();
			StoryController.instance.Init();
			LoginUser.destroy();

			PSLog.Game.V("GameController onLeaveLogin end");
			nudgeLoadingProgressBar(false);
		}
	}

	/// <summary>
	/// The tutorial flag picks the same map scene name that showScene later activates.
	/// </summary>
	private void onEnterInitialLoading()
	{
		PSLog.Game.V("GameController onEnterInitialLoading begin");
		
		SceneManager.LoadScene((StoryController.instance.isInTutorialGalaxy() ? "galaxymap_tutorial" : "galaxymap"), LoadSceneMode.Additive);
        
		PSLog.Game.V("GameController onEnterInitialLoading end");
	}

	/// <summary>
	/// Waits for the version check, the galaxy map root, the factory job and the loaded profile,
	/// then collects the planets and shows the intro or loads the first planet.
	/// </summary>
	private void onUpdateInitialLoading()
	{
		if (!DBG.GLOBAL.VAR(m_isServerCheckFinished, "m_isServerCheckFinished"))
		{
			return;
		}
		if (CWScene<GalaxyMapRoot>.instance != null
		    && !DBG.GLOBAL.VAR(factoryInitJob.isRunning, "factoryInitJob.isRunning")
		    && DBG.GLOBAL.VAR(CWPlayer.LoadingState, "CWPlayer.LoadingState") == CWPlayer.ePlayerLoadingState.LOADED)
		{
			PSLog.Log(PSLog.FileFlag.Game, PSLog.Level.Normal, "onUpdateInitialLoading - Player profile loaded2");
			onGalaxyMapLoaded();
			m_stateMachine.changeState(m_showIntro ? StateID.Intro : StateID.PlanetLoading);
		}
	}

	private void onLeaveInitialLoading()
	{
	}

	void onSceneLoaded()
	{
	}

	/// <summary>
	/// Collects every Planet under the map root, inactive ones included, and starts at the home
	/// base. With m_lastVisitedPlanet still null, the first planet load counts as a change.
	/// </summary>
	void onGalaxyMapLoaded()
	{
		PlanetController.instance.Planets = CWScene<GalaxyMapRoot>.instance.GetComponentsInChildren<Planet>(true);
		m_activePlanet = PlanetController.instance.Homebase;
		nudgeLoadingProgressBar(false);
	}

	void unloadUnusedScenes()
	{
		UnloadSceneIfLoaded("intro");
		UnloadSceneIfLoaded("loadingscreen");
	}

	void loadmap()
	{
	}

	void hideLoadingScreen()
	{
		LoadingScreen.hide();
	}

    /// <summary>
    /// Hides the loading screen after 0.5 s and schedules offers on the first entry. When the
    /// planet changed it leaves a previous home base, then triggers "homebaseattacked" actions and
    /// shows the planet scene. It then does home-base, resource-base or freestyle setup and picks
    /// the screens. Invoke names methods as strings, so renaming hideLoadingScreen or
    /// setSystemMessagesLocation stops these calls without an error.
    /// </summary>
    private void onEnterPlanet()
    {
        if (LoadingScreen.isVisible())
        {
            Invoke("hideLoadingScreen", 0.5f);
        }

        if (m_firstPlanetEnter)
        {
            m_firstPlanetEnter = false;
            Scheduler.instance.DelayAction(OfferController.instance.onLogin, 2f);
        }
            
        if (isActivePlanetChanged())
        {
            if (m_lastVisitedPlanet && m_lastVisitedPlanet.isHomeBase())
            {
                PrefabSingleton<HomeBaseController>.instance.leaveHomebase();
            }
        }
        
        Scheduler.instance.TriggerActions("homebaseattacked", Scheduler.TriggerBehavior.trigger_autotrigger);
            
        PlayfieldPlayerController.instance.prepare();

        showScene(SceneID.Planet);

        if (isFreestyle())
        {
            if (m_loadPropsFromSheetOnFreestyle)
            {
                loadFreeStyleProps();
            }
        }
        else if (isAtHomeBase())
        {
            // Offline upgrade timers stop while the player is at the base; onLeavePlanet starts
            // them again.
            Playfield.instance.killOfflineUpgradeTimers();
            if (isActivePlanetChanged())
            {
                PrefabSingleton<HomeBaseController>.instance.startManage();
            }
            GUIController.instance.showScreen(ScreenType.homebase);
            GUIController.instance.showScreen(ScreenType.resources);
        }
        else if (!activePlanet.isColony())
        {
            if (activePlanet.isResourceBase() && isActivePlanetChanged())
            {
                PrefabSingleton<ResourceBaseController>.instance.startManage();
            }
        }
        if (PlayfieldPlayerController.instance.mode == PlayfieldPlayerController.Mode.Scout)
        {
            GUIController.instance.showScreen(ScreenType.scout, screen => ((ScoutScreenController)screen).prepare());
        }
        else if (activePlanet != null && activePlanet.isResourceBase() && activePlanet.GetPlanetOwnerType() == ePlanetOwnerType.Me)
        {
            PrefabSingleton<ResourceBaseController>.instance.showScreen();
        }
            
        if (LoadingScreen.isVisible())
        {
            Invoke("setSystemMessagesLocation", 0.15f);
        }
        else
        {
            setSystemMessagesLocation();
        }
    }

	/// <summary>
	/// Starts the idle timeout check while on a planet.
	/// </summary>
	private void onUpdatePlanet()
	{
		CheckLastInput();
	}

	/// <summary>
	/// &amp;&amp; binds tighter than ||, so this runs for the home base, or for a resource base
	/// with no opponent. It is skipped during a restart.
	/// </summary>
	private void onLeavePlanet()
	{
		if (m_activePlanet == null || m_restart)
		{
			return;
		}

		if (m_activePlanet.isHomeBase() || m_activePlanet.isResourceBase() && m_activePlanet.GetOpponent() == null)
		{
			GalaxyMapController.instance.discoverArea(GalaxyMapAreaEditor.instance.getArea(1));
            Playfield.instance.startOfflineUpgradeTimers();
		}
	}

	/// <summary>
	/// Replaces the first CWTerrain.Type name found in prefabName, in enum order, with terType's
	/// name. Returns "PlayfieldPrefabERROR" when no name matches. Names are looked up by the values
	/// 0 to count-1, which fits an enum declared without explicit values.
	/// </summary>
	private string getTerrainPrefabNameByTerrainType(string prefabName, CWTerrain.Type terType)
	{
		bool prefabFound = false;
		int typesCount = Enum.GetNames(typeof(CWTerrain.Type)).Length;

		for (int i = 0; i < typesCount; i++)
		{
			var typeName = Enum.GetName(typeof(CWTerrain.Type), i);
			if (prefabName.Contains(typeName))
			{
				prefabName = prefabName.Replace(typeName, terType.ToString());
				prefabFound = true;
				break;
			}
		}

		if (!prefabFound)
		{
			prefabName = "PlayfieldPrefabERROR";
		}

		return prefabName;
	}

	/// <summary>
	/// Takes the home base from the profile. If the result is non-null it builds the playfield at
	/// once; if null, nothing is called and the state stays PlanetLoading.
	/// </summary>
	private void loadHomeBasePlanetData()
	{
		var dbr = new AmazonDynamoDBResult<PlanetData>(CWPlayer.instance.m_playerProfile.homebase, null, null);
		m_homeBasePlanetData = dbr.Result;
		if (m_homeBasePlanetData != null)
		{
            PSLog.Log(PSLog.FileFlag.Game, PSLog.Level.Normal, "homebase loaded");
			loadPlanetDataCB();
		}
	}

	public bool errorPaused
	{
		get { return m_errorPaused; }
	}

	/// <summary>
	/// An unchanged planet goes straight to Planet. Otherwise it trims screens away from the home
	/// base, cleans up, may unload assets, then loads data from the cloud (home base or the
	/// planet's own) or from PlayfieldDataController by planet name.
	/// </summary>
	void onEnterPlanetLoading()
	{
        if( !isActivePlanetChanged() )
        {
            m_stateMachine.changeState(StateID.Planet);
            return;
        }
        
        if( !isAtHomeBase() )
        {
            GUIController.instance.killSomeScreens(false);
        }
        cleanUp();

        if (m_cleanupEveryLoad)
        {
            
        }
        else
        if (isAtHomeBase())
        {
            Resources.UnloadUnusedAssets();
        }

		if (m_useAmazonCloud)
		{
			PSLog.Log(PSLog.FileFlag.Game, PSLog.Level.Normal, "Planet load started");
			if (activePlanet == null)
			{
				loadHomeBasePlanetData();
			}
			else
			{
				activePlanet.LoadPlanetData(loadPlanetDataCB);
			}
		}
		else
		{
			// The non-cloud path reads activePlanet.planetName, so activePlanet must be set here.
			PlayfieldDataController.instance.load(activePlanet.planetName, true);
		}
	}
    
	/// <summary>
	/// Runs only for a planet with an opponent, and only when GenerateLoot returns true. For
	/// another player's home base, it uploads a scouted event, with the current time and local
	/// player id, to that opponent. Then it queues a profile save.
	/// </summary>
	void genLoot()
	{
		// genLoot hasn't been called already. Generate new one.
		if (activePlanet != null &&
            activePlanet.GetOpponent() != null &&
            LootController.GenerateLoot(activePlanet))
		{
			PSLog.Log(PSLog.FileFlag.Game, PSLog.Level.Normal, "  loot generated: " + activePlanet.GetPlanetLoot());

			if (!activePlanet.isResourceBase() && activePlanet.GetPlanetOwnerType() == ePlanetOwnerType.OtherPlayer)
			{
				HomebaseScouted hba = new HomebaseScouted
				{
					timestamp=TimeUtil.UtcNowInUnix(),
					opponentID =CWPlayer.m_playerid
				};
			    OfflineEventTools.UploadEvent(activePlanet.GetOpponent().opponentId, hba);
			}
            SavePlayerData(SaveFlags.Profile, System.Reflection.MethodInfo.GetCurrentMethod().Name);
		}
	}

	/// <summary>
	/// Builds the playfield description: name, buildings (prefab from id, level, position, collect
	/// time from Unix seconds) and a terrain prefab. It then shows the planet root, initializes the
	/// playfield and enters Planet. Null planet data gives a playfield with no buildings.
	/// </summary>
	public void loadPlanetDataCB()
	{
		PSLog.Log(PSLog.FileFlag.Game, PSLog.Level.Normal, "Planet data arrived");

		genLoot();

		PlayfieldSaveLoadData playfieldSaveLoadData = new PlayfieldSaveLoadData()
		{
			m_name = activePlanet ? activePlanet.planetName : "HomeBase"
		};

		var planetdata = activePlanet == null ? m_homeBasePlanetData : activePlanet.data;

        
        
		if(planetdata!=null)
		foreach (BuildingData buildingData in planetdata.buildings)
		{
			playfieldSaveLoadData.m_buildingData.Add(new PlayfieldSaveLoadData.sBuildingData()
			{
				PrefabName = CWFactory.instance.getBuildingPrefabName((int)buildingData.buildingId),
				Level = buildingData.level,
				PosX = buildingData.xpos,
				PosY = buildingData.ypos,
				MinerLastCollected = TimeUtil.ConvertUnixToDateTime(buildingData.resourceCollectedAt),
            });
		}

		if (activePlanet && activePlanet is VisitPlanet)
		{
		    // Visited bases use the opponent's cached race: ICE gives the Ice prefab, any other
		    // race gives Mars.
		    playfieldSaveLoadData.m_terrainPrefabName = activePlanet.GetOpponent().cached_opponentRace == REMOTES.Race.ICE ? "PlayfieldPrefabIce" : "PlayfieldPrefabMars";
		}
		else if (activePlanet == null || activePlanet.isHomeBase() && !StoryController.instance.isInTutorialGalaxy())
		{
			playfieldSaveLoadData.m_terrainPrefabName = CWPlayer.instance.m_playerProfile.race == 0 ? "PlayfieldPrefabIce" : "PlayfieldPrefabMars";
		}
		else if (!activePlanet.isResourceBase() && !StoryController.instance.isInTutorialMode())
		{
			string prefabName;
            // Player opponents use their terrain type directly. NPC planets rewrite their stored
            // terrain name with getTerrainPrefabNameByTerrainType.
            if (activePlanet.GetOpponent().opponentId != 0)
            {
                prefabName = "PlayfieldPrefab" + activePlanet.cwTerrainType;
            }
            else
            {
                prefabName = getTerrainPrefabNameByTerrainType(activePlanet.data._npcTerrainName, activePlanet.cwTerrainType);
            }
            

			playfieldSaveLoadData.m_terrainPrefabName = prefabName;
		}
		else
		{
			// Resource bases, and tutorial planets, take the name of the planet's own terrain
			// object.
			playfieldSaveLoadData.m_terrainPrefabName = activePlanet.terrain.name;
		}
		
		
		
		PlayfieldDataController.instance.playfieldData.m_playfieldSaveLoadData = playfieldSaveLoadData;

	    // The base is built awake (as on the first start), so that its pads find their markers and troops.
	    CWScene<PlanetRoot>.instance.show();
	    Playfield.instance.initialize(playfieldSaveLoadData);

		m_stateMachine.changeState(StateID.Planet);
	}

    private void onUpdatePlanetLoading()
    {
    }

    void onLeavePlanetLoading()
    {
        nudgeLoadingProgressBar(false);

    }

    /// <summary>
    /// The intro scene is loaded additively. introFinished moves on to PlanetLoading, and
    /// onLeaveIntro destroys the IntroController object.
    /// </summary>
    void onEnterIntro()
	{
		LoadingScreen.hide();

		GameController.LoadSceneIfNotLoaded("intro", LoadSceneMode.Additive);
	}

	void onUpdateIntro()
	{
		// Missing key reads as 0. The first update stores 1, and later updates leave it.
		int shown = UserProfile.HasKey("CW_LegalStuffShown") ? UserProfile.GetInt("CW_LegalStuffShown") : 0;

		if (shown == 0)
		{
			shown = 1;
			UserProfile.SetInt("CW_LegalStuffShown", shown);
		}
	}

	void onLeaveIntro()
	{
		IntroController introCtrl = FindObjectOfType<IntroController>();
		if (introCtrl != null)
		{
			Destroy(introCtrl.gameObject);
		}
	}

	public void introFinished()
	{
		m_stateMachine.changeState(StateID.PlanetLoading);
	}

	/// <summary>
	/// Stops ambient sound and starts the "Homebase" playlist after 5 s.
	/// </summary>
	void onEnterGalaxyMap()
	{
        MasterAudio.StopBus("ambient");
        DelayBetweenSongs.StartPlaylistDelayed("Homebase", 5.0f);
	}

	void onUpdateGalaxyMap()
	{
		CheckLastInput();
	}

	void onLeaveGalaxyMap()
	{
	}

	/// <summary>
	/// Leaves the home base, clears the active planet and loads the stored replay, then switches to
	/// Replay in the same call.
	/// </summary>
	void onEnterReplayLoading()
	{
        PrefabSingleton<HomeBaseController>.instance.leaveHomebase();
        
        activePlanet = null;
		_gcp.LoadReplay(replayStream, m_replayTimeStamp);

		m_stateMachine.changeState(StateID.Replay);
	}

	void onUpdateReplayLoading()
	{
	}

	void onLeaveReplayLoading()
	{
	}

	/// <summary>
	/// The planet scene is reused for replays. isAtHomeBase returns false in the replay states.
	/// </summary>
	void onEnterReplay()
	{
		activePlanet = null;

		showScene(SceneID.Planet);

		PlayfieldPlayerController.instance.prepare();
	}

	void onUpdateReplay()
	{
	}

	void onLeaveReplay()
	{
	}

	void onEnterNetworkError()
	{
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		m_onNetworkErrorCounter = 0;
	}

	/// <summary>
	/// Case 0 makes sure the UI scene is loaded, since an error can occur before GUIController
	/// exists. The screen is shown on the next frame. int.MaxValue then stops logging and further
	/// steps.
	/// </summary>
	void onUpdateNetworkError()
	{
		if (m_onNetworkErrorCounter != int.MaxValue)
		{
			PSLog.Game.Verbose("NetworkError: " + m_networkError + " " + m_onNetworkErrorCounter + "th");
		}

		switch (m_onNetworkErrorCounter)
		{
			case 0:
				if (!GUIController.instance)
				{
					LoadSceneIfNotLoaded("uiscene", LoadSceneMode.Additive);
				}
				m_onNetworkErrorCounter++;
				break;
			case 1:
				GUIController.instance.showScreen(ScreenType.networkError, delegate (CWScreen scr)
				{
					NetworkErrorScreen networkErrorScreen = scr as NetworkErrorScreen;
					networkErrorScreen.create(m_networkError);
				});
				m_onNetworkErrorCounter = int.MaxValue;
				break;
		}
	}

	void onLeaveNetworkError()
	{
		if (GUIController.instance)
		{
			GUIController.instance.hideScreen(ScreenType.networkError);
		}
	}

	/// <summary>
	/// False before Start has created the state machine.
	/// </summary>
	public bool isNetworkError()
	{
		return m_stateMachine != null && m_stateMachine.currentState == StateID.NetworkError;
	}

	/// <summary>
	/// Time.time of the last touch or click. Values below 1 count as unset in CheckLastInput.
	/// </summary>
	private float m_lastTouch=0;

	/// <summary>
	/// Ignored while already in NetworkError, so the first reason is kept. Resetting m_lastUpdate
	/// and m_lastTouch keeps the timeout checks from firing again right away.
	/// </summary>
	public void connectionLost(NetworkError reason)
	{
		if (m_stateMachine.currentState != StateID.NetworkError)
		{
			PSLog.Log(PSLog.FileFlag.Game, PSLog.Level.Warning, "Disconnect reason " + reason);
			m_lastUpdate = 0;
			m_lastTouch = Time.time;
			m_networkError = reason;
			m_stateMachine.changeState(StateID.NetworkError);
		}
	}

	public uint ReplayTimeStamp { get { return m_replayTimeStamp; } }

	/// <summary>
	/// A null event is ignored. The replay is fetched by timestamp for attackerID when hba.attack
	/// is set, otherwise for opponentID. The callback stores the data, switches to replay mode,
	/// remembers whether to return to the home base or map screen, and starts ReplayLoading.
	/// </summary>
	public void replayBattle(HomebaseAttacked hba)
	{
		if (hba == null)
		{
			return;
		}
        
		ReplayAWS.loadReplay(hba.timestamp,(hba.attack)?hba.attackerID:hba.opponentID, (ReplayAWS res) => {
  	          
			m_replayTimeStamp = hba.timestamp;
			replayEvent = hba;
			replayStream = res.data;

			GUIController.instance.hideScreen(ScreenType.chat);
			m_playMode = GameCommandProcessor.Mode.Replay;
			PlayfieldPlayerController.instance.mode = PlayfieldPlayerController.Mode.Replay;
			ReplayScreen.m_returnScreen = GUIController.instance.isActive(ScreenType.homebase) ? ScreenType.homebase : ScreenType.map;
            
			m_stateMachine.changeState(StateID.ReplayLoading);
	    }
	    );
	}

	/// <summary>
	/// After combat it clears the playfield and destroys all updatables, so no battle objects keep
	/// updating on the map. Then it re-enables messages and shows the map scene, state and screen.
	/// </summary>
	public void goToGalaxyMap(bool save)
	{
		m_playMode = GameCommandProcessor.Mode.Normal;
        if (PlayfieldPlayerController.instance.mode == PlayfieldPlayerController.Mode.Combat)
        {
            Playfield.instance.cleanUp(false, false);
             
            CWUpdatable.destroyAll();
        }
        
        TroopInstantUpgrade.requestUpdate();
        
        SystemMessages.enableMessages(SystemMessages.Location.NonBattle_AnyPlanetOrMap);

		showScene(SceneID.GalaxyMap);

		m_stateMachine.changeState(StateID.GalaxyMap);

		GUIController.instance.showScreenOnly(ScreenType.map);
	}

    public enum ScoutFrom
    {
        GalaxyMap,
        HomeBase,
        ChatVisit,
        AlliancesDialog,
    }

	ScoutFrom m_scoutFrom;

	/// <summary>
	/// Combat mode makes visitPlanet and isActivePlanetChanged reload even the same planet.
	/// </summary>
	public void attackPlanet( Planet planet )
	{        
        StoryController.instance.onPlanetAttack();
        AdsManager.instance.applyBoosterToBattle();
        
        GameStats.instance.EnterBattle(planet);
        
		m_playMode = GameCommandProcessor.Mode.Normal;
		PlayfieldPlayerController.instance.mode = PlayfieldPlayerController.Mode.Combat;
		visitPlanet(planet);
	}

	/// <summary>
	/// The source is kept for goBackFromScout and for isVisitFromChat and isVisitFromAlliance.
	/// </summary>
	public void scoutPlanet( Planet planet , ScoutFrom scoutFrom)
	{
		m_scoutFrom = scoutFrom;
		m_playMode = GameCommandProcessor.Mode.Normal;
		PlayfieldPlayerController.instance.mode = PlayfieldPlayerController.Mode.Scout;
		visitPlanet(planet);
		GUIController.instance.showScreen (ScreenType.resources, null);
	}

	/// <summary>
	/// From the map it returns to the map. From other sources it drops the camera and playfield,
	/// goes home and shows resources, plus chat for chat visits.
	/// </summary>
	public void goBackFromScout()
	{
		switch (m_scoutFrom)
		{
			case ScoutFrom.GalaxyMap:
				goToGalaxyMap (false);
				break;
			case ScoutFrom.HomeBase:
            case ScoutFrom.ChatVisit:
            case ScoutFrom.AlliancesDialog:
				LoadingAnimation.showAnimationDelayed("planetLoading");
				PlayfieldCameraController.destroy();
				Playfield.instance.cleanUp(false, false);
				goToHomeBase();
                
				GUIController.instance.showScreen (ScreenType.resources, (CWScreen screen) => {
                    if (m_scoutFrom == ScoutFrom.ChatVisit) GUIController.instance.showScreen (ScreenType.chat, null);
                });
				break;

		}


	}

	public bool isVisitFromChat()
	{
		return m_scoutFrom == ScoutFrom.ChatVisit;
	}

	public bool isVisitFromAlliance()
	{
		return m_scoutFrom == ScoutFrom.AlliancesDialog;
	}

	/// <summary>
	/// Editor mode is the non-combat mode. setSystemMessagesLocation uses it to choose the
	/// home-base or any-planet messages.
	/// </summary>
	public void goToPlanet(Planet planet, bool forceLoad = false)
	{
		m_playMode = GameCommandProcessor.Mode.Normal;
		PlayfieldPlayerController.instance.mode = PlayfieldPlayerController.Mode.Editor;
		visitPlanet(planet);
	}

	public void goToHomeBase()
	{
		goToPlanet( PlanetController.instance.Homebase, false );
	}

	/// <summary>
	/// Snapshots the previous planet and opponent, and drops the camera when the planet changes.
	/// The same planet with the same opponent, with no combat now or before, just re-enters Planet.
	/// Otherwise it stores the new planet and opponent and reaches PlanetLoading through
	/// setPlanetVisible, after a map camera transition if the map is shown.
	/// </summary>
	private void visitPlanet(Planet planet)
	{
        {
            TroopInstantUpgrade.requestUpdate();
            
            GUIController.instance.hideAllScreens();
        
			if (m_activePlanet != null && !m_activePlanet.isHomeBase())
			{
				GUIController.instance.hideScreen(ScreenType.chat);
			}

            m_lastVisitedPlanet = m_activePlanet;
            m_lastOpponentId = m_curOppId;

            if (m_lastVisitedPlanet != planet)
            {
                PlayfieldCameraController.destroy();
            }
            
		    // 0 when there is no planet or it has no opponent. A change from opponent 42 to 0
		    // therefore forces a reload.
		    uint opp = (uint)(planet == null ? 0 : planet.GetOpponent() == null ? 0 : planet.GetOpponent().opponentId);
            
            if( activePlanet == planet && opp == m_lastOpponentId && PlayfieldPlayerController.instance.prevMode != PlayfieldPlayerController.Mode.Combat && PlayfieldPlayerController.instance.mode != PlayfieldPlayerController.Mode.Combat )
            {
                m_stateMachine.changeState( StateID.Planet );
                return;
            }

            m_curOppId = opp;
        
		    activePlanet = planet;
		    
		    LoadingAnimation.showAnimationDelayed("planetLoading");

			if (CWScene<GalaxyMapRoot>.instance.isShown)
			{
				GalaxymapCameraController.instance.playTransition(planet.transform.position, m_gmZoomOutTo, 0.4f, true, false, this.setPlanetVisible);
				GalaxymapCameraController.instance.userControlEnabled = false;
			}
			else
			{
				this.setPlanetVisible();
			}
		}
	}

	/// <summary>
	/// Both null means nothing has been loaded yet. Entering or leaving combat always counts as a
	/// change, as does a new opponent on the same planet.
	/// </summary>
	public bool isActivePlanetChanged()
	{
		if (m_lastVisitedPlanet == null && m_activePlanet == null)
		{
			return true;
		}

	    return m_activePlanet != m_lastVisitedPlanet
	           || PlayfieldPlayerController.instance.prevMode == PlayfieldPlayerController.Mode.Combat 
	           || PlayfieldPlayerController.instance.mode == PlayfieldPlayerController.Mode.Combat
	            || m_lastOpponentId!=m_curOppId;
	}

	/// <summary>
	/// Editor mode at the home base gives HomeBaseOrMap. Editor mode elsewhere gives
	/// AnyPlanetOrMap. Scout, combat and replay give EvenInBattle.
	/// </summary>
	private void setSystemMessagesLocation()
	{
		SystemMessages.Location location = SystemMessages.Location.NonBattle_AnyPlanetOrMap;
		if (PlayfieldPlayerController.instance.mode == PlayfieldPlayerController.Mode.Editor)
		{
			if (isAtHomeBase())
			{
				location = SystemMessages.Location.NonBattle_HomeBaseOrMap;
			}
			else
			{
				location = SystemMessages.Location.NonBattle_AnyPlanetOrMap;
			}
		}
		else
		{
			location = SystemMessages.Location.EvenInBattle;
		}
		SystemMessages.enableMessages(location);
	}

	/// <summary>
	/// Method for closing the game
	/// </summary>
	/// <param name="message">Give information message of a closing reason as a parameter</param>
	/// <param name="values"></param>
	public static void TerminateGame(string message, params object[] values)
	{
		// The loading screen is shown first, and the message window 0.01 s later through Invoke by
		// name. It always shows the logged-in-from-other-device message, whatever the text.
		PSLog.Log(PSLog.FileFlag.Game, PSLog.Level.Error, message, values);
		Debug.LogError(message);
		LoadingScreen.show();
		Singleton<GameController>.instance.Invoke("terminateGamePartTwo", 0.01f);
	}

	void terminateGamePartTwo()
	{
		LoadingScreen.instance.showMessageWindow(LoadingScreen.MessageType.LoggedInFromOtherDevice);
	}

	/// <summary>
	/// Callback for the map camera transition, or called directly when the map is hidden.
	/// </summary>
	private void setPlanetVisible()
	{
        MasterAudio.StopBus("ambient");
        
        m_stateMachine.changeState(StateID.PlanetLoading);
    }

	/// <summary>
	/// Each setup step is wrapped in Scheduler.TryCatch with a label. It registers message
	/// listeners and keeps this object across scene loads. It caps the frame rate at 30 and sets a
	/// shader keyword, an environment variable and the player debug flags. Reading
	/// CWPlayer.instance here creates the player singleton early.
	/// </summary>
	private void Awake()
	{
		Scheduler.TryCatch(() => MessageDispatcher.addListener(PendingEconomyOperation.PlayerInteraction, onPlayerInteraction), "MessageDispatcher.addListener");
		Scheduler.TryCatch(() =>  { DontDestroyOnLoad(gameObject); }, "DontDestroyOnLoad");
		Scheduler.TryCatch(() => m_matchMaking = GetComponent<Matchmaking>(), "GetComponent<Matchmaking>");
		Scheduler.TryCatch(() => Application.targetFrameRate = 30, "targetFrameRate");
		Scheduler.TryCatch(() => Shader.EnableKeyword("ETC1_EXTERNAL_ALPHA"), "Shader.EnableKeyword");
		Scheduler.TryCatch(() => System.Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes"), "Environment.SetEnvironmentVariable");
		Scheduler.TryCatch(() => {	CWPlayer.instance.m_debugDisableStory=false;
				CWPlayer.instance.m_debugEconomyActions = false; }, "CWPlayer.instance.m_debug");
		Scheduler.TryCatch(() => MessageDispatcher.addListener("Alliance state refresh required", Alliance.reloadAllianceOrPlayerState), "addListener allianceStateRefreshRequest");
		Scheduler.TryCatch(() => MessageDispatcher.addListener("Player's alliance state refresh required", Alliance.reloadAllianceOrPlayerState), "addListener playersStateRefreshRequest");
	}

	/// <summary>
	/// The timer keeps resetting during the tutorial, so it never expires there. With the 300 s
	/// default and a touch at 100 s, connectionLost fires once Time.time passes 400.
	/// </summary>
	private void CheckLastInput()
	{
		if (m_lastTouch < 1 || StoryController.instance.isInTutorialMode())
		{
			m_lastTouch = Time.time;
		}

		if ((Time.time - m_lastTouch) > m_userTimeoutSec)
		{
			connectionLost(NetworkError.UserTimeout);
		}
	}

	/// <summary>
	/// The save flush runs only in Normal mode, so requests queued during a replay wait until play
	/// returns to Normal. The background check uses wall-clock Unix seconds, so time spent
	/// suspended counts. With the 300 s default, a 400 s gap between frames raises
	/// BackgroundTimeout.
	/// </summary>
	private void Update()
	{
        Scheduler.instance.CWUpdate();
		AmazonCloud.instance.Update();

		Scheduler.TryCatch(updateLoadingBar, "updateLoadingBar");
		
		// The inspector clock advances by frame time; GetTime does not use it.
		m_dateTimeInsp.m_time = m_dateTimeInsp.m_time.AddSeconds(Time.deltaTime);

		if (Input.touches.Length > 0 || Input.GetMouseButtonDown(0))
		{
			m_lastTouch = Time.time;
		}
        
        if (m_playMode == GameCommandProcessor.Mode.Normal)
        {
            SavePlayerData_impl(ref m_saveUserData);
        }

        if (m_stateMachine != null && m_stateMachine.currentState > StateID.InitialLoading)
        {
            uint UnixNow = TimeUtil.UtcNowInUnix();
            
            // A zero m_lastUpdate skips the check once. connectionLost resets it to zero.
            if (m_lastUpdate != 0 && (float)(UnixNow-m_lastUpdate) > m_userTimeoutSec)
            {
            	PSLog.Game.W("BackgroundTimeout m_lastUpdate "+m_lastUpdate+" m_userTimeoutSec "+m_userTimeoutSec+" now "+UnixNow);
                connectionLost(NetworkError.BackgroundTimeout);

            }else
            {
                m_lastUpdate = UnixNow;
            }
            if ((m_keepAlive.Ticks)==0)
            {
                m_keepAlive = DateTime.Now;
            }

        }
    }
    
    /// <summary>
    /// m_time starts at construction in UTC. The Add methods move both it and m_shift. Example:
    /// AddDays(1) and AddHours(2) give a shift of 26 h, so GetTime returns UtcNow + 21 h.
    /// </summary>
    [Serializable]
    public class DateTimeInspect
    {
    	public DateTime m_time;
    	public DateTimeInspect()
    	{
    		m_time = DateTime.UtcNow;
    	}
    	// What the Add methods moved the clock by.
    	private TimeSpan m_shift;
    	public DateTime GetTime()
    	{
    		// Returns the real UTC time shifted by -5 hours and by the Add methods.
    		return DateTime.UtcNow.AddHours(-5) + m_shift;
    	}
    	public uint GetUnixTime()
    	{
    		return TimeUtil.ConvertDateTimeToUnix(GetTime());
    	}
    	public void AddDays(int a)
    	{
    		m_time=m_time.AddDays(a);
    		m_shift+=TimeSpan.FromDays(a);
    	}
    	public void AddHours(int a)
    	{
    		m_time=m_time.AddHours(a);
    		m_shift+=TimeSpan.FromHours(a);
    	}
    	public void AddMinutes(int a)
    	{
    		m_time=m_time.AddMinutes(a);
    		m_shift+=TimeSpan.FromMinutes(a);
    	}
    }

    /// <summary>
    /// NonSerialized keeps Unity from storing this object with the component.
    /// </summary>
    [NonSerialized]
    public DateTimeInspect m_dateTimeInsp = new DateTimeInspect();

    private bool m_replayPaused = false;

    public void setReplayPaused(bool paused)
    {
        m_replayPaused = paused;
    }

    /// <summary>
    /// 0 while paused. Otherwise the speed LateUpdate set this frame.
    /// </summary>
    public float getReplaySpeed()
    {
        return m_replayPaused ? 0:Singleton<GameController>.instance.gcp.replaySpeed;
    }

    private uint m_lastUpdate=0;
	private DateTime m_keepAlive;

	/// <summary>
	/// Clamps the frame time to 0.1 s and zeroes it under modal dialogs. On a planet or in a
	/// replay, combat and replay modes run step2 passes. Each pass steps the command processor,
	/// path callbacks, updatables, battle and state machine. Other modes run one pass without the
	/// command processor. Other states only tick the state machine.
	/// </summary>
	private void LateUpdate()
	{
        deltaTime = Time.deltaTime;

        //max 0.1 second frame lag
        if (deltaTime > 0.1f) deltaTime = 0.1f;

        //cut off deltatime if any modal dialog is shown to not hang in order update
        if (GUIController.instance != null)
        {
            if (GUIController.instance.isActive(ScreenType.story) || GUIController.instance.isActive(ScreenType.skipTutorialDialog) || GUIController.instance.isActive(ScreenType.exitGameDialog))
            {
                deltaTime = 0;
            }
        }
        

        if (m_stateMachine == null)
		{
			return;
		}
        
		if (m_stateMachine.currentState == StateID.Planet || m_stateMachine.currentState == StateID.Replay)
		{
			if (PlayfieldPlayerController.isCreated())
			{
				var mode = PlayfieldPlayerController.instance.mode;

				_updatelateupdate = true;
				
                gcp.replaySpeed = 1f;

				if (mode == PlayfieldPlayerController.Mode.Replay || mode == PlayfieldPlayerController.Mode.Combat)
				{
					int step = 1;
					
					var replayScreen = ReplayScreen.instance;

					if (replayScreen != null)
					{
						step = replayScreen.getSpeed();
						gcp.replaySpeed = step; 
					}

					// 1 or 2 games loops serial as per replay speed
					int step2 = (m_playMode == GameCommandProcessor.Mode.Normal) ? 1 : (m_replayPaused) ? 0 : step;
					for (int Inl = 0; Inl < step2; Inl++ )
					{
						// Read once before Step, so postStep runs only for passes whose Step ran.
						bool gcpResourceOutput = _gcp.CommandProcessingStarted;
						if (gcpResourceOutput)
						{
							if (_gcp != null)
							{
								_gcp.Step();
							}
						}
						
                        time += deltaTime;
						Pathfinder.instance.processPendingPathCallbacks();
						if ((m_playMode != GameCommandProcessor.Mode.Normal))
						{
							_gcp.ReplayProcessPathCallbacks();
						}
						
						CWUpdatable.updateFirstFrameAll();
						CWUpdatable.updateAll();
						CWUpdatable.lateUpdateAll();
						
						if (PrefabSingleton<BattleController>.instance)
						{
							PrefabSingleton<BattleController>.instance.CWLateUpdate();
						}

						m_stateMachine.update();

						if (gcpResourceOutput)
						{
							if (_gcp != null)
							{
								_gcp.postStep();
							}
						}
					}
				}
				else
				{
					
                    time += deltaTime;
					CWUpdatable.updateFirstFrameAll();
					CWUpdatable.updateAll();
					CWUpdatable.lateUpdateAll();

					m_stateMachine.update();
				}

				_updatelateupdate = false;
			}
			else
			{
				m_stateMachine.update();
			}
		}
		else
		{
			m_stateMachine.update();
		}
	}

	public float FPS = 14;

	/// <summary>
	/// Unity calls Start before the first Update, so the loading bar arrays exist before
	/// updateLoadingBar uses them.
	/// </summary>
	private void Start()
	{
		initStateMachine();
		initLoadingBar();
	    m_resourcebaseFixer = GetComponent<ResourcebaseFixer>();
	}

	/// <summary>
	/// Sets up a playfield in combat mode with the UI scene, for freestyle play.
	/// </summary>
	public void freestyleInit()
	{
		LoadSceneIfNotLoaded("uiscene", LoadSceneMode.Additive);
		m_playMode = GameCommandProcessor.Mode.Normal;
		PlayfieldPlayerController.instance.mode = PlayfieldPlayerController.Mode.Combat;
		PlayfieldPlayerController.instance.prepare();
		Playfield.instance.freestyleInitialize();
	}

	public bool isFreestyle()
	{
		return m_freestyle;
	}

	/// <summary>
	/// Replay states never count as the home base. Outside them, a null active planet does.
	/// </summary>
	public bool isAtHomeBase()
	{
    	if (state == StateID.Replay || 
             state == StateID.ReplayLoading)
		{
			return false;
		}

		if (m_activePlanet == null)
		{
			return true;
		}

		return m_activePlanet.isHomeBase();
	}

	/// <summary>
	/// Null active planet returns the home-base data loaded from the profile.
	/// </summary>
	public PlanetData activePlanetData
	{
		get
		{
			if (m_activePlanet != null)
			{
				return m_activePlanet.data;
			}
            return m_homeBasePlanetData;
		}
	}

	/// <summary>
	/// Every Building in the scene whose prefab level, read from its name, is above 0 is
	/// factory-initialized at that level.
	/// </summary>
	private void loadFreeStyleProps()
	{
		var ba = FindObjectsOfType<Building>();
		foreach (var e in ba)
		{
			String n = e.name;
			int l = CWUtil.getPrefabLevel(n);
			if (l > 0)
				e.factoryInit(l);
		}
	}

	/// <summary>
	/// Every HTTP status code is treated as a lost connection.
	/// </summary>
	public void HttpErrorOccured(System.Net.HttpStatusCode code)
	{
        connectionLost(NetworkError.ConnectionLost);
	}

	/// <summary>
	/// The maintenance return left the first request counted as pending. Subtracting here offsets
	/// the increment of the rerun.
	/// </summary>
	public void retryLoginFromServerMaintenance()
	{
		m_WarmupAsyncCounter--;
		startCheckServerVersion();
	}

	/// <summary>
	/// Full cleanup that also forces a garbage collection and waits for finalizers, so it is
	/// costly. It runs on restart and on every changed planet load.
	/// </summary>
	public void cleanUp()
	{
		if (GUIController.instance != null)
		{
			GUIController.instance.cleanUp();
		}

		if (Playfield.isCreated())
		{
			Playfield.instance.cleanUp(false, false);
		}
        
        CWFactory.instance.cleanUpAssets();
        Resources.UnloadUnusedAssets();
        GC.Collect();
        GC.WaitForPendingFinalizers();
	}

	/// <summary>
	/// Check if game timer is enabled for current game state.
	/// </summary>
	public bool isGameTimerEnabled()
	{
		// Needs the state machine from Start. Only Planet and GalaxyMap return true.
		switch (m_stateMachine.currentState)
		{
			case StateID.None:
			case StateID.LoadingScene:
			case StateID.WarmingUp:
			case StateID.Login:
			case StateID.InitialLoading:
			case StateID.PlanetLoading:
			case StateID.Intro:
			case StateID.ReplayLoading:
			case StateID.Replay:
			case StateID.GoogleTest:
			case StateID.NetworkError:
			case StateID.Paused:
				return false;
			case StateID.Planet:
			case StateID.GalaxyMap:
				return true;
		}
		return false;
	}

	/// <summary>
	/// Fades out and hides chat and the playfield, then hands the visit to CWPlayFab with the
	/// source for goBackFromScout.
	/// </summary>
	public void initiateVisit(GalaxyData.Opponent opponent, ScoutFrom scoutSource = ScoutFrom.HomeBase)
	{
	    PrefabSingleton<ScreenFader>.instance.playFade(false, 0.2f);
        GUIController.instance.hideScreen(ScreenType.chat);
	    BasicSingleton<Playfield>.instance.gameObject.SetActive(false);
	    PrefabSingleton<HomeBaseController>.instance.setVisible(false);
        CWPlayFab.instance.VisitHomebase(opponent, scoutSource);
	}

    /// <summary>
    /// Frame time for the game loop, set in each LateUpdate to Time.deltaTime clamped to 0.1 s or
    /// to 0 under modal dialogs. It keeps this initial value until the first LateUpdate.
    /// </summary>
    public static float deltaTime = 0.071428575f;
}
