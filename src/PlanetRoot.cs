/*
 * Scene root that, on Awake, resolves the PlayfieldRoot child and caches its Buildings, Units and
 * PlayfieldPrefab children for the getters.
 */
using UnityEngine;

public class PlanetRoot : CWScene<PlanetRoot> {

	private Transform m_buildingsNode;
	private Transform m_unitsNode;
	private Transform m_playfieldNode;

	public Transform buildingsNode { get { return m_buildingsNode; } }
	public Transform unitsNode { get { return m_unitsNode; } }
	public Transform playfieldNode { get { return m_playfieldNode; } }
	
	public override void Awake () {
		base.Awake ();
		// base.Awake runs first, then m_rootNode is set; the three lookups below depend on
		// PlayfieldRoot being found.
		m_rootNode = transform.Find("PlayfieldRoot");
        m_buildingsNode = m_rootNode.Find("Buildings");
		m_unitsNode = m_rootNode.Find("Units");
		m_playfieldNode = m_rootNode.Find("PlayfieldPrefab");
	}

}
