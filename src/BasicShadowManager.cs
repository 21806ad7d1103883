using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the blob shadows of the playfield: places static ones once and moves the others with
/// their objects after every frame's movement.
/// </summary>
public class BasicShadowManager : Singleton<BasicShadowManager>
{
	private List<BasicShadow> m_shadows = new List<BasicShadow>();

	public void register(BasicShadow shadow)
	{
		if (shadow != null && !m_shadows.Contains(shadow))
		{
			m_shadows.Add(shadow);
		}
		if (shadow != null)
		{
			shadow.placeOnGround();
		}
	}

	public void unregister(BasicShadow shadow)
	{
		m_shadows.Remove(shadow);
	}

	void LateUpdate()
	{
		for (int i = m_shadows.Count - 1; i >= 0; i--)
		{
			BasicShadow shadow = m_shadows[i];
			if (shadow == null)
			{
				m_shadows.RemoveAt(i);
			}
			else if (!shadow.m_isStatic)
			{
				shadow.placeOnGround();
			}
		}
	}

	/// <summary>
	/// Forgets every shadow; the ones still enabled register again when next enabled.
	/// </summary>
	public void cleanUp()
	{
		m_shadows.Clear();
	}
}
