using UnityEngine;

/// <summary>
/// A blob shadow under an object: a patch of m_shadowMaterial on the ground plane below it.
/// Static shadows are placed once when enabled; the others follow their object every frame
/// (BasicShadowManager moves them).
/// </summary>
public class BasicShadow : MonoBehaviour
{
	public Material m_shadowMaterial;
	public bool m_isStatic = true;
	public float m_size = 1f;
	public Vector3 m_offset = Vector3.zero;

	/// <summary>
	/// Where the shadow lies on the ground (y = 0).
	/// </summary>
	[HideInInspector]
	public Vector3 m_groundPosition;

	void OnEnable()
	{
		BasicShadowManager.instance.register(this);
	}

	void OnDisable()
	{
		if (BasicShadowManager.isCreated())
		{
			BasicShadowManager.instance.unregister(this);
		}
	}

	public void placeOnGround()
	{
		Vector3 position = transform.position + m_offset;
		m_groundPosition = new Vector3(position.x, 0f, position.z);
	}
}
