using UnityEngine;

/// <summary>
/// A point on a unit that attackers aim at and measure range to; m_size is the radius around it
/// that counts as the unit's body.
/// </summary>
[AddComponentMenu("CW/Target Locator")]
public class TargetLocator : MonoBehaviour
{
	public float m_size = 1f;

	void OnDrawGizmos()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(transform.position, m_size);
	}
}
