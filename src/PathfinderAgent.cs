using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Moves its object over the ground (world x/z) along paths from the Pathfinder: it turns toward
/// the next path point at m_curRotationSpeed, drives at up to m_curMaxSpeed once it faces it,
/// slows down within m_slowingDistance of the goal and arrives within m_stoppingDistance. Nearby
/// agents push each other apart within their m_localAvoidanceRadius. Movement runs in
/// CWLateUpdate on the game clock, so a replay moves the same way.
/// </summary>
[AddComponentMenu("CW/Pathfinder Agent")]
public class PathfinderAgent : CWUpdatable
{
	public float m_maxSpeed = 5f;
	[HideInInspector] public float m_curMaxSpeed;
	/// <summary>
	/// Degrees per second; 0 turns at once.
	/// </summary>
	public float m_rotationSpeed = 360f;
	[HideInInspector] public float m_curRotationSpeed;
	public float m_slowingDistance = 1f;
	public float m_stoppingDistance = 0.1f;
	/// <summary>
	/// Clearance kept from obstacles when a path is searched.
	/// </summary>
	public float m_obstacleAvoidanceOffset = 0f;
	public float m_mass = 1f;
	public float m_localAvoidanceRadius = 0.5f;
	public float m_lookAheadDistance = 8f;
	/// <summary>
	/// Added to the heading (degrees), for models that do not face +z.
	/// </summary>
	public float m_rotationOffset = 0f;
	/// <summary>
	/// Footprint radius of the agent.
	/// </summary>
	public float m_size = 1f;
	/// <summary>
	/// Goals the pathfinder finds invalid are refused, or moved to the closest valid edge point
	/// when m_findCloserPointIfInvalid is set.
	/// </summary>
	public bool m_restrictToValidAreas = true;
	public bool m_findCloserPointIfInvalid = false;

	public event Action m_onDestinationReached;
	public event Action m_onDestinationInvalid;

	static List<PathfinderAgent> s_agents = new List<PathfinderAgent>();

	Vector2[] m_path;
	int m_pathIndex;
	Action<bool> m_pathCallback;
	bool m_isEnabled = true;
	float m_currentSpeed;
	Vector2 m_movingDirection = Vector2.up;

	public bool isEnabled
	{
		get { return m_isEnabled; }
		set
		{
			m_isEnabled = value;
			if (!value)
				stop();
		}
	}

	public float currentSpeed
	{
		get { return m_currentSpeed; }
	}

	public bool hasPath
	{
		get { return m_path != null; }
	}

	/// <summary>
	/// Unit ground direction of the last move.
	/// </summary>
	public Vector2 movingDirection
	{
		get { return m_movingDirection; }
	}

	Vector2 groundPosition
	{
		get { Vector3 p = transform.position; return new Vector2(p.x, p.z); }
	}

	public override void Awake()
	{
		base.Awake();
		m_curMaxSpeed = m_maxSpeed;
		m_curRotationSpeed = m_rotationSpeed;
	}

	public override void OnEnable()
	{
		base.OnEnable();
		if (!s_agents.Contains(this))
			s_agents.Add(this);
	}

	public override void OnDisable()
	{
		base.OnDisable();
		s_agents.Remove(this);
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		s_agents.RemoveAll(a => ReferenceEquals(a, this));
	}

	public override void CWOnFirstFrame()
	{
		base.CWOnFirstFrame();
	}

	/// <summary>
	/// Asks the pathfinder for a path to goal; it is followed once it arrives (at once for a
	/// straight line). callback gets whether a path was found.
	/// </summary>
	public virtual bool setDestination(Vector2 goal, Action<bool> callback = null, bool first = true)
	{
		if (!m_isEnabled)
		{
			if (callback != null)
				callback(false);
			return false;
		}

		Pathfinder pf = BasicSingleton<Pathfinder>.instance;
		bool hasMap = pf != null && pf.Polygons.Count > 0;
		if (hasMap && m_restrictToValidAreas && !pf.isPointValid(goal, false))
		{
			if (m_findCloserPointIfInvalid)
			{
				goal = pf.getCloserEdgePoint2(goal);
			}
			else
			{
				if (m_onDestinationInvalid != null)
					m_onDestinationInvalid();
				if (callback != null)
					callback(false);
				return false;
			}
		}

		m_pathCallback = callback;
		Vector2 start = groundPosition;
		if (!hasMap)
		{
			setPath(new Vector2[] { start, goal }, true);
			return true;
		}
		Unit unit = GetComponent<Unit>();
		pf.findPath(start, goal, setPath, m_obstacleAvoidanceOffset, unit != null ? unit.m_index : -1);
		return true;
	}

	public virtual void setPath(Vector2[] path, bool success)
	{
		Action<bool> callback = m_pathCallback;
		m_pathCallback = null;
		if (!success || path == null || path.Length == 0)
		{
			m_path = null;
			m_currentSpeed = 0f;
			if (m_onDestinationInvalid != null)
				m_onDestinationInvalid();
			if (callback != null)
				callback(false);
			return;
		}
		m_path = path;
		// The first point is where the agent stood when it asked.
		m_pathIndex = path.Length > 1 ? 1 : 0;
		if (callback != null)
			callback(true);
	}

	protected virtual void onArrived()
	{
		stop();
		if (m_onDestinationReached != null)
			m_onDestinationReached();
	}

	public virtual void stop()
	{
		m_path = null;
		m_currentSpeed = 0f;
	}

	public override void CWLateUpdate()
	{
		if (!m_isEnabled || m_path == null)
		{
			m_currentSpeed = 0f;
			return;
		}

		float dt = GameController.deltaTime;
		Vector2 pos = groundPosition;
		int last = m_path.Length - 1;

		// Points passed on the way count as reached.
		float reach = Mathf.Max(0.1f, Mathf.Max(0.5f * m_localAvoidanceRadius, m_curMaxSpeed * dt));
		while (m_pathIndex < last && (m_path[m_pathIndex] - pos).sqrMagnitude <= reach * reach)
		{
			m_pathIndex++;
		}

		Vector2 target = m_path[m_pathIndex];
		Vector2 toTarget = target - pos;
		float dist = toTarget.magnitude;
		bool isLast = m_pathIndex == last;
		if (isLast && dist <= Mathf.Max(m_stoppingDistance, 0.001f))
		{
			onArrived();
			return;
		}

		Vector2 dir = dist > 1e-5f ? toTarget / dist : m_movingDirection;
		dir = avoid(pos, dir);

		float desiredYaw = Mathf.Atan2(dir.x, dir.y) * Mathf.Rad2Deg + m_rotationOffset;
		Vector3 euler = transform.eulerAngles;
		float yaw = m_curRotationSpeed > 0f ? Mathf.MoveTowardsAngle(euler.y, desiredYaw, m_curRotationSpeed * dt) : desiredYaw;
		transform.eulerAngles = new Vector3(euler.x, yaw, euler.z);

		// Drives only as far as it faces the way to go; facing away, it turns on the spot.
		float facing = Mathf.Clamp01(Mathf.Cos(Mathf.DeltaAngle(yaw, desiredYaw) * Mathf.Deg2Rad));
		float speed = m_curMaxSpeed * facing;
		if (isLast && m_slowingDistance > 0f && dist < m_slowingDistance)
		{
			speed *= Mathf.Max(0.2f, dist / m_slowingDistance);
		}

		float step = speed * dt;
		if (isLast && step >= dist)
		{
			pos = target;
		}
		else
		{
			pos += dir * step;
		}
		Vector3 p3 = transform.position;
		transform.position = new Vector3(pos.x, p3.y, pos.y);
		m_currentSpeed = speed;
		if (step > 0f)
			m_movingDirection = dir;
	}

	/// <summary>
	/// Bends the direction away from agents that overlap this one's avoidance circle, the more the
	/// deeper they overlap.
	/// </summary>
	Vector2 avoid(Vector2 pos, Vector2 dir)
	{
		if (m_localAvoidanceRadius <= 0f)
			return dir;
		Vector2 push = Vector2.zero;
		for (int i = 0; i < s_agents.Count; i++)
		{
			PathfinderAgent other = s_agents[i];
			if (other == null || ReferenceEquals(other, this) || other.m_localAvoidanceRadius <= 0f || !other.m_isEnabled)
				continue;
			Vector2 d = pos - other.groundPosition;
			float r = m_localAvoidanceRadius + other.m_localAvoidanceRadius;
			float d2 = d.sqrMagnitude;
			if (d2 >= r * r || d2 < 1e-8f || d2 > m_lookAheadDistance * m_lookAheadDistance)
				continue;
			float len = Mathf.Sqrt(d2);
			push += d / len * ((r - len) / r);
		}
		if (push == Vector2.zero)
			return dir;
		Vector2 result = dir + push;
		return result.sqrMagnitude > 1e-8f ? result.normalized : dir;
	}
}
