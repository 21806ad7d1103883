using System;
using UnityEngine;
using TouchInput;

/// <summary>
/// Hands the touch library's finger events on to the game: m_onFingerTapCB, m_onFingerDragCB and
/// m_onFingerUpCB get every tap, drag step and lift. guiInUse tells that a finger down now started
/// over the GUI; scalingFactor is screen pixels per reference pixel (of a 720 pixel high screen).
/// </summary>
public class InputManager : BasicSingleton<InputManager>
{
    public static Action<FingerInput> m_onFingerTapCB;
    public static Action<FingerInput> m_onFingerDragCB;
    public static Action<FingerInput> m_onFingerUpCB;

    public static bool guiInUse;

    public static float scalingFactor
    {
        get { return FingerTracker.scalingFactor; }
    }

    public float m_referenceScreenHeight = 720f;

    public override void Awake()
    {
        base.Awake();
        FingerTracker.scalingFactor = Mathf.Max(1f, Mathf.Min(Screen.width, Screen.height)) / m_referenceScreenHeight;
    }

    void OnEnable()
    {
        FingerTracker.onFingerTap += onTap;
        FingerTracker.onFingerDrag += onDrag;
        FingerTracker.onFingerUp += onUp;
    }

    void OnDisable()
    {
        FingerTracker.onFingerTap -= onTap;
        FingerTracker.onFingerDrag -= onDrag;
        FingerTracker.onFingerUp -= onUp;
    }

    void Update()
    {
        FingerTracker.Update();
        guiInUse = FingerTracker.fingers.Exists(f => f.IsOverGui);
    }

    /// <summary>
    /// Forgets the fingers down now, so a gesture begun elsewhere doesn't carry on here.
    /// </summary>
    public void reset()
    {
        FingerTracker.Reset();
        guiInUse = false;
    }

    void onTap(FingerInput finger)
    {
        if (m_onFingerTapCB != null)
            m_onFingerTapCB(finger);
    }

    void onDrag(FingerInput finger)
    {
        if (m_onFingerDragCB != null)
            m_onFingerDragCB(finger);
    }

    void onUp(FingerInput finger)
    {
        if (m_onFingerUpCB != null)
            m_onFingerUpCB(finger);
    }
}
