/*
 * Unit state component reachable from the component menu; declares no members.
 */
using System;
using DarkTonic.MasterAudio;
using UnityEngine;

[AddComponentMenu("CW/States/Unit/RetreatUnitState")]
[Serializable]
public class RetreatUnitState : UnitState {
	
}
