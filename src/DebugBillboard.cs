/*
 * Turns this object to face the same way as the main camera every late update. Start does it once
 * so the first frame is already aligned.
 */
using UnityEngine;

public class DebugBillboard : MonoBehaviour
{
    void Start()
    {
        LateUpdate();
    }

    void LateUpdate()
    {
        if (Camera.main)
        {
            transform.LookAt(transform.position + Camera.main.transform.rotation * Vector3.forward,
                Camera.main.transform.rotation * Vector3.up);
        }
    }
}
