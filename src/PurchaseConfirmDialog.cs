/*
 * Fills in a confirmation dialog for a purchased offer bundle. The bundle's localized
 * onPurchasedText is split at its "{0}" placeholder into a leading and a trailing text. Between
 * them, the dialog shows the total daily quanta from the bundle's elements. Closing the dialog
 * hides it and asks OfferController for the next offer.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class PurchaseConfirmDialog : CWScreen
{
    [SerializeField]
    private Text m_preQuantaText;

    [SerializeField]
    private GameObject m_dailyQuantaHolder;

    [SerializeField]
    private Text m_dailyQuantaAmount;

    [SerializeField]
    private Text m_postQuantaText;

    private OfferBundle m_bundle = null;

    public void create(OfferBundle bundle)
    {
        m_bundle = bundle;
        if (m_bundle == null)
        {
            return;
        }

        // With no purchase text, the dialog hides all three parts.
        if (string.IsNullOrEmpty(m_bundle.onPurchasedText))
        {
            if (m_preQuantaText)
            {
                m_preQuantaText.gameObject.SetActive(false);
            }

            if (m_dailyQuantaHolder)
            {
                m_dailyQuantaHolder.gameObject.SetActive(false);
            }

            if (m_postQuantaText)
            {
                m_postQuantaText.gameObject.SetActive(false);
            }
        }
        else
        {
            string localizedText = I2.Loc.LocalizationManager.GetTermTranslation(m_bundle.onPurchasedText);

            // "A{0}B" splits into "A" and "B". Because empty entries are removed, a text that
            // starts or ends with the placeholder yields only one piece, and the two later parts
            // are then hidden.
            var descSplitted = localizedText.Split(new string[] { "{0}", " {0} " }, System.StringSplitOptions.RemoveEmptyEntries);
            if (m_preQuantaText)
            {
                m_preQuantaText.text = descSplitted[0];
                m_preQuantaText.gameObject.SetActive(true);
            }

            if (m_dailyQuantaHolder)
            {
                // Avoid ambiguous quanta text displays.
                var hasMore = descSplitted.Length > 1;
                m_dailyQuantaHolder.gameObject.SetActive(hasMore);

                if (m_dailyQuantaHolder.gameObject.activeSelf && m_dailyQuantaAmount)
                {
                    var elements = m_bundle.getOfferElements();
                    // Adds up effectAmount over the DailyQuanta elements and rounds the sum, so
                    // 2.5 plus 2.5 shows as 5.
                    int count = Mathf.RoundToInt(elements.Sum(x => x.effectType == OfferElement.EffectType.DailyQuanta ? x.effectAmount : 0));
                    m_dailyQuantaAmount.text = count.ToString();
                }
            }
            if (m_postQuantaText)
            {
                // Avoid ambiguous quanta text displays.
                var hasMore = descSplitted.Length > 1;
                m_postQuantaText.gameObject.SetActive(hasMore);

                if(m_postQuantaText.gameObject.activeSelf)
                {
                    // The null first argument turns any remaining {0} into an empty string, while
                    // {1} becomes the rounded duration: "for {1} days" with 6.6 gives "for 7
                    // days".
                    m_postQuantaText.text = string.Format(descSplitted[1], null, Mathf.RoundToInt(bundle.getDailyQuantaDurationDays()));
                }
            }
        }
    }

    public void onCloseButtonClicked()
    {
        // The dialog is hidden before the next offer is requested.
        hide();

        Singleton<OfferController>.instance.showNextOffer();
    }
}
