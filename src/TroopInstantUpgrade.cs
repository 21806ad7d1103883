using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

/**
* This is for the button in the Troops Screen that can be used to speed
* up the creation of Troops or fill them up to max capacity.
*/
public class TroopInstantUpgrade : MonoBehaviour, IOnCWScreenEnable, IOnCWScreenDisable
{
    public Button m_instantButton; //!< Button to instantly upgrade the Troops
    public Text m_instantQuantaAmountText; //!< Text element for display the instant upgrade cost
    public Button m_reinforceButton; //!< Button to reinforce all Troops
    public Button m_reduceTimeButton; //!< Button to reduce Troop production time by watching a video ad
    public Text m_reduceTimeText; //!< Text to show how much the timer will be reduced
    private int m_quantaAmountToDisplay; //!< How much quanta will be spent if the instant button is clicked
    private bool m_hasInProgress = false; //!< True if there are Troops in the process of being produced
    private bool m_hasNotFull = false; //!< True if there are Troops that can be reinforced

    /// <summary>
    /// Starts true so the first Update after creation recalculates even if no event has fired yet.
    /// </summary>
    private bool m_updateButtonsOnNextFrame = true;

    void Awake()
    {
        //Store this instance for requesting updates
        m_instances.Add(this);
    }

    void OnDestroy()
    {
        m_instances.Remove(this);
    }

    void OnEnable()
    {
        OnCWScreenEnable();
    }

    public void OnCWScreenEnable()
    {
        updateButtonVisibilities();
        // Buttons are refreshed immediately and again next frame, so state that changes while the
        // screen opens is still picked up.
        m_updateButtonsOnNextFrame = true;

        // Listen to economy changes
        Singleton<EconomyController>.instance.OnEconomyChanged += requestUpdate;
        //Listen to story changes
        Singleton<StoryController>.instance.onTutorialChanged += requestUpdate;

        //listen to changes affecting video ads timer modifications
        AdsManager.instance.RegisterToProfileAvaibilityChange(AdsManager.Placement.ShortenTroopTrainingTime, adsAvaibilityChangeCallback);
    }

    void OnDisable()
    {
        OnCWScreenDisable();
    }

    public void OnCWScreenDisable()
    {
        // Make sure singleton hasn't been destroyed.
        if (!Singleton<EconomyController>.m_appQuit && Singleton<EconomyController>.isCreated())
        {
            Singleton<EconomyController>.instance.OnEconomyChanged -= requestUpdate;
        }
        if(!Singleton<StoryController>.m_appQuit && Singleton<StoryController>.isCreated())
        {
            Singleton<StoryController>.instance.onTutorialChanged -= requestUpdate;
        }

        AdsManager.instance.UnregisterFromProfileAvaibilityChange(AdsManager.Placement.ShortenTroopTrainingTime, adsAvaibilityChangeCallback);
    }

    //! Receiver for any events signaling updates
    public static void requestUpdate()
    {
        //Now we request an update
        foreach (var instance in m_instances)
        {
            instance.m_updateButtonsOnNextFrame = true;
        }
    }

    void Update()
    {
        if (m_updateButtonsOnNextFrame)
        {
            //Update the visibilities this frame
            m_updateButtonsOnNextFrame = false;
            updateButtonVisibilities();
        }
        else if (m_hasInProgress && m_instantQuantaAmountText != null)
        {
            //Update only the instant-upgrade button

            m_quantaAmountToDisplay = PrefabSingleton<CWPlayer>.instance.getTroops().Sum(x => (x != null && !x.hasNoType() && x.m_unitCount < x.getMaxUnitCount() && !x.m_isLandingPadUpgrading && x.isLoading()) ? (int)x.calculateRemainingRushQuanta(-999.0f) : 0);

            // A zero cost means every loading troop has finished, so a full refresh is requested
            // to hide the instant button.
            if (m_quantaAmountToDisplay == 0)
            {
                m_hasInProgress = false;
                requestUpdate();
            }
            else
            {
                m_instantQuantaAmountText.text = m_quantaAmountToDisplay.ToString();
            }
        }
    }

    //! Updates the appearance of this object
    public void updateButtonVisibilities()
    {
        // Reset for recalculation
        m_quantaAmountToDisplay = 0;
        m_hasInProgress = false;
        m_hasNotFull = false;

        // True when there is no story controller or the tutorial is not running; it is then also
        // required that the galaxy map camera is active.
        bool isBaseOrTutorialPhase
            = !Singleton<StoryController>.isCreated()
            || !Singleton<StoryController>.instance.isInTutorialMode();
        bool isTroopsscreenCalledFromMap
            = BasicSingleton<GalaxyMapController>.isCreated()
            && BasicSingleton<GalaxymapCameraController>.instance.gameObject != null
            && BasicSingleton<GalaxymapCameraController>.instance.gameObject.activeInHierarchy;

        isBaseOrTutorialPhase = isBaseOrTutorialPhase && isTroopsscreenCalledFromMap;
        if (isBaseOrTutorialPhase || Singleton<GameController>.instance.isAtHomeBase())
        {
            foreach (var troop in PrefabSingleton<CWPlayer>.instance.getTroops())
            {
                // Troops that are missing, have no type, are already full or have a landing pad
                // upgrading count toward neither button.
                if (troop == null
                || troop.hasNoType()
                || troop.m_unitCount >= troop.getMaxUnitCount()
                || troop.m_isLandingPadUpgrading)
                {
                    continue;
                }

                if (troop.isLoading())
                {
                    m_hasInProgress = true;
                    m_quantaAmountToDisplay += (int)troop.calculateRemainingRushQuanta(-999.0f);

                    // A loading troop still counts as reinforcable when the batch being built
                    // leaves it short, e.g. 4 units plus 3 building with a maximum of 10.
                    if (troop.m_unitCount + troop.m_buildAmount < troop.getMaxUnitCount())
                    {
                        m_hasNotFull = true;
                    }
                }
                else
                {
                    m_hasNotFull = true;
                }
            }
        }

        if (m_instantButton)
        {
            m_instantButton.gameObject.SetActive(m_hasInProgress);
        }

        if (m_instantQuantaAmountText)
        {
            m_instantQuantaAmountText.text = m_quantaAmountToDisplay.ToString();
        }

        if (m_reinforceButton)
        {
            m_reinforceButton.gameObject.SetActive(m_hasNotFull);
        }

        updateVideoAdElements();
    }

    //! Button event for the instant build/reinforce
    public void onClick(bool instantButtonClicked)
    {
        EconomyData data = new EconomyData();
        PendingEconomyOperation op = new PendingEconomyOperation();

        if (instantButtonClicked)
        {
            op.m_operationType = PendingEconomyOperation.eOperationType.RushAllTroops;
            // Charges the cost computed on the last update, so the confirm dialog shows the amount
            // that was on the button.
            data.m_quanta = m_quantaAmountToDisplay;
        }
        else
        {
            op.m_operationType = PendingEconomyOperation.eOperationType.ReinforceAllTroops;
            // The iridium cost for reinforcing is written straight into the economy data through
            // the out parameter.
            PrefabSingleton<CWPlayer>.instance.getReinforcableTroops(null, out data.m_iridium);
        }
        op.m_timedUpgrade = false;
        op.m_economyData = data;

        Singleton<EconomyController>.instance.queueOperation(op);

        QuantaStoreScreen.setScreenNameToReShow(null); // Setting this to null because this value will get consumed in every dialog after purchase call. (When from the store we use this to call the purchase dialog again in case you are low on quanta.)
        GUIController.instance.showScreen(ScreenType.confirmDialog, (screen) => {
            // Construct the screen
                var confirmScreen = screen as SmallCommonConfirmDialog;
                if(confirmScreen == null)
                {
                    return;
                }

                if(instantButtonClicked)
                {
                    confirmScreen.createRush(false);
                }
                else
                {
                    confirmScreen.createReinforce();
                }
        });
    }

    private void adsAvaibilityChangeCallback(bool available)
    {
        updateVideoAdElements();
    }

    public void updateVideoAdElements()
    {
        bool adsAvailable = CWAdsHelper.isShortenTroopTrainingTime();
        var adData = AdsManager.instance.GetAdProfile(AdsManager.Placement.ShortenTroopTrainingTime);
        // Without a profile or with no float variables the ad button stays hidden; the first float
        // is the amount of time cut.
        if(adData == null || adData.GetFloatVariables() == null || adData.GetFloatVariables().Count == 0)
        {
            adsAvailable = false;
        }
        else
        {
            if(m_reduceTimeText)
            {
                // The value is negated before formatting so the label reads as a reduction.
                m_reduceTimeText.text = HumanReadableTimer.formatTime(-Mathf.RoundToInt(adData.GetFloatVariables()[0]), false, 2);
            }
        }

        bool reduceButtonEnabled = m_hasInProgress && adsAvailable;

        if(m_reduceTimeButton)
        {
            var wasActive = m_reduceTimeButton.gameObject.activeSelf;
            m_reduceTimeButton.gameObject.SetActive(reduceButtonEnabled);

            var screen = GetComponent<CWScreen>();
            // An ad is offered only when the button newly appears on a visible homebase or map
            // screen, not on every refresh.
            if(reduceButtonEnabled && !wasActive && screen && screen.isVisible())
            {
                if(screen.m_sceenType == ScreenType.homebase)
                {
                    AdsManager.instance.OfferAd(GameStats.AdsScreen.Homebase, AdsManager.Placement.ShortenTroopTrainingTime);
                }
                else if (screen.m_sceenType == ScreenType.map)
                {
                    AdsManager.instance.OfferAd(GameStats.AdsScreen.GalaxyMap, AdsManager.Placement.ShortenTroopTrainingTime);
                }
            }
        }
    }

    public void onReduceTimeClicked()
    {
        if(m_reduceTimeButton)
        {
            // Hidden at once so the ad cannot be requested twice while it loads.
            m_reduceTimeButton.gameObject.SetActive(false);
        }

        var adProfile = AdsManager.instance.GetAdProfile(AdsManager.Placement.ShortenTroopTrainingTime);
        if (adProfile == null || adProfile.GetFloatVariables() == null || adProfile.GetFloatVariables().Count == 0)
        {
            return;
        }

        AdsManager.instance.ShowAd(AdsManager.Placement.ShortenTroopTrainingTime,
            // onAdFinished
            () =>
            {
                // The reward is delayed to the scheduler instead of running inside the ad
                // callback.
                Singleton<Scheduler>.instance.DelayAction(() =>
                {
                    SystemMessages.setTroopLoadingCollectMode();

                    CWAdsHelper.showAcquiredSystemMessage(AdsManager.Placement.ShortenTroopTrainingTime);
                    updateVideoAdElements();
                    // Reads the reduction from the profile captured at click time, not from a
                    // profile fetched after the ad.
                    float reducePercent = adProfile.GetFloatVariables()[0];
                    PrefabSingleton<CWPlayer>.instance.reduceVideoAdsTimeFromTroopTraining(reducePercent);
                    SystemMessages.flushLoadingFinished();
                }, 0.0f);
            },
        // onAdFailed
            updateVideoAdElements,
        // onAdRequestFailed
            updateVideoAdElements,
        // onSkipAdsClicked
            updateVideoAdElements);
    }

    private static HashSet<TroopInstantUpgrade> m_instances = new HashSet<TroopInstantUpgrade>(); //!< Current instances of this monobehaviour
}
