/*
 * Tracks spots on the playfield that one id at a time can hold, where an id of 0 means the spot is
 * free. A group keeps the spots in a list, finds one near a point or the closest free one, and
 * frees all of them on reset. Setting a spot's position also frees it.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayfieldOccupiable
{
	private Vector2 m_position = new Vector2(0,0);
	private int m_occupiedBy = 0;
	private float m_size = 0;
	
	public float size {
		get {
			return m_size;
		}
		set {
			m_size = value;
		}
	}
	public void occupy(int id)
	{
		m_occupiedBy = id;
	}
	public void free()
	{
		m_occupiedBy = 0;
	}
	
	// position
	public Vector2 position
	{
		set 
		{
			m_position = value;
			// Moving a spot drops its holder, so no id is carried over to the new place.
			m_occupiedBy = 0;
		}
		get 
		{
			return m_position;
		}
	}
	
	
	// occupiedBy
	public int occupiedBy
	{
		get { return m_occupiedBy; }
	}
}

public class PlayfieldOccupiableGroup
{
	private List<PlayfieldOccupiable> m_occupiables = new List<PlayfieldOccupiable>();
	
	
	// List
	public List<PlayfieldOccupiable> occupiables
	{
		get { return m_occupiables; }
	}
	
	public void add(PlayfieldOccupiable occ)
	{
		m_occupiables.Add(occ);
	}
	
	/// <summary>
	/// Returns the first spot in list order within the threshold, not the closest one, and ignores
	/// whether it is held. For example, a threshold of 2 accepts a spot 1.9 away even if a later
	/// spot is closer.
	/// </summary>
	public PlayfieldOccupiable findNearest(Vector2 pos, float threshold)
	{
		float thresholdSqr = threshold * threshold;
		foreach(PlayfieldOccupiable occ in m_occupiables)
		{
			float distSqr = (occ.position - pos).SqrMagnitude() - thresholdSqr;
			if(distSqr < 0)
			{
				return occ;
			}
		}
		
		return null;
	}
	
	public PlayfieldOccupiable findClosestOccupiable(Vector2 pos)
	{
		PlayfieldOccupiable occfound = null;
		float minDistSqr = float.PositiveInfinity;
		foreach(PlayfieldOccupiable occ in m_occupiables)
		{
			// Held spots are skipped, so the result is null when every spot is held or the list is
			// empty.
			if(occ.occupiedBy == 0)
			{
				float distSqr = (occ.position - pos).sqrMagnitude;
				if(distSqr < minDistSqr)
				{
					minDistSqr = distSqr;
					occfound = occ;
				}
			}
		}
		return occfound;
	}
	
	public void reset()
	{
		foreach(PlayfieldOccupiable occ in m_occupiables)
		{
			occ.free();
		}
	}
}
