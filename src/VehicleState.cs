using System;
using UnityEngine;

/// <summary>
/// Represents an state fx of a vehicle.
/// </summary>
[Serializable]
public class VehicleState : StateFX {
}
