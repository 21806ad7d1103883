/*
 * Base for timed battle weapons. CWOnFirstFrame subscribes kill to the battle-close event.
 * initialize hides the progress bar, spawns an aim effect at targetPos, plays the "init" sound and
 * schedules activate after m_deployDelay. activate moves the object to the target and replaces the
 * aim effect with the main effect. It then starts the countdown from getDuration, shows the bar
 * and plays the "act" sound. CWUpdate drains the counter while m_isActive. kill unsubscribes,
 * destroys both effects and calls CWDestroy. targetPos maps x to world X and y to world Z, at
 * height 0.
 */
using UnityEngine;

public abstract class Weaponry : CWGameObject, ISheetLoadable
{
    [HideInInspector] public bool m_friendlyFire = true;

    public float m_deployDelay;
    public float m_repeatDelay;

    public bool m_retreatEnabled;

    public bool m_isHeroWeaponry;
    [HideInInspector] public bool m_isActive = false;

    protected GameObject m_vfx;
    private GameObject m_aimVfx;

    private Vector2 m_targetPos;

    private Vector3 _startPos;

    // Count down
    public CurvedProgressBar m_pb = null;
    public float m_counter = 0;
    public float m_duration = 0;

    public abstract string getFxDir();

    public Vector2 targetPos
    {
        get { return m_targetPos; }
        set { m_targetPos = value; }
    }

    public Vector3 startPos
    {
        get { return _startPos; }
        set { _startPos = value; }
    }

    /// <summary>
    /// A null or empty effect directory disables both the "_aim" and "_fx" effects.
    /// </summary>
    bool hasGeneralFx()
    {
        return !string.IsNullOrEmpty(getFxDir());
    }

    void onBattleEnd()
    {
        kill();
    }

    public override void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// Reuses an existing operator of type T on the target, or adds one, then runs it for the given
    /// duration.
    /// </summary>
    protected void activateOperator<T>(Killable k, float duration) where T : KillableOperator
    {
        T op = k.gameObject.GetComponent<T>();
        if (op == null) op = k.gameObject.AddComponent<T>();
        op.activate(duration);
    }

    public override void CWOnFirstFrame()
    {
        base.CWOnFirstFrame();
        // register for battle stage events
        PrefabSingleton<BattleController>.instance.m_onBattleClose += onBattleEnd;

    }

    public virtual void initialize()
    {
        Transform position = null;
        m_pb = GetComponent<CurvedProgressBar>();
        if (m_pb != null)
        {
            m_pb.initialize();
            m_pb.setVisible(false);
        }

        if (hasGeneralFx())
        {
            // The aim effect's transform becomes the sound position; if no effect is created, the
            // init sound gets a null position.
            GameObject aimVfx = Singleton<CWFactory>.instance.create(getFxDir() + "_aim");
            m_aimVfx = aimVfx;
            if (aimVfx != null)
            {
                var t = aimVfx.transform;
                t.position = new Vector3(targetPos.x, 0, targetPos.y);
                position = t;
            }
        }

        //Sound - init
        CWUtil.playSoundGroup(typeName + "/init", 0, position);

        // activate runs m_deployDelay seconds later through CWInvoke, not immediately.
        CWInvoke(activate, m_deployDelay);
    }

    /// <summary>
    /// Returns 0 unless overridden. CWUpdate divides the counter by this value, so a zero duration
    /// yields an infinite or NaN progress.
    /// </summary>
    public virtual float getDuration()
    {
        return 0;
    }

    public override void CWUpdate()
    {
        // update progress bar
        if (m_pb && m_isActive)
        {
            // With a duration of 5 and 3 s of GameController time elapsed, the counter is 2 and
            // the progress is 0.4.
            m_counter -= GameController.deltaTime;
            m_pb.setProgress(m_counter / getDuration());
        }
    }

    public virtual void activate()
    {
        Transform position = null;
        // The object snaps to the target at ground height before the effect is placed.
        transform.position = new Vector3(targetPos.x, 0, targetPos.y);

        if (m_aimVfx != null)
        {
            GameObject.Destroy(m_aimVfx);
            m_aimVfx = null;
        }

        if (hasGeneralFx())
        {
            m_vfx = Singleton<CWFactory>.instance.create(getFxDir() + "_fx");
            if (m_vfx != null)
            {
                var t = m_vfx.transform;
                t.position = new Vector3(targetPos.x, 0, targetPos.y);

                position = m_vfx.transform;
            }
        }

        m_counter = getDuration();

        if (m_pb != null) m_pb.setVisible(true);

        m_isActive = true;

        //Sound - activate
        CWUtil.playSoundGroup(typeName + "/act", 0, position);
    }

    public virtual void kill()
    {
        // Unsubscribing ensures a later battle close does not call kill on this object again;
        // onBattleEnd itself routes here.
        PrefabSingleton<BattleController>.instance.m_onBattleClose -= onBattleEnd;

        if (m_vfx != null)
        {
            GameObject.Destroy(m_vfx);
            m_vfx = null;
        }

        if (m_aimVfx != null)
        {
            GameObject.Destroy(m_aimVfx);
            m_aimVfx = null;
        }

        CWDestroy();
    }

    public virtual void OnDrawGizmos()
    {
    }
}
