/*
 * Drives a pitched top-down playfield camera from one- and two-finger touch input. The camera's
 * logical state is a 2D ground position m_position plus m_curFOV. Each Update restores the cached
 * pose, turns finger positions into ground points through getWorldPoint, smooths them toward their
 * targets, converts the drag into a position change clamped by a polygon that blends with zoom,
 * and rebuilds the transform from pitch, distance and a -45 degree yaw around the origin. Start
 * calls reset, which must run before input is handled because it fills the limits, polygons,
 * aspect ratio and cached pose. Scripted moves go through playTransition, which Update advances
 * before reading input.
 */
using System;
using UnityEngine;

public class PlayfieldCameraController : BasicSingleton<PlayfieldCameraController>
{
    public static bool firstUse = true;

    /// <summary>
    /// These are the limits in use, copied by reset from either the attack set or the scan set;
    /// after that, only the polygons built from them are read.
    /// </summary>
    private Vector2 m_moveLimitMinU;
    private Vector2 m_moveLimitMaxU;
    private Vector2 m_moveLimitMinZoomU;
    private Vector2 m_moveLimitMaxZoomU;

    /// <summary>
    /// When false, Update returns right after advancing any transition, so scripted moves still
    /// play.
    /// </summary>
    private bool m_userControlEnabled = true;

    /// <summary>
    /// The plain pair bounds the ground position at m_maxFOV and the Zoom pair at m_minFOV; Update
    /// lerps between the two rectangles by how far m_curFOV has moved toward m_minFOV.
    /// </summary>
    [Header("Attack state props")]
    public Vector2 m_moveLimitMin = new Vector2(-100f, -100f);

    public Vector2 m_moveLimitMax = new Vector2(100f, 100f);
    public Vector2 m_moveLimitMinZoom = new Vector2(-200f, -200f);
    public Vector2 m_moveLimitMaxZoom = new Vector2(200f, 200f);

    public Vector2 m_startPosition = new Vector2(0f, 0f);
    public float m_startFOV = 10f;

    [Header("Scan state props")]
    public Vector2 m_moveLimitMinScan = new Vector2(0f, 0f);

    public Vector2 m_moveLimitMaxScan = new Vector2(0f, 0f);
    public Vector2 m_moveLimitMinZoomScan = new Vector2(0f, 0f);
    public Vector2 m_moveLimitMaxZoomScan = new Vector2(0f, 0f);

    public Vector2 m_startPositionScan = new Vector2(0f, 0f);
    public float m_startFOVScan = 10f;

    /// <summary>
    /// This is passed as the d term of Plane(normal, d) in reset, so with an upward normal the
    /// ground sits at y = -m_groundPlaneY.
    /// </summary>
    public float m_groundPlaneY;

    [Header("Common props")]
    public float m_pitchAngle = 45f;
    public float m_distanceFromGround = 100f;

    /// <summary>
    /// m_minFOV and m_maxFOV set the zoom range for the damping, speed and polygon blends, so they
    /// must differ. A pinch can push the FOV below m_minFOV, down to a floor of 1, and it springs
    /// back once all fingers lift.
    /// </summary>
    public float m_minFOV = 3f;
    public float m_maxFOV = 24f;

    /// <summary>
    /// This is the rate in degrees per second at which an over-pinched FOV returns to m_minFOV,
    /// scaled by GameController.deltaTime.
    /// </summary>
    public float FOV_DumpingSpeed = 3f;

    public float m_wheelSpeed = 2f;
    /// <summary>
    /// The fling multiplier is lerped by getSpeedMultiplier from Max at m_maxFOV to Min at
    /// m_minFOV.
    /// </summary>
    public float m_speedMultiplierMin = 10f;
    public float m_speedMultiplierMax = 14f;

    /// <summary>
    /// The release smoothing is lerped by getAccDamping from Min at m_maxFOV to Max at m_minFOV.
    /// </summary>
    public float m_accelerationDampingMin = 15f;
    public float m_accelerationDampingMax = 17f;

    /// <summary>
    /// This holds the ground point under the finger when the drag was last anchored; each frame's
    /// m_worldDelta is measured from it.
    /// </summary>
    private Vector2 m_worldStartPoint = new Vector2(0f, 0f);

    private Vector2 m_worldDelta = new Vector2(0f, 0f);
    public Vector2 m_accWorldDelta = new Vector2(0f, 0f);

    /// <summary>
    /// m_touchPos holds the smoothed screen positions that are turned into world points, and
    /// m_touchTargetPos the finger positions they chase. Index 0 is the panning finger and index 1
    /// the second pinch finger.
    /// </summary>
    private Vector2[] m_touchPos = new Vector2[2];
    private Vector2[] m_touchTargetPos = new Vector2[2];

    public bool m_isDragged;

    /// <summary>
    /// This is a running average of per-frame finger movement from calcAcceleration, added to the
    /// release target to give a fling.
    /// </summary>
    private Vector2 m_touchAcc = new Vector2(0f, 0f);

    /// <summary>
    /// This is the upper clamp for m_curSmooth: times 0.016 it gives 1.584, which Vector2.Lerp
    /// clamps to 1, so the touch snaps to its target.
    /// </summary>
    private readonly float kMinPossibleSmooth = 99f;

    private CamCtrlState m_ctrlState = CamCtrlState.None;

    /// <summary>
    /// This is the touch index (0 or 1) used as the panning finger during a pinch.
    /// </summary>
    private int m_primaryTouch;
    private float m_aspectRatio;

    /// <summary>
    /// Corners are stored as min, (max.x, min.y), max, (min.x, max.y); with the defaults that is
    /// (-100,-100), (100,-100), (100,100), (-100,100), so consecutive entries form the edges.
    /// m_polyColliderFinal holds their per-frame blend.
    /// </summary>
    Vector2[] m_polyCollider = new Vector2[4];
    Vector2[] m_polyColliderZoom = new Vector2[4];
    Vector2[] m_polyColliderFinal = new Vector2[4];

    public Camera m_camera;
    private Shaker m_shaker;
    private ScoutPostFX m_scoutFX;

    private Quaternion m_camRot = new Quaternion();
    private Vector3 m_camPos = new Vector3();

    /// <summary>
    /// Multiplied by 0.016, this gives the per-frame lerp fraction that moves m_touchPos toward
    /// m_touchTargetPos.
    /// </summary>
    private float m_curSmooth;
    public float m_curFOV;
    /// <summary>
    /// This is the negated pinch-angle term captured on the first two-finger frame, so the zoom is
    /// measured against the initial finger spread.
    /// </summary>
    private float m_touchFOV;

    private Plane m_groundPlane;

    /// <summary>
    /// This is the ground position before the rig's -45 degree yaw; y maps to world z when the
    /// transform is rebuilt.
    /// </summary>
    public Vector2 m_position = new Vector2(0f, 0f);

    public float m_moveTreshold = 4f;
    public static bool m_doReloadHomeBasePosition = false;

    public bool userControlEnabled
    {
        get { return m_userControlEnabled; }
        set { m_userControlEnabled = value; }
    }

    public Vector2 worldDelta
    {
        get { return m_accWorldDelta; }
    }

    public Shaker shaker
    {
        get
        {
            if (m_shaker == null)
            {
                m_shaker = GetComponent<Shaker>();
            }
            return m_shaker;
        }
    }

    /// <summary>
    /// Re-arms the tutorial fade-in, so the next Awake in tutorial mode blacks out the screen and
    /// fades again.
    /// </summary>
    public static void onRestart()
    {
        firstUse = true;
    }

    /// <summary>
    /// The ground plane starts at y = 0 until reset rebuilds it from m_groundPlaneY. On the first
    /// use in tutorial mode, the screen is set fully faded and playFirstFade runs one second later
    /// through Invoke, which finds the method by its name string.
    /// </summary>
    public override void Awake()
    {
        base.Awake();


        m_groundPlane = new Plane(new Vector3(0f, 1f, 0f), 0f);

        if (Singleton<StoryController>.instance.isInTutorialMode() && firstUse)
        {
            PrefabSingleton<ScreenFader>.instance.setFade(1f);
            Invoke("playFirstFade", 1f);
        }
    }

    /// <summary>
    /// The fade plays only on that named terrain, but firstUse is cleared either way, so the
    /// fade-in is not armed again until onRestart.
    /// </summary>
    private void playFirstFade()
    {
        if (BasicSingleton<Playfield>.instance.m_curTerName == "PlayfieldPrefabAsteroid_npc_1_tutorial")
        {
            PrefabSingleton<ScreenFader>.instance.playFade(true, 2f, null);
        }


        firstUse = false;
    }

    private void Start()
    {
        reset();
    }

    /// <summary>
    /// Each time the component is enabled, the scout post effect is matched to the player mode;
    /// this needs the player controller singleton to exist.
    /// </summary>
    private void OnEnable()
    {
        setScoutFXActive(BasicSingleton<PlayfieldPlayerController>.instance.mode ==
                         PlayfieldPlayerController.Mode.Scout);
    }


    /// <summary>
    /// factor is 0 at m_maxFOV and 1 at m_minFOV. With the defaults (3..24) and FOV 10, factor =
    /// 14/21 ≈ 0.667, so the damping is 15 + 2*0.667 ≈ 16.33. Mathf.Lerp clamps, so an over-pinched
    /// FOV still yields at most 17.
    /// </summary>
    private float getAccDamping()
    {
        float factor = (m_maxFOV - m_curFOV)/(m_maxFOV - m_minFOV);
        float accDamping = Mathf.Lerp(m_accelerationDampingMin, m_accelerationDampingMax, factor);
        return accDamping;
    }

    /// <summary>
    /// This uses the same factor with the ends swapped: FOV 10 gives 14 + (10 - 14)*0.667 ≈ 11.33.
    /// </summary>
    private float getSpeedMultiplier()
    {
        float factor = (m_maxFOV - m_curFOV)/(m_maxFOV - m_minFOV);
        float accDamping = Mathf.Lerp(m_speedMultiplierMax, m_speedMultiplierMin, factor);
        return accDamping;
    }

    /// <summary>
    /// Rebuilds everything from the serialized settings: it picks the attack or scan limits and
    /// start pose, builds both polygons, caches the components and aspect ratio, and places the
    /// transform. Update restores m_camPos and m_camRot every frame, so they are stored at the end
    /// to keep the new pose.
    /// </summary>
    public void reset()
    {
        //Regular mode
        var scanState = (BasicSingleton<PlayfieldPlayerController>.instance.isPeeking() &&
                         (m_moveLimitMinScan != Vector2.zero || m_moveLimitMaxScan != Vector2.zero));
        // scanState needs peeking plus at least one non-zero scan corner, so leaving both scan
        // corners at zero keeps the attack limits even while peeking.
        if (!scanState)
        {
            m_moveLimitMinU = m_moveLimitMin;
            m_moveLimitMaxU = m_moveLimitMax;
            m_moveLimitMinZoomU = m_moveLimitMinZoom;
            m_moveLimitMaxZoomU = m_moveLimitMaxZoom;

            m_position = m_startPosition;
            m_curFOV = m_startFOV;
        }
        else
        {
            m_moveLimitMinU = m_moveLimitMinScan;
            m_moveLimitMaxU = m_moveLimitMaxScan;
            m_moveLimitMinZoomU = m_moveLimitMinScan;
            m_moveLimitMaxZoomU = m_moveLimitMaxScan;

            m_position = m_startPositionScan;
            m_curFOV = m_startFOVScan;
        }

        m_polyCollider[0] = m_moveLimitMinU;
        m_polyCollider[1].x = m_moveLimitMaxU.x;
        m_polyCollider[1].y = m_moveLimitMinU.y;
        m_polyCollider[2] = m_moveLimitMaxU;
        m_polyCollider[3].x = m_moveLimitMinU.x;
        m_polyCollider[3].y = m_moveLimitMaxU.y;

        m_polyColliderZoom[0] = m_moveLimitMinZoomU;
        m_polyColliderZoom[1].x = m_moveLimitMaxZoomU.x;
        m_polyColliderZoom[1].y = m_moveLimitMinZoomU.y;
        m_polyColliderZoom[2] = m_moveLimitMaxZoomU;
        m_polyColliderZoom[3].x = m_moveLimitMinZoomU.x;
        m_polyColliderZoom[3].y = m_moveLimitMaxZoomU.y;

        m_camera = GetComponent<Camera>();
        m_shaker = GetComponent<Shaker>();
        m_scoutFX = GetComponent<ScoutPostFX>();

        // Float division: 1920/1080 gives 1.78, and the pinch formula uses this value.
        m_aspectRatio = (float)Screen.width/Screen.height;

        m_groundPlane = new Plane(new Vector3(0f, 1f, 0f), m_groundPlaneY);

        // Aligning the targets with the smoothed positions keeps the first frame after reset from
        // producing a drag.
        m_touchTargetPos[0] = m_touchPos[0];
        m_touchTargetPos[1] = m_touchPos[1];
        m_curSmooth = getAccDamping();

        transform.eulerAngles = new Vector3(m_pitchAngle, 0, 0);

        Vector3 worldOffset = Quaternion.AngleAxis(m_pitchAngle, Vector3.up)*Vector3.forward*m_distanceFromGround;
        worldOffset.x += m_position.x;
        worldOffset.z += m_position.y;

        transform.position = new Vector3(0, worldOffset.x, -worldOffset.z);
        m_camera.fieldOfView = m_curFOV;
        // This yaws the whole rig -45 degrees about the world origin, turning both its position
        // and its facing.
        transform.RotateAround(Vector3.zero, Vector3.up, -45f);

        // The screen corner (0,0) seeds the drag origin until the first touch replaces it.
        m_worldStartPoint = getWorldPoint(new Vector2(0f, 0f));

        m_camRot = transform.rotation;
        m_camPos = transform.position;

        m_doReloadHomeBasePosition = false;
    }

    protected virtual void OnDisable()
    {
    }


    /// <summary>
    /// Order matters here. The transition advances before the user-control check, and the cached
    /// pose is restored before input so last frame's shake is dropped.
    /// </summary>
    private void Update()
    {
        if (m_isTransitionPlaying)
        {
            updateTransition();
        }

        if (!m_userControlEnabled)
        {
            return;
        }

        Camera cam = getCamera();

        transform.rotation = m_camRot;
        transform.position = m_camPos;

        int touchCount = Input.touchCount;
        bool mousePressed = Input.GetMouseButtonDown(0);
        bool mouseReleased = Input.GetMouseButtonUp(0);
        bool mouseHolded = Input.GetMouseButton(0);

        PlayfieldPlayerController playerController = BasicSingleton<PlayfieldPlayerController>.instance;
        // All camera input is skipped while the editor moves a selected building.
        if (BasicSingleton<PlayfieldPlayerController>.instance.mode == PlayfieldPlayerController.Mode.Editor &&
            playerController != null && playerController.movingSelectedBuilding)
        {
            return;
        }

        // Input over the GUI is discarded, except while the story screen or the tutorial name
        // dialog is active.
        if (InputManager.guiInUse && !GUIController.instance.isActive(ScreenType.story) &&
            !GUIController.instance.isActive(ScreenType.tutorialNameInputDialog))
        {
            mousePressed = mouseReleased = mouseHolded = false;
            touchCount = 0;
        }

        // The delta is cleared every frame and stays zero unless the primary touch is more than 2
        // pixels from its target.
        m_worldDelta.Set(0f, 0f);

        if (touchCount == 1)
        {
            Touch touch = Input.GetTouch(0);

            // A new touch, or arriving from another state such as lifting one finger of a pinch,
            // re-anchors the drag. Maximum smoothing makes the position follow without lag.
            if ((touch.phase == TouchPhase.Began) || (m_ctrlState != CamCtrlState.SingleTouched))
            {
                m_touchTargetPos[0] = m_touchPos[0] = touch.position;
                m_worldStartPoint = getWorldPoint(touch.position);
                m_curSmooth = kMinPossibleSmooth;
            }
            else if (touch.phase == TouchPhase.Ended)
            {
                // On release the target overshoots by the averaged velocity times
                // getSpeedMultiplier: m_touchAcc (8,0) at 11.33 puts it about 91 pixels ahead,
                // reached with the slower release damping.
                m_touchTargetPos[0] = touch.position + m_touchAcc*getSpeedMultiplier();
                m_curSmooth = getAccDamping();
                m_touchAcc.Set(0f, 0f);
            }
            else
            {
                Vector2 delta = touch.position - m_touchTargetPos[0];
                calcAcceleration(delta);
                // Smoothing scales with finger speed: a 10-pixel move gives 20, and the clamp to
                // 12..99 keeps slow drags eased and fast ones tight.
                m_curSmooth = (m_touchTargetPos[0] - touch.position).magnitude*2f;
                m_curSmooth = Mathf.Clamp(m_curSmooth, 12f, kMinPossibleSmooth);
                m_touchTargetPos[0] = touch.position;
            }

            m_ctrlState = CamCtrlState.SingleTouched;
        }
        else if (touchCount == 2)
        {
            m_curSmooth = kMinPossibleSmooth;

            Touch pTouch = Input.GetTouch(m_primaryTouch);
            Touch sTouch = Input.GetTouch(m_primaryTouch == 0 ? 1 : 0);

            if (pTouch.phase == TouchPhase.Ended)
            {
                // Once swapped, the next two-finger frame reads the other finger as primary.
                m_primaryTouch = m_primaryTouch == 0 ? 1 : 0;
            }

            // Targets move only when a finger shifts more than about 2.8 pixels (squared distance
            // 8), which filters jitter.
            if ((m_touchTargetPos[0] - pTouch.position).SqrMagnitude() > 8)
            {
                m_touchTargetPos[0] = pTouch.position;
            }
            if ((m_touchTargetPos[1] - sTouch.position).SqrMagnitude() > 8)
            {
                m_touchTargetPos[1] = sTouch.position;
            }

            // On the first pinch frame the smoothed positions snap and the drag restarts from the
            // primary finger; m_ctrlState becomes DoubleTouched only after the FOV baseline below
            // is taken.
            if (m_ctrlState != CamCtrlState.DoubleTouched)
            {
                m_touchPos[0] = m_touchTargetPos[0];
                m_touchPos[1] = m_touchTargetPos[1];
                m_worldStartPoint = getWorldPoint(m_touchPos[0]);
            }
        }
        else
        {
            // Zero touches, or three or more, end any drag and reset the primary finger.
            m_isDragged = false;
            m_primaryTouch = 0;
            m_ctrlState = CamCtrlState.None;
        }

        const float kMaxLerp = 0.016f;
        // The fraction is applied once per Update: m_curSmooth 12 moves 0.192 of the remaining
        // distance, and 62.5 or more reaches 1 and snaps.
        float lerpValue = kMaxLerp*m_curSmooth;

        // Within 2 pixels the position snaps and m_worldDelta stays zero, so panning stops.
        if ((m_touchPos[0] - m_touchTargetPos[0]).SqrMagnitude() > 4)
        {
            m_touchPos[0] = Vector2.Lerp(m_touchPos[0], m_touchTargetPos[0], lerpValue);
            m_worldDelta = getWorldPoint(m_touchPos[0]) - m_worldStartPoint;
        }
        else
        {
            m_touchPos[0] = m_touchTargetPos[0];
        }

        if (touchCount == 2)
        {
            if ((m_touchPos[1] - m_touchTargetPos[1]).SqrMagnitude() > 8)
            {
                m_touchPos[1] = Vector2.Lerp(m_touchPos[1], m_touchTargetPos[1], lerpValue);
            }
            else
            {
                m_touchPos[1] = m_touchTargetPos[1];
            }

            Vector3 pPoint = getWorldPoint3(m_touchPos[0]);
            Vector3 sPoint = getWorldPoint3(m_touchPos[1]);
            Vector3 midPoint = pPoint + 0.5f*(sPoint - pPoint);
            Vector3 curTransform = transform.position;
            curTransform.x = midPoint.x;

            // pDist is the world distance between the fingers and camDist the camera's distance to
            // their midpoint. 2*atan(0.5*pDist/(camDist*aspect)) in degrees is the angle the pair
            // spans: pDist 20, camDist 100 and aspect 1.78 give about 6.4.
            float pDist = (sPoint - pPoint).magnitude;
            float camDist = (transform.position - midPoint).magnitude;

            if (m_ctrlState != CamCtrlState.DoubleTouched)
            {
                float predFov = m_curFOV -
                                2f*Mathf.Rad2Deg*Mathf.Atan(0.5f*pDist/(camDist*m_aspectRatio));
                m_touchFOV = predFov - m_curFOV;
                m_ctrlState = CamCtrlState.DoubleTouched;
            }
            else
            {
                // With A as the current angle term and A0 the one captured at the start, each
                // frame changes the FOV by A0 - A, so spreading the fingers past their start keeps
                // narrowing the view while they are held apart.
                m_curFOV -= 2f*Mathf.Rad2Deg*Mathf.Atan(0.5f*pDist/(camDist*m_aspectRatio));
                m_curFOV -= m_touchFOV;

                // The floor is 1. Below m_minFOV the overshoot is halved each frame for a
                // rubber-band feel: with min 3, FOV 2 becomes 2.5.
                if (m_curFOV < 1f)
                    m_curFOV = 1f;

                if (m_curFOV < m_minFOV)
                {
                    var fadeVal = m_minFOV - m_curFOV;
                    fadeVal /= 2f;
                    m_curFOV = m_minFOV - fadeVal;
                    cam.fieldOfView = m_curFOV;
                }
                m_curFOV = Mathf.Min(m_curFOV, m_maxFOV);

                // Panning follows the primary finger's world point, so a pinch can pan and zoom
                // together.
                m_worldDelta = getWorldPoint(m_touchPos[0]) - m_worldStartPoint;
            }
        }
        else
        {
            if (touchCount == 0)
            {
                m_moveLength = 0f;

                m_isDragged = false;

                // With no touches, an over-pinched FOV climbs back at FOV_DumpingSpeed per second
                // and stops exactly at m_minFOV.
                if (m_curFOV < m_minFOV)
                {
                    m_curFOV += FOV_DumpingSpeed*GameController.deltaTime;

                    if (m_curFOV > m_minFOV)
                    {
                        m_curFOV = m_minFOV;
                    }
                    cam.fieldOfView = m_curFOV;
                }
            }
        }

        // On the first frame whose squared world delta exceeds 1, the drag origin is only
        // re-anchored and the delta zeroed, so movement starts there without a jump.
        float dragQuadSqrLen = m_worldDelta.sqrMagnitude;

        if (dragQuadSqrLen > 1.0f && touchCount > 0)
        {
            if (!m_isDragged)
            {
                dragQuadSqrLen = 0f;
                m_worldDelta = Vector2.zero;
                m_worldStartPoint = getWorldPoint(m_touchPos[0]);
            }
            m_isDragged = true;
        }

        // The camera moves while dragging, or after release while a fling still yields more than
        // 0.1 units of delta.
        if ((dragQuadSqrLen > 0.005f && m_isDragged) || (touchCount <= 0 && m_worldDelta.magnitude > 0.1f))
        {
            // The delta is negated so the ground point stays under the finger, then turned 45
            // degrees by MathUtil.rotate to match the rig's yaw.
            Vector2 delta = -m_worldDelta;
            MathUtil.rotate(45f, ref delta);

            Vector2 newPosition = new Vector2();
            newPosition = m_position + delta;

            // This is the same zoom factor as the helpers: FOV 10 gives 0.667, moving each corner
            // two thirds of the way toward the Zoom rectangle, about ±167 with the default limits.
            float factor = (m_maxFOV - m_curFOV)/(m_maxFOV - m_minFOV);
            for (int i = 0; i < m_polyColliderFinal.Length; ++i)
            {
                m_polyColliderFinal[i] = Vector2.Lerp(m_polyCollider[i], m_polyColliderZoom[i], factor);
            }

            // The proposed move is limited against the blended polygon, and the applied delta is
            // recomputed from the result.
            newPosition = MathUtil.projectMotionOnPoly(m_polyColliderFinal, m_position, newPosition);

            delta.x = newPosition.x - m_position.x;
            delta.y = newPosition.y - m_position.y;

            m_position += delta;
        }
        transform.eulerAngles = new Vector3(m_pitchAngle, 0, 0);
        // The offset is (d·sin p, 0, d·cos p): pitch 45 and distance 100 place the camera 70.7 up
        // and 70.7 back from m_position, looking down at it.
        Vector3 cameraOffset = Quaternion.AngleAxis(m_pitchAngle, Vector3.up)*Vector3.forward*m_distanceFromGround;
        transform.position = new Vector3(m_position.x, cameraOffset.x, -cameraOffset.z + m_position.y);
        transform.RotateAround(Vector3.zero, Vector3.up, -45f);

        // The pose is cached before the shake is applied, so the next Update restores the unshaken
        // pose.
        m_camRot = transform.rotation;
        m_camPos = transform.position;

        if (m_shaker != null)
        {
            transform.Translate(m_shaker.shakedPosition);
            transform.Rotate(m_shaker.shakedRotation);
        }
    }

    /// <summary>
    /// The result equals old/4 + delta/2, weighting recent movement; a steady 10-pixel move settles
    /// near 6.67 per axis.
    /// </summary>
    private void calcAcceleration(Vector2 delta)
    {
        m_touchAcc = (m_touchAcc/2.0f + delta)/2.0f;
    }

    /// <summary>
    /// Returns the (x, z) of the ground hit, dropping the height.
    /// </summary>
    public Vector2 getWorldPoint(Vector2 screenPoint)
    {
        Vector3 worldPoint3 = getWorldPoint3(screenPoint);
        return new Vector2(worldPoint3.x, worldPoint3.z);
    }

    /// <summary>
    /// The screen point is clamped to the current resolution, and the camera FOV is set to m_curFOV
    /// as a side effect of every conversion, before the ray is cast onto the ground plane. A miss
    /// logs an error and returns the origin.
    /// </summary>
    public Vector3 getWorldPoint3(Vector2 screenPoint)
    {
        screenPoint.Set(Mathf.Clamp(screenPoint.x, 0f, Screen.currentResolution.width),
            Mathf.Clamp(screenPoint.y, 0f, Screen.currentResolution.height));
        Camera cam = getCamera();
        cam.fieldOfView = m_curFOV;
        Ray ray = cam.ScreenPointToRay(screenPoint);
        float dist;
        if (m_groundPlane.Raycast(ray, out dist))
        {
            return ray.GetPoint(dist);
        }
        else
        {
            Debug.LogError("Cant find ScreenRay hit!!!");
        }
        return new Vector3(0f, 0f, 0f);
    }

    public ScoutPostFX getScoutFx()
    {
        if (m_scoutFX != null)
        {
            return m_scoutFX;
        }
        m_scoutFX = GetComponent<ScoutPostFX>();
        return m_scoutFX;
    }

    /// <summary>
    /// Does nothing when the object has no ScoutPostFX.
    /// </summary>
    public void setScoutFXActive(bool active)
    {
        ScoutPostFX fx = getScoutFx();
        if (fx != null)
        {
            fx.setActive(active);
        }
    }


    /// <summary>
    /// Draws Scene-view debug lines at height 6 along the unzoomed polygon, white when the camera's
    /// x,z lies inside it and red otherwise.
    /// </summary>
    void OnGUI()
    {
        for (var i = 0; i < m_polyCollider.Length; i++)
        {
            Debug.DrawLine(new Vector3(m_polyCollider[i].x, 6f, m_polyCollider[i].y),
                new Vector3(m_polyCollider[(i + 1)%m_polyCollider.Length].x, 6f,
                    m_polyCollider[(i + 1)%m_polyCollider.Length].y),
                MathUtil.isPointInPoly(m_polyCollider, new Vector2(transform.position.x, transform.position.z))
                    ? Color.white
                    : Color.red);
        }
    }

    /// <summary>
    /// Places the camera over pos with the same pitch and yaw build as Update and re-anchors the
    /// touch state. In tutorial mode, pos also becomes the start position used by reset.
    /// </summary>
    public void setPos(Vector2 pos)
    {
        if (Singleton<StoryController>.instance.isInTutorialMode())
        {
            m_startPosition = pos;
        }
        m_position = pos;
        transform.eulerAngles = new Vector3(m_pitchAngle, 0, 0);
        Vector3 cameraOffset = Quaternion.AngleAxis(m_pitchAngle, Vector3.up)*Vector3.forward*m_distanceFromGround;
        transform.position = new Vector3(m_position.x, cameraOffset.x, -cameraOffset.z + m_position.y);
        transform.RotateAround(Vector3.zero, Vector3.up, -45f);

        m_camPos = transform.position;
        m_touchPos[0] = m_touchTargetPos[0] = m_camPos;
        m_worldStartPoint = getWorldPoint(m_touchPos[0]);
    }

    /// <summary>
    /// Derives the controller state from the camera's current transform: the forward ray's hit on y
    /// = 0 is turned 45 degrees into m_position, the ray length becomes m_distanceFromGround, and
    /// the pitch comes from MathUtil.Vector3ToEuler. If the ray misses, only m_curFOV has changed.
    /// </summary>
    public void setWorldPosition()
    {
        Vector3 pos = getCamera().transform.position;
        m_curFOV = getCamera().fieldOfView;

        Plane planeY = new Plane(Vector3.up, 0);
        float enter = 0f;

        Vector3 forward = getCamera().transform.forward;

        Ray ray = new Ray(pos, forward);

        if (!planeY.Raycast(ray, out enter))
        {
            return;
        }

        Vector3 underCamera = pos + enter*forward;
        underCamera = Quaternion.AngleAxis(45f, Vector3.up)*underCamera;

        m_position.x = underCamera.x;
        m_position.y = underCamera.z;

        m_distanceFromGround = enter;
        m_camPos = pos;
        m_camRot = transform.rotation;
        m_touchPos[0] = m_touchTargetPos[0] = m_camPos;
        m_worldStartPoint = getWorldPoint(m_touchPos[0]);

        float xAngle = 0f;
        float yAngle = 0f;

        MathUtil.Vector3ToEuler(forward, ref yAngle, ref xAngle);

        m_pitchAngle = -yAngle*Mathf.Rad2Deg;
    }

    /// <summary>
    /// Keeps the camera and m_curFOV in step.
    /// </summary>
    public void setFov(float fov)
    {
        getCamera().fieldOfView = fov;
        m_curFOV = fov;
    }

    /// <summary>
    /// Adopts the transform's current position as the cached pose and re-anchors the touch state.
    /// </summary>
    public void resetFromTransform()
    {
        m_touchPos[0] = m_touchTargetPos[0] = m_camPos = transform.position;
        m_worldStartPoint = getWorldPoint(m_touchPos[0]);

        Vector3 cameraOffset = Quaternion.AngleAxis(-m_pitchAngle, Vector3.up)*Vector3.forward*m_distanceFromGround;

        Vector3 worldPosition = new Vector3(m_position.x, cameraOffset.x, cameraOffset.z + m_position.y);
        worldPosition = Quaternion.AngleAxis(-45f, Vector3.up)*worldPosition;
    }

    public Camera getCamera()
    {
        if (m_camera == null)
        {
            m_camera = GetComponent<Camera>();
        }
        return m_camera;
    }

    /// <summary>
    /// This is the touch mode of the previous Update; comparing against it detects the first frame
    /// of a drag or pinch.
    /// </summary>
    private enum CamCtrlState
    {
        None,
        SingleTouched,
        DoubleTouched,
        MouseWheeling,
        MousePressing
    };

    #region transitions

    /// <summary>
    /// While true, updateTransition runs at the start of each Update.
    /// </summary>
    private bool m_isTransitionPlaying = false;

    public bool isTransitionPlaying
    {
        get { return m_isTransitionPlaying; }
    }

    private float m_moveLength;

    private Vector2 m_transPosFrom = new Vector3();
    private Vector2 m_transPosTo = new Vector3();

    private float m_transZoomFrom;
    private float m_transZoomTo;

    private float m_transTime;
    private float m_transDelta;

    private bool m_useFade;

    private Action m_onTransFinishedCallBack;

    /// <summary>
    /// Jumps to the widest FOV over the current mode's start position, then animates for one
    /// second, with a fade, to that mode's start FOV.
    /// </summary>
    public void playZoomIn(Action onFinished = null)
    {
        setFov(m_maxFOV);
        if (BasicSingleton<PlayfieldPlayerController>.instance.isPeeking())
        {
            setPos(m_startPositionScan);
            playTransition(m_startPositionScan, m_startFOVScan, 1f, useFade: true,
                onFinished: onFinished);
        }
        else
        {
            setPos(m_startPosition);
            playTransition(m_startPosition, m_startFOV, 1f, useFade: true, onFinished: onFinished);
        }
    }

    public void playZoomOut()
    {
    }

    private bool m_zoomAnimPlayed;

    /// <summary>
    /// Stores the start and target position and FOV and arms the transition; the start FOV is the
    /// camera's actual fieldOfView. Calling again replaces the running transition and its callback,
    /// and a time of 0 or less finishes on the first Update.
    /// </summary>
    public void playTransition(Vector2 targetPos, float targetZoom, float time, bool useFade = false,
        Action onFinished = null)
    {
        m_onTransFinishedCallBack = onFinished;
        m_useFade = useFade;
        m_transPosFrom = m_position;
        m_transPosTo = targetPos;
        m_transZoomFrom = getCamera().fieldOfView;
        m_transZoomTo = targetZoom;
        m_transTime = time;
        m_isTransitionPlaying = true;
        m_transDelta = 0f;
    }

    private void updateTransition()
    {
        // Progress is elapsed/total eased by MathUtil.circLerp. It is sampled before
        // Time.deltaTime is added, so the last frame goes to stopTransAnim, which snaps to the
        // exact targets.
        float trans = m_transDelta/m_transTime;

        trans = MathUtil.circLerp(trans);

        float zoom = Mathf.Lerp(m_transZoomFrom, m_transZoomTo, trans);
        Vector3 pos = Vector2.Lerp(m_transPosFrom, m_transPosTo, trans);

        m_transDelta += Time.deltaTime;

        if (m_transDelta >= m_transTime)
        {
            stopTransAnim();
            return;
        }

        setFov(zoom);
        m_curFOV = zoom;
        setPos(pos);
        // setWorldPosition reads the pose back from the transform that setPos just built.
        setWorldPosition();

        if (m_useFade && m_transZoomTo != m_transZoomFrom)
        {
            // With playZoomIn's defaults the FOV shrinks from 24 to 10, so the fader gets 1 minus
            // the elapsed seconds, going from 1 toward 0 over the one-second run.
            PrefabSingleton<ScreenFader>.instance.setFade(m_transZoomTo > m_transZoomFrom ? trans : 1f - m_transDelta);
        }
    }

    private void stopTransAnim()
    {
        setFov(m_transZoomTo);
        m_curFOV = m_transZoomTo;
        setPos(m_transPosTo);

        // The flag is cleared before the callback runs, so the callback can start a new
        // transition.
        m_isTransitionPlaying = false;

        if (m_useFade)
        {
            // The fader ends at 0 after a zoom in (FOV shrinking) and at 1 after a zoom out.
            PrefabSingleton<ScreenFader>.instance.setFade(m_transZoomTo < m_transZoomFrom ? 0f : 1f);
        }

        if (m_onTransFinishedCallBack != null)
            m_onTransFinishedCallBack();
    }

    #endregion
}
