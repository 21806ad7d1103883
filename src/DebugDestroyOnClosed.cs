/*
 * Destroys its own GameObject when the popup-closed handler is invoked.
 */
using UnityEngine;

public class DebugDestroyOnClosed : MonoBehaviour
{
    public void OnPopupClosed()
	{
		Destroy(gameObject);
	}
}
