/*
 * Moves a unit along pathfinder paths and drives its movement presentation through three
 * VehicleState components (Start, Move, Stop) found in Awake, switching their animations, effects
 * and sounds. setPath enters Start and, after the start animation's length, endStartMove enters
 * Move and raises m_onStartMove; stop raises m_onStopped and enters Stop. Unit events subscribed
 * in Awake set the mode (Normal, Stunned, Retreat) and slowing, which together set m_curMaxSpeed.
 * Each late update runs the base movement, then derives tread animation speeds from the change in
 * position and yaw, ticks the moving voice, and applies a decaying push kept on walkable ground.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

[AddComponentMenu("CW/Vehicle")]
public class Vehicle : PathfinderAgent
{
    public enum StateID
    {
        Start,	
        Move,
        Stop,
        None,
    }
    public enum Mode
    {
           Normal,
           Stunned,
           Retreat,
    }

	public float m_attackLineDispersion;

	public Int32 m_attackLinesNum = 1;
	public Single m_attackLineSpacing = 1.0f;
	
    public StateID m_currentState = StateID.None;
    /// <summary>
    /// Filled once in Awake; an entry can be null when no matching component is found, which
    /// setState tolerates but the casts of the Move state do not.
    /// </summary>
    public Dictionary<StateID, VehicleState> m_states = new Dictionary<StateID, VehicleState>();
    private Boolean m_hasTreads;
    private AnimationState m_LTreadAnimState;
    private AnimationState m_RTreadAnimState;
    private Unit m_unit;


	public AnimationClip[] m_movingAnims;
	private float m_pushSpeed;
	public UnitInfoDialog.DisplaySpeedRange m_displayRange;

    private Mode m_mode;
    private Mode m_oldMode;


    /// <summary>
    /// Fraction of speed removed while slowed: 0.3 leaves 70 percent of the maximum speed.
    /// </summary>
    private float m_slowingPower = 1.0f;
    private bool m_isSlowed = false;
    public bool isSlowed
    {
        get { return m_isSlowed; }
    }
    public Mode mode
    {
        get
        {
            return m_mode;
        }
        set
        {
            // Assigning the current mode is ignored, so m_oldMode only records real changes and
            // onStunnedEnd can return to the mode held before the stun.
            if (m_mode == value)
                return;

            m_oldMode = m_mode;
            m_mode = value;

            switch (value)
            {
                case Mode.Normal:
                    {
                        if (!m_isSlowed)
                        {
                            // While slowed, a return to Normal keeps the slowed speed set by
                            // onSlowingStart.
                            m_curMaxSpeed = m_maxSpeed;
                        }
                        break;
                    }
                case Mode.Retreat:
                    {
                        //when retreating, the unit rotates and has to pass obstacles 
                        m_slowingDistance = 0.0f;
                        m_stoppingDistance = 2.0f;
                        m_restrictToValidAreas = false;
                        m_obstacleAvoidanceOffset = 0.0f;

                        //stopAnim the current move anim in order to find out the anim clips that the backward animations use
                        MovingVehicleState curState = (MovingVehicleState)m_states[StateID.Move];
                        // The current clips are stopped before being swapped for the retreat
                        // clips, and the forced setState then restarts Move even though Move is
                        // already the current state.
                        curState.stopAnim(m_animCtrl, false, true);

                        //see if the retreat animation exist
                        if(curState.m_retreatAnimations.Length > 0)
                        {
                            //replace them and thus change the animation direction
                            curState.m_animClips = curState.m_retreatAnimations;

                            //override the animation on the next idle loop
                            setState(StateID.Move, null, true);
                        }

                        // Example: max speed 4 and multiplier 2 give 8; when also slowed by 0.5,
                        // getCurSpeed gives 4.
                        m_curMaxSpeed = m_isSlowed ? getCurSpeed() : m_maxSpeed * m_retreatSpeedMultiplier;
                        m_curRotationSpeed = m_rotationSpeed * m_retreatSpeedMultiplier;
                        break;
                    }
                case Mode.Stunned:
                    {
                        //stop and do nothing else
                        stop();
                        m_pushSpeed = m_unit.m_hitPushPower / m_mass;
                        break;
                    }
            }
		}
    }


    public StateID currentState
    {
        get
        {
            return m_currentState;
        }
    }
    public Boolean isMoving
    {
        get { return m_isMoving; }
        set	{ m_isMoving = value; }
    }

    private Boolean m_isMoving;

	protected Animation m_animCtrl;
	public Single m_retreatSpeedMultiplier = 2.0f;
	private Boolean m_retreating = false;

    [HideInInspector] public Boolean m_justDeployed = true;

	private Vector2 m_pushVector = Vector2.zero;

    /// <summary>
    /// Searches this object first, then its children; the result is null if neither has the
    /// component.
    /// </summary>
    private TSTATE loadState<TSTATE>() where TSTATE : StateFX
    {        
        TSTATE state = GetComponent<TSTATE>();
        if (state == null)
        {
            state = GetComponentInChildren<TSTATE>();
        }
        return state;
    }

    private void addState<T>(StateID stateID) where T : VehicleState 
    {        
        // Dictionary.Add throws on a repeated key, so each state id can be added only once.
        m_states.Add(stateID, loadState<T>());
    }

    public event Action m_onStartMove;
    public event Action m_onStopped;

    public Vector2 baseDirection
    {
        get
        {
			// Rotates the up vector about the z axis by the object's z angle to get its facing in
			// 2D.
			return (Vector2)(Quaternion.AngleAxis(transform.eulerAngles.z, Vector3.forward) * (Vector3)Vector2.up);
        }
    }
    private void setState(StateID state, Action invokeFunc = null, Boolean force = false)
    {
        // Without force, a Start request during Move is ignored so a new path does not replay the
        // start animation, and so is a request for the current state.
        if (!force)
        {
            if (currentState == StateID.Move && state == StateID.Start)
            {
                return;
            }
            if (state == m_currentState)
            {
                return;
            }
        }
		
		//stop the current state
        if (m_currentState != StateID.None)
        {
            VehicleState curState = m_states[m_currentState];
            if (curState != null)
            {
                m_states[m_currentState].stopAnim(m_animCtrl);
                m_states[m_currentState].killFX();

                //when a state is stopped, stop soundeverything
                m_states[StateID.Move].stopSFX();
            }
        }
		
		//set the new state
		m_currentState = state;
		
		//play the new state
        VehicleState newState = m_states[m_currentState];
        if (newState != null)
        {
            newState.playFX(transform, false);
            newState.playAnim(m_animCtrl);

            // Start plays no sound; Move and Stop start theirs, passing true.
            switch (m_currentState)
            {
                case StateID.Start:
                    {
                        break;
                    }
                default :
                    {
                        newState.playSound(transform, true);
                        break;
                    }
            }
            if (invokeFunc != null)
            {
                // The callback fires after the new state's animation length; this is how Start
                // leads into Move and Stop into endArrived.
                CWInvoke(invokeFunc, newState.getAnimDuration());
            }
        }
    }

    override public void Awake()
    {
        base.Awake();

        // m_mode starts at its default, Normal, so this assignment hits the early return and does
        // not touch m_unit, which is still unset here.
        mode = Mode.Normal;
        m_animCtrl = GetComponent<Animation>();
        m_findCloserPointIfInvalid = true;
        
        m_unit = GetComponent<Unit>();

        // A Unit on the same object is required; every Unit event handler below depends on these
        // subscriptions.
        m_unit.m_onStunnedStart += onStunnedStart;
        m_unit.m_onStunnedEnd += onStunnedEnd;
        m_unit.m_onActivated += onActivated;
        m_unit.m_onDeactivated += onDeactivated;
        m_unit.m_onRetreat += onRetreat;
        m_unit.m_onSlowingStart += onSlowingStart;
        m_unit.m_onSlowingEnd += onSlowingEnd;
        m_unit.m_onPush += onPush;

        addState<StartVehicleState>(StateID.Start);
        addState<MovingVehicleState>(StateID.Move);
        addState<StopVehicleState>(StateID.Stop);

		MovingVehicleState curState = (MovingVehicleState)m_states[StateID.Move];
		// Keeps the forward clips in m_movingAnims before a retreat can replace the Move state's
		// m_animClips.
		m_movingAnims = curState.m_animClips;
		
		// Set after base.Awake so these values replace whatever the base assigned.
		m_slowingDistance = 0.2f;
		m_stoppingDistance = 0.1f;
	}

    public void onStunnedStart()
    {
        mode = Mode.Stunned;
    }

    public void onPush( Vector2 pushVec)
    {
        // Heavier vehicles are pushed less; pushes add up until CWLateUpdate decays them.
        Vector2 scaledPushVec = (Vector2)(pushVec / m_mass);

		m_pushVector += scaledPushVec;
    }

    public void onStunnedEnd()
    {
        // A unit that died while stunned stays in Stunned mode.
        if (m_unit.isAlive)
        {
            mode = m_oldMode;
        }
    }

    void onActivated()
    {
    }
    void onDeactivated()
    {
        if (m_currentState != StateID.Stop)
        {
            stop();
        }
    }

    void onRetreat(Vector2 pos)
    {
        m_retreating = true;
    }
    float getCurSpeed()
    {
        float curMaxSpeed = m_maxSpeed;
        if(mode == Mode.Retreat)
        {
            curMaxSpeed *= m_retreatSpeedMultiplier;
        }
        // Example: max speed 4, not retreating, slowing power 0.25 gives 3.
        curMaxSpeed *= 1.0f - m_slowingPower;
        return curMaxSpeed;
    }
    void onSlowingStart(float slowingPower)
    {
        m_slowingPower = slowingPower;
        float timeFactor = 1.0f - slowingPower;

        m_isSlowed = true;

        // Move animations play at the same reduced rate as the speed, e.g. 0.75 for power 0.25.
        m_states[StateID.Move].m_animSpeed = timeFactor;
        m_curMaxSpeed = getCurSpeed();
    }

    void onSlowingEnd()
    {
        m_isSlowed = false;

        m_states[StateID.Move].m_animSpeed = 1.0f;
        m_slowingPower = 0.0f;
        m_curMaxSpeed = getCurSpeed();
    }

    override public void CWOnFirstFrame()
    {
        base.CWOnFirstFrame();
        // Caps the avoidance radius at 1 and keeps look-ahead at least 16 times it; a radius of
        // 0.5 forces at least 8.
        m_localAvoidanceRadius = Mathf.Min(m_localAvoidanceRadius, 1.0f);

        if (m_lookAheadDistance < m_localAvoidanceRadius * 16)
        {
            m_lookAheadDistance = m_localAvoidanceRadius * 16;
        }
        MovingVehicleState moveState = (MovingVehicleState)m_states[StateID.Move];

        // Without both tread clips and their animation states, m_hasTreads stays false and
        // CWLateUpdate skips tread speeds.
        if (moveState.m_leftTread == null || moveState.m_rightTread == null)
        {
            return;
        }
        m_LTreadAnimState = m_animCtrl[moveState.m_leftTread.name];
        m_RTreadAnimState = m_animCtrl[moveState.m_rightTread.name];

        if (m_LTreadAnimState == null || m_RTreadAnimState == null)
        {
            return;
        }

        m_animCtrl.Play(m_LTreadAnimState.clip.name);
        m_LTreadAnimState.blendMode = AnimationBlendMode.Blend;
        m_LTreadAnimState.weight = 1.0f;
        // Tread clips sit on their own layers, 1 and 2, with full weight so they blend over the
        // movement animation independently.
        m_LTreadAnimState.layer = 1;

        m_animCtrl.Play(m_RTreadAnimState.clip.name);
        m_RTreadAnimState.blendMode = AnimationBlendMode.Blend;
        m_RTreadAnimState.weight = 1.0f;
        m_RTreadAnimState.layer = 2;

        m_hasTreads = true;        
    }

    override public void CWLateUpdate()
    {
        // Captured before base.CWLateUpdate moves the vehicle, so the difference measures this
        // frame's motion.
        Single rOld = transform.eulerAngles.y;
        Vector3 posOld = transform.position;

        base.CWLateUpdate();

        if (m_hasTreads && m_LTreadAnimState != null && m_RTreadAnimState != null)
        {
            Vector3 posNew = transform.position;
            Single rNew = transform.eulerAngles.y;

            Single lineSpeed = (currentSpeed == 0) ? 0 : Vector3.Distance(posNew, posOld) / GameController.deltaTime;
            // The yaw change is divided by twice the frame's maximum rotation, then scaled by 10
            // so turning shows clearly on the treads.
            Single rotSpeed = (m_curRotationSpeed == 0) ? 0 : (rNew - rOld) / (m_curRotationSpeed * GameController.deltaTime) * 2;
            const float rotAnimSpeedFactor = 10f;
            rotSpeed *= rotAnimSpeedFactor;
			
            // The divisor is at least 1. Example: lineSpeed 3 and rotSpeed 1 give divisor 4, left
            // tread 4/4 = 1 and right tread 2/4 = 0.5, so turning runs the treads at different
            // rates.
            Single maxSpeed = Mathf.Max(1, lineSpeed + Mathf.Abs(rotSpeed));
            if (maxSpeed > Mathf.Epsilon)
            {
                Single treadSpeed = lineSpeed + rotSpeed;
                m_LTreadAnimState.speed = (treadSpeed == 0) ? 0 : treadSpeed / maxSpeed;

                treadSpeed = lineSpeed - rotSpeed;
                m_RTreadAnimState.speed = (treadSpeed == 0) ? 0 : treadSpeed / maxSpeed;
            }
        }
		
		if(isMoving)
		{
			MovingVehicleState state = m_states[StateID.Move] as MovingVehicleState;
			if(state)
			{
				state.updateRandomVoice();
			}
		}

		if(m_pushVector != Vector2.zero)
		{
			// The 2D push maps onto the XZ plane and is scaled by the frame time, so m_pushVector
			// acts as a velocity.
			Vector2 relPush = m_pushVector * GameController.deltaTime;
			m_unit.transform.position += new Vector3(relPush.x, 0.0f, relPush.y);

			// Decays toward zero each frame and snaps to zero once its length falls below 1, which
			// ends the push.
			m_pushVector = Vector2.Lerp(m_pushVector, Vector2.zero, GameController.deltaTime * 2);
			if(m_pushVector.magnitude < 1.0f)
			{
				m_pushVector = Vector2.zero;
			}

			Vector2 pos = new Vector2(m_unit.transform.position.x, m_unit.transform.position.z);
			// A push that leaves walkable ground is snapped back to the nearest walkable point,
			// with height set to 0.
			if(!BasicSingleton<Pathfinder>.instance.isPointInWalkable(pos, 0.1f))
			{
				pos = BasicSingleton<Pathfinder>.instance.forcePointToWalkable(pos, 0.1f);

				m_unit.transform.position = new Vector3(pos.x, 0, pos.y);
			}
		}
    }

    override public Boolean setDestination(Vector2 goal, Action<Boolean> callback = null, Boolean first = true)
    {
        // Marked as moving before the base computes a path, so the random voice can start at once.
        isMoving = true;
        return base.setDestination(goal, callback, first);
    }

	public override void setPath(Vector2[] path, bool success)
	{
		// Dead units ignore new paths and stay in their current state.
		if(m_unit != null && m_unit.isAlive == false)
		{
			return;
		}

		base.setPath(path, success);
		setState(StateID.Start, endStartMove);
	}

	protected void endStartMove()
	{
		setState(StateID.Move);

        if (m_onStartMove != null)
        {
            m_onStartMove();
        }
	}

	protected override void onArrived()
	{
        base.onArrived();
	}
	
	protected void endArrived()
	{
	}
	
	public override void stop()
	{
        // Base stop first, then listeners, then the Stop state, whose callback runs after its
        // animation.
        base.stop();
        isMoving = false;

        if (m_onStopped != null)
        {
            m_onStopped();
        }

        setState(StateID.Stop, endArrived);
	}
}
