/*
 * Fills and drives a screen that shows a building's or unit type's info and upgrade cost. Either
 * create overload copies the upgrade economy, type name and level, then calls createInner to fill
 * the shared UnitInfoDialog, the cost rows and the unlock list, and finally calls setMode to
 * choose which panels are visible. The upgrade and instant buttons turn the stored economy into a
 * PendingEconomyOperation queued on EconomyController. That operation is then fired at once or
 * held behind a confirm dialog. checkIfBuildingUpgradeGivesUnlocks is a static check with the same
 * before-and-after comparison as populateUnlocks. When the screen is disabled after an HQ upgrade,
 * a story dialog is started.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class BuildingUpgradeDialog : CWScreen, IOnCWScreenDisable
{
	public enum Mode
	{
		UnitInfo,
		UnitInfoAndUpgradeButton,
		UnitUpgrade,
		UnitUpgradeAndBackButton,
		HQUpgraded
	};

	#region PUBLIC_MEMBERS
	[Header ("Buttons for navigation")]
	public GameObject m_setModeFromInfoToUpgradeButton;
	[Tooltip("Back")]
	public GameObject m_setModeFromUpgradeToInfoButton;
	
	[Header ("Unlocks")]
	public bool m_putUnlocksPanelInInfoList = false;
	public GameObject m_unlocksPanel;
	public Transform m_unlocksHolder;
	public GameObject m_unlockPrefab;

	//Info Panel
	[Header ("Description panel")]
	public GameObject m_infoDescriptionPanel;
	
	//Upgrade Panel
	[Header ("Requirements met panel")]
	public GameObject m_requirementsMetPanel;
	public Text m_instantQuantaText;
	public EnabledDisabledGraphic m_requiredQuantaEnableDisabler;
	public GameObject m_requiredIridiumLabel;
	public Text m_requiredIridiumText;
	public EnabledDisabledGraphic m_requiredIridiumEnableDisabler;
	public GameObject m_requiredCarbonLabel;
	public Text m_requiredCarbonText;
	public EnabledDisabledGraphic m_requiredCarbonEnableDisabler;
	public GameObject m_requiredUraniumLabel;
	public Text m_requiredUraniumText;
	public EnabledDisabledGraphic m_requiredUraniumEnableDisabler;
	public Color m_resourceEnoughColor;
	public Color m_resourceMissingColor;
	public Text m_upgradeTimeText;

	[Header ("Requirements needed panel")]
	public GameObject m_requirementsNeededPanel;
	public Text m_requirementsText;
	public GameObject m_showMeButton;

	[Header ("Misc")]
	public UnitInfoDialog m_unitInfoDialog;

	#endregion
	
	#region PRIVATE_MEMBERS
	private Building m_currentBuilding;
	private UnitTypeDescriptor m_unitTypeDescriptor;
	/// <summary>
	/// -1 marks "no type loaded"; onRestartGame restores it.
	/// </summary>
	private int m_level = -1;
	/// <summary>
	/// Null whenever the last create returned early; the click handlers check it before building
	/// any operation.
	/// </summary>
	private EconomyData m_upgradeEconomy;
	private string m_typeName;
	private Mode m_mode;
	#endregion
	
	#region UNITY_INHERITANCE	
	void Awake ()
	{
		if (m_unitInfoDialog == null) 
		{
			// Falls back to a UnitInfoDialog on this same object when none is assigned in the
			// inspector.
			m_unitInfoDialog = GetComponent<UnitInfoDialog>();
		}
	}
	#endregion
	
	#region PUBLIC_METHODS

	public override void onCleanUp()
	{
		base.onCleanUp();
		if (m_unitInfoDialog != null)
		{
			// Passing a null type name to setSpriteIfDifferent clears the huge unit image when the
			// screen is cleaned up.
			GameData.instance.setSpriteIfDifferent(m_unitInfoDialog.m_unitImage, null,-1, eSpriteSize.Huge);
		}
	}

	public override void onRestartGame()
	{
		base.onRestartGame();
		m_currentBuilding = null;
		m_unitTypeDescriptor = null;
		m_upgradeEconomy = null;
		m_typeName = null;
		m_level = -1;
		m_mode = Mode.UnitInfo;
	}

	public void create(Mode mode, UnitTypeDescriptor unitTypeDescriptor)
	{
		m_unitTypeDescriptor = unitTypeDescriptor;
		// The other source and the economy are cleared first, so an early return leaves
		// m_upgradeEconomy null. m_typeName and m_level keep their previous values in that case.
		m_currentBuilding = null;
		m_upgradeEconomy = null;

		m_mode = mode;
		if (m_unitTypeDescriptor == null || m_unitTypeDescriptor.m_upgradeEconomy == null)
		{
			return;
		}

		m_upgradeEconomy = m_unitTypeDescriptor.m_upgradeEconomy;
		m_typeName = m_unitTypeDescriptor.m_unitType;
		m_level = m_unitTypeDescriptor.m_level;
		createInner();

		setMode(m_mode);
	}

	public void create(Mode mode, Building currentBuilding)
	{
		// Same flow as the descriptor overload, but with the building's own economy, type name and
		// level; m_currentBuilding also turns on the building-only unlock and requirement text
		// paths.
		m_currentBuilding = currentBuilding;
		m_unitTypeDescriptor = null;
		m_upgradeEconomy = null;

		m_mode = mode;
		if(m_currentBuilding == null || m_currentBuilding.m_upgradeEconomy == null)
		{
			return;
		}

		m_upgradeEconomy = currentBuilding.m_upgradeEconomy;
		m_typeName = currentBuilding.typeName;
		m_level = currentBuilding.m_level;
		createInner();

		setMode(m_mode);
	}
 
	private void createInner()
	{
		if (m_unitInfoDialog == null)
		{
			return;
		}

		// The unlocks panel is lifted to this screen's transform while m_unitInfoDialog.create
		// runs and is placed back in the info holder afterwards, so create works on that holder
		// without the panel inside it.
		if (m_unlocksPanel != null && m_putUnlocksPanelInInfoList)
		{
			m_unlocksPanel.transform.SetParent(transform);
		}
		// Populate the description etc
		m_unitInfoDialog.create(m_typeName, m_level, m_mode == Mode.UnitUpgrade || m_mode == Mode.UnitUpgradeAndBackButton || m_mode == Mode.HQUpgraded, m_currentBuilding);
		if (m_unlocksPanel != null && m_putUnlocksPanelInInfoList)
		{
			m_unlocksPanel.transform.SetParent(m_unitInfoDialog.m_infoHolder);
		}

		populateUnlocks();

		// Set HQ upgraded special message
		if (m_mode == Mode.HQUpgraded)
		{
			// After an HQ upgrade, playing voice lines are stopped before the finish sound. The
			// cost rows are not filled in this mode.
			DarkTonic.MasterAudio.MasterAudio.StopBus("voice");
			CWUtil.playSoundGroup("GUI/Homebase/Upgrade finished/HQ");
		}
		else if (m_upgradeEconomy.isFulfilled(0))
		{
			// Populate upgrade
			m_instantQuantaText.text = m_upgradeEconomy.m_instantQuanta.ToString();

			PlayerProfileData playerProfile = PrefabSingleton<CWPlayer>.instance.m_playerProfile;
			m_requiredQuantaEnableDisabler.changeGraphic(playerProfile.quanta >= m_upgradeEconomy.m_instantQuanta);

			// Each resource row repeats one rule. The label is hidden when that resource costs 0.
			// The amount is colored and its graphic switched by comparing the player's stock with
			// the cost; for example, iridium 500 against a cost of 800 shows the missing color.
			m_requiredIridiumLabel.SetActive(m_upgradeEconomy.m_iridium != 0);
			m_requiredIridiumText.text = m_upgradeEconomy.m_iridium.ToString();
			m_requiredIridiumText.color = playerProfile.iridium >= m_upgradeEconomy.m_iridium ? m_resourceEnoughColor : m_resourceMissingColor;
			m_requiredIridiumEnableDisabler.changeGraphic(playerProfile.iridium >= m_upgradeEconomy.m_iridium);

			m_requiredCarbonLabel.SetActive(m_upgradeEconomy.m_carbon != 0);
			m_requiredCarbonText.text = m_upgradeEconomy.m_carbon.ToString();
			m_requiredCarbonText.color = playerProfile.carbon >= m_upgradeEconomy.m_carbon ? m_resourceEnoughColor : m_resourceMissingColor;
			m_requiredCarbonEnableDisabler.changeGraphic(playerProfile.carbon >= m_upgradeEconomy.m_carbon);

			m_requiredUraniumLabel.SetActive(m_upgradeEconomy.m_uranium != 0);
			m_requiredUraniumText.text = m_upgradeEconomy.m_uranium.ToString();
			m_requiredUraniumText.color = playerProfile.uranium >= m_upgradeEconomy.m_uranium ? m_resourceEnoughColor : m_resourceMissingColor;
			m_requiredUraniumEnableDisabler.changeGraphic(playerProfile.uranium >= m_upgradeEconomy.m_uranium);

			m_upgradeTimeText.text = HumanReadableTimer.formatTime(m_upgradeEconomy.m_timeToFinish, false, 2, false);
		}
		else if (m_requirementsText && m_currentBuilding != null)
		{
			// The fail reason is asked for level m_level+1, the level this upgrade would reach.
			m_requirementsText.text = CWUtil.removeLineBreaks(EconomyController.instance.getEconomyFailReason(m_typeName, m_level+1, m_upgradeEconomy, BuildScreen.buildScreenMode.Upgrade, -1));

		}
	}
	
	private void populateUnlocks()
    {
        // Each child is detached before Destroy because Destroy only takes effect at the end of
        // the frame; without SetParent(null), childCount would not drop and this loop would not
        // end.
        while (m_unlocksHolder.transform.childCount != 0)
        {
            Transform child = m_unlocksHolder.transform.GetChild(0);
            if (child && child.gameObject)
            {
                child.SetParent(null);
                GameObject.Destroy(child.gameObject);
            }
        }

        // Two copies of the player's economy are compared. After the adjustments below, newEconomy
        // holds the lower building levels and oldEconomy holds the higher ones.
        EconomyData newEconomy = EconomyData.getPlayerEconomy();
		EconomyData oldEconomy = EconomyData.getPlayerEconomy();

		if (m_currentBuilding == null)
		{
			return ;
		}
		if(m_mode == Mode.HQUpgraded)
		{
			// In HQUpgraded mode the player is already at the new HQ level, so the lower state is
			// made by decrementing. In the other cases the building's next level is simulated by
			// incrementing oldEconomy.
			newEconomy.m_hqLevel--;
		}
		else if (m_currentBuilding.m_specialBuildingType == Building.eSpecialBuildingType.Hq)
        {
			oldEconomy.m_hqLevel++;
        }
		else if (m_currentBuilding.m_specialBuildingType == Building.eSpecialBuildingType.Barracks)
		{
			oldEconomy.m_barracksLevel++;
		}
		else if (m_currentBuilding.m_specialBuildingType == Building.eSpecialBuildingType.Factory)
		{
			oldEconomy.m_factoryLevel++;
		}
		else if (m_currentBuilding.m_specialBuildingType == Building.eSpecialBuildingType.ResearchCenter)
		{
			oldEconomy.m_researchCenterLevel++;
		}
		else
		{
			// We didn't upgrade a building that increases these side numbers. Return early.
			return;
		}

		// Preprune the items
		Dictionary<string,EconomyData> nonPlayerEconomies = new Dictionary<string,EconomyData>();
		foreach (string itemType in GameData.instance.m_unitsAndBuildings.Keys)
		{
			if (!GameData.instance.isRaceCompatible(itemType))
			{
				continue;
			}
	        EconomyData compareEconomy;
			if (CWFactory.instance.isMine(itemType))
			{
				int playerLevel = 1;
				UnitTypeDescriptor ud = PrefabSingleton<CWPlayer>.instance.getUnitTypeDescriptor(itemType);
				if (ud != null)
				{
					playerLevel = ud.m_level;
				}
				compareEconomy = GameData.instance.getBuildRequirement(itemType, playerLevel);
			}
			else
			{
				compareEconomy = GameData.instance.getUpgradeRequirement(itemType, 1);
			}
			bool notYetUnlocked = !compareEconomy.canFulfillIf(newEconomy);
			bool unlockedFromBuild = compareEconomy.canFulfillIf(oldEconomy);
			int hqLevelRequired = GameData.instance.getMaxAmount(itemType, newEconomy.m_hqLevel);
			int hqLevelAllows = GameData.instance.getMaxAmount(itemType, oldEconomy.m_hqLevel);
			// An item is listed when it becomes fulfillable only at the higher levels, or when it
			// is fulfillable and its HQ-based max amount changes. For a barracks upgrade both HQ
			// levels are equal, so only the first condition can pass.
			if (notYetUnlocked && unlockedFromBuild || (unlockedFromBuild && hqLevelRequired != hqLevelAllows))
			{
				nonPlayerEconomies[itemType] = compareEconomy;
			}
		}

        foreach(KeyValuePair<string, EconomyData> kvp in nonPlayerEconomies)
        {
			// Check how many units you have of this type
			int oldAmount = GameData.instance.getMaxAmount(kvp.Key, newEconomy.m_hqLevel);
			if (!kvp.Value.canFulfillIf(newEconomy))
			{
				oldAmount = 0;
			}
			int newAmount = GameData.instance.getMaxAmount(kvp.Key, oldEconomy.m_hqLevel);
			addUnlockElement(kvp.Key, oldAmount, newAmount);
        }
	}

	public static bool checkIfBuildingUpgradeGivesUnlocks(Building building)
	{
		// A building below level 2 has never been upgraded, so there is no earlier state to
		// compare.
		if (building == null || building.m_level < 2)
		{
			return false;
		}
		EconomyData newEconomy = EconomyData.getPlayerEconomy();
		EconomyData oldEconomy = EconomyData.getPlayerEconomy();

		if (building.m_specialBuildingType == Building.eSpecialBuildingType.Hq)
        {
			// Here the player's current economy is the upgraded state and newEconomy is
			// decremented to the state before it; this is the reverse of populateUnlocks'
			// HQUpgraded naming.
			newEconomy.m_hqLevel--;
        }
		else if (building.m_specialBuildingType == Building.eSpecialBuildingType.Barracks)
		{
			newEconomy.m_barracksLevel--;
		}
		else if (building.m_specialBuildingType == Building.eSpecialBuildingType.Factory)
		{
			newEconomy.m_factoryLevel--;
		}
		else if (building.m_specialBuildingType == Building.eSpecialBuildingType.ResearchCenter)
		{
			newEconomy.m_researchCenterLevel--;
		}
		else
		{
			// We didn't upgrade a building that increases these side numbers. Return early.
			return false;
		}

		// Preprune the items
		foreach (string itemType in GameData.instance.m_unitsAndBuildings.Keys)
		{
			// Only mines, units and weaponry that fit the player's race are checked, and of those
			// only types the player has a descriptor for.
			if (!GameData.instance.isRaceCompatible(itemType) || (!CWFactory.instance.isMine(itemType) && !CWFactory.instance.isUnit(itemType) && !CWFactory.instance.isWeaponry(itemType)))
			{
				continue;
			}

			UnitTypeDescriptor ud = PrefabSingleton<CWPlayer>.instance.getUnitTypeDescriptor(itemType);
			if (ud == null)
			{
				continue;
			}
	        EconomyData compareEconomy;

			compareEconomy = GameData.instance.getUpgradeRequirement(itemType, ud.m_level + 1);
			// Returns true as soon as one item's next-level upgrade requirement is fulfillable in
			// one state but not the other.
			if (compareEconomy.canFulfillIf(oldEconomy) != compareEconomy.canFulfillIf(newEconomy))
			{
				return true;
			}
		}
		return false;
	}

	private void addUnlockElement(string typeName, int oldAmount, int newAmount)
	{
        GameObject go = GameObject.Instantiate(m_unlockPrefab);
        go.transform.SetParent(m_unlocksHolder, false);
		go.transform.localScale = Vector3.one;
        AttackingUnitElement element = go.GetComponent<AttackingUnitElement>();
        GameData.instance.setSpriteIfDifferent(element.m_unitIcon, typeName, 1, eSpriteSize.Small);

		string amountString = string.Empty;
		// An oldAmount of 0 means the item is newly available, so the amount text shows its own
		// localized term. Otherwise the gain is shown; for example, oldAmount 2 and newAmount 3
		// give "x1".
		if (oldAmount == 0)
		{
			I2.Loc.Localize l = element.m_amountText.GetComponent<I2.Loc.Localize>();
			amountString = I2.Loc.LocalizationManager.GetTermTranslation(l.Term);
		}
		else
		{
			amountString = "x" + (newAmount - oldAmount).ToString();
		}

		// Level and Deployed are formatted by {0} for typeName
		CWUtil.localizeTermFormat(element.m_level, typeName);
		CWUtil.localizeTermFormat(element.m_deployedText, typeName);
		element.m_amountText.text = amountString;
    }
	#endregion
	
	#region EVENT_HANDLERS
	
	public void onUpgradeButtonClicked()
	{
		// A source (building or descriptor) and an economy must both be set, as left by a
		// successful create.
		if ((m_currentBuilding == null && m_unitTypeDescriptor == null) || m_upgradeEconomy == null)
		{
			return;
		}
		
		// Upgrade is just through normal acquisition system now
		PendingEconomyOperation operation = new PendingEconomyOperation();
		// The operation's own copy: buying what is missing lowers it, not the type's cost.
		operation.m_economyData = m_upgradeEconomy.clampToZero();
		operation.m_prefabTypeName = m_typeName;
		operation.m_targetBuilding = m_currentBuilding;
		operation.m_timedUpgrade = true;
		// The operation type follows the source: a building gives UpgradeBuilding, then a mine
		// type gives UpgradeMine, and anything else gives UpgradeUnit.
		if (m_currentBuilding != null)
		{
			operation.m_operationType = PendingEconomyOperation.eOperationType.UpgradeBuilding;
		}
		else if (CWFactory.instance.isMine(m_typeName))
		{
			operation.m_operationType = PendingEconomyOperation.eOperationType.UpgradeMine;
		}
		else
		{
			operation.m_operationType = PendingEconomyOperation.eOperationType.UpgradeUnit;
		}
		
		// The operation is queued before the checks below, so the confirm dialog shown later can
		// act on it.
		EconomyController.instance.queueOperation(operation);
		
		if (m_upgradeEconomy.isFulfilled(1) && operation.canUseBuildTeamIfRequired())
		{
			// The upgrade fires at once and the GUI stack is cleared when requirements are met, a
			// build team can be used if needed, and either no upgrade team is needed or no unit
			// type is already upgrading. Every other case falls through to the buy-missing dialog.
			if (!operation.requiresUpgradeTeam() || PrefabSingleton<CWPlayer>.instance.getUpgradingUnitTypeDescriptor() == null)
			{
				GUIController.instance.clearStack(true);
				EconomyController.instance.firePendingOperation();
				return;
			}
		}
		
		// This screen is recorded for the quanta store to re-show.
		QuantaStoreScreen.setScreenNameToReShow(m_sceenType);
		GUIController.instance.showScreen(ScreenType.confirmDialog, (screen) => {
			SmallCommonConfirmDialog confirmDialog = screen as SmallCommonConfirmDialog;
			if (confirmDialog != null)
			{
				confirmDialog.createBuyMissing();
			}
		});
		if (PrefabSingleton<CWPlayer>.instance.m_debugEconomyActions)
		{
			int q = m_upgradeEconomy.getMissingResourcesInQuanta();
			Debug.LogFormat("Not enough resources to start timed upgrade. It should cost you {0} quanta. {1}", q, m_upgradeEconomy.ToString());
		}
	}
	
	public void onInstantButtonClicked()
	{
		if ((m_currentBuilding == null && m_unitTypeDescriptor == null) || m_upgradeEconomy == null || !m_upgradeEconomy.isFulfilled(0))
		{
			return;
		}
		
		// An instant upgrade costs only the quanta price and carries the same xp reward; the timed
		// resource costs are not included.
		EconomyData instantUpgradeData = new EconomyData();
		instantUpgradeData.m_xpReward = m_upgradeEconomy.m_xpReward;
		instantUpgradeData.m_quanta = m_upgradeEconomy.m_instantQuanta;

		// Upgrade is just through normal acquisition system now
		PendingEconomyOperation operation = new PendingEconomyOperation();
		operation.m_economyData = instantUpgradeData;
		operation.m_prefabTypeName = m_typeName;
		operation.m_targetBuilding = m_currentBuilding;
		operation.m_timedUpgrade = false;
		if (m_currentBuilding != null)
		{
			operation.m_operationType = PendingEconomyOperation.eOperationType.UpgradeBuildingInstant;
		}
		else if (CWFactory.instance.isMine(m_typeName))
		{
			operation.m_operationType = PendingEconomyOperation.eOperationType.UpgradeMine;
		}
		else
		{
			operation.m_operationType = PendingEconomyOperation.eOperationType.UpgradeUnit;
		}
		EconomyController.instance.queueOperation(operation);


		QuantaStoreScreen.setScreenNameToReShow(m_sceenType);
		// The not-enough-quanta screen is shown only when the quanta are short and the player has
		// no instant upgrade tokens; in all other cases the rush confirm dialog is shown.
		if (!instantUpgradeData.isFulfilled(1) && PrefabSingleton<CWPlayer>.instance.m_playerProfile.instantUpgradeTokens <= 0)
		{
			GUIController.instance.showScreen(ScreenType.notEnoughQuantaDialog);
			Debug.LogFormat("Not enough quanta to upgrade instantly. {0}", m_upgradeEconomy.ToString());
		}
		else
		{
			GUIController.instance.showScreen(ScreenType.confirmDialog, (screen) => {
				SmallCommonConfirmDialog confirmDialog = screen as SmallCommonConfirmDialog;
				if (confirmDialog == null)
				{
					return;
				}
				confirmDialog.createRush(true);
			});
		}
	}
	
	public void onSwitchToInfoButtonClicked()
	{
		// Both mode switches rebuild the whole screen through the descriptor overload of create.
		create(Mode.UnitInfoAndUpgradeButton, m_unitTypeDescriptor);
	}
	
	public void onSwitchToUpgradeButtonClicked()
	{
		create(Mode.UnitUpgradeAndBackButton, m_unitTypeDescriptor);
	}
	
	public void onShowMeButtonClicked()
	{
		Debug.LogErrorFormat("TODO Go to {0} building", (!EconomyData.isNullOrZero(m_upgradeEconomy) ? m_upgradeEconomy.getSpecialBuildingTypeNeeded() : Building.eSpecialBuildingType.None).ToString());
	}

	public void setMode(Mode mode)
	{
		// A null or zero economy counts as met, so the requirements-met panel is shown.
		bool meetsRequirements = EconomyData.isNullOrZero(m_upgradeEconomy) || m_upgradeEconomy.isFulfilled(0);
		bool showMeButtonVisible = false;
		switch(mode)
		{
		case Mode.UnitInfo:
			setActiveIfExists(m_setModeFromUpgradeToInfoButton, false);
			setActiveIfExists(m_setModeFromInfoToUpgradeButton, false);
			setActiveIfExists(m_infoDescriptionPanel, true);
			setActiveIfExists(m_requirementsMetPanel, false);
			setActiveIfExists(m_requirementsNeededPanel, false);
			setUnlockActiveIfHolderHasChildren(false);
			break;
		case Mode.UnitInfoAndUpgradeButton:
			setActiveIfExists(m_setModeFromUpgradeToInfoButton, false);
			setActiveIfExists(m_setModeFromInfoToUpgradeButton, true);
			setActiveIfExists(m_infoDescriptionPanel, true);
			setActiveIfExists(m_requirementsMetPanel, false);
			setActiveIfExists(m_requirementsNeededPanel, false);
			setUnlockActiveIfHolderHasChildren(false);
			break;
		case Mode.UnitUpgrade:
		// An HQ upgrade uses the same layout as a plain upgrade.
		case Mode.HQUpgraded:
			setActiveIfExists(m_setModeFromUpgradeToInfoButton, false);
			setActiveIfExists(m_setModeFromInfoToUpgradeButton, false);
			setActiveIfExists(m_infoDescriptionPanel, false);
			setActiveIfExists(m_requirementsMetPanel, meetsRequirements);
			setActiveIfExists(m_requirementsNeededPanel, !meetsRequirements);
			if (!meetsRequirements)
			{
				setActiveIfExists(m_showMeButton, showMeButtonVisible);
			}
			setUnlockActiveIfHolderHasChildren(true);
			break;
		case Mode.UnitUpgradeAndBackButton:
			setActiveIfExists(m_setModeFromUpgradeToInfoButton, true);
			setActiveIfExists(m_setModeFromInfoToUpgradeButton, false);
			setActiveIfExists(m_infoDescriptionPanel, false);
			setActiveIfExists(m_requirementsMetPanel, meetsRequirements);
			setActiveIfExists(m_requirementsNeededPanel, !meetsRequirements);
			if (!meetsRequirements)
			{
				setActiveIfExists(m_showMeButton, showMeButtonVisible);
			}
			setUnlockActiveIfHolderHasChildren(true);
			break;
		}
		m_unitInfoDialog.setTitleAndLevelText(mode);
	}

	private bool setActiveIfExists(GameObject target, bool active)
	{
		if (target)
		{
			target.SetActive(active);
			return true;
		}
		return false;
	}

	private bool setUnlockActiveIfHolderHasChildren(bool active)
	{
		if (m_unlocksHolder == null || m_unlocksPanel == null)
		{
			return false;
		}
		// The unlocks panel is shown only when asked and the holder has at least one child; the
		// return value reports the state that was applied.
		active &= m_unlocksHolder.childCount != 0;
		m_unlocksPanel.SetActive(active);
		return active;
	}
	#endregion

	#region interface
	void OnDisable()
	{
		// Unity's OnDisable is routed through the IOnCWScreenDisable handler.
		OnCWScreenDisable();
	}
	
	public void OnCWScreenDisable()
	{
		// Skipped while the application is quitting, when objects are also disabled.
		if (!StoryController.m_appQuit)
		{
			// Tag should be no building triggered. For HQ, should be
			// hqTypeName level incremented.
			if (m_mode == Mode.HQUpgraded)
			{
				// For m_typeName "X" at level 3 the tag is "X level 3".
				string tag = string.Format("{0} level {1}", m_typeName, m_level);
				StoryDialog.startStoryDialog(tag, false);
			}
		}
	}
	#endregion
}
