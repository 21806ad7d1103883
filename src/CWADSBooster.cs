/// <summary>
/// Booster a rewarded video gives; MaxValue means none.
/// </summary>
public enum CWADSBoosterType
{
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
