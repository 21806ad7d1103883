using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Shakes the playfield camera when the unit or weapon it sits on enters one of the listed
/// controller states (a shot, a landing, a wreck); the power scales the shake as a projectile's
/// m_shakePower does.
/// </summary>
[AddComponentMenu("CW/Shaker Trigger")]
public class ShakerTrigger : MonoBehaviour
{
	[Serializable]
	public class Entry
	{
		/// <summary>
		/// Name of a UnitController.StateID or WeaponController.StateID value.
		/// </summary>
		public string m_state;
		public float m_power = 100f;
	}

	public List<Entry> m_entries = new List<Entry>();

	public static void shake(Transform t, UnitController.StateID state)
	{
		shake(t, state.ToString());
	}

	public static void shake(Transform t, WeaponController.StateID state)
	{
		shake(t, state.ToString());
	}

	static void shake(Transform t, string state)
	{
		if (t == null)
			return;
		ShakerTrigger trigger = t.GetComponent<ShakerTrigger>();
		if (trigger == null)
			trigger = t.GetComponentInParent<ShakerTrigger>();
		if (trigger == null || !trigger.isActiveAndEnabled)
			return;
		foreach (Entry e in trigger.m_entries)
		{
			if (e != null && e.m_power > 0f && e.m_state == state)
				trigger.startShake(e.m_power);
		}
	}

	void startShake(float power)
	{
		if (!PlayfieldCameraController.isCreated())
			return;
		Shaker shaker = PlayfieldCameraController.instance.shaker;
		if (shaker != null)
			shaker.startShake(0.0002f * power, 0.0007f * power, 0.0004f * power, true);
	}
}
