/*
 * Destroys its own GameObject when the timer-expired handler is invoked.
 */
using UnityEngine;

public class DestroyOnTimerExpired : MonoBehaviour
{
    public void OnTimerExpired()
	{
		Destroy(gameObject);
	}
}
