using UnityEngine;

/// <summary>
/// The Terran hero's rocket strike: start(target) stops the hero, turns it toward the target and
/// plays its prepare state; the shooting state launches m_missileCount HeroMissiles (up from the
/// launch point) at the building on the target spot, or at the spot itself; after the ending
/// state the hero fights on. A retreat cuts the strike short.
/// </summary>
[AddComponentMenu("CW/Skills/Terran Hero Controller")]
[RequireComponent(typeof(Unit))]
public class TerranHeroController : CWUpdatable
{
	/// <summary>
	/// Damage of each missile; below zero the missile keeps its own.
	/// </summary>
	[HideInInspector] public float m_projDamage = -1f;
	public GameObject m_missilePrefab;
	public string m_missileName = "T_Hero_missile";
	public int m_missileCount = 1;
	public float m_timeBetweenMissiles = 0.2f;
	public Transform m_launchTransform;
	public float m_launchHeight = 3f;
	public float m_minStateTime = 0.5f;

	Unit m_unit;
	Animation m_animCtrl;
	TerranHeroPrepareState m_prepareState;
	TerranHeroShootingState m_shootingState;
	TerranHeroEndingState m_endingState;
	StateFX m_playing;
	Vector2 m_targetPos;
	int m_missilesLeft;
	bool m_isActive;

	public bool isActive
	{
		get { return m_isActive; }
	}

	public override void Awake()
	{
		base.Awake();
		m_unit = GetComponent<Unit>();
		m_animCtrl = GetComponent<Animation>();
		m_prepareState = GetComponentInChildren<TerranHeroPrepareState>(true);
		m_shootingState = GetComponentInChildren<TerranHeroShootingState>(true);
		m_endingState = GetComponentInChildren<TerranHeroEndingState>(true);
		m_unit.m_onKilled += onKilled;
	}

	public override void CWOnFirstFrame()
	{
		base.CWOnFirstFrame();
		PrefabSingleton<BattleController>.instance.m_onRetreat += onRetreat;
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		if (Singleton<BattleController>.isCreated())
			PrefabSingleton<BattleController>.instance.m_onRetreat -= onRetreat;
	}

	public void start(Vector2 targetPos)
	{
		if (m_isActive || m_unit == null || !m_unit.isAlive)
			return;
		m_isActive = true;
		m_targetPos = targetPos;
		m_unit.isActive = false;

		Vector2 dir = targetPos - m_unit.position;
		if (dir.sqrMagnitude > 1e-6f)
		{
			Vehicle vehicle = GetComponent<Vehicle>();
			float offset = vehicle != null ? vehicle.m_rotationOffset : 0f;
			transform.eulerAngles = new Vector3(0f, Mathf.Atan2(dir.x, dir.y) * Mathf.Rad2Deg + offset, 0f);
		}
		CWInvoke(shoot, playState(m_prepareState));
		BattleScreenController.requestGuiRefresh = true;
	}

	void shoot()
	{
		playState(m_shootingState);
		m_missilesLeft = Mathf.Max(1, m_missileCount);
		launchMissile();
	}

	void launchMissile()
	{
		GameObject go = m_missilePrefab != null ? (GameObject)Instantiate(m_missilePrefab) : Singleton<CWFactory>.instance.create(m_missileName, -1, null, true);
		HeroMissile missile = go != null ? go.GetComponent<HeroMissile>() : null;
		if (missile != null)
		{
			go.transform.position = m_launchTransform != null ? m_launchTransform.position : transform.position + Vector3.up * m_launchHeight;
			go.transform.rotation = Quaternion.LookRotation(Vector3.up, -transform.forward);
			if (m_projDamage >= 0f)
				missile.missileDamage = m_projDamage;
			Building target = BasicSingleton<Playfield>.instance != null ? BasicSingleton<Playfield>.instance.findBuildingOnGrid(m_targetPos) : null;
			if (target != null && target.isAlive && target.m_attackable)
				missile.setTarget(target);
			else
				missile.setTargetPos(new Vector3(m_targetPos.x, 0f, m_targetPos.y));
		}
		else if (go != null)
		{
			Destroy(go);
		}

		if (--m_missilesLeft > 0)
			CWInvoke(launchMissile, m_timeBetweenMissiles);
		else
			CWInvoke(endShooting, Mathf.Max(m_minStateTime, m_shootingState != null ? m_shootingState.getAnimDuration() : 0f));
	}

	void endShooting()
	{
		CWInvoke(finish, playState(m_endingState));
	}

	void finish()
	{
		stopState();
		m_isActive = false;
		if (m_unit.isAlive)
			m_unit.isActive = true;
		BattleScreenController.requestGuiRefresh = true;
	}

	/// <summary>
	/// Plays the state (when there is one) in place of the last and tells how long it lasts.
	/// </summary>
	float playState(StateFX state)
	{
		stopState();
		if (state == null)
			return m_minStateTime;
		m_playing = state;
		state.play(m_animCtrl, transform, false);
		return Mathf.Max(m_minStateTime, state.getAnimDuration());
	}

	void stopState()
	{
		if (m_playing != null)
			m_playing.stop(m_animCtrl, false, false);
		m_playing = null;
	}

	void cancel()
	{
		if (!m_isActive)
			return;
		CWCancelInvoke(shoot);
		CWCancelInvoke(launchMissile);
		CWCancelInvoke(endShooting);
		CWCancelInvoke(finish);
		stopState();
		m_isActive = false;
	}

	void onRetreat()
	{
		bool wasActive = m_isActive;
		cancel();
		if (wasActive && m_unit.isAlive)
			m_unit.isActive = true;
	}

	void onKilled(Killable k)
	{
		cancel();
	}

	public override void CWUpdate()
	{
	}

	public override void CWLateUpdate()
	{
	}
}
