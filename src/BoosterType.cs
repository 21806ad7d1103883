/// <summary>
/// Battle boosters; BattleController.m_boosters and a replay's booster list are indexed by them.
/// </summary>
public enum BoosterType
{
    BUILDING_DAMAGE,
    UNIT_OUTPUT,
}
