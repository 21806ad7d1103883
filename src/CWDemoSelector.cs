/*
 * Gathers the descendant objects at Start and toggles them on or off together from an on-screen
 * button labeled with the object's name. An object named Grid starts hidden, and destroying the
 * selector shows them again.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("CW/CWDemoSelector")]
public class CWDemoSelector : MonoBehaviour {

	// Use this for initialization
	void Start () {
        // The shared counter starts at -1, so the first selector to start gets id 0 and each later
        // one the next integer, which positions its button.
        m_id = ++m_count;

        Transform[] transforms = this.gameObject.GetComponentsInChildren<Transform>();

        if (transforms != null)
        {
            foreach (Transform t in transforms)
            {
                // GetComponentsInChildren also returns this object's own transform, which is
                // skipped so the selector never deactivates itself.
                if ( t != null && t.gameObject != null && t.gameObject != this.gameObject)
                {
                    m_gos.Add(t.gameObject);
                }
            }
        }
        if (this.name == "Grid")
        {
            SetSelectionEnable(false);
        }
	}

    void OnDestroy()
    {
        SetSelectionEnable(true);
    }
    void SetSelectionEnable(bool enable)
    {
        m_enabled = enable;

        foreach (GameObject go in m_gos)
        {
            if (go != null && go != null)
            {
                go.SetActive(m_enabled);
            }
        }
    }
    static int m_count = -1;
    int m_id;
    bool m_enabled = true;
    List<GameObject> m_gos = new List<GameObject>();

    void OnGUI()
    {
        GUI.color = (m_enabled ? Color.white : Color.red);
        
        Vector2 buttonSize = new Vector2(120, 40);
        Vector2 buttonMargin = new Vector2(20, 0);
        Vector2 portraitOffset = new Vector2(100, 30);
        if (GUI.Button(new Rect((40 + portraitOffset.x) + (buttonSize.x + buttonMargin.x) * m_id, portraitOffset.y + 100, buttonSize.x, buttonSize.y), this.name))
        {
            SetSelectionEnable(!m_enabled);
        }
    }
}
