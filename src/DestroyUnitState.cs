/*
 * Unit state component adding one inspector flag, m_rotateToHitDir, to UnitState.
 */
using System;
using UnityEngine;

[AddComponentMenu("CW/States/Unit/DestroyUnitState")]
[Serializable]
public class DestroyUnitState : UnitState {
    public bool m_rotateToHitDir;
}
