using UnityEngine;
using Random = UnityEngine.Random;
using UnityEngine.UI;

/// <summary>
/// Value paired with the Time.time of its last assignment, so readers can tell whether it was set
/// this frame.
/// </summary>
public struct OncePerFrameProperty<T>
{
    private T m_value;
    private float m_lastSetTime;

    public static implicit operator OncePerFrameProperty<T>(T newValue)
    {
        return new OncePerFrameProperty<T>{ value = newValue };
    }

    public bool isFresh
    {
        get
        {
            // Exact float comparison works because Time.time stays constant within one frame.
            return this.m_lastSetTime == Time.time;
        }
    }

    public T value
    {
        get
        {
            return this.m_value;
        }
        set
        {
            this.m_value = value;
            this.m_lastSetTime = Time.time;
        }
    }
}

///<summary> Sets the camera's FOV to with a horizontal FOV but adjust for the screen aspect

///ratio, as Unity does under the hood. This will effectively keep the horizontal FOV rather

///than keeping the vertical FOV</summary>

[ExecuteInEditMode]
public class CameraLerpedFov : MonoBehaviour
{

    [Range(1f, 120f)]
    public float m_horizontalFov = 60f;
    public CanvasScaler m_canvasScaler;
    private Camera m_camera;

    public bool lerped;

    void Update()
    {
        if (m_camera == null)
        {
            m_camera = GetComponent<Camera>();
        }
        else
        {
            if(m_canvasScaler != null)
            {
                var aspectRatio = (float)Screen.width / (float)Screen.height;
                var referenceAspectRatio = m_canvasScaler.referenceResolution.x / m_canvasScaler.referenceResolution.y;
                if (lerped)
                {
                    // With matchWidthOrHeight at 0 this equals the unlerped result; at 1 the
                    // screen aspect no longer has any effect.
                    m_camera.fieldOfView = m_horizontalFov * Mathf.Lerp(referenceAspectRatio / aspectRatio, 1f, m_canvasScaler.matchWidthOrHeight);
                }
                else
                {
                    // Unity's fieldOfView is vertical, so scaling by reference/current aspect
                    // holds the horizontal view: 16:9 reference on a 4:3 screen gives 60 × 1.778 /
                    // 1.333 = 80.
                    m_camera.fieldOfView = m_horizontalFov * referenceAspectRatio / aspectRatio;
                }
            }
        }
    }
}
