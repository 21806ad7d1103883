/*
 * Animates an object along a straight line from a source object to a target resource display, or
 * in reverse when flyDown is set, and reports the resource amount to the HUD when it lands. create
 * stores the endpoints and resource data, raises the HUD's delayed count and either starts or only
 * positions the object. Update then repositions it each frame from phase and calls finished once
 * phase reaches 1. finished lowers the HUD's delayed amount, flashes the target's Animator and
 * destroys the object. Camera-zoom scaling of an optional transform runs every frame, whether or
 * not the animation is running.
 */
using System;

using UnityEngine;

public class CollectResource : MonoBehaviour
{
    /// <summary>
    /// Animator float parameter id shared by all instances; create writes a random rotation speed
    /// multiplier to it.
    /// </summary>
    static public int rotationSpeedId = -1;

    [Tooltip("Animation starts from this position")]
    public GameObject source;
    [Tooltip("Animation ends at this position")]
    public GameObject targetResourceDisplay;

    [Tooltip("Animation length in seconds")]
    [Range(0, 5f)]
    public float duration = 1f;
    [Tooltip("Animation is active")]
    public bool running = false;
    [Tooltip("Animation track position")]
    [Range(0.0f, 1.0f)]
    public float phase = 0f;
    [Tooltip("Number of smoothstep calculations applied to the phase. Creates exponential acceleration feel.")]
    [Range(0, 10)]
    public int m_smoothStepCount = 0;

    [Range(0.001f, 10f)]
    public float m_minRotationSpeedMultiplier = 0.75f;
    [Range(0.001f, 10f)]
    public float m_maxRotationSpeedMultiplier = 1.5f;
    public Vector3 m_minPathRandomRotation = new Vector3(-10f, 0f, -10f);
    public Vector3 m_maxPathRandomRotation = new Vector3(10f, 0f, 10f);

    /// <summary>
    /// When true, the path is reversed: the object starts at the resource display and ends at the
    /// source.
    /// </summary>
    private bool flyDown = false;
    private Animator targetAnimator = null;

    public bool debugLooping = false;
    public bool m_fromScreenSpace = false;

    [Header("Camera distance")]
    public Transform m_camDistanceTransformTarget = null;
    public bool m_camDistanceCopyFromPopup = false;
    public float m_camDistanceToZoomMultiplier = 0f;
    public float m_camDistanceToZoomOffset = 1f;

    /// <summary>
    /// Recorded by create and handed back to ResourceHUDScreenController when the animation
    /// finishes.
    /// </summary>
    private eResourceType m_resourceType;
    private float m_amountOfThisElement;


    void Start()
    {
        setPosition();
    }

    void Update()
    {
        // Zoom scaling is applied before the running check, so it also updates while the animation
        // is paused.
        setZoomLevel();

        if (!running)
        {
            return;
        }

        // setPosition fails once either endpoint is null or destroyed, and the animation is then
        // ended through earlyFinish.
        if (!setPosition())
        {
            Debug.LogWarningFormat("CollectResource.setPosition() on {0} failed, destroying early.", name);
            earlyFinish();
            return;
        }

        if (phase >= 1f)
        {
            finished();
            return;
        }
    }

    /// <summary>
    /// Places the object at the eased phase point between the two endpoints and returns false,
    /// without moving anything, if either endpoint is missing.
    /// </summary>
    bool setPosition()
    {
        if (source == null || targetResourceDisplay == null)
        {
            Debug.LogWarning("CollectResource.source is " + (source ? source.name : "null") + ", targetResourceDisplay is " + (targetResourceDisplay ? targetResourceDisplay.name : "null"));
            return false;
        }

        float t = phase;
        // Each pass eases t toward a slower start while keeping 0 and 1 fixed. For example, t =
        // 0.5 gives SmoothStep(0, 2, 0.25) = 2 × 0.15625 = 0.3125, while t = 1 gives SmoothStep(0,
        // 2, 0.5) = 1.
        for (int i = 0; i < m_smoothStepCount; ++i)
        {
            t = Mathf.SmoothStep(0f, 2f, Mathf.Clamp01(t) / 2f);
        }

        Vector3 to = Vector3.zero;
        // With m_fromScreenSpace set, the source position is used unchanged; otherwise it is
        // projected to screen coordinates by the playfield camera.
        if (m_fromScreenSpace)
        {
            to = source.transform.position;
        }
        else
        {
            to = BasicSingleton<PlayfieldCameraController>.instance.m_camera.WorldToScreenPoint(source.transform.position);
        }

        if (flyDown)
        {
            transform.position = Vector3.Lerp(targetResourceDisplay.transform.position, to, t);
        }
        else
        {
            transform.position = Vector3.Lerp(to, targetResourceDisplay.transform.position, t);
        }

        transform.localScale = Vector3.one;
        return true;
    }

    /// <summary>
    /// Returns false only when source or target is null. The HUD delayed count is raised before
    /// that check, so it also rises on a false return.
    /// </summary>
    public bool create(GameObject source, GameObject targetResourceDisplay, eResourceType resourceType, float amountOfThisElement, bool autoStart = true, bool flyDown = false)
    {
        m_resourceType = resourceType;
        m_amountOfThisElement = amountOfThisElement;
        if (ResourceHUDScreenController.instance)
        {
            ResourceHUDScreenController.instance.increaseDelayedCount(m_resourceType);
        }

        if (source == null || targetResourceDisplay == null)
        {
            Debug.LogErrorFormat("CollectResource {2} wants to spawn resource, but source is {0}, target resource is {1}", source, targetResourceDisplay, name);
            return false;
        }

        this.source = source;
        this.targetResourceDisplay = targetResourceDisplay;
        this.flyDown = flyDown;

        var animator = GetComponent<Animator>();
        // The random rotation speed and the random path tilt within the min/max vectors are
        // applied only when this object has an Animator.
        if (animator)
        {
            animator.SetFloat(rotationSpeedId, UnityEngine.Random.Range(m_minRotationSpeedMultiplier, m_maxRotationSpeedMultiplier));
            transform.localEulerAngles = new Vector3(UnityEngine.Random.Range(m_minPathRandomRotation.x, m_maxPathRandomRotation.x), UnityEngine.Random.Range(m_minPathRandomRotation.y, m_maxPathRandomRotation.y), UnityEngine.Random.Range(m_minPathRandomRotation.z, m_maxPathRandomRotation.z));
        }

        // The Animator that receives the "Flash" trigger is looked up first below the display,
        // then above it.
        this.targetAnimator = targetResourceDisplay.GetComponentInChildren<Animator>();

        if (this.targetAnimator == null)
        {
            this.targetAnimator = targetResourceDisplay.GetComponentInParent<Animator>();
        }

        // reset positions the object at the current phase before run, so the first frame does not
        // start from the prefab's position.
        reset();

        if (autoStart)
        {
            run();
        }

        // Optionally takes the zoom multiplier and offset from the source's Killable popup
        // controller, so both scale with zoom in the same way.
        if (m_camDistanceCopyFromPopup)
        {
            var killable = source.GetComponent<Killable>();
            var popup = killable ? killable.m_popupController : null;

            if (popup)
            {
                setCameraDistances(popup.m_camDistanceToZoomMultiplier, popup.m_camDistanceToZoomOffset);
            }
        }

        return true;
    }

    public void reset()
    {
        running = false;

        setPosition();
    }

    public void run()
    {
        running = true;

        // In flyDown mode, the target flashes when the animation starts from phase 0; otherwise it
        // flashes in finished.
        if (phase == 0f && flyDown && this.targetAnimator != null)
        {
            this.targetAnimator.SetTrigger("Flash");
        }
    }

    public void pause()
    {
        running = false;
    }

    /// <summary>
    /// With debugLooping set, the animation restarts instead of ending; earlyFinish clears that
    /// flag so it always ends.
    /// </summary>
    public void finished()
    {
        if (debugLooping)
        {
            reset();
            run();
        }
        else
        {
            // The HUD amount is lowered only if the animation was still running, and pause runs
            // afterwards.
            if (running && ResourceHUDScreenController.instance)
            {
                ResourceHUDScreenController.instance.decreaseDelayedAmount(m_resourceType, m_amountOfThisElement);
            }

            pause();
            if (!flyDown && this.targetAnimator != null)
            {
                this.targetAnimator.SetTrigger("Flash");
            }
            Destroy(this.gameObject);
        }
    }

    public void earlyFinish()
    {
        debugLooping = false;
        finished();
    }

    public void setCameraDistances(float camDistanceToZoomMultiplier, float camDistanceToZoomOffset)
    {
        m_camDistanceToZoomMultiplier = camDistanceToZoomMultiplier;
        m_camDistanceToZoomOffset = camDistanceToZoomOffset;
    }

    /// <summary>
    /// Scales m_camDistanceTransformTarget so its world scale is a linear function of the camera
    /// FOV. For example, with FOV range 30 to 60 and current 45, the factor is 0.5, and with a
    /// multiplier of 2 and an offset of 1 the world scale is 2.
    /// </summary>
    void setZoomLevel()
    {
        if (m_camDistanceTransformTarget == null)
            return;

        var camDistanceMult = Mathf.InverseLerp(BasicSingleton<PlayfieldCameraController>.instance.m_minFOV, BasicSingleton<PlayfieldCameraController>.instance.m_maxFOV, BasicSingleton<PlayfieldCameraController>.instance.m_curFOV);

        var overallScale = (camDistanceMult * m_camDistanceToZoomMultiplier) + m_camDistanceToZoomOffset;

        // The local scale is set to one first, so lossyScale reads the parent's world scale alone.
        m_camDistanceTransformTarget.localScale = Vector3.one;
        var parentScale = m_camDistanceTransformTarget.lossyScale;
        var localScale = m_camDistanceTransformTarget.localScale;

        // Dividing by the parent scale makes the resulting world scale equal overallScale; a zero
        // x parent scale uses a tiny value instead.
        localScale.x = parentScale.x == 0.0f ? 0.000001f : overallScale / parentScale.x;
        localScale.y = parentScale.x == 0.0f ? 0.000001f : overallScale / parentScale.y;
        localScale.z = parentScale.x == 0.0f ? 0.000001f : overallScale / parentScale.z;
        m_camDistanceTransformTarget.localScale = localScale;
    }
}
