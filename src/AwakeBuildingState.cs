/*
 * Empty building state; all behaviour comes from StateFX through BuildingState.
 */
using UnityEngine;

[System.Serializable]
[AddComponentMenu("CW/States/Building/AwakeBuildingState")]
public class AwakeBuildingState : BuildingState
{
}
