/*
 * Sells offer bundles either through the Unity IAP store or for the player's quanta. initialize
 * registers the product ids and starts the store, and OnInitialized keeps the store controller
 * that store purchases need. BuyOffer checks the bundle, remembers it as pending and starts the
 * store purchase. The store then answers through ProcessPurchase or OnPurchaseFailed, and both
 * clear the pending bundle. A paid purchase grants the bundle through OfferController, is reported
 * to tracking and ends in onPurchaseEnded. That method enables the store buttons again and
 * confirms the purchase; BuyOffer lets only one store purchase be pending at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Buying offer bundles. A bundle with a store product is bought through the platform store (Unity
/// IAP); only a purchase the store reports paid gives the bundle (OfferController.onBundlePurchased).
/// A bundle without a product costs quanta and is paid from the player's quanta. Either way the
/// store buttons, disabled by the caller, are enabled again when the purchase ends.
/// </summary>
public class IAPController : Singleton<IAPController>, IStoreListener
{
    private enum InitState { NotStarted, Initializing, Initialized, Failed }

    private InitState m_initState = InitState.NotStarted;
    private IStoreController m_storeController = null;
    private OfferBundle m_pendingBundle = null;

    public void initialize(ICollection<string> productIds)
    {
        // A store that never started or failed may be initialized again; a call while initializing
        // or ready does nothing.
        if (m_initState == InitState.Initializing || m_initState == InitState.Initialized)
        {
            return;
        }
        // With no product ids there is nothing to sell, so the state goes straight to Failed
        // without asking the store.
        if (productIds == null || productIds.Count == 0)
        {
            m_initState = InitState.Failed;
            return;
        }
        m_initState = InitState.Initializing;
        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        foreach (string id in productIds)
        {
            // Every product is consumable, so the same bundle can be bought any number of times.
            builder.AddProduct(id, ProductType.Consumable);
        }
        // The store answers later, through OnInitialized or OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);
    }

    public bool isInitializing()
    {
        return m_initState == InitState.Initializing;
    }

    public bool isInitialized()
    {
        return m_initState == InitState.Initialized;
    }

    public Product GetProductByID(string productId)
    {
        // The controller is null until OnInitialized, so no product can be found before the store
        // is ready.
        if (m_storeController == null || string.IsNullOrEmpty(productId))
        {
            return null;
        }
        return m_storeController.products.WithID(productId);
    }

    /// <summary>
    /// Starts buying the bundle. Throws IAPException when no purchase can start.
    /// </summary>
    public void BuyOffer(OfferBundle bundle)
    {
        if (bundle == null)
        {
            throw new IAPException("No offer to buy");
        }
        if (!bundle.isActive())
        {
            throw new IAPException("Offer " + bundle.nameId + " is not available");
        }
        // Quanta bundles need no store, so they are settled before any of the store checks.
        if (bundle.isBoughtWithQuanta())
        {
            buyWithQuanta(bundle);
            return;
        }
        if (m_storeController == null)
        {
            throw new IAPException("The store is not available");
        }
        if (m_pendingBundle != null)
        {
            throw new IAPException("Another purchase is in progress");
        }
        Product product = GetProductByID(bundle.iapProductId);
        if (product == null || !product.availableToPurchase)
        {
            throw new IAPException("Product " + bundle.iapProductId + " is not available");
        }
        PSLog.IAP.N("Buying offer {0} (product {1})", bundle.nameId, bundle.iapProductId);
        // The bundle is remembered before the purchase starts, so ProcessPurchase can match it to
        // the paid product.
        m_pendingBundle = bundle;
        m_storeController.InitiatePurchase(product, bundle.nameId);
    }

    private void buyWithQuanta(OfferBundle bundle)
    {
        CWPlayer player = PrefabSingleton<CWPlayer>.instance;
        // Too few quanta ends the purchase without buying: the buttons come back and the
        // not-enough-quanta dialog opens.
        if (player.m_playerProfile.quanta < bundle.getQuantaPrice())
        {
            onPurchaseEnded(null);
            if (GUIController.instance != null)
            {
                GUIController.instance.showScreen(ScreenType.notEnoughQuantaDialog);
            }
            return;
        }
        PSLog.IAP.N("Buying offer {0} for {1} quanta", bundle.nameId, bundle.getQuantaPrice());
        Singleton<OfferController>.instance.onBundlePurchased(bundle);
        onPurchaseEnded(bundle);
    }

    /// <summary>
    /// Enables the store buttons again; after a purchase, closes the bought offer's dialog and
    /// confirms the purchase.
    /// </summary>
    private void onPurchaseEnded(OfferBundle bought)
    {
        QuantaStoreScreen.EnableButtons(true);
        OfferBundleDialog.EnableButtons(true);
        // A failed or cancelled purchase (null) only restores the buttons.
        if (bought == null || GUIController.instance == null)
        {
            return;
        }
        if (OfferBundleDialog.isShowing(bought))
        {
            GUIController.instance.hideScreen(ScreenType.offerBundleDialog);
        }
        // The callback gets the shown screen, and create runs only when that screen is a
        // PurchaseConfirmDialog.
        GUIController.instance.showScreen(ScreenType.purchaseConfirmedDialog, screen =>
        {
            PurchaseConfirmDialog dialog = screen as PurchaseConfirmDialog;
            if (dialog)
            {
                dialog.create(bought);
            }
        });
    }

    private void trackPurchase(OfferBundle bundle, Product product)
    {
        if (TrackingManager.instance == null)
        {
            return;
        }
        // Without metadata the reported price is 0 and the currency empty. The quanta amount adds
        // the instant quanta to every element's daily sum and rounds it: 100 instant plus daily
        // sums of 30.4 and 20 gives 150.4, which becomes 150. The default offer reports no
        // promotion.
        ProductMetadata metadata = product.metadata;
        TrackingManager.BuyIAPParams buyParams = new TrackingManager.BuyIAPParams()
        {
            Real_amount = metadata != null ? metadata.localizedPrice : 0m,
            Real_currency = metadata != null ? metadata.isoCurrencyCode : string.Empty,
            Amount_of_quanta_received = Mathf.RoundToInt(bundle.getAllInstantQuantaFromElements() + bundle.getOfferElements().Sum(x => x.getDailyQuantaSumAmount())),
            Item_name = product.definition.id,
            Active_promotion = bundle.defaultOffer ? string.Empty : bundle.nameId,
            Actual_Player_Level = (int)PrefabSingleton<CWPlayer>.instance.m_xpLevel,
        };
        TrackingManager.instance.BuyIAP(buyParams, buyParams.Real_amount, product.definition.type.ToString(), product.receipt, string.Empty);
    }

    //---------------------------------------------------------------------------
    // IStoreListener
    //---------------------------------------------------------------------------

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        m_storeController = controller;
        m_initState = InitState.Initialized;
        PSLog.IAP.N("Store ready with {0} products", controller.products.all.Length);
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        m_initState = InitState.Failed;
        PSLog.IAP.E("Store initialization failed: {0}", error);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        Product product = e.purchasedProduct;
        string productId = product.definition.id;
        // The pending bundle is used when its product matches. Otherwise the bundle is looked up
        // by product id, as for a paid product that BuyOffer did not start here.
        OfferBundle bundle = (m_pendingBundle != null && m_pendingBundle.iapProductId == productId)
            ? m_pendingBundle
            : Singleton<OfferController>.instance.findBundleForProduct(productId);
        // The pending bundle is cleared in every case, so the next BuyOffer can start.
        m_pendingBundle = null;

        if (bundle == null)
        {
            PSLog.IAP.E("Paid product {0} belongs to no offer", productId);
            onPurchaseEnded(null);
            // Complete is returned even for a product with no offer, so the store treats the
            // transaction as finished.
            return PurchaseProcessingResult.Complete;
        }
        PSLog.IAP.N("Offer {0} paid (transaction {1})", bundle.nameId, product.transactionID);
        Singleton<OfferController>.instance.onBundlePurchased(bundle);
        trackPurchase(bundle, product);
        onPurchaseEnded(bundle);
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
    {
        m_pendingBundle = null;
        PSLog.IAP.W("Purchase of {0} failed: {1}", product != null ? product.definition.id : "?", reason);
        onPurchaseEnded(null);
        // A cancel by the player ends quietly; any other failure also shows an error message.
        if (reason != PurchaseFailureReason.UserCancelled)
        {
            SystemMessages.showErrorMessage("Quanta store/Purchase failed");
        }
    }
}
