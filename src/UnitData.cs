using System;
using Amazon.DynamoDBv2.DataModel;

/// <summary>
/// The unit stationed on one landing pad, stored in the profile's units list. unitID is the
/// MurMurHash3 of the unit's prefab name; 0 means an empty pad.
/// </summary>
[Serializable]
public class UnitData
{
	[DynamoDBProperty]
	public int unitID { get; set; }
}
