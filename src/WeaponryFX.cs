/*
 * Holds one inspector-set duration on a GameObject and has no behavior of its own.
 */
using UnityEngine;
using TouchInput;

public class WeaponryFX : MonoBehaviour {
	public float m_duration = 0f;
}
