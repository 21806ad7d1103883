/*
 * Runs a hero skill that turns the unit toward a target, plays a shot animation and then sends out
 * an expanding ring that slows as it grows and picks up units inside a cone. activate stores the
 * heading, disables the unit and starts the animation. The animation event calls onShotHeroSkill,
 * which starts the ring. onShootEnd, scheduled for the animation's length, re-enables the unit and
 * hands it to free roam. CWUpdate turns the unit while needed and, while the ring is active, grows
 * the ring and tests each active battle unit.
 */
using UnityEngine;

[AddComponentMenu("CW/Skills/Alterian Hero Skill")]
[System.Serializable]
public class AlterianHeroSkill : Skill {
	[HideInInspector]public float m_targetRot;
	public float m_Angle = 120f; // the shock wave angle
	public float m_ShockWaveStartSpeed = 300f;
	public float m_ShockWaveEndSpeed = 100f;
	public float m_ShockWaveSpeedDamp = 0.98f;
	public float m_HealingHP = 5000f;
	public float m_healingDuration = 5f;

	float m_timerCountDown;
	bool m_needUpdateRot;
	bool m_isActive;
	Unit m_unit;
	Animation m_skillAnimCtrl;
	Vector2 m_targetPos;
	Vector3 m_targetPos3;
	float speed;
	float dist; //distance

	public override void Awake() {
		base.Awake();
		m_unit = GetComponent<Unit>();
		m_unit.m_onStunnedStart += onStunnedStart;
		m_unit.m_onStunnedEnd += onStunnedEnd;
		PrefabSingleton<BattleController>.instance.m_onRetreat += onRetreat;

		m_skillAnimCtrl = GetComponent<Animation>();
		
	}

	void onRetreat() {
		m_isActive = false;
		stopAnim(m_skillAnimCtrl , false, false);
	}

	void onStunnedStart() {
		BattleScreenController.requestGuiRefresh = true;
	}

	void onStunnedEnd() {
		BattleScreenController.requestGuiRefresh = true;
	}

	public void onShotHeroSkill(int val) {
		dist = 0f;
		m_isActive = true;
		playFX(transform, false);
		setRot(new Vector3(0f, m_targetRot + 90f, 0));
		playSound(transform , true);
		
	}

	void updateRot() {
		// Turns at most 350 degrees per second, so a 0.1 second step turns up to 35 degrees.
		float angle = Mathf.MoveTowardsAngle(transform.eulerAngles.y, m_targetRot, 350f * GameController.deltaTime);
		transform.eulerAngles = new Vector3(transform.eulerAngles.x, angle, transform.eulerAngles.z);
	}

	public void activate(Vector2 targetPos) {
		m_targetPos = targetPos;
		m_needUpdateRot = true;
		m_unit.isActive = false;
		m_targetPos3 = new Vector3(targetPos.x , 0f , targetPos.y);
		speed = m_ShockWaveStartSpeed;
		m_onAnimEvent = onShotHeroSkill;


		// The direction is in the ground plane, with Vector2 y mapped to world z; a target along
		// +x gives Atan2(1, 0) = 90 degrees before the offset.
		Vector2 relative = (m_targetPos - m_unit.position).normalized;
		Vehicle vehicleRef = m_unit.gameObject.GetComponent<Vehicle>();
		// Heading in degrees: Atan2 times 180 divided by pi, with the vehicle's rotation offset
		// added after the conversion.
		m_targetRot = (Mathf.Atan2(relative.x, relative.y) * 180f / Mathf.PI) + vehicleRef.m_rotationOffset;
		CWInvoke(onShootEnd, getAnimDuration());
		playAnim(m_skillAnimCtrl , false, false);
	}

	void onShootEnd() {
		m_unit.isActive = true;
		m_isActive = false;
		m_needUpdateRot = false;
		PrefabSingleton<BattleController>.instance.requestFreeRoamForUnit(m_unit);
	}

	public override void CWUpdate()
	{
		if ( m_needUpdateRot)
			updateRot();

		base.CWUpdate();

		if(!m_isActive)
			return;
		BattleController battle = PrefabSingleton<BattleController>.instance;
		float delta = GameController.deltaTime;

		float prevDist = dist;
		// The radius grows by the current speed, and speed eases toward the end speed: with damp
		// 0.98 and delta 1/30, speed 300 becomes 300 + 0.02 * (100 - 300) = 296.
		dist += delta * speed;
		float damp = Mathf.Pow(m_ShockWaveSpeedDamp,delta*30f);
		speed = speed + (1 - damp) * (m_ShockWaveEndSpeed - speed);

		// Converts m_Angle to radians; with 120, only units whose dot product with transform.right
		// is above -0.5 pass.
		float cosAngle = Mathf.Cos(0.01745329251994444f * m_Angle);
		for (int i = 0, nUnit = battle.activeUnitCount; i < nUnit; i++)
		{
			Unit unit = battle.getActiveUnit(i);

			// Distances are flat and measured from the battle's hero, not from this transform.
			Vector3 vec = unit.transform.position - battle.m_hero.transform.position;
			vec.y = 0f;
			float dis = vec.magnitude;

			// Only units the ring swept over this frame, between the last radius and the new one,
			// are picked up.
			if (dis > prevDist && dis < dist)
			{
				vec.Normalize();
				float cosVal =Vector3.Dot(vec , transform.right);
				if (cosAngle < cosVal)
				{
					// Reuses an existing HeroHealingUnitOp, so a unit that is hit again doesn't
					// get a second one.
					HeroHealingUnitOp op = unit.gameObject.GetComponent<HeroHealingUnitOp>();

					if (op == null)
					{
						op = unit.gameObject.AddComponent<HeroHealingUnitOp>();
					}


				}
			}
		}
	}
}
