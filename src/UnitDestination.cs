/*
 * Stores a position and the id occupying it. Zero means free, and moving the position frees it.
 */
using UnityEngine;

public class UnitDestination
{
	private int m_occupied = 0;
	private Vector2 m_position = new Vector2 (0, 0);

	public void occupy (int id)
	{
		m_occupied = id;
	}

	public void free ()
	{
		m_occupied = 0;
	}

	public Vector2 position
	{
		get { return m_position; }
		set { m_position = value; m_occupied = 0; }
	}

	public int occupiedBy
	{
		get { return m_occupied; }
	}
}
