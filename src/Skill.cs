using System;
using UnityEngine;

/// <summary>
/// Represents a skill of an object.
/// </summary>
[Serializable]
public class Skill : StateFX {
	/// <summary>
	/// Activate this skill.
	/// </summary>
	public virtual void activate() {}

	/// <summary>
	/// Only stored here; nothing in Skill reads it.
	/// </summary>
	public bool m_instant = false;
}
