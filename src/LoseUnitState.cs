/*
 * Unit state component reachable from the component menu; declares no members.
 */
using System;
using UnityEngine;

[AddComponentMenu("CW/States/Unit/LoseUnitState")]
[Serializable]
public class LoseUnitState : UnitState {
	
}
