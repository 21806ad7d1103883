using System;

/// <summary>
/// Marks an analytics parameter class or property as sent to Amplitude. TrackingManager groups the
/// values by the attribute's ToString(), which must equal its "AmplitudeTracking" key.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
public class AmplitudeTrackingAttribute : Attribute
{
    public override string ToString()
    {
        return "AmplitudeTracking";
    }
}

/// <summary>
/// Marks an analytics parameter class or property as sent to Appboy; its key is "AppboyTracking".
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
public class AppboyTrackingAttribute : Attribute
{
    public override string ToString()
    {
        return "AppboyTracking";
    }
}
