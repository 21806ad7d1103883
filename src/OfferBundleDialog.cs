using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Pops one offer bundle up: its title, the time it has left, and a store tile whose click buys
/// it (the tile's OfferBundle.showOfferNow answers false while this dialog shows the bundle).
/// Closing it moves the offer queue on.
/// </summary>
public class OfferBundleDialog : CWScreen
{
    public Text m_titleText;
    public Text m_timeLeftText;
    public QuantaStoreElement m_storeElement;

    private static OfferBundleDialog s_instance = null;
    private OfferBundle m_bundle = null;

    private void Awake()
    {
        s_instance = this;
    }

    private void OnDestroy()
    {
        if (s_instance == this)
        {
            s_instance = null;
        }
    }

    /// <summary>
    /// Shows the bundle in the dialog; false when the dialog cannot be shown.
    /// </summary>
    public static bool show(OfferBundle bundle)
    {
        if (GUIController.instance == null || bundle == null)
        {
            return false;
        }
        OfferBundleDialog dialog = null;
        GUIController.instance.getScreenByType(ScreenType.offerBundleDialog, screen => dialog = screen as OfferBundleDialog);
        if (dialog == null)
        {
            return false;
        }
        dialog.create(bundle);
        GUIController.instance.showScreen(ScreenType.offerBundleDialog);
        return dialog.isVisible();
    }

    public static bool isShowing(OfferBundle bundle)
    {
        return s_instance && s_instance.isVisible() && s_instance.m_bundle == bundle;
    }

    public static void EnableButtons(bool enable)
    {
        if (!s_instance)
        {
            return;
        }
        foreach (Button button in s_instance.GetComponentsInChildren<Button>(true))
        {
            button.interactable = enable;
        }
    }

    public void create(OfferBundle bundle)
    {
        m_bundle = bundle;
        if (m_titleText)
        {
            m_titleText.text = !string.IsNullOrEmpty(bundle.quantaStoreTitle) ? bundle.quantaStoreTitle : bundle.nameId;
        }
        if (m_storeElement)
        {
            m_storeElement.createOfferBundle(bundle);
        }
        updateTimeLeft();
    }

    private void Update()
    {
        if (m_bundle == null || !isVisible())
        {
            return;
        }
        // An offer that ran out or sold out meanwhile cannot be bought any more.
        if (!m_bundle.isActive())
        {
            onCloseButton();
            return;
        }
        updateTimeLeft();
    }

    private void updateTimeLeft()
    {
        if (!m_timeLeftText)
        {
            return;
        }
        bool timed = m_bundle != null && m_bundle.endTime != 0;
        m_timeLeftText.gameObject.SetActive(timed);
        if (timed)
        {
            int secondsLeft = (int)Math.Max(0L, (long)m_bundle.endTime - TimeUtil.UtcNowInUnix());
            m_timeLeftText.text = HumanReadableTimer.formatTime(secondsLeft);
        }
    }

    public void onCloseButton()
    {
        hide();
        Singleton<OfferController>.instance.showNextOffer();
    }
}
