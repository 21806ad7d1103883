/*
 * Drives the scout screen shown when visiting a planet. prepare decides which of the attack,
 * leaderboard and alliance buttons appear, based on the active planet and how the visit began. It
 * also shows the iridium attack cost, coloured by whether the player can pay, and sets up the
 * video ad booster offer. The ad block is refreshed by updateVideoAdElements, which is called from
 * prepare, from the availability callback registered in Awake and from each ad outcome. prepare
 * caches the attack cost that onAttackButton later hands to the galaxy map, so prepare has to run
 * before an attack. The static instance points to the last awakened screen and is cleared only by
 * that same object.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class ScoutScreenController : CWScreen
{
    /// <summary>
    /// Attack cost cached by prepare and passed to attackPlanet; until prepare runs it is a fresh,
    /// empty EconomyData.
    /// </summary>
    private EconomyData m_attackEconomy = new EconomyData();
    public Text m_attackCost;
    public Color m_missingAmountColor;
    public Color m_enoughAmountColor;
    public PlayerPanel m_playerPanel;
    public Button m_attackButton;
    public Button m_leaderboardButton;
    public Button m_allianceButton;

    public static ScoutScreenController instance = null;

    [Header("Video Advertisements")] public GameObject m_videoAdsHolder;
    public Text m_videoAdsText;
    public Button m_videoAdsButton;
    public GameObject m_videoAdsAvailableImage;
    public GameObject m_videoAdsAcquiredImage;
    /// <summary>
    /// Prefix of the localization term for the ad text; the booster type name is appended to it, so
    /// each booster type needs its own term under this prefix.
    /// </summary>
    private const string m_videoAdTerm = "Video Ads/Scout button/";

    private void Awake()
    {
        instance = this;
        // Registered here and removed in OnDestroy with the same placement and method, so the
        // callback is attached for exactly the lifetime of this screen.
        AdsManager.instance.RegisterToProfileAvaibilityChange(AdsManager.Placement.BoosterForNextBattle, adsAvaibilityChangeCallback);
    }

    private void OnDestroy()
    {
        // The static reference is cleared only if it still points to this object, so a newer
        // screen that has already replaced it stays reachable.
        if (instance == this)
        {
            instance = null;
        }
        AdsManager.instance.UnregisterFromProfileAvaibilityChange(AdsManager.Placement.BoosterForNextBattle, adsAvaibilityChangeCallback);
    }

    public void onMapButton()
    {
        // The return to the map runs only after the hide has finished, through the hide callback.
        hideWithCallback(delegate { Singleton<GameController>.instance.goBackFromScout(); });
    }

    public void onAttackButton()
    {
        BasicSingleton<GalaxyMapController>.instance.attackPlanet(Singleton<GameController>.instance.activePlanet, m_attackEconomy);
    }

    public void onLeaderboardButton()
    {
        GUIController.instance.showScreen(ScreenType.leaderboard);
    }

    public void onAllianceButton()
    {
        GUIController.instance.showScreen(ScreenType.alliances);
    }

    public void prepare()
    {
        bool isFromAlliance = Singleton<GameController>.instance.isVisitFromAlliance();
        bool isFromChat = Singleton<GameController>.instance.isVisitFromChat();
        
        // Worked cases: an attackable planet on a non-chat visit shows only attack. A
        // non-attackable planet on a non-chat visit shows leaderboard, plus alliance when the
        // visit came from an alliance. On a chat visit, attack and leaderboard are hidden, and
        // alliance shows only for a non-attackable planet on an alliance visit.
        m_attackButton.gameObject.SetActive(Singleton<GameController>.instance.activePlanet.canBeAttacked && !isFromChat);
        m_leaderboardButton.gameObject.SetActive(!Singleton<GameController>.instance.activePlanet.canBeAttacked && !isFromChat);
        m_allianceButton.gameObject.SetActive(!Singleton<GameController>.instance.activePlanet.canBeAttacked && isFromAlliance);

        // The panel is filled only when both the panel and an active planet exist.
        if (m_playerPanel != null && Singleton<GameController>.instance.activePlanet != null)
        {
            m_playerPanel.setPlanet(Singleton<GameController>.instance.activePlanet);
        }

        m_attackEconomy = Singleton<GameData>.instance.getPlanetAttackCost();
        if (m_attackCost)
        {
            // The player has enough when profile iridium is at least the cost, e.g. 50 against a
            // cost of 50 counts as enough; the outline is switched on only when the player is
            // short.
            bool isEnough = PrefabSingleton<CWPlayer>.instance.m_playerProfile.iridium >= m_attackEconomy.m_iridium;
            m_attackCost.text = m_attackEconomy.m_iridium.ToString();
            m_attackCost.color = isEnough ? m_enoughAmountColor : m_missingAmountColor;

            Outline outline = m_attackCost.GetComponent<Outline>();
            if (outline)
            {
                outline.enabled = !isEnough;
            }
        }
        
        if (m_videoAdsAvailableImage)
        {
            m_videoAdsAvailableImage.SetActive(false); // because of animations
        }

        // After the reset above, this call re-enables the available image if the offer applies;
        // the check below reads that result to decide whether to report the offer.
        updateVideoAdElements();

        // activeInHierarchy also requires the holder and all parents to be active, so the offer is
        // reported only when the ad block is really showing.
        if (m_videoAdsAvailableImage && m_videoAdsAvailableImage.activeInHierarchy)
        {
            AdsManager.instance.OfferAd(GameStats.AdsScreen.Scout, AdsManager.Placement.BoosterForNextBattle);
        }
    }

    //---------------------------------------------------------------------------
    // CALLBACKS
    //---------------------------------------------------------------------------

    private void adsAvaibilityChangeCallback(bool available)
    {
        // The block is refreshed first so the image state reflects the new availability; then an
        // offer is reported only for a visible screen and an ad that has just become available.
        updateVideoAdElements();

        if (isVisible() && available && m_videoAdsAvailableImage && m_videoAdsAvailableImage.activeInHierarchy)
        {
            AdsManager.instance.OfferAd(GameStats.AdsScreen.Scout, AdsManager.Placement.BoosterForNextBattle);
        }
    }

    public void updateVideoAdElements()
    {
        // Nothing changes while the screen is hidden, so the ad block keeps its last state until a
        // later call on a visible screen.
        if (!isVisible())
            return;

        CWADSBoosterType boosterType;
        CWADSBoosterState state;
        float percentage;

        // The booster applies only on an attackable Scavenger planet with a nonzero id that is not
        // a resource base, outside tutorial mode and not on an alliance visit.
        bool isBoosterAvailabeForGameType = Singleton<GameController>.instance.activePlanet.canBeAttacked &&
                                            Singleton<GameController>.instance.activePlanet.planetid != 0 &&
                                            Singleton<GameController>.instance.activePlanet.GetPlanetOwnerType() == ePlanetOwnerType.Scavenger &&
                                            !Singleton<GameController>.instance.activePlanet.isResourceBase() &&
                                            !Singleton<StoryController>.instance.isInTutorialMode() &&
                                            !Singleton<GameController>.instance.isVisitFromAlliance();

        CWAdsHelper.GetBoosterState(out boosterType, out percentage, out state);

        // MaxValue is treated as no booster type. Acquired does not require a ready ad provider
        // while available does; either one shows the block.
        bool videoElementIsAcquired = isBoosterAvailabeForGameType && state == CWADSBoosterState.ACQUIRED && boosterType != CWADSBoosterType.MaxValue;
        bool videoElementIsAvailable = isBoosterAvailabeForGameType && AdsManager.instance.IsAdProviderReady() && state == CWADSBoosterState.AVAILABLE && boosterType != CWADSBoosterType.MaxValue;
        bool videoElementActive = videoElementIsAvailable || videoElementIsAcquired;

        if (m_videoAdsHolder)
        {
            m_videoAdsHolder.SetActive(videoElementActive);
        }
        if (videoElementActive)
        {
            if (m_videoAdsButton)
            {
                // An acquired booster keeps the block visible but disables the button and shows
                // the acquired image instead of the available one.
                m_videoAdsButton.interactable = !videoElementIsAcquired;
            }
            if (m_videoAdsText)
            {
                string term = string.Format("{0}{1}", m_videoAdTerm, boosterType.ToString());
                // The translated term is a format string whose {0} receives the percentage from
                // GetBoosterState, e.g. 25 is inserted into the text as "25".
                m_videoAdsText.text = string.Format(LocalizationManager.GetTermTranslation(term), percentage.ToString());
            }
            if (m_videoAdsAvailableImage)
            {
                m_videoAdsAvailableImage.SetActive(!videoElementIsAcquired);
            }
            if (m_videoAdsAcquiredImage)
            {
                m_videoAdsAcquiredImage.SetActive(videoElementIsAcquired);
            }
        }
    }

    public void onVideoAdsButtonClicked()
    {
        // Every outcome of the ad (finished, skipped or failed) ends with a refresh of the block;
        // only a finished ad first shows the acquired system message.
        AdsManager.instance.ShowAd(AdsManager.Placement.BoosterForNextBattle, onVideoAdFinished, onVideoAdSkipped, onVideoAdFailed, null);
    }

    private void onVideoAdFinished()
    {
        CWAdsHelper.showAcquiredSystemMessage(AdsManager.Placement.BoosterForNextBattle);
        updateVideoAdElements();
    }

    private void onVideoAdSkipped()
    {
        updateVideoAdElements();
    }

    private void onVideoAdFailed()
    {
        updateVideoAdElements();
    }
}
