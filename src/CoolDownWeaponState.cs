/*
 * Weapon state component reachable from the component menu; declares no members.
 */
using System;
using UnityEngine;

[AddComponentMenu("CW/States/Weapon/CoolDownWeaponState")]
[Serializable]
public class CoolDownWeaponState : WeaponState {
	
}
