/*
 * Teleports a troop in one unit at a time. playFx starts a spawn that repeats every
 * m_timeBetweenSpawn, and each spawn puts an effect on the next unit and schedules enabling it.
 * The carrier is destroyed once the last unit is enabled.
 */
using UnityEngine;

public class AlterianTroopTeleporter : Carrier {

	int m_unitCnt;
	int m_curUnit;
	int m_finishedAnimCount;
	public float m_timeBetweenSpawn = 0.3f;
	public float m_unitEnableTimeOffset = 0.2f;
	public Material m_unitDeployMat;
	public float m_animSpeed = 0.3f;
	
	public override void playFx() {
		DarkTonic.MasterAudio.MasterAudio.StopAllSoundsOfTransform(transform);
		if (m_flyInSound)
		{
			DarkTonic.MasterAudio.MasterAudio.PlaySound3DFollowTransform(m_flyInSound.name, transform);
		}
		CWInvokeRepeating(startUnitFx, 0f, m_timeBetweenSpawn);
	}

	void startUnitFx() {
		// enableUnit reads m_curUnit later, so m_unitEnableTimeOffset must stay below
		// m_timeBetweenSpawn for it to still name this unit.
		m_curUnit = m_unitCnt;
		GameObject unitFx = Singleton<CWFactory>.instance.create("unit_alt_teleport_vfx", -1, null, true);
		if (unitFx != null) {
			unitFx.transform.position = m_troopToDeploy.m_units[m_curUnit].transform.position;
			if (m_deploySound)
			{
				DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtVector3AndForget(m_deploySound.name,
					unitFx.transform.position);
			}
			CWInvoke(enableUnit, m_unitEnableTimeOffset);
		}
		m_unitCnt ++;
		if (m_unitCnt >= m_troopToDeploy.m_units.Length) {
			CWCancelInvoke(startUnitFx);
		}
	}

	/// <summary>
	/// Left empty, so units appear one by one through enableUnit.
	/// </summary>
	public override void enableUnits() {
	}

	void enableUnit() {
		Unit unit = m_troopToDeploy.m_units[m_curUnit];
		enableUnit(unit);
		AlterianUnitDeployFX fx = unit.gameObject.AddComponent<AlterianUnitDeployFX>();
		fx.m_animSpeed = this.m_animSpeed;
		fx.m_unitDeployMat = m_unitDeployMat;
		if (m_unitCnt >= m_troopToDeploy.m_units.Length) {
			Destroy(this.gameObject);
		}
	}

}
