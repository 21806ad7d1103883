/*
 * Holds a serializable snapshot of a playfield: its base type, names, terrain prefab, and lists of
 * buildings, resources, troops and units, each entry a plain struct of a prefab name and numbers.
 * m_version starts at PLAYFIELDSAVELOADDATA_VER, so a loader can compare a stored version against
 * the constant.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class PlayfieldSaveLoadData
{
    public int m_baseType;
    /// <summary>
    /// The lists start empty rather than null, so a new object can be filled directly.
    /// </summary>
    public List<sBuildingData> m_buildingData = new List<sBuildingData>();

    public string m_fileName = string.Empty;

    public string m_name = string.Empty;
    public const int PLAYFIELDSAVELOADDATA_VER = 1;

    public List<sResourceData> m_resourceData = new List<sResourceData>();

    public string m_terrainPrefabName = string.Empty;
    public List<sTroopData> m_troopsData = new List<sTroopData>();
    public List<sUnitData> m_unitData = new List<sUnitData>();
    public int m_version = PLAYFIELDSAVELOADDATA_VER;

    [Serializable]
    public struct sBuildingData
    {
        public string PrefabName;
        /// <summary>
        /// PosX and PosY are 2D playfield coordinates; the struct stores no height.
        /// </summary>
        public float PosX;
        public float PosY;
        public int Level;
        public DateTime MinerLastCollected;
    }

    [Serializable]
    public struct sResourceData
    {
        public string PrefabName;
        public float PosX;
        public float PosY;
        public int Type;
    }

    /// <summary>
    /// Serializable like the sibling structs, so Unity and BinaryFormatter serialize troop entries.
    /// </summary>
    [Serializable]
    public struct sTroopData
    {
        public string PrefabName;
        public int Level;
        public string UnitType;
        public int UnitCount;
    }

    [Serializable]
    public struct sUnitData
    {
        public string PrefabName;
        public float PosX;
        public float PosY;
        public int Level;
    }
}
