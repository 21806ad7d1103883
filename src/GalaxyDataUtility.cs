/*
 * Static lookups into the CWPlayer singleton's galaxy state: area discovery, finding an opponent
 * by planet id, and resolving a planet's level.
 */
using UnityEngine;

public static class GalaxyDataUtility {

	public static bool isExplored(short areaIndex) {
		return PrefabSingleton<CWPlayer>.instance.IsAreaDiscovered(areaIndex);
	}

	public static GalaxyData.Opponent GetOpponent(short planetId) {
		// Returns null when the player has no galaxyData, so callers must handle a missing
		// opponent.
		return PrefabSingleton<CWPlayer>.instance.galaxyData == null ? null : PrefabSingleton<CWPlayer>.instance.galaxyData.enemyPlanets.Find(delegate(GalaxyData.Opponent x) { return x.planetId == planetId; });
	}
	
	/// <summary>
	/// Tries the planet's own data first, then the level cached on its opponent entry, then the
	/// player's resource-base level cache.
	/// </summary>
	public static short getPlanetLevel(Planet planet) {
		if(planet.data != null) {
			return planet.data.planetLevel;
		} else {
			GalaxyData.Opponent opp = planet.GetOpponent();
			if(opp != null) {
				return opp.cached_oppResbaseLevel;
			} else {
				GalaxyData.LevelCache cachedPlanet = PrefabSingleton<CWPlayer>.instance.galaxyData.myResBases.Find(delegate(GalaxyData.LevelCache x) { return x.planetId == planet.planetid; });
				if(cachedPlanet != null) {
					return cachedPlanet.level;
				}
			}
		}
		// Reached when no source knows the planet, so -1 means the level is unknown.
		return -1;
	}
}
