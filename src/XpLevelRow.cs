/// <summary>
/// defines experience requirements for each level. 
/// different from XpLevels, which is handled in ProfileData
/// </summary>
public class XpLevelRow
{
    /// <summary>
    /// Holds the total experience needed for the level, not the gain from the previous level.
    /// </summary>
    public int m_minimumXp;                                     // minimum amount of xp to reach this level
    /// <summary>
    /// Stays 0 unless the row sets it.
    /// </summary>
    public int m_attackCostIridium = 0;                         // amount of iridium required to attack
}
