using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class CWTerrain : BasicSingleton<CWTerrain>
{
	public enum Type { Asteroid, Mars, Jungle, Ice }
	public Type m_type;
	
	public bool m_isNpc=false;			// a normal Player's terrain if set to false; a NPC'S floating fauna terrain if set to true

	public Color m_shadowColor = new Color (1.0f,1.0f,1.0f,1.0f);
	public List<CWTerrainFaune> m_fauna = new List<CWTerrainFaune>();
	public int m_maxFaunaPathAtOnce=1;
	private Dictionary<CWTerrainFaune,int> m_weightList=new Dictionary<CWTerrainFaune, int>();
	private List<CWTerrainFaune> m_delayedFaunas = new List<CWTerrainFaune>();


	public void Start ()
	{
		// Fauna run only when the player controller reports peeking.
		if(BasicSingleton<PlayfieldPlayerController>.instance.isPeeking())
		{
			foreach(CWTerrainFaune faune in m_fauna)
			{
				if(faune.m_loopForever)
				{
					faune.start(true);
				}
				else
				{
					// Looping groups start at once and stay out of the weighted pool and the
					// concurrency limit.
					m_weightList.Add(faune,faune.m_randomWeight);
					faune.m_onPathGroupFinished+=onFaunaFinished;
				}
			}

			// Fills up to m_maxFaunaPathAtOnce; playNewFauna itself refuses beyond the limit.
			for(int i=0;i<m_maxFaunaPathAtOnce;++i)
			{
				playNewFauna();
			}

			StartCoroutine("updateFaunas");
		}

	}

	IEnumerator updateFaunas()
	{
		while(true)
		{
			foreach (CWTerrainFaune f in m_delayedFaunas)
			{
				// Only groups in the delayed list are ticked; looping groups started at Start are
				// not updated here.
				f.update();
			}
			yield return null;
		}

	}

	private void playNewFauna()
	{
		if (m_weightList.Count == 0)
			return;
		if (m_delayedFaunas.Count >= m_maxFaunaPathAtOnce)
			return;

		// Picks by weight among the groups not already running.
		Dictionary<CWTerrainFaune,int> available=new Dictionary<CWTerrainFaune, int>();
		foreach(KeyValuePair<CWTerrainFaune,int> kv in m_weightList)
		{
			if(kv.Value > 0 && !m_delayedFaunas.Contains(kv.Key))
				available.Add(kv.Key,kv.Value);
		}
		if (available.Count == 0)
			return;
		CWTerrainFaune newFaune=WeightedRandom.From(available).takeOne();
		m_delayedFaunas.Add(newFaune);
		newFaune.start();
	}

	// On a restart the terrain goes with its spawned fauna (parented to it), like the other singletons.
	public static void clear()
	{
		destroy();
	}

	public void onFaunaFinished(CWTerrainFaune f)
	{
		// Frees a slot and picks a replacement, keeping the count of running groups steady.
		m_delayedFaunas.Remove(f);
		playNewFauna();
	}

}
