/*
 * Drives the camera from touch input every frame: three-finger drags pan it inside a world x/y
 * rectangle, and two-finger pinches move it along its view direction inside a z range. A rotation
 * path turns the camera in place around its own position. Each motion keeps a vector (pos, pan,
 * zoom) that is eased toward the new input while its gesture is active. When the gesture ends, the
 * vector decays toward zero so the motion glides to a stop, and the gesture flag clears once the
 * vector is near zero. The current touch count decides which gesture may stay active.
 */
using UnityEngine;

public class planetMapCamera : MonoBehaviour
{
    /// <summary>
    /// Bounds on the camera's world z position, not on a distance; zoom moves apply only strictly
    /// between them, and an out-of-range camera is put back 1 unit inside.
    /// </summary>
    public float minZoom;
    public float maxZoom;
    public float turnSpeed = 4.0f;
    public float panSpeed = 4.0f;
    public float zoomSpeed = 4.0f;
    /// <summary>
    /// Used as GameController.deltaTime * smoothSpeed in every Lerp; for example, a 0.016 frame
    /// time with speed 1 moves each vector about 1.6% of the way to its target per frame.
    /// </summary>
    public float smoothSpeed = 1.0f;
    /// <summary>
    /// World x/y rectangle for panning; the strict inside test below needs min &lt; max on both
    /// axes.
    /// </summary>
    public Vector2 minCameraPos = new Vector2(0, 0);
    public Vector2 maxCameraPos = new Vector2(0, 0);

    /// <summary>
    /// Written only by touchMove and read by the mouse rotation path.
    /// </summary>
    Vector3 mouseOrigin;
    bool isPanning;
    bool isRotating;
    bool isZooming;

    /// <summary>
    /// These vectors carry motion between frames; preZoom and prePan hold last frame's value as the
    /// start of the next Lerp.
    /// </summary>
    Vector3 pos;
    Vector3 zoom;
    Vector3 pan;

    Vector3 preZoom;
    Vector3 prePan;



    private void Update()
    {
        if (Input.GetMouseButtonDown(0) || touchPan() != Vector3.zero)
        {
            isPanning = true;
        }
        if (Input.GetMouseButtonDown(1) || touchZoom() != Vector3.zero)
        {
            isZooming = true;
        }

        // Runs after the flags are set above: one touch keeps only rotation, two keep only zoom,
        // and three keep only pan; zero or more than three clear all three flags.
        if (Input.touchCount == 0 || Input.touchCount > 3)
        {
            isRotating = false;
            isPanning = false;
            isZooming = false;
        }
        if (Input.touchCount == 1)
        {
            isPanning = false;
            isZooming = false;
        }
        if (Input.touchCount == 2)
        {
            isRotating = false;
            isPanning = false;
        }
        if (Input.touchCount == 3)
        {
            isRotating = false;
            isZooming = false;
        }

        if (isRotating == true)
        {
            if (Input.touchCount == 1)
            {
                Vector2 touchDelta = Input.GetTouch(0).deltaPosition;
                // Scales the finger delta down, so a (10, 0) pixel drag becomes (1.2, 0) before
                // easing.
                touchDelta  = touchDelta * 0.12f;
                pos = Vector3.Lerp(pos, touchDelta, GameController.deltaTime * smoothSpeed);
            }
            else
            {
                pos = Camera.main.ScreenToViewportPoint(Input.mousePosition - mouseOrigin);
            }
            // Pitches about local right, then yaws about world up, both around the camera's own
            // position; turnSpeed scales the degrees.
            transform.RotateAround(transform.position, -transform.right, -pos.y * turnSpeed);
            transform.RotateAround(transform.position, -Vector3.up, pos.x * turnSpeed);
        }
        else
        {
            // Coasting rotation decays toward zero and stops once it is within 0.01 of the origin.
            pos = Vector3.Lerp(pos, new Vector3(0, 0, 0), GameController.deltaTime * smoothSpeed);
            float pos_distance = Vector3.Distance(pos, new Vector3(0, 0, 0));
            if (pos_distance < 0.01f)
            {
                isRotating = false;
            }
            else
            {
                transform.RotateAround(transform.position, -transform.right, -pos.y * turnSpeed);
                transform.RotateAround(transform.position, -Vector3.up, pos.x * turnSpeed);
            }
        }

        if (isPanning == true)
        {
            pan = Vector3.Lerp(prePan, touchPan(), GameController.deltaTime * smoothSpeed);

            Vector3 translate = Vector3.zero;
            // Strict test, so a camera exactly on an edge gets no free pan this frame.
            if (minCameraPos.x < transform.position.x && maxCameraPos.x > transform.position.x 
                && minCameraPos.y < transform.position.y && maxCameraPos.y > transform.position.y)
            {
                translate = new Vector3(pan.x * panSpeed, pan.y * panSpeed, 0);
            }
            // Past a bound, the overshoot times 1.01 is used so Translate(-translate) lands just
            // inside: x = -2 with min 0 gives -2.02, which moves the camera to 0.02. That axis of
            // pan is zeroed and the gesture ends.
            if (minCameraPos.x > transform.position.x)
            {
                translate = new Vector3((transform.position.x - minCameraPos.x) * 1.01f, pan.y * panSpeed, 0);
                pan = new Vector3(0, pan.y,pan.z);
                isPanning = false;
            }
            if (maxCameraPos.x < transform.position.x)
            {
                translate = new Vector3((transform.position.x - maxCameraPos.x) * 1.01f, pan.y * panSpeed, 0);
                pan = new Vector3(0, pan.y, pan.z);
                isPanning = false;
            }

            if (minCameraPos.y > transform.position.y)
            {
                translate = new Vector3(pan.x * panSpeed, (transform.position.y - minCameraPos.y) * 1.01f, 0);
                pan = new Vector3(pan.x, 0, pan.z);
                isPanning = false;
            }
            if (maxCameraPos.y < transform.position.y)
            {
                translate = new Vector3(pan.x * panSpeed, (transform.position.y - maxCameraPos.y) * 1.01f, 0);
                pan = new Vector3(pan.x, 0, pan.z);
                isPanning = false;
            }

            // Negated and applied in local space, so a positive pan moves the camera along its
            // local -x/-y.
            transform.Translate(-translate, Space.Self);
            prePan = pan;
        }
        else
        {
            // No inside test while coasting; the remaining pan still moves the camera, with the
            // same edge corrections.
            pan = Vector3.Lerp(pan, Vector3.zero, GameController.deltaTime * smoothSpeed);
            

            Vector3 translate = new Vector3(pan.x * panSpeed, pan.y * panSpeed, 0);
            if (minCameraPos.x > transform.position.x)
            {
                translate = new Vector3((transform.position.x - minCameraPos.x) * 1.01f, pan.y * panSpeed, 0);
                pan = new Vector3(0, pan.y, pan.z);
            }
            if (maxCameraPos.x < transform.position.x)
            {
                translate = new Vector3((transform.position.x - maxCameraPos.x) * 1.01f, pan.y * panSpeed, 0);
                pan = new Vector3(0, pan.y, pan.z);
            }

            if (minCameraPos.y > transform.position.y)
            {
                translate = new Vector3(pan.x * panSpeed, (transform.position.y - minCameraPos.y) * 1.01f, 0);
                pan = new Vector3(pan.x, 0, pan.z);
            }
            if (maxCameraPos.y < transform.position.y)
            {
                translate = new Vector3(pan.x * panSpeed, (transform.position.y - maxCameraPos.y) * 1.01f, 0);
                pan = new Vector3(pan.x, 0, pan.z);
            }
            transform.Translate(-translate, Space.Self);
            

            prePan = pan;
            float pan_distance = Vector3.Distance(pan, new Vector3(0, 0, 0));

            // Coasting pan ends below 0.001.
            if (pan_distance < 0.001f)
            {
                isPanning = false;
            }
        }

        if (isZooming == true)
        {
            zoom = touchZoom();
            zoom = Vector3.Lerp(preZoom, zoom, GameController.deltaTime * smoothSpeed);
            // Only the y part of zoom is used; the camera moves along its forward axis in world
            // space.
            Vector3 translate = zoom.y * zoomSpeed * transform.forward;
            // The z bound is checked before moving, so once outside, pinching has no effect until
            // the coasting branch puts the camera back.
            if (minZoom < transform.position.z && maxZoom > transform.position.z)
            {
                transform.Translate(translate, Space.World);
            }
            preZoom = zoom;
        }
        else
        {
            zoom = Vector3.Lerp(zoom, Vector3.zero, GameController.deltaTime * smoothSpeed);
            Vector3 translate = zoom.y * zoomSpeed * transform.forward;

            // Snaps 1 unit inside whichever z bound was crossed.
            if (minZoom > transform.position.z)
            {
                transform.position = new Vector3(transform.position.x , transform.position.y, minZoom + 1.0f);
            }
            if (maxZoom < transform.position.z)
            {
                transform.position = new Vector3(transform.position.x, transform.position.y, maxZoom - 1.0f);
            }

            transform.Translate(translate, Space.World);

            preZoom = zoom;
            float zoom_distance = Vector3.Distance(zoom, new Vector3(0, 0, 0));

            if (zoom_distance < 0.001f)
            {
                isZooming = false;
            }
        }


    }

    /// <summary>
    /// Records a single stationary finger's position as mouseOrigin and reports whether it did so.
    /// </summary>
    private bool touchMove()
    {
        if (Input.touchCount == 1)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Stationary)
            {
                mouseOrigin = Input.GetTouch(0).position;
                return true;
            }
        }
        return false;
    }
    private Vector3 touchPan()
    {

        if (Input.touchCount == 3)
        {
            Vector2 touchDelta1 = Input.GetTouch(0).deltaPosition;
            Vector2 touchDelta2 = Input.GetTouch(1).deltaPosition;
            Vector2 touchDelta3 = Input.GetTouch(2).deltaPosition;
            // Sum of the three deltas divided by 15, which is the average divided by 5: three
            // fingers each moving (15, 0) give (3, 0).
            Vector2 delta = (touchDelta1 + touchDelta2 + touchDelta3) / 15.0f;
            return delta;
        }
        return Vector3.zero;
    }

    private Vector3 touchZoom()
    {
        if (Input.touchCount == 2)
        {
            Touch touchZero = Input.GetTouch(0);
            Touch touchOne = Input.GetTouch(1);

            Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
            Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

            float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
            float touchDeltaMag = (touchZero.position - touchOne.position).magnitude;

            // Previous spacing minus current spacing; spreading the fingers from 100 to 110 gives
            // -10, which returns y = 20 and moves the camera forward.
            float deltaMagDiff = prevTouchDeltaMag - touchDeltaMag;
            return new Vector3(0, -deltaMagDiff * 2.0f, 0);
        }
        return Vector3.zero;
    }
}
