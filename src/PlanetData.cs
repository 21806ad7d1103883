using System;
using System.Collections.Generic;
using Amazon.DynamoDBv2.DataModel;

/// <summary>
/// A planet's stored layout and state: the "planet" row keyed by the owner's playerid and the
/// planet's id in the galaxy (0 is the home base, whose copy also sits in the owner's profile).
/// </summary>
[Serializable]
[DynamoDBTable("planet")]
public class PlanetData : IAmazonFunctions
{
	public PlanetData()
	{
		buildings = new List<BuildingData>();
	}

	[DynamoDBHashKey]
	public uint playerid { get; set; }
	[DynamoDBRangeKey]
	public short planetid { get; set; }

	[DynamoDBProperty]
	public sbyte planetLevel { get; set; }
	[DynamoDBProperty]
	public List<BuildingData> buildings { get; set; }
	/// <summary>
	/// The terrain prefab of an NPC planet's layout, retyped to the planet's own terrain on load.
	/// </summary>
	[DynamoDBProperty]
	public string _npcTerrainName { get; set; }

	public void PreSave() { }
	public void PostLoad() { }
}
