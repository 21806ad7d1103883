/// <summary>
/// Who owns a planet, as Planet.GetPlanetOwnerType tells. Me, MyPlanet and Player all name the
/// local player's own planets.
/// </summary>
public enum ePlanetOwnerType
{
    None,
    Me,
    OtherPlayer,
    Scavenger,

    MyPlanet = Me,
    Player = Me,
}
