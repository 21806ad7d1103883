using System;
using UnityEngine;

/// <summary>
/// Represents an state fx of a weapon.
/// </summary>
[Serializable]
public class WeaponState : StateFX {

}
