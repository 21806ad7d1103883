/// <summary>
/// Booster a rewarded video gives for the next battle (the booster ad profile's int variable 0);
/// MaxValue means none. Damage raises the output of the player's troops by the profile's percentage.
/// </summary>
public enum CWADSBoosterType
{
    Damage,
    MaxValue,
}

/// <summary>
/// Whether a video booster can be watched for, or has been won already.
/// </summary>
public enum CWADSBoosterState
{
    AVAILABLE,
    ACQUIRED,
}
