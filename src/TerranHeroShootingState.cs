/*
 * Unit state component under the hero menu; declares no members.
 */
using System;
using UnityEngine;

[AddComponentMenu("CW/States/Hero/TerranHeroShootingState")]
[Serializable]
public class TerranHeroShootingState : UnitState {

}
