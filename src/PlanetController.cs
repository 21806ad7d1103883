/*
 * Singleton holding the planet array; assigning Planets finds the homebase and subscribes to
 * PLANET_CACHE_SAVE messages. Each such message names a planet whose current level is copied into
 * its opponent entry, or into the player's resource-base cache when the player owns it. The
 * profile is then saved. The listener is removed on destroy.
 */
using UnityEngine;
using System;
using System.Reflection;

public class PlanetController : Singleton<PlanetController> {

    /// <summary>
    /// Starts empty so lookups made before assignment return null instead of throwing.
    /// </summary>
    private Planet[] m_Planets = new Planet[0];

    private Planet m_Homebase;

    public PlanetController(){}

    public Planet Homebase
    {
        get { return m_Homebase; }
    }

    public Planet[] Planets
    {
        get { return m_Planets; }
		set
		{
			m_Planets = value;
			// init runs on every assignment, re-resolving the homebase for the new array.
			init();
		}
    }

    public override void OnApplicationQuit()
    {}

    public void onUpdateCache(IMessage m) {
		// The message payload must be a boxed short; unboxing any other type throws.
		short planetId = (short)m.data;
		Planet planet = getPlanet(planetId);
		PlanetData pd = planet.data;
		if(pd != null) {
			GalaxyData.Opponent opp = planet.GetOpponent();
			// Opponent planets take precedence; resource bases are cached only when owned by the
			// player.
			if(opp != null) {
				opp.cached_oppResbaseLevel = pd.planetLevel;
				Singleton<GameController>.instance.SavePlayerData(GameController.SaveFlags.Profile, MethodInfo.GetCurrentMethod().Name);
			} else if(planet.isResourceBase()) {
				if(planet.GetPlanetOwnerType() == ePlanetOwnerType.Me) {
					PrefabSingleton<CWPlayer>.instance.galaxyData.addLevelCache(new GalaxyData.LevelCache() { level=pd.planetLevel, planetId=planetId });
					Singleton<GameController>.instance.SavePlayerData(GameController.SaveFlags.Profile, MethodInfo.GetCurrentMethod().Name);
				}
			}
		}
	}

	private void init() {
		MessageDispatcher.addListener("PLANET_CACHE_SAVE", onUpdateCache);
		// Takes the first homebase in array order, or null if none exists.
		m_Homebase = Array.Find(Planets, delegate(Planet x) { return x.isHomeBase(); });
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        MessageDispatcher.removeListener("PLANET_CACHE_SAVE", onUpdateCache, true);

    }


    public Planet getPlanet(short planetId)
    {
        return Array.Find(Planets, (Planet x) => x.planetid == planetId);
    }
    public Planet getPlanet(string planetName)
    {
        Planet _planet = Array.Find(Planets, (Planet x) => x.planetName==planetName);

        return _planet;
    }
}
