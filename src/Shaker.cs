using UnityEngine;

/// <summary>
/// Camera shake: while shaking, shakedPosition and shakedRotation hold a fresh random offset each
/// frame, which the camera controller applies after placing the camera. The position and
/// rotation strengths fade linearly by the decay (strength per second).
/// </summary>
[AddComponentMenu("CW/Shaker")]
public class Shaker : MonoBehaviour
{
	/// <summary>
	/// Degrees of rotation per unit of rotation strength.
	/// </summary>
	public float m_rotationScale = 22.9f;
	public float m_maxPositionStrength = 0.5f;
	public float m_maxRotationStrength = 0.5f;

	float m_positionStrength;
	float m_rotationStrength;
	float m_decay;
	Vector3 m_shakedPosition = Vector3.zero;
	Vector3 m_shakedRotation = Vector3.zero;

	public Vector3 shakedPosition
	{
		get { return m_shakedPosition; }
	}

	public Vector3 shakedRotation
	{
		get { return m_shakedRotation; }
	}

	public bool isShaking
	{
		get { return m_positionStrength > 0f || m_rotationStrength > 0f; }
	}

	/// <summary>
	/// additive adds to a shake in progress; otherwise the stronger of the two is kept.
	/// </summary>
	public void startShake(float positionStrength, float rotationStrength, float decay, bool additive)
	{
		if (additive)
		{
			m_positionStrength = Mathf.Min(m_positionStrength + positionStrength, m_maxPositionStrength);
			m_rotationStrength = Mathf.Min(m_rotationStrength + rotationStrength, m_maxRotationStrength);
		}
		else
		{
			m_positionStrength = Mathf.Max(m_positionStrength, positionStrength);
			m_rotationStrength = Mathf.Max(m_rotationStrength, rotationStrength);
		}
		m_decay = Mathf.Max(m_decay, decay);
	}

	public void stopShake()
	{
		m_positionStrength = 0f;
		m_rotationStrength = 0f;
		m_decay = 0f;
		m_shakedPosition = Vector3.zero;
		m_shakedRotation = Vector3.zero;
	}

	void Update()
	{
		if (!isShaking)
		{
			m_shakedPosition = Vector3.zero;
			m_shakedRotation = Vector3.zero;
			m_decay = 0f;
			return;
		}
		m_shakedPosition = Random.insideUnitSphere * m_positionStrength;
		m_shakedRotation = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f)) * (m_rotationStrength * m_rotationScale);

		float fade = m_decay * Time.deltaTime;
		m_positionStrength = Mathf.Max(0f, m_positionStrength - fade);
		m_rotationStrength = Mathf.Max(0f, m_rotationStrength - fade);
	}
}
