/*
 * Plays one state's presentation: animation clips sampled by hand on an Animation controller,
 * particle FX prefabs instanced at transforms, and a MasterAudio sound. play or playMulti start
 * all three and return a fresh id. playAnim chooses a clip; after that, each CWUpdate runs
 * processAnim. processAnim samples the pose, fires the clip's collected events through
 * m_onAnimEvent and, at the clip's end, wraps, picks another clip or schedules a restart. Spawned
 * FX live in m_instancedFXs, which the positioning, look-at and stop methods all work on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;

[System.Serializable]
public class StateFX : CWUpdatable
{
    /// <summary>
    /// Assigning this only sets m_paused. While it is true processAnim does nothing, so animation
    /// time and clip events freeze; updateEvents also sets it when pauseAtEvent was requested.
    /// </summary>
    public bool paused
    {
        get { return m_paused; }
        set { m_paused = value; 
            if (!m_paused) 
            {
            }
        }
    }

    /// <summary>
    /// Static counter shared by every StateFX; play and playMulti stamp each playback with its next
    /// value.
    /// </summary>
    private static int m_idCnt = 0;
    /// <summary>
    /// Copy of one AnimationEvent from the current clip, with a played flag so updateEvents fires
    /// it once per pass.
    /// </summary>
    public class AnimEvent
    {
        public string m_name;
        public float m_time;
        public int m_param;
        public bool m_played;
       
        public AnimEvent()
        { }

        public void reset()
        {
            m_played = false;
        }
    }

    /// <summary>
    /// The base value 0 makes updateLookAt's Slerp leave the look-at rotation untouched;
    /// TraceProjectileState returns its own blend.
    /// </summary>
    [HideInInspector]
    public virtual float getSnapAngleMult() { return(0); }

    public GameObject		m_sound;
    public GameObject		m_fx;
    public AnimationClip[]	m_animClips;

    public Transform m_spawnTransform;
    public bool m_parenting;

    float m_animTime;
    bool m_animUseFixedFrameRate;
    public bool m_loopAnims;

    Animation m_animCtrl;
    int   m_id = -1;
    bool  m_isAnimPlaying;
    /// <summary>
    /// Seconds after which playFX destroys its instances. It is -1 before any playFX, and 0 when
    /// the FX loops or has no root ParticleSystem, in which case no destroy is scheduled.
    /// </summary>
    float m_fxLifeSpan = -1f;
    PlaySoundResult m_sfxRes;

    bool                           m_useLookAtTarget;
    Vector3                        m_lookAtTarget = new Vector3();
    float m_animEventTime;
    List<AnimEvent> m_animEvents;
    public List<AnimEvent> animEvents { get { return(m_animEvents); } }

    AnimEvent m_lastEvent;

    public Action<int> m_onAnimEvent;
    /// <summary>
    /// Events are gathered here once, so updateEvents has a list before any playAnim call.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        collectAnimEvents();
    }

    public void resetLastAnimEvent() { if (m_lastEvent != null) m_lastEvent.reset(); }

    void collectAnimEvents()
    {
        // With no clips the previous list, null at first, is kept.
        if (m_animClips == null || m_animClips.Length == 0)
        {
            return;
        }
        AnimationClip act = m_curAnimClip != null ? m_curAnimClip:m_animClips[0];
        if (act == null)
            return;
        m_animEvents = new List<AnimEvent>();
        AnimationEvent[] animEvents = act.events;
        for (int i = 0; i < animEvents.Length; ++i)
        {
            AnimEvent ae = new AnimEvent();
            ae.m_played = false;
            ae.m_time = animEvents[i].time;
            ae.m_param = animEvents[i].intParameter;
            ae.m_name = animEvents[i].functionName;
            m_animEvents.Add(ae);
        }       
    }

    /// <summary>
    /// Starts a new pass over the events by clearing the event clock and every played flag. Without
    /// an m_onAnimEvent callback it returns before touching anything.
    /// </summary>
    void resetAnimEvents()
    {
        if (m_onAnimEvent == null || m_animEvents == null)
            return ;
        m_lastEvent = null;
        m_animEventTime = 0;
        for (int i = 0; i < m_animEvents.Count; ++i)
        {
            m_animEvents[i].m_played = false;
        }
    }

    /// <summary>
    /// Advances the event clock and fires at most one event per call: the first unplayed one whose
    /// time is behind the clock. Example: events at 0.2 and 0.3, with the clock jumping to 0.35,
    /// fire 0.2 now and 0.3 on the next call. Without a callback, every passed event is only marked
    /// played.
    /// </summary>
    bool updateEvents()
    {
        if ( m_onAnimEvent == null && m_animEvents == null)
            return false;

        m_animEventTime += GameController.deltaTime;
        for (int i = 0; i < m_animEvents.Count; ++i)
        {
            AnimEvent ae = m_animEvents[i];
            if (ae.m_time < m_animEventTime && (!ae.m_played))
            {
                ae.m_played = true;

                m_lastEvent = ae;
                // pauseAtEvent from playAnim stops processAnim right after this event.
                if (m_pauseAtEvent)
                    m_paused = true;

                if (m_onAnimEvent != null)
                {
                    m_onAnimEvent(ae.m_param);
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Invoked after a random delay when a non-looping clip ends; replays with the transform saved
    /// by the last play call, without parenting.
    /// </summary>
    void restart()
    {
        play(m_animCtrl, m_curTrans, false);
    }

    bool m_randomStart;
    bool m_pauseAtEvent;
    bool m_paused;

    AnimationClip m_curAnimClip;
    AnimationState m_curAnimState;
    /// <summary>
    /// Drives the clip by hand. The state is enabled only long enough to Sample the pose at
    /// m_animTime and is then disabled, so the Animation component does not advance it by itself.
    /// Time grows by deltaTime times m_animSpeed.
    /// </summary>
    private void processAnim()
    {
        if (m_paused)
            return;

        if (m_animCtrl == null || m_isAnimPlaying == false)
            return;

        if (m_curAnimClip == null)
            return;

        bool paused = updateEvents();

        m_animCtrl.clip = m_curAnimClip;
        if (m_curAnimState != null)
        {
            m_curAnimState.enabled = true;
            m_curAnimState.blendMode = AnimationBlendMode.Blend;
            m_curAnimState.weight = 1f;
            m_curAnimState.layer = 0;
            m_curAnimState.time = m_animTime;
            m_animCtrl.Sample();
            m_curAnimState.enabled = false;

            m_animTime += GameController.deltaTime * m_animSpeed;

            // At the clip's end, a Loop clip wraps (length 1.0, time 1.05 becomes 0.05) and
            // restarts its events. Otherwise m_loopAnims picks another random clip with fresh
            // events. Failing both, playback stops and, if m_restartTimeRange.y is above 0,
            // restart is scheduled after a random delay between x and y.
            if (m_animTime >= m_curAnimClip.length)
            {
                if (m_curAnimState.wrapMode == WrapMode.Loop)
                {
                    m_animTime -= m_curAnimClip.length;
                    resetAnimEvents();
                }
                else if (m_loopAnims)
                {
                    setNewRandomAnimClip();
                    collectAnimEvents();
                    resetAnimEvents();
                }
                else
                {
                    m_isAnimPlaying = false;
                    if (needRestart)
                    {
                        CWInvoke(restart, CWRandom.Range(m_restartTimeRange.x, m_restartTimeRange.y));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Picks a random clip, falling back to the first when the pick is null; a clip with Default
    /// wrap mode takes the controller's wrap mode. Time resets to 0, and the matching
    /// AnimationState is looked up by clip name.
    /// </summary>
    void setNewRandomAnimClip()
    {
        m_curAnimClip = m_animClips[CWRandom.Range(0, m_animClips.Length)];

        if (m_curAnimClip == null)
        {
            m_curAnimClip = m_animClips[0];
            if (m_curAnimClip == null)
                return;
        }
        if (m_curAnimClip.wrapMode == WrapMode.Default)
            m_curAnimClip.wrapMode = m_animCtrl.wrapMode;

        m_animCtrl.clip = m_curAnimClip;
        m_animTime = 0;
        m_curAnimState = m_animCtrl[m_curAnimClip.name];
    }

    public float m_animSpeed = 1f;
    /// <summary>
    /// A y above 0 turns on automatic restart after a non-looping clip, through needRestart.
    /// </summary>
    public Vector2 m_restartTimeRange = new Vector2(0f, 0f);
    /// <summary>
    /// Starts with one empty slot, so the loops over it find nothing before playFX fills it.
    /// </summary>
    protected GameObject[] m_instancedFXs = new GameObject[1];
    private bool m_curParenting;
    private Transform m_curTrans;

    /// <summary>
    /// Animation advances only after playAnim has set m_animUseFixedFrameRate.
    /// </summary>
    public override void CWUpdate()
    {
        if (m_animUseFixedFrameRate)
        {
            processAnim();
        }
    }

    /// <summary>
    /// Keeps instanced FX turned toward a stored look-at target.
    /// </summary>
    public override void CWLateUpdate()
    {
        updateLookAt();
    }

    /// <summary>
    /// Reparents the live instances; empty slots are skipped.
    /// </summary>
    public void setParent(Transform parent)
    {
        foreach (GameObject fx in m_instancedFXs)
        {
            if (fx != null)
            {
                fx.transform.parent = parent;
            }
        }
    }

    /// <summary>
    /// Returns the longer of clip length and FX lifespan; a clip of 1.5 and FX of 2.0 give 2.0.
    /// Before any playFX the lifespan is -1, so the clip length wins.
    /// </summary>
    public float getDuration()
    {
        float animDuration = getAnimDuration();
        if (animDuration > m_fxLifeSpan)
            return animDuration;
        else
            return m_fxLifeSpan;
    }

    /// <summary>
    /// Uses the current clip, otherwise the first configured one; 0 when neither exists.
    /// </summary>
    public float getAnimDuration()
    {
        if (m_curAnimClip != null)
            return m_curAnimClip.length;
        if (m_animClips.Length > 0)
        {
            if (m_animClips[0] == null)
                return(0);
            return m_animClips[0].length;
        }
        
        return (0);
    }

    /// <summary>
    /// The first non-null clip decides: its own wrap mode unless that is Default, then the
    /// controller's, and false when no controller was given yet.
    /// </summary>
    public bool isAnimLooped()
    {
        foreach (AnimationClip anim in m_animClips)//all should be the same type
        {
            if (anim != null)
            {
                if (anim.wrapMode != WrapMode.Default)
                {
                    return anim.wrapMode == WrapMode.Loop;
                }
                else
                {
                    if (m_animCtrl == null) return false; return m_animCtrl.wrapMode == WrapMode.Loop;
                }
            }
        }

        return false;
    }
    /// <summary>
    /// Inspects the prefab m_fx, not the spawned instances: a looped DemoFXBase, or any looping
    /// ParticleSystem on it or below it, counts.
    /// </summary>
    public bool isFXLooped()
    {
        if (m_fx != null)
        {
            DemoFXBase demoFX = m_fx.GetComponent<DemoFXBase>();
            if (demoFX != null && demoFX.isLooped())
                return true;
            ParticleSystem ps = m_fx.GetComponent<ParticleSystem>();
            if (ps != null && ps.loop == true)
                return true;
            ParticleSystem[] pss = m_fx.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem p in pss)
            {
                if (p.loop == true)
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Needs a controller and at least one usable clip. Events are reset and flags stored before
    /// the early return, so a looping clip that is already playing keeps its time while its events
    /// start over.
    /// </summary>
    public void playAnim(Animation animCtrl, bool randomStart = false, bool pauseAtEvent = false)
    {
        if (animCtrl == null || m_animClips.Length == 0 || (m_animClips.Length == 1 && m_animClips[0] == null))
            return;

        m_paused = false;
        m_randomStart = randomStart;
        m_pauseAtEvent = pauseAtEvent;
        resetAnimEvents();
        m_animCtrl = animCtrl;

        m_animUseFixedFrameRate = true;
        if (m_isAnimPlaying && m_curAnimClip != null && m_curAnimClip.wrapMode == WrapMode.Loop)
            return;

        AnimationClip lastAnimClip = m_curAnimClip;
        m_animTime = 0;
        // A new clip is drawn when selection is allowed or when the current clip does not loop;
        // during the one-second block after a soft stop, a looping clip is reused.
        if (m_isAnimSelectionEnabled || (m_curAnimClip != null && m_curAnimClip.wrapMode != WrapMode.Loop))
        {
            m_curAnimClip = m_animClips[CWRandom.Range(0, m_animClips.Length)];

            if (m_curAnimClip == null)
            {
                m_curAnimClip = m_animClips[0];
                if (m_curAnimClip == null)
                    return;
            }
            if (m_curAnimClip.wrapMode == WrapMode.Default)
                m_curAnimClip.wrapMode = animCtrl.wrapMode;

            // Events are rebuilt only when the drawn clip differs from the last one.
            if (lastAnimClip != m_curAnimClip)
                collectAnimEvents();

            animCtrl.clip = m_curAnimClip;

            if (randomStart || m_curAnimClip.wrapMode == WrapMode.Loop)
            {
                CWRandom.Range(0f, m_curAnimClip.length);
            }
        }

        m_isAnimPlaying = true;
        if (m_animUseFixedFrameRate)
        {
            m_curAnimState = m_animCtrl[m_curAnimClip.name];
            processAnim();
        }
        else if (m_curAnimClip != null)
        {
            animCtrl.Stop(m_curAnimClip.name);
            AnimationState state = m_animCtrl[m_curAnimClip.name];
            state.blendMode = AnimationBlendMode.Blend;
            state.weight = 1;
            state.layer = 0;
            state.time = m_animTime;
            state.enabled = true;
        }
    }

    /// <summary>
    /// Invoked one second after a non-immediate stopAnim.
    /// </summary>
    void enableAnimSwitch() { m_isAnimSelectionEnabled = true; }

    bool m_isAnimSelectionEnabled = true;
    /// <summary>
    /// Stops animation, particle FX and sound together; stopAnim explains the flags.
    /// </summary>
    public void stop(Animation animCtrl, bool loopOnly = false, bool immediately = false)
    {
        stopAnim(animCtrl, loopOnly, immediately);
        stopFX();
        stopSFX();
    }

    /// <summary>
    /// Clears the pause, then marks the clip stopped. Without immediately, clip switching is
    /// blocked for one second through enableAnimSwitch.
    /// </summary>
    public void stopAnim(Animation animCtrl, bool loopOnly = false, bool immediately = false )
    {
        paused = false;
        // A restart scheduled after a finished clip is cancelled too.
        CWCancelInvoke(restart);
        if (m_isAnimPlaying == false)
            return;

        m_isAnimPlaying = false;

        if (immediately)
        {
            m_isAnimSelectionEnabled = true;
        }
        else
        {
            m_isAnimSelectionEnabled = false;
            CWInvoke(enableAnimSwitch, 1f);
        }

        if (m_animUseFixedFrameRate == false && animCtrl != null && m_animClips.Length > 0 && m_curAnimState != null)
        {
            m_curAnimState.blendMode = AnimationBlendMode.Blend;
            m_curAnimState.weight = 1;
            m_curAnimState.layer = 0;
            m_curAnimState.enabled = false;
            if (loopOnly)
            {
                if (m_curAnimState.wrapMode == WrapMode.Loop)
                {
                    animCtrl.Stop(m_curAnimClip.name);
                }
            }
            else
            {
                animCtrl.Stop(m_curAnimClip.name);
            }
        }
    }
    
    /// <summary>
    /// Total life of a non-looping particle FX, taken as the largest duration plus start lifetime
    /// among the root and its children; a root at 1+2 and a child at 2+2 give 4. Returns 0 if the
    /// root has no ParticleSystem or any system loops.
    /// </summary>
    float calcParticleSysLifeTime(GameObject go)
    {
        float lifeTime = 0;
        ParticleSystem ps = go.GetComponent<ParticleSystem>();

        if (ps == null || ps.loop == true )
            return (0.0f);

        lifeTime = ps.duration + ps.startLifetime;
        ParticleSystem[] pss = go.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem p in pss)
        {
            if (p.loop == true)
                return(0.0f);
            float curLt = p.duration + p.startLifetime;
            if (curLt > lifeTime)
                lifeTime = curLt;
        }
        return (lifeTime); 
    }

    /// <summary>
    /// Expects a ParticleSystem on the root; true when it or any descendant loops.
    /// </summary>
    bool isParticleSysLooped(GameObject go)
    {
        ParticleSystem ps = go.GetComponent<ParticleSystem>();
        if (ps.loop)
            return true;

        ParticleSystem[] pss = go.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem p in pss)
        {
            if (p.loop == true)
                return true;
        }
        return (false);
    }


    int id { get { return m_id; } }
    bool needRestart { get { return m_restartTimeRange.y > 0f; } }
    /// <summary>
    /// A configured m_spawnTransform replaces both the given transform and the parenting flag.
    /// </summary>
    public void playFX(Transform trans, bool parenting)
    {
        if (m_spawnTransform != null)
        {
            trans = m_spawnTransform;
            parenting = m_parenting;
        }
        playFX(new Transform[1] {trans}, parenting);
    }

    /// <summary>
    /// Replaces the tracked instances with one per transform, so earlier instances can no longer be
    /// reached through this state. The lifespan is measured on the first instance and applied to
    /// all; looping FX, with lifespan 0, stay until stopFX or killFX.
    /// </summary>
    public void playFX(Transform[] trans, bool parenting)
    {
        if (m_fx == null || trans.Length <= 0 || trans[0] == null)
            return;

        m_fxLifeSpan = 0;
        m_instancedFXs = new GameObject[trans.Length];
        for (int i = 0; i < m_instancedFXs.Length; ++i)
        {
            m_instancedFXs[i] = (GameObject)Instantiate(m_fx, trans[i].position, trans[i].rotation);

            if (parenting)
            {
                m_instancedFXs[i].transform.parent = trans[i];
            }

            if (m_fxLifeSpan <= 0)
            {
                float lt = calcParticleSysLifeTime(m_instancedFXs[i]);
                if (lt > m_fxLifeSpan)
                    m_fxLifeSpan = lt;
            }
            if (m_fxLifeSpan > 0)
            {
                GameObject.Destroy(m_instancedFXs[i], m_fxLifeSpan);
            }
        }
    }

    /// <summary>
    /// Sets each live instance's world Euler angles.
    /// </summary>
    public void setRot(Vector3 rot)
    {
        if (m_instancedFXs != null && m_instancedFXs.Length > 0)
        {
            for (int i = 0; i < m_instancedFXs.Length; ++i)
            {
                if (m_instancedFXs[i] != null)
                    m_instancedFXs[i].transform.eulerAngles = rot;
            }
        }
    }


    /// <summary>
    /// With immediate, the DemoFX parts of each instance are turned now, once. Otherwise the target
    /// is stored, and updateLookAt applies it on every late update from then on.
    /// </summary>
    public void setLookat(Vector3 target, bool immediate = false)
    {
        if (immediate)
        {
            if (m_instancedFXs != null && m_instancedFXs.Length > 0)
            {
                for (int i = 0; i < m_instancedFXs.Length; ++i)
                {
                    if (m_instancedFXs[i] == null)
                        continue;
                    DemoFX[] demofxes = m_instancedFXs[i].GetComponentsInChildren<DemoFX>();
                    if (demofxes != null)
                    {
                        for (int d = 0; d < demofxes.Length; ++d)
                        {
                            Transform trans = demofxes[d].transform;
                            trans.LookAt(target, Vector3.forward);
                        }
                    }
                }
            }
        }
        else
        {
            m_useLookAtTarget = true;
            m_lookAtTarget = target;
        }
    }

    /// <summary>
    /// LookAt uses Vector3.forward as up. The local rotation is then slerped toward identity by
    /// getSnapAngleMult: 0 keeps the look-at, 1 cancels it and 0.5 goes half way.
    /// </summary>
    void updateLookAt()
    {
        if (m_useLookAtTarget)
        {
            for (int i = 0; i < m_instancedFXs.Length; ++i)
            {
                if (m_instancedFXs[i] != null)
                {
                    DemoFX[] demofxes = m_instancedFXs[i].GetComponentsInChildren<DemoFX>();
                    if (demofxes != null)
                    {
                        for (int d = 0; d < demofxes.Length; ++d)
                        {
                            Transform trans = demofxes[d].transform;
                            trans.LookAt(m_lookAtTarget, Vector3.forward);
                            trans.localRotation = Quaternion.Slerp(trans.localRotation, Quaternion.identity, getSnapAngleMult()); //snap between 0 - 1
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reads only the first instance, so slot 0 must hold a live FX object.
    /// </summary>
    public Transform[] getDemoFXTransforms()
    {
        DemoFX[] demoFXes = m_instancedFXs[0].GetComponentsInChildren<DemoFX>();
        Transform[] trnsf = new Transform[demoFXes.Length];
        for (int i = 0; i < demoFXes.Length;++i)
        {
            trnsf[i] = demoFXes[i].transform;
        }

        return trnsf;
    }

    /// <summary>
    /// Fades the last played sound out over 0.1 seconds.
    /// </summary>
    public void stopSFX()
    {
        if (m_sfxRes != null)
        {
            m_sfxRes.ActingVariation.FadeOutNow(0.1f);
        }
    }

    /// <summary>
    /// Destroys every instance at once, unlike stopFX, which lets particles fade.
    /// </summary>
    public void killFX()
    {
        for (int i = 0; i < m_instancedFXs.Length; ++i)
        {
            if (m_instancedFXs[i] != null)
            {
                GameObject.Destroy(m_instancedFXs[i]);
                m_instancedFXs[i] = null;
            }
        }
    }
    /// <summary>
    /// Also destroys this component through CWDestroy.
    /// </summary>
    public void kill()
    {
        killFX();
        CWDestroy();
    }

    public bool isSFXLooped()
    {
        if (m_sfxRes != null)
        {
            return m_sfxRes.ActingVariation.AudioLoops;
        }
        return false;
    }

    /// <summary>
    /// Particle systems stop emitting. Instances with a timed destroy from playFX keep their
    /// particles until it runs; the others are destroyed once their longest particle lifetime has
    /// passed. DemoFXBase instances are destroyed at once. Every slot is cleared either way.
    /// </summary>
    public void stopFX()
    {
        if (m_sfxRes != null)
        {
            m_sfxRes.SoundPlayed = false;
        }
        for (int i = 0; i < m_instancedFXs.Length; ++i)
        {
            if (m_instancedFXs[i] != null)
            {
                ParticleSystem[] pss = m_instancedFXs[i].GetComponentsInChildren<ParticleSystem>();
                foreach (ParticleSystem p in pss)
                {
                    p.Stop();
                }
                DemoFXBase demoFX = m_instancedFXs[i].GetComponent<DemoFXBase>();
                if (demoFX != null)
                {
                    GameObject.Destroy(m_instancedFXs[i]);
                }
                else if (m_fxLifeSpan <= 0)
                {
                    float fade = 0f;
                    foreach (ParticleSystem p in pss)
                        fade = Mathf.Max(fade, p.startLifetime);
                    GameObject.Destroy(m_instancedFXs[i], fade);
                }

                m_instancedFXs[i] = null;
            }
        }
    }

    /// <summary>
    /// Plays a 3D sound named after the m_sound object and following trans; the result is kept for
    /// stopSFX and isSFXLooped.
    /// </summary>
    public void playSound(Transform trans, bool parenting = true)
    {
        if (m_sound != null && trans != null)
        {
            m_sfxRes = MasterAudio.PlaySound3DFollowTransform(m_sound.name, trans, 1, null, 0, null);
        }
    }

    /// <summary>
    /// Each call overwrites m_sfxRes, so only the last transform's sound can be stopped later.
    /// </summary>
    public void playSound(Transform[] trans, bool follow = true)
    {
        foreach (Transform t in trans)
        {
            playSound(t, follow);
        }
    }

    /// <summary>
    /// The caller's transform is saved for restart before the spawn override is applied, so a
    /// restart goes through the same override again. Runs animation, FX and sound, then returns a
    /// new id.
    /// </summary>
    public virtual int play(Animation animCtrl, Transform trans, bool parenting = false)
    {
        m_curTrans = trans;
        m_curParenting = parenting;

        if (m_spawnTransform != null)
        {
            trans = m_spawnTransform;
            parenting = m_parenting;
        }

        playAnim(animCtrl);
        playFX(new Transform[1] { trans }, parenting);
        playSound(trans, parenting);
        m_id = m_idCnt++;

        return id;
    }

    public void setFXPos(Vector3 pos, bool local = true)
    {
        foreach (GameObject fx in m_instancedFXs)
        {
            if (fx != null)
            {
                if (local)
                    fx.transform.localPosition = pos;
                else
                    fx.transform.position = pos;
            }
        }
    }

    /// <summary>
    /// Unlike play, this ignores m_spawnTransform and plays the sound on the first transform only;
    /// trans must not be empty.
    /// </summary>
    public int playMulti(Animation animCtrl, Transform[] trans, bool parenting)
    {
        playAnim(animCtrl);
        playFX(trans, parenting);//parenting
        playSound(trans[0]);
        m_id = m_idCnt++;

        return id;
    }

    /// <summary>
    /// Empty means no sound, no FX prefab and a null clip array; isAvail relies on this.
    /// </summary>
    public bool isEmpty()
    {
        if (m_sound == null && m_fx == null && m_animClips == null)
            return true;

        return false;
    }

    /// <summary>
    /// Passes the length to each instance's DemoFXBase.
    /// </summary>
    public void setDemoFXLength(float l)
    {
        for (int i = 0; i < m_instancedFXs.Length; ++i)
        {
            if (m_instancedFXs[i] != null)
            {
                DemoFXBase demoFX = m_instancedFXs[i].GetComponent<DemoFXBase>();
                if (demoFX != null) demoFX.setLength(l);
            }
        }
    }

    /// <summary>
    /// Toggles only instances that carry a DemoFXBase on their root.
    /// </summary>
    public void setShowFx(bool show)
    {
        for (int i = 0; i < m_instancedFXs.Length; ++i)
        {
            if (m_instancedFXs[i] != null)
            {
                DemoFXBase demoFX = m_instancedFXs[i].GetComponent<DemoFXBase>();
                if (demoFX != null)
                {
                    demoFX.gameObject.SetActive(show);
                }
            }
        }
    }

    /// <summary>
    /// Spawns fx at trans, unrotated when zeroRotation is set, and returns it; returns null when fx
    /// or trans is null. The caller keeps the instance, as DestroyBuildingState does until
    /// removeDecal.
    /// </summary>
    public static GameObject playFXAndDie(GameObject fx, Transform trans, bool zeroRotation = false)
    {

        if (fx != null && trans != null)
        {
            float lifeTime = 0;
            GameObject fxInst = (GameObject)Instantiate(fx, trans.position, (zeroRotation) ? Quaternion.identity : trans.rotation);
            ParticleSystem ps = fxInst.GetComponent<ParticleSystem>();
            if (ps != null)
            {
                lifeTime = ps.startLifetime;
                lifeTime += ps.duration;
            }
            ParticleSystem[] pss = fxInst.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem p in pss)
            {
                float curLt = p.duration + p.startLifetime;
                if (curLt > lifeTime)
                    lifeTime = curLt;
            }
            return fxInst;
        }

        return null;
    }
	
	/// <summary>
	/// True only for a non-null state that has a sound, an FX or clips configured.
	/// </summary>
	public static bool isAvail(StateFX stateFX) { 
		if (stateFX == null) 
			return false; 
		
		if (stateFX.isEmpty()) 
			return false; 
		
		return true; 
	}
}
