using System;
using System.Collections.Generic;
using UnityEngine;
using Amazon.DynamoDBv2;

/// <summary>
/// Puts planets into the "planet" table for players: a planet starts as one of the game's layout
/// files (PlayfieldData, "&lt;name&gt;.txt"), e.g. a new player's home base.
/// </summary>
public class Matchmaking : MonoBehaviour
{
	/// <summary>
	/// Builds the planet from the layout and saves it (when save is set; cb gets the outcome). The
	/// planet comes back at once; null if the layout can't be read. collectedAt is when the
	/// planet's miners were last emptied (0: now).
	/// </summary>
	public static PlanetData SavePlanetFromTxtToAWS(uint playerId, short planetId, string layoutName, uint collectedAt, int planetLevel, Action<AmazonDynamoDBResult> cb, bool save)
	{
		var layout = new PlayfieldData();
		if (!layout.load(layoutName))
		{
			Debug.LogError("Planet layout " + layoutName + " could not be read");
			if (cb != null) cb(new AmazonDynamoDBResult(new ArgumentException("No planet layout " + layoutName), null));
			return null;
		}

		if (collectedAt == 0)
		{
			collectedAt = TimeUtil.UtcNowInUnix();
		}

		var planet = new PlanetData
		{
			playerid = playerId,
			planetid = planetId,
			planetLevel = (sbyte)planetLevel,
			buildings = new List<BuildingData>(),
		};
		foreach (PlayfieldSaveLoadData.sBuildingData b in layout.m_playfieldSaveLoadData.m_buildingData)
		{
			// Buildings are stored by the hash of their prefab's name without the level suffix.
			int level = b.Level > 0 ? b.Level : CWUtil.getPrefabLevel(b.PrefabName);
			planet.buildings.Add(new BuildingData
			{
				buildingId = (uint)MurMurHash3.Hash(CWUtil.getPrefabBaseClassName(b.PrefabName)),
				level = (byte)level,
				xpos = (short)Mathf.RoundToInt(b.PosX),
				ypos = (short)Mathf.RoundToInt(b.PosY),
				resourceCollectedAt = collectedAt,
			});
		}

		if (save)
		{
			Singleton<AmazonCloud>.instance.saveAsync(planet, cb);
		}
		return planet;
	}
}
