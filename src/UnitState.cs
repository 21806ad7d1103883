using System;
using UnityEngine;

/// <summary>
/// Represents an state fx of an unit.
/// </summary>
[Serializable]
public class UnitState : StateFX {
}
