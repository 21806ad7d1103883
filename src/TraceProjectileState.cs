/*
 * Projectile state whose look-at FX lean back toward rest by m_snapAngleMult. With a positive
 * m_traceFxTime, the DemoFX parts appear on each hit for that many seconds; otherwise they are
 * shown from the first frame.
 */
using UnityEngine;

[System.Serializable]
[AddComponentMenu("CW/States/Projectile/TraceProjectileState")]
public class TraceProjectileState : ProjectileState
{
    public float m_traceFxTime;
    public bool m_snapToTarget = true;
    public float m_snapAngleMult = 0.5f;

    public override float getSnapAngleMult() { return(m_snapAngleMult); }

    public override void CWOnFirstFrame()
    {
        base.CWOnFirstFrame();
        if (m_traceFxTime > 0)
        {
            Projectile p = GetComponent<Projectile>();
            if (p != null)
            {
                p.m_onHit += startTimedFx;
            }
        }
        else
        {
            setShowFx(true);
        }
    }

    void startTimedFx()
    {
        setShowFx(true);
        CWInvoke(fxOff, m_traceFxTime);
    }

    public void fxOff()
    {
        setShowFx(false);
    }
}
