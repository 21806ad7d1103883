/*
 * Fills one store entry from an OfferBundle and starts its purchase when clicked.
 * createOfferBundle must run first: it stores the bundle that onClick later reads, and sets the
 * icon, title, total quanta, optional discount line and price. onClick either lets the bundle show
 * its offer or disables the quanta store and offer dialog buttons and asks IAPController to buy
 * it; here only a failed purchase (IAPException) re-enables them.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using System.Linq;
using UnityEngine.Purchasing;

public class QuantaStoreElement : MonoBehaviour  
{
    enum Type
    {
		Unknown,
        OrdinaryQuantaPack,
        OfferBundle
    }

    public Image m_image;
    public Text m_amountText;
    public Text m_titleText;
    public Text m_priceText;
    public Text m_discountText;

    Type m_type = Type.Unknown;
	OfferBundle m_bundle = null;

    const string term = "Quanta store/Quanta pack {0}/Title";

    public void Awake()
    {
    }

    public void createOfferBundle(OfferBundle bundle)
    {
        PSLog.IAP.V("QuantaStoreElement createOfferBundle begin");

        float total = 1.0f;
        
        m_bundle = bundle;
        // Bundles flagged defaultOffer count as ordinary quanta packs; every other bundle is an
        // offer bundle.
        m_type = m_bundle.defaultOffer ? Type.OrdinaryQuantaPack : Type.OfferBundle;
        
        PSLog.IAP.V("QuantaStoreElement createOfferBundle GetProductByID");
        Product product = Singleton<IAPController>.instance.GetProductByID(m_bundle.iapProductId);
        PSLog.IAP.V("QuantaStoreElement createOfferBundle setSprite");
        Singleton<GameData>.instance.setSpriteIfDifferent(m_image, m_bundle.quantaStoreIconName, -1, eSpriteSize.Big);
        // An empty or null store title falls back to the bundle's nameId.
        m_titleText.text = !string.IsNullOrEmpty(m_bundle.quantaStoreTitle) ? m_bundle.quantaStoreTitle : m_bundle.nameId;

        PSLog.IAP.V("QuantaStoreElement createOfferBundle getAllQuanta");
        // The shown amount is instant quanta plus the summed daily quanta of all offer elements,
        // so 100 instant and daily elements totalling 50 show 150; the 1.0 set above is always
        // overwritten.
        total = m_bundle.getAllInstantQuantaFromElements();
        total += m_bundle.getOfferElements().Sum(x => x.getDailyQuantaSumAmount());

        m_amountText.text = total.ToString();

        int bestPercent;
        int mostElement;
        m_bundle.getDiscountPercents(out bestPercent, out mostElement);

        PSLog.IAP.V("QuantaStoreElement createOfferBundle discountPercent > 0");
		if (m_bundle.quantaStoreExtraText != null) {
			PSLog.IAP.V("QuantaStoreElement GetTranslation " + m_bundle.quantaStoreExtraText, bestPercent, mostElement);
		}
        // Without extra text, or when the term has no translation (null), the discount line is
        // hidden; otherwise the translation is a format string where {0} is the best percent and
        // {1} the most element value.
        string discountStr = (m_bundle.quantaStoreExtraText != null) ? LocalizationManager.GetTermTranslation(m_bundle.quantaStoreExtraText) : null;

        PSLog.IAP.V("QuantaStoreElement createOfferBundle 4");
        if (discountStr != null)
        {
            PSLog.IAP.V("QuantaStoreElement createOfferBundle 4.1");
            m_discountText.text = string.Format(discountStr, bestPercent, mostElement);
            PSLog.IAP.V("QuantaStoreElement createOfferBundle 4.2");
            m_discountText.gameObject.SetActive(true);
        }
        else
        {
            m_discountText.gameObject.SetActive(false);
        }

        PSLog.IAP.V("QuantaStoreElement createOfferBundle 5");
        m_priceText.text = m_bundle.getPriceString();

        PSLog.IAP.V("QuantaStoreElement createOfferBundle end");
    }

    public void onClick()
    {
        // When the bundle shows its offer instead, no purchase starts and the buttons stay
        // enabled.
        if (m_bundle.showOfferNow())
        {
            return;
        }

        QuantaStoreScreen.EnableButtons(false);
        OfferBundleDialog.EnableButtons(false);

        try
        {
            Singleton<IAPController>.instance.BuyOffer(m_bundle);
        }
        catch (IAPException e)
        {
            GUIController.instance.hideScreen(ScreenType.quantaStore);
            QuantaStoreScreen.EnableButtons(true);
            OfferBundleDialog.EnableButtons(true);
            PSLog.IAP.E("InApp Purchase Failed, offerid: {0} packid: {1} - Exception: {2}", m_bundle.nameId, m_bundle.iapProductId, e.Message);
        }
    }
}
