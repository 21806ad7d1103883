/*
 * Shows a marker for a troop's start orders that scales in, stays while units keep those orders,
 * then scales out and destroys itself. CWUpdate dispatches on state: 0 fades in over fadeintime, 1
 * waits up to maxLifeSpan, 2 fades out over fadeintime.
 */
using UnityEngine;
using System.Timers;
using System.Collections.Generic;

public class StartWaypointController : CWUpdatable
{
 
	int state = 0;
	float timer = 0f;

	float maxLifeSpan = 16f;
	float minLifeSpan = 0.5f;
	float fadeintime = 0.3f;
	Vector2 startpos;

	List<Unit> unitlist = new List<Unit>();

	public void setUnits(BattleTroop troop)
	{
		unitlist = new List<Unit>(troop.m_units);
		startpos = new Vector2(transform.position.x,transform.position.z);
	}

	public override void CWOnFirstFrame ()
	{
		timer = fadeintime;
		state = 0;
		float scale = Time.deltaTime;
		transform.localScale = new Vector3(scale,scale,scale);
	}

	void disable()
	{
		gameObject.SetActive(false);
	}

	void fadein()
	{
		timer -= Time.deltaTime;
		if(timer <= 0)
		{
			timer = 0;
		}
		float scale = ((fadeintime - timer) / fadeintime);//0~1

		// The scale eases out as 1-(1-t)^2, so halfway through (t 0.5) it is already 0.75.
		scale = 1 - scale;
		scale *= scale;
		scale = 1 - scale;

		transform.localScale = new Vector3(scale,scale,scale);
		if(timer == 0)
		{
			state = 1;
			timer = maxLifeSpan;
		}
	}

	void checkunits()
	{
		if(unitlist.Count == 0)
		{
			return;
		}

		for(int i = 0; i < unitlist.Count; i++)
		{

            if (!unitlist[i].enabled)
                continue;

			Vector2 moveDir = unitlist[i].m_startPos;
			Vector2 destDir = unitlist[i].targetPos;

			Vector2 currentPos = unitlist[i].position;

			// A unit is dropped once its target differs from its start position by more than 0.1,
			// or it is within 1 unit of that position; disabled units are kept.
			if( ( (destDir - moveDir).sqrMagnitude > 0.01f ) || ( (currentPos - moveDir).sqrMagnitude < 1f ) )
			{
				// Stepping i back after the removal keeps the next unit, which shifted into slot
				// i, from being skipped.
				unitlist.RemoveAt(i);
				i--;
			 }
		}

		if(unitlist.Count == 0)
		{
			// Runs only on the frame the list becomes empty, because the early return skips later
			// calls, so the marker then fades out after half a second.
			timer = minLifeSpan;
		}
	}

	void normal()
	{
		checkunits();
		timer -= Time.deltaTime;
		if(timer <= 0)
		{
			timer = fadeintime;
			state = 2;
		}
	}

	void fadeout()
	{
		timer -= Time.deltaTime;
		if(timer <= 0)
		{
			CWDestroy();
			return;
		}

		// The fade-out shrinks as (timer/fadeintime) squared, so at half the time left the scale
		// is 0.25.
		float scale = (timer / fadeintime);
		scale *= scale;
		transform.localScale = new Vector3(scale,scale,scale);
	}

	public override void CWUpdate ()
	{
		switch(state)
		{
		case 0:
			fadein();
			break;
		case 1:
			normal();
			break;
		case 2:
			fadeout();
			break;

		}
	}
	public override void CWLateUpdate(){}
	
}
