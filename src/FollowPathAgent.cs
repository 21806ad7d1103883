using UnityEngine;
using System;

/// <summary>
/// Rides its object along a PathObject's spline (ambient fauna): the position advances in
/// waypoint units per second, at each waypoint's moveSpeed blended in over its speedBlendTime,
/// and the object faces the way it goes. An open path ends with m_onFinished; a looping one
/// runs forever.
/// </summary>
[AddComponentMenu("CW/Follow Path Agent")]
public class FollowPathAgent : MonoBehaviour
{
	/// <summary>
	/// Found next to the agent (the PathObject whose agent this is) when not assigned.
	/// </summary>
	public PathObjectBase m_path;
	public float m_speed = 0.3f;
	public float m_startPos = 0f;

	public event Action<GameObject> m_onFinished;

	float m_pos;
	float m_curSpeed;
	bool m_finished;

	void Start()
	{
		if (m_path == null)
		{
			Transform root = transform.parent != null ? transform.parent : transform;
			foreach (PathObject po in root.GetComponentsInChildren<PathObject>(true))
			{
				if (po.agent == this)
				{
					m_path = po;
					break;
				}
			}
			if (m_path == null)
				m_path = root.GetComponentInChildren<PathObjectBase>(true);
		}
		m_pos = m_startPos;
		m_curSpeed = targetSpeed(0);
		place();
	}

	void Update()
	{
		if (m_finished || m_path == null || m_path.mainPoints.Count < 2)
			return;

		float dt = Time.deltaTime;
		Vector3 position, rotation;
		int waypoint;
		m_path.getSampleAtPos(m_pos, out position, out rotation, out waypoint);

		float blend = 0.3f;
		PathObject po = m_path as PathObject;
		if (po != null && po.wayPoints != null && waypoint >= 0 && waypoint < po.wayPoints.Count && po.wayPoints[waypoint] != null)
			blend = po.wayPoints[waypoint].speedBlendTime;
		float target = targetSpeed(waypoint);
		m_curSpeed = blend > 0f ? Mathf.Lerp(m_curSpeed, target, Mathf.Clamp01(dt / blend)) : target;

		m_pos += m_curSpeed * dt;
		float end = endPos();
		if (m_pos >= end)
		{
			if (m_path.m_loopPath)
			{
				m_pos -= end;
			}
			else
			{
				m_pos = end;
				place();
				m_finished = true;
				if (m_onFinished != null)
					m_onFinished(gameObject);
				return;
			}
		}
		place();
	}

	float targetSpeed(int waypoint)
	{
		PathObject po = m_path as PathObject;
		if (po != null && po.wayPoints != null && waypoint >= 0 && waypoint < po.wayPoints.Count && po.wayPoints[waypoint] != null)
		{
			return po.wayPoints[waypoint].moveSpeed;
		}
		return m_speed;
	}

	/// <summary>
	/// Sampled paths run over their whole length up to the waypoint count; computed open paths end
	/// at the last waypoint.
	/// </summary>
	float endPos()
	{
		return (m_path.m_constantSampling || m_path.m_loopPath) ? m_path.getLength() : m_path.getLength() - 1f - 1e-3f;
	}

	void place()
	{
		if (m_path == null || m_path.mainPoints.Count < 2)
			return;
		Vector3 position, rotation;
		int waypoint;
		m_path.getSampleAtPos(Mathf.Min(m_pos, endPos() - 1e-4f), out position, out rotation, out waypoint);
		transform.position = position;
		if (rotation.sqrMagnitude > 1e-8f)
			transform.rotation = Quaternion.LookRotation(rotation);
	}
}
