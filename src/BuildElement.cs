/*
 * Drives one entry of a build or upgrade list. create classifies the prefab as unit, weaponry,
 * building, mine or second builder, then calls recalculate. recalculate rebuilds the level, cost,
 * counts and flags from player, troop and game data according to the owner's build mode, and then
 * refreshes every label, holder, panel and icon. The static compare and troopCompare methods order
 * elements for sorting. onClicked passes an enabled element to the owner; for a disabled element
 * it shows the text of its fail reason. m_owner must be set before create runs, because create
 * reads the owner's screen type and the owner's mode.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using I2.Loc;

/// <summary>
/// One element in the build screen.
/// </summary>
public class BuildElement : MonoBehaviour, IOnCWScreenEnable, IOnCWScreenDisable
{
	/// <summary>
	/// Cost texts in recalculate get the enough colour when the player's stock covers the amount or
	/// the tutorial is running, and the missing colour otherwise.
	/// </summary>
	public Color m_resourceEnoughColor = Color.white;
	public Color m_resourceMissingColor = Color.red;

	[Header( "GUI" )]
	public Button				buyButton;

	public Image 				m_unitIcon;
	public Text 				m_titleText;
	public Text 				m_descriptionText;
	public Text 				m_levelText;

	public GameObject 			m_detailsPanel;
	public GameObject 			m_iridiumHolder;
	public Text 				m_iridiumAmount;
	public Image				m_iridiumAmountIcon;
	public GameObject 			m_carbonHolder;
	public Text 				m_carbonAmount;
	public GameObject 			m_uraniumHolder;
	public Text 				m_uraniumAmount;
	public GameObject 			m_quantaHolder;
	public Text 				m_quantaAmount;


	/// <summary>
	/// At the end of each recalculate, every entry gets changeGraphic(m_isEnabled). Entries attach
	/// to the saturator when the element or screen is enabled and detach when it is disabled.
	/// </summary>
	public EnabledDisabledGraphic [] 	m_graphicToChangeWhenDisabled;
	public GameObject					m_buildTimeHolderToHide;
	public Text 						m_buildTimeText;
	/// <summary>
	/// Passed as the second argument to HumanReadableTimer.formatTime when the build time text is
	/// filled.
	/// </summary>
	public bool							m_timeInMinutesOnly;

	public Text 				m_buildAmountText;
	public Text					m_currentAndMaxText;
	public GameObject			m_upgradeNeededPanel;
	public Text 				m_upgradeNeededDescriptionText;

	[Header( "Runtime variables" )]
	public BuildScreen			m_owner;
	/// <summary>
	/// Becomes true only when recalculate runs to its end. compare and isAvailable treat a false
	/// value as unusable.
	/// </summary>
	public bool					m_isValid = false;

	/// <summary>
	/// Base class name set by create; it is the key for every factory, GameData, descriptor and
	/// localization lookup.
	/// </summary>
	public string				m_prefabTypeName;
	public string				m_cwPrefabType;
	public EconomyData			m_economyData = null;
	public UnitTypeDescriptor	m_unitTypeDescriptor;

	/// <summary>
	/// Localization terms for the fail reason written into m_upgradeNeededDescriptionText.
	/// </summary>
	const string	m_alreadyBuildingTerm 		= "Build/_Common/Already building";
	const string	m_alreadyUpgradingTerm 		= "Build/_Common/Already upgrading";
	const string	m_alreadyLoadedTerm 		= "Build/_Common/Already loaded";
	const string	m_notEnoughSpaceTerm 		= "Build/_Common/Not enough space";

	/// <summary>
	/// recalculate resets these counters on every call. m_buildAmount is the unit count a troop
	/// order would yield, or 0 or 1 for the second builder.
	/// </summary>
	int				m_builtAmount 				= 0;
	int				m_maxAmount 				= 0;
	int				m_buildAmount				= 0;
	public int		m_currentLevel 				= 0;
	bool			m_isEnabled 				= false;
	/// <summary>
	/// Maxed for this HQ level means the built count has reached the max, or upgrade mode found no
	/// cost. Maxed totally also requires getHqLevelOfMoreAmount to equal the player's HQ level.
	/// </summary>
	bool			m_isMaxedOutForThisHQLevel 	= false;
	bool			m_isMaxedOutTotally 		= false;
	bool			m_isFulfilled 				= false;
	bool			m_isBuilding 				= false;
	public bool		m_isMine 					= false;
	bool			m_isUnit 					= false;
	bool			m_isWeaponry				= false;
	bool			m_isAlreadyBuilding 		= false;
	public bool		m_isSecondBuilder			= false;

	UIElementModifier	m_uIElementModifier;

	/// <summary>
	/// Icon key last loaded, either "type_level" or the bare type for negative levels, so the
	/// sprite is set again only when the key changes.
	/// </summary>
	string 			m_loadedIconName;

	/// <summary>
	/// Returns false for an empty name, an unknown or simplified asset, or weaponry outside upgrade
	/// mode or with "Hero" in its name. Otherwise it returns recalculate's result.
	/// </summary>
	public bool create( string prefabTypeName )
	{
		if( string.IsNullOrEmpty( prefabTypeName ) )
		{
			return false;
		}

		m_prefabTypeName = CWUtil.getPrefabBaseClassName( prefabTypeName );

		if( buyButton != null )
		{
			// Reuses the button's UIElementModifier or adds one, giving it the id "Build_" plus
			// the type name so that setUIElementModifier can toggle it.
			m_uIElementModifier = buyButton.GetComponent<UIElementModifier>();
			if( m_uIElementModifier == null )
			{
				m_uIElementModifier = buyButton.gameObject.AddComponent<UIElementModifier>();
			}

			m_uIElementModifier.id				= "Build_" + m_prefabTypeName;
			m_uIElementModifier.m_parentScreen 	= m_owner.m_sceenType;
		}

		// Second builder entries skip the factory lookup and clear every category flag, so
		// recalculate enters only its second-builder branch.
		if( m_prefabTypeName.EndsWith( "SecondBuilder" ) )
		{
			m_isSecondBuilder	= true;
			m_isUnit			= false;
			m_isWeaponry		= false;
			m_isBuilding		= false;
			m_isMine			= false;
			return recalculate();
		}

		var assetElem = CWFactory.instance.getAssetElem( m_prefabTypeName );
		if( assetElem == null || assetElem.isSimplified() )
		{
			return false;
		}
				
		// Only the last two decimal digits of m_userData count; for example, 1206 gives 6, which
		// sets m_isMine for a building.
		int typeId 		= assetElem.m_userData % 100;
		m_cwPrefabType 	= assetElem.getClassType();
		m_isUnit 	 	= ( m_cwPrefabType == "Units" );
		m_isWeaponry 	= ( m_cwPrefabType == "Weaponries" );
		// Any class type that is neither "Units" nor "Weaponries" counts as a building.
		m_isBuilding 	= !m_isWeaponry && !m_isUnit;
		m_isMine 	 	= m_isBuilding && ( typeId == 6 );

		if( m_isWeaponry )
		{
			if( m_owner == null || m_owner.m_buildMode != BuildScreen.buildScreenMode.Upgrade )
			{
				return false;
			}

			if( m_prefabTypeName.IndexOf( "Hero", StringComparison.OrdinalIgnoreCase ) >= 0 )
			{
				return false;
			}
		}

		return recalculate();
	}

	/// <summary>
	/// Resets per-call state, then derives the level, cost in m_economyData, counts and flags for
	/// the owner's mode, computes m_isEnabled from them and pushes everything to the UI. It returns
	/// false without touching the UI when there is no owner, or when a building's getMaxAmount
	/// returns 0 for both the 0 and 999 arguments.
	/// </summary>
	public bool recalculate()
	{
		if( m_owner == null )
		{
			m_isValid = false;
			return m_isValid;
		}

		bool inTutorialMode			= StoryController.instance.isInTutorialMode();

		m_builtAmount 				= 0;
		m_maxAmount 				= 0;
		m_buildAmount 				= 0;
		m_currentLevel 				= 0;
		m_isMaxedOutForThisHQLevel 	= false;
		m_isMaxedOutTotally 		= false;
		m_isAlreadyBuilding 		= false;

		// These locals affect only this call's enable state and panels. isTroopSpaceEnough starts
		// true and only the unit branch clears it.
		bool isAlreadyLoaded		= false;
		bool isMax					= false;
		bool isTroopSpaceEnough		= true;
		// Used as the upgrade level for the cost lookup and as the icon level in upgrade mode. In
		// build mode it stays 1, except for the second builder, which sets it to -1.
		int buildEconomyMultiplier 	= 1;
		m_unitTypeDescriptor		= CWPlayer.instance.getUnitTypeDescriptor( m_prefabTypeName );

		if( m_owner.m_buildMode == BuildScreen.buildScreenMode.Build )
		{
			if( m_isBuilding )
			{
				m_builtAmount 				= Playfield.instance.getBuildingAmount( m_prefabTypeName );
				m_maxAmount 				= GameData.instance.getMaxAmount( m_prefabTypeName, 0 );
				// For example, 3 built with a max of 3 gives maxed. A max of 0 with none built
				// also counts as maxed.
				m_isMaxedOutForThisHQLevel 	= ( m_builtAmount >= m_maxAmount );

				if( m_maxAmount == 0 && GameData.instance.getMaxAmount( m_prefabTypeName, 999 ) == 0 )
				{
					// Building is not allowed.
					m_isValid 	= false;
					return m_isValid;
				}

				m_isMaxedOutTotally 		= ( m_isMaxedOutForThisHQLevel && 
												GameData.instance.getHqLevelOfMoreAmount( m_prefabTypeName, 0 ) == CWPlayer.instance.getSpecialBuildingLevel( Building.eSpecialBuildingType.Hq ) );

				// A mine uses the build cost at its descriptor level, or 1 without a descriptor.
				// Other buildings use the level 1 upgrade requirement.
				if( m_isMine )
				{
					m_currentLevel = ( m_unitTypeDescriptor != null ) ? m_unitTypeDescriptor.m_level : 1;
					m_economyData = GameData.instance.getBuildRequirement( m_prefabTypeName, m_currentLevel );
				}
				else
				{
					m_currentLevel 				= 1;	// allow only one upgrade.

					m_economyData = GameData.instance.getUpgradeRequirement( m_prefabTypeName, m_currentLevel );
				}
			}
			else if( m_isUnit )
			{
				m_currentLevel = ( m_unitTypeDescriptor != null ) ? m_unitTypeDescriptor.m_level : 1;

				if( m_owner != null && m_owner.m_troop != null )
				{
					m_buildAmount = 0;
					Troop troop	= m_owner.m_troop;
					// The troop reports how many units of this type an order would yield and what
					// that would cost, refilling and counting units in training. A yield of 0
					// means there is no room.
					troop.getTheoreticalMultipliedCost( m_prefabTypeName, out m_buildAmount, out m_economyData, Troop.TheoreticalMode.RefillIfThereAreSome_IncludeCurrentlyTraningToo );

					if( m_buildAmount == 0 )
					{
						isTroopSpaceEnough = false;
					}

					// While the troop is loading, the element for the loading type is marked in
					// progress and registered on the owner. Every element's cost is reduced by the
					// cost of the order already placed.
					if( troop.isLoading() )
					{
						if( troop.m_unitType == m_prefabTypeName )
						{
							m_isAlreadyBuilding = true;
							isTroopSpaceEnough 	= true;
							m_owner.m_elementInProgress = this;
						}

						m_economyData = EconomyData.difference( m_economyData, troop.m_multipliedBuildEconomy, true );
					}
					else if( !troop.hasNoType() )
					{
						// Troop has unit type.
						if( troop.m_unitType == m_prefabTypeName )
						{
							// A full troop of this type shows its count, blocks the order and
							// flags it as already loaded. A partly filled troop only sets the
							// flag, so the element stays enabled but shows the upgrade-needed
							// panel instead of the details panel.
							if( troop.m_unitCount >= troop.getMaxUnitCount() )
							{
								m_buildAmount 		= troop.m_unitCount;
								isMax 				= true;
								isAlreadyLoaded 	= true;
								isTroopSpaceEnough	= true;
							}
							else if( troop.m_unitCount != 0 )
							{
								isAlreadyLoaded 	= true;
							}
						}
						else
						{
							// Selected unit is different, check if there is a discount already because troop contains another unit already.
							int unitCount 		= 0;
							EconomyData econo 	= null;
							// Subtracts the cost of the troop's current contents, so the shown
							// price is the extra cost of switching the troop to this type.
							troop.getTheoreticalMultipliedCost( troop.m_unitType, out unitCount, out econo, Troop.TheoreticalMode.UseActualTroopCountForDiscount );
							m_economyData 		= EconomyData.difference( m_economyData, econo, true );
						}
					}
				}
				else
				{
					// Without an owner troop, the plain build requirement at the current level
					// applies.
					m_economyData = GameData.instance.getBuildRequirement( m_prefabTypeName, m_currentLevel );
				}
			}
			else if( m_isWeaponry )
			{
				m_currentLevel = ( m_unitTypeDescriptor != null ) ? m_unitTypeDescriptor.m_level : 1;
			}
			else if( m_isSecondBuilder )
			{
				// The cost comes from the "Second_Builder_Offer" bundle: its instant quanta,
				// rounded and negated, or 999 when the bundle is absent.
				OfferBundle offerBundle 	= OfferController.instance.m_bundles.Find( x => x != null && x.nameId == "Second_Builder_Offer" );
				m_economyData 				= new EconomyData();
				m_economyData.m_quanta		= ( offerBundle != null ) ? -Mathf.RoundToInt( offerBundle.getAllInstantQuantaFromElements() ) : 999;

				// The max is 1, so owning the second builder marks the element maxed both for this
				// HQ level and totally.
				m_buildAmount 				= OfferController.instance.hasSecondBuilder() ? 1 : 0;
				m_maxAmount 				= 1;

				m_isMaxedOutForThisHQLevel = m_isMaxedOutTotally = ( m_buildAmount >= m_maxAmount );

				m_currentLevel 				= buildEconomyMultiplier = -1;
			}
		}
		else if( m_owner.m_buildMode == BuildScreen.buildScreenMode.Upgrade )
		{
			// A non-mine building always uses level 1. Others use the descriptor level, or 0
			// without a descriptor, and register as in progress while upgrading. The cost is then
			// looked up for level+1, so level 3 uses the level 4 requirement.
			if( m_isBuilding && !m_isMine )
			{
				m_currentLevel		= 1;
			}
			else if( m_unitTypeDescriptor != null )
			{
				if( m_unitTypeDescriptor.isUpgrading() )
				{
					m_isAlreadyBuilding = true;
					m_owner.m_elementInProgress = this;
				}

				m_currentLevel = m_unitTypeDescriptor.m_level;
			}
			
			buildEconomyMultiplier 	= m_currentLevel + 1;
			m_economyData 			= GameData.instance.getUpgradeRequirement( m_prefabTypeName, buildEconomyMultiplier );
		}

		// A null or zero upgrade cost marks the element maxed for this HQ level, which disables it
		// and hides the cost holders.
		if( m_owner.m_buildMode == BuildScreen.buildScreenMode.Upgrade &&
			EconomyData.isNullOrZero( m_economyData ) )
		{
			m_isMaxedOutForThisHQLevel = true;
		}
		
		m_isFulfilled 			= m_economyData.isFulfilled();
		
		// Name
		CWUtil.localizeTermFormat( m_titleText, m_prefabTypeName );

		// Description
		CWUtil.localizeTermFormat( m_descriptionText, m_prefabTypeName );

		// Level
		if( m_levelText )
		{
			// The level label is shown only while the level 1 build requirement is fulfilled.
			EconomyData firstLevelReq 			= GameData.instance.getBuildRequirement( m_prefabTypeName, 1 );
			m_levelText.gameObject.SetActive( ( firstLevelReq != null && firstLevelReq.isFulfilled() ) );
			CWUtil.localizeTranslationFormat( m_levelText, m_currentLevel );
		}

		// Cost
		if( m_iridiumHolder )
		{
			// A cost holder is shown only for a fulfilled, non-maxed element with a positive
			// amount. The quanta holder also requires the second builder.
			m_iridiumHolder.SetActive( m_isFulfilled && !m_isMaxedOutForThisHQLevel && m_economyData.m_iridium > 0 );
		}

		if( m_carbonHolder )
		{
			m_carbonHolder.SetActive( m_isFulfilled && !m_isMaxedOutForThisHQLevel && m_economyData.m_carbon > 0 );
		}

		if( m_uraniumHolder )
		{
			m_uraniumHolder.SetActive( m_isFulfilled && !m_isMaxedOutForThisHQLevel && m_economyData.m_uranium > 0 );
		}

		if( m_quantaHolder )
		{
			m_quantaHolder.SetActive( m_isSecondBuilder && m_isFulfilled && !m_isMaxedOutForThisHQLevel && m_economyData.m_quanta > 0 );
		}

		if( m_buildTimeHolderToHide && m_owner )
		{
			m_buildTimeHolderToHide.SetActive( m_owner.m_buildMode == BuildScreen.buildScreenMode.Build );
		}

		// Build/Upgrade time
		if( m_buildTimeText )
		{
			int finalTime 	= m_economyData.m_timeToFinish;
			// In the tutorial, unit build time comes from the "BuildTime" parameter, times 3600,
			// rounded, then times the build amount; for example, 0.01 gives 36, and 5 units give
			// 180. A NaN value keeps the economy time.
			if( inTutorialMode && m_owner != null && m_owner.m_buildMode == BuildScreen.buildScreenMode.Build && m_isUnit )
			{
				float unitTrainTime 	= GameData.instance.getParamFloat( m_prefabTypeName, "BuildTime", m_currentLevel );
				if( !float.IsNaN( unitTrainTime ) )
				{
					finalTime = Mathf.RoundToInt( unitTrainTime * 3600f ) * m_buildAmount;
				}
			}

			m_buildTimeText.text = ( m_isSecondBuilder ? string.Empty : HumanReadableTimer.formatTime( finalTime, m_timeInMinutesOnly ) );
		}

		if( m_currentAndMaxText )
		{
			// Shows, for example, "3 / 5". It is hidden when the max is 0, which holds everywhere
			// outside the building and second-builder branches of build mode.
			m_currentAndMaxText.text = string.Format( "{0} / {1}", m_builtAmount, m_maxAmount );
			m_currentAndMaxText.gameObject.SetActive( m_maxAmount != 0 );
		}

		// isAlreadyLoaded does not disable the element; it only switches the panels and the fail
		// text.
		m_isEnabled = m_isFulfilled && !m_isMaxedOutForThisHQLevel && !m_isAlreadyBuilding && !isMax && isTroopSpaceEnough;

		// Build amount
		if( m_buildAmountText )
		{
			m_buildAmountText.text = String.Format( "{0}x", m_buildAmount );
			m_buildAmountText.gameObject.SetActive( m_buildAmount != 0 && m_isEnabled );
		}

		if( m_upgradeNeededPanel )
		{
			m_upgradeNeededPanel.SetActive( !m_isEnabled || isAlreadyLoaded );
		}

		if( m_detailsPanel )
		{
			m_detailsPanel.SetActive( m_isEnabled && !isAlreadyLoaded );
		}

		// Upgrade mode shows the icon and fail reason for the target level, while build mode uses
		// the current level.
		int iconLevel = ( m_owner.m_buildMode == BuildScreen.buildScreenMode.Upgrade ) ? buildEconomyMultiplier : m_currentLevel;
		
		if( m_upgradeNeededDescriptionText )
		{
			// The reason is chosen in this order: in progress, already loaded, second builder
			// maxed, then the economy controller's reason. The not-enough-space text, which uses
			// the descriptor's slot count, applies only when that result is empty and the troop
			// lacked room.
			if( !m_isEnabled ||  isAlreadyLoaded )
			{
				string failReason;
				if( m_isAlreadyBuilding )
				{
					failReason = LocalizationManager.GetTermTranslation( m_owner.m_buildMode == BuildScreen.buildScreenMode.Upgrade ? m_alreadyUpgradingTerm : m_alreadyBuildingTerm );
				}
				else if ( isAlreadyLoaded )
				{
					failReason = LocalizationManager.GetTermTranslation( m_alreadyLoadedTerm );
				}
				else if ( m_isSecondBuilder )
				{
					failReason = LocalizationManager.GetTermTranslation( "Build/_Common/Maxed Out" );
				}
				else
				{
					failReason = EconomyController.instance.getEconomyFailReason( m_prefabTypeName, iconLevel , m_economyData, m_owner.m_buildMode, m_builtAmount );
				}

				if( string.IsNullOrEmpty( failReason ) && !isTroopSpaceEnough && m_unitTypeDescriptor != null )
				{
					failReason = string.Format( LocalizationManager.GetTermTranslation( m_notEnoughSpaceTerm ), m_unitTypeDescriptor.m_slotsNeeded );
				}

				m_upgradeNeededDescriptionText.text = failReason;
			}
		}

		if( m_unitIcon )
		{
			// For example, type "X" at level 2 gives the key "X_2", and level -1 gives "X".
			string iconName = ( iconLevel < 0 ) ? m_prefabTypeName : string.Format( "{0}_{1}", m_prefabTypeName, iconLevel );
			if( iconName != m_loadedIconName )
			{
				GameData.instance.setSpriteIfDifferent( m_unitIcon, m_prefabTypeName, iconLevel, eSpriteSize.Big );
				m_loadedIconName = iconName;
			}
		}

		// Amounts and their colours are refreshed only for enabled elements.
		if( m_isEnabled )
		{
			if( m_iridiumAmount )
			{
				m_iridiumAmount.text = m_economyData.m_iridium.ToString();
				m_iridiumAmount.color = ( CWPlayer.instance.m_playerProfile.iridium >= m_economyData.m_iridium || inTutorialMode ) ? m_resourceEnoughColor : m_resourceMissingColor;
				if( m_iridiumAmountIcon )
				{
					m_iridiumAmountIcon.color = ( CWPlayer.instance.m_playerProfile.iridium >= m_economyData.m_iridium || inTutorialMode ) ? m_resourceEnoughColor : m_resourceMissingColor;
				}
			}

			if( m_carbonAmount )
			{
				m_carbonAmount.text = m_economyData.m_carbon.ToString();
				m_carbonAmount.color = ( CWPlayer.instance.m_playerProfile.carbon >= m_economyData.m_carbon || inTutorialMode ) ? m_resourceEnoughColor : m_resourceMissingColor;
			}

			if( m_uraniumAmount )
			{
				m_uraniumAmount.text = m_economyData.m_uranium.ToString();
				m_uraniumAmount.color = ( CWPlayer.instance.m_playerProfile.uranium >= m_economyData.m_uranium || inTutorialMode ) ? m_resourceEnoughColor : m_resourceMissingColor;
			}

			if( m_quantaAmount )
			{
				m_quantaAmount.text = m_economyData.m_quanta.ToString();
			}
		}

		if( m_graphicToChangeWhenDisabled != null )
		{
			var count = m_graphicToChangeWhenDisabled.Length;
			for( var i = 0; i < count; ++i )
			{
				m_graphicToChangeWhenDisabled[i].changeGraphic( m_isEnabled );
			}
		}

		m_isValid = true;
		return m_isValid;
	}

	/// <summary>
	/// Comparison for sorting, negative when be1 comes first. Valid elements come first, then those
	/// not totally maxed, then fulfilled ones, then those not maxed for this HQ level, with the
	/// second builder placed after the others. Remaining ties go by ascending build menu order.
	/// </summary>
	public static int compare( BuildElement be1, BuildElement be2 )
	{
		bool isValid1 	= ( be1 != null && be1.m_isValid && be1.m_economyData != null && !string.IsNullOrEmpty( be1.m_prefabTypeName ) );
		bool isValid2 	= ( be2 != null && be2.m_isValid && be2.m_economyData != null && !string.IsNullOrEmpty( be2.m_prefabTypeName ) );

		// Invalid elements sort after valid ones; two invalid elements compare as equal.
		if( !isValid2 )
		{
			// Two invalid elements compare as equal; an invalid be2 puts a valid be1 first.
			return isValid1 ? -1 : 0;
		}

		if( !isValid1 )
		{
			return 1;
		}

		if( be1.m_isMaxedOutTotally && !be2.m_isMaxedOutTotally )
		{
			return 1;
		}

		if( !be1.m_isMaxedOutTotally && be2.m_isMaxedOutTotally )
		{
			return -1;
		}

		if( !be1.m_isFulfilled &&  be2.m_isFulfilled )
		{
			return 1;
		}

		if(  be1.m_isFulfilled && !be2.m_isFulfilled )
		{
			return -1;
		}

		if( be1.m_isMaxedOutForThisHQLevel && !be2.m_isMaxedOutForThisHQLevel )
		{
			return 1;
		}

		if( !be1.m_isMaxedOutForThisHQLevel && be2.m_isMaxedOutForThisHQLevel )
		{
			return -1;
		}

		if( be1.m_isSecondBuilder && !be2.m_isSecondBuilder )
		{
			return 1;
		}

		if( !be1.m_isSecondBuilder && be2.m_isSecondBuilder )
		{
			return -1;
		}

		// Sort by build manu order.
		return GameData.instance.getBuildMenuOrder( be1.m_prefabTypeName ) - GameData.instance.getBuildMenuOrder( be2.m_prefabTypeName );	
	}

	/// <summary>
	/// Orders only by ascending build menu order. A missing cost or empty name makes the pair
	/// compare as equal.
	/// </summary>
	public static int troopCompare( BuildElement be1, BuildElement be2 )
	{
		// Sort by build manu order.
		if( be2 == null || be2.m_economyData == null || be1.m_economyData == null || string.IsNullOrEmpty(be2.m_prefabTypeName) || string.IsNullOrEmpty(be1.m_prefabTypeName) )
		{
			return 0;
		}
		return GameData.instance.getBuildMenuOrder( be1.m_prefabTypeName ) - GameData.instance.getBuildMenuOrder( be2.m_prefabTypeName );	
	}
	
	/// <summary>
	/// An enabled element, even an already loaded one, forwards the timedUpgrade flag to the owner.
	/// A disabled element shows its fail text as a single-line error.
	/// </summary>
	public void onClicked( bool timedUpgrade )
	{
		if( m_isEnabled )
		{
			if( m_owner != null )
			{
				m_owner.onElementClicked( this, timedUpgrade );
			}
		}
		else if( m_upgradeNeededDescriptionText != null )
		{
			SystemMessages.showErrorMessage( CWUtil.removeLineBreaks( m_upgradeNeededDescriptionText.text ) );
		}
	}
	
	public void onInfoClicked()
	{
		if( m_owner != null )
		{
			m_owner.onUnitInfoClicked( this );
		}
	}
	
	/// <summary>
	/// True only after a completed recalculate that left the element enabled.
	/// </summary>
	public bool isAvailable()
	{
		return ( m_isValid && m_isEnabled );
	}

	/// <summary>
	/// Enabling the component runs the same hook as enabling the screen, so graphics attach to the
	/// saturator in either case. OnDisable mirrors this.
	/// </summary>
	void OnEnable()
	{
		OnCWScreenEnable();
	}

	public void OnCWScreenEnable()
	{
		if( m_graphicToChangeWhenDisabled != null )
		{
			var count = m_graphicToChangeWhenDisabled.Length;
			for( var i = 0; i < count; ++i )
			{
				var item = m_graphicToChangeWhenDisabled[i];
				if( item != null )
				{
					item.attachToImageMaskableSaturator();
				}
			}
		}
	}
	
	void OnDisable()
	{
		OnCWScreenDisable();
	}
	
	public void OnCWScreenDisable()
	{
		if( m_graphicToChangeWhenDisabled != null )
		{
			var count = m_graphicToChangeWhenDisabled.Length;
			for( var i = 0; i < count; ++i )
			{
				var item = m_graphicToChangeWhenDisabled[i];
				if( item != null )
				{
					item.detachFromImageMaskableSaturator();
				}
			}
		}
	}

	/// <summary>
	/// Toggles the modifier found or added by create, and does nothing when create found no button.
	/// </summary>
	public void setUIElementModifier( bool state )
	{
		if( m_uIElementModifier )
		{
			m_uIElementModifier.enabled = state;
		}
	}
}
