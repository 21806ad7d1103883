using UnityEngine;

public class ResourceCircle : MonoBehaviour
{
    public float m_maxRotationSpeed = 10;

    [Tooltip("HUD circles do not use this method")]
    public float m_speedDecay = 2; // how much speed is decayed every second

    public float m_givenCurrentSpeedMultiplier = .1f;

    private float m_currentSpeed;

    void Update()
    {
        if (m_currentSpeed > 0)
        {
            // Speed is degrees per frame, not per second, so the spin rate depends on the frame
            // rate while the decay is time-based.
            transform.Rotate(Vector3.forward, m_currentSpeed);
            m_currentSpeed -= m_speedDecay * Time.deltaTime;
        }
    }

    /// <param name="value">If given, start rotating only if value is positive</param>
    public void startRotating(int? value = null)
    {
        // With no value it always starts; a zero or negative value leaves the current speed as it
        // is.
        if (!value.HasValue || value.Value > 0)
            m_currentSpeed = m_maxRotationSpeed;
    }
    
    /// <summary>
    /// Adds given speed into potential rotation speed, clamped between 0-m_maxRotationSpeed
    /// </summary>
    /// <param name="currentSpeed">Speed to add</param>
    public void rotate(float currentSpeed)
    {
        // Replaces the speed rather than adding to it: e.g. 50 * 0.1 = 5, and 200 * 0.1 = 20 is
        // clamped to 10.
        m_currentSpeed = Mathf.Clamp(currentSpeed * m_givenCurrentSpeedMultiplier, 0, m_maxRotationSpeed);
    }
}
