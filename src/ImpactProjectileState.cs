/*
 * Empty projectile state; all behaviour comes from StateFX through ProjectileState.
 */
using UnityEngine;

[System.Serializable]
[AddComponentMenu("CW/States/Projectile/ImpactProjectileState")]
public class ImpactProjectileState : ProjectileState
{
}
