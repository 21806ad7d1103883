/*
 * Holds the carbon, iridium and uranium storage capacities and a protected percentage, filled from
 * the sheet columns named in each LoadFromSheet attribute.
 */
using UnityEngine;

public class Warehouse
:	MonoBehaviourExt, ISheetLoadable
{
	[LoadFromSheet("StoreCarbon")]
	public int m_carbonCapacity;

	[LoadFromSheet("StoreIridium")]
	public int m_iridiumCapacity;

	[LoadFromSheet("StoreUranium")]
	public int m_uraniumCapacity;

	[LoadFromSheet("StoreProtectPercent")]
	public float m_protectPercent;
}
