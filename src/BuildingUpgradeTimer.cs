/*
 * Passes a reduce-time tap on a timer widget to the nearest parent Building's onReduceTimeClicked,
 * and does nothing if there is none.
 */
using UnityEngine;

public class BuildingUpgradeTimer : MonoBehaviour 
{
	#region EVENT_HANDLERS
	public void onReduceTimeClicked()
	{
        Building building = transform.GetComponentInParent<Building>();
        if (building)
        {
            building.onReduceTimeClicked();
        }
	}
	#endregion
}
