/*
 * Holds one battle unit's data and turns outside requests into events: where it heads, which slot
 * it occupies, when it retreats and when evaluation starts. The UnitController in this document
 * subscribes to those events and acts on them. setTarget, moveToDeploy and startEval update the
 * unit's own state first and then raise the matching event. Distance queries use child
 * TargetLocators when there are any and fall back to the Killable base otherwise. Each update
 * refreshes the shield reduction, and heal clamps HP and throttles its effect.
 */
using UnityEngine;
using System;

/// <summary>
/// The required Vehicle guarantees that the GetComponent calls in Awake and in the vehicle property
/// find one.
/// </summary>
[RequireComponent (typeof (Vehicle))]
public class Unit : Killable
{
	public bool m_debug = false;
	[LoadFromSheet("DeployCost")] public int m_deployCost;
	
	public bool m_isMechanical;
	public float m_initialRot;
	public const int kMaxUnits = 192;
	private Vehicle m_vehicle = null;
	public string m_moveToVoice;
	public string m_freeRoamVoice;
	public string m_attackVoice;
	public string m_retreatVoice;
	public string m_deployVoice;
	

	/// <summary>
	/// This is the slot the unit currently holds. setOcc occupies it under this unit's id, and
	/// freeOcc releases it.
	/// </summary>
	public PlayfieldOccupiable m_targetOccupiable = null;
	[HideInInspector]	public BattleController.PrimaryOrder m_order = BattleController.PrimaryOrder.None;
	public int m_index;
	/// <summary>
	/// UnitController subscribes to these four events in its CWOnFirstFrame. The Unit never handles
	/// them itself.
	/// </summary>
	public event Action<Vector2> m_onAttackBuuilding = null;
	public event Action<Vector2> m_onMoveToTarget = null;
	public event Action<Vector2> m_onRetreat = null;
	public event Action m_onEval = null;
	private BattleTroop m_troop;
	[HideInInspector] public bool m_isKilledInAction = false;
	public float m_idleTime = 2f;
	private Vector2 m_targetPos = new Vector2();
	[HideInInspector] public Vector2 m_startPos = new Vector2();
	[HideInInspector] public Vector2 m_deployPos = new Vector2();
	/// <summary>
	/// Starts true. UnitController reads it to choose between asking for free roam and asking for a
	/// new order.
	/// </summary>
	[HideInInspector] public bool m_flareReached = true;
	private TargetLocator[] m_targetLocators = null;
	private bool m_isStarted = false;
	/// <summary>
	/// These rage-range flags are only reset, in OnEnable.
	/// </summary>
	private bool m_gotInRageRange = false;
	private bool m_isInRageRange = false;
	private bool m_prevIsInRageRange = false;
	public event Action m_onStartRage = null;
	public event Action m_onStopRage = null;
	/// <summary>
	/// Cleared after each healing effect and set again by a delayed Invoke, so healing in a tight
	/// loop spawns at most one effect per delay window.
	/// </summary>
	private bool m_healFXEnabled = true;
	/// <summary>
	/// A static counter shared by every Unit. It only increases, once per OnEnable on an object
	/// that has a TextMesh.
	/// </summary>
	public static int unitcounter = 0 ;
	public BattleTroop Troop
	{
		get
		{
			return m_troop ;
		}
		set
		{
			m_troop = value ;
		}
	}

	public Vector2 targetPos
	{
		get { return m_targetPos; }
	}

	/// <summary>
	/// Fetched lazily in case this is read before Awake has assigned m_vehicle.
	/// </summary>
	public Vehicle vehicle
	{
		get
		{
			if (m_vehicle == null)
			{
				m_vehicle = GetComponent<Vehicle> ();
			}
			return m_vehicle;
		}
	}

	public bool isStarted
	{
		get { return m_isStarted; }
		set { m_isStarted = value; }
	}

	public override bool isMechanical ()
	{
		return m_isMechanical;
	}

	public void startRage ()
	{
		if (m_onStartRage != null)
		{
			m_onStartRage ();
		}
	}

	public void stopRage ()
	{
		if (m_onStopRage != null)
		{
			m_onStopRage ();
		}
	}

	public override void Awake ()
	{
		base.Awake ();
		m_targetLocators = GetComponentsInChildren<TargetLocator> ();
		m_vehicle = GetComponent<Vehicle> ();
	}

	/// <summary>
	/// Any value at or below zero becomes 1 while StoryController reports this unit invincible. For
	/// example, damage that would set HP to -5 leaves it at 1. Positive values are stored
	/// unchanged.
	/// </summary>
	public override float curHP 
	{	
		get
		{
			return m_curHP ;
		}
		set
		{
			m_curHP = value ;
			if(m_curHP <= 0f)
			{
				if(Singleton<StoryController>.instance.isInvincible(this))
					m_curHP = 1f ;
			}
		}
	}

	/// <summary>
	/// Releases the previous slot before taking the new one, so a unit never holds two. Passing
	/// null simply leaves the unit with no slot.
	/// </summary>
	private void setOcc (PlayfieldOccupiable pfo)
	{
		if (m_targetOccupiable != null)
		{
			freeOcc ();
		}
		m_targetOccupiable = pfo;
		if (m_targetOccupiable != null)
		{
			m_targetOccupiable.occupy (id);
		}
	}

	/// <summary>
	/// Releases the occupiable and drops the reference, so a later setOcc will not call free on it
	/// again.
	/// </summary>
	public void freeOcc ()
	{
		if (m_targetOccupiable != null)
		{
			m_targetOccupiable.free ();
			m_targetOccupiable = null;
		}
	}

	public override void CWOnFirstFrame ()
	{
		base.CWOnFirstFrame ();
	}

	/// <summary>
	/// Reads through m_troop, so Troop must be assigned first.
	/// </summary>
	public bool isDeployed ()
	{
		return m_troop.m_deployed;
	}

	public bool isHero ()
	{
		return PrefabSingleton<BattleController>.instance.m_hero == this;
	}

	/// <summary>
	/// Releases the slot before the unit leaves the active list. It posts a HeroDied effect only
	/// for the hero. It marks the troop's dropzone slot as retreated, which requires Troop to be
	/// set.
	/// </summary>
	public override void kill ()
	{
		base.kill ();
		freeOcc ();
		m_isKilledInAction = true;
		if (PrefabSingleton<BattleController>.instance.m_hero == this)
		{
			PrefabSingleton<CWPlayer>.instance.addPostponedEffectEvent (CWPlayer.PostponedEffectType.HeroDied, null);
		}
		PrefabSingleton<BattleController>.instance.removeActiveUnit (this, true);
		Troop.m_dropzoneSlot.unit_retreated = true;
	}
	
	/// <summary>
	/// Takes the slot and starts the attack on the building. It then reports the slot's position to
	/// listeners, or the origin when pfo is null. UnitController answers by moving into range or
	/// stopping.
	/// </summary>
	public void setTarget (PlayfieldOccupiable pfo, Building targetBuilding)
	{
		setOcc (pfo);
		if (m_targetOccupiable != null)
		{
			m_targetOccupiable.occupy (id);
		}
		attack (targetBuilding);
		if (m_onAttackBuuilding != null)
		{
			if (pfo != null)
				m_onAttackBuuilding (pfo.position);
			else
				m_onAttackBuuilding (new Vector2 (0, 0));
		}
	}

	/// <summary>
	/// Gives up any slot, because a plain position move holds no occupiable. UnitController's
	/// handler clears the attack target and enters Moving.
	/// </summary>
	public void setTarget (Vector2 target)
	{
		freeOcc ();
		m_targetPos = target;
		if (m_onMoveToTarget != null)
		{
			m_onMoveToTarget (target);
		}
	}

	/// <summary>
	/// Points the target at the deploy position. UnitController switches to its Retreat state on
	/// this event.
	/// </summary>
	public void moveToDeploy ()
	{
		m_targetPos = m_deployPos;
		if (m_onRetreat != null)
		{
			m_onRetreat (m_deployPos);
		}
	}

	/// <summary>
	/// The unit becomes invulnerable before listeners run, so it takes no damage once evaluation
	/// starts. The controller then picks Win or Idle.
	/// </summary>
	public void startEval ()
	{
		m_invulnerable = true;
		if (m_onEval != null)
		{
			m_onEval ();
		}
	}

	/// <summary>
	/// Uses the field set in Awake, not the lazy property.
	/// </summary>
	public override float getSize ()
	{
		return m_vehicle.m_size;
	}

	/// <summary>
	/// Without locators, this is the base distance minus the vehicle size, floored at 0. With
	/// locators, it takes each locator's squared xz distance minus its squared size, floors that at
	/// 0, and returns the square root of the smallest result. For example, a locator of size 1 that
	/// is 3 away gives sqrt(9 - 1), about 2.83.
	/// </summary>
	public override float distanceFrom (Vector2 p)
	{
		if (m_targetLocators == null || m_targetLocators.Length <= 0)
		{
			float ret = base.distanceFrom (p);
			if (m_vehicle != null)
			{
				ret -= m_vehicle.m_size;
				ret = Mathf.Max (0f, ret);
			}
			return ret;
		}
		float minDist = float.PositiveInfinity;
		for (int i = 0; i < m_targetLocators.Length; ++i)
		{
			TargetLocator tl = m_targetLocators [i];
			float sqrTargetSize = tl.m_size * tl.m_size;
			Vector3 targetPos3 = tl.transform.position;
			Vector2 targetPos2 = new Vector2 (targetPos3.x, targetPos3.z);
			float distFromTargetBoundary = (targetPos2 - p).SqrMagnitude () - sqrTargetSize;
			if (distFromTargetBoundary < 0f)
			{
				distFromTargetBoundary = 0f;
			}
			if (distFromTargetBoundary < minDist)
			{
				minDist = distFromTargetBoundary;
			}
		}
		return Mathf.Sqrt (minDist);
	}

	/// <summary>
	/// Unlike the overload above, this ignores locator size. It returns the center distance to the
	/// nearest locator and writes that locator's xz position into closestPoint.
	/// </summary>
	public override float distanceFrom (Vector2 p, ref Vector2 closestPoint)
	{
		if (m_targetLocators == null || m_targetLocators.Length <= 0)
		{
			return base.distanceFrom (p, ref closestPoint);
		}
		float minSqrDist = float.PositiveInfinity;
		for (int i = 0; i < m_targetLocators.Length; ++i)
		{
			TargetLocator tl = m_targetLocators [i];
			Vector3 targetPos3 = tl.transform.position;
			Vector2 targetPos2 = new Vector2 (targetPos3.x, targetPos3.z);
			float sqrDist = (targetPos2 - p).SqrMagnitude ();
			if (sqrDist < minSqrDist)
			{
				closestPoint = targetPos2;
				minSqrDist = sqrDist;
			}
		}
		return Mathf.Sqrt (minSqrDist);
	}

	/// <summary>
	/// Uses the same nearest-locator search, but hands back the locator's Transform instead of its
	/// position.
	/// </summary>
	public override float distanceFrom (Vector2 p, ref Transform closestTransform)
	{
		if (m_targetLocators == null || m_targetLocators.Length <= 0)
		{
			return base.distanceFrom (p, ref closestTransform);
		}
		float minSqrDist = float.PositiveInfinity;
		for (int i = 0; i < m_targetLocators.Length; ++i)
		{
			TargetLocator tl = m_targetLocators [i];
			Transform t = tl.transform;
			Vector3 targetPos3 = t.position;
			Vector2 targetPos2 = new Vector2 (targetPos3.x, targetPos3.z);
			float sqrDist = (targetPos2 - p).SqrMagnitude ();
			if (sqrDist < minSqrDist)
			{
				closestTransform = t;
				minSqrDist = sqrDist;
			}
		}
		return Mathf.Sqrt (minSqrDist);
	}

	/// <summary>
	/// Falls back to the base class when there are no locators. Otherwise it returns the Transform
	/// whose xz position is nearest to p.
	/// </summary>
	public override Transform getClosestTransform (Vector2 p)
	{
		if (m_targetLocators == null || m_targetLocators.Length <= 0)
		{
			return base.getClosestTransform (p);
		}
		Transform closestTransform = null;
		float minSqrDist = float.PositiveInfinity;
		for (int i = 0; i < m_targetLocators.Length; ++i)
		{
			TargetLocator tl = m_targetLocators [i];
			Transform t = tl.transform;
			Vector3 targetPos3 = t.position;
			Vector2 targetPos2 = new Vector2 (targetPos3.x, targetPos3.z);
			float sqrDist = (targetPos2 - p).SqrMagnitude ();
			if (sqrDist < minSqrDist)
			{
				closestTransform = t;
				minSqrDist = sqrDist;
			}
		}
		return closestTransform;
	}

	/// <summary>
	/// Resets the rage flags so that a re-enabled object starts out of range. It also labels any
	/// TextMesh with the next counter value.
	/// </summary>
	public override void OnEnable ()
	{
		base.OnEnable ();
		m_gotInRageRange = false;
		m_isInRageRange = false;
		m_prevIsInRageRange = false;
        TextMesh text = GetComponent<TextMesh>() ;
        if (text != null)
        {
            text.text = unitcounter.ToString() ;
            unitcounter++ ;
        }
	}

	public override void CWUpdate ()
	{
		refreshShield ();
	}

	public override void CWLateUpdate ()
	{

	}


	/// <summary>
	/// Converts the ability's percentage into a fraction, so 25 becomes 0.25. Outside every shield
	/// range the reduction is 0.
	/// </summary>
	private void refreshShield ()
	{
		ShieldAbility shieldAbility = ShieldAbility.IsInShieldRange (transform.position);
		if (shieldAbility != null)
			m_shieldPower = shieldAbility.m_DamageReductionPercentage / 100f;
		else
			m_shieldPower = 0f; 
	}

	/// <summary>
	/// Does nothing when the unit is full or dead, and caps HP at the maximum: with a maximum of
	/// 100, 95 healed by 10 ends at 100. The effect appears 1 unit above the unit. Healing effects
	/// are then muted for between 0.7 and 5.5 seconds. Invoke finds enableHealingFX by name, so
	/// renaming it breaks the re-enable.
	/// </summary>
	public void heal (float hp)
	{
		if (curHP >= m_maxHP || !isAlive)
		{
			return;
		}
		curHP += hp;
		if (curHP > m_maxHP)
		{
			curHP = m_maxHP;

		}
		if (m_healFXEnabled)
		{
			GameObject healFX = Singleton<CWFactory>.instance.create ("HealingFx", -1, null, true);
			if (healFX != null)
				healFX.transform.position = transform.position + new Vector3 (0f, 1f, 0f);
			m_healFXEnabled = false;
			Invoke ("enableHealingFX", 0.5f + UnityEngine.Random.Range (0.2f, 5f));
		}
	}

	private void enableHealingFX ()
	{
		m_healFXEnabled = true;
	}

	/// <summary>
	/// Counts as intact only at or above full health.
	/// </summary>
	public bool isIntact ()
	{
		return curHP >= m_maxHP;
	}


}
