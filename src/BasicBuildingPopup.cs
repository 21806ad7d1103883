/*
 * Popup that hangs under a building on the playfield. While the building is placed but not yet
 * bought, it shows buy and discard buttons. Otherwise it shows a resource-collection button and an
 * upgrade-available icon. Start finds the parent Miner and Building and caches the animator
 * parameter hash. Update runs every frame: it rescales the icon for zoom and then picks a branch
 * from the building's upgrade state and selection. Buying queues the building's pending economy
 * operation and fires it when it can be paid, or in tutorial; otherwise a buy-missing dialog
 * opens. Discarding removes the building and resets the pending placement and input.
 */
using UnityEngine;
using UnityEngine.UI;

public class BasicBuildingPopup : PopupController
{
    /// <summary>
    /// Static, so the hash is computed once and shared by every popup; -1 marks it as not yet
    /// computed.
    /// </summary>
    private static int m_triggerId = -1;
    private const string c_triggerName = "Has enough resources";

    [Header("Overlay icons")]
    [PopupButtonVisible(BaseType.HomeBase)]
    public Image m_upgradeAvailableIcon;

    public Animator m_upgradeAvailableAnimator;

    [PopupButtonVisible(BaseType.HomeBase , BaseType.TutorialAlways)]
    public Button m_buttonUpResource;
    public Image m_buttonUpIcon;
    public EnabledDisabledGraphic m_enableDisableUpResourceButton;
    public EnabledDisabledGraphic m_enableDisableUpResourceImage;

    [Header("Buttons")]
    [PopupButtonVisible(BaseType.HomeBase , BaseType.TutorialAlways)]
    public Button m_buttonBuy;
    [PopupButtonVisible(BaseType.HomeBase , BaseType.TutorialAlways)]
    public Button m_buttonDiscardBuy;

    bool m_buildingShouldCareAboutResources;

    bool? m_upgradeAnimatorAvailableColor;

    public override void Start()
    {
        base.Start();
        if(m_triggerId == -1)
        {
            m_triggerId = Animator.StringToHash(c_triggerName);
        }
        // The icon starts hidden; setUpgradeAnimator decides later whether to show it.
        m_upgradeAvailableIcon.gameObject.SetActive(false);
        m_miner = gameObject.GetComponentInParent<Miner>();
        m_building = gameObject.GetComponentInParent<Building>();
        // Without a Building parent, setup stops here, and Update also returns early on every
        // frame.
        if (m_building == null)
        {
            return;
        }

        // Buildings with a weapon show the icon from upgradeAvailable(true), others from
        // upgradeAvailable(false).
        m_buildingShouldCareAboutResources = m_building.hasWeapon;
        if (m_building.m_upgradeTypeInProgess != Building.eUpgradeProcessType.None)
        {
            m_building.getUpgradingIcon();
        }

        if (m_miner != null)
            Singleton<GameData>.instance.setSpriteIfDifferent(m_buttonUpIcon, m_miner.m_miningType.ToString().ToLower(), -1, eSpriteSize.Big);

        // A building already selected when the popup starts gets its selection handling right
        // away.
        if (m_building.isSelected)
        {
            onBuildingSelected();
        }

        // The image's disabled look uses saturation 0, while the button's disabled saturation is
        // reset every frame in Update.
        m_enableDisableUpResourceImage.m_disabledSaturation = 0f;
    }

    public void Update()
    {
        setZoomLevel();
        // Zoom is applied before this check, so the scale stays current even on frames where
        // setShowType stops the rest.
        if (m_building == null || !setShowType())
            return;

        // For an unbought building, buy and discard are shown and arranged in an arc. Buy is
        // disabled and desaturated only while the building is selected at a position the playfield
        // rejects.
        if (m_building.m_upgradeTypeInProgess == Building.eUpgradeProcessType.NotBoughtYet)
        {
            showButton(m_buttonBuy, true);
            showButton(m_buttonDiscardBuy, true);
            placeButtonsInArc();
            if (m_buttonBuy)
            {
                bool isBuildingPosInValid = m_building.isSelected && !BasicSingleton<Playfield>.instance.isBuildingPosValid(m_building, m_building.position);

                m_buttonBuy.interactable = !isBuildingPosInValid;

                MaterialSaturator mat = m_buttonBuy.GetComponent<MaterialSaturator>();
                if (mat)
                {
                    mat._saturation = isBuildingPosInValid ? 0f : 1f;
                }
            }
        }
        else if (m_building.isSelected)
        {
            // A selected building hides both indicators.
            showIndicator(m_buttonUpResource, false);
            showIndicator(m_upgradeAvailableIcon, false);
        }
        else
        {
            // The button shows only when no deploy is pending, enough has been harvested, and no
            // upgrade is running; its look is refreshed only when showIndicator returns true.
            if (showIndicator(m_buttonUpResource,
                    BasicSingleton<Playfield>.instance.isNoBuildingDeployPending() && hasEnoughHarvestedToShowUpButton() &&
                    m_building.m_upgradeTypeInProgess == Building.eUpgradeProcessType.None))
            {
                bool hasEnoughHarvestedToShowTheInnerButton = hasEnoughHarvestedToShowInnerButton();

                bool playerHasMoreCapacity = hasPlayerMoreCapacity();

                // With enough harvested for the inner button, disabled saturation is 1, so the
                // button stays colored even when capacity is full. Otherwise a full capacity also
                // desaturates it.
                float harvestedSaturation = hasEnoughHarvestedToShowTheInnerButton ? 1f : 0f;

                m_enableDisableUpResourceButton.m_disabledSaturation = harvestedSaturation;
                m_enableDisableUpResourceButton.changeGraphic(playerHasMoreCapacity);
                m_enableDisableUpResourceImage.changeGraphic(playerHasMoreCapacity);
            }

            setUpgradeAnimator();

            // Once an upgrade has a start time, a timer still faded out is forced fully visible
            // and interactable.
            if (m_building.m_activeStartUpgradeUTC.Ticks != 0 && m_building.m_humanReadableTimer != null &&
                m_building.m_humanReadableTimer.canvasGroup.alpha != 1)
            {
                m_building.m_humanReadableTimer.canvasGroup.alpha = 1;
                m_building.m_humanReadableTimer.canvasGroup.interactable = true;
            }
        }
    }

    void OnEnable()
    {
        // Forcing an update re-applies the animator flag after the popup is re-enabled.
        setUpgradeAnimator(true);
    }

    void setUpgradeAnimator(bool forceUpdate =false)
    {
        if (m_building && m_upgradeAvailableIcon && m_building.m_upgradeTypeInProgess != Building.eUpgradeProcessType.NotBoughtYet && !m_building.isSelected)
        {
            bool showUpgradeAvailable = upgradeAvailable(true);

            // This is true when the icon was inactive or an update is forced. It is then ANDed
            // with showIndicator's result, so it only stays true when that call also returns true.
            bool forceUpdateShowIndicator = !m_upgradeAvailableIcon.gameObject.activeSelf  || forceUpdate;

            // The animator flag below always uses upgradeAvailable(true), even for buildings that
            // show the icon from upgradeAvailable(false).
            if (m_buildingShouldCareAboutResources)
            {
                forceUpdateShowIndicator &= showIndicator(m_upgradeAvailableIcon, showUpgradeAvailable);
            }
            else
            {
                forceUpdateShowIndicator &= showIndicator(m_upgradeAvailableIcon, upgradeAvailable(false));
            }


            // On the first call the flag is set only once the animator is initialized; until then
            // the cache stays null and the next call tries again.
            if (m_upgradeAnimatorAvailableColor == null)
            {
                if (m_upgradeAvailableAnimator && m_upgradeAvailableAnimator.isInitialized)
                {
                    m_upgradeAnimatorAvailableColor = showUpgradeAvailable;
                    m_upgradeAvailableAnimator.SetBool(m_triggerId, showUpgradeAvailable);
                }
            }
            else if (m_upgradeAnimatorAvailableColor.Value != showUpgradeAvailable || forceUpdateShowIndicator)
            {
                m_upgradeAnimatorAvailableColor = showUpgradeAvailable;
                m_upgradeAvailableAnimator.SetBool(m_triggerId, showUpgradeAvailable);
            }
        }
    }

    public override float setZoomLevel()
    {
        base.setZoomLevel();
        if (m_upgradeAvailableIcon)
        {
			// The scale is linear in the field-of-view value. Example: value 60, multiplier 0.01
			// and offset 0.2 give a uniform scale of 0.8.
			float upgAvailableMultipliedZoom = m_fovValue.value * m_upgAvailableCamDistanceToZoomMultiplier + m_upgAvailableCamDistanceToZoomOffset;

            m_upgradeAvailableIcon.transform.localScale = new Vector3(upgAvailableMultipliedZoom, upgAvailableMultipliedZoom, upgAvailableMultipliedZoom);
        }
        return m_fovValue.value;
    }

    public void onClickBuyButton()
    {
        // The operation is queued before the check. Since && binds tighter than ||, tutorial mode
        // alone is enough to fire it.
        PendingEconomyOperation pendingOperation = m_building.m_pendingEcOp;
        Singleton<EconomyController>.instance.queueOperation(pendingOperation);
        if (pendingOperation.m_economyData.isFulfilled(1) && pendingOperation.canUseBuildTeamIfRequired() || Singleton<StoryController>.instance.isInTutorialMode())
        {
            Singleton<EconomyController>.instance.firePendingOperation();
        }
        else
        {
            Debug.LogFormat("Not enough resources to start building. {0}", pendingOperation.m_economyData);
            // The confirm dialog is registered to be shown again after the store. The callback
            // fills the dialog only when the opened screen is a SmallCommonConfirmDialog.
            QuantaStoreScreen.setScreenNameToReShow(ScreenType.confirmDialog);
            GUIController.instance.showScreen(ScreenType.confirmDialog, delegate(CWScreen screen)
            {
                SmallCommonConfirmDialog smallDialog = screen as SmallCommonConfirmDialog;
                if (smallDialog != null)
                {
                    smallDialog.createBuyMissing();
                }
            });
        }
    }

    public void onClickDiscardBuyButton()
    {
        BasicSingleton<Playfield>.instance.removeBuilding(m_building);
        // Clearing the reference makes Update return early from now on.
        m_building = null;

        BasicSingleton<Playfield>.instance.m_aboutToBuy = null;

        // Economy listeners are notified only when at least one is subscribed.
        if (Singleton<EconomyController>.instance.OnEconomyChanged != null)
        {
            Singleton<EconomyController>.instance.OnEconomyChanged();
        }

        BasicSingleton<InputManager>.instance.reset();
    }
}
