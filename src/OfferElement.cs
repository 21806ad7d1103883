using System;
using UnityEngine;

/// <summary>
/// One effect of an offer bundle, given when the bundle is bought. Its ActiveOfferState part
/// (nameId "bundle/index", set by the bundle) keeps what the purchase started: purchaseCount, and for
/// the timed effects (DailyQuanta, XPBoost) the time they run, startTime to endTime. For DailyQuanta
/// lastShownTime is when the day's quanta were last claimed.
/// </summary>
[Serializable]
public class OfferElement : ActiveOfferState
{
    public enum EffectType
    {
        InstantQuanta,          // effectAmount quanta at once; negative in a bundle bought with quanta (its price)
        DailyQuanta,            // effectAmount quanta to claim once a day for durationDays days
        XPBoost,                // effectAmount percent more XP for durationDays days
        InstantUpgradeToken,    // effectAmount free instant upgrades
        SecondBuilder,          // a second build team, for good
    }

    const uint SecondsPerDay = 24 * 60 * 60;

    public EffectType effectType;
    public float effectAmount;
    public float durationDays;

    /// <summary>
    /// How much cheaper this element is than buying its worth in plain quanta packs, as the store
    /// tile shows it.
    /// </summary>
    public int discountPercent;

    public bool isTimed()
    {
        return effectType == EffectType.DailyQuanta || effectType == EffectType.XPBoost;
    }

    public uint getDurationSeconds()
    {
        return (uint)Mathf.Max(0, Mathf.RoundToInt(durationDays * SecondsPerDay));
    }

    /// <summary>
    /// A bought timed effect whose run includes the given time.
    /// </summary>
    public bool isRunningAt(DateTime time)
    {
        if (!isTimed() || purchaseCount == 0 || endTime == 0)
        {
            return false;
        }
        uint t = TimeUtil.ConvertDateTimeToUnix(time);
        return t >= startTime && t < endTime;
    }

    /// <summary>
    /// The quanta all the days of a daily quanta element give together; 0 for other effects.
    /// </summary>
    public float getDailyQuantaSumAmount()
    {
        if (effectType != EffectType.DailyQuanta)
        {
            return 0f;
        }
        return effectAmount * Mathf.Max(1, Mathf.RoundToInt(durationDays));
    }

    /// <summary>
    /// Days are counted from the purchase: each full day since startTime may be claimed once.
    /// </summary>
    public bool canClaimDailyQuanta()
    {
        if (effectType != EffectType.DailyQuanta || !isRunningAt(DateTime.UtcNow))
        {
            return false;
        }
        uint today = (TimeUtil.UtcNowInUnix() - startTime) / SecondsPerDay;
        return lastShownTime < startTime || (lastShownTime - startTime) / SecondsPerDay < today;
    }

    /// <summary>
    /// Marks today's quanta claimed and returns them; 0 when there is nothing to claim today.
    /// </summary>
    public int claimDailyQuantaAmount()
    {
        if (!canClaimDailyQuanta())
        {
            return 0;
        }
        lastShownTime = TimeUtil.UtcNowInUnix();
        Singleton<OfferController>.instance.saveStates();
        return Mathf.RoundToInt(effectAmount);
    }

    /// <summary>
    /// Records a purchase. A timed effect starts now, or runs on for another duration when it is
    /// still running from an earlier purchase.
    /// </summary>
    public void onPurchased()
    {
        ++purchaseCount;
        if (!isTimed())
        {
            return;
        }
        uint now = TimeUtil.UtcNowInUnix();
        if (endTime > now && startTime <= now)
        {
            endTime += getDurationSeconds();
        }
        else
        {
            startTime = now;
            endTime = now + getDurationSeconds();
            lastShownTime = 0;
        }
        setEndTimer();
    }

    /// <summary>
    /// Takes over the saved state of this element.
    /// </summary>
    public void applyState(ActiveOfferState state)
    {
        purchaseCount = state.purchaseCount;
        startTime = state.startTime;
        endTime = state.endTime;
        lastShownTime = state.lastShownTime;
        if (isRunningAt(DateTime.UtcNow))
        {
            setEndTimer();
        }
    }

    public void resetState()
    {
        purchaseCount = 0;
        startTime = endTime = lastShownTime = 0;
    }
}
