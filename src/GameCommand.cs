/// <summary>
/// Kind of a recorded battle command; the leading byte of each command in a replay.
/// </summary>
public enum GameCommand : byte
{
    DeployTroop = 0,
    DeployWeaponry = 1,
    EndBattle = 2,
}
