/*
 * Drives a weapon's battle behaviour through a CWStateMachine keyed by StateID, covering idle
 * sweeping, following a target, warm-up, firing, cool-down, disabled, end of battle and a
 * home-base mode. Awake hooks events from the Weapon, the killable, an optional Vehicle and, for
 * units, rage start and stop; CWOnFirstFrame sets up ammo and builds the machine, and CWUpdate
 * ticks it each frame unless stunned or in EndBattle. updateChase eases the aim toward the target
 * and raises m_rotChanged through setRotation, which updateWeaponRotation then applies. Firing is
 * gated by the loaded flag, which shots clear and delayed endReload, endReloadClip or endShotAnim
 * calls set again, while trace projectiles are tracked per muzzle in m_curProjs.
 */
using UnityEngine;
using System;
using DarkTonic.MasterAudio;


/// <summary>
/// This class control the animation state of the unit in battle.
/// </summary>
[AddComponentMenu("CW/WeaponController")]
[RequireComponent(typeof(Weapon))]
public class WeaponController : KillableController
{
	/// <summary>
	/// Each value is registered as a state in initStateMachine; Initial only routes onward, and
	/// EndBattle freezes the machine because CWUpdate stops ticking it.
	/// </summary>
	public enum StateID
	{
		Initial,
		Idle,
		FollowTarget,
		TargetLost,
		WarmUp,
		Shot,
		Disabled,
		CoolDown,
		EndBattle,
		OnHomeBase
	}

	/// <summary>
	/// Filled by loadStates; several of these are checked for null before use, so a missing state
	/// skips its animation rather than blocking the flow.
	/// </summary>
	protected WeaponState		m_idleWS;
	protected WeaponState		m_warmUpWS;
	protected WeaponState		m_shotWS;
	protected WeaponState		m_rageshotWS;
	/// <summary>
	/// The shot state actually used for firing: set to m_shotWS in Awake and swapped to
	/// m_rageshotWS while rage is active.
	/// </summary>
	protected WeaponState		m_actshotWS;
	protected WeaponState		m_coolDownWS;
	protected UnitState         m_winUS;
	protected TargetingWeaponState m_targetingWS;
	/// <summary>
	/// Lets setTargetingSound act only on a change, so the sound is not restarted every frame.
	/// </summary>
	protected bool              m_isTargetingSoundInPlay;
	
	protected Weapon				m_weapon;
	protected Transform				m_weaponTransform;
	protected Vehicle				m_vehicle;
	/// <summary>
	/// Shots left in the current clip; for weapons driven by shot animation events it counts the
	/// remaining events of the shot animation.
	/// </summary>
	private int						m_ammoInClip;	
	/// <summary>
	/// True when the projectile is a trace and the shot animation does not loop; such traces end
	/// with endTraceShooting after one animation rather than whenever the aim is lost.
	/// </summary>
	private bool					m_nonLoopedTrace;
	/// <summary>
	/// One slot per muzzle transform holding the projectile last launched from it, so traces can be
	/// kept alive or stopped and killed later.
	/// </summary>
	private Projectile[]			m_curProjs;
	/// <summary>
	/// Seconds left until the next idle sweep point is chosen.
	/// </summary>
	private float					m_animTime;
	private bool					m_hasIdleAnim;
	/// <summary>
	/// Firing gate: cleared after shots and set again only by delayed reload calls.
	/// </summary>
	private	bool					m_loaded = true;
    /// <summary>
    /// Goes false for m_waitAfterArrived seconds after the vehicle stops; onUpdateShot holds fire
    /// meanwhile for weapons that cannot shoot while moving.
    /// </summary>
    public	bool					m_isArrived = true;
    public CWStateMachine<StateID>  m_stateMachine;
	/// <summary>
	/// Set by setRotation and consumed by updateWeaponRotation, so each new rotation is applied
	/// once.
	/// </summary>
	private bool					m_rotChanged;
	private bool					m_isInRageRange;
	/// <summary>
	/// True once the animation-event shot animation has been started, so playShot does not restart
	/// it on every update.
	/// </summary>
	private bool					m_shotPlaying;
    /// <summary>
    /// Direction in degrees toward the alert marker, found in onEnterInitial; idle sweeps swing
    /// around it.
    /// </summary>
    private float                   m_baseDir;
    /// <summary>
    /// True while a non-looped trace animation runs; it blocks a new warm-up until endCoolDown
    /// clears it.
    /// </summary>
    private bool                    m_traceStart;
    /// <summary>
    /// Paused flag of the shot state saved by pauseInvokes and put back by resumeInvokes.
    /// </summary>
    private bool                    m_pausedBak;

	private bool loaded
	{
		get { return m_loaded; }
		set { m_loaded = value; }
	}

	public Weapon weapon {
		get {
			return m_weapon;
		}
	}

	private Killable weaponTarget {
		get {
			return m_weapon.m_target;
		}
	}

	/// <summary>
	/// The muzzle array must be set before this runs because m_curProjs is sized from it, and
	/// m_shotWS, m_rageshotWS and m_winUS must already be loaded or their animation events are
	/// never hooked.
	/// </summary>
	public override void Awake()
	{
		base.Awake();

		m_weapon = GetComponent<Weapon>();
		m_vehicle = GetComponent<Vehicle>();
		m_curProjs = new Projectile[m_weapon.m_muzzleTransforms.Length];

		m_weapon.m_onNewTarget += onNewTarget;
		
		m_killable.m_onStunnedStart += onImmobiliseStart;
		m_killable.m_onStunnedEnd += onImmobiliseEnd;
		m_killable.m_onActivated += onActivated;
		m_killable.m_onDeactivated += onDeactivated;

		if (m_vehicle != null) {
			m_vehicle.m_onStartMove += onStartMove;
			// Only weapons that wait after arriving with a positive wait listen for stops; for all
			// others m_isArrived keeps its initial true.
			if (m_weapon.m_waitForArrive && m_weapon.m_waitAfterArrived > 0)
			{
				m_vehicle.m_onStopped += onVehicleStopped;
			}
		}

		if (m_killable is Unit) {
			(m_killable as Unit).m_onStartRage += onRageStart;
			(m_killable as Unit).m_onStopRage += onRageEnd;
		}
		
		// Normal shots are the default; the normal, rage and win states all report animation
		// events to onShotAnimEvent.
		m_actshotWS = m_shotWS;
		if (m_shotWS != null) {
			m_shotWS.m_onAnimEvent += onShotAnimEvent;
		}
		if (m_rageshotWS != null) {
			m_rageshotWS.m_onAnimEvent += onShotAnimEvent;
		}
		if (m_winUS != null)
		{
			m_winUS.m_onAnimEvent += onShotAnimEvent;
		}
	}

	/// <summary>
	/// Cancelling first leaves a single pending reload, due after one normal shot interval; for
	/// example 2 shots per second makes the weapon loaded again after 0.5 s.
	/// </summary>
	private void onRageStart() {
		m_isInRageRange = true;
		if (m_rageshotWS != null) {
			m_actshotWS = m_rageshotWS;
		}

		CWCancelInvoke(endReload);
		CWInvoke(endReload, 1 / m_weapon.m_shotPerSec);
	}
		
	/// <summary>
	/// Rage always drops the weapon back to Idle and restores the normal shot state.
	/// </summary>
	private void onRageEnd() {
		m_stateMachine.changeState(StateID.Idle);
		m_isInRageRange = false;
		m_actshotWS = m_shotWS;
	}

	public override void OnEnable()
	{
		base.OnEnable();

		// Rage never survives a disable and re-enable.
		m_isInRageRange = false;
		m_readyToUpdate = true;
	}
	
	/// <summary>
	/// Setup weapon and prepare state machine
	/// </summary>
	public override void CWOnFirstFrame()
	{
		base.CWOnFirstFrame();

		// Idle sweeps need both the idle and targeting states, must be outside the tutorial galaxy
		// and need the player controller in Editor or Scout mode.
		m_hasIdleAnim = m_idleWS != null
		             && m_targetingWS != null
							   && !Singleton<StoryController>.instance.isInTutorialGalaxy ()
		             && (BasicSingleton<PlayfieldPlayerController>.instance.mode == PlayfieldPlayerController.Mode.Editor
		                || BasicSingleton<PlayfieldPlayerController>.instance.mode == PlayfieldPlayerController.Mode.Scout);
		if (m_hasIdleAnim)
		{
			m_weapon.m_updateIdleTarget = true;
		}

		if (m_targetingWS != null) {
			// The targeting rig starts at 90, which updateWeaponRotation offsets by -90, so the
			// rig begins at zero.
			m_weapon.localRot = 90.0f;
			m_weaponTransform = weapon.m_muzzleTransforms[0];
		}

		// While peeking no battle events are hooked and the ammo is not set; onEnterInitial then
		// sends the machine to OnHomeBase.
		if (!BasicSingleton<PlayfieldPlayerController>.instance.isPeeking())
		{
			m_weapon.mountedOn.m_onTargetKilled += onTargetKilled;
			m_weapon.mountedOn.m_onKilled += onKilled;
			if (!m_weapon.isMountedOnBuilding) {
				// A mount that is not a building is cast to Unit here, so it must be one.
				Unit u = (Unit)m_weapon.mountedOn;
				u.m_onRetreat += onRetreat;
			}
			PrefabSingleton<BattleController>.instance.m_onBattleFinished += onBattleFinished;
			m_ammoInClip = m_weapon.m_useShotAnimEvents ? m_shotWS.animEvents.Count : m_weapon.m_ammoPerClip;
            // Reads m_actshotWS, which is still the normal shot state at this point unless rage
            // has already begun.
            m_nonLoopedTrace = (weapon.projectile.m_type == Projectile.Type.trace) && !m_actshotWS.isAnimLooped();
		}
		// The machine is built in both peeking and battle modes.
		initStateMachine();
	}

	/// <summary>
	/// A targeting rig gets the angle through animation parameters, for example localRot 135
	/// becomes 45; other weapons rotate their own transform's yaw to rootRot minus localRot and
	/// keep pitch and roll.
	/// </summary>
	private void updateWeaponRotation() {
		if (m_rotChanged) {
			if (m_targetingWS != null) {
				m_targetingWS.set(m_animCtrl, m_weapon.localRot - 90.0f, vertAngle:m_weapon.localVertRot);
				m_weapon.m_rotation.Set(m_weapon.localRot - 90.0f, m_weapon.localVertRot);
			} else {
				transform.eulerAngles = new Vector3(transform.eulerAngles.x, 
													m_weapon.rootRot - m_weapon.localRot, 
													transform.eulerAngles.z);
				m_weapon.m_rotation.Set(m_weapon.rootRot, 0);
			}
			m_rotChanged = false;
		}
	}

	/// <summary>
	/// update the state machine.
	/// </summary>
	public override void CWUpdate()
	{
		if (m_stateMachine.currentState == StateID.EndBattle) {
			// Animations director is controling the behaviour of the unit.
			// Don't override.
			return;
		}

		// A stunned killable freezes the whole state machine, and rotation is only applied while
		// alive.
		if (!m_killable.isStunned) {
			m_stateMachine.update();
			if (m_killable.isAlive) {
				updateWeaponRotation();
			}
		}
	}

	public override void CWLateUpdate()
	{
	}

    private float getBaseRotation()
    {
        // The vehicle's rotation offset, or 0 for weapons without a vehicle.
        return m_vehicle == null ? 0 : m_vehicle.m_rotationOffset;
    }

	/// <summary>
	/// Builds the machine once; Initial has only an enter handler, which changes state at once. A
	/// second call leaves the existing machine untouched and only logs.
	/// </summary>
	private void initStateMachine()
	{
		if( m_stateMachine == null )
		{
			m_stateMachine = new CWStateMachine<StateID>( this );

			m_stateMachine.addState(StateID.Initial, onEnterInitial);
            // Idle is the only state that is given a weapon state, m_idleWS.
            m_stateMachine.addState(StateID.Idle, onEnterIdle, onUpdateIdle, onLeaveIdle, m_idleWS);
			m_stateMachine.addState(StateID.FollowTarget, onEnterFollowTarget, onUpdateFollowTarget, onLeaveFollowTarget);
			m_stateMachine.addState(StateID.TargetLost, onEnterTargetLost, onUpdateTargetLost, onLeaveTargetLost);
			m_stateMachine.addState(StateID.WarmUp, onEnterWarmUp, onUpdateWarmUp, onLeaveWarmUp);
			m_stateMachine.addState(StateID.Shot, onEnterShot, onUpdateShot, onLeaveShot);
			m_stateMachine.addState(StateID.CoolDown, onEnterCoolDown, onUpdateCoolDown, onLeaveCoolDown);
			m_stateMachine.addState(StateID.Disabled, onEnterDisabled, onUpdateDisabled, onLeaveDisabled);
			m_stateMachine.addState(StateID.EndBattle, onEnterEndBattle);
            m_stateMachine.addState(StateID.OnHomeBase, onEnterOnHomebase, onUpdateHomebase);
			m_stateMachine.changeState(StateID.Initial);
		}
		else
		{
			Debug.Log("----------Szolj Bodonak! MOST!!!!!!!!!!!!!!!!!!!!!!");
		}
	}

    private void onEnterOnHomebase()
    {
        // Waits a random time within the idle range; Random.Range(0, 10) on ints yields 0 to 9, so
        // the check is a 1 in 10 chance to start a sweep immediately.
        if (m_hasIdleAnim)
        {
            m_animTime = UnityEngine.Random.Range(((IdleWeaponState)m_idleWS).m_timeBetweenIdleAnimsMin, ((IdleWeaponState)m_idleWS).m_timeBetweenIdleAnimsMax);
			if (UnityEngine.Random.Range(0, 10) >= 9) {
            	startNewIdleAnim();
			}
        }
    }

    private void onUpdateHomebase()
    {
        // Only building-mounted weapons sweep at home, choosing new points and turning toward
        // them.
        if (m_hasIdleAnim && m_weapon.isMountedOnBuilding)
        {
            updateIdleAnim();
            updateChase();
        }
    }

	public override void OnDisable()
	{
		base.OnDisable();
	}

    private void stopShotAnim()
    {
        // Building weapons driven by animation events keep their shot animation running here.
        if (m_actshotWS == null || (weapon.isMountedOnBuilding && weapon.m_useShotAnimEvents) )
        {
            return;
        }
        m_actshotWS.stop(m_animCtrl, false);
    }

	/**
	 * State machine callbacks
	 */

	private void onEnterInitial()
	{
		// A building weapon aims at the alert marker: Atan2(x, y) gives degrees from +y, so a
		// marker straight along +x gives (1,0) and 90. A detected point is then placed 30 units
		// out along that angle; with no marker the target rotation is 180.
		if (m_weapon.isMountedOnBuilding) {
			AlertTargetMarker mr = BasicSingleton<AlertTargetMarker>.instance;
			if (mr != null) {
				Vector2 v = new Vector2(mr.transform.position.x, mr.transform.position.z);
				Vector2 dir = (v - m_weapon.mountedOn.position).normalized;
				float rot = Mathf.Atan2(dir.x, dir.y) * 180 / Mathf.PI;
				m_baseDir = rot;
				setRotation(rot);
				m_weapon.targetRotation = rot;
				updateWeaponRotation();
				Vector2 vec = new Vector2(0, 30);
				MathUtil.rotate(rot, ref vec);
				vec += m_weapon.mountedOn.position;
				m_weapon.detectedPos = vec;
			} else {
				m_weapon.targetRotation = 180;
			}
		}

		// Peeking outside the tutorial goes to OnHomeBase; a building weapon created during Eval
		// or CloseBattle goes straight to EndBattle; every other case starts Idle.
		if (BasicSingleton<PlayfieldPlayerController>.instance.isPeeking() && !Singleton<StoryController>.instance.isInTutorialGalaxy())
		{
			m_stateMachine.changeState(StateID.OnHomeBase);
		}
		else
		{
			if (m_weapon.isMountedOnBuilding && PrefabSingleton<BattleController>.instance != null) {
				if (PrefabSingleton<BattleController>.instance.currentState == BattleController.StateID.Eval ||
				    PrefabSingleton<BattleController>.instance.currentState == BattleController.StateID.CloseBattle) {
					m_stateMachine.changeState(StateID.EndBattle);
					return;
				}
			}

			m_stateMachine.changeState(StateID.Idle);
		}
	}

    // BASE
	private void onEnterIdle()
	{
	}

    private void startNewIdleAnim()
    {
        // Picks a random swing within the tower limits, flips its sign half the time and offsets
        // it from m_baseDir, so base 90 and swing 20 flipped gives 70. The point 30 units out at
        // that angle becomes detectedPos and the timer restarts.
        IdleWeaponState idleWS = (IdleWeaponState)m_idleWS;
		float rot = UnityEngine.Random.Range(idleWS.m_towerRotMin, idleWS.m_towerRotMax);
		if (UnityEngine.Random.value >= 0.5) {
			rot = -rot;
		}
		rot  = m_baseDir + rot;
		m_animTime = UnityEngine.Random.Range(idleWS.m_timeBetweenIdleAnimsMin, idleWS.m_timeBetweenIdleAnimsMax);
		Vector2 vec = new Vector2(0, 30);
		MathUtil.rotate(rot, ref vec);
		vec += m_weapon.mountedOn.position;
		m_weapon.detectedPos = vec;
    }

    private void updateIdleAnim()
	{
		// The countdown only advances while m_weapon.isTargetInLOS is true.
		if (m_hasIdleAnim && m_weapon.isTargetInLOS)
		{
			m_animTime -= GameController.deltaTime;
			if (m_animTime <= 0.0f)
			{
				startNewIdleAnim();
            }
        }
	}

	private void onUpdateIdle()
	{
        // Killables that are not units count as visible.
        bool unitIsInvisible = (m_killable is Unit && !(m_killable as Unit).isVisible);

		if (m_weapon.isTargetInRange && !unitIsInvisible)
		{
			m_stateMachine.changeState(StateID.FollowTarget);
		}
		else
		{
			// Out of range, the weapon keeps turning toward its target rotation.
			bool res = updateChase ();
		}
	}

	private void onLeaveIdle()
	{
	}

	void onEnterFollowTarget()
	{
		// The targeting animation and ambient sound run only while following; onLeaveFollowTarget
		// stops them.
		if (m_targetingWS != null) {
			m_targetingWS.playAnim(m_animCtrl, false);
			m_targetingWS.playAmbient();
		}
	}

	/// <summary>
	/// Process the followTarget state.
	/// </summary>
	private void onUpdateFollowTarget()
	{
        bool unitIsInvisible = (m_killable is Unit && !(m_killable as Unit).isVisible);

        // Turns first, then picks one of three cases: target gone, ready to fire, or off aim.
        updateChase();
    
		// With no target, target out of range or the unit invisible, traces are dropped unless a
		// non-looped trace is finishing its own animation.
		if (weaponTarget == null || !m_weapon.isTargetInRange || unitIsInvisible)
		{
			if (!m_nonLoopedTrace) {
				removeTraceProjectiles();
			}
		}
		else  if (m_weapon.isTargetInLOSWithTolerance && loaded && (m_vehicle == null || !m_vehicle.isMoving))
		{
			// Ready to fire means in line of sight within tolerance, loaded and not moving;
			// warm-up also waits for a running non-looped trace to end and for the target to be
			// visible.
			if (!m_traceStart && weaponTarget.isVisible) {
				m_stateMachine.changeState(StateID.WarmUp);
			}
		}
		else if (!m_weapon.isTargetInLOSWithTolerance && !m_nonLoopedTrace) {
			removeTraceProjectiles ();
		}
	}

	private void onLeaveFollowTarget()
	{
		if (m_targetingWS != null) {
			m_targetingWS.stopAnim(m_animCtrl, false);
			m_targetingWS.stopAmbient();
		}
	}

	//------------------------------- WARM UP
	private void onEnterWarmUp()
	{
		// A non-looped trace already running skips warm-up; while the vehicle moves only the timer
		// runs, and endWarmUp then switches to Shot after the animation's duration.
		if (m_nonLoopedTrace && m_traceStart)
		{
			endWarmUp();
		}
		else if (m_warmUpWS != null)
		{
			if ((m_vehicle != null && !m_vehicle.isMoving) || weapon.isMountedOnBuilding)
			{
				m_warmUpWS.play(m_animCtrl, transform, false);
			} // else dont play the animation only the timer.
			CWInvoke(endWarmUp, m_warmUpWS.getAnimDuration());
		} else 
        {
            endWarmUp();
		}
	}

	private void onUpdateWarmUp()
	{
        updateChase();
	}

	private void onLeaveWarmUp()
	{
	}

	public void endWarmUp()
	{
		m_stateMachine.changeState(StateID.Shot);
	}

	/// <summary>
	/// Scheduled from onEnterShot for the length of a non-looped trace animation, it ends that
	/// trace and moves on to CoolDown.
	/// </summary>
	private void endTraceShooting()
	{
		removeTraceProjectiles();
		m_stateMachine.changeState(StateID.CoolDown);
	}

	//------------------------- SHOT
	private void onEnterShot()
    {
		// Weapons driven by animation events skip this block and fire from onShotAnimEvent. A
		// trace starts once: a moving vehicle gets only FX and sound, while a stationary one plays
		// the animation on all muzzles and, when it does not loop, marks the trace started and
		// schedules endTraceShooting. Looped non-trace shots start their animation here, and
		// non-looped ones play per shot in playShot.
		if (m_targetingWS != null) {
			setTargetingSound(false);
		}
        if (m_weapon.m_muzzleTransforms.Length > 0 && !m_weapon.m_useShotAnimEvents)
        {
			if (m_weapon.projectile.m_type == Projectile.Type.trace)
			{
				if (!m_traceStart) {
					if (m_vehicle != null && m_vehicle.isMoving)
					{
						m_actshotWS.playFX(m_weapon.m_muzzleTransforms, true);
						m_actshotWS.playSound(m_weapon.m_muzzleTransforms[0], true);
					} else {
						m_actshotWS.playMulti (m_animCtrl, m_weapon.m_muzzleTransforms, m_shotWS.m_parenting);
						if (!m_actshotWS.isAnimLooped () && !m_traceStart) {
							m_traceStart = true;
							CWInvoke(endTraceShooting, m_actshotWS.getAnimDuration());
						}
					}
				}
			}
            else if (m_actshotWS.isAnimLooped())
			{
            	m_actshotWS.playMulti (m_animCtrl, m_weapon.m_muzzleTransforms, m_shotWS.m_parenting);
			}
        }

		ShakerTrigger.shake(transform, m_stateMachine.currentState);
		weapon.onEnterShot();
    }

	private void countShot(int shotNum) {
		// At least one round is counted, so 2 muzzles take a 6-round clip to 4.
		m_ammoInClip -= System.Math.Max (1, shotNum);
		if (weapon.m_useShotAnimEvents) {
			// When the event clip is empty, reload waits for the animation tail, its duration
			// minus the last event's time, for example 2.0 - 1.6 = 0.4 s.
			if (m_ammoInClip <= 0) {
				loaded = false;
				float t = m_shotWS.getAnimDuration() - m_shotWS.animEvents[m_shotWS.animEvents.Count - 1].m_time;
				CWInvoke(endReload, m_shotWS.getAnimDuration() - m_shotWS.animEvents[m_shotWS.animEvents.Count - 1].m_time);
			}
		} else {
			// Other weapons are always unloaded after a shot. With no clip reload time or rounds
			// left they wait one shot interval, at the rage rate during rage, so 4 shots per
			// second means 0.25 s; an empty clip with a positive reload time refills through
			// endReloadClip. A negative reload time with an empty clip falls to the shot-interval
			// delay.
			loaded = false;
			if (m_weapon.m_clipReloadTime == 0 || m_ammoInClip > 0) {
					CWInvoke (endReload, 1 / (m_isInRageRange ? m_weapon.m_shotPerSecRage : m_weapon.m_shotPerSec));
			} else if (m_weapon.m_clipReloadTime > 0 && m_ammoInClip <= 0) {
				CWInvoke (endReloadClip, m_weapon.m_clipReloadTime);
			} else {
				CWInvoke (endReload, 1 / (m_isInRageRange ? m_weapon.m_shotPerSecRage : m_weapon.m_shotPerSec));
			}
		}
	}

	/// <summary>
	/// Builds a world aim point; Vector2 x and y map to world x and z.
	/// </summary>
	private Vector3 setupTargetPos(Transform muzzleTransform, Killable killableTarget) {
		Vector3 targetPos = new Vector3();
		Vector2 pos = new Vector2(muzzleTransform.position.x, muzzleTransform.position.z);
		if (killableTarget is Building) {
			Building b = (Building)killableTarget;
			if (b.m_playfieldObstacle != null) {
				Vector2 origin = killableTarget.position;
				Vector2 isect;
				// A muzzle already inside the building's polygon aims at its own position.
				if (MathUtil.isPointInPoly(b.attackablePoly, pos)) {
					targetPos.Set(pos.x, muzzleTransform.position.y, pos.y);
				} else if (MathUtil.polyVsLineIntersection(b.attackablePoly, pos, origin, out isect)) {
     	    	    float height = killableTarget.getExtents().y;
					float muzzleY = muzzleTransform.position.y;
					if (height <= muzzleTransform.position.y) {
						// let hit the bottom if the tower is shorter than the muzzle transform
						muzzleY *= 0.5f;
					}
					targetPos.Set(isect.x, muzzleY, isect.y);
				} else { //fallback dont use collider data to improve precision.
					targetPos.Set(killableTarget.getTransform().position.x
						, muzzleTransform.position.y
						, killableTarget.getTransform().position.z);
				}
			} else { // no collider for this building. 
				targetPos.Set(killableTarget.getTransform().position.x
								, muzzleTransform.position.y
								, killableTarget.getTransform().position.z);
			}
		} else {
			// Non-building targets use the attack transform when set, else attackHitPos at muzzle
			// height.
			if (m_weapon.m_attackTransform != null) {
				return m_weapon.m_attackTransform.position;
			}
			return new Vector3(m_weapon.attackHitPos.x, muzzleTransform.position.y, m_weapon.attackHitPos.y);
		} // end check type of target.
		return targetPos;
	}

	//------------------ TRACE
	private void updateTrace()
	{
		for (int i = 0; i < m_weapon.m_muzzleTransforms.Length; i++)
		{
			// Only empty slots launch, so an existing trace persists instead of being recreated
			// each frame.
			if (m_curProjs[i] == null)
			{
				if (weaponTarget is Building) {
					Vector3 targetPos = setupTargetPos(m_weapon.m_muzzleTransforms[i], weaponTarget);
					m_curProjs[i] = m_weapon.launchProjectile(targetPos, i);
				} else {
					m_curProjs[i] = m_weapon.launchProjectile(weapon.m_attackTransform, i);
				}
			}
		}
	}

	//------------------- GLOBAL
	private void playShot() {
		// While stationary, a weapon without animation events replays its shot animation on all
		// muzzles each shot. An animation-event weapon starts the animation once, when its clip is
		// full or empty or the animation is not paused, and otherwise just unpauses it so its
		// events keep firing. While moving, only FX and sound play, and only for weapons without
		// animation events.
		if (m_vehicle == null || !m_vehicle.isMoving) {
			if (!m_weapon.m_useShotAnimEvents) {
				// for any other weapons aside the piercer, we just play the anim. 
				m_actshotWS.playMulti (m_animCtrl, m_weapon.m_muzzleTransforms, m_shotWS.m_parenting);
			} else {
				// for the  piercer, we need to play anim on all muzzle transform
				// that is because the piercer as 15 launch events per animation.
				// and the activated muzzle trasform depend of the index of the animation.
				if (!m_shotPlaying && (m_ammoInClip <= 0 || m_ammoInClip == m_shotWS.animEvents.Count)) {
					m_shotPlaying = true;
					m_actshotWS.playAnim(m_animCtrl, false, true);
				} else if (!m_shotPlaying && !m_actshotWS.paused) {
					m_shotPlaying = true;
					m_actshotWS.playAnim(m_animCtrl, false, true);
				} else {
					m_actshotWS.paused = false;
				}
			}
		} else if (!m_weapon.m_useShotAnimEvents) {
			m_actshotWS.playFX(m_weapon.m_muzzleTransforms, m_shotWS.m_parenting);
			m_actshotWS.playSound(m_weapon.m_muzzleTransforms, false);
		}
	}

    private void updateShot()
    {
		// Fires one projectile per muzzle, then counts them all as one volley.
		for (int i = 0; i < m_weapon.m_muzzleTransforms.Length; i++)
		{
			Vector3 targetPos = setupTargetPos(m_weapon.m_muzzleTransforms[i], weaponTarget);
			m_curProjs[i] = m_weapon.launchProjectile(targetPos, i);
		}
		countShot(m_weapon.m_muzzleTransforms.Length);
		// A looped animation stays in Shot and fires again each time loaded returns; a non-looped
		// one plays once and then cools down.
		if (! m_actshotWS.isAnimLooped()) {
			playShot();
			m_stateMachine.changeState(StateID.CoolDown);
		}
    }

	private void vehicleFinallyArrived() {
		m_isArrived = true;
	}

	/// <summary>
	/// Moving drops traces and stops the normal shot state.
	/// </summary>
	private void onStartMove() {
        removeTraceProjectiles();
		if (m_shotWS) {
			m_shotWS.stop(m_animCtrl, false);
		}
    }

	private void onVehicleStopped()
	{
		onArrived();
	}

	/// <summary>
	/// Cancelling first means each new stop restarts the full wait from that stop.
	/// </summary>
	private void onArrived()
	{
		m_isArrived = false;
		CWCancelInvoke(vehicleFinallyArrived);
		CWInvoke(vehicleFinallyArrived, weapon.m_waitAfterArrived);
	}

    // always call it in an update so can be called every frame.
	private bool updateBulletShot() {
        // False sends onUpdateShot to CoolDown. When loaded, animation-event weapons only drive
        // the animation and their projectiles come from onShotAnimEvent; when unloaded with a
        // non-looped animation, the weapon returns to FollowTarget to wait for the reload.
        if (m_weapon.m_target == null || !m_weapon.isTargetInLOSWithTolerance || !m_weapon.isTargetInRange)
        {
            return false;
        }

        if (loaded) {
			if (!m_weapon.m_useShotAnimEvents) {
				updateShot();
			} else {
				playShot();
			}
		} else if (!m_actshotWS.isAnimLooped()) {
            m_stateMachine.changeState(StateID.FollowTarget);
        }
        return true;
    }

    private bool updateTraceShot()
	{
		// Building weapons also need some unit inside their minimum and maximum fire range. A lost
		// non-looped trace is removed but returns true, staying in Shot until endTraceShooting.
		if (!weapon.isTargetInLOSWithTolerance || weapon.m_target == null || (weapon.isMountedOnBuilding && !PrefabSingleton<BattleController>.instance.anyUnitInRange(m_killable.position, weapon.m_fireRangeMin, weapon.m_fireRangeMax))) {
            if (m_nonLoopedTrace) {
                removeTraceProjectiles();
                return true;
            }
            return false;
        }

		// No ammo is counted on the trace path; muzzle slots are just refilled while loaded.
		if (loaded) {
			if (!weapon.m_useShotAnimEvents) {
				updateTrace ();
			} else {
				playShot ();
			}
		}
        return true;
    }

    // update after a chase query
	private void onUpdateShot()
	{
		// Turns first. The own unit becoming invisible or the vehicle being slowed ends the attack
		// to Idle, a moving vehicle that must arrive first keeps the state without firing, and
		// otherwise a failed shot update goes to CoolDown.
		updateChase();

        if (!m_killable.isVisible || (m_vehicle != null && m_vehicle.isSlowed))
		{
            if (!m_nonLoopedTrace) { 
                removeTraceProjectiles();
            }

            m_stateMachine.changeState(StateID.Idle);
        }
		else if (!m_weapon.m_canShootWhileMoving && !m_weapon.isMountedOnBuilding && !m_isArrived)
		{
			return;
		}
		else
		{
			bool success = false;
			if(m_weapon.projectile.m_type == Projectile.Type.trace)
			{
				success = updateTraceShot();
			}
			else
			{
                success = updateBulletShot();
			}
            if (!success)
            {
                m_stateMachine.changeState(StateID.CoolDown);
            }
        }
    }

    private void removeTraceProjectiles()
    {
		// The shot state's SFX is stopped on every call, even when no traces exist.
		m_actshotWS.stopSFX ();
		if (m_curProjs != null && m_weapon.projectile != null && m_weapon.projectile.m_type == Projectile.Type.trace)
		{
			bool removeAll = false;
			// removeAll stays false for every building weapon, so the loop below still removes
			// their traces.
			if (m_weapon.isMountedOnBuilding) {
				// Building keep the trace alive regardless of the target
				// This avoid multiple trace instantiation when ray hit collider multiple times.
				//
				//                     -> B2 (ray exit)
				//                   /
				//                  /
				//                 /
				// <m------------m (ray enter)
				//   B1
				//
				// The miss shot animation take 1sec, during that time the trace of the ray
				// keep intersecting Building1 and Building2 or any number of collider hit,
				// This will result as multiple trace instantiation.
				// To avoid that we just bypass the removal of the trace.
				//
				// One problem that I can see with my trick is what happen if you choose another target:
				// If that target is blocked by B1 the trace will be keeped (not good) and if it hit
				// a new target the state will change to shot to remove the trace.
				// so we are good, edge case resolve.
			} else if (m_killable.isVisible && m_killable.target != null && weapon.isTargetInLOSWithTolerance && m_weapon.isTargetInRange) {
				// Only a non-building weapon that is still visible, still has a target and is in
				// tolerance and range sets removeAll, which skips the loop and keeps the traces.
				removeAll = true;
			}
			if (!removeAll) {
				for (int i = 0; i < m_curProjs.Length; i++) {
					if (m_curProjs [i] != null) {
						// Each trace is detached from its muzzle, stopped, killed and its slot
						// cleared for a fresh launch.
						m_curProjs [i].transform.parent = null;
						m_curProjs [i].stop ();
						m_curProjs [i].kill ();
						m_curProjs [i] = null;
					}
				}
			}
		}
	}

	private void killProjectiles()
	{
		// Unlike removeTraceProjectiles this kills traces without stopping them first, and it does
		// nothing without a weapon.
		if (m_weapon == null) {
			return;
		}
		if (m_curProjs != null && m_weapon.projectile.m_type == Projectile.Type.trace)
		{
			for (int i = 0; i < m_curProjs.Length; i++)
			{
				if (m_curProjs[i] != null)
				{
					m_curProjs[i].transform.parent = null;
					m_curProjs[i].kill();
					m_curProjs[i] = null;
				}
			}
		}
	}

    private void onLeaveShot()
    {
		// A non-building weapon that leaves Shot mid-burst has its event clip refilled to the full
		// event count.
		if (!m_weapon.isMountedOnBuilding) {
			m_shotPlaying = false;
			if (m_weapon.m_useShotAnimEvents) {
				m_ammoInClip = m_shotWS.animEvents.Count;
			}
		}

		// Looping shots or FX get every muzzle's sounds stopped through MasterAudio, then the
		// looped animation, FX and SFX are stopped.
		if (m_actshotWS.isAnimLooped() ||
			m_actshotWS.isFXLooped() ||
		    (weapon.projectile.m_type == Projectile.Type.trace && m_actshotWS.isAnimLooped())) {
			foreach (Transform t in m_weapon.m_muzzleTransforms) {
				MasterAudio.StopAllSoundsOfTransform(t);
			}
			if (m_actshotWS.isAnimLooped ()) {
				m_actshotWS.stopAnim (m_animCtrl);
			}
        	m_actshotWS.killFX();
			m_actshotWS.stopSFX ();
        } else if (m_actshotWS.isSFXLooped() && m_actshotWS.isAnimLooped()) {
        	m_actshotWS.stopSFX();
		}
        
		// If the current shot as a looped anim we don't want 
		// to remove the trace in that case but in any other cases it make sence to remove the trace
		// because the shooting duration is capped while the trace can cross any distance.
        if (weaponTarget == null || !weapon.isTargetInLOSWithTolerance || !weapon.isTargetInRange) {
            // Non-looped traces are left to end through endTraceShooting.
            if (!m_nonLoopedTrace) {
                removeTraceProjectiles();
            }
		}

		weapon.onLeaveShot();
    }

	private void startReload()
	{
		// Only a partly used clip of more than one round unloads here; animation-event weapons
		// refill after the animation tail, and no call is scheduled here for the others.
		int maxAmmo = getMaxAmmoInClip();
		if (maxAmmo > 1 && m_ammoInClip != maxAmmo) {
			loaded = false;
			if (weapon.m_useShotAnimEvents) {
				float t = m_shotWS.getAnimDuration() - m_shotWS.animEvents[m_shotWS.animEvents.Count - 1].m_time;
				CWInvoke(endReloadClip, m_shotWS.getAnimDuration() - m_shotWS.animEvents[m_shotWS.animEvents.Count - 1].m_time);
			}
		}
	}

	private void onEnterCoolDown()
    {
		// A looped cool-down animation or no cool-down state ends cool-down at once; otherwise it
		// ends after the animation's duration.
		m_shotPlaying = false;
		startReload();

		if (m_coolDownWS != null)
		{
			m_coolDownWS.play(m_animCtrl, transform, false);

			if (!m_coolDownWS.isAnimLooped())
			{
				CWInvoke(endCoolDown, m_coolDownWS.getAnimDuration());
			}
			else
			{
				endCoolDown();
			}
		}
		else
		{
			endCoolDown();
		}
    }

	private void onUpdateCoolDown()
	{
        updateChase();
	}

	private void onLeaveCoolDown()
	{
	}

	private void endCoolDown()
	{
        // Clearing the trace flag lets a new warm-up start; with a target the weapon follows it
        // again, otherwise it idles.
        m_traceStart = false;
        m_stateMachine.changeState(weaponTarget == null ? StateID.Idle : StateID.FollowTarget);
	}

	//----------------------- DISABLED 
	void onEnterDisabled()
	{
        // Disabling stops the shot animation, kills traces and drops the target.
        if (m_shotWS) {
            m_shotWS.stop(m_animCtrl, false);
        }
		killProjectiles ();
		m_weapon.setTarget(null);
	}

	void onUpdateDisabled()
	{
	}

	void onLeaveDisabled()
	{
	}

	//---------------------- GLOBAL FUNCTIONS
	private int getMaxAmmoInClip() {
		// An ammoPerClip of 0 is treated as a single round.
		return weapon.m_useShotAnimEvents ? m_shotWS.animEvents.Count :
					(weapon.m_ammoPerClip == 0 ? 1 : weapon.m_ammoPerClip);
	}

	/// <summary>
	/// Reloads the clip with full ammo
	/// </summary>
	private void loadClip()
	{
		m_ammoInClip = getMaxAmmoInClip();
	}

    private void endReloadClip() {
        // Refills before setting loaded, so the next shot sees a full clip.
        loadClip();
        endReload();
    }

	private void endReload()
	{
		loaded = true;
	}

	private void endShotAnim() {
		// Scheduled after the last animation event; it stops a non-looped shot animation, lets
		// playShot start it again and refills the clip.
		loaded = true;
		if (m_actshotWS && !m_actshotWS.isAnimLooped ()) {
			m_shotPlaying = false;
			m_actshotWS.stop (m_animCtrl, false);
		}
		loadClip();
	}

	//----------------------- TARGET LOST
	private void onEnterTargetLost()
	{
	}

	private void onUpdateTargetLost()
	{
	}

	private void onLeaveTargetLost()
	{
	}

	public void onShotAnimEvent(int barrelIndex)
	{
		// During EndBattle each event only shows FX and sound on that barrel, with no projectile.
		if(m_stateMachine.currentState == StateID.EndBattle)
		{
			// Used for victory weapon shot animation.
			m_actshotWS.playFX(m_weapon.m_muzzleTransforms[barrelIndex], m_shotWS.m_parenting);
			m_actshotWS.playSound(m_weapon.m_muzzleTransforms[barrelIndex], true);
		}
		else
		{
			// A projectile launches only while shooting or following a target that is within
			// tolerance; an empty clip schedules endShotAnim for the animation tail. Every other
			// event calls resetLastAnimEvent instead of firing.
			if (weaponTarget != null) {
				if (m_stateMachine.currentState == StateID.Shot || m_stateMachine.currentState == StateID.FollowTarget) {
					if (m_weapon.isTargetInLOSWithTolerance) {
						m_ammoInClip--;
						if (m_ammoInClip <= 0) {
							loaded = false;
							float t = m_shotWS.getAnimDuration() - m_shotWS.animEvents[m_shotWS.animEvents.Count - 1].m_time;
							CWInvoke(endShotAnim, t);
						}
						m_actshotWS.paused = false;
						m_actshotWS.playFX (m_weapon.m_muzzleTransforms[barrelIndex], m_shotWS.m_parenting);
						m_actshotWS.playSound (m_weapon.m_muzzleTransforms[barrelIndex], true);
						Vector3 targetPos = setupTargetPos(m_weapon.m_muzzleTransforms[barrelIndex], weaponTarget);
						m_curProjs [barrelIndex] = m_weapon.launchProjectile (targetPos, barrelIndex);
						return;
					}
				}
			} // else we don't launch the projectile if the attack has been finished. (avoid bug).
			m_actshotWS.resetLastAnimEvent();
		}
	}

	public override void loadStates()
	{
		// Shot states that are not found leave their fields unset, and the rest of the class
		// checks them before use.
		m_idleWS				= loadState<IdleWeaponState>();
		m_warmUpWS				= loadState<WarmUpWeaponState>();
		m_shotWS				= loadState<ShotWeaponState>();
		m_rageshotWS			= loadState<RageShotWeaponState>();
		m_coolDownWS			= loadState<CoolDownWeaponState>();
		m_targetingWS			= loadState<TargetingWeaponState>();
		m_winUS                 = loadState<WinUnitState>();
	}

	private void setTargetingSound(bool play)
	{
		// No-op without a targeting state or when the sound is already in the requested state.
		if (m_targetingWS == null){ return; }
		if (m_isTargetingSoundInPlay == play) { return; }

		m_isTargetingSoundInPlay = play;

		if (play) 
		{
            m_targetingWS.playSound(m_weaponTransform, true);
		}
		else
		{
			m_targetingWS.stopSFX();
		}
	}
	
	private bool updateChase()
	{
		m_rotChanged = false;
        // Each step is rotateSpeed times delta time capped by the remaining angle: 90 degrees per
        // second at 0.02 s gives 1.8, or 1 when only 1 degree is left. MoveTowardsAngle takes the
        // short way across 360, so 350 to 10 turns through 0.
        float angleToTarget = m_weapon.angleToTarget;
        float targetRotation = m_weapon.targetRotation;
        targetRotation = MathUtil.clampAngle(targetRotation, 0, 360);
        float weaponRotation = m_weapon.weaponRotation;
        weaponRotation = MathUtil.clampAngle(weaponRotation, 0, 360);
        float speed = m_weapon.m_rotateSpeed * GameController.deltaTime;
        speed = speed > angleToTarget ? angleToTarget : speed;
		float rotation = Mathf.MoveTowardsAngle (weaponRotation, targetRotation, speed);
        setRotation(rotation);
        /////// Vertical.
		float vertangleToTarget = m_weapon.vertangleToTarget;
		float targetVertRotation = m_weapon.targetVerticalRotation;
		targetVertRotation = MathUtil.clampAngle(targetVertRotation, 0, 360);
		float weaponVertRotation = m_weapon.localVertRot;
		weaponVertRotation = MathUtil.clampAngle(weaponVertRotation, 0, 360);
		float speedVert = m_weapon.m_rotateSpeed * GameController.deltaTime;
		speedVert = speedVert > vertangleToTarget ? vertangleToTarget : speedVert;
		m_weapon.localVertRot = Mathf.MoveTowardsAngle (weaponVertRotation, targetVertRotation, speedVert);


		// Hysteresis: a playing sound stops once under 5 degrees, while a silent one restarts only
		// at 20 degrees or more; both branches return true.
		if (angleToTarget < (m_isTargetingSoundInPlay ? 5 : 20)) {
			setTargetingSound(false);
            return true;
        }
        else
        {
            setTargetingSound(true);
            return true;
        }
	}

    private void setRotation(float rot)
    {
		// A targeting rig stores the angle relative to its mount's yaw, so rot 120 on a mount at
		// 30 gives localRot 90. Other weapons mark a change only on a stationary vehicle, while
		// rootRot is always updated.
		if(m_targetingWS != null) {
            m_rotChanged = true;
			m_weapon.localRot = rot - m_weapon.mountedOn.transform.rotation.eulerAngles.y;
		} else if (m_vehicle != null && !m_vehicle.isMoving) {
			m_rotChanged = true;
		}
        m_weapon.rootRot = rot;
    }

	private void onNewTarget(Killable killableTarget)
    {
		// A target switch while already shooting a target in range and tolerance keeps the current
		// shot; building trace weapons go back to FollowTarget, and all others drop their traces.
		m_shotPlaying = false;
		// this condition, is here because the update chace and shot is not removing the ray always, sometimes can get blocked by vehicle and stop whe the ray.
		// I do that only on the piercer for now, cause tried other weapons, but for some reason I have more glitch when enabling that condition.
		if (weapon.isTargetInRange && weapon.isTargetInLOSWithTolerance && m_stateMachine.currentState == StateID.Shot) {
			return;
		}
		if (weapon.projectile.m_type == Projectile.Type.trace && weapon.isMountedOnBuilding) {
			m_stateMachine.changeState(StateID.FollowTarget);
		} else {
        	removeTraceProjectiles();
		}
    }

    private void onTargetKilled()
    {
    }

    private void onKilled(Killable k)
    {
		// Stops the shot animation when shooting or following, then disables, kills traces, mutes
		// targeting and unhooks the battle-finished event.
		if (m_stateMachine.currentState == StateID.Shot || m_stateMachine.currentState == StateID.FollowTarget) {
			stopShotAnim ();
		}

		m_stateMachine.changeState(StateID.Disabled);
		killProjectiles();
		setTargetingSound(false);

        PrefabSingleton<BattleController>.instance.m_onBattleFinished -= onBattleFinished;
    }

    public override void OnDestroy()
    {
		base.OnDestroy();
        // Unhooking again is harmless for a handler already removed in onKilled.
        PrefabSingleton<BattleController>.instance.m_onBattleFinished -= onBattleFinished;
    }

    private void onRetreat(Vector2 pos)
    {
		// Retreating disables the weapon like a death.
		m_stateMachine.changeState(StateID.Disabled);
    }

    private void pauseInvokes()
    {
        // Freezes pending reload, warm-up and animation-end calls, and pauses the shot and warm-up
        // animations, so a stun does not let them finish.
        CWPauseInvoke(endReload);
        CWPauseInvoke(endReloadClip);
        CWPauseInvoke(endWarmUp);
        CWPauseInvoke(endShotAnim);
        if (m_actshotWS != null) {
            m_pausedBak = m_actshotWS.paused;
            m_actshotWS.paused = true;
        }
        if (m_warmUpWS != null) {
            m_warmUpWS.paused = true;
        }

    }

    private void resumeInvokes()
    {
        // Restarts the same delayed calls and puts back the saved paused flag.
        CWResumeInvoke(endReload);
        CWResumeInvoke(endReloadClip);
        CWResumeInvoke(endWarmUp);
        CWResumeInvoke(endShotAnim);
        if (m_shotWS != null) {
            m_shotWS.paused = m_pausedBak;
        }
        if (m_warmUpWS != null) {
            m_warmUpWS.paused = false;
        }
    }

	public void onImmobiliseStart()
	{
        // Trace weapons are disabled outright, which kills their traces and target; the others
        // keep their timers paused for the stun.
        if (weapon.projectile.m_type == Projectile.Type.trace) {
			m_stateMachine.changeState (StateID.Disabled);
        } else pauseInvokes ();
	}

	public void onImmobiliseEnd()
	{
        // CWUpdate skips the machine while stunned, so the weapon resumes from Idle.
        resumeInvokes ();
		m_stateMachine.changeState(StateID.Idle);
	}

    void onActivated()
    {
		m_stateMachine.changeState(StateID.Idle);
    }

    void onDeactivated()
    {
		m_stateMachine.changeState(StateID.Disabled);
    }

    public void onBattleFinished()
    {
		// EndBattle stops CWUpdate from ticking the machine; onShotAnimEvent still shows victory
		// FX.
		m_stateMachine.changeState(StateID.EndBattle);
    }

    private void onEnterEndBattle()
    {
        // Only a living weapon drops its target.
        if (m_killable.isAlive) {
            weapon.setTarget(null);
        }
    }

    private void OnDrawGizmos()
	{
	}
}
