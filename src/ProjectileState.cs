/*
 * Shared base for projectile states; it adds nothing to StateFX.
 */
using UnityEngine;

[System.Serializable]
public class ProjectileState : StateFX
{
}
