/*
 * Weapon state component reachable from the component menu; declares no members.
 */
using System;
using UnityEngine;

[AddComponentMenu("CW/States/Weapon/WarmUpWeaponState")]
[Serializable]
public class WarmUpWeaponState : WeaponState {
	
}
