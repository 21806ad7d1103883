/*
 * Weapon state holding inspector-set min/max ranges for the time between idle animations and for
 * tower rotation.
 */
using System;
using System.Security.Cryptography;
using UnityEngine;

[AddComponentMenu("CW/States/Weapon/IdleWeaponState")]
[Serializable]
public class IdleWeaponState : WeaponState {
	public float m_timeBetweenIdleAnimsMin = 2.0f;
	public float m_timeBetweenIdleAnimsMax = 6.0f;

	public float m_towerRotMin = 30.0f;
	public float m_towerRotMax = 60.0f;
}
