/*
 * Declares no members; any behaviour is inherited from BasicSingleton.
 */
using UnityEngine;

public class AlertTargetMarker : BasicSingleton<AlertTargetMarker>
{
}
