/*
 * Drives a Unit through a CWStateMachine keyed by StateID. CWOnFirstFrame subscribes to the Unit's
 * and Vehicle's events and then builds the machine. After that, state changes come from those
 * events: orders, destination reached, kill, stun, evaluation and activation. The machine ticks in
 * CWLateUpdate. Whenever the unit runs out of work, it asks BattleController for free roam or for
 * a new order, depending on m_flareReached and the battle state. loadStates supplies the UnitState
 * objects that play animation, sound and effects for deaths, wins, stuns, hits and projectile
 * impacts.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The base controller's m_killable is cast to Unit, so this component must sit beside one.
/// </summary>
[RequireComponent (typeof (Unit))]
public class UnitController : KillableController
{
	private Unit m_unit;
	private Vehicle m_vehicle;
	private Vector2 m_targetPos = new Vector2 ();
	/// <summary>
	/// Released and cleared when a stun starts, and drawn by OnDrawGizmos.
	/// </summary>
	private PlayfieldOccupiable m_pfoc = null;
	/// <summary>
	/// When anything subscribes, the subscriber decides what happens after the destroy animation,
	/// and the object is not deactivated automatically.
	/// </summary>
	public event Action m_onEndDestroy;
	private bool m_hasOrder = false;
	private UnitState m_idleUS = null;
	private UnitState m_retreatUS = null;
	private UnitState m_destroyUS = null;
	private UnitState m_evalUS = null;
	private UnitState m_stunnedUS = null;
	private UnitState m_winUS = null;
	private UnitState m_loseUS = null;
	private UnitState m_onHitUS = null;
	private UnitState m_flamingUS = null;
	private UnitState m_electroShockedUS = null;
	private UnitState m_freezedUS = null;

	/// <summary>
	/// Sized to the number of ImpactType names and indexed by each value's integer. loadStates
	/// fills only FIRE, ELECTRO_SHOCK and FREEZE, so other entries stay null.
	/// </summary>
	private UnitState[] m_impactStates = new UnitState[Enum.GetNames (typeof(Projectile.ImpactType)).Length];

	private CWStateMachine<StateID> m_stateMachine;
	/// <summary>
	/// Every trail in this list has emission switched on again in each late update.
	/// </summary>
	private List<SkidMark> m_trailFXs = new List<SkidMark> ();

	public enum StateID {
		Initial,
		JustDeployed,
		Idle,
		Moving,
		AttackBuilding,
		TargetLost,
		Destroyed,
		Retreat,
		Retreated,
		Win,
		Lose,
		Disabled,
		Stunned,
		Standing
	}

	public override void Awake ()
	{
		base.Awake ();
	}

	/// <summary>
	/// All subscriptions must come before initStateMachine. Entering Initial can immediately call
	/// Unit.setTarget, whose m_onMoveToTarget event must already reach onMoveToTarget for the unit
	/// to move. m_onHit is wired only if loadStates has already produced an OnHitUnitState.
	/// </summary>
	public override void CWOnFirstFrame ()
	{
		base.CWOnFirstFrame ();

		m_unit = (Unit) m_killable;
		m_vehicle = GetComponent<Vehicle> ();
		m_vehicle.m_onDestinationReached += onDestinationReached;
		m_unit.m_onAttackBuuilding += onAttackBuilding;
		m_unit.m_onMoveToTarget += onMoveToTarget;
		m_unit.m_onRetreat += onMoveToDeploy;
		m_unit.m_onEval += onEval;
		m_unit.m_onKilled += onKilled;
		m_unit.m_onTargetKilled += onTargetKilled;
		m_unit.m_onImpactStart += onImpactStart;
		m_unit.m_onImpactEnd += onImpactEnd;
		m_unit.m_onStartRage += onRageStart;
		m_unit.m_onStopRage += onRageEnd;
		m_unit.m_onStunnedStart += onStunnedStart;
		m_unit.m_onStunnedEnd += onStunnedEnd;
		m_unit.m_onActivated += onActivated;
		m_unit.m_onDeactivated += onDeactivated;

		if (m_onHitUS != null)
			m_unit.m_onHit += onHit;

		// Applies the unit's configured starting yaw around the vertical axis.
		m_unit.transform.localEulerAngles = new Vector3 (0f, m_unit.m_initialRot, 0f);
		initStateMachine ();
	}

	public override void CWUpdate ()
	{
	}

	public override void CWLateUpdate ()
	{
		// The machine is ticked here rather than in the empty CWUpdate.
		m_stateMachine.update ();
		m_trailFXs.ForEach (delegate(SkidMark trail) { trail.m_emit = true; });
	}

	/// <summary>
	/// Builds the machine only once and logs on any further call. Initial, Disabled and Standing
	/// register only an enter handler. Initial is entered last, after every handler is bound.
	/// </summary>
	private void initStateMachine ()
	{
		if (m_stateMachine == null)
		{
			m_stateMachine = new CWStateMachine<StateID> (this);
			{
				m_stateMachine.addState (StateID.Initial, onEnterInitial, null);
				m_stateMachine.addState (StateID.JustDeployed, onEnterJustDeployed, onUpdateJustDeployed, onLeaveJustDeployed, null);
				m_stateMachine.addState (StateID.Idle, onEnterIdle, onUpdateIdle, onLeaveIdle, null);
				m_stateMachine.addState (StateID.Moving, onEnterMoving, onUpdateMoving, onLeaveMoving, null);
				m_stateMachine.addState (StateID.AttackBuilding, onEnterAttackBuilding, onUpdateAttackBuilding, onLeaveAttackBuilding, null);
				m_stateMachine.addState (StateID.TargetLost, onEnterTargetLost, onUpdateTargetLost, onLeaveTargetLost, null);
				m_stateMachine.addState (StateID.Destroyed, onEnterDestroyed, onUpdateDestroyed, onLeaveDestroyed, null);
				m_stateMachine.addState (StateID.Win, onEnterWin, onUpdateWin, onLeaveWin, null);
				m_stateMachine.addState (StateID.Retreat, onEnterRetreat, onUpdateRetreat, onLeaveRetreat, null);
				m_stateMachine.addState (StateID.Retreated, onEnterRetreated, onUpdateRetreated, onLeaveRetreated, null);
				m_stateMachine.addState (StateID.Stunned, onEnterStunned, onUpdateStunned, onLeaveStunned, null);
				m_stateMachine.addState (StateID.Disabled, onEnterDisabled, null);
                m_stateMachine.addState(StateID.Standing, onEnterStanding, null);
				m_stateMachine.changeState (StateID.Initial);
            }
        }
		else
		{
			Debug.Log ("----------Szolj Petinek! MOST!!!!!!!!!!!!!!!!!!!!!!");
		}
	}

	/// <summary>
	/// Peeking wins over the battle state. If the battle is in neither Battle, freestyle nor
	/// Retreat, the unit stays in Initial.
	/// </summary>
	private void onEnterInitial ()
	{
       
        if (BasicSingleton<PlayfieldPlayerController>.instance.isPeeking())
        {
            m_stateMachine.changeState(StateID.Standing);
        }
        else if (PrefabSingleton<BattleController>.instance.currentState == BattleController.StateID.Battle || Singleton<GameController>.instance.isFreestyle ())
		{
				m_stateMachine.changeState(StateID.JustDeployed) ;
		}
		else if (PrefabSingleton<BattleController>.instance.currentState == BattleController.StateID.Retreat)
		{
			m_stateMachine.changeState (StateID.Retreat);
		}
	}

    /// <summary>
    /// Plays the idle presentation in place, so m_idleUS must have been loaded.
    /// </summary>
    private void onEnterStanding()
    {
        m_idleUS.playAnim(m_animCtrl, true, false);
        m_idleUS.playSound(transform, true);
        m_idleUS.playFX(transform, false);
    }

    /// <summary>
    /// With a flare on the field, BattleController assigns the order. Otherwise the unit heads for
    /// m_startPos through Unit.setTarget, which ends in moveToTarget and the Moving state.
    /// </summary>
    private void onEnterJustDeployed ()
	{

		if (PrefabSingleton<BattleController>.instance.hasFlare ())
		{
			PrefabSingleton<BattleController>.instance.requestOrderForUnit (m_unit);
		}
		else
		{
				m_unit.setTarget(m_unit.m_startPos) ;
		}
		ShakerTrigger.shake (transform, m_stateMachine.currentState);
	}


	private void onUpdateJustDeployed ()
	{
		
	}

	private void onLeaveJustDeployed ()
	{
		// Marks the unit as started as soon as it leaves its first deployed state, whichever state
		// follows.
		m_unit.isStarted = true ;
	}

	private void requestNewOrder ()
	{
		PrefabSingleton<BattleController>.instance.requestOrderForUnit (m_unit);
	}

	/// <summary>
	/// Entering Idle drops both the attack target and the order flag.
	/// </summary>
	private void onEnterIdle ()
	{
		m_unit.target = null;
		m_hasOrder = false;
	}

	private void onUpdateIdle ()
	{
	}

	private void onLeaveIdle ()
	{
	}

	private void onEnterRetreated ()
	{
		m_unit.target = null;
	}

	/// <summary>
	/// Polled each update until the troop's dropzone slot reports an occupant. The unit is then
	/// marked retreated, removed from the active list and deactivated.
	/// </summary>
	private void onUpdateRetreated ()
	{
			if(m_unit.Troop.m_dropzoneSlot.occupied > 0) 
			{
				m_unit.Troop.m_dropzoneSlot.unit_retreated = true ;
				PrefabSingleton<BattleController> .instance.removeActiveUnit (m_unit, false);
				m_unit.gameObject.SetActive (false);
			}
	}

	private void onLeaveRetreated ()
	{
        
    }

	private void onEnterMoving ()
	{
	}

	/// <summary>
	/// Switches to attacking only once the weapon has a target and the vehicle has stopped.
	/// </summary>
	private void onUpdateMoving ()
	{
		if (m_unit.weapon.m_target != null && !m_vehicle.isMoving){
			m_stateMachine.changeState (StateID.AttackBuilding);
		}
	}

	private void onLeaveMoving ()
	{
	}

	/// <summary>
	/// On arrival the unit stops. If it has no valid target, or the target is out of range, it asks
	/// for free roam when the flare was reached and no retreat is running, and for a new order
	/// otherwise.
	/// </summary>
	private void onEnterAttackBuilding ()
	{
		m_vehicle.stop ();
		if (!m_unit.hasValidTarget  || !m_unit.weapon.isTargetInRange)
		{
			if (m_unit.m_flareReached && PrefabSingleton<BattleController>.instance.currentState != BattleController.StateID.Retreat)
			{
				PrefabSingleton<BattleController>.instance.requestFreeRoamForUnit (m_unit);
			}
			else
			{
				PrefabSingleton<BattleController>.instance.requestOrderForUnit (m_unit);
			}
		}
	}

	private void onUpdateAttackBuilding ()
	{
	}

	private void onLeaveAttackBuilding ()
	{
	}

	private void onEnterTargetLost ()
	{
	}

	private void onUpdateTargetLost ()
	{
	}

	private void onLeaveTargetLost ()
	{
	}

	private void onEnterStandAndFire ()
	{
		ShakerTrigger.shake (transform, m_stateMachine.currentState);
	}

	private void onUpdateStandAndFire ()
	{
	}

	private void onLeaveStandAndFire ()
	{
	}

	/// <summary>
	/// The cast assumes m_destroyUS is a DestroyUnitState. endDestroy is scheduled for when the
	/// destroy animation ends, and the local avoidance radius drops to zero.
	/// </summary>
	private void onEnterDestroyed ()
	{
		m_vehicle.stop ();
		m_vehicle.isEnabled = false;
		var destroyUnitState = (DestroyUnitState) m_destroyUS;
		if (destroyUnitState.m_rotateToHitDir == true)
		{
			// Turns the unit to face along the reverse of the recorded hit direction.
			Quaternion q = Quaternion.LookRotation (-m_killable.hitDir);
			m_killable.transform.rotation = q;
		}
							
		m_destroyUS.play (m_animCtrl, m_killable.transform, false);
		CWInvoke (endDestroy, m_destroyUS == null ? 0f : m_destroyUS.getAnimDuration ());
		ShakerTrigger.shake (transform, m_stateMachine.currentState);
		m_vehicle.m_localAvoidanceRadius = 0f;
	}

	private void onUpdateDestroyed ()
	{
	}

	private void onLeaveDestroyed ()
	{
	}

	/// <summary>
	/// Without a subscriber, non-hero units are deactivated while the hero's object stays active.
	/// </summary>
	private void endDestroy ()
	{
		if (m_onEndDestroy != null)
		{
			m_onEndDestroy ();
		}
		else if (!m_unit.isHero ())
		{
			gameObject.SetActive (false);
		}
	}

	/// <summary>
	/// The destination comes from m_unit.m_deployPos, and arrival is handled in
	/// onDestinationReached.
	/// </summary>
	private void onEnterRetreat ()
	{
		m_vehicle.mode = Vehicle.Mode.Retreat;
		m_vehicle.setDestination (m_unit.m_deployPos, null, true);
	}

	private void onUpdateRetreat ()
	{
	}

	private void onLeaveRetreat ()
	{
	}

	private void onEnterEval ()
	{
	}

	private void onUpdateEval ()
	{

	}

	private void onLeaveEval ()
	{
	}

	private void onEnterWin ()
	{
		m_vehicle.stop();
		m_unit.target = null;
		// Invoke finds the method by name, so startWinSeq must keep that name. The random 2 to 2.2
		// second delay staggers celebrations across units.
		Invoke ("startWinSeq", UnityEngine.Random.Range(2f, 2.2f));
	}

	private void onUpdateWin ()
	{

	}

	private void onLeaveWin ()
	{
		// Stops the win animation in case startWinSeq already started it.
		if (m_winUS != null)
		{
			m_winUS.stop (m_animCtrl, false, false);
		}
	}

	private void startWinSeq ()
	{
		if (m_winUS != null)
		{
			m_winUS.play (m_animCtrl, transform,false);
		}
	}

	private void onEnterStunned ()
	{
		if (m_stunnedUS != null)
		{
			m_stunnedUS.play (m_animCtrl, m_killable.transform,false);
		}
	}

	private void onUpdateStunned ()
	{

	}

	private void onLeaveStunned ()
	{
		if (m_stunnedUS != null)
		{
			m_stunnedUS.stop (m_animCtrl, false, true);
		}
	}

	/// <summary>
	/// Re-entering Moving is skipped when already moving, so a new destination does not rerun the
	/// state's enter and leave handlers. The weapon is also told the destination position.
	/// </summary>
	public void moveToTarget (Vector2 targetPos)
	{
		m_targetPos = targetPos;
		m_vehicle.setDestination (m_targetPos, null, true);
		if (m_stateMachine.currentState != StateID.Moving)
		{
			m_stateMachine.changeState (StateID.Moving);
		}
		m_unit.weapon.detectedPos = m_targetPos;

	}

	/// <summary>
	/// Retreat reads its destination from m_unit.m_deployPos. The argument is only kept in
	/// m_targetPos, which the gizmo draws.
	/// </summary>
	public void onMoveToDeploy (Vector2 targetPos)
	{
		m_targetPos = targetPos;
		m_stateMachine.changeState(StateID.Retreat) ;
	}

	private void onKilled (Killable k)
	{
		m_stateMachine.changeState (StateID.Destroyed);
	}

	/// <summary>
	/// Arrival during a retreat moves the unit to Retreated, sends a carrier for its race and stops
	/// there. Reaching a GoToDestination order sets the flare-reached flag and drops the weapon
	/// target. A missing or dead target then triggers a request, and a live one switches to
	/// AttackBuilding.
	/// </summary>
	private void onDestinationReached ()
	{
		if (m_stateMachine.currentState == StateID.Retreat)
		{
			m_stateMachine.changeState (StateID.Retreated);
			PrefabSingleton<BattleController>.instance.sendRetreatCarrier (m_unit.Troop.m_dropzoneSlot,
			                                                                CWUtil.getRaceFromString (m_unit.typeName));
			return;
		}

		if (m_unit.m_order == BattleController.PrimaryOrder.GoToDestination)
		{
			m_unit.m_flareReached = true;
			m_unit.weapon.setTarget (null);
		}

		if (m_unit.weapon.m_target == null || !m_unit.weapon.m_target.isAlive)
		{
			if (m_unit.m_flareReached && PrefabSingleton<BattleController>.instance.currentState != BattleController.StateID.Retreat)
			{
				PrefabSingleton<BattleController>.instance.requestFreeRoamForUnit (m_unit);
			}
			else
			{
				PrefabSingleton<BattleController>.instance.requestOrderForUnit (m_unit);
			}
		}
		else
		{
			m_stateMachine.changeState (StateID.AttackBuilding);
		}
	}

	public void onTargetLost ()
	{
	}

	/// <summary>
	/// Loads the state objects that onHit, onEnterDestroyed, the win and stun handlers and the
	/// impact handlers rely on.
	/// </summary>
	public override void loadStates ()
	{
		m_idleUS = loadState <IdleUnitState> ();
		m_retreatUS = loadState <RetreatUnitState> ();
		m_destroyUS = loadState <DestroyUnitState> ();
		m_evalUS = loadState <EvalUnitState> ();
		m_stunnedUS = loadState<StunnedUnitState> ();
		m_winUS = loadState <WinUnitState> ();
		m_loseUS = loadState <LoseUnitState> ();
		m_onHitUS = loadState <OnHitUnitState> ();

		m_flamingUS = loadState<FlamingUnitState> ();
		m_electroShockedUS = loadState<ElectroShockedUnitState> ();
		m_freezedUS = loadState<FreezedUnitState> ();

		m_impactStates [(int)Projectile.ImpactType.FIRE] = m_flamingUS;
		m_impactStates [(int)Projectile.ImpactType.ELECTRO_SHOCK] = m_electroShockedUS;
		m_impactStates [(int)Projectile.ImpactType.FREEZE] = m_freezedUS;
	}

	/// <summary>
	/// Moves toward the target only when it is out of range. Otherwise the unit halts where it
	/// stands.
	/// </summary>
	private void onAttackBuilding (Vector2 targetPos)
	{
		if (!m_unit.isTargetInRange(false)){
			moveToTarget (targetPos);
		}
		else{
			m_vehicle.stop ();
		}
	}

	/// <summary>
	/// No new work is requested while retreating, inactive or stunned.
	/// </summary>
	public void onTargetKilled ()
	{
		m_unit.target = null;
		if (m_stateMachine.currentState != StateID.Retreat && m_unit.isActive && !m_unit.isStunned)
		{
				PrefabSingleton<BattleController>.instance.requestFreeRoamForUnit (m_unit);
		}
	}

	/// <summary>
	/// Clears the attack target first, so a plain move does not keep aiming at an old target.
	/// </summary>
	private void onMoveToTarget (Vector2 targetPos)
	{
		m_unit.target = null;
		moveToTarget (targetPos);
	}

	private void onEval ()
	{
		// Dead units ignore evaluation. Living ones celebrate on victory and go idle otherwise.
		if (m_unit.isAlive)
		{
			m_stateMachine.changeState (PrefabSingleton<BattleController>.instance.m_victory ? StateID.Win : StateID.Idle);
		}
	}

	private void onImpactStart (Projectile.ImpactType type)
	{
		// LAST is ignored. Impact types with no loaded state do nothing.
		if (type == Projectile.ImpactType.LAST)
			return;
		var state = m_impactStates [(int)type];
		if (state != null)
			state.play(m_animCtrl, transform, true);
	}

	private void onImpactEnd (Projectile.ImpactType type)
	{
		if (type == Projectile.ImpactType.LAST)
			return;
		var state = m_impactStates [(int)type];
		if (state != null)
		{
			// The effect is killed before stopping, so no impact effect lingers after the
			// animation stops.
			state.killFX ();
			state.stop (m_animCtrl, transform, false);
		}
	}
	 	
	private void onRageStart ()
	{
	}

	private void onRageEnd ()
	{
	}

	/// <summary>
	/// Releases any held slot before entering Stunned.
	/// </summary>
	public void onStunnedStart ()
	{
		if (m_pfoc != null)
		{
			m_pfoc.free ();
			m_pfoc = null;
		}
		m_stateMachine.changeState (StateID.Stunned);
	}

	public void onStunnedEnd ()
	{
		// When the unit is alive, it asks for work using the same flare and retreat rule as
		// arrival and activation.
		if (!m_unit.isAlive)
		{
			return;
		}
		if (m_unit.m_flareReached && PrefabSingleton<BattleController>.instance.currentState != BattleController.StateID.Retreat)
		{
			PrefabSingleton<BattleController>.instance.requestFreeRoamForUnit (m_unit);
		}
		else
		{
			PrefabSingleton<BattleController>.instance.requestOrderForUnit (m_unit);
		}
	}

	private void onEnterDisabled()
	{

	}

	public void onDeactivated ()
	{
		// Parks the machine in Disabled, which has no update handler.
		m_stateMachine.changeState(StateID.Disabled);
	}

	public void onActivated ()
	{
		if(m_unit.isAlive)
		{
			if (m_unit.m_flareReached && PrefabSingleton<BattleController>.instance.currentState != BattleController.StateID.Retreat)
			{
				PrefabSingleton<BattleController>.instance.requestFreeRoamForUnit (m_unit);
			}
			else
			{
				PrefabSingleton<BattleController>.instance.requestOrderForUnit (m_unit);
			}
		}
	}

	public override void OnDestroy ()
	{
		base.OnDestroy ();
	}


	/// <summary>
	/// Restarts the hit effect so rapid hits do not stack effects.
	/// </summary>
	private void onHit (float damage)
	{
		if (m_onHitUS != null)
		{
			m_onHitUS.playSound (transform, true);
			m_onHitUS.killFX ();
			m_onHitUS.playFX (transform, true);
		}
	}

	/// <summary>
	/// The slot sphere is white while occupied and green while free. The black sphere marks
	/// m_targetPos on the ground plane.
	/// </summary>
	private void OnDrawGizmos ()
	{
		Gizmos.color = new Color (1, 0, 1, 1);
		if (m_pfoc != null)
		{
			Gizmos.color = m_pfoc.occupiedBy != 0 ? new Color (1, 1, 1) : new Color (0, 1, 0);
			Gizmos.DrawWireSphere (new Vector3 (m_pfoc.position.x, 0, m_pfoc.position.y), 1);
		}
		Gizmos.color = Color.black;
		Gizmos.DrawWireSphere (new Vector3 (m_targetPos.x, 0, m_targetPos.y), 0.7f);
	}
}
