/*
 * Cycles a particle system between emitting and idle phases on Invoke timers. Each start or stop
 * records changeTime. FixedUpdate then shapes the emission rate with an animation curve, scaled by
 * the rate the system had at Start.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class ParticleSystemScheduler : MonoBehaviour
{
    private ParticleSystem ps;
    private float startEmissionRate;
    private ParticleSystem.EmissionModule emission;

    public float startDelay;
    public float emissionTime;
    public float stopDelay;

    public float lerpInTime;
    public float lerpOutTime;
    private float changeTime;
    public AnimationCurve startLerp;
    public AnimationCurve stopLerp;

    private bool emitting;

    // Use this for initialization
    void Start()
    {
        ps = GetComponent<ParticleSystem>();

        emission = ps.emission;
        // The authored constant rate is saved as the scale for both curves before emission is
        // zeroed for the start delay.
        startEmissionRate = ps.emission.rate.constant;
        emission.rate = 0;

        Invoke("StartPS", startDelay);

        // MinValue keeps the FixedUpdate condition false until StartPS first runs.
        changeTime = float.MinValue;
    }

    void StartPS()
    {
        emitting = true;
        Invoke("StopPS", emissionTime);
        changeTime = Time.time;
    }

    void StopPS()
    {
        emitting = false;
        emission.rate = 0;
        Invoke("StartPS", stopDelay);
        changeTime = Time.time;
    }

    void FixedUpdate()
    {
        // The extra 0.1 s lets the curve be evaluated at or just past 1, so its last value is
        // reached. With lerpInTime 2, at 1 s the rate is startLerp.Evaluate(0.5) times the saved
        // rate.
        if ((Time.time - changeTime < lerpInTime + 0.1f && emitting) || (Time.time - changeTime < lerpOutTime + 0.1f && !emitting))
        {
            if (emitting)
            {
                emission.rate = startLerp.Evaluate((Time.time - changeTime) / lerpInTime) * startEmissionRate;
            }
            else
            {
                emission.rate = stopLerp.Evaluate((Time.time - changeTime) / lerpOutTime) * startEmissionRate;
            }
        }
    }

    void OnDestroy()
    {
        // Stops the pending StartPS/StopPS chain, which would otherwise keep rescheduling itself.
        CancelInvoke();
    }
}
