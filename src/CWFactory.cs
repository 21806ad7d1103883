using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Makes game objects from their prefabs by type name and level. Prefabs are the views
/// "prefabs/&lt;name&gt;"; a type may also have one per level, "prefabs/&lt;name&gt;_&lt;level&gt;",
/// which is preferred. The asset list (sheet "Assets": Name, Class, UserData, Simplified) tells
/// each type's class ("Buildings", "Units", "Weaponries" ...) and kind.
/// </summary>
public class CWFactory : Singleton<CWFactory>
{
    public const string c_prefabsPath = "prefabs/";
    public const string c_buildingsClass = "Buildings";
    public const string c_unitsClass = "Units";
    public const string c_weaponriesClass = "Weaponries";

    // The type id (last two digits of m_userData) of mines.
    const int c_mineTypeId = 6;

    public class AssetElem
    {
        public string m_name;
        public string m_classType;
        /// <summary>
        /// The last two decimal digits are the type id.
        /// </summary>
        public int m_userData;
        public bool m_simplified;

        /// <summary>
        /// A simplified asset has no full game object behind it (no info, no build element).
        /// </summary>
        public bool isSimplified()
        {
            return m_simplified;
        }

        public string getClassType()
        {
            return m_classType;
        }
    }

    Dictionary<string, AssetElem> m_assets = new Dictionary<string, AssetElem>();
    Dictionary<int, AssetElem> m_assetsByHash = new Dictionary<int, AssetElem>();
    Dictionary<string, GameObject> m_prefabs = new Dictionary<string, GameObject>();
    bool m_initialized = false;

    /// <summary>
    /// Reads the asset list. Types are also found by the MurMurHash3 of their name, which is how
    /// saves refer to them.
    /// </summary>
    public void initialize()
    {
        m_assets.Clear();
        m_assetsByHash.Clear();
        GoogleSheetsData.Sheet sheet = Singleton<GoogleSheetsData>.instance.getSheet("Assets");
        if (sheet != null)
        {
            for (int row = 0; row < sheet.rowCount; row++)
            {
                string name = sheet.get(row, "Name");
                if (name.Length == 0)
                {
                    continue;
                }
                AssetElem elem = new AssetElem
                {
                    m_name = name,
                    m_classType = sheet.get(row, "Class"),
                    m_userData = sheet.getInt(row, "UserData"),
                    m_simplified = sheet.getInt(row, "Simplified") != 0,
                };
                m_assets[name] = elem;
                m_assetsByHash[MurMurHash3.Hash(name)] = elem;
            }
        }
        m_initialized = true;
    }

    void initializeIfNeeded()
    {
        if (!m_initialized)
        {
            initialize();
        }
    }

    /// <summary>
    /// The asset entry of a type; a name with a level suffix or "(Clone)" finds its type. Null
    /// when the list has no such type.
    /// </summary>
    public AssetElem getAssetElem(string name)
    {
        initializeIfNeeded();
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }
        AssetElem elem;
        if (m_assets.TryGetValue(name, out elem) || m_assets.TryGetValue(CWUtil.getPrefabBaseClassName(name), out elem))
        {
            return elem;
        }
        return null;
    }

    public bool isUnit(string name)
    {
        AssetElem elem = getAssetElem(name);
        return elem != null && elem.m_classType == c_unitsClass;
    }

    public bool isWeaponry(string name)
    {
        AssetElem elem = getAssetElem(name);
        return elem != null && elem.m_classType == c_weaponriesClass;
    }

    public bool isMine(string name)
    {
        AssetElem elem = getAssetElem(name);
        return elem != null && elem.m_classType == c_buildingsClass && elem.m_userData % 100 == c_mineTypeId;
    }

    /// <summary>
    /// The type name whose hash a saved building carries; null when unknown.
    /// </summary>
    public string getBuildingPrefabName(int hash)
    {
        initializeIfNeeded();
        AssetElem elem;
        return m_assetsByHash.TryGetValue(hash, out elem) ? elem.m_name : null;
    }

    /// <summary>
    /// The prefab path ("prefabs/&lt;name&gt;") of the type whose hash a save carries; null when
    /// unknown.
    /// </summary>
    public string getPrefabByMurMurHash(int hash)
    {
        string name = getBuildingPrefabName(hash);
        return name == null ? null : c_prefabsPath + name;
    }

    GameObject loadPrefab(string name)
    {
        GameObject prefab;
        if (!m_prefabs.TryGetValue(name, out prefab) || prefab == null)
        {
            prefab = Resources.Load<GameObject>(c_prefabsPath + name);
            if (prefab != null)
            {
                m_prefabs[name] = prefab;
            }
        }
        return prefab;
    }

    /// <summary>
    /// The prefab of a type at a level: "&lt;name&gt;_&lt;level&gt;" first, then the name as
    /// given, then (for a name with a level suffix) the type's own. Null, logged unless silent,
    /// when there is none.
    /// </summary>
    public GameObject getPrefab(string name, int level = -1, bool silent = false)
    {
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }
        GameObject prefab = null;
        if (level > 0)
        {
            prefab = loadPrefab(name + "_" + level);
        }
        if (prefab == null)
        {
            prefab = loadPrefab(name);
        }
        if (prefab == null && CWUtil.getPrefabLevel(name) > 0)
        {
            prefab = loadPrefab(CWUtil.getPrefabBaseClassName(name));
        }
        if (prefab == null && !silent)
        {
            Debug.LogError("CWFactory: no prefab " + c_prefabsPath + name + (level > 0 ? " (level " + level + ")" : string.Empty));
        }
        return prefab;
    }

    /// <summary>
    /// A new object from a type's prefab, under parent when one is given. With a level above 0,
    /// its game-object components are initialised for that level (level set, sheet parameters
    /// loaded).
    /// </summary>
    public GameObject create(string name, int level = -1, Transform parent = null, bool silent = false)
    {
        GameObject prefab = getPrefab(name, level, silent);
        if (prefab == null)
        {
            return null;
        }
        GameObject go = (GameObject)Instantiate(prefab, parent, false);
        go.name = prefab.name;
        if (level > 0)
        {
            foreach (CWGameObject cwGameObject in go.GetComponents<CWGameObject>())
            {
                cwGameObject.factoryInit(level);
            }
        }
        return go;
    }

    /// <summary>
    /// Forgets the loaded prefabs, so that unloading unused assets can free them.
    /// </summary>
    public void cleanUpAssets()
    {
        m_prefabs.Clear();
    }
}
