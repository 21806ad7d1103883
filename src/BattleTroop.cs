/*
 * Wraps a Troop for one battle. initialize builds its units as hidden, disabled objects under the
 * "Units" scene object, and deploy records where the player placed the troop. deployed and
 * commitChanges adjust the original troop's unit count before and after the fight, and both do
 * nothing for heroes. Two placement methods set units on rings around a point: one for deploy
 * positions and one for start positions the pathfinder accepts.
 */
using UnityEngine;

public class BattleTroop {
	public bool m_deployed;
	public Vector2 m_deployPos = new Vector2();
	public DropZoneSlot m_dropzoneSlot;
	
	public Unit[] m_units;
	public string m_unitTypeName;

	Troop m_oriTroop;

	public StoryController.AutoDeployParams m_autoDeployTutorial;

	public void unit_retreated() {
		m_dropzoneSlot.unit_retreated = true;
	}

	/// <summary>
	/// Sums each unit's own deploy cost; an empty array gives 0.
	/// </summary>
	public int getDeployCost() {
		int cost = 0;
		foreach(Unit unit in m_units) {
			cost += unit.m_deployCost;
		}
		return cost;
	}

	/// <summary>
	/// Takes the type from the first unit, so a troop with no units throws here.
	/// </summary>
	public System.Type getType() {
		return m_units[0].GetType();
	}

	public int getActiveUnitCount() {
		int count = 0;
		for(int a=0; a < m_units.Length; a++ ) {
			if( m_units[a].isAlive ) {
				count++;
			}
		}
		return count;
	}

	public void initialize(Troop troop) {
		m_oriTroop = troop;

		// When no "Units" object exists, the parent stays null and units are placed at the scene
		// root.
		GameObject unitGO = GameObject.Find("Units");
		Transform unitTransform = null;
		if(unitGO!=null) {
			unitTransform = unitGO.GetComponent<Transform>();
		}

		m_autoDeployTutorial = troop.m_autoDeployTutorial;

		m_unitTypeName = troop.m_unitType;
		m_units = new Unit[troop.m_unitCount];
		for(int a=0; a < troop.m_unitCount; a++ ) {
			// Each unit is built at the troop's level, then disabled and deactivated until it is
			// deployed.
			m_units[a] = Singleton<CWFactory>.instance.create(m_unitTypeName, troop.m_level, null, true).GetComponent<Unit>();
			m_units[a].transform.SetParent(unitTransform);
			m_units[a].enabled=false;
			m_units[a].Troop = this;

			m_units[a].gameObject.SetActive(false);
		}
	}

	public void commitChanges() {
		// hero units do not need this
		if(!m_deployed || m_oriTroop.isHero()) {
			return;
		}


		// Tallies units whose killed-in-action flag is unset, and adds that many back to the
		// original troop.
		int deadUnits = 0;
		foreach(Unit unit in m_units) {
			if(!unit.m_isKilledInAction) {
				++deadUnits;
			}
		}

		m_oriTroop.m_unitCount += deadUnits;
	}

	public void deployed() {
		// hero units do not need this
		if(m_oriTroop.isHero()) {
			return;
		}

		// Units are removed from the troop only when it holds at least as many as were created;
		// otherwise the count stays unchanged.
		if(m_oriTroop.m_unitCount>=m_units.Length) {
			m_oriTroop.m_unitCount-=m_units.Length;
		}
	}

    public void setDeployPos(Vector2 pos)
    {
        float tankSize = m_units[0].vehicle.m_size;

        Vector2 newPosition = new Vector2();
        float distance = 1.0f;
        const int MAX_LOOP = 22;
        int a = 0;
        while (a < m_units.Length)
        {
            for (int col = 0; col < MAX_LOOP; col++)
            {
                // Ring capacity is its circumference divided by the unit size. With size 2 the
                // first ring (distance 1) is 6.28/2 = 3.14, which rounds to 3 slots about 114.6°
                // apart. The next ring (distance 3) gets 9 slots about 38.2° apart.
                float perimeter = distance * 2 * Mathf.PI;
                float num_of_circles = perimeter / tankSize;
                float angle_increment = 360 / num_of_circles;
                float total_circles = Mathf.RoundToInt(num_of_circles);
                for (int circle = 0; circle < total_circles; circle++)
                {
                    // Rotates the up vector in the XY plane; the x and y that result become world
                    // x and z below.
                    newPosition = Quaternion.AngleAxis(angle_increment * circle, Vector3.forward) * Vector2.up * distance;
                    newPosition += pos;
                    m_units[a].m_deployPos = newPosition;
                    m_units[a++].transform.position = new Vector3(newPosition.x, 0, newPosition.y);
                    if (a >= m_units.Length) break;
                }
                if (a >= m_units.Length) break;
                // Rings are one unit size apart, so units on neighbouring rings do not overlap.
                distance += tankSize;
            }
        }
    }

    public void setStartPos(Vector2 pos)
    {
        float tankSize = m_units[0].vehicle.m_size;

        Vector2 newPosition = new Vector2();
        float distance = 1.0f;
        const int MAX_LOOP = 22;
        int a = 0;
        while (a < m_units.Length)
        {
            for (int col = 0; col < MAX_LOOP; col++)
            {
                float perimeter = distance * 2 * Mathf.PI;
                float num_of_circles = perimeter / tankSize;
                float angle_increment = 360 / num_of_circles;
                int total_circles = Mathf.RoundToInt(num_of_circles);
                bool b = false;
                for (int circle = 0; circle < total_circles; circle++)
                {
                    newPosition = Quaternion.AngleAxis(angle_increment * circle, Vector3.forward) * Vector2.up * distance;
                    newPosition += pos;
                    // Only points the pathfinder accepts get a unit; rejected slots are skipped,
                    // and the rest of the units go to outer rings.
                    b = BasicSingleton<Pathfinder>.instance.isPointValid(newPosition, false);
                    if (b)
                    {
                        m_units[a++].m_startPos = newPosition;

                        if (a >= m_units.Length) break;
                    }
                }
                if (a >= m_units.Length) break;
                distance += tankSize;
            }
        }
    }

	/// <summary>
	/// Only stores the position and flags the battle GUI for refresh; the units themselves are not
	/// moved here.
	/// </summary>
	public bool deploy(Vector2 pos, float angle = 0) {

		m_deployPos = pos;
		m_deployed = true;
		BattleScreenController.requestGuiRefresh = true;
		return true;
	}

	/// <summary>
	/// Places the unit on the ground plane at pos, turned by angle about the vertical axis.
	/// </summary>
	void initUnit(Unit unit, Vector2 pos, float angle) {
		unit.transform.position = new Vector3(pos.x, 0, pos.y);
		unit.transform.eulerAngles = new Vector3(0, angle, 0);
		unit.m_startPos = pos;
	}

}
