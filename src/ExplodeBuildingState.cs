/*
 * Building state holding explosion tuning values; m_damage is marked for loading from a sheet
 * entry.
 */
using UnityEngine;

[System.Serializable]
[AddComponentMenu("CW/States/Building/ExplodeBuildingState")]
public class ExplodeBuildingState : BuildingState, ISheetLoadable
{
    public float m_stunTime;
    public float m_alertRadius = 8;
    public float m_damageRadius = 8;
    [LoadFromSheet("Mine Damage")]public float m_damage = 100;
    public float m_damageMultOnMech = 1;

}
