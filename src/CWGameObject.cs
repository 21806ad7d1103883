using UnityEngine;

public abstract class CWGameObject : CWUpdatable {
	int					m_id;
	Transform			m_transform;
	protected string				m_typeName;

	static int			m_idCnt = 1;
	
	// 2016-08-05.  added to facilitate faster finding and comparisons
	[HideInInspector]
	public string typeName { 
		get { 
			if (string.IsNullOrEmpty (m_typeName)) {
				// Lazily derived from the object's name and cached; an empty result is recomputed
				// on the next read, and a later rename of the object is not picked up once a value
				// is cached.
				m_typeName = CWUtil.getPrefabBaseClassName (name);
			}
			return m_typeName; 
		} 
		private set{}
	}
    public int m_level = 1;     // kind of a hack really
    public CWGameObject() {
		// Ids come from a static counter starting at 1, so they are unique only within this
		// process run and 0 is never issued.
		m_id = m_idCnt++;
	}
	
	// lets us pass params upon init. similar to constructor
	// sub classes can override to load the loot off the sheet and set it, but must call this!
	public virtual void factoryInit(int level) {
		m_level = level;
		SheetLoadable.loadParamsFromSheet (gameObject, level, typeName);
	}

	// static - we do this alot, might as well be an easy call
	public static GameObject findGameObject(string typeName) {
		 for (int i = 0; i < m_updatableGOs.Count; i++) {
			GameObject go = m_updatableGOs[i];
			if (go != null && go.name == typeName) {
				return go;
			}
		}
		return null;
	}

    // 2016-08-04.  Now with LEVELS
    public static CWGameObject find(string typeName, int level = -1) {
        for (int i = 0; i < m_objectsToUpdate.Count; i++) {
            if (m_objectsToUpdate[i] is CWGameObject) {
                CWGameObject go = (CWGameObject)m_objectsToUpdate[i];
                // The default level of -1 matches objects of any level.
                // m_level starts at 1.
                if (go.typeName == typeName && (level == -1 || go.m_level == level)) {
                    return go;
                }
            }
        }
        return null;
    }

	public override void Awake() {
		base.Awake();
		m_transform = transform;
	}

	public Transform getTransform() { // we need this to be dynamic!
		if (m_transform == null) {
			m_transform = transform;
		}
		return m_transform;
	}

	public int id {
		get { return m_id; }
	}
	
	public static CWGameObject findObject(int id) {
		foreach (CWUpdatable updatable in m_objectsToUpdate) {
			if (updatable is CWGameObject && (updatable as CWGameObject).m_id == id)
				return updatable as CWGameObject;
		}
		return null;
	}
	public virtual Vector2 position {
		// The 2D y maps to world z, and world y is forced to 0, so any height is lost on set.
		set { getTransform().position = new Vector3(value.x, 0, value.y); }
		get { Vector3 v = getTransform().position; return new Vector2(v.x, v.z); }
	}


	// 2016-06-15.  allows changing RACE at any time
	// this just updates so it will show up that way in the inspector
	public void setTypeNameForRaceChange(string newName) {
		// Null or empty names are ignored so the cached name never gets cleared here.
		if (!string.IsNullOrEmpty (newName)) {
			m_typeName = newName;
		}
	}
}
