/*
 * Makes the attached Light pulse. It ping-pongs the light's range between 0.2 and 0.7, and each
 * leg takes 0.5 seconds. Timing is measured from changeStart, which starts at zero, so the first
 * leg counts from game start.
 */
using UnityEngine;

public class HaloPulsing : MonoBehaviour
{
    Light m_light;

    private float targetStrength;
    private float lastStrength;
    private float changeStart;
    private float changeTime = 0.5f;
    private float minStrength = 0.2f;
    private float maxStrength = 0.7f;

    void Awake()
    {
        m_light = GetComponent<Light>();
        lastStrength = minStrength;
        targetStrength = maxStrength;
    }

    void FixedUpdate()
    {
        // The fraction of the current leg that has elapsed; for example, 0.25 s into a leg gives
        // 0.5, and the range is 0.45.
        if ((Time.time - changeStart) / changeTime < 1)
        {
            m_light.range = Mathf.Lerp(lastStrength, targetStrength, (Time.time - changeStart) / changeTime);
        }
        else
        {
            // Exact float comparison is reliable here because both endpoints are only ever
            // assigned from minStrength or maxStrength, so this swaps the direction of the next
            // leg.
            targetStrength = targetStrength == minStrength ? maxStrength : minStrength;
            lastStrength = lastStrength == minStrength ? maxStrength : minStrength;
            changeStart = Time.time;
        }
    }
}
