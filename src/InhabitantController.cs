/*
 * Wanders a character between random pathfinding targets, alternating idle pauses with walking or
 * running along the returned path. When the idle timer runs out, Update asks the Pathfinder for a
 * path to a random polygon point, and set_path later fills act_path and switches to move. In move,
 * each frame turns toward the first waypoint and steps forward, dropping waypoints within 1 unit
 * until none remain.
 */
using UnityEngine; 
using System;  
using System.Linq; 
using System.Collections.Generic;

public class InhabitantController : MonoBehaviour 
{   
	public float turnSpeed = 360f; 
	public float move_speed = 3;
	public float run_speed = 4;

	private float idle_time = 1;	
	
	Vector2 target_position;
	bool run = false;
	_state state = _state.idle;
	float timer;
	bool path_pending = false;
	float walkspeed = 4;

	List<Vector3> act_path = new List<Vector3>();


	InhabitanAnimator animator = null;
	
	void Start()
	{
		animator =  GetComponent<InhabitanAnimator>();
		state = _state.idle;
		timer = idle_time;
		animator.setIdle();
		path_pending = false;
	}
	
	private Vector2 pos2D
	{
		get
		{
			Vector3 pos = transform.position;
			return new Vector2(pos.x, pos.z);
		}
	} 

	/// <summary>
	/// Callback from findPath. On failure the state stays idle with an expired timer, so the next
	/// frame picks a new target.
	/// </summary>
	void set_path(Vector2[] path, bool succ )
	{		 
		path_pending = false;
		if (succ)
		{
			
			
			act_path.Clear();
			foreach (Vector2 p in path)
			{
				act_path.Add(new Vector3(p.x, 0, p.y));
			}
			
			
			
			state = _state.move;
			// Toggled on each successful path, so runs and walks alternate.
			run = !run;
			if (run)
			{
				animator.setRun();
			}
			else
			{
				animator.setWalk();
			}
			
		}

		

	}

	void turn_to_target()
	{
		Vector3 target_pos = act_path[0];
		
		float to_target = 0.0f;
		float yawed = 0.0f;
		MathUtil.Vector3ToEuler((target_pos - transform.position).normalized, ref to_target, ref yawed);
		yawed *=  Mathf.Rad2Deg;
		
		
		
		float now_yaw = transform.eulerAngles.y;

		float ang_to_turn = yawed - now_yaw;
		// Wraps the difference into -180..180: yaw 350 with a target of 10 gives -340, which wraps
		// to 20.
		if (ang_to_turn > 180f)
		{
			ang_to_turn = ang_to_turn - 360f;
		}
		if (ang_to_turn < -180f)
		{
			ang_to_turn = ang_to_turn + 360f;
		}

		float max_ang = turnSpeed * GameController.deltaTime;

		// Turns at most turnSpeed degrees per second; at 360 with deltaTime 0.02 the cap is 7.2
		// degrees.
		if (Mathf.Abs(ang_to_turn) < max_ang)
		{
			now_yaw = yawed;
		}
		else
		{
			now_yaw = now_yaw + max_ang * Mathf.Sign(ang_to_turn);
		}

		transform.eulerAngles = new Vector3( 0, now_yaw,  0);
	}

	float move()
	{
		Vector3 target_pos = act_path[0];
		Vector3 way		= target_pos - transform.position;
		Vector3 form	= transform.forward;

		// Speed scales with the cosine between facing and target direction. At 60 degrees off it
		// moves at half speed, and a target behind stops movement until turning catches up.
		float step		= Vector3.Dot(way.normalized, form);
		if (step > 0)
		{
			transform.position = transform.position + ((run) ? (run_speed) : (move_speed)) * transform.forward * GameController.deltaTime * step;
		}
		
		return (transform.position - target_pos).magnitude;
	}  
	
	void Update () 
	{
		switch (state)
		{
			case _state.idle:
				if (!path_pending)
				{
					timer = timer - Time.deltaTime;
					if (timer <= 0)
					{
						Pathfinder.Polygon polygon = BasicSingleton<Pathfinder>.instance.Polygons[UnityEngine.Random.Range(0, BasicSingleton<Pathfinder>.instance.Polygons.Count)];
						int point = UnityEngine.Random.Range(0, polygon.m_points.Length);
						target_position = polygon.m_points[point] + polygon.m_normals[point] * 0.5f;
						// Stops the idle countdown until set_path answers.
						path_pending = true;		
						BasicSingleton<Pathfinder>.instance.findPath(pos2D, target_position, set_path, 1 );
							
					} 
				}
				break;
				
			case _state.move:
				turn_to_target();
				float dist = move();
				float min_dist = 1;
				if (dist < min_dist)
				{
					act_path.RemoveAt(0);					
				}
				if (act_path.Count == 0)
				{
					state = _state.idle;
					timer = idle_time;
					animator.setIdle();
				}				
				break;
		}		
	}      
	
	enum _state
	{  
		idle, 
		move
	}
} 
