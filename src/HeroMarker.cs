/*
 * Registers itself as landing pad marker slot 7 on initialize and draws a yellow 3x5x3 wire box
 * gizmo.
 */
using UnityEngine;

public class HeroMarker : LandingPadMarker
{
	public const int staticIndex = 7;

	void Awake()
	{
	}

	public void initialize()
	{
		m_index = staticIndex;
		Playfield.SetLandingPadMarker(m_index, this);
	}

	void OnDrawGizmos()
	{
		Color col = new Color(1f, 1f, 0f, 1f);
		Gizmos.color = col;
		Gizmos.DrawWireCube(transform.position, new Vector3(3f, 5.0f, 3f));
	}

}
