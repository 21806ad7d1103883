/// <summary>
/// States of the demo scene's target (CWDemoTarget).
/// </summary>
public enum CWDemoTargetState
{
    CWIdle,
    CWDestroy,
}

/// <summary>
/// States of the demo scene's tower (CWDemoTowerController), in the order a shot goes through them.
/// </summary>
public enum CWDemoTowerState
{
    CWIdle,
    CWTargeting,
    CWStartWarmup,
    CWFiring,
}
