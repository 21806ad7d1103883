/*
 * Unit state component holding one optional Transform, m_FXTransform, defaulting to null.
 */
using System;
using UnityEngine;

[AddComponentMenu("CW/States/Unit/Immobilise Unit State")]
[Serializable]
public class ImmobilisedUnitState : UnitState {
    public Transform m_FXTransform = null;
}
