/*
 * Vehicle state component reachable from the component menu; declares no members.
 */
using System;
using UnityEngine;

[AddComponentMenu("CW/States/Vehicle/StartVehicleState")]
[Serializable]
public class StartVehicleState : VehicleState {
}
