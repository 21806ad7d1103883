/*
 * Moves one shot from a start point to a target and deals its damage on impact. initialize must be
 * called first: it links the shot to the owning weapon's events, records the start and target, and
 * sets up the motion for the type. The types are a trace beam that hits again at the weapon's shot
 * rate, a ballistic arc under gravity, a widening wave cone, or a straight flight timed to reach
 * the target. CWUpdate advances that motion each frame and calls onHit, which gathers victims in
 * castDamage by damage scope. For any type but trace, onHit then ends the shot; kill drops the
 * event links, stops the effects and destroys the object.
 */
using UnityEngine;
using System.Collections.Generic;

public class Projectile : CWGameObject
,	ISheetLoadable
{
	public enum DamageScope
	{
		Point	= 0,
		Area,
		Line,
		Beam,
		
		LAST,
	}
	
	public enum DamageType
	{
		Single = 0,
		OverTime,
		Deferred,
		
		LAST,
	}
	
	public enum ImpactType
	{
		Flame = 0,
		Electric,
		Freeze,
		
		LAST,

		// the names UnitController indexes its impact states by
		FIRE = Flame,
		ELECTRO_SHOCK = Electric,
		FREEZE = Freeze,
	}
	
	public enum Type
	{
		Trace = 0,
		Bullet,
		Ballistic,
		Electric,
		Wave,
	
		LAST,

		// the name WeaponController uses
		trace = Trace,
	}
	
	[HideInInspector]
	public Weapon m_owner = null;
	
	public Type m_type = Type.Bullet;
	
	public DamageScope m_damageScope = DamageScope.Point;
	
	public DamageType m_damageType = DamageType.Single;
	
	[LoadFromSheet("Damage Area")]
	public float m_damageArea = 1;
	
	[LoadFromSheet("Projectile Speed")]
	public float m_speed = 10;
	
	public ImpactType m_impactType = ImpactType.Flame;
	
	[LoadFromSheet("Damage")]
	public float m_damage = 1;
	
	public float m_maxDamage = 0;
	
	[LoadFromSheet("Stun Time")]
	public float m_stunTime = 0;
	/// <summary>
	/// A negative value means mechs have no stun time of their own, and getStunTime falls back to
	/// m_stunTime.
	/// </summary>
	public float m_stunTimeAgainstMech = -1;
	
	public float m_pushPower = 0;
	
	public float m_stoppingPower = 0;
	/// <summary>
	/// Used as is for mechs by getStoppingPower, with no fallback to m_stoppingPower.
	/// </summary>
	public float m_stoppingPowerAgainstMech = 0;
	
	[LoadFromSheet("Stopping Power Duration")]
	public float m_stoppingPowerDuration = -1;
	
	public float m_maxLifeSpan = 3f;
	
	public float m_timeToExplode = 0f;
	
	private bool m_destroyed = false;
	
	public float m_damageModOverTime = 1;
	
	/// <summary>
	/// Countdown in seconds, lowered each frame for trace, wave and straight shots: the time until
	/// the next trace hit, until a wave ends, or until a straight shot lands.
	/// </summary>
	private float m_timeLeft = 0;
	
	/// <summary>
	/// Elapsed flight time of a ballistic shot, scaled by m_timeMult, which drives the arc formula
	/// in CWUpdate.
	/// </summary>
	private float m_time = 0;
	
	public float m_initialSpeed = 100;
	
	public Vector3 m_gravity = new Vector3(0f, -9.81f, 0f);
	

	public Projectile m_explodeProjectile = null;
	
	[LoadFromSheet("Num Projectiles")]
	public int m_numExplodeProj = 0;
	
	/// <summary>
	/// Flight time of a straight shot, computed in initialize; a ballistic shot copies it into
	/// m_timeLeft.
	/// </summary>
	private float m_lifeSpan = 3f;
	
	
	// animation
	private Animation m_animCtrl;
	
	
	public float m_shakePower = 0;
	
	
	[LoadFromSheet("Damage Mult On Mech")]
	public float m_damageMultOntMech = 1;
	
	public float m_damagePercentageMult = 0;
	
	/// <summary>
	/// Counts hits so getHPDamage can ramp damage; onNewTarget resets it to 0 when the weapon
	/// switches targets.
	/// </summary>
	private int m_hitCount = 0;
	
	
	public bool m_ballisticHump = true;
	public float m_waveArc = 90;
	public float m_ballisticTrajectoryScale = 1f;
	
	protected ProjectileState m_impactState = null;
	protected ProjectileState m_traceState = null;
	protected ProjectileState m_explodeState = null;
	
	
	// timers
	public float m_traceFxTime = 0;
	
	public Vector3 getHitDirection()
	{
		return this.transform.forward;
	}
	
	
	private Weapon owner
	{
		get
		{
			return m_owner;
		}
	}
	
	
	public float getStunTime(bool isMech)
	{
		// A mech uses m_stunTimeAgainstMech only when it is 0 or more.
		return isMech == true && m_stunTimeAgainstMech >= 0 ? m_stunTimeAgainstMech : m_stunTime;
	}
	public float getStoppingPower(bool isMech)
	{
		return isMech == true ? m_stoppingPowerAgainstMech : m_stoppingPower;
	}
	
	
	protected Transform m_targetTrans = null;
	protected Transform m_startTrans = null;
	
	// position
	[HideInInspector]
	public Vector3 m_startPos = new Vector3();
	[HideInInspector]
	public Vector3 m_targetPos = new Vector3();
	
	
	
	[HideInInspector]
	
	public Vector3 m_direction = new Vector3();
	
	
	
	
	WaveFX m_waveFX = null;
	float m_waveDist = 0;
	
	
	// velocity
	private Vector3 m_velocity = new Vector3();
	
	
	public System.Action m_onHit = null;
	
	
	Vector3 m_dir = new Vector3(0f, 0f, 0f);
	
	
	private Vector3 velocity
	{
		set { m_velocity = value; }
		get { return m_velocity; }
	}
	
	public float m_delayedDestroyTime = 0;
	
	
	
	// bullet time effect
	public float m_timeMult = 1;
	
	
	
	public GameObject m_vfxToDetach = null;
	
	public float m_explosionOffsetMult = 1;
	
	
	public Killable m_targetKillable = null;
	
	public bool m_friendlyFire = true;
	
	
	
	// Use this for initialization
	public override void Awake()
	{
		base.Awake();
		
		m_animCtrl = this.GetComponent<Animation>();
		
		m_waveFX = this.GetComponent<WaveFX>();

		// The state components are looked up once here, and later code only checks them for null.
		loadStates();

		if(m_waveFX != null)
		{
			// The radius set here is replaced every frame in CWUpdate by the distance the wave has
			// travelled.
			m_waveFX.initialize(10, m_waveArc, 100);
			m_waveFX.setRadius(30);
		}
	}
	
	public void lateAwake()
	{
		
	}
	
	public float m_killTime = -1;
	
	
	
	
	public float getHPDamage(bool onMech)
	{
		// Damage grows by m_damagePercentageMult for each hit after the first: with damage 10,
		// mult 0.5 and two hits before this one this gives 10 * 1.5^2 = 22.5. The first hit gives 10.
		float dmg = m_damage * Mathf.Pow((1 + m_damagePercentageMult), m_hitCount);
		
		if(onMech == true)
		{
			dmg *= m_damageMultOntMech;
		}
		
		// m_maxDamage caps the result. Any positive value other than 1 is a multiple of the base
		// damage: with damage 10 and max 3 the cap is 30. Exactly 1 is an absolute cap of 1, and 0
		// or less means no cap.
		if(m_maxDamage != 1)
		{
			return m_maxDamage > 0 ? Mathf.Min(dmg, m_maxDamage * m_damage) : dmg;
		}
		else
		{
			return m_maxDamage > 0 ? Mathf.Min(dmg, m_maxDamage) : dmg;
		}
	}
	
	
	
	
	/// <summary>
	/// Gives the impact point on the ground plane as (x, z). For a trace with a target and an
	/// owner, it takes the target's distance from the start and lays it along the weapon's
	/// rotation. The beam therefore hits where the weapon points at that range, not where the
	/// target stands. Other types use the projectile's own position.
	/// </summary>
	public Vector2 hitPos()
	{
		if(m_type == Type.Trace)
		{
			if(m_targetTrans != null && m_owner != null)
			{
				Vector2 startPos = new Vector2(m_startPos.x, m_startPos.z);
				Vector2 targetPos = new Vector2(m_targetTrans.position.x, m_targetTrans.position.z);
				
				float dist = (targetPos - startPos).magnitude;
				
				Vector2 hitPos = new Vector2(0f, dist);
				MathUtil.rotate(m_owner.m_rotation.x + 180f, ref hitPos);
				hitPos += startPos;
				return hitPos;
			}
			else
			{
				return new Vector2(m_targetPos.x, m_targetPos.z);
			}
		}
		else
		{
			return position;
		}
	}
	
	// Update is called once per frame
	public override void CWLateUpdate()
	{
		
	}
	
	public override void CWUpdate()
	{
		// After a hit or kill the shot does no more work, even while a delayed kill is still
		// pending.
		if(m_destroyed == true)
		{
			return;
		}
	
		if(m_type == Type.Trace)
		{
			Vector2 targetPos = new Vector2();
			Vector2 startPos = new Vector2();
			
			
			// Reading the start and target transforms each frame lets the beam stretch and turn as
			// the shooter or target moves.
			if(m_startTrans == null)
			{
				startPos.Set(m_startPos.x, m_startPos.z);
			}
			else
			{
				startPos.Set(m_startTrans.position.x, m_startTrans.position.z);
			}

			
			if(m_targetTrans != null)
			{
				targetPos.Set(m_targetTrans.position.x, m_targetTrans.position.z);
			}
			else
			{
				targetPos.Set(m_targetPos.x, m_targetPos.z);
			}
			
			
			float traceFXLength = (targetPos - startPos).magnitude;
			
			TraceProjectileState traceState = (TraceProjectileState)m_traceState;
			
			
			if(m_traceState != null)
			{
				m_traceState.setDemoFXLength(traceFXLength );
				
				if(traceState.m_snapToTarget)
				{
					if(m_targetTrans != null)
					{
						traceState.setLookat(m_targetTrans.position, true);
					}
				}
			}
			
			if(m_impactState != null)
			{
				m_impactState.setFXPos(new Vector3(0f, 0f, traceFXLength) , true);
			}
			
			// initialize sets the countdown to 0, so a trace hits on its first frame and then once
			// every 1 / shots-per-second seconds. For example, 4 shots per second gives a hit
			// every 0.25 s. Without an owner the countdown is not refilled and stays at or below
			// 0, so the trace hits every frame.
			if(m_timeLeft <= 0)
			{
				onHit();
				
				if(m_owner != null)
				{
					m_timeLeft = 1f / (float)m_owner.m_shotPerSec;
				}
			}
			
			m_timeLeft -= GameController.deltaTime;
		}
		else
		if(m_type == Type.Ballistic)
		{
			
			// Unscaled arc position at time t: start + v·t + ½·g·t².
			Vector3 dP = velocity * m_time + ( 0.5f * m_gravity * Mathf.Pow(m_time, 2) );
			
			Vector3 targetPos = m_startPos + dP;
			
			
			
			// This is the discriminant of start height + v.y·t + ½·g.y·t² = 0. When it is real, x
			// is the time the unscaled arc reaches height 0, and alpha is the fraction of that
			// flight already done. The height above the straight line from the start height down
			// to 0 is then scaled by m_ballisticTrajectoryScale, so a scale of 0.5 halves the
			// hump.
			float cos = velocity.y * velocity.y - 2 * m_gravity.y * m_startPos.y;
			
			if(cos >= 0)
			{
				float x = (-velocity.y - Mathf.Sqrt(cos)) / m_gravity.y;
				
				float alpha = m_time / x;
				
				// scale y
				float bzeroY = m_startPos.y + (alpha * (- m_startPos.y) );
				
				targetPos.y = bzeroY + m_ballisticTrajectoryScale * (targetPos.y - bzeroY);
			}
			
			 
			
			// up / follow
			Vector3 dir = transform.position - targetPos;
			// dir runs from the next point back to the current one, so its y is positive only
			// while the shot is descending.
			transform.rotation = Quaternion.LookRotation(dir);
			
			
			// hit
			if(dir.y > 0)
			{
				// Landing is only checked on the way down. Once the next point drops below the
				// target's height, the shot hits without moving further.
				if(targetPos.y < m_targetPos.y)
				{
					targetPos.y = m_targetPos.y;
					
					onHit();
				}
				else
				{
					transform.position = targetPos;
					m_time += GameController.deltaTime * m_timeMult;
				}
 			}
 			else
 			{
 				transform.position = targetPos;
				m_time += GameController.deltaTime * m_timeMult;
 			}
 			
		}
		else if(m_type == Type.Wave)
		{
			
			// Only units inside the ring swept this frame, between the previous and the new
			// radius, are taken, so a standing unit is hit once as the wave passes it.
			float prevDist = m_waveDist;
			
			m_waveDist += m_speed * GameController.deltaTime;
			
			m_waveFX.setRadius(m_waveDist);
			
			
			// A unit is inside the cone when the angle between the forward axis and the direction
			// to it is under half of m_waveArc. For example, an arc of 90 accepts units up to 45
			// degrees off, where the cosine is about 0.707.
			float cos = Mathf.Cos(Mathf.Deg2Rad * m_waveArc * 0.5f);
			
			// Hits are collected first and applied after the loop, so units react only after
			// activeUnits has been fully walked.
			List<Unit> hitUnits = new List<Unit>();
			
			foreach(Unit tmp in PrefabSingleton<BattleController>.instance.activeUnits)
			{
				Vector3 dir = transform.position - tmp.transform.position;
				dir.y = 0;
				
				float dist = dir.magnitude;
				
				if(dist > prevDist && dist < m_waveDist)
				{
					dir.Normalize();
					
					float dot = Vector3.Dot(dir, -transform.forward);
					
					if(cos < dot)
					{
						hitUnits.Add(tmp);
					}
				}
			}
			
			foreach(Unit tmp in hitUnits)
			{
				tmp.onHit(this);
			}
			 
			m_timeLeft -= GameController.deltaTime;
			if(m_timeLeft <= 0f)
			{
				kill();
			}
		}
		else
		{
			// A straight shot flies at a fixed velocity. When the countdown runs out, the shot
			// snaps to the target point before hitting, so any overshoot in the last frame does
			// not matter.
			transform.position += velocity * GameController.deltaTime;
			m_timeLeft -= GameController.deltaTime;
			if(m_timeLeft <= 0)
			{
				transform.position = m_targetPos;
				onHit();
			}
		}
	}
	
	
	Vector3 calcVelocity(Vector3 start, Vector3 end)
	{
		return (start - end).normalized * m_speed;
	}
	
	public void setTargetTrans(Transform targetTrans)
	{
		m_targetTrans = targetTrans;
	}
	
	/// <summary>
	/// Handles the weapon's retarget event: the shot tracks and damages the new target, and its
	/// damage ramp starts over. A null target clears m_targetKillable but keeps the old transform
	/// and hit count.
	/// </summary>
	public void onNewTarget(Killable newTarget)
	{
		m_targetKillable = newTarget;
		
		if(newTarget != null)
		{
			if(m_type == Type.Trace)
			{
				if(m_owner != null)
				{
					m_targetTrans = newTarget.transform;
				}
				else
				{
					m_targetTrans = newTarget.transform;
				}
 		 	}
 		 	else
 		 	{
 		 		m_targetTrans = newTarget.transform;
 		 	}
 		 	m_hitCount = 0;
		}
	}
	
	
	/// <summary>
	/// Links the shot to its weapon. A trace takes the weapon's current target as the one to
	/// damage, and the shot listens for its carrier's death so it can die with it. targetTrans must
	/// not be null; its position becomes the target point, and m_targetTrans keeps the shot
	/// following it.
	/// </summary>
	public void initialize(Transform startTrans, Transform targetTrans, Weapon owner = null)
	{
		if(owner != null)
		{
			m_owner = owner;
			
			Killable killable = m_owner.mountedOn;
			
			if(this.m_type == Type.Trace)
			{
				m_targetKillable = m_owner.m_target;
			}
			
			if(killable != null)
			{
				killable.m_onKilled += onOwnerKilled;
			}
		}
		
		m_targetTrans = targetTrans;
		initialize(startTrans, targetTrans.position, owner);
	}

	/// <summary>
	/// Starts from a point by moving this object there and using its own transform as the start,
	/// with no owner.
	/// </summary>
	public void initialize(Vector3 startpos, Vector3 endPos){
		transform.position = startpos;
		initialize(transform, endPos);
	}

	public void initialize(Transform startTrans, Vector3 targetPos, Weapon owner = null)
	{
		// kill to late
		if(m_killTime > 0)
		{
			// A positive m_killTime ends the shot that many seconds after launch, whatever else
			// happens.
			CWInvoke( kill, m_killTime);
		}
		
		this.gameObject.SetActive(true);
	
		m_readyToUpdate = true;
		
		m_owner = owner;
		
		m_targetPos = targetPos;
		m_startPos = startTrans.position;
		
		m_startTrans = startTrans;
		
		if(m_owner != null)
		{
			// Subscribed on every call; kill and onOwnerKilled remove the subscription.
			m_owner.m_onNewTarget += onNewTarget;
		}
		
		if(startTrans == null)
		{
			return;
		}
		
		if(m_type == Type.Trace)
		{
			m_timeLeft = 0;
		
			// The beam stays level: the target is moved to the start height, so the beam length is
			// measured flat.
			m_targetPos.y = startTrans.position.y;
			
			// calc distance
			float traceFXLength = (m_targetPos - startTrans.position).magnitude;
			
			TraceProjectileState traceState = (TraceProjectileState)m_traceState;
			
			if(traceState != null)
			{
				traceState.play(m_animCtrl, startTrans, true);
				traceState.setDemoFXLength(traceFXLength);
				
				if(traceState.m_snapToTarget)
				{
					if(m_targetTrans != null)
					{
						traceState.setLookat(m_targetTrans.position, true);
					}
					else
					{
						traceState.setLookat(m_targetPos, true);
					}
				}
			}
			
			if(m_impactState != null)
			{
				// A snapping trace plays its impact effect on the beam's own effect transforms;
				// otherwise the impact plays from the start transform. Either way the impact is
				// placed at the beam length along local z.
				if(traceState != null && traceState.m_snapToTarget)
				{
					Transform[] fxTrans = traceState.getDemoFXTransforms();
					m_impactState.playFX(fxTrans, true);
				}
				else
				{
					m_impactState.play(null, m_startTrans, false);
				}
				
				m_impactState.setFXPos(new Vector3(0f, 0f, traceFXLength) , true);
			}
		}
		else if(m_type == Type.Ballistic)
		{
			// configure explosive projectile
			if(m_explodeState != null)
			{
				ExplodeProjectileState explodeState = (ExplodeProjectileState)m_explodeState;
				// The explode state gets the original target. After this, the aim point is pushed
				// past it by m_explosionOffsetMult times the start-to-target offset: with a
				// multiplier of 1, a start at 0 and a target at 10, the shot aims for 20.
				explodeState.initialize(this, m_targetPos);
				
				if(this.m_numExplodeProj != 0)
				{
					explodeState.m_numProjectiles = (int)m_numExplodeProj;
				}
				
				
				// project landing position
				m_targetPos += (m_targetPos - startTrans.position) * m_explosionOffsetMult;
			}
			
			m_timeLeft = m_lifeSpan;
			
			transform.position = startTrans.position;
			
			Quaternion bearing = new Quaternion();
			// If no bearing reaches the point at m_initialSpeed, the velocity keeps its earlier
			// value.
			bool found = MathUtil.calcProjectileBearing(startTrans.position, m_targetPos, m_initialSpeed, out bearing, m_ballisticHump, m_gravity.y);
			
			
			if(found == true)
			{
				velocity = bearing * Vector3.forward * m_initialSpeed;
			}
			
			m_time = 0;
		}
		else if(m_type == Type.Wave)
		{
			// The wave lasts as long as it takes to spread to the weapon's maximum range, or to
			// 100 with no owner. For example, a range of 50 at speed 10 lasts 5 s.
			float waveDist = m_owner != null ? m_owner.m_fireRangeMax : 100;
			
			m_timeLeft = waveDist / m_speed;
			
			
			
			transform.position = startTrans.position;
			
			transform.LookAt(targetPos);
		}
		else
		{
			transform.position = startTrans.position ;
			
			Vector3 dir3 = (targetPos - startTrans.position);
			
			
			
			// distance between start and target
			float dist = dir3.magnitude;
			
			// A start on top of the target still gets a non-zero flight time.
			if(dist <= 0)
			{
				dist = 0.1f;
			}
			
			
	
			velocity = (targetPos - startTrans.position).normalized * m_speed;
			
			m_lifeSpan = dist / m_speed; 
			
			
			
			// With an owner, the flight time is measured from the weapon rather than the muzzle,
			// and velocity is scaled to cover the muzzle distance in that time. For example, with
			// the muzzle 8 and the weapon 10 from the target at speed 10, the life is 1 s and the
			// velocity becomes 8 per second.
			if(m_owner != null)
			{
				Vector3 ownerPos = m_owner.transform.position;
				
				float dist0 = (targetPos - ownerPos).magnitude;
				
				if(dist0 <= 0)
				{
					dist0 = 0.1f;
				}
				
				float newLifeSpan = dist0 / m_speed; 
			
				float adjusment = m_lifeSpan / newLifeSpan;
				
				m_lifeSpan = newLifeSpan;
				
				velocity *= adjusment;
			}
			
			transform.LookAt(targetPos);
			
			m_timeLeft = m_lifeSpan;
		}
	}
	
	// kill the entity after a time
	public void delayedKill(float delay)
	{
		CWInvoke(kill, delay);
	}
	
	// kill instant
	public void kill()
	{
		// Setting this first stops any further work in CWUpdate and onHit.
		m_destroyed = true;
		
		if(m_owner != null)
		{
			m_owner.m_onNewTarget -= onNewTarget;
			
			if(m_owner.mountedOn != null)
			{
				m_owner.mountedOn.m_onKilled -= onOwnerKilled;
			}
		}
		
		// For traces the impact state is cleared here, so the delayed-destroy check below applies
		// only to other types.
		if(m_traceState != null)
		{
			m_traceState.killFX();
			
			if(m_impactState != null)
			{
				m_impactState.killFX();
				m_impactState = null;
			}
		}
		
		if(m_waveFX != null)
		{
			m_waveFX.kill();
		}
		
		if(m_delayedDestroyTime > 0 && m_impactState != null)
		{
			m_impactState.killFX();
		}

		if(m_vfxToDetach != null)
		{
			// The detached effect is unparented and outlives the projectile by 1.5 s.
			m_vfxToDetach.transform.parent = null;
			Destroy(m_vfxToDetach, 1.5f);
		}
		
		
		CWDestroy();
	}
	
	
	// stop animation
	public void stop()
	{
		// Only traces have effects to stop here; nothing is destroyed.
		if(m_traceState != null)
		{
			m_traceState.stopFX();
			
			if(m_impactState != null)
			{
			
				m_impactState.stopFX();
			}
		}
	}
	
	/// <summary>
	/// Deals damage for one hit. A trace stays alive and can hit again, while any other type is
	/// marked destroyed. It then plays its impact at its current transform and is destroyed at
	/// once, or after m_delayedDestroyTime.
	/// </summary>
	private void onHit()
	{
		// shake camera
		if(m_shakePower > 0)
		{
			BasicSingleton<PlayfieldCameraController>.instance.shaker.startShake(0.0002f * m_shakePower, 0.0007f * m_shakePower, 0.0004f * m_shakePower, true);	
		}
			
			
		// The camera shake above still runs for a shot that is already destroyed; nothing below it
		// does.
		if(m_destroyed == true)
		{
			return;
		}
		
		castDamage();
		
		if(m_type != Type.Trace)
		{
			m_destroyed = true;
		
			if(m_impactState != null)
			{
				m_impactState.play(m_animCtrl, transform, false);
			}
			
			if(m_delayedDestroyTime <= 0)
			{
				kill();
			}
			else
			{
				delayedKill(m_delayedDestroyTime);
			}
		}
		
		// Raised after damage is dealt, so the first hit uses the base damage.
		m_hitCount++;
		
		if(m_onHit != null)
		{
			m_onHit();
		}
	}
	
	/// <summary>
	/// Looks on this object first, then in its children. A disabled component counts as absent.
	/// </summary>
	private TSTATE loadState<TSTATE>() where TSTATE : StateFX
	{
		TSTATE state = this.GetComponent<TSTATE>();
		if(state == null)
		{
			state = this.GetComponentInChildren<TSTATE>();
		}
		
		if(state != null)
		{
			if(state.enabled == true)
			{
				return state;
			}
			else
			{
				return null;
			}
		}
		else
		{
			return null;
		}
	}
	
	/// <summary>
	/// Builds the list of victims by damage scope and calls onHit on each one. Beam matches none of
	/// the branches, so it deals no damage here.
	/// </summary>
	private void castDamage()
	{
		List<Killable> killables = new List<Killable>();
		
		if(m_damageScope == DamageScope.Point)
		{
			// A known target is hit directly, whatever its distance from the hit point.
			if(m_targetKillable != null)
			{
				killables.Add(m_targetKillable);
			}
			else
			{
				// A zero area falls back to 0.5, so the point searches still have a radius.
				float damageArea = m_damageArea == 0 ? 0.5f : m_damageArea;
				
				// A shot not fired from a building can damage the closest building and, with
				// friendly fire on, the closest unit as well. One point hit can therefore damage
				// two killables.
				if(m_owner == null || !m_owner.isMountedOnBuilding)
				{
					Killable killable = BasicSingleton<Playfield>.instance.findClosestBuildingInRadiusByGrid(hitPos(), damageArea);
					if(killable!= null)
					{
						killables.Add(killable);
					}
					
					
					
					
					
					if(m_friendlyFire == true)
					{
						killable = PrefabSingleton<BattleController>.instance.findKClosestUnitInRadius(hitPos(), damageArea);
						if(killable!= null)
						{
							killables.Add(killable);
						}
					}
				}
				else
				{
					// A weapon mounted on a building hits its tracked target only if the target is
					// within the area around the hit point. Otherwise it hits the closest unit.
					if(m_targetTrans != null)
					{
						Vector2 trgPos = new Vector2(m_targetTrans.position.x, m_targetTrans.position.z);
						
						if((trgPos - hitPos()).sqrMagnitude < (damageArea * damageArea))
						{
							Killable killable = m_targetTrans.gameObject.GetComponent<Killable>();
							if(killable != null)
							{
								killables.Add(m_targetTrans.gameObject.GetComponent<Killable>());
							}
						}
					}
				
					if(killables.Count == 0)
					{
						Killable killable = PrefabSingleton<BattleController>.instance.findKClosestUnitInRadius(hitPos(), damageArea);
						if(killable != null)
						{
							killables.Add(killable);
						}
					}
				}
			}
		}
		else if(m_damageScope == DamageScope.Area)
		{
			if(m_owner == null || !m_owner.isMountedOnBuilding)
			{
				killables = BasicSingleton<Playfield>.instance.findKillableBuildingsInRadiusByGrid(hitPos(), m_damageArea);
				
				if(m_friendlyFire == true)
				{
					killables.AddRange( PrefabSingleton<BattleController>.instance.findKillableUnitsInRadius(hitPos(), m_damageArea));
				}
			}
			else
			{
				killables = PrefabSingleton<BattleController>.instance.findKillableUnitsInRadius(hitPos(), m_damageArea);
			}
		}
		else if(m_damageScope == DamageScope.Line)
		{
			// Line damage runs from the start along the weapon's rotation out to its maximum
			// range, whatever the target is. Without an owner nothing is hit.
			if(m_owner != null)
			{
				Vector2 startPos = new Vector2(m_startPos.x, m_startPos.z);
				
				Vector2 hitPos = new Vector2(0f, m_owner.m_fireRangeMax);
				MathUtil.rotate(m_owner.m_rotation.x + 180f, ref hitPos);
				
				hitPos += startPos;
				
				killables = PrefabSingleton<BattleController>.instance.findKillableUnitsInLine(startPos, hitPos, m_damageArea);
			}
		}
		
		
		if(killables != null)
		{
			foreach(Killable tmp in killables)
			{
				if(tmp != null)
				{
					tmp.onHit(this);
				}
			}
		}
		
	}
	
	/// <summary>
	/// Drops both subscriptions and clears the owner before calling kill, so kill finds no owner
	/// and unsubscribes nothing a second time.
	/// </summary>
	public void onOwnerKilled(Killable k)
	{
		if(m_owner != null)
		{
			m_owner.m_onNewTarget -= onNewTarget;
		}
		
		if(k != null)
		{
			k.m_onKilled -= onOwnerKilled;
		}
		
		m_owner = null;
		
		if(m_destroyed == true)
		{
			return;
		}
		
		// Shots die with their owner.
		kill();
	}
		
	
	// setup states
	private void loadStates()
	{
		m_impactState = loadState<ImpactProjectileState>();
		m_traceState = loadState<TraceProjectileState>();
		m_explodeState = loadState<ExplodeProjectileState>();
	}
	
	/// <summary>
	/// Draws in the editor a trace's firing line out to the weapon's range at start height, and the
	/// damage area around the target on the ground.
	/// </summary>
	private void OnDrawGizmos() 
	{
		if(m_type == Type.Trace && m_owner != null)
		{
			Vector2 startPos = new Vector2(m_startTrans.position.x, m_startTrans.position.z);
			
			Vector2 hitPos = new Vector2(0f, m_owner.m_fireRangeMax);
			MathUtil.rotate(m_owner.m_rotation.x + 180f, ref hitPos);
			
			hitPos += startPos;
			
			Color color = new Color(1, 1, 1, 1);
			
			Debug.DrawLine(new Vector3(startPos.x, m_startTrans.position.y, startPos.y),
							new Vector3(hitPos.x, m_startTrans.position.y, hitPos.y), color);
		}
		
		GizmosExtra.GizmosDrawCircle(new Vector3(m_targetPos.x, 0, m_targetPos.z), Vector3.up, m_damageArea, 64);
	}
}
