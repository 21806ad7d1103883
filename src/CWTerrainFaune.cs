/*
 * A serialized group of path prefabs. After start arms a delay, repeated update calls count it
 * down and then instantiate every prefab under the CWTerrain singleton. For non-looping groups,
 * each FollowPathAgent reports when it finishes; once the count equals the group size, the group
 * callback fires, and each finished agent's parent object is destroyed.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class CWTerrainFaune
{
	public List<GameObject> m_pathGroup = new List<GameObject>();
	public int m_randomWeight = 1;
	public float m_delay = 0.0f;
	public bool m_loopForever = false;

	public Action<CWTerrainFaune> m_onPathGroupFinished;

	private int m_finishedCnt = 0;
	private float m_delayTimer = 0.0f;

	private void play()
	{
		m_finishedCnt = 0;

		foreach (GameObject pathGo in m_pathGroup) 
		{
			if (pathGo != null)
			{
				GameObject go=GameObject.Instantiate (pathGo) as GameObject;
				go.transform.SetParent(CWTerrain.instance.transform);
				
				FollowPathAgent agent = go.transform.GetComponentInChildren<FollowPathAgent>();
				if(agent!=null && !m_loopForever)
				{
					agent.m_onFinished+=onPathFinishedCB;
				}
			}
		}
	}

	public void start(bool immeadiately=false)
	{
		m_delayTimer = immeadiately?0.0f:m_delay;
	}

	public void update()
	{
		// A negative timer means idle or already played; setting it to -1 stops further plays
		// until start arms it again.
		if (m_delayTimer >= 0.0f)
		{
			m_delayTimer-=Time.deltaTime;
			if (m_delayTimer <= 0.0f)
			{
				m_delayTimer = -1.0f;
				play ();
			}
		}

	}

	private void onPathFinishedCB(GameObject go)
	{
		if(++m_finishedCnt==m_pathGroup.Count)
		{
			if(m_onPathGroupFinished!=null)
				m_onPathGroupFinished(this);
		}

		Transform prefabTransform=go.transform.parent;
		if(prefabTransform!=null)
		{
			GameObject.Destroy(prefabTransform.gameObject);
		}
	}

}
