/*
 * Unit state component reachable from the component menu; declares no members.
 */
using System;
using System.Security.Cryptography;
using UnityEngine;

[AddComponentMenu("CW/States/Unit/IdleUnitState")]
[Serializable]
public class IdleUnitState : UnitState {
	
}
