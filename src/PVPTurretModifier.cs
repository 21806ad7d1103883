/*
 * Holds two serializable multipliers, one for hit points and one for damage, each defaulting to
 * 1.0.
 */
using System;
using UnityEngine;

[Serializable]
public class PVPTurretModifier
{
	#region Constants

	#endregion //////////////

	#region Enums

	#endregion //////////////
   
   #region Structs

   #endregion //////////////

   #region Variables

	public	float	m_HPMultiplier = 1.0f;

	public	float	m_damageMultiplier = 1.0f;

	#endregion //////////////

   #region MonoBehavior callback methods

   #endregion

   #region General Methods

   #endregion

   #region Private Methods

   #endregion
}
