/*
 * Holds one playfield's saved content in a PlayfieldSaveLoadData and fills it either from a binary
 * resource or from live buildings. load(fileName) resolves the name through FileIndexing to a
 * Resources path, deserializes the asset and replaces the whole data object, while addBuildings
 * appends one record per building. The parameterless load and save return true without touching
 * the data, so callers work with whatever is already held.
 */
using UnityEngine;

using System.Collections.Generic;
using System.Linq;
using System;
using System.Xml.Serialization;
using System.Security.Cryptography;

[Serializable]
public class PlayfieldData
{

    [SerializeField]
    public PlayfieldSaveLoadData m_playfieldSaveLoadData = new PlayfieldSaveLoadData();

    public bool load()
    {
        return true;
    }

    public bool load(string fileName)
    {

        try
        {
			if (fileName.Length == 0)
				return false;

            Debug.Log("Planet to load: " + fileName + ".txt");
            var path = FileIndexing.Files[fileName + ".txt"];

			// The planet name is set before the asset is looked up, so it stays changed even when
			// the load below returns false.
			Singleton<GameStats>.instance.SetPlanetName(fileName);

            // Keeps only the text between the first '/' and the last '.', e.g. "Assets/Mars.txt"
            // gives "Mars", the extensionless form Resources.Load takes.
            int begin = path.IndexOf('/');
            int end = path.LastIndexOf(".");
            string s = path.Substring(begin + 1, end - (begin + 1));

            // handles anything in the resources folder, but NOT subfolders
            // See: http://answers.unity3d.com/questions/136786/does-resourcesload-work-with-subfolders.html
            TextAsset textAsset = Resources.Load(s) as TextAsset;

            if (textAsset != null)
            {
                System.IO.Stream stream = new System.IO.MemoryStream(textAsset.bytes);

                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                // The deserialized object replaces the field outright; nothing from the earlier
                // data survives a successful load.
                m_playfieldSaveLoadData = (PlayfieldSaveLoadData)bf.Deserialize(stream);
            }
            else
            {
                return false;
            }

        }
        catch(Exception e)
        {
            
            // Any exception in the lookup, path handling or deserialization is logged and reported
            // as false.
            PSLog.Game.X(e);
            return false;
        }
        return true;
    }

    public bool save()
    {
        return true;
    }

    public void addTerrainPrefab(string prefabName)
    {
        m_playfieldSaveLoadData.m_terrainPrefabName = prefabName;
    }

    public void addBuildings(List<Building> buildings)
    {
        if (buildings == null)
            return;

        //Place the connectors on a non-bougt Landing Pad first so we have less risk of unconnected landing pads
        var baseBuildingsLandingPad = buildings.Where(x => x.m_landingPadComponent != null).ToList();
        // Landing pad buildings are moved to the end of the list in ascending marker index, so all
        // other buildings are recorded first.
        buildings = buildings.Where(x => x.m_landingPadComponent == null).ToList();
        baseBuildingsLandingPad.Sort((x,y) => { return x.m_landingPadComponent.m_markerIndex - y.m_landingPadComponent.m_markerIndex; });
        buildings.AddRange(baseBuildingsLandingPad);

        foreach (Building b in buildings)
        {
            if (b == null)
                continue;


            PlayfieldSaveLoadData.sBuildingData data;
            data = new PlayfieldSaveLoadData.sBuildingData();

            data.PrefabName = b.typeName;
            data.PosX = b.transform.position.x;
            // The record is 2D: world z is stored as PosY and height is dropped.
            data.PosY = b.transform.position.z;
            data.Level = b.m_level;

            // Records are appended, never replaced; a full save has to clear m_buildingData first.
            m_playfieldSaveLoadData.m_buildingData.Add(data);
        }
    }

    public void setName(string name)
    {
        m_playfieldSaveLoadData.m_name = name;
    }

    public string getName()
    {
        return m_playfieldSaveLoadData.m_name;
    }

    public string getFileName()
    {
        return m_playfieldSaveLoadData.m_fileName;
    }
}
