/*
 * Empty building state; all behaviour comes from StateFX through BuildingState.
 */
using UnityEngine;

[System.Serializable]
[AddComponentMenu("CW/States/Building/IdleBuildingState")]
public class IdleBuildingState : BuildingState
{

}
