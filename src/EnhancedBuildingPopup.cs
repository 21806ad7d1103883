using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// This prefab displays individual buttons whose functionality depends on the building selected.
/// </summary>
public class EnhancedBuildingPopup : PopupController
{
    /// <summary>
    /// Path under a Resources folder, loaded lazily by the instance getter.
    /// </summary>
    private const string m_enhancedPopupPrefabName = "Prefabs/GUI/BuildingPopupEnhanced";

    private BasicBuildingPopup m_parent;

    /* Prefab References */
    [Header("Labels")]
    /// <summary>
    /// Label with the name of the object.
    /// </summary>
    public GameObject m_headerLabel;

    /// <summary>
    /// Label with the level of the object.
    /// </summary>
    public GameObject m_levelLabel;

    public GameObject m_levelLabelBackground;

    public GameObject m_canvasLeft;
    public GameObject m_canvasRight;

    [PopupButtonVisible(BaseType.Scout)]
    public GameObject m_scoutHolder;
    public GameObject m_scoutHealthHolder;
    public Text m_scoutHealth;
    public GameObject m_scoutDpsHolder;
    public Text m_scoutDps;
    public Text m_scoutDpsHeader;

    [Header("Buttons")]
    /// <summary>
    /// Button to cancel an upgrade in progress.
    /// </summary>
    [PopupButtonVisible(BaseType.HomeBase)]
    public Button m_buttonCancelUpgrade;

    /// <summary>
    /// Button to upgrade the building to the next level.
    /// </summary>
    [PopupButtonVisible(BaseType.HomeBase)]
    public Button m_buttonUpgrade;

    /// <summary>
    /// Button to display information about the building.
    /// </summary>
    [PopupButtonVisible(BaseType.HomeBase, BaseType.OwnResourceBase)]
    public Button m_buttonInfo;

    /// <summary>
    /// Button to do something when the resource timer is done.
    /// </summary>
    [PopupButtonVisible(BaseType.HomeBase, BaseType.TutorialAlways)]
    public Button m_buttonResource;
    public Image m_buttonResourceIcon;
    public EnabledDisabledGraphic m_enableDisableResourceButton;
    public EnabledDisabledGraphic m_enableDisableResourceImage;

    /// <summary>
    /// Button to display the UnitUpgradeDialog, where you can upgrade the unit stationed
    /// to this building this building has (if it has a unit).
    /// Displayed only if we have a building selected that allows the upgrade.
    /// </summary>
    [PopupButtonVisible(BaseType.HomeBase)]
    public Button m_buttonUnitUpgrade;

    /// <summary>
    /// Button to open the unit loading dialog of the landing pad.
    /// </summary>
    [PopupButtonVisible(BaseType.HomeBase)]
    public Button m_buttonUnitLoad;

    public GameObject m_unitLoadPlusIcon;

    [PopupButtonVisible(BaseType.HomeBase, BaseType.OwnResourceBase)]
    public Button m_buttonRemoveTerrain;

    [PopupButtonVisible(BaseType.HomeBase)]
    public Text m_natureHqLevelRequiredText;

    /// <summary>
    /// Button to rush the current building process.
    /// </summary>
    [PopupButtonVisible(BaseType.HomeBase)]
    public Button m_buttonRush;

    /// <summary>
    /// How many rush quantas you need for the process.
    /// </summary>
    [PopupButtonVisible(BaseType.HomeBase)]
    public Text m_rushQuantaAmount;

    [Header("Upgrade timer")]
    [PopupButtonVisible(BaseType.HomeBase, BaseType.TutorialAlways)]
    public GameObject m_bigTimerHolder;

    public Slider m_bigTimerSlider;

    public Text m_bigTimerText;

    [PopupButtonVisible(BaseType.HomeBase, BaseType.TutorialAlways)]
    public Image m_upgradingIcon;

    private static EnhancedBuildingPopup m_instance = null;

	/// <summary>
	/// Lets callers check for the popup without triggering the instance getter, which would create
	/// it.
	/// </summary>
	public static bool isCreated(){
		return m_instance != null;
	}

    /// <summary>
    /// Static instance of the enhanced building popup.
    /// </summary>
    public static EnhancedBuildingPopup instance
    {
        get
        {
            //if we already have the instance, return it.
            if (m_instance != null) { return m_instance; }

            //otherwise, instantiate a new one.
            GameObject enhancedPopupPrefab = Resources.Load<GameObject>(m_enhancedPopupPrefabName);
            // Returns null when the prefab is missing, so callers of instance must handle null.
            if (enhancedPopupPrefab == null) { return null; }

            GameObject newPopup = (GameObject)Instantiate(enhancedPopupPrefab);
            m_instance = newPopup.GetComponent<EnhancedBuildingPopup>();

            return m_instance;

        }
    }

    void OnDestroy()
    {
        // Clears the static reference so the next access creates a new popup instead of returning
        // a destroyed one.
        m_instance = null;
    }

    /// <summary>
    /// Detaches and clears the prefab references.
    /// </summary>
    public static void detach()
    {
        //if the instance is null, we have nothing to do.
        if (m_instance != null)
        {
            // detach is static and acts on the single shared instance, not on the object it is
            // called through.
            m_instance.m_building = null;
            m_instance.m_miner = null;

            //reset the prefab position to default, which is the proper position inside
            //the building popup.
            m_instance.transform.SetParent(null, false);
            m_instance.hideAll();

            // Skipped during application quit, because touching the StoryController instance then
            // could recreate or access a destroyed object.
            if (!StoryController.m_appQuit)
            {
                StoryController.instance.m_checkButtonsOnNextUpdate = true;
            }
        }
    }

    /// <summary>
    /// Links the popup elements to the newly selected building.
    /// Can be also called to update the correct popup buttons, using attach(firstParent.m_building, firstParent);
    /// </summary>
    /// <param name="newBuilding">The new building to manage.</param>
    /// <param name="newBase">The instance of the BasicBuildingPopup that requested the new attach.</param>
    public void attach(Building newBuilding, BasicBuildingPopup newBase)
    {
        // Clears the previous building and hides everything before linking the new one, so no
        // stale buttons stay visible.
        detach();

        m_parent = newBase;

        //if trying to attach to emptiness, we're done.
        if (newBuilding == null && newBase == null) { return; }

        m_building = newBuilding;
        // A null building with a non-null base still runs onBuildingSelected below, which returns
        // early on the null building.
        m_miner = newBuilding != null ? newBuilding.m_miner : null;

        setNameAndLevel(m_building);

        if (m_building != null)
        {
            if (m_miner != null)
            {
                string spriteName;
                // The resource icon sprite name is the lowercase mining type enum name.
                spriteName = m_miner.m_miningType.ToString().ToLower();
                GameData.instance.setSpriteIfDifferent(m_buttonResourceIcon, spriteName, -1, eSpriteSize.Big);
            }

            //Set the ids the tutorial manager will actually use to find the upgrade button.
            UIElementModifier uiElementModifier = m_buttonUpgrade.GetComponent<UIElementModifier>();
            if (uiElementModifier)
            {
                // The tutorial looks up the button by this id, for example
                // "UpgradeButton_Factory_Level_3", so the format must stay the same.
                uiElementModifier.id = "UpgradeButton_" 
                                     + m_building.m_specialBuildingType 
                                     + "_Level_" 
                                     + m_building.m_level;
            }

            hideAll(true);
            // Parenting to the building with worldPositionStays false places the popup at its
            // local offset above the building.
            transform.SetParent(m_building.transform, false);
        }

        onBuildingSelected();

        StoryController.instance.m_checkButtonsOnNextUpdate = true;
    }

    /// <summary>
    /// Updates the current timers and animations based on the building updates.
    /// </summary>
    public void Update()
    {
        //make sure there is something to check
        if (m_building == null) { return; }

        // Zoom level is applied before visibility is checked, so the show type below reflects the
        // current zoom.
        setZoomLevel();

        if (!setShowType())
        {
            hideAll(true);
            return;
        }

        // Buildings that are not yet bought keep whatever state they have; their buy buttons are
        // handled through the parent popup.
        if (m_building.m_upgradeTypeInProgess == Building.eUpgradeProcessType.NotBoughtYet)
        {
            return;
        }

        if (m_building.isSelected)
        {
            showLabels(true);

            if (m_showButtons)
            {
                // Null when the building has no landing pad or the pad has no troop, which hides
                // the load button.
                Troop landingPadTroop = m_building.m_landingPadComponent != null ? m_building.m_landingPadComponent.m_troop : null;

                if (m_building.m_upgradeTypeInProgess == Building.eUpgradeProcessType.None)
                {
                    showButton(m_buttonInfo, isInfoButtonCapable());
                    //show the resource button always when a building has a miner.
                    if (showButton(m_buttonResource, m_miner != null))
                    {
                        //if the miner is full of resources, make it brighter.
                        bool full = hasEnoughHarvestedToShowInnerButton();
                        //if the player has quantaCapacity, and there are normal resources to collect, show enabled.
                        bool playerHasSpace = hasPlayerMoreCapacity() && full;

                        // Change the icon on the button
                        m_enableDisableResourceButton.m_disabledSaturation = full ? 1 : 0;
                        m_enableDisableResourceButton.changeGraphic(playerHasSpace);

                        // ...and change the icon itself.
                        m_enableDisableResourceImage.m_disabledSaturation = 0;
                        m_enableDisableResourceImage.changeGraphic(playerHasSpace);
                    }
                    showButton(m_buttonUpgrade, m_building.m_specialBuildingType != Building.eSpecialBuildingType.Mine && hasMoreLevels());

                    showButton(m_buttonRemoveTerrain, m_building.m_specialBuildingType == Building.eSpecialBuildingType.Nature);
                    // The plus icon is only touched when the load button is shown, which
                    // guarantees landingPadTroop is not null.
                    if (showButton(m_buttonUnitLoad, landingPadTroop != null && m_building.m_specialBuildingType != Building.eSpecialBuildingType.SpacePort) && m_unitLoadPlusIcon)
                    {
                        //if the troop has units that are full level, show only the plus icon
                        bool showPlusIcon = landingPadTroop.hasNoType() || landingPadTroop.m_unitCount < landingPadTroop.getMaxUnitCount();
                        if (m_unitLoadPlusIcon.activeSelf != showPlusIcon)
                        {
                            m_unitLoadPlusIcon.SetActive(showPlusIcon);
                        }
                    }
                    showButton(m_buttonUnitUpgrade, m_building.isUnitUpgraderBuilding());
                    showButton(m_buttonRush, false);
                    showButton(m_buttonCancelUpgrade, false);
                }
                else
                {
                    //hide the others.
                    showButton(m_buttonInfo, false);
                    showButton(m_buttonResource, false);
                    showButton(m_buttonUpgrade, false);
                    showButton(m_buttonRemoveTerrain, false);

                    //if the current building is upgrading a unit, only show the upgrade
                    if (!StoryController.instance.isInTutorialMode() &&
                        m_building.m_upgradeTypeInProgess == Building.eUpgradeProcessType.LandingPadLoad)
                    {
                        if (showButton(m_buttonUnitLoad, landingPadTroop != null && m_building.m_specialBuildingType != Building.eSpecialBuildingType.SpacePort) && m_unitLoadPlusIcon)
                        {
                            m_unitLoadPlusIcon.SetActive(landingPadTroop.hasNoType() ||
                                                         landingPadTroop.m_unitCount + landingPadTroop.m_buildAmount < landingPadTroop.getMaxUnitCount());
                        }
                    }
                    else showButton(m_buttonUnitLoad, false);
                    showButton(m_buttonUnitUpgrade, (m_building.isUnitUpgraderBuilding() &&
                                                    (m_building.m_upgradeTypeInProgess == Building.eUpgradeProcessType.None || m_building.m_upgradeTypeInProgess == Building.eUpgradeProcessType.UnitUpgrade)));
                    showButton(m_buttonRush, true);
                    showButton(m_buttonCancelUpgrade, true);
                    updateRushQuantaAmountDisplay();
                }
                //shows the timer used in building progression, clones it to a copy which is going to be used in 
                //the enhanced popup.
                cloneTimer();

                //now that we showed buttons, move them to the correct positions.
                placeButtonsInArc();
            }
            else
            {
                hideAll(false);
            }

        }
        else
        {
            hideAll();
        }
    }

    /// <summary>
    /// Opens the build screen on the page that contains the unit of the currently selected building.
    /// </summary>
    public void onClickInfoButton()
    {
        if (m_building == null) { return; }

        GUIController.instance.showScreen(ScreenType.buildingUpgrade, screen =>
        {
            var boScreen = screen as BuildingUpgradeDialog;
            if (boScreen != null)
            {
                boScreen.create(BuildingUpgradeDialog.Mode.UnitInfo, m_building);
            }
        });

    }

    public void onClickUpgradeButton()
    {
        // Returns early at max level, even when the button was shown before the level changed.
        if (m_building == null || !m_building.hasMoreLevels()) { return; }

        QuantaStoreScreen.setScreenNameToReShow(ScreenType.buildingUpgrade);
        GUIController.instance.showScreen(ScreenType.buildingUpgrade, screen =>
        {
            var boScreen = screen as BuildingUpgradeDialog;
            if (boScreen != null)
            {
                boScreen.create(BuildingUpgradeDialog.Mode.UnitUpgrade, m_building);
            }
        });

    }

    public void onClickRushButton()
    {
        if (m_building == null || m_building.m_upgradeTypeInProgess == Building.eUpgradeProcessType.None) { return; }

        PendingEconomyOperation pendingEconomy = new PendingEconomyOperation();
        pendingEconomy.m_economyData = new EconomyData();
        // The rush price is read when clicked, so the confirm dialog shows the cost at that
        // moment.
        pendingEconomy.m_economyData.remainingRushQuanta = m_building.calculateRemainingUpgradeQuanta();

        // Any other process type leaves the operation type at its default value.
        switch (m_building.m_upgradeTypeInProgess)
        {
            case Building.eUpgradeProcessType.LandingPadLoad:
                pendingEconomy.m_operationType = PendingEconomyOperation.eOperationType.RushLoadUnit;
                break;
            case Building.eUpgradeProcessType.SelfUpgrade:
                pendingEconomy.m_operationType = PendingEconomyOperation.eOperationType.RushBuilding;
                break;
            case Building.eUpgradeProcessType.UnitUpgrade:
                pendingEconomy.m_operationType = PendingEconomyOperation.eOperationType.RushUpgradeUnit;
                break;
        }

        pendingEconomy.m_prefabTypeName = m_building.typeName;
        pendingEconomy.m_targetBuilding = m_building;
        pendingEconomy.m_timedUpgrade = false;
        
        // The operation is queued before the confirm dialog opens; the dialog acts on this queued
        // operation.
        EconomyController.instance.queueOperation(pendingEconomy);

        QuantaStoreScreen.setScreenNameToReShow(ScreenType.confirmDialog);
        GUIController.instance.showScreen(ScreenType.confirmDialog, screen =>
        {
            var confirmDialog = screen as SmallCommonConfirmDialog;
            if (confirmDialog != null)
            {
                confirmDialog.createRush(false);
            }
        });
    }

    public void onClickLoadButton()
    {
        if (m_building == null || m_building.m_landingPadComponent == null || m_building.m_landingPadComponent.m_troop == null) { return; }

        GUIController.instance.getScreenByType(ScreenType.landingPadOccupied, screen =>
        {
            var troopLoadScreen = screen as LandingPadOccupiedDialog;
            // The cast is not checked, so this screen type must yield a LandingPadOccupiedDialog.
            troopLoadScreen.createAndShow(m_building.m_landingPadComponent);
        });
    }

    public void onClickUnitUpgradeButton()
    {
        if (m_building == null || !m_building.isUnitUpgraderBuilding()) { return; }

        //set the return screen and open upgrade dialog.
        QuantaStoreScreen.setScreenNameToReShow(ScreenType.researchCenter);
        GUIController.instance.showScreen(ScreenType.researchCenter, screen =>
        {
            var buildScreen = screen as BuildScreen;
            List<eBuildCategory> categories = new List<eBuildCategory>();

            // Passes an empty list, so no build category is disabled.
            buildScreen.setDisabledCategories(categories);
        });
    }

    public void onClickRemoveTerrainButton()
    {
        if (m_building == null || m_building.m_specialBuildingType != Building.eSpecialBuildingType.Nature) { return; }

        if (m_building.m_upgradeEconomy == null) { return; }

        //if we have enough resources, our HQ and the hq level for the nature.
        if (m_building.m_upgradeEconomy.isFulfilled(0))
        {
            QuantaStoreScreen.setScreenNameToReShow(ScreenType.confirmDialog);
            GUIController.instance.showScreen(ScreenType.confirmDialog, screen =>
            {
                var confirmDialog = screen as SmallCommonConfirmDialog;
                if (confirmDialog != null)
                {
                    confirmDialog.createRemoveNature(m_building);   
                }
            });
        }
        //otherwise, print the error.
        else
        {
            string errorMessage = EconomyController.instance.getEconomyFailReason(m_building.typeName, m_building.m_level,
                                                                                  m_building.m_upgradeEconomy, BuildScreen.buildScreenMode.RemoveTerrain,
                                                                                  -1);
            // Line breaks are stripped so the reason fits the one-line error message.
            SystemMessages.showErrorMessage(errorMessage.removeLineBreaks());
        }
    }

    /// <summary>
    /// If possible, send the delete message on the current upgrade.
    /// </summary>
    public void onClickCancelUpgradeButton()
    {
        if (m_building == null || m_building.m_upgradeTypeInProgess == Building.eUpgradeProcessType.None) { return; }

        PendingEconomyOperation pendingEconomy = new PendingEconomyOperation();
        pendingEconomy.m_targetBuilding = m_building;

        switch (m_building.m_upgradeTypeInProgess)
        {
            case Building.eUpgradeProcessType.LandingPadLoad:
                pendingEconomy.m_operationType = PendingEconomyOperation.eOperationType.CancelLoadUnit;
                break;
            case Building.eUpgradeProcessType.SelfUpgrade:
                if (m_building.m_specialBuildingType == Building.eSpecialBuildingType.Mine)
                {
                    // Level 0 means the building is still being deployed, so cancelling is a
                    // deploy cancel rather than an upgrade cancel.
                    if (m_building.m_level == 0) { pendingEconomy.m_operationType = PendingEconomyOperation.eOperationType.CancelDeployMine; }
                    else pendingEconomy.m_operationType = PendingEconomyOperation.eOperationType.CancelUpgradeMine;
                }
                else
                {
                    if (m_building.m_level == 0) { pendingEconomy.m_operationType = PendingEconomyOperation.eOperationType.CancelDeployBuilding; }
                    else pendingEconomy.m_operationType = PendingEconomyOperation.eOperationType.CancelUpgradeBuilding;
                }
                break;
            case Building.eUpgradeProcessType.UnitUpgrade:
                pendingEconomy.m_operationType = PendingEconomyOperation.eOperationType.CancelUpgradeUnit;
                break;
        }

        EconomyController.instance.queueOperation(pendingEconomy);

        // Null here, unlike rush, means no screen is reshown after the store.
        QuantaStoreScreen.setScreenNameToReShow(null);
        GUIController.instance.showScreen(ScreenType.confirmDialog, screen =>
        {
            var confirmDialog = screen as SmallCommonConfirmDialog;
            if (confirmDialog != null)
            {
                confirmDialog.createReclaim(m_building);
            }
        });
    }

    /// <summary>
    /// Hide all the buttons.
    /// </summary>
    void hideAll(bool labelsToo = true)
    {
        showButton(m_buttonInfo, false);
        showButton(m_buttonRemoveTerrain, false);
        showButton(m_buttonResource, false);
        showButton(m_buttonRush, false);
        showButton(m_buttonUnitLoad, false);
        showButton(m_buttonUnitUpgrade, false);
        showButton(m_buttonUpgrade, false);
        showButton(m_buttonCancelUpgrade, false);

        if (m_parent)
        {
            // The buy buttons belong to the parent popup but are hidden together with this popup's
            // buttons.
            showButton(m_parent.m_buttonBuy, false);
            showButton(m_parent.m_buttonDiscardBuy, false);
        }

        if (labelsToo) showLabels(false);

        // Checking activeSelf first avoids calling SetActive when nothing changes.
        if (m_bigTimerHolder && m_bigTimerHolder.activeSelf)
        {
            m_bigTimerHolder.SetActive(false);
        }
    }

    /// <summary>
    /// Toggles the visiblity for the level and name labels.
    /// </summary>
    /// <param name="show"></param>
    private void showLabels(bool show)
    {
        if (m_headerLabel != null)
        {
            if (m_headerLabel.activeSelf != show) { m_headerLabel.SetActive(show); }
        }

        if (m_scoutHolder)
        {
            // Scout stats show only for attackable buildings or mines, and only when the current
            // show type allows them.
            bool scoutShow = show && shouldBeVisible(m_scoutHolder.gameObject) && m_building != null && (m_building.m_attackable || CWFactory.instance.isMine(m_building.typeName));
            if (m_scoutHolder.activeSelf != scoutShow) { m_scoutHolder.SetActive(scoutShow); }
        }

        if (m_levelLabel != null)
        {
            bool levelLabelShow = show && m_building != null && m_building.m_specialBuildingType != Building.eSpecialBuildingType.Nature;

            if (m_levelLabel.activeSelf != levelLabelShow) { m_levelLabel.SetActive(levelLabelShow); }
            // The background follows the label, so it must be assigned whenever m_levelLabel is.
            if (m_levelLabelBackground.activeSelf != levelLabelShow) { m_levelLabelBackground.SetActive(levelLabelShow); }
        }
    }

    /// <summary>
    /// Updates the slider and text in the humanReadableTimer of the BuildingPopupEnhancer,
    /// based on the values of the building's humanReadableTimer. Doesn't setup for countdown.
    /// </summary>
    private void cloneTimer()
    {
        bool canUpgrade = m_building.m_humanReadableTimer != null;

        // A zero start tick means no timed upgrade has started, so the big timer stays hidden.
        bool timerVisible = canUpgrade && shouldBeVisible(m_bigTimerHolder)
                            && m_building != null && m_building.m_activeStartUpgradeUTC.Ticks != 0;

        //if the setting has been changed, activate or deactivate the object.
        if (m_bigTimerHolder.activeSelf != timerVisible)
        {
            m_bigTimerHolder.SetActive(timerVisible);
        }

        //deactivate inner timer if outer is visible and the building has it.
        if (canUpgrade && m_building.m_humanReadableTimer.canvasGroup != null)
        {
            // While the big timer shows, the building's own small timer is made invisible and
            // non-interactive rather than deactivated, so it keeps updating the values copied
            // below.
            m_building.m_humanReadableTimer.canvasGroup.alpha = timerVisible ? 0 : 1;
            m_building.m_humanReadableTimer.canvasGroup.interactable = !timerVisible;
        }

        if (!timerVisible) { return; }

        //take the info from the original timer.
        if (canUpgrade)
        {
            //clone the values of the original timer to the enhanced
            Slider refSlider = m_building.m_humanReadableTimer.timerSliderToUpdate;
            if (refSlider && m_bigTimerSlider)
            {
                m_bigTimerSlider.maxValue = refSlider.maxValue;
                // maxValue is set before value, so the value is not clamped against the old
                // maximum.
                m_bigTimerSlider.value = refSlider.value;
            }

            Text refLabel = m_building.m_humanReadableTimer.textFieldToUpdate;
            if (refLabel && m_bigTimerText)
            {
                m_bigTimerText.text = refLabel.text;
            }
        }
    }

    /// <summary>
    /// Use this to modify the buttons properly when a new building has been selected.
    /// </summary>
    public override void onBuildingSelected()
    {
        if (m_building == null) { return; }

        // Canvases created without a camera get the playfield camera so world-space input and
        // rendering work.
        foreach (var cv in m_canvases.Where(x => x.worldCamera == null))
        {
            cv.worldCamera = BasicSingleton<PlayfieldCameraController>.instance.m_camera;
        }

        // Show the upgrading icon in the small timer above the building
        if (shouldBeVisible(m_upgradingIcon.gameObject))
        {
            Sprite upgradingIcon = m_building.getUpgradingIcon();

            if (m_upgradingIcon)
            {
                m_upgradingIcon.sprite = upgradingIcon;
            }

            if (m_building.m_specialBuildingType == Building.eSpecialBuildingType.Nature && m_natureHqLevelRequiredText != null)
            {
                // Assumes nature buildings always have an upgrade economy; a null one would throw
                // here.
                m_natureHqLevelRequiredText.text = m_building.m_upgradeEconomy.m_hqLevel.ToString();
            }
        }

        // is this a scoutable building?
        bool isMine = CWFactory.instance.isMine(m_building.typeName);
        if (m_building.m_attackable || isMine)
        {
            // HP and DPS
            if (m_scoutHolder && shouldBeVisible(m_scoutHolder.gameObject))
            {
                if (m_scoutHealthHolder)
                {
                    // Mines have no health stat shown; only their damage is displayed.
                    m_scoutHealthHolder.SetActive(!isMine);
                }
				if (m_scoutHealth)
				{
					m_scoutHealth.text = m_building.m_maxHP.ToString();	
				}

                if (m_scoutDpsHolder)
                {
                    // Level 0 is read as level 1. The default -1 marks a missing parameter and
                    // hides the DPS row.
                    int dps = GameData.instance.getParamInt(m_building.typeName, isMine ? "Mine Damage" : "DPS", Mathf.Max(1, m_building.m_level), -1);
                    m_scoutDpsHolder.SetActive(dps >= 0);
                    if (m_scoutDps)
                    {
                        m_scoutDps.text = dps.ToString();
                    }
                    if (m_scoutDpsHeader)
                    {
                        m_scoutDpsHeader.text = I2.Loc.LocalizationManager.GetTermTranslation("Home Base/Unit Info/" + (isMine ? "Mine Damage" : "Damage per second"));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Updates the quanta amount shown, based on the upgradeInProgress type.
    /// </summary>
    public void updateRushQuantaAmountDisplay()
    {
        int quantaCost = m_building.calculateRemainingUpgradeQuanta();

        if (m_rushQuantaAmount)
        {
            m_rushQuantaAmount.text = quantaCost.ToString();
        }
    }

    public void setNameAndLevel(Killable killable)
    {
        if (killable == null) { return; }

        Text nameText = null;

        if (m_headerLabel)
        {
            nameText = m_headerLabel.GetComponent<Text>();
            if (nameText)
            {
                nameText.text = CWUtil.getDisplayName(killable.typeName);
                nameText.changeCaseIfNeeded();
            }
        }

        if (m_levelLabel)
        {
            nameText = m_levelLabel.GetComponent<Text>();
            // The level label shows at least 1, matching the stats lookup above.
            nameText.localizeTranslationFormat(Mathf.Max(1, killable.m_level));
            nameText.changeCaseIfNeeded();
        }
    }
}
