/*
 * Drives one confirmation dialog that sets itself up in five modes: buying missing resources,
 * rushing, cancelling (reclaim), reinforcing all troops and removing terrain. Each create method
 * reads or builds a pending economy operation, sets a localized title and description through
 * setTitleAndDescriptionTerm, and switches the button holders on or off for that mode. The button
 * handlers then finish the operation. The buy paths total the quanta needed, check the player's
 * balance, rush any busy building or unit upgrade, discount the missing resources and fire the
 * pending operation. m_calculatedQuanta and m_missingEconomy carry values from createBuyMissing or
 * createRush to buyButtonInner, so one of those must run before a buy button is pressed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using I2.Loc;

public class SmallCommonConfirmDialog : CWScreen {
	public Text m_titleText;
	public Text m_descriptionText;
	/// <summary>
	/// Shows the total quanta price in the buy-missing and rush modes; the other modes leave it
	/// unchanged.
	/// </summary>
	public Text m_costQuantaText;
	public GameObject m_resourcesPanel;
	
	/// <summary>
	/// Each label/text pair shows one resource amount. The label is switched on only when its
	/// amount is worth showing, but the text is written either way.
	/// </summary>
	public GameObject m_iridiumLabel;
	public Text m_iridiumText;
	public GameObject m_carbonLabel;
	public Text m_carbonText;
	public GameObject m_uraniumLabel;
	public Text m_uraniumText;
	public GameObject m_quantaLabel;
	public Text m_quantaText;
	
	/// <summary>
	/// Container that createReinforce fills with one instantiated prefab row per damaged troop. The
	/// prefab is expected to carry an AttackingUnitElement, because its fields are written without
	/// a null check.
	/// </summary>
	public GameObject m_reinforceUnitsHolder;
	public GameObject m_reinforceUnitsPrefab;
	
	public Text m_reinforceCostText;
	public Text m_removeCostText;
	
	public GameObject m_removeButtonHolder;
	public GameObject m_cancelButtonHolder;
	public GameObject m_buyWithQuantaHolder;
	public GameObject m_reinforceButtonHolder;
	public GameObject m_stopButtonHolder;
	public GameObject m_freeUpgradeButtonHolder;
	public GameObject m_buySecondBuilderButtonHolder;

	/// <summary>
	/// Quanta price of the missing resources, computed in createBuyMissing. buyButtonInner adds it
	/// to the pending operation's quanta on purchase. createRush, onRestartGame and a used free
	/// upgrade token reset it to 0.
	/// </summary>
	private int m_calculatedQuanta = 0;
	/// <summary>
	/// Resources the player lacks for the pending operation. buyButtonInner discounts them from
	/// that operation, and it returns early while this is still null.
	/// </summary>
	private EconomyData m_missingEconomy = null;

	//prefix for all terms. this class should only use terms below this base.
	private const string allTermsPrefix = "Home Base/";
	//postfix is added for some specific terms, each of the form Home Base/<prefix><description>/<postfix>
	private const string titleTermPostfix = "/Window title";
	/// <summary>
	/// Keys are built as prefix + midfix + postfix, so the midfix "Remove Terrain" gives "Home
	/// Base/Remove Terrain/Window title" and "Home Base/Remove Terrain/Description".
	/// </summary>
	private const string descriptionTermPostfix = "/Description";
	//m*TermMidfix are the <description> part of the key (modulo the prefix)
	private const string m_buildersBusyTermMidfix = "Missing Resources Dialog/Builders Busy";
	private const string m_upgradersBusyTermMidfix = "Missing Resources Dialog/Upgraders Busy";
	private const string m_missingResourcesTermMidfix = "Missing Resources Dialog/Missing resources";
	private const string m_finishBuildingTermMidfix = "Missing Resources Dialog/Finish construction";
	private const string m_finishBuildingAndOfferSecondBuildersTermMidfix = "Missing Resources Dialog/Finish construction and offer Second Builders";
	private const string m_finishBuildingAndMissingResourcesTermMidfix = "Missing Resources Dialog/Finish construction and Missing resources";
	private const string m_finishBuildingAndMissingResourcesAndOfferSecondBuildersTermMidfix = "Missing Resources Dialog/Finish construction and Missing resources and offer Second Builders";
	private const string m_finishUpgradeTermMidfix = "Missing Resources Dialog/Finish upgrade";
	private const string m_finishUpgradeAndMissingResourcesTermMidfix = "Missing Resources Dialog/Finish upgrade and Missing resources";
	private const string m_rushTroopsTermMidfix = "Missing Resources Dialog/Rush Troops";
	private const string m_rushConstructionTermMidfix = "Missing Resources Dialog/Rush Construction";
	private const string m_rushUpgradeTermMidfix = "Missing Resources Dialog/Rush Upgrade";
	private const string m_instantUpgradeTermMidfix = "Missing Resources Dialog/Instant Upgrade";
	/// <summary>
	/// These cancel, reinforce and remove midfixes sit directly under the prefix, not under the
	/// "Missing Resources Dialog/" group used above.
	/// </summary>
	private const string m_cancelBuildingDeployTermMidfix = "Cancel Building Deploy";
	private const string m_cancelBuildingUpgradeTermMidfix = "Cancel Building Upgrade";
	private const string m_cancelUnitDeployTermMidfix = "Cancel Unit Deploy";
	private const string m_cancelUnitUpgradeTermMidfix = "Cancel Unit Upgrade";
	private const string m_unitReinforceAllTermMidfix = "Reinforce All Units";
	private const string m_removeTerrainTermMidfix = "Remove Terrain";

	void Awake() {
	}//Awake
	
	/// <summary>
	/// Clears the cached price and shortfall so that a buy press after a restart cannot reuse
	/// values from an earlier session.
	/// </summary>
	public override void onRestartGame() {
		base.onRestartGame();
		m_calculatedQuanta = 0;
		m_missingEconomy = null;
	}//onRestartGame

	/// <summary>
	/// Sets the dialog up to buy what the pending operation lacks. The shown price is the quanta
	/// value of the missing resources plus, when a builder or unit upgrader is busy, the quanta
	/// needed to finish that work first.
	/// </summary>
	public void createBuyMissing() {
		PendingEconomyOperation po = Singleton<EconomyController>.instance.getPendingOperation();
        if (po == null || po.m_economyData == null) { return; }
		EconomyData currentCostData = po.m_economyData;
		// A null result is replaced by an empty EconomyData below, so the isZero checks and the
		// m_iridium/m_carbon/m_uranium reads further down always have an object.
		m_missingEconomy = currentCostData.getMissingResources();
		
		if (m_missingEconomy == null) {
			m_missingEconomy = new EconomyData();
		}
		m_calculatedQuanta = currentCostData.getMissingResourcesInQuanta();

		// In tutorial mode the resource price is forced to 0; cheapestBuildingCost is zeroed the
		// same way further down.
		if (Singleton<StoryController>.instance.isInTutorialMode()) { m_calculatedQuanta=0; }

		int cheapestBuildingCost = 0;
        var upgradingBuildings = BasicSingleton<Playfield>.instance.getUpgradingBuildings();
        UnitTypeDescriptor upgradingUnit = PrefabSingleton<CWPlayer>.instance.getUpgradingUnitTypeDescriptor();
		// No build team is free, so the cheapest building still upgrading must be rushed. Its
		// remaining rush quanta are added to the price, and the text names it as {0} and the
		// requested prefab as {1}.
		if (!po.canUseBuildTeamIfRequired()) {
			Building cheapestUpgradingBuilding = BasicSingleton<Playfield>.instance.getCheapestUpgradingBuildingToFinish();
			cheapestBuildingCost = cheapestUpgradingBuilding.m_upgradeEconomy.remainingRushQuanta;
			
			if (Singleton<StoryController>.instance.isInTutorialMode()) { cheapestBuildingCost=0; }
			
			if (m_missingEconomy.isZero()) {
				// The missing resources are all zero, so only the busy builder blocks the
				// operation. The second-builder offer wording is used only when the player lacks a
				// second builder.
				setTitleAndDescriptionTerm(
						m_buildersBusyTermMidfix,
						Singleton<OfferController>.instance.hasSecondBuilder() ?
							m_finishBuildingTermMidfix :
							m_finishBuildingAndOfferSecondBuildersTermMidfix,
						CWUtil.getDisplayName(cheapestUpgradingBuilding.typeName),
						CWUtil.getDisplayName(po.m_prefabTypeName));
			}
			else {
				// Same choice as above, but with wording that also mentions the missing resources.
				setTitleAndDescriptionTerm(
						m_buildersBusyTermMidfix,
						Singleton<OfferController>.instance.hasSecondBuilder() ?
							m_finishBuildingAndMissingResourcesTermMidfix :
							m_finishBuildingAndMissingResourcesAndOfferSecondBuildersTermMidfix,
						CWUtil.getDisplayName(cheapestUpgradingBuilding.typeName),
						CWUtil.getDisplayName(po.m_prefabTypeName));
			}//else: if the user can't afford resources
		}
		else if (po.requiresUpgradeTeam() && (upgradingUnit != null)) {
			// A unit upgrade blocks the operation, so the quanta needed to finish that upgrade are
			// added to the price instead.
			cheapestBuildingCost = upgradingUnit.calculateRemainingUpgradeQuanta();
			
			if (m_missingEconomy.isZero()) {
				setTitleAndDescriptionTerm(
					m_upgradersBusyTermMidfix, m_finishUpgradeTermMidfix,
					CWUtil.getDisplayName(upgradingUnit.m_unitType),
					CWUtil.getDisplayName(po.m_prefabTypeName));
			}
			else {
				setTitleAndDescriptionTerm(m_upgradersBusyTermMidfix,
					m_finishUpgradeAndMissingResourcesTermMidfix,
					CWUtil.getDisplayName(upgradingUnit.m_unitType),
					CWUtil.getDisplayName(po.m_prefabTypeName));
			}//else: if the user can't afford resources
		}//else: if the resource excess can be taken from an upgrade
		else {
			//Generic: show (maximum) missing resources.
			setTitleAndDescriptionTerm(m_missingResourcesTermMidfix, m_missingResourcesTermMidfix);
		}//else: if the user just can't afford that operation at all

		// Example: a shortfall worth 40 quanta plus 25 quanta to finish the busy building shows
		// 65. buyButtonInner recomputes the rush part from the current economy data when the
		// button is pressed.
		int totalCalculatedQuanta = m_calculatedQuanta + cheapestBuildingCost;
		m_costQuantaText.text = totalCalculatedQuanta.ToString();
		
		m_iridiumLabel.SetActive(m_missingEconomy.m_iridium > 0);
		m_iridiumText.text = m_missingEconomy.m_iridium.ToString();

		m_carbonLabel.SetActive(m_missingEconomy.m_carbon > 0);
		m_carbonText.text = m_missingEconomy.m_carbon.ToString();

		m_uraniumLabel.SetActive(m_missingEconomy.m_uranium > 0);
		m_uraniumText.text = m_missingEconomy.m_uranium.ToString();

		// Quanta are never listed as a missing resource here; the price appears in
		// m_costQuantaText instead.
		m_quantaLabel.SetActive(false);
		
		if (m_resourcesPanel) {
			m_resourcesPanel.SetActive(true);
		}

		if (m_cancelButtonHolder) {
			m_cancelButtonHolder.SetActive(false);
		}
		if (m_buyWithQuantaHolder) {
			m_buyWithQuantaHolder.SetActive(true);
		}

		if (m_reinforceButtonHolder) {
			m_reinforceButtonHolder.SetActive(false);
		}
		if (m_stopButtonHolder) {
			m_stopButtonHolder.SetActive(false);
		}
		if (m_removeButtonHolder) {
			m_removeButtonHolder.SetActive(false);
		}
		if (m_reinforceUnitsHolder) {
			m_reinforceUnitsHolder.SetActive(false); 
		}

		if (m_freeUpgradeButtonHolder) {
			m_freeUpgradeButtonHolder.SetActive(false);
		}

		// The second-builder purchase is offered only when a build team is needed, none is free
		// and the player does not own a second builder yet.
		if (m_buySecondBuilderButtonHolder) {
			m_buySecondBuilderButtonHolder.SetActive(
					po.requiresBuildTeam() &&
					!po.canUseBuildTeamIfRequired() &&
					!Singleton<OfferController>.instance.hasSecondBuilder());
		}
	}//createBuyMissing

	public void onBuyButton() {
		buyButtonInner(false);
	}//onBuyButton

	public void onFreeUpgradeButton() {
		buyButtonInner(true);
	}//onFreeUpgradeButton

	/// <summary>
	/// Shared by the normal and free-token buy buttons. It rechecks the live pending operation,
	/// rushes any blocking building or unit upgrade, pays for the missing resources and fires the
	/// operation.
	/// </summary>
	void buyButtonInner(bool usingFreeUpgradeToken) {
		PendingEconomyOperation po = Singleton<EconomyController>.instance.getPendingOperation();
		if (po == null || po.m_economyData == null || m_missingEconomy == null) { return; }
		
		// The cheapest upgrading building is looked up only when the build team is busy, and the
		// upgrading unit only when an upgrade team is required. Otherwise each stays null and is
		// neither rushed nor paid for.
		Building cheapestUpgradingBuilding = po.canUseBuildTeamIfRequired() ? null : BasicSingleton<Playfield>.instance.getCheapestUpgradingBuildingToFinish();
		UnitTypeDescriptor upgradingUnit = po.requiresUpgradeTeam() ? PrefabSingleton<CWPlayer>.instance.getUpgradingUnitTypeDescriptor() : null;

		// Rush quanta are summed from the operation itself plus any blocking building or unit
		// upgrade. m_calculatedQuanta is added separately in the balance check below.
		int totalCalculatedQuanta = po.m_economyData.remainingRushQuanta;
		if (po.requiresBuildTeam() && (cheapestUpgradingBuilding != null)) {
			totalCalculatedQuanta += cheapestUpgradingBuilding.m_upgradeEconomy.remainingRushQuanta;
		}
		if (po.requiresUpgradeTeam() && (upgradingUnit != null)) {
			totalCalculatedQuanta += upgradingUnit.m_upgradeEconomy.remainingRushQuanta;
		}
		
		if (Singleton<StoryController>.instance.isInTutorialMode()) { totalCalculatedQuanta=0; }
		
		// A successful token zeroes every quanta cost: the rush sum, the operation's quanta, the
		// cached resource price and the remaining rush quanta of the blocking building and unit.
		// Once these are zeroed, the balance check below passes with no charge.
		if (usingFreeUpgradeToken) {
			if (Singleton<OfferController>.instance.tryUseInstantUpgradeToken()) {
				if (PrefabSingleton<CWPlayer>.instance.m_debugEconomyActions) {
					Debug.LogFormat(
							"Using free upgrade token instead of ({0} pending rush + {1} current needed) to buy missing resources: {2}",
							totalCalculatedQuanta, m_calculatedQuanta, m_missingEconomy);
				}
				totalCalculatedQuanta = 0;
				po.m_economyData.m_quanta = 0;
				
				//in case this method gets called before restarting the screen
				m_calculatedQuanta = 0;
				
				if (cheapestUpgradingBuilding != null) {
					cheapestUpgradingBuilding.m_upgradeEconomy.remainingRushQuanta = 0;
				}
				if (upgradingUnit != null) {
					upgradingUnit.m_upgradeEconomy.remainingRushQuanta = 0;
				}
			}//if: could use an instant upgrade token
			else {
				// A failed token use shows an error, clears the GUI stack and returns without
				// firing the pending operation.
				PSLog.Log(PSLog.FileFlag.Game, PSLog.Level.Error,
						"Could not use free upgrade tokens, but the button was shown! " +
						"Tokencount = " + PrefabSingleton<CWPlayer>.instance.m_playerProfile.instantUpgradeTokens +
						". This should not happen.");
				SystemMessages.showErrorMessageAt("Home Base/No free upgrade tokens error", SystemMessages.Location.EvenInBattle);
				GUIController.instance.clearStack(true);
				return;
			}//else: could not use an instant upgrade token
		}//if: the user choose to use a free upgrade token

		// Example: a balance of 50 against 40 for the resources plus 25 rush quanta (65) opens the
		// not-enough-quanta dialog and asks the store to re-show this dialog afterwards.
		if (PrefabSingleton<CWPlayer>.instance.m_playerProfile.quanta < m_calculatedQuanta+totalCalculatedQuanta) {
			QuantaStoreScreen.setScreenNameToReShow(ScreenType.confirmDialog);
			GUIController.instance.showScreen(ScreenType.notEnoughQuantaDialog);
			if (PrefabSingleton<CWPlayer>.instance.m_debugEconomyActions) {
				Debug.LogFormat("Not enough quanta ({0} pending rush + {1} current needed) to buy missing resources: {2}",
				                totalCalculatedQuanta, m_calculatedQuanta, m_missingEconomy);
			}
		}
		else {
			// The blocking building is rushed and recorded as a purchase at level 1 or higher
			// before the operation fires, which frees its build team.
			if (cheapestUpgradingBuilding != null) {
				Singleton<GameStats>.instance.SetPurchaseItem(cheapestUpgradingBuilding.typeName, PendingEconomyOperation.eOperationType.RushBuilding, Mathf.Max(cheapestUpgradingBuilding.m_level, 1));
				cheapestUpgradingBuilding.rush();
			}
			if (upgradingUnit != null) {
				// The unit rush is applied to the building whose upgrade in progress is a unit
				// upgrade. If no such building is found, nothing is rushed and no purchase is
				// recorded.
				Building currentBuilding = BasicSingleton<Playfield>.instance.buildings.Find(
				  				x => x.m_upgradeTypeInProgess == Building.eUpgradeProcessType.UnitUpgrade);
				if (currentBuilding != null) {
					Singleton<GameStats>.instance.SetPurchaseItem(upgradingUnit.m_unitType, PendingEconomyOperation.eOperationType.RushUpgradeUnit, Mathf.Max(upgradingUnit.m_level, 1));
					currentBuilding.rush();
				}
			}
			
			if (PrefabSingleton<CWPlayer>.instance.m_debugEconomyActions) {
				Debug.LogFormat("Will spend {0} quanta to buy missing resources (see next log entry)", m_calculatedQuanta);
			}
			
			// The bought shortfall is subtracted from the operation's cost, and its quanta price
			// is added to the operation's quanta below. The EconomyController then charges that
			// price when the operation fires.
			Singleton<EconomyController>.instance.discountPendingOperation(m_missingEconomy);
			Singleton<GameStats>.instance.ResourcePurchasedWithQuanta(m_missingEconomy.m_iridium, m_missingEconomy.m_carbon, m_missingEconomy.m_uranium, m_missingEconomy.m_quanta);
			po.m_economyData.m_quanta += m_calculatedQuanta;
			// The dialog stack is cleared before the operation fires, so the operation runs with
			// this dialog already closed.
			GUIController.instance.clearStack(true);
			Singleton<EconomyController>.instance.firePendingOperation();
		}
	}//buyButtonInner
	
	/// <summary>
	/// Opens the second-builder offer only when the player has no second builder and a bundle with
	/// that nameId exists and has never been purchased.
	/// </summary>
	public void onBuySecondBuilderButton() {
		if (Singleton<OfferController>.instance.hasSecondBuilder()) { return; }
		
		OfferBundle bundle = Singleton<OfferController>.instance.m_bundles.Find(x => (x!=null) && (x.nameId == "Second_Builder_Offer"));
		if ((bundle==null) || (bundle.purchaseCount>0)) { return; }
		
		bundle.showOfferNow();
	}//onBuySecondBuilderButton
	
	/// <summary>
	/// Sets the dialog up to confirm a cancel or reinforce operation, with no price shown. The stop
	/// button confirms it through onStopButtonClicked.
	/// </summary>
	public void createReclaim(Building currentBuilding) {
		PendingEconomyOperation po = Singleton<EconomyController>.instance.getPendingOperation();
		if (po == null) { return; }

		String localizationTerm = string.Empty;
		// The display name defaults to the building's type name (empty without a building). The
		// unit cases below replace it with the troop's or upgrading unit's type.
		String specialCaseParam1 = (currentBuilding == null) ? string.Empty : currentBuilding.typeName;
		
		// The operation type picks the term. Types not listed keep an empty localizationTerm.
		switch (po.m_operationType) {
			case PendingEconomyOperation.eOperationType.CancelDeployBuilding:
			case PendingEconomyOperation.eOperationType.CancelDeployMine:
				localizationTerm = m_cancelBuildingDeployTermMidfix;
				break;
			case PendingEconomyOperation.eOperationType.CancelLoadUnit:
				// The troop's unit type is used only when the landing pad holds a troop that has a
				// type; otherwise the building name stays.
				if ((currentBuilding != null) && (currentBuilding.m_landingPadComponent != null) &&
				    (currentBuilding.m_landingPadComponent.m_troop != null) && !currentBuilding.m_landingPadComponent.m_troop.hasNoType())
				{
					specialCaseParam1 = currentBuilding.m_landingPadComponent.m_troop.m_unitType;
				}
				localizationTerm = m_cancelUnitDeployTermMidfix;
				break;
			case PendingEconomyOperation.eOperationType.CancelUpgradeBuilding:
			case PendingEconomyOperation.eOperationType.CancelUpgradeMine:
				localizationTerm = m_cancelBuildingUpgradeTermMidfix;
				break;
			case PendingEconomyOperation.eOperationType.CancelUpgradeUnit:
				UnitTypeDescriptor upgradingUnit = PrefabSingleton<CWPlayer>.instance.getUpgradingUnitTypeDescriptor();
				if (upgradingUnit != null) {
					specialCaseParam1 = upgradingUnit.m_unitType;
				}
				localizationTerm = m_cancelUnitUpgradeTermMidfix;
				break;
			case PendingEconomyOperation.eOperationType.ReinforceAllTroops:
				localizationTerm = m_unitReinforceAllTermMidfix;
				break;
			default:
				break;
		}

		setTitleAndDescriptionTerm(localizationTerm, localizationTerm, CWUtil.getDisplayName(specialCaseParam1));
		
		if (m_iridiumLabel) {
			m_iridiumLabel.SetActive(false);
		}
		if (m_carbonLabel) {
			m_carbonLabel.SetActive(false);
		}
		if (m_uraniumLabel) {
			m_uraniumLabel.SetActive(false);
		}
		if (m_quantaLabel) {
			m_quantaLabel.SetActive(false);
		}
 		if (m_resourcesPanel) {
			m_resourcesPanel.SetActive(false);
		}

		if (m_cancelButtonHolder) {
			m_cancelButtonHolder.SetActive(true);
		}
		if (m_buyWithQuantaHolder) {
			m_buyWithQuantaHolder.SetActive(false);
		}
		if (m_stopButtonHolder) {
			m_stopButtonHolder.SetActive(true);
		}

		if (m_reinforceButtonHolder) {
			m_reinforceButtonHolder.SetActive(false);
		}
		if (m_removeButtonHolder) {
			m_removeButtonHolder.SetActive(false);
		}
		if (m_reinforceUnitsHolder) {
			m_reinforceUnitsHolder.SetActive(false);
		}

		if (m_freeUpgradeButtonHolder) {
			m_freeUpgradeButtonHolder.SetActive(false);
		}

		if (m_buySecondBuilderButtonHolder) {
			m_buySecondBuilderButtonHolder.SetActive(false);
		}
	}//createReclaim

	/// <summary>
	/// Sets the dialog up to reinforce all troops: one row per damaged troop and the total quanta
	/// price. It returns without changes unless the pending operation is ReinforceAllTroops and the
	/// prefab and holder are assigned.
	/// </summary>
	public void createReinforce() {
		PendingEconomyOperation po = Singleton<EconomyController>.instance.getPendingOperation();
		if ((po == null) || (po.m_operationType != PendingEconomyOperation.eOperationType.ReinforceAllTroops) ||
				(m_reinforceUnitsPrefab == null) || (m_reinforceUnitsHolder == null))
		{
			return;
		}
		
		setTitleAndDescriptionTerm(m_unitReinforceAllTermMidfix, m_unitReinforceAllTermMidfix);
		
		// Rows from an earlier showing are destroyed so they do not pile up. Unity's Destroy is
		// deferred until the end of the frame, so removing children while iterating the transform
		// does not disturb the loop.
		foreach (Transform t in m_reinforceUnitsHolder.transform) {
			Destroy(t.gameObject);
		}

		int quantaNeeded;
		List<ReinforcableTroop> damagedTroops = new List<ReinforcableTroop>();
		// Fills damagedTroops and returns the total reinforce price through quantaNeeded, which is
		// shown in m_reinforceCostText below.
		PrefabSingleton<CWPlayer>.instance.getReinforcableTroops(damagedTroops, out quantaNeeded);

		foreach (ReinforcableTroop troop in damagedTroops) {
			GameObject unitItemGO = Instantiate(m_reinforceUnitsPrefab);
			// Passing false keeps the row's local layout instead of preserving its world position
			// under the UI parent.
			unitItemGO.transform.SetParent(m_reinforceUnitsHolder.transform, false);
			AttackingUnitElement attackingUnit = unitItemGO.GetComponent<AttackingUnitElement>();
			
			Singleton<GameData>.instance.setSpriteIfDifferent(attackingUnit.m_unitIcon, troop.m_typeName, 1, eSpriteSize.Small);
			attackingUnit.m_amountText.text = troop.m_unitCount.ToString();
			CWUtil.localizeTermFormat(attackingUnit.m_level, troop.m_typeName);
		}//foreach ReinforcableTroop

		if (m_reinforceCostText) {
			m_reinforceCostText.text = quantaNeeded.ToString();
		}
		
		if (m_resourcesPanel) {
			m_resourcesPanel.SetActive(false);
		}

		if (m_cancelButtonHolder) {
			m_cancelButtonHolder.SetActive(false);
		}
		if (m_buyWithQuantaHolder) {
			m_buyWithQuantaHolder.SetActive(false);
		}

		if (m_stopButtonHolder) {
			m_stopButtonHolder.SetActive(false);
		}
		if (m_reinforceButtonHolder) {
			m_reinforceButtonHolder.SetActive(true);
		}
		if (m_removeButtonHolder) {
			m_removeButtonHolder.SetActive(false);
		}
		if (m_reinforceUnitsHolder) {
			m_reinforceUnitsHolder.SetActive(true);
		}

		if (m_freeUpgradeButtonHolder) {
			m_freeUpgradeButtonHolder.SetActive(false);
		}

		if (m_buySecondBuilderButtonHolder) {
			m_buySecondBuilderButtonHolder.SetActive(false);
		}
	}//createReinforce

	/// <summary>
	/// Confirms the operation set up by createReclaim: it clears the dialog stack, then fires the
	/// pending operation.
	/// </summary>
	public void onStopButtonClicked() {
		GUIController.instance.clearStack(true);
		Singleton<EconomyController>.instance.firePendingOperation();
	}//onStopButtonClicked

	/// <summary>
	/// Closes the dialog without firing the pending operation.
	/// </summary>
	public void onCancelButton() {
		hide();
	}//onCancelButton

	/// <summary>
	/// Confirms terrain removal. If the player can pay, the operation fires at once. Otherwise the
	/// dialog closes and reopens in buy-missing mode for the same pending operation.
	/// </summary>
	public void onRemoveButton() {
		PendingEconomyOperation po = Singleton<EconomyController>.instance.getPendingOperation();
		if (po == null) { return; }
		
		if (po.m_economyData.isFulfilled(1)) {
			GUIController.instance.clearStack(true);
			Singleton<EconomyController>.instance.firePendingOperation();
		}
		else {
			// After the hide finishes, the Scheduler runs the rebuild with a delay of 0 instead of
			// calling it directly from the hide callback. createBuyMissing fills the fields before
			// showScreen reopens this screen type.
			hideWithCallback(()=>{
				Singleton<Scheduler>.instance.DelayAction(()=>{
					createBuyMissing();
					GUIController.instance.showScreen(m_sceenType);
				},0);
			});
		}
	}//onRemoveButton
	
	/// <summary>
	/// Builds and queues its own RemoveTerrain operation from the obstacle's upgrade economy, then
	/// shows the iridium cost and the resources the removal gives back.
	/// </summary>
	public void createRemoveNature(Building currentBuilding) {
		if (currentBuilding == null || currentBuilding.m_upgradeEconomy == null) { return; }
		
		//its the same cost as upgrading. (i.e. take resources away)
		EconomyData sourceData = currentBuilding.m_upgradeEconomy;
		
		//details for the PendingEconomyOperation
		PendingEconomyOperation po = new PendingEconomyOperation();
		// Only iridium and instant quanta are copied from the upgrade economy. Carbon, uranium and
		// quanta start at 0 and can only fall below.
		po.m_targetBuilding = currentBuilding;
		po.m_operationType = PendingEconomyOperation.eOperationType.RemoveTerrain;
		
		//get the gain from the obstacle being removed.
		po.m_economyData = new EconomyData();
		//add everything that is NOT resource gain!
		po.m_economyData.m_iridium = sourceData.m_iridium;
		po.m_economyData.m_instantQuanta = sourceData.m_instantQuanta;
		
		//calc what will be gained back and take it away because its a spend not a gain
		string obstaclePrefabName = Singleton<GameData>.instance.getObstaclePrefabNameByTerrainType(currentBuilding.typeName + "_" + currentBuilding.m_level.ToString());
		int levelFromName = CWUtil.getPrefabLevel(obstaclePrefabName);
		obstaclePrefabName = CWUtil.getPrefabBaseClassName (obstaclePrefabName);
		
		EconomyData removalGains = new EconomyData ();
		// Each Store parameter defaults to 0 when missing, so an obstacle with no stored resource
		// adds no gain.
		removalGains.m_carbon = Singleton<GameData>.instance.getParamInt (obstaclePrefabName, "StoreCarbon", levelFromName, 0);
		removalGains.m_iridium = Singleton<GameData>.instance.getParamInt (obstaclePrefabName, "StoreIridium", levelFromName, 0);
		removalGains.m_uranium = Singleton<GameData>.instance.getParamInt (obstaclePrefabName, "StoreUranium", levelFromName, 0);
		removalGains.m_quanta = Singleton<GameData>.instance.getParamInt (obstaclePrefabName, "StoreQuanta", levelFromName, 0);

		// Gains are subtracted so the operation's cost goes negative for refunded resources.
		// Example: an iridium cost of 100 with 30 carbon and 10 iridium stored gives carbon -30
		// and iridium 90.
		po.m_economyData.m_carbon -= removalGains.m_carbon;
		po.m_economyData.m_iridium -= removalGains.m_iridium;
		po.m_economyData.m_uranium -= removalGains.m_uranium;
		po.m_economyData.m_quanta -= removalGains.m_quanta;

		//pending operation (this will check with EconomyController for spendability)
		Singleton<EconomyController>.instance.queueOperation(po);
		
		//update the screen
		setTitleAndDescriptionTerm(m_removeTerrainTermMidfix, m_removeTerrainTermMidfix, CWUtil.getDisplayName(currentBuilding.typeName));
		// The title's translation is formatted a second time with the obstacle's display name,
		// because setTitleAndDescriptionTerm passes parameters only to the description.
		CWUtil.localizeTranslationFormat(m_titleText, CWUtil.getDisplayName(currentBuilding.typeName));

		//cost to remove the terrain
		m_removeCostText.text = currentBuilding.m_upgradeEconomy.m_iridium.ToString();

		//resources gained in removal
		m_carbonLabel.SetActive(removalGains.m_carbon!=0);
		// The gain labels use != 0 rather than > 0, so any nonzero stored amount is listed.
		m_carbonText.text = removalGains.m_carbon.ToString();
		m_iridiumLabel.SetActive(removalGains.m_iridium!=0);
		m_iridiumText.text = removalGains.m_iridium.ToString();
		m_uraniumLabel.SetActive(removalGains.m_uranium!=0);
		m_uraniumText.text = removalGains.m_uranium.ToString();
		m_quantaLabel.SetActive(removalGains.m_quanta!=0);
		m_quantaText.text = removalGains.m_quanta.ToString();
		
		//hide and show some appropriate buttons
 		if (m_resourcesPanel) {
			m_resourcesPanel.SetActive(true);
		}
		if (m_cancelButtonHolder) {
			m_cancelButtonHolder.SetActive(false);
		}
		if (m_buyWithQuantaHolder) {
			m_buyWithQuantaHolder.SetActive(false);
		}
		if (m_stopButtonHolder) {
			m_stopButtonHolder.SetActive(false);
		}
		if (m_reinforceButtonHolder) {
			m_reinforceButtonHolder.SetActive(false);
		}
		if (m_removeButtonHolder) {
			m_removeButtonHolder.SetActive(true);
		}
		if (m_reinforceUnitsHolder) {
			m_reinforceUnitsHolder.SetActive(false);
		}
		if (m_freeUpgradeButtonHolder) {
			m_freeUpgradeButtonHolder.SetActive(false);
		}
		if (m_buySecondBuilderButtonHolder) {
			m_buySecondBuilderButtonHolder.SetActive(false);
		}
	}//createRemoveNature
	
	/// <summary>
	/// Sets the dialog up to pay quanta to finish a running operation instantly. The free-token
	/// button appears only when the caller offers it and the player holds at least one token.
	/// </summary>
	public void createRush(bool freeUpgradeTokenOffered = false) {
		PendingEconomyOperation po = Singleton<EconomyController>.instance.getPendingOperation();
		if (po == null || po.m_economyData == null) { return; }

		// Clearing the cached price and using an empty shortfall means a later buy press pays only
		// rush quanta and discounts nothing.
		m_calculatedQuanta = 0;
		m_missingEconomy = new EconomyData();
		
		EconomyData currentCostData = po.m_economyData;
		// The price is the remaining rush quanta plus the operation's own quanta cost.
		int totalCalculatedQuanta = currentCostData.remainingRushQuanta + currentCostData.m_quanta;
		m_costQuantaText.text = totalCalculatedQuanta.ToString();
		
		// With nothing to pay, the purchase goes through onBuyButton at once and the dialog's
		// fields stay unconfigured.
		if (totalCalculatedQuanta == 0) {
			onBuyButton();
			return;
		}

		string localizationTerm = null;
		// The wording follows the target building's running process when a rush type targets an
		// upgrading building. Any other operation uses the instant-upgrade wording.
		if (po.m_operationType == PendingEconomyOperation.eOperationType.RushAllTroops) {
			localizationTerm = m_rushTroopsTermMidfix;
		}
		else if (((po.m_operationType == PendingEconomyOperation.eOperationType.RushBuilding) ||
		          (po.m_operationType == PendingEconomyOperation.eOperationType.RushUpgradeUnit) ||
		          (po.m_operationType == PendingEconomyOperation.eOperationType.RushLoadUnit)) &&
		         (po.m_targetBuilding != null) && po.m_targetBuilding.isUpgrading())
		{
			// A process type not listed here leaves localizationTerm null, and
			// setTitleAndDescriptionTerm then uses the null title midfix for the description as
			// well.
			switch (po.m_targetBuilding.m_upgradeTypeInProgess) {
				case Building.eUpgradeProcessType.LandingPadLoad:
					localizationTerm = m_rushTroopsTermMidfix;
					break;
				case Building.eUpgradeProcessType.SelfUpgrade:
					localizationTerm = m_rushConstructionTermMidfix;
					break;
				case Building.eUpgradeProcessType.UnitUpgrade:
					localizationTerm = m_rushUpgradeTermMidfix;
					break;
			}//switch
		}
		else {
			localizationTerm = m_instantUpgradeTermMidfix;
		}
		// The description receives the price as {0} and the prefab display name as {1}.
		setTitleAndDescriptionTerm(localizationTerm, localizationTerm, totalCalculatedQuanta, CWUtil.getDisplayName(po.m_prefabTypeName));
			
		if (m_resourcesPanel) {
			m_resourcesPanel.SetActive(false);
		}

		if (m_cancelButtonHolder) {
			m_cancelButtonHolder.SetActive(false);
		}
		if (m_buyWithQuantaHolder) {
			m_buyWithQuantaHolder.SetActive(true);
		}

		if (m_stopButtonHolder) {
			m_stopButtonHolder.SetActive(false);
		}
		if (m_reinforceButtonHolder) {
			m_reinforceButtonHolder.SetActive(false);
		}
		if (m_removeButtonHolder) {
			m_removeButtonHolder.SetActive(false);
		}
		if (m_reinforceUnitsHolder) {
			m_reinforceUnitsHolder.SetActive(false);
		}

		if (m_freeUpgradeButtonHolder) {
			m_freeUpgradeButtonHolder.SetActive(freeUpgradeTokenOffered && (PrefabSingleton<CWPlayer>.instance.m_playerProfile.instantUpgradeTokens>0));
		}
		if (m_buySecondBuilderButtonHolder) {
			// The second-builder button is hidden whenever the free-token button is shown, so at
			// most one of the two appears.
			m_buySecondBuilderButtonHolder.SetActive(
					po.requiresBuildTeam() &&
					!Singleton<OfferController>.instance.hasSecondBuilder() &&
			        !(freeUpgradeTokenOffered && (PrefabSingleton<CWPlayer>.instance.m_playerProfile.instantUpgradeTokens>0)));
		}
	}//createRush

	// ============================ Convenience methods ==============================
	
	private void setTitleAndDescriptionTerm(string titleMidfix, string descriptionMidfix,
		params object[] descriptionParams)
	{
		// Assumes the title Text carries an I2 Localize component. The title is shown by setting
		// its term, while the description is translated and formatted here.
		I2.Loc.Localize l = m_titleText.GetComponent<I2.Loc.Localize>();

		string title = allTermsPrefix + titleMidfix + titleTermPostfix;
		l.SetTerm(title);
		
		string description;
		// An empty or null description midfix falls back to the title midfix, so one midfix serves
		// both keys.
		description = allTermsPrefix + (String.IsNullOrEmpty(descriptionMidfix) ? titleMidfix : descriptionMidfix) + descriptionTermPostfix;
		// descriptionParams fill the translation's {0}, {1} placeholders in order. Callers that
		// pass none get the translated text with no substitutions.
		m_descriptionText.text = String.Format(I2.Loc.LocalizationManager.GetTermTranslation(description), descriptionParams);
	}//setTitleAndDescriptionTerm
} //SmallCommonConfirmDialog
