/*
 * Models anything that can be damaged, stunned and killed, and holds its combat state. Projectile
 * hits go through onHit(Projectile), which computes the final damage. It either applies that
 * damage at once or stores it in per-impact-type timed slots that a repeating 0.1 s tick drains.
 * Stun, slowing and push are reported through events rather than acted on here. Attackers register
 * with their target through attack, so kill can clear their weapon targets. A material snapshot
 * taken in Awake lets operators swap materials and restore them later. KillableController is a
 * base for components that cache this object's Killable and Animation in Awake.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public abstract class Killable : CWGameObject, ISheetLoadable {
	/// <summary>
	/// One slot per Projectile.ImpactType. A positive m_timeLeft marks it active, and the
	/// constructor's -1 marks it idle. m_damage is the amount applied per 0.1 s tick, and
	/// m_damageMod is the multiplier the slot adds to getDamageMod while active.
	/// </summary>
	public class TimedDamagePOD {
		public float m_damage;
		public float m_timeLeft;
		public float m_damageMod;

		public TimedDamagePOD() {
			m_damage = 0.0f;
			m_timeLeft = -1.0f;
		}
	};

	/// <summary>
	/// Matches the 0.1 s repeat of processTimedDamages, so startTimedDamage can turn a rate into a
	/// per-tick amount.
	/// </summary>
	private const float kHitPerSec = 10.0f;

	protected GameObject m_popup = null;
	public PopupController m_popupController = null;
	protected Weapon m_weapon;
	protected bool m_isStunned;

	public bool m_attackable = true;
	public bool m_destroyable = true;
	public float m_damageModAgainstProjectiles = 1.0f;

	[HideInInspector]
	public float m_hitPushPower = 0.0f;

	protected bool m_hasWeapon;

	[LoadFromSheet("HP")] public float m_maxHP;
	public float m_curHP;

	private bool m_isSelected;
	public DamageMultAganstProjectile[] m_damageModsAgainstProjectiles;

	public eBuildCategory m_buildCategory;

	public bool m_invulnerable = false;
	private bool m_isAlive = true;
	private bool m_isVisible = true;
	private bool m_isActive = true;

	private bool m_processStarted;
	/// <summary>
	/// Sized by the number of ImpactType names so each enum value indexes its own slot; the slots
	/// themselves are created in Awake.
	/// </summary>
	private TimedDamagePOD[] m_timedDamages = new TimedDamagePOD[Enum.GetNames(typeof(Projectile.ImpactType)).Length];
	private float m_damageModOverTime = 1.0f;
	private Vector2 hpbar_size = new Vector2(1.0f, 0.15f);
	public float m_hpBarYOffset = 6.0f;
	protected float m_shieldPower;    // a value between 0 and 1 that represent the % of damage will be eliminated

	/// <summary>
	/// Killables whose attack targeted this one; kill walks it to clear their targets.
	/// </summary>
	private List<Killable> m_attackers = new List<Killable>();
	protected float m_damageMultiplier = 1.0f;
	protected Vector2 m_hitDir = new Vector2();
	public List<Killable> attackers { get { return m_attackers; } }
	public bool isStunned { get { return m_isStunned; } }
	public Weapon weapon {
		get {
			if (m_weapon == null) {
				m_weapon = GetComponent<Weapon>();
			}
			return m_weapon;
		}
	}
	public bool hasValidTarget {
		get {
			if ((weapon == null) || (weapon.m_target == null) || (!weapon.m_target.isAlive)) {
				return false;
			}
			return true;
		}
	}

	public float damageMultiplier {
		get { return m_damageMultiplier; }
		set { m_damageMultiplier = value; }
	}
	public Vector2 hitDir { get { return m_hitDir; } }
	public bool hasWeapon { get { return m_hasWeapon; } }
	public Killable target {
		// Yields null when no weapon was found in Awake, even if one is added later.
		get { return m_hasWeapon ? m_weapon.m_target : null; }
		set { attack(value); }
	}
	public virtual float curHP { get { return m_curHP; } set { m_curHP = value; } }
	public bool isAlive { get { return m_isAlive; } set { m_isAlive = value; } }
	public bool isVisible { get { return m_isVisible; } set { m_isVisible = value; } }

	public bool isActive {
		get { return m_isActive; }
		// Events fire only on a real change, so assigning the same value twice raises nothing.
		set {
			if (m_isActive == value) {
				return;
			}
			m_isActive = value;
			if (m_isActive) {
				if (m_onActivated != null) {
					m_onActivated();
				}
			} else {
				if (m_onDeactivated != null) {
					m_onDeactivated();
				}
			}
		}
	}

	public bool isSelected {
		get { return m_isSelected; } 
		// The virtual setSelected(bool) runs only when the value actually changes.
		set {
			if (value != m_isSelected) {
				m_isSelected = value;
				setSelected(value);
			}
		}
	}

	public event Action m_onTargetKilled;
	public event Action<float> m_onHit;
	public event Action<Killable> m_onKilled;
	public event Action<Projectile.ImpactType> m_onImpactStart;
	public event Action<Projectile.ImpactType> m_onImpactEnd;
	public event Action m_onStunnedStart;
	public event Action m_onStunnedEnd;
	public event Action m_onActivated;
	public event Action m_onDeactivated;
	public event Action<float> m_onSlowingStart;
	public event Action m_onSlowingEnd;
	public event Action<Vector2> m_onPush;

	public virtual bool isMechanical() {
		return false;
	}

	public virtual void setSelected(bool selected) { }

	private void processTimedDamages() {
		// i follows the array index, which is the ImpactType value cast back for m_onImpactEnd.
		int i = 0;
		foreach (TimedDamagePOD timedDamage in m_timedDamages) {
			if (timedDamage.m_timeLeft > 0.0f) {
				if (timedDamage.m_damage > 0.0f) {
					// Ticks go through onHit with no stun time, so invulnerability and death still
					// apply. Damage lands before the decrement, so the tick that expires a slot
					// still deals damage.
					onHit(timedDamage.m_damage, 0.0f, Projectile.ImpactType.LAST);
				}
				timedDamage.m_timeLeft -= 0.1f;
				// On expiry the slot is reset, so getDamageMod stops counting it and a later
				// startTimedDamage raises m_onImpactStart again.
				if (timedDamage.m_timeLeft <= 0.0f) {
					timedDamage.m_damageMod = 1.0f;
					timedDamage.m_damage = 0.0f;
					if (m_onImpactEnd != null) {
						m_onImpactEnd((Projectile.ImpactType)i);
					}
				}
			}
			++i;
		}
	}

	// returns the remaining time of the timed damage of the given type
	public virtual float getTimedDamageTimeLeft(Projectile.ImpactType type) {
		return m_timedDamages[(int)type].m_timeLeft;
	}

	public virtual void startTimedDamage(Projectile projectile) {
		bool isStun = false;
		// If the projectile has a stun time for this target's kind, that becomes the duration and
		// the target is stunned. Otherwise the slot lasts the projectile's m_maxLifeSpan.
		float duration = projectile.m_maxLifeSpan;
		float stunTime = projectile.getStunTime(isMechanical());
		if (stunTime > 0.0f) {
			isStun = true;
			duration = stunTime;
		}
		startTimedDamage(projectile.m_impactType, duration, getFinalDamage(projectile), isStun, projectile.m_damageModOverTime);
	}

	public virtual void startTimedDamage(Projectile.ImpactType impactType, float duration, float damage, bool isStun, float damageMod = 1.0f) {
		TimedDamagePOD timedDamage = m_timedDamages[(int)impactType];
		// Slots are null until Awake fills them, so calls before Awake do nothing.
		if (timedDamage == null) {
			return;
		}
		if (!m_processStarted) {
			// The repeating tick starts on the first timed damage and is started only once,
			// guarded by m_processStarted.
			m_processStarted = true;
			CWInvokeRepeating(processTimedDamages, 0.0f, 0.1f);
		}
		float timeLeft = timedDamage.m_timeLeft;
		// damage * duration / hitCount reduces to damage / 10 per tick, so damage acts as a
		// per-second rate. For example, 30 over 3 s gives hitCount 30 and 3 per tick, 90 in total.
		// Max keeps the stronger rate when hits overlap, while the newest call overwrites duration
		// and mod.
		float hitCount = duration * kHitPerSec;
		if (damage > 0.0f) {
			timedDamage.m_damage = Mathf.Max(timedDamage.m_damage, damage * duration / hitCount);
		}
		timedDamage.m_timeLeft = duration;
		timedDamage.m_damageMod = damageMod;
		if (isStun && (duration > Mathf.Epsilon)) {
			stun(duration);
		}
		// timeLeft was captured before the overwrite, so the start event fires only when the slot
		// was idle; a refresh does not raise it again.
		if ((timeLeft <= 0.0f) && (m_onImpactStart != null)) {
			m_onImpactStart(impactType);
		}
	}

	// returns the actual damage amount
	public virtual float onHit(float damage, float immobiliseTime = 0.0f, Projectile.ImpactType impactType = Projectile.ImpactType.LAST) {
		// Invulnerability returns 0. Once dead, HP is left alone but the damage value is still
		// returned.
		if (m_invulnerable) {
			return 0.0f;
		}
		if (isAlive) {
			curHP -= damage;
			if (curHP <= 0.0f) {
				kill();
			}
			else {
				// A surviving target is stunned and given a zero-damage timed slot of the same
				// length, so impact start and end events bracket the immobilisation.
				if (immobiliseTime > Mathf.Epsilon) {
					stun(immobiliseTime);
					startTimedDamage(impactType, immobiliseTime, 0.0f, true);
				}
			}
		}
		return damage;
	}

	public virtual void selfDestroy() {
		// Dealing exactly the current HP takes curHP to zero and triggers kill; invulnerable
		// killables are unaffected.
		onHit(curHP);
	}

	public virtual void cancelStun() {
		if (!m_isStunned) {
			return;
		}
		m_isStunned = false;
		if (m_onStunnedEnd != null) {
			m_onStunnedEnd();
		}
	}

	public virtual void stun(float time = 0.0f) {
		// When already stunned, a positive time only reschedules cancelStun and does not raise
		// m_onStunnedStart again. A time of 0 or less is ignored in both branches, so stun() with
		// the default does nothing.
		if (m_isStunned) {
			// invoke certain functions only when variables get changed.
			if (time <= 0.0f) {
				return;
			}
			//cancel invoke exists for same method. and replace it with longer time. (called cancelStun)
			setCWInvokeHighestTime(cancelStun, time);
			return;
		}

		if (time > 0.0f) {
			m_isStunned = true;
			if (m_onStunnedStart != null) {
				m_onStunnedStart();
			}
			setCWInvokeHighestTime(cancelStun, time);
		}
	}

	private DamageMultAganstProjectile findProjectileDamageMod(Projectile p) {
		foreach (DamageMultAganstProjectile damageMult in m_damageModsAgainstProjectiles) {
			// The first entry whose non-empty m_id occurs inside the projectile's GameObject name
			// wins, so array order decides overlaps.
			if ((damageMult.m_id.Length > 0) && p.name.Contains(damageMult.m_id)) {
				return damageMult;
			}
		}
		return null;
	}

	public virtual float getDamageMod() {
		// Multiplies the mods of active slots: mods 1.5 and 2 give 3, and no active slot gives 1.
		float finalDamageMod = 1.0f;
		foreach (TimedDamagePOD timedDamage in m_timedDamages) {
			if ((timedDamage != null) && (timedDamage.m_timeLeft > 0.0f)) {
				finalDamageMod *= timedDamage.m_damageMod;
			}
		}
		return finalDamageMod;
	}

	private float getFinalDamage(Projectile p) {
		DamageMultAganstProjectile damageMod = findProjectileDamageMod(p);
		float damageMult = damageMod == null ? 1.0f : damageMod.m_damageMultiplier;
		// For example, HP damage 100, multiplier 1.2, shield 0.25, mod 1 and projectile mod 1 give
		// 100 * 1.2 * 0.75 = 90.
		float actualDamage = p.getHPDamage(isMechanical()) * damageMult * (1.0f - m_shieldPower) * getDamageMod();
		actualDamage *= m_damageModAgainstProjectiles;
		return actualDamage;
	}

	private void onEndSlowing() {
		if (m_onSlowingEnd != null) {
			m_onSlowingEnd();
		}
	}

	private void startSlowing(float slowingTime, float slowingPower) {
		// Cancelling first leaves a single pending end, so the latest hit decides when slowing
		// ends, even if that is sooner than before.
		CWCancelInvoke(onEndSlowing);
		CWInvoke(onEndSlowing, slowingTime);
		if (m_onSlowingStart != null) {
			m_onSlowingStart(slowingPower);
		}
	}

	public virtual void onHit(Projectile projectile) {
		if ((isAlive == false) || m_invulnerable) {
			return;
		}
		float actualDamage = getFinalDamage(projectile);
		bool isMechanical = this.isMechanical();
		Vector3 hitDirection = projectile.getHitDirection();
		// The 3D direction is flattened onto the ground plane by keeping x and z.
		m_hitDir.Set(hitDirection.x, hitDirection.z);

		if (projectile.m_stoppingPowerDuration > 0) {
			startSlowing(projectile.m_stoppingPowerDuration, projectile.getStoppingPower(isMechanical));
		}
		if (m_damageModOverTime < projectile.m_damageModOverTime) {
			m_damageModOverTime = projectile.m_damageModOverTime;
		}
		// Listeners get the computed damage before it is applied, including for over-time hits
		// whose damage arrives in later ticks.
		if (m_onHit != null) {
			m_onHit(actualDamage);
		}

		// Over-time and deferred hits fill the timed slots. Other hits remove HP at once and may
		// stun.
		if ((projectile.m_damageType == Projectile.DamageType.OverTime) || (projectile.m_damageType == Projectile.DamageType.Deferred)) {
			startTimedDamage(projectile);
		}
		else {
			onHit(actualDamage, projectile.getStunTime(isMechanical), projectile.m_impactType);
		}
		if (projectile.m_pushPower > Mathf.Epsilon) {
			// Push uses the stored hit direction and is raised even when the hit killed the
			// target.
			push(projectile.m_pushPower * hitDir);
		}
	}

	private void push(Vector2 pushVec) {
		if (m_onPush != null) {
			m_onPush(pushVec);
		}
	}

	public override void Awake() {
		base.Awake();
		for (int i = 0; i < m_timedDamages.Length; ++i) {
			m_timedDamages[i] = new TimedDamagePOD();
		}
		m_weapon = GetComponent<Weapon>();
		// m_hasWeapon is fixed here, so target and isTargetInRange ignore weapons added later.
		m_hasWeapon = (m_weapon == null) ? false : true;
		
		foreach (DamageMultAganstProjectile damageMod in m_damageModsAgainstProjectiles) {
			damageMod.setup();
		}

		Renderer[] renderers = GetComponentsInChildren<Renderer>();
		for (int i = 0; i < renderers.Length; i++) {
			if(renderers[i].sharedMaterials.Length==0)
				continue;
			if(renderers[i].gameObject.name == "footstep")	//safe guard. It has a weird material that can't be cloned.
				continue;
			// One snapshot per renderer. matlist keeps null slots so its indices match the
			// renderer's material array, while renderQueuelist holds only the non-null ones.
			MaterialHolderItem mat = new MaterialHolderItem();
			materialHolder.Add(mat);
			mat.renderer = renderers[i];
			for(int j=0; j<renderers[i].sharedMaterials.Length; j++) {				
				mat.matlist.Add(renderers[i].sharedMaterials[j]);
				//safe gurad
				if(renderers[i].sharedMaterials[j] != null) {
					mat.renderQueuelist.Add(renderers[i].sharedMaterials[j].renderQueue);
				}
			}
		}
	}

	/// <summary>
	/// Shaders that setMaterial leaves in place unless transparentToo is set.
	/// </summary>
	private static List<string> transparentShaderNames = new List<string>() { "CW/Additive", "CW/SoftAdditiveNOZTEST" };
	public class MaterialHolderItem {
		public Renderer renderer;
		public List<Material> matlist = new List<Material> ();
		public List<int> renderQueuelist = new List<int>();
	}
		
	private List<MaterialHolderItem> materialHolder = new List<MaterialHolderItem>();
	public List<MaterialHolderItem> _MaterialHolder {
		get { return materialHolder; }
	}

	public void setMaterial(Material mat, bool transparentToo) {
		if (materialHolder.Count == 0 || mat == null)
			return;
		
		foreach (MaterialHolderItem m in materialHolder) {
			Material[] temp = m.renderer.sharedMaterials;
			for (int i = 0; i < temp.Length; i++) {
				if (temp[i] != null) {
					// Each replaced slot gets its own copy of mat carrying that slot's _MainTex,
					// so textures stay per slot; mat itself is modified on every pass.
					if (transparentToo || !transparentShaderNames.Contains(temp[i].shader.name)) {
						mat.SetTexture("_MainTex", temp[i].GetTexture("_MainTex"));
						temp[i] = new Material(mat);
					}
				}
			}
			// sharedMaterials returns a copy of the array, so the edited array must be assigned
			// back to take effect.
			m.renderer.sharedMaterials = temp;
		}
	}

	public void restoreOriginalMaterials() {
		foreach (MaterialHolderItem m in materialHolder) {
			// Renderers destroyed since Awake compare equal to null under Unity's equality and are
			// skipped.
			if (m.renderer == null) {
				continue;
			}
			Material[] temp = m.renderer.sharedMaterials;
			
			// queueIndex advances only over non-null originals, matching how renderQueuelist was
			// filled. Each restored material also gets back the renderQueue captured in Awake.
			int queueIndex = 0;
			for (int i = 0; i < temp.Length; i++) {
				if(m.matlist[i]==null)
					continue;
				temp[i] = m.matlist[i];
				temp[i].renderQueue = m.renderQueuelist[queueIndex++];
			}
			m.renderer.sharedMaterials = temp;
		}
	}
	public void disableRenderers() {
		foreach(MaterialHolderItem m in materialHolder) {
			m.renderer.enabled=false;
		}
	}
	public void enableRenderers() {
		foreach(MaterialHolderItem m in materialHolder) {
			m.renderer.enabled=true;
		}
	}

	public override void OnDestroy() {
		base.OnDestroy();
	}

	public virtual void kill() {

		if (isAlive) {
			// m_onKilled fires before m_isAlive is cleared, so handlers still see the killable as
			// alive. The isAlive check makes this body run once.
			if (m_onKilled != null) {
				m_onKilled(this);
			}
			m_isAlive = false;
			// Only living, active attackers are notified, and the list itself is kept.
			foreach (Killable attacker in m_attackers) {
				if (attacker != null && attacker.isAlive && attacker.isActive) {
					if (attacker.m_weapon != null) {
						attacker.m_weapon.m_target = null;
					}
					if (attacker.m_onTargetKilled != null) {
						attacker.m_onTargetKilled();
					}
				}
			}
		}
	}

	public virtual float distanceFrom(Vector2 p) {
		// The base shape is a point, so the overloads report this killable's own position or
		// transform as the closest.
		return (position - p).magnitude;
	}

	public virtual float distanceFrom(Vector2 p, ref Vector2 closestPoint) {
		closestPoint = position;
		return (position - p).magnitude;
	}

	public virtual float distanceFrom(Vector2 p, ref Transform closestTransform) {
		closestTransform = getTransform();
		return (position - p).magnitude;
	}

	public virtual void onTargetKilled() {
		target = null;
	}

	private void removeAttacker(Killable attacker) {
		m_attackers.Remove(attacker);
	}

	private void addAttacker(Killable attacker) {
		m_attackers.Add(attacker);
	}

	public virtual void attack(Killable targetKillable) {
		// The killable leaves the previous target's list before switching, then joins the new one
		// only if it is alive. A killable with no weapon still joins but holds no target.
		if (m_hasWeapon) {
			if (target != null) {
				target.removeAttacker(this);
			}
			m_weapon.setTarget(targetKillable);
		}
		if ((targetKillable != null) && targetKillable.isAlive) {
			targetKillable.addAttacker(this);
		}
	}

	public void removeAllAttacker() {
		// Clears every attacker's weapon target, then empties the list.
		foreach (Killable attacker in m_attackers) {
			attacker.weapon.setTarget(null);
		}
		m_attackers.Clear();
	}

	public virtual bool isTargetInRange(bool desired = true) {
		if ((hasWeapon == false) || (m_weapon.m_target == null)) {
			return false;
		}
		float distance = m_weapon.m_target.distanceFrom(position);
		// For example, with min 2, desired 8, max 10 and distance 9, this is false with the
		// desired range and true with the max. The ref overloads always use the desired range.
		bool inMaxRange = desired ? distance <= weapon.getDesiredFireRange() : distance <= weapon.m_fireRangeMax;
		if ((distance >= weapon.m_fireRangeMin) && inMaxRange) {
		    return true;
		}
		return false;
	}

	public virtual bool isTargetInRange(ref Vector2 closestPoint) {
		if ((hasWeapon == false) || (m_weapon.m_target == null)) {
			return false;
		}
		float distance = m_weapon.m_target.distanceFrom(position, ref closestPoint);
		if ((distance >= weapon.m_fireRangeMin) && (distance <= weapon.getDesiredFireRange())) {
			return true;
		}
		return false;
	}

	public virtual bool isTargetInRange(ref Transform closestTransform) {
		if ((hasWeapon == false) || (m_weapon.m_target == null)) {
			return false;
		}
		float distance = m_weapon.m_target.distanceFrom(position, ref closestTransform);
		if ((distance >= weapon.m_fireRangeMin) && (distance <= weapon.getDesiredFireRange())) {
			return true;
		}
		return false;
	}

	public virtual Transform getClosestTransform(Vector2 p) {
		return getTransform();
	}

	public virtual bool isTargetInLOS() {
		return false;
	}

	public float distanceFrom(Killable k , ref Vector2 closestPoint) {
		// Distance is measured by k, so k's shape decides the closest point or transform.
		return k.distanceFrom(position, ref closestPoint);
	}

	public float distanceFrom(Killable k, ref Transform transform) {
		return k.distanceFrom(position, ref transform);
	}

	public virtual float getSize() {
		return 0.0f;
	}

	public virtual Vector3 getExtents() {
		return Vector3.zero;
	}

	public void setSelected()
	{
		// Only ever selects; deselecting goes through isSelected.
		if(isSelected) {
			return;
		}
		isSelected = true;		
	}

	public void startHarvest() {
		if (m_popupController != null) {
			m_popupController.onClickResourceButton();
		}
	}

	public override void factoryInit(int level)
	{
		base.factoryInit(level);
		if (weapon != null) {
			m_weapon.factoryInit(level);
		}
		// HP is reset to full after the weapon is set up for the level.
		curHP = m_maxHP;
	}	
}

#region killableControllers
/// <summary>
/// Base for components that drive a killable's presentation. Awake caches the Animation found in
/// the hierarchy and the Killable on this object, then calls the loadStates hook.
/// </summary>
public abstract class KillableController : CWUpdatable {

	protected Animation m_animCtrl;
	protected Killable m_killable;

	/// <summary>
	/// Static, so every controller shares one offset; resetTimingOffset restores 0.1.
	/// </summary>
	private static float m_timingOffset = 0.1f;

	public static void resetTimingOffset() {
		m_timingOffset = 0.1f;
	}

	public override void Awake() {
		base.Awake();
		this.m_animCtrl = getComponentInHierarchy<Animation>();
		this.m_killable = base.GetComponent<Killable>();
		this.loadStates();
	}

	/// <summary>
	/// Returns the shared static offset.
	/// </summary>
	public float getTimingOffset(float offset = 0.1f) {
		return m_timingOffset;
	}

	public TSTATE loadState<TSTATE>() where TSTATE : StateFX {
		TSTATE state = this.GetComponent<TSTATE>();
		if (state == null) {
			state = GetComponentInChildren<TSTATE>();
		}
		// Looks on this object first, then in children; a state that is found but disabled counts
		// as absent.
		return state == null ? null : state.enabled == true ? state : null;
	}

	public virtual void loadStates() {
	}

	public StateFX createStateFX(StateFX prefab, Transform trans, bool playImmediatley = true) {
		// The given instance is played and that same object is returned.
		prefab.play(this.m_animCtrl, trans, false);
		return prefab;
	}
}
#endregion
