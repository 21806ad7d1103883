/*
 * Keeps a child audio listener placed relative to the playfield camera. Awake looks for the
 * controller first as the singleton, then on this object, then on the parent, and takes the first
 * child as the listener if none is assigned. Update then moves the child to the camera, pushes it
 * along its own forward axis by the controller's ground distance, and lifts it in world Y by a
 * linear function of the current field of view.
 */
using UnityEngine;

public class PlayfieldAudioListener : MonoBehaviour
{
    public PlayfieldCameraController playfieldCameraController;

    public Transform childAudioListener;
    public float fovToDistanceOffset;
    public float fovToDistanceMultiplier = 5.0f;

    private void Awake()
    {
        playfieldCameraController = BasicSingleton<PlayfieldCameraController>.instance;

        if (playfieldCameraController == null)
        {
            playfieldCameraController = GetComponent<PlayfieldCameraController>();
        }

        if (playfieldCameraController == null && transform.parent != null)
        {
            playfieldCameraController = transform.parent.GetComponent<PlayfieldCameraController>();
        }

        if (childAudioListener == null && transform.childCount > 0)
        {
            childAudioListener = transform.GetChild(0);
        }

        if (transform.parent == null)
        {
            transform.rotation = playfieldCameraController.transform.rotation;
            transform.position = playfieldCameraController.transform.position;
        }
    }

    private void Update()
    {
        // Re-read every frame so the listener follows whichever controller is the current
        // singleton instance, keeping the one found in Awake when none is registered.
        PlayfieldCameraController singletonController = BasicSingleton<PlayfieldCameraController>.instance;
        if (singletonController != null)
        {
            playfieldCameraController = singletonController;
        }

        childAudioListener.transform.position = playfieldCameraController.transform.position;
        childAudioListener.transform.Translate(new Vector3(0, 0, playfieldCameraController.m_distanceFromGround),
            Space.Self);
        // The lift is m_curFOV times the multiplier plus the offset: FOV 10, multiplier 5 and
        // offset 0 raise the listener 50 units, so a wider view lifts it higher.
        childAudioListener.transform.Translate(
            new Vector3(0, playfieldCameraController.m_curFOV*fovToDistanceMultiplier + fovToDistanceOffset, 0),
            Space.World);
    }
}
