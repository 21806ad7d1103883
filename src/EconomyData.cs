/*
 * Holds one set of requirements and costs: building levels, XP level, per-unit carbon, uranium,
 * iridium and quanta amounts, a build time in seconds, rush prices and an XP reward. It checks
 * that set against the player's current state from CWPlayer. isFulfilled, purchase,
 * getMissingResources and ToString read the live profile and building levels, and canFulfillIf
 * applies the same tests to another EconomyData, such as a getPlayerEconomy snapshot.
 * calculateRushQuanta prices the full build time through EconomyController.timeToQuanta,
 * calculateRemainingRushQuanta scales that price by the time left, and rush spends it. In tutorial
 * mode the rush-quanta property setters store 0, and calculateResourcesAndTimeToQuanta and
 * multiply also zero instant quanta. The static helpers difference, multiply and clampToZero
 * return separate instances.
 */
using UnityEngine;

public class EconomyData
{
	public int m_hqLevel; // Main base requirements
	public int m_xpLevel;
	public int m_factoryLevel;
	public int m_barracksLevel;
	public int m_radarLevel;
	public int m_researchCenterLevel;
	/// <summary>
	/// The resource and quanta amounts are per unit; purchase, isFulfilled and canFulfillIf
	/// multiply them by the requested amount.
	/// </summary>
	public int m_carbon;
	public int m_uranium;
	public int m_iridium;
	public int m_quanta;
	/// <summary>
	/// calculateResourcesAndTimeToQuanta sets this to the quanta price of the resources plus the
	/// rush price.
	/// </summary>
	public int m_instantQuanta;
	/// <summary>
	/// Measured in seconds, because it reaches timeToQuanta, which divides by 3600.
	/// </summary>
	public int m_timeToFinish;
	public int m_xpReward;
	private int rQ; // QUANTA needed to finish upgrade/build instantly
	private int rRq; // QUANTA needed to finish remaining upgrade/build instantly

	public EconomyData()
	{
	}
	
	
	/////////////////////// Public properties

	public int rushQuanta
	{
		set
		{
			// In tutorial mode any assignment stores 0, including assignments from difference,
			// multiply and clampToZero.
			rQ = Singleton<StoryController>.instance.isInTutorialMode() ? 0 : value;
		}
		get
		{
			return rQ;
		}
	}

	public int remainingRushQuanta
	{
		set
		{
			rRq = Singleton<StoryController>.instance.isInTutorialMode() ? 0 : value;
		}
		get
		{
			return rRq;
		}
	}
	
	/////////////////////// Public methods

	public int calculateRushQuanta()
	{
		// The setter repeats the tutorial check. For example, 3600 seconds stores 25 at the
		// default sheet values, and the stored value is returned.
		rushQuanta = Singleton<StoryController>.instance.isInTutorialMode() ? 0 : Singleton<EconomyController>.instance.timeToQuanta( m_timeToFinish );
		return rushQuanta;
	}

	/// <summary>
	/// Prices only the unfinished share of the build time and rounds it up. For example, with a
	/// 3600-second build costing 25 quanta and 1800 seconds left, 0.5 × 25 = 12.5 gives 13.
	/// </summary>
	public int calculateRemainingRushQuanta( float remainingSeconds )
	{
		if (Singleton<StoryController>.instance.isInTutorialMode())
		{
			return 0;
		}
		
		if ( m_timeToFinish == 0 || remainingSeconds <= 0f )
		{
			return 0;
		}

		// A zero full price is treated as not yet computed and is filled in first.
		if ( rushQuanta == 0 )
		{
			calculateRushQuanta();
		}

		remainingRushQuanta = m_timeToFinish * rushQuanta != 0 ? Mathf.CeilToInt( remainingSeconds / (float)m_timeToFinish * rushQuanta ) : 0;

		return remainingRushQuanta;
	}

	/// <summary>
	/// Charges the per-unit cost times amount. isFulfilled compares stock against the multiplied
	/// total.
	/// </summary>
	public bool purchase( int amount, CWPlayer.Resource_Origination resourceOrigination )
	{
		// The check runs before anything is charged, so a short player loses nothing and gets
		// false.
		if ( !isFulfilled( amount ) )
		{
			return false;
		}

		// Zero passes every resource check in isFulfilled, so it returns true without charging
		// anything.
		if ( amount == 0 )
		{
			Debug.LogWarningFormat( "Purchasing 0 amount!" );
			return true;
		}

		// The whole cost goes into one transaction with negated totals; for example, 100 carbon
		// per unit × 3 units gives carbonAmount −300.
		if ( m_carbon != 0 || m_iridium != 0 || m_uranium != 0 || m_quanta != 0 )
		{
			CWPlayer.instance.AddResource(new TransactionParams(){carbonAmount = -amount * m_carbon, iridiumAmount = -amount * m_iridium, uraniumAmount = -amount * m_uranium, quantaAmount = -amount * m_quanta}, resourceOrigination );
		}

		if ( CWPlayer.instance.m_debugEconomyActions )
		{
			Debug.LogFormat( "Purchasing {4} amount{5}. Spending total:\n{0} carbon\n{1} iridium\n{2} uranium\n{3} quanta\n" + CWPlayer.instance.getResourcesString(),
			                 amount * m_carbon, amount * m_iridium, amount * m_uranium, amount * m_quanta, amount, amount == 1 ? string.Empty : "s" );
		}

		// The HUD is refreshed only when some cost is nonzero and the HUD instance exists.
		if ( Mathf.Abs( m_carbon ) + Mathf.Abs( m_iridium ) + Mathf.Abs( m_uranium ) + Mathf.Abs( m_quanta ) != 0 && ResourceHUDScreenController.instance != null )
		{
			ResourceHUDScreenController.instance.setRefresh( false, true );
		}
		
		return true;
	}

	public bool canFulfillRemainingRush()
	{
		// Compares against the stored remaining price, so calculateRemainingRushQuanta should run
		// first. The default of 0 passes for any balance of at least 0.
		return CWPlayer.instance.m_playerProfile.quanta >= remainingRushQuanta;
	}
	
	/// <summary>
	/// Charges the remaining rush price, then zeroes both rush fields, so a second rush costs
	/// nothing until the prices are worked out again.
	/// </summary>
	public bool rush()
	{
		if ( !canFulfillRemainingRush() )
		{
			return false;
		}

		CWPlayer.instance.AddResource(new TransactionParams(){quantaAmount = -remainingRushQuanta, showOverflowNotification = false}, CWPlayer.Resource_Origination.Unknown );

		if ( CWPlayer.instance.m_debugEconomyActions )
		{
			Debug.LogFormat( "Spending {0} quanta with rush", remainingRushQuanta );
		}
		
		rushQuanta = 0;
		remainingRushQuanta = 0;
		ResourceHUDScreenController.instance.setRefresh( false, true );

		return true;
	}

	/// <summary>
	/// Returns null when every requirement, levels included, is met for one unit. If only a level
	/// requirement fails, the result has all resource fields at 0.
	/// </summary>
	public EconomyData getMissingResources()
	{
		if ( isFulfilled() )
		{
			return null;
		}

		PlayerProfileData ppd = CWPlayer.instance.m_playerProfile;
		EconomyData missingResources = new EconomyData();
		// Each shortfall is floored at 0; for example, needing 500 carbon and holding 320 gives
		// 180.
		missingResources.m_carbon = Mathf.Max( 0, m_carbon - ppd.carbon );
		missingResources.m_iridium = Mathf.Max( 0, m_iridium - ppd.iridium );
		missingResources.m_uranium = Mathf.Max( 0, m_uranium - ppd.uranium );
		missingResources.m_quanta = Mathf.Max( 0, m_quanta - ppd.quanta );

		return missingResources;
	}

	/// <summary>
	/// Prices each resource's shortfall as a fraction of that resource's full quanta price, floors
	/// it, and raises it to at least 1 for every resource with a nonzero cost. For example, 100
	/// carbon costs 5 quanta in full; holding 40 leaves 60 missing, so 0.6 × 5 = 3. Missing quanta
	/// are added one for one.
	/// </summary>
	public int getMissingResourcesInQuanta()
	{
		// m_instantQuanta takes part only in this early-exit sum.
		if ( m_carbon + m_iridium + m_uranium + m_quanta + m_instantQuanta == 0 )
		{
			return 0;
		}

		EconomyData missingResources = getMissingResources();

		if ( missingResources == null )
		{
			return 0;
		}

		int missingResourcesInQuanta = 0;
		EconomyController ec = Singleton<EconomyController>.instance;
		// A resource the player fully covers still adds 1 here, whenever another requirement makes
		// the whole set unfulfilled.
		missingResourcesInQuanta += m_carbon == 0 ? 0 : Mathf.Max( 1, Mathf.FloorToInt( (float)missingResources.m_carbon / (float)m_carbon * ec.carbonOrUraniumToQuanta( m_carbon ) ) );
		missingResourcesInQuanta += m_iridium == 0 ? 0 : Mathf.Max( 1, Mathf.FloorToInt( (float)missingResources.m_iridium / (float)m_iridium * ec.iridiumToQuanta( m_iridium ) ) );
		missingResourcesInQuanta += m_uranium == 0 ? 0 : Mathf.Max( 1, Mathf.FloorToInt( (float)missingResources.m_uranium / (float)m_uranium * ec.carbonOrUraniumToQuanta( m_uranium ) ) );
		missingResourcesInQuanta += m_quanta == 0 ? 0 : missingResources.m_quanta;

		return missingResourcesInQuanta;
	}

	public void calculateResourcesAndTimeToQuanta()
	{
		// In tutorial mode the second operand is never evaluated, so calculateRushQuanta does not
		// run and rushQuanta keeps its old value.
		m_instantQuanta = Singleton<StoryController>.instance.isInTutorialMode() ? 0 : Singleton<EconomyController>.instance.resourcesToQuanta( this ) + calculateRushQuanta();
	}

	/// <summary>
	/// Nonpositive requirements always pass. Resources are compared against the per-unit cost times
	/// amount, so with amount 0 every resource check passes.
	/// </summary>
	public bool isFulfilled( int amount = 1 )
	{
		PlayerProfileData playerData = CWPlayer.instance.m_playerProfile;
		int profileHqLevel = CWPlayer.instance.getSpecialBuildingLevel( Building.eSpecialBuildingType.Hq );
		int profileBarracksLevel = CWPlayer.instance.getSpecialBuildingLevel( Building.eSpecialBuildingType.Barracks );
		int profileFactoryLevel = CWPlayer.instance.getSpecialBuildingLevel( Building.eSpecialBuildingType.Factory );
		int profileRadarLevel = CWPlayer.instance.getSpecialBuildingLevel( Building.eSpecialBuildingType.Radar );
		int profileResearchCenterLevel = CWPlayer.instance.getSpecialBuildingLevel( Building.eSpecialBuildingType.ResearchCenter );

		// Level requirements are not scaled by amount; only the resource terms are.
		return
			(m_hqLevel <=  0 || profileHqLevel >= m_hqLevel) &&
			(m_xpLevel <= 0 || CWPlayer.instance.m_xpLevel >= m_xpLevel) &&
			(m_factoryLevel <=  0 || profileFactoryLevel >= m_factoryLevel) &&
			(m_barracksLevel <=  0 || profileBarracksLevel >= m_barracksLevel) &&
			(m_radarLevel <=  0 || profileRadarLevel >= m_radarLevel) &&
			(m_researchCenterLevel <=  0 || profileResearchCenterLevel >= m_researchCenterLevel) &&
			(m_carbon * amount <= 0 || playerData.carbon >= m_carbon * amount) &&
			(m_uranium * amount <= 0 || playerData.uranium >= m_uranium * amount ) &&
			(m_iridium * amount <= 0 || playerData.iridium >= m_iridium * amount) &&
			(m_quanta * amount <= 0 || playerData.quanta >= m_quanta * amount);
	}

	/// <summary>
	/// Builds a readable report with one line for each positive requirement, marked success or fail
	/// against the player's current state for one unit. Radar and research center levels are not
	/// listed.
	/// </summary>
	public override string ToString()
	{
		PlayerProfileData playerData = CWPlayer.instance.m_playerProfile;
		string returnString = string.Empty;
		int profileHqLevel = CWPlayer.instance.getSpecialBuildingLevel( Building.eSpecialBuildingType.Hq );
		int profileBarracksLevel = CWPlayer.instance.getSpecialBuildingLevel( Building.eSpecialBuildingType.Barracks );
		int profileFactoryLevel = CWPlayer.instance.getSpecialBuildingLevel( Building.eSpecialBuildingType.Factory );
		
		if ( m_hqLevel > 0 )
		{
			returnString += string.Format( "HQ Level: {0} - {1}\n", m_hqLevel, profileHqLevel >= m_hqLevel ? "success" : "fail" );
		}
		
		if ( m_xpLevel > 0 )
		{
			returnString += string.Format( "XP Level: {0} - {1}\n", m_xpLevel, CWPlayer.instance.m_xpLevel >= m_xpLevel ? "success" : "fail" );
		}
		
		if ( m_factoryLevel > 0 )
		{
			returnString += string.Format( "Factory Level: {0} - {1}\n", m_factoryLevel, profileFactoryLevel >= m_factoryLevel ? "success" : "fail" );
		}
		
		if ( m_barracksLevel > 0 )
		{
			returnString += string.Format( "Barracks Level: {0} - {1}\n", m_barracksLevel, profileBarracksLevel >= m_barracksLevel ? "success" : "fail" );
		}
		
		if ( m_carbon > 0 )
		{
			returnString += string.Format( "Carbon Amount: {0} - {1}\n", m_carbon, playerData.carbon >= m_carbon ? "success" : "fail" );
		}
		
		if ( m_uranium > 0 )
		{
			returnString += string.Format( "Uranium Amount: {0} - {1}\n", m_uranium, playerData.uranium >= m_uranium ? "success" : "fail" );
		}
		
		if ( m_iridium > 0 )
		{
			returnString += string.Format( "Iridium Amount: {0} - {1}\n", m_iridium, playerData.iridium >= m_iridium ? "success" : "fail" );
		}
		
		if ( m_quanta > 0 )
		{
			returnString += string.Format( "Quanta Amount: {0} - {1}\n", m_quanta, playerData.quanta >= m_quanta ? "success" : "fail" );
		}

		if ( m_timeToFinish > 0 )
		{
			returnString += string.Format( "Time to finish: {0}\n", m_timeToFinish );
		}

		if ( rushQuanta > 0 )
		{
			returnString += string.Format( "Quanta Amount to rush: {0} - {1}\n", rushQuanta, playerData.quanta >= rushQuanta ? "possible" : "not possible" );
		}
		
		if ( m_instantQuanta > 0 )
		{
			returnString += string.Format( "Quanta Amount to build instantly: {0} - {1}\n", m_instantQuanta, playerData.quanta >= m_instantQuanta ? "possible" : "not possible" );
		}

		if ( m_xpReward > 0 )
		{
			returnString += string.Format( "XP Reward: {0}\n", m_xpReward );
		}
		
		return string.IsNullOrEmpty( returnString ) ? "Upgrade/build requirements: none" : "Upgrade/build requirements:\n" + returnString;
	}

	/// <summary>
	/// A null next returns null, and a null current returns nextEconomy itself rather than a copy.
	/// When currenciesOnly is set, a clone of next keeps its levels, time and XP reward, and only
	/// the currency and rush fields become differences. Otherwise a new instance receives every
	/// difference.
	/// </summary>
	public static EconomyData difference( EconomyData nextEconomy, EconomyData currentEconomy, bool currenciesOnly )
	{
		if ( nextEconomy == null )
		{
			return null;
		}

		if ( currentEconomy == null )
		{
			return nextEconomy;
		}

		EconomyData result = null;

		if ( currenciesOnly )
		{
			result = (EconomyData)nextEconomy.MemberwiseClone();
		}
		else
		{
			result = new EconomyData();
		}
		
		result.m_carbon = nextEconomy.m_carbon - currentEconomy.m_carbon;
		result.m_uranium = nextEconomy.m_uranium - currentEconomy.m_uranium;
		result.m_iridium = nextEconomy.m_iridium - currentEconomy.m_iridium;
		result.m_quanta = nextEconomy.m_quanta - currentEconomy.m_quanta;
		result.m_instantQuanta = nextEconomy.m_instantQuanta - currentEconomy.m_instantQuanta;
		// The differences pass through the property setters, so in tutorial mode both rush fields
		// come out 0.
		result.rushQuanta = nextEconomy.rushQuanta- currentEconomy.rushQuanta;
		result.remainingRushQuanta = nextEconomy.remainingRushQuanta - currentEconomy.remainingRushQuanta;

		if ( currenciesOnly )
		{
			return result;
		}
		
		result.m_hqLevel = nextEconomy.m_hqLevel - currentEconomy.m_hqLevel;
		result.m_xpLevel = nextEconomy.m_xpLevel - currentEconomy.m_xpLevel;
		result.m_factoryLevel = nextEconomy.m_factoryLevel - currentEconomy.m_factoryLevel;
		result.m_barracksLevel = nextEconomy.m_barracksLevel - currentEconomy.m_barracksLevel;
		result.m_radarLevel = nextEconomy.m_radarLevel - currentEconomy.m_radarLevel;
		result.m_researchCenterLevel = nextEconomy.m_researchCenterLevel - currentEconomy.m_researchCenterLevel;
		result.m_timeToFinish = nextEconomy.m_timeToFinish - currentEconomy.m_timeToFinish;
		result.m_xpReward = nextEconomy.m_xpReward - currentEconomy.m_xpReward;

		return result;
	}

	/// <summary>
	/// A null source returns a new empty instance. Level fields are copied unchanged by
	/// MemberwiseClone, and the amounts, time, rush prices and XP reward are scaled.
	/// Mathf.RoundToInt sends halves to the even integer, so 0.5 × 5 carbon gives 2.
	/// </summary>
	public static EconomyData multiply( EconomyData sourceEconomy, float amount )
	{
		EconomyData result = new EconomyData();

		if ( sourceEconomy == null )
		{
			return result;
		}
		result = (EconomyData)sourceEconomy.MemberwiseClone();

		result.m_carbon = Mathf.RoundToInt( amount * result.m_carbon );
		result.m_uranium = Mathf.RoundToInt( amount * result.m_uranium );
		result.m_iridium = Mathf.RoundToInt( amount * result.m_iridium );
		result.m_quanta = Mathf.RoundToInt( amount * result.m_quanta );
		result.m_instantQuanta = Mathf.RoundToInt( amount * result.m_instantQuanta );
		result.m_timeToFinish = Mathf.RoundToInt( amount * result.m_timeToFinish );
		result.rushQuanta =  Mathf.RoundToInt( amount * result.rushQuanta );
		result.remainingRushQuanta = Mathf.RoundToInt( amount * result.remainingRushQuanta );
		result.m_xpReward = Mathf.RoundToInt( amount * result.m_xpReward );

		if (Singleton<StoryController>.instance.isInTutorialMode())
		{
			result.rushQuanta = 0;
			result.m_instantQuanta = 0;
			// The tutorial caps the scaled build time at 3 seconds, and the rush and instant
			// prices become zero.
			result.m_timeToFinish = Mathf.Min( result.m_timeToFinish, 3 );
		}

		return result;
	}

	/// <summary>
	/// Applies the same tests as isFulfilled to a supplied state instead of the live profile, and
	/// returns false when no state is given.
	/// </summary>
	public bool canFulfillIf( EconomyData theoreticalState, int amount = 1 )
	{
		if ( theoreticalState == null )
		{
			return false;
		}
		
		return
			(m_hqLevel <=  0 || theoreticalState.m_hqLevel >= m_hqLevel) &&
				(m_xpLevel <= 0 || theoreticalState.m_xpLevel >= m_xpLevel) &&
				(m_factoryLevel <=  0 || theoreticalState.m_factoryLevel >= m_factoryLevel) &&
				(m_barracksLevel <=  0 || theoreticalState.m_barracksLevel >= m_barracksLevel) &&
				(m_radarLevel <=  0 || theoreticalState.m_radarLevel >= m_radarLevel) &&
				(m_researchCenterLevel <=  0 || theoreticalState.m_researchCenterLevel >= m_researchCenterLevel) &&
				(m_carbon * amount <= 0 || theoreticalState.m_carbon >= m_carbon * amount) &&
				(m_uranium * amount <= 0 || theoreticalState.m_uranium >= m_uranium * amount ) &&
				(m_iridium * amount <= 0 || theoreticalState.m_iridium >= m_iridium * amount) &&
				(m_quanta * amount <= 0 || theoreticalState.m_quanta >= m_quanta * amount);
	}

	/// <summary>
	/// Takes a snapshot of the player's building levels, XP level and currencies; time, rush,
	/// instant quanta and XP reward stay 0.
	/// </summary>
	public static EconomyData getPlayerEconomy()
	{
		EconomyData result = new EconomyData();
		PlayerProfileData playerData = CWPlayer.instance.m_playerProfile;

		result.m_hqLevel = CWPlayer.instance.getSpecialBuildingLevel( Building.eSpecialBuildingType.Hq );
		result.m_barracksLevel =  CWPlayer.instance.getSpecialBuildingLevel( Building.eSpecialBuildingType.Barracks );
		result.m_factoryLevel = CWPlayer.instance.getSpecialBuildingLevel( Building.eSpecialBuildingType.Factory );
		result.m_radarLevel = CWPlayer.instance.getSpecialBuildingLevel( Building.eSpecialBuildingType.Radar );
		result.m_researchCenterLevel = CWPlayer.instance.getSpecialBuildingLevel( Building.eSpecialBuildingType.ResearchCenter );
		result.m_xpLevel = CWPlayer.instance.m_xpLevel;
		result.m_carbon = playerData.carbon;
		result.m_uranium = playerData.uranium;
		result.m_iridium = playerData.iridium;
		result.m_quanta = playerData.quanta;

		return result;
	}

	public static bool isNullOrZero( EconomyData economyData )
	{
		if ( economyData == null )
		{
			return true;
		}
		
		return economyData.isZero();
	}

	/// <summary>
	/// Tests the sum of all fields, so opposite values cancel; for example, carbon 50 with uranium
	/// −50 counts as zero.
	/// </summary>
	public bool isZero()
	{
		return m_hqLevel + m_xpLevel + m_factoryLevel + m_barracksLevel + m_radarLevel + m_researchCenterLevel +
			m_carbon + m_uranium + m_iridium + m_quanta + m_instantQuanta + m_timeToFinish + rushQuanta + remainingRushQuanta + m_xpReward == 0;
	}

	/// <summary>
	/// Clamps only the four currencies and the two rush prices in a copy. Levels, instant quanta,
	/// time and XP reward are copied as they are, so differences there can stay negative.
	/// </summary>
	public EconomyData clampToZero()
	{
		EconomyData result = (EconomyData)MemberwiseClone();
		result.m_carbon = Mathf.Max( 0, result.m_carbon );
		result.m_iridium = Mathf.Max( 0, result.m_iridium );
		result.m_uranium = Mathf.Max( 0, result.m_uranium );
		result.m_quanta = Mathf.Max( 0, result.m_quanta );
		result.rushQuanta = Mathf.Max( 0, result.rushQuanta );
		result.remainingRushQuanta = Mathf.Max( 0, result.remainingRushQuanta );
		return result;
	}

	/// <summary>
	/// Only barracks, factory and research center can match; HQ and radar always give false.
	/// </summary>
	public bool matchesSpecialBuilding( Building.eSpecialBuildingType buildingType )
	{
		return buildingType == Building.eSpecialBuildingType.Barracks && m_barracksLevel != 0 ||
			buildingType == Building.eSpecialBuildingType.Factory && m_factoryLevel != 0 ||
			buildingType == Building.eSpecialBuildingType.ResearchCenter && m_researchCenterLevel != 0;
	}

	/// <summary>
	/// Returns the first unmet building requirement in the order barracks, factory, HQ, research
	/// center, radar, and None when all are met. This order differs from getEconomyFailReason,
	/// which checks HQ first.
	/// </summary>
	public Building.eSpecialBuildingType getSpecialBuildingTypeNeeded()
	{
		if ( m_barracksLevel != 0 && CWPlayer.instance.getSpecialBuildingLevel( Building.eSpecialBuildingType.Barracks ) < m_barracksLevel )
		{
			return Building.eSpecialBuildingType.Barracks;
		}

		if ( m_factoryLevel != 0 && CWPlayer.instance.getSpecialBuildingLevel( Building.eSpecialBuildingType.Factory ) < m_factoryLevel )
		{
			return Building.eSpecialBuildingType.Factory;
		}

		if ( m_hqLevel != 0 && CWPlayer.instance.getSpecialBuildingLevel( Building.eSpecialBuildingType.Hq ) < m_hqLevel )
		{
			return Building.eSpecialBuildingType.Hq;
		}

		if ( m_researchCenterLevel != 0 && CWPlayer.instance.getSpecialBuildingLevel( Building.eSpecialBuildingType.ResearchCenter ) < m_researchCenterLevel )
		{
			return Building.eSpecialBuildingType.ResearchCenter;
		}

		if ( m_radarLevel != 0 && CWPlayer.instance.getSpecialBuildingLevel( Building.eSpecialBuildingType.Radar ) < m_radarLevel )
		{
			return Building.eSpecialBuildingType.Radar;
		}

		return Building.eSpecialBuildingType.None;
	}
}
