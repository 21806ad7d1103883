/*
 * Weapon state with no component menu entry; declares no members.
 */
using System;

[Serializable]
public class RageShotWeaponState : WeaponState
{

}
