/*
 * Shared base for building states; it adds nothing to StateFX.
 */
using UnityEngine;

[System.Serializable]
public class BuildingState : StateFX
{

}
