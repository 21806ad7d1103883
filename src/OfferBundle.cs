using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// One offer of the store, as the offer catalogue describes it: what it costs (a store product, or
/// quanta when it has no product and its instant quanta are negative), how it shows in the quanta
/// store, and its elements. Its ActiveOfferState part is the player's state of the offer: how often
/// it was bought and shown, and, for offers a source activates, when it runs (startTime to endTime).
/// </summary>
[Serializable]
public class OfferBundle : ActiveOfferState
{
    public string iapProductId;

    /// <summary>
    /// A plain quanta pack: always in the store, never shown as a popup.
    /// </summary>
    public bool defaultOffer;

    public string quantaStoreIconName;
    public string quantaStoreTitle;
    public string quantaStoreExtraText;
    public string onPurchasedText;

    public OfferSource activation = OfferSource.Catalogue;

    /// <summary>
    /// How long an activation lasts when the source gives no end.
    /// </summary>
    public float durationHours;

    /// <summary>
    /// 0: no limit.
    /// </summary>
    public int maxPurchases;

    /// <summary>
    /// The offer pops up when first active, then at most once every this many sessions; 0: it never
    /// pops up by itself.
    /// </summary>
    public int showEverySessions;

    public int priority;

    public List<OfferElement> elements = new List<OfferElement>();

    public IEnumerable<OfferElement> getOfferElements()
    {
        return elements;
    }

    /// <summary>
    /// Gives the elements their state names; called once the catalogue is read.
    /// </summary>
    public void prepare()
    {
        if (elements == null)
        {
            elements = new List<OfferElement>();
        }
        elements.RemoveAll(x => x == null);
        for (int i = 0; i < elements.Count; ++i)
        {
            elements[i].nameId = nameId + "/" + i;
        }
        offerSource = activation;
    }

    public float getAllInstantQuantaFromElements()
    {
        return elements.Where(x => x.effectType == OfferElement.EffectType.InstantQuanta).Sum(x => x.effectAmount);
    }

    public float getDailyQuantaDurationDays()
    {
        return elements.Where(x => x.effectType == OfferElement.EffectType.DailyQuanta).Select(x => x.durationDays).DefaultIfEmpty(0f).Max();
    }

    /// <summary>
    /// bestPercent: the highest discount of the elements; mostElement: the discount of the element
    /// that gives the most quanta (or, without quanta elements, of the first element).
    /// </summary>
    public void getDiscountPercents(out int bestPercent, out int mostElement)
    {
        bestPercent = 0;
        mostElement = 0;
        float most = float.MinValue;
        foreach (OfferElement element in elements)
        {
            bestPercent = Mathf.Max(bestPercent, element.discountPercent);
            float worth = element.effectType == OfferElement.EffectType.InstantQuanta ? element.effectAmount : element.getDailyQuantaSumAmount();
            if (worth > most)
            {
                most = worth;
                mostElement = element.discountPercent;
            }
        }
    }

    public bool isBoughtWithQuanta()
    {
        return string.IsNullOrEmpty(iapProductId);
    }

    /// <summary>
    /// The quanta a quanta-bought bundle costs: its negative instant quanta.
    /// </summary>
    public int getQuantaPrice()
    {
        return Mathf.Max(0, -Mathf.RoundToInt(getAllInstantQuantaFromElements()));
    }

    public string getPriceString()
    {
        if (isBoughtWithQuanta())
        {
            return getQuantaPrice().ToString();
        }
        Product product = Singleton<IAPController>.instance.GetProductByID(iapProductId);
        return (product != null && product.metadata != null) ? product.metadata.localizedPriceString : string.Empty;
    }

    public bool isSoldOut()
    {
        return maxPurchases > 0 && purchaseCount >= maxPurchases;
    }

    /// <summary>
    /// Can be bought now: not sold out, and a catalogue offer inside its times (if it has them) or
    /// an activated offer that has not run out.
    /// </summary>
    public bool isActive()
    {
        if (isSoldOut())
        {
            return false;
        }
        uint now = TimeUtil.UtcNowInUnix();
        if (activation == OfferSource.Catalogue)
        {
            return (startTime == 0 || startTime <= now) && (endTime == 0 || now < endTime);
        }
        return startTime != 0 && startTime <= now && (endTime == 0 || now < endTime);
    }

    /// <summary>
    /// Starts (or restarts) an offer a source activates. end 0 means the bundle's own duration; a
    /// bundle without one runs until bought out.
    /// </summary>
    public void activate(OfferSource source, uint start, uint end)
    {
        if (end == 0 && durationHours > 0f)
        {
            end = start + (uint)Mathf.RoundToInt(durationHours * 3600f);
        }
        startTime = start;
        endTime = end;
        offerSource = source;
        if (endTime != 0)
        {
            setEndTimer();
        }
    }

    /// <summary>
    /// Never shown yet, or shown showEverySessions sessions ago or more.
    /// </summary>
    public bool wantsToPopUp()
    {
        return !defaultOffer && showEverySessions > 0 && isActive() && (lastShownTime == 0 || sessionsSinceLastShow >= showEverySessions);
    }

    public void markShown()
    {
        lastShownTime = TimeUtil.UtcNowInUnix();
        sessionsSinceLastShow = 0;
    }

    /// <summary>
    /// Shows the offer in its dialog and answers true; answers false when a purchase should start
    /// instead: for a plain quanta pack, when the dialog already shows this offer (its buy button
    /// was pressed), or when the dialog cannot be shown.
    /// </summary>
    public bool showOfferNow()
    {
        if (defaultOffer || OfferBundleDialog.isShowing(this))
        {
            return false;
        }
        if (!OfferBundleDialog.show(this))
        {
            return false;
        }
        markShown();
        Singleton<OfferController>.instance.onOfferShown(this);
        Singleton<OfferController>.instance.saveStates();
        return true;
    }

    /// <summary>
    /// Records a purchase on the bundle and its elements (the effects themselves are given by
    /// OfferController).
    /// </summary>
    public void onPurchased()
    {
        ++purchaseCount;
        foreach (OfferElement element in elements)
        {
            element.onPurchased();
        }
    }

    /// <summary>
    /// Takes over a saved state. A catalogue offer keeps the times the catalogue gives.
    /// </summary>
    public void applyState(ActiveOfferState state)
    {
        purchaseCount = state.purchaseCount;
        lastShownTime = state.lastShownTime;
        sessionsSinceLastShow = state.sessionsSinceLastShow;
        if (activation != OfferSource.Catalogue)
        {
            startTime = state.startTime;
            endTime = state.endTime;
            offerSource = state.offerSource;
            if (isActive() && endTime != 0)
            {
                setEndTimer();
            }
        }
    }
}
