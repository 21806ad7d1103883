/// <summary>
/// Race values as stored in profiles (a byte, CWPlayer.eRaceType's value).
/// </summary>
public static class Race
{
    public const byte RACE1 = (byte)CWPlayer.eRaceType.Alterian;
}

public static class PlayerRace
{
    public const byte Alterian = (byte)CWPlayer.eRaceType.Alterian;
}

namespace REMOTES
{
    /// <summary>
    /// Race values by the terrain their planets have: the Alterians' worlds are ice, the
    /// Terrans' are Mars-like.
    /// </summary>
    public static class Race
    {
        public const byte ICE = (byte)CWPlayer.eRaceType.Alterian;
    }
}
