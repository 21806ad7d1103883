/*
 * Keeps a static catalog of every awoken target so towers can pick a random available one. An idle
 * target spins, and a hit from a projectile-tagged collider moves it near its start point and
 * returns it to idle after m_destroyTime seconds.
 */
using UnityEngine;
using System.Collections.Generic;

public class CWDemoTarget : MonoBehaviour {
    static private List<CWDemoTarget> m_catalog = new List<CWDemoTarget>();

    public float m_randomRange = 20.0f;
    public float m_destroyTime = 1.0f;
    private CWDemoTargetState m_state;

    private bool m_avail = true;

    private Vector3 m_oriPos = new Vector3();

    void Awake()
    {
        m_catalog.Add(this);

        m_oriPos = transform.position;
        revive();
    }

    void Update()
    {
        switch (m_state)
        {
        case CWDemoTargetState.CWIdle:
            // Spins 60 degrees per second about its own up axis while idle.
            transform.Rotate(Vector3.up * GameController.deltaTime * 60.0f, Space.Self);
            break;
        case CWDemoTargetState.CWDestroy:
            break;
        default:
            break;
        }
    }

    private void allocate()
    {
        m_avail = false;
    }
    private void deAllocate()
    {
        m_avail = true;
    }

	private void randomizePos()
	{
        // Offsets x and z by up to m_randomRange either way from the start position, so with range
        // 20 the target lands within a 40 by 40 square.
        transform.position = new Vector3 (m_oriPos.x + Random.Range(-m_randomRange, m_randomRange), m_oriPos.y, m_oriPos.z + Random.Range(-m_randomRange, m_randomRange));
	}
    private void setState( CWDemoTargetState newState)
    {
        m_state = newState;
    }

	void OnTriggerEnter(Collider coll)
	{
        if (coll.tag == "projectile")
        {
            onHit();
        }
    }
    public void onHit()
    {
        switch (m_state)
        {
        case CWDemoTargetState.CWIdle:
            randomizePos();
            // Invoke finds revive by name, so renaming that method stops targets from coming back.
            Invoke("revive", m_destroyTime);
            setState(CWDemoTargetState.CWDestroy);
            break;
        }

    }

    private void revive()
    {
        deAllocate();
        setState(CWDemoTargetState.CWIdle);
    }

    static public CWDemoTarget allocateTarget(Vector3 attackerPos, bool firstFree = true)
    {
        List<CWDemoTarget> availableTargets = new List<CWDemoTarget>();

        foreach (CWDemoTarget t in m_catalog)
        {
            if (t.m_avail == true)
            {
                availableTargets.Add(t);
            }
        }
        // Random.Range with ints excludes the upper bound, so the index always falls inside the
        // list; null means no target is available.
        return ( availableTargets.Count > 0 ? availableTargets[Random.Range(0, availableTargets.Count)] : null);


    }

}
