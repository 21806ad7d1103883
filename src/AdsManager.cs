using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using VideoAds;

/// <summary>
/// Rewarded video ads. Each placement (what a watched ad gives) has a profile: whether it is on, its
/// cooldown after a watched ad, how many a day, and its variables (BoosterForNextBattle: int 0 the
/// booster type, float 0 its percentage; ShortenTroopTrainingTime: float 0 the seconds taken off).
/// The profiles come from the resource m_profilesResource when none are set on the object. A
/// placement is available when its profile allows it and the ad network has an ad ready; listeners
/// hear when that changes. A watched booster ad wins the booster for the next battle.
/// </summary>
public class AdsManager : Singleton<AdsManager>
{
    public enum Placement
    {
        BoosterForNextBattle,
        ShortenTroopTrainingTime,
    }

    [Serializable]
    public class AdProfile
    {
        public Placement placement;
        public bool enabled = true;
        public float cooldownSeconds;
        public int maxPerDay;
        public List<float> floatVariables = new List<float>();
        public List<int> intVariables = new List<int>();

        public List<float> GetFloatVariables()
        {
            return floatVariables;
        }

        public List<int> GetIntVariables()
        {
            return intVariables;
        }
    }

    private class PlacementState
    {
        public DateTime lastWatched = DateTime.MinValue;
        public DateTime watchDay = DateTime.MinValue;
        public int watchedOnDay;
        public int offered;
        public GameStats.AdsScreen? lastScreen;
        public bool available;
        public Action<bool> listeners;
    }

    public string m_adNetworkAppId = "YOUR_VIDEO_AD_APP_ID";
    public string m_adNetworkPlacementId = "rewardedVideo";
    public string m_profilesResource = "data/ads";
    public List<AdProfile> m_profiles = new List<AdProfile>();

    private readonly Dictionary<Placement, PlacementState> m_states = new Dictionary<Placement, PlacementState>();
    private CWADSBoosterType m_acquiredBooster = CWADSBoosterType.MaxValue;
    private float m_acquiredBoosterPercent = 0f;

    private void Awake()
    {
        if (m_profiles.Count == 0)
        {
            loadProfiles();
        }
        if (!VideoAdNetwork.isInitialized)
        {
            VideoAdNetwork.Initialize(m_adNetworkAppId);
        }
    }

    private void loadProfiles()
    {
        TextAsset text = Resources.Load<TextAsset>(m_profilesResource);
        if (text == null)
        {
            PSLog.Game.W("No ad profiles at {0}; video ads are off", m_profilesResource);
            return;
        }
        try
        {
            JsonSerializerSettings settings = new JsonSerializerSettings();
            settings.Converters.Add(new StringEnumConverter());
            List<AdProfile> profiles = JsonConvert.DeserializeObject<List<AdProfile>>(text.text, settings);
            if (profiles != null)
            {
                m_profiles.AddRange(profiles.FindAll(x => x != null));
            }
        }
        catch (JsonException e)
        {
            PSLog.Game.E("Ad profiles {0} unreadable: {1}", m_profilesResource, e.Message);
        }
    }

    private PlacementState getState(Placement placement)
    {
        PlacementState state;
        if (!m_states.TryGetValue(placement, out state))
        {
            state = new PlacementState();
            m_states[placement] = state;
        }
        return state;
    }

    private void Update()
    {
        refreshAvailability();
    }

    private void refreshAvailability()
    {
        foreach (Placement placement in Enum.GetValues(typeof(Placement)))
        {
            PlacementState state = getState(placement);
            bool available = isAvailable(placement);
            if (available != state.available)
            {
                state.available = available;
                if (state.listeners != null)
                {
                    state.listeners(available);
                }
            }
        }
    }

    public AdProfile GetAdProfile(Placement placement)
    {
        return m_profiles.Find(x => x.placement == placement);
    }

    public bool IsAdProviderReady()
    {
        return VideoAdNetwork.IsReady(m_adNetworkPlacementId);
    }

    /// <summary>
    /// The profile allows an ad now: it is on, its cooldown is over, the day's ads are not used up,
    /// and (for the booster) no booster won earlier still waits for its battle.
    /// </summary>
    public bool isProfileAvailable(Placement placement)
    {
        AdProfile profile = GetAdProfile(placement);
        if (profile == null || !profile.enabled)
        {
            return false;
        }
        PlacementState state = getState(placement);
        DateTime now = DateTime.UtcNow;
        if ((now - state.lastWatched).TotalSeconds < profile.cooldownSeconds)
        {
            return false;
        }
        if (profile.maxPerDay > 0 && state.watchDay == now.Date && state.watchedOnDay >= profile.maxPerDay)
        {
            return false;
        }
        return placement != Placement.BoosterForNextBattle || m_acquiredBooster == CWADSBoosterType.MaxValue;
    }

    public bool isAvailable(Placement placement)
    {
        return isProfileAvailable(placement) && IsAdProviderReady();
    }

    public void RegisterToProfileAvaibilityChange(Placement placement, Action<bool> callback)
    {
        getState(placement).listeners += callback;
    }

    public void UnregisterFromProfileAvaibilityChange(Placement placement, Action<bool> callback)
    {
        getState(placement).listeners -= callback;
    }

    /// <summary>
    /// Records that a screen offers the placement's ad to the player.
    /// </summary>
    public void OfferAd(GameStats.AdsScreen screen, Placement placement)
    {
        PlacementState state = getState(placement);
        ++state.offered;
        state.lastScreen = screen;
        PSLog.Game.V("Video ad {0} offered on {1}", placement, screen);
    }

    /// <summary>
    /// Shows the placement's ad. onAdRequestFailed: no ad could be shown; onAdFinished: watched to the
    /// end (the reward is won); onSkipAdsClicked (or onAdFailed when null): skipped; onAdFailed: the
    /// ad broke off.
    /// </summary>
    public void ShowAd(Placement placement, Action onAdFinished, Action onAdFailed, Action onAdRequestFailed, Action onSkipAdsClicked)
    {
        if (!isAvailable(placement))
        {
            if (onAdRequestFailed != null)
            {
                onAdRequestFailed();
            }
            return;
        }
        VideoAdNetwork.Show(m_adNetworkPlacementId, result =>
        {
            Action callback;
            if (result == ShowResult.Finished)
            {
                onAdWatched(placement);
                callback = onAdFinished;
            }
            else if (result == ShowResult.Skipped)
            {
                callback = onSkipAdsClicked ?? onAdFailed;
            }
            else
            {
                callback = onAdFailed;
            }
            refreshAvailability();
            if (callback != null)
            {
                callback();
            }
        });
    }

    private void onAdWatched(Placement placement)
    {
        PlacementState state = getState(placement);
        DateTime now = DateTime.UtcNow;
        if (state.watchDay != now.Date)
        {
            state.watchDay = now.Date;
            state.watchedOnDay = 0;
        }
        ++state.watchedOnDay;
        state.lastWatched = now;

        string boosterName = string.Empty;
        if (placement == Placement.BoosterForNextBattle)
        {
            float percent;
            CWADSBoosterType booster = getProfileBooster(out percent);
            if (booster != CWADSBoosterType.MaxValue)
            {
                m_acquiredBooster = booster;
                m_acquiredBoosterPercent = percent;
                boosterName = booster.ToString();
            }
        }

        if (TrackingManager.instance != null)
        {
            TrackingManager.instance.VideoAdsWatched(new TrackingManager.VideoAdParams()
            {
                Screen = state.lastScreen.HasValue ? state.lastScreen.Value.ToString() : string.Empty,
                Offer = placement.ToString(),
                BoosterType = boosterName,
                Offer_All = getState(Placement.BoosterForNextBattle).offered + getState(Placement.ShortenTroopTrainingTime).offered,
                Offer_Training = getState(Placement.ShortenTroopTrainingTime).offered,
            });
        }
    }

    /// <summary>
    /// The booster the booster placement's profile gives; MaxValue when it names none.
    /// </summary>
    public CWADSBoosterType getProfileBooster(out float percentage)
    {
        percentage = 0f;
        AdProfile profile = GetAdProfile(Placement.BoosterForNextBattle);
        if (profile == null || profile.intVariables == null || profile.intVariables.Count == 0 ||
            profile.floatVariables == null || profile.floatVariables.Count == 0)
        {
            return CWADSBoosterType.MaxValue;
        }
        int type = profile.intVariables[0];
        if (type < 0 || type >= (int)CWADSBoosterType.MaxValue)
        {
            return CWADSBoosterType.MaxValue;
        }
        percentage = profile.floatVariables[0];
        return (CWADSBoosterType)type;
    }

    public bool hasAcquiredBooster(out CWADSBoosterType booster, out float percentage)
    {
        booster = m_acquiredBooster;
        percentage = m_acquiredBoosterPercent;
        return m_acquiredBooster != CWADSBoosterType.MaxValue;
    }

    /// <summary>
    /// Hands the won booster to the battle that starts and clears it; false when none was won.
    /// </summary>
    public bool useAcquiredBooster(out CWADSBoosterType booster, out float percentage)
    {
        bool has = hasAcquiredBooster(out booster, out percentage);
        m_acquiredBooster = CWADSBoosterType.MaxValue;
        m_acquiredBoosterPercent = 0f;
        return has;
    }

    /// <summary>
    /// Called as an attack starts: the battle gets the booster won for it (and used up), or none.
    /// </summary>
    public void applyBoosterToBattle()
    {
        for (int i = 0; i < BattleController.m_boosters.Length; ++i)
        {
            BattleController.m_boosters[i] = 0f;
        }
        CWADSBoosterType booster;
        float percentage;
        if (useAcquiredBooster(out booster, out percentage) && booster == CWADSBoosterType.Damage)
        {
            BattleController.m_boosters[(int)BoosterType.UNIT_OUTPUT] = percentage / 100f;
        }
    }

    public void onRestartGame()
    {
        foreach (PlacementState state in m_states.Values)
        {
            state.lastWatched = DateTime.MinValue;
            state.watchDay = DateTime.MinValue;
            state.watchedOnDay = 0;
            state.offered = 0;
            state.lastScreen = null;
        }
        m_acquiredBooster = CWADSBoosterType.MaxValue;
        m_acquiredBoosterPercent = 0f;
    }
}
