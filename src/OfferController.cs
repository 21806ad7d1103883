using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Appboy.Models.Cards;
using Appboy.Models.InAppMessage;

/// <summary>
/// The store's offers: reads the offer catalogue (a JSON list of OfferBundle in the resource
/// m_catalogueResource), starts the store (IAPController) with its products, keeps the player's
/// offer states (the "offers" row), activates offers that Appboy campaigns and news feed cards or a
/// not-enough-quanta dialog name, pops offers and daily quanta claims up one after another, and
/// gives what a bought bundle holds. Also answers the effects bought offers have: the second
/// builder, instant upgrade tokens and the XP boost.
/// </summary>
public class OfferController : Singleton<OfferController>
{
    public string m_catalogueResource = "data/offers";

    /// <summary>
    /// Seconds initialize waits for the store before it gives up on it.
    /// </summary>
    public float m_storeInitTimeout = 10f;

    /// <summary>
    /// The extra of an Appboy in-app message that names the offer it activates.
    /// </summary>
    public string m_appboyOfferKey = "offerId";

    public List<OfferBundle> m_bundles = new List<OfferBundle>();

    /// <summary>
    /// Raised when offers or their effects change (activated, bought, run out, claimed).
    /// </summary>
    public event Action onOffersChanged;

    // Offer bundles and daily quanta elements waiting to pop up.
    private readonly List<object> m_showQueue = new List<object>();
    private readonly Dictionary<string, AppboyOffer> m_appboyOffers = new Dictionary<string, AppboyOffer>();
    private bool m_loggedIn = false;
    private bool m_statesLoaded = false;

    public IEnumerator initialize()
    {
        loadCatalogue();

        IAPController iap = Singleton<IAPController>.instance;
        iap.initialize(m_bundles.Where(x => !x.isBoughtWithQuanta()).Select(x => x.iapProductId).Distinct().ToList());
        float giveUpAt = Time.realtimeSinceStartup + m_storeInitTimeout;
        while (iap.isInitializing() && Time.realtimeSinceStartup < giveUpAt)
        {
            yield return null;
        }
        PSLog.IAP.N("Offers: {0} bundles, store {1}", m_bundles.Count, iap.isInitialized() ? "ready" : "not available");
    }

    private void loadCatalogue()
    {
        m_bundles.Clear();
        TextAsset catalogue = Resources.Load<TextAsset>(m_catalogueResource);
        if (catalogue == null)
        {
            PSLog.IAP.W("No offer catalogue at {0}", m_catalogueResource);
            return;
        }
        List<OfferBundle> bundles = null;
        try
        {
            JsonSerializerSettings settings = new JsonSerializerSettings();
            settings.Converters.Add(new StringEnumConverter());
            bundles = JsonConvert.DeserializeObject<List<OfferBundle>>(catalogue.text, settings);
        }
        catch (JsonException e)
        {
            PSLog.IAP.E("Offer catalogue {0} unreadable: {1}", m_catalogueResource, e.Message);
        }
        if (bundles == null)
        {
            return;
        }
        foreach (OfferBundle bundle in bundles)
        {
            if (bundle == null || string.IsNullOrEmpty(bundle.nameId) || findBundle(bundle.nameId) != null)
            {
                PSLog.IAP.W("Offer catalogue: skipping a bundle without a name or with a name used before");
                continue;
            }
            bundle.prepare();
            m_bundles.Add(bundle);
        }
    }

    public OfferBundle findBundle(string nameId)
    {
        return m_bundles.Find(x => x != null && x.nameId == nameId);
    }

    /// <summary>
    /// The bundle a store product pays for; a plain quanta pack when several use the product.
    /// </summary>
    public OfferBundle findBundleForProduct(string productId)
    {
        return m_bundles.Where(x => x.iapProductId == productId).OrderByDescending(x => x.defaultOffer).FirstOrDefault();
    }

    /// <summary>
    /// What the quanta store lists: the active offers, highest priority first, then the plain packs
    /// in catalogue order.
    /// </summary>
    public List<OfferBundle> getStoreBundles()
    {
        return m_bundles.Where(x => x.isActive())
            .OrderBy(x => x.defaultOffer)
            .ThenByDescending(x => x.defaultOffer ? 0 : x.priority)
            .ToList();
    }

    //---------------------------------------------------------------------------
    // SESSION
    //---------------------------------------------------------------------------

    /// <summary>
    /// Called once the player is on the first planet: loads the offer states, counts the session,
    /// queues the offers and daily quanta due, asks Appboy for campaigns and shows the first.
    /// </summary>
    public void onLogin()
    {
        if (m_loggedIn)
        {
            return;
        }
        m_loggedIn = true;
        loadStates(() =>
        {
            foreach (OfferBundle bundle in m_bundles)
            {
                if (!bundle.defaultOffer && bundle.isActive())
                {
                    ++bundle.sessionsSinceLastShow;
                }
            }
            queueDueOffers();
            saveStates();
            notifyDelegates();
            if (AppboyCallbacks.instance != null)
            {
                AppboyCallbacks.instance.RefreshInAppMessages();
            }
            showNextOffer();
        });
    }

    public void onRestartGame()
    {
        m_showQueue.Clear();
        m_appboyOffers.Clear();
        m_loggedIn = false;
        m_statesLoaded = false;
    }

    private static bool useCloud()
    {
        return Singleton<GameController>.isCreated() && Singleton<GameController>.instance.m_useAmazonCloud && CWPlayer.m_playerid != 0;
    }

    private void loadStates(Action done)
    {
        if (!useCloud())
        {
            m_statesLoaded = true;
            done();
            return;
        }
        Singleton<AmazonCloud>.instance.loadAsync<OfferStatesTable, uint>(CWPlayer.m_playerid, (result, playerid) =>
        {
            if (!this)
            {
                return;
            }
            if (result.Exception != null)
            {
                // Not marked loaded, so the states on the server are not overwritten this session.
                PSLog.IAP.E("Loading the offer states failed: {0}", result.Exception.Message);
            }
            else
            {
                if (result.Result != null)
                {
                    applyStates(result.Result.states);
                }
                m_statesLoaded = true;
            }
            done();
        });
    }

    private void applyStates(List<ActiveOfferState> states)
    {
        if (states == null)
        {
            return;
        }
        Dictionary<string, ActiveOfferState> byName = new Dictionary<string, ActiveOfferState>();
        foreach (ActiveOfferState state in states)
        {
            if (state != null && !string.IsNullOrEmpty(state.nameId))
            {
                byName[state.nameId] = state;
            }
        }
        ActiveOfferState saved;
        foreach (OfferBundle bundle in m_bundles)
        {
            if (byName.TryGetValue(bundle.nameId, out saved))
            {
                bundle.applyState(saved);
            }
            foreach (OfferElement element in bundle.elements)
            {
                if (byName.TryGetValue(element.nameId, out saved))
                {
                    element.applyState(saved);
                }
            }
        }
    }

    private static ActiveOfferState copyState(ActiveOfferState state)
    {
        return new ActiveOfferState
        {
            nameId = state.nameId,
            startTime = state.startTime,
            endTime = state.endTime,
            lastShownTime = state.lastShownTime,
            sessionsSinceLastShow = state.sessionsSinceLastShow,
            purchaseCount = state.purchaseCount,
            offerSource = state.offerSource,
        };
    }

    /// <summary>
    /// Writes the offer states to the player's row; nothing before they were loaded, so a failed
    /// load never wipes them.
    /// </summary>
    public void saveStates()
    {
        if (!m_statesLoaded || !useCloud())
        {
            return;
        }
        OfferStatesTable row = new OfferStatesTable() { playerid = CWPlayer.m_playerid };
        foreach (OfferBundle bundle in m_bundles)
        {
            if (bundle.purchaseCount > 0 || bundle.lastShownTime > 0 || bundle.sessionsSinceLastShow > 0 ||
                (bundle.activation != OfferSource.Catalogue && bundle.startTime != 0))
            {
                row.states.Add(copyState(bundle));
            }
            foreach (OfferElement element in bundle.elements)
            {
                if (element.purchaseCount > 0)
                {
                    row.states.Add(copyState(element));
                }
            }
        }
        Singleton<AmazonCloud>.instance.saveAsync(row, result =>
        {
            if (result.Exception != null)
            {
                PSLog.IAP.E("Saving the offer states failed: {0}", result.Exception.Message);
            }
        });
    }

    public void notifyDelegates()
    {
        if (onOffersChanged != null)
        {
            onOffersChanged();
        }
    }

    //---------------------------------------------------------------------------
    // POPPING OFFERS UP
    //---------------------------------------------------------------------------

    private void enqueue(object offer, bool first = false)
    {
        if (m_showQueue.Contains(offer))
        {
            return;
        }
        if (first)
        {
            m_showQueue.Insert(0, offer);
        }
        else
        {
            m_showQueue.Add(offer);
        }
    }

    private void queueDueOffers()
    {
        foreach (OfferElement element in m_bundles.SelectMany(x => x.elements).Where(x => x.canClaimDailyQuanta()))
        {
            enqueue(element);
        }
        foreach (OfferBundle bundle in m_bundles.Where(x => x.wantsToPopUp()).OrderByDescending(x => x.priority))
        {
            enqueue(bundle);
        }
    }

    private bool canShowOffersNow()
    {
        GUIController gui = GUIController.instance;
        if (gui == null || Singleton<StoryController>.instance.isInTutorialMode())
        {
            return false;
        }
        if (gui.isActive(ScreenType.offerBundleDialog) || gui.isActive(ScreenType.dailyQuantaDialog) || gui.isActive(ScreenType.purchaseConfirmedDialog))
        {
            return false;
        }
        GameController game = Singleton<GameController>.instance;
        return game.state == GameController.StateID.GalaxyMap || (game.state == GameController.StateID.Planet && game.isAtHomeBase());
    }

    /// <summary>
    /// Pops up the next queued offer or daily quanta claim that is still due, if nothing else of
    /// the kind is showing.
    /// </summary>
    public void showNextOffer()
    {
        if (!m_loggedIn || !canShowOffersNow())
        {
            return;
        }
        while (m_showQueue.Count > 0)
        {
            object next = m_showQueue[0];
            m_showQueue.RemoveAt(0);

            OfferElement element = next as OfferElement;
            if (element != null && element.canClaimDailyQuanta())
            {
                GUIController.instance.showScreen(ScreenType.dailyQuantaDialog, screen =>
                {
                    DailyQuantaDialog dialog = screen as DailyQuantaDialog;
                    if (dialog)
                    {
                        dialog.create(element);
                    }
                });
                return;
            }
            OfferBundle bundle = next as OfferBundle;
            if (bundle != null && bundle.isActive() && bundle.showOfferNow())
            {
                return;
            }
        }
    }

    /// <summary>
    /// Called by OfferBundle when its dialog shows it.
    /// </summary>
    public void onOfferShown(OfferBundle bundle)
    {
        m_showQueue.Remove(bundle);
        AppboyOffer appboyOffer;
        if (m_appboyOffers.TryGetValue(bundle.nameId, out appboyOffer))
        {
            appboyOffer.LogImpression();
        }
    }

    public void onDailyTasksClosed()
    {
        showNextOffer();
    }

    /// <summary>
    /// Activates the offers a lack of quanta starts (once each every showEverySessions sessions);
    /// they pop up when the dialog closes, and the store lists them meanwhile.
    /// </summary>
    public void onNotEnoughQuantaDialogOpened()
    {
        bool changed = false;
        uint now = TimeUtil.UtcNowInUnix();
        foreach (OfferBundle bundle in m_bundles.Where(x => x.activation == OfferSource.NotEnoughQuanta).OrderByDescending(x => x.priority))
        {
            if (!bundle.isActive() && !bundle.isSoldOut() &&
                (bundle.lastShownTime == 0 || bundle.sessionsSinceLastShow >= Math.Max(1, bundle.showEverySessions)))
            {
                bundle.activate(OfferSource.NotEnoughQuanta, now, 0);
                changed = true;
            }
            if (bundle.isActive() && bundle.lastShownTime < bundle.startTime)
            {
                enqueue(bundle, true);
            }
        }
        if (changed)
        {
            saveStates();
            notifyDelegates();
        }
    }

    public void onNotEnoughQuantaDialogClosed()
    {
        showNextOffer();
    }

    //---------------------------------------------------------------------------
    // APPBOY
    //---------------------------------------------------------------------------

    public void onAppboyMessageReceived(IInAppMessage message)
    {
        string offerId;
        if (message == null || message.Extras == null || !message.Extras.TryGetValue(m_appboyOfferKey, out offerId))
        {
            return;
        }
        activateFromAppboy(offerId, new AppboyOfferMessage(message), OfferSource.AppboyCampaign);
    }

    public void onAppboyTagsReceived(List<Card> cards)
    {
        if (cards == null)
        {
            return;
        }
        foreach (Card card in cards)
        {
            if (card is ClassicCard)
            {
                AppboyOfferCard offer = new AppboyOfferCard(card);
                activateFromAppboy(offer.Id(), offer, OfferSource.AppboyNewsfeed);
            }
        }
    }

    private void activateFromAppboy(string offerId, AppboyOffer offer, OfferSource source)
    {
        OfferBundle bundle = findBundle(offerId);
        if (bundle == null || bundle.activation != source)
        {
            PSLog.IAP.W("Appboy names offer {0}, which is no {1} offer", offerId, source);
            return;
        }
        uint start = offer.StartTime();
        uint end = offer.ExpiresAt();
        uint now = TimeUtil.UtcNowInUnix();
        // A card comes again with every feed refresh: the same start means it is known already.
        if (bundle.isSoldOut() || (end != 0 && end <= now) || (bundle.isActive() && bundle.startTime == start))
        {
            return;
        }
        bundle.activate(source, Math.Min(start, now), end);
        m_appboyOffers[bundle.nameId] = offer;
        enqueue(bundle);
        saveStates();
        notifyDelegates();
        showNextOffer();
    }

    //---------------------------------------------------------------------------
    // EFFECTS
    //---------------------------------------------------------------------------

    /// <summary>
    /// Gives what a paid bundle holds: its instant quanta (taken, when negative: the price of a
    /// quanta-bought bundle), upgrade tokens, and starts its timed effects; the second builder and
    /// the effects are then answered from the bundle's state.
    /// </summary>
    public void onBundlePurchased(OfferBundle bundle)
    {
        CWPlayer player = PrefabSingleton<CWPlayer>.instance;
        int quanta = Mathf.RoundToInt(bundle.getAllInstantQuantaFromElements());
        int tokens = Mathf.RoundToInt(bundle.elements.Where(x => x.effectType == OfferElement.EffectType.InstantUpgradeToken).Sum(x => x.effectAmount));

        bundle.onPurchased();
        if (quanta != 0)
        {
            player.AddResource(new TransactionParams() { quantaAmount = quanta, showOverflowNotification = false }, CWPlayer.Resource_Origination.Unknown);
        }
        if (tokens != 0)
        {
            player.m_playerProfile.instantUpgradeTokens += tokens;
        }

        AppboyOffer appboyOffer;
        if (m_appboyOffers.TryGetValue(bundle.nameId, out appboyOffer))
        {
            appboyOffer.LogClick();
        }
        if (!bundle.isActive())
        {
            m_showQueue.Remove(bundle);
        }
        foreach (OfferElement element in bundle.elements.Where(x => x.canClaimDailyQuanta()))
        {
            enqueue(element, true);
        }

        Singleton<GameController>.instance.SavePlayerData(GameController.SaveFlags.Profile, "OfferController.onBundlePurchased", true);
        saveStates();
        if (ResourceHUDScreenController.instance)
        {
            ResourceHUDScreenController.instance.setRefresh(false, true);
        }
        notifyDelegates();
    }

    public bool hasSecondBuilder()
    {
        return m_bundles.Any(b => b.elements.Any(x => x.effectType == OfferElement.EffectType.SecondBuilder && x.purchaseCount > 0));
    }

    /// <summary>
    /// Spends one of the player's instant upgrade tokens; false when there is none.
    /// </summary>
    public bool tryUseInstantUpgradeToken()
    {
        CWPlayer player = PrefabSingleton<CWPlayer>.instance;
        if (player == null || player.m_playerProfile == null || player.m_playerProfile.instantUpgradeTokens <= 0)
        {
            return false;
        }
        --player.m_playerProfile.instantUpgradeTokens;
        Singleton<GameController>.instance.SavePlayerData(GameController.SaveFlags.Profile, "OfferController.tryUseInstantUpgradeToken");
        notifyDelegates();
        return true;
    }

    /// <summary>
    /// The extra XP in percent the XP boosts running at that time give together.
    /// </summary>
    public int getXPBoostPercent(DateTime time)
    {
        float percent = m_bundles.SelectMany(x => x.elements)
            .Where(x => x.effectType == OfferElement.EffectType.XPBoost && x.isRunningAt(time))
            .Sum(x => x.effectAmount);
        return Mathf.RoundToInt(percent);
    }

    /// <summary>
    /// What XP earned at that time is multiplied by: 1 without a boost, 1.5 with a 50% boost.
    /// </summary>
    public float getXPBoostFactor(DateTime time)
    {
        return 1f + getXPBoostPercent(time) / 100f;
    }
}
