using System;
using System.Collections.Generic;

/// <summary>
/// Tells listeners when a play session starts (the game comes up, or back to the foreground) and
/// ends (the game goes to the background or quits).
/// </summary>
public class SessionManager : Singleton<SessionManager>
{
	public enum SessionPoint
	{
		SessionStart,
		SessionEnd,
	}

	private readonly Dictionary<SessionPoint, Action> m_listeners = new Dictionary<SessionPoint, Action>();
	private bool m_inSession = false;

	public void AttachToSessionPoint(SessionPoint point, Action action)
	{
		Action current;
		m_listeners.TryGetValue(point, out current);
		m_listeners[point] = current + action;
	}

	public void DetachFromSessionPoint(SessionPoint point, Action action)
	{
		Action current;
		if (m_listeners.TryGetValue(point, out current))
		{
			m_listeners[point] = current - action;
		}
	}

	private void fire(SessionPoint point)
	{
		Action listeners;
		if (m_listeners.TryGetValue(point, out listeners) && listeners != null)
		{
			listeners();
		}
	}

	private void Start()
	{
		beginSession();
	}

	private void OnApplicationPause(bool paused)
	{
		if (paused)
		{
			endSession();
		}
		else
		{
			beginSession();
		}
	}

	public override void OnApplicationQuit()
	{
		endSession();
		base.OnApplicationQuit();
	}

	private void beginSession()
	{
		if (!m_inSession)
		{
			m_inSession = true;
			fire(SessionPoint.SessionStart);
		}
	}

	private void endSession()
	{
		if (m_inSession)
		{
			m_inSession = false;
			fire(SessionPoint.SessionEnd);
		}
	}
}
