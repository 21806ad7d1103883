/*
 * Building state that adds only a serialized awake radius, 30 by default.
 */
using UnityEngine;

[System.Serializable]
[AddComponentMenu("CW/States/Building/SleepBuildingState")]
public class SleepBuildingState : BuildingState
{
    public float m_awakeRadius = 30;
}
