using UnityEngine;

/// <summary>
/// What the screens ask about the video ads: the booster an ad gives (or gave) for the next
/// battle, whether the troop-training ad can be watched, and the message that a reward was won.
/// </summary>
public static class CWAdsHelper
{
    const string c_acquiredTerm = "Video Ads/Acquired/";

    /// <summary>
    /// ACQUIRED with the booster won and waiting for its battle; else AVAILABLE with the booster the
    /// ad would give, or MaxValue when the ad cannot be watched now.
    /// </summary>
    public static void GetBoosterState(out CWADSBoosterType boosterType, out float percentage, out CWADSBoosterState state)
    {
        AdsManager ads = AdsManager.instance;
        if (ads.hasAcquiredBooster(out boosterType, out percentage))
        {
            state = CWADSBoosterState.ACQUIRED;
            return;
        }
        state = CWADSBoosterState.AVAILABLE;
        boosterType = ads.getProfileBooster(out percentage);
        if (!ads.isProfileAvailable(AdsManager.Placement.BoosterForNextBattle))
        {
            boosterType = CWADSBoosterType.MaxValue;
        }
    }

    public static bool isShortenTroopTrainingTime()
    {
        return AdsManager.instance.isAvailable(AdsManager.Placement.ShortenTroopTrainingTime);
    }

    /// <summary>
    /// Term "Video Ads/Acquired/&lt;placement&gt;"; {0} is the booster's percentage or the training
    /// time taken off.
    /// </summary>
    public static void showAcquiredSystemMessage(AdsManager.Placement placement)
    {
        object param = null;
        if (placement == AdsManager.Placement.BoosterForNextBattle)
        {
            CWADSBoosterType booster;
            float percentage;
            AdsManager.instance.hasAcquiredBooster(out booster, out percentage);
            param = percentage;
        }
        else
        {
            AdsManager.AdProfile profile = AdsManager.instance.GetAdProfile(placement);
            if (profile != null && profile.floatVariables != null && profile.floatVariables.Count > 0)
            {
                param = HumanReadableTimer.formatTime(Mathf.RoundToInt(profile.floatVariables[0]));
            }
        }
        SystemMessages.showMessage(c_acquiredTerm + placement, null, param);
    }
}
