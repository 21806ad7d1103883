/*
 * Converts build time and carbon, iridium and uranium amounts into quanta prices using power-law
 * curves whose tunables come from the economy sheet. It also turns unmet requirements into
 * localized failure messages and holds at most one pending economy operation. Awake loads the
 * sheet values and subscribes BuildScreen.economyChanged to OnEconomyChanged, and OnDestroy
 * unsubscribes it unless the app is quitting. queueOperation stores an operation,
 * discountPendingOperation lowers its cost in place, and firePendingOperation runs it once and
 * clears it. EconomyData calls back into timeToQuanta and the per-resource converters when it
 * prices rush and instant completion.
 */
using UnityEngine;

public class EconomyController : Singleton<EconomyController>, ISheetLoadable
{
	public delegate void OnEconomyChangedDelegate ();
	private const string upgradeMaxedOutTerm = "Build/_Common/Upgrade Maxed Out";
	public const string maxedOutTerm = "Build/_Common/Maxed Out";
	private const string maxedOutForHqTerm = "Build/_Common/Maxed Out for HQ Level";
	private const string hqRequiredTerm = "Build/_Common/Upgrade HQ";
	private const string xpRequiredTerm = "Build/_Common/Upgrade XP";
	private const string researchCenterRequiredTerm = "Build/_Common/Upgrade Research Center";
	private const string factoryRequiredTerm = "Build/_Common/Upgrade Factory";
	private const string barracksRequiredTerm = "Build/_Common/Upgrade Barracks";
	private const string removeTerrainHqTerm = "Build/_Common/Remove terrain HQ level needed";

	/// <summary>
	/// At most one operation is held: queueOperation overwrites any earlier one without firing it.
	/// </summary>
	PendingEconomyOperation m_currentPendingOperation = null;

	public OnEconomyChangedDelegate OnEconomyChanged = delegate { };


	/// <summary>
	/// The three time fields combine in hoursToQuanta as multiplier × base × hours^exponent; the
	/// initializers are the values in place before Awake's sheet load runs.
	/// </summary>
	[HideInInspector] [LoadFromSheet("Time to Quanta Multiplier")] public float m_timeToQuantaMultiplier = 1.25f;
	[HideInInspector] [LoadFromSheet("Time to Quanta Base")] public float m_timeToQuantaBase = 20.14716f;
	[HideInInspector] [LoadFromSheet("Time to Quanta Exponent")] public float m_timeToQuantaHoursExponent = 0.7513f;
	/// <summary>
	/// Carbon and uranium share one curve and iridium has its own; both raise ten times the amount
	/// to the exponent.
	/// </summary>
	[HideInInspector] [LoadFromSheet("Not Iridium to Quanta Multiplier")] public float m_notIridiumToQuantaMultiplier = 0.0408f;
	[HideInInspector] [LoadFromSheet("Not Iridium to Quanta Exponent")] public float m_notIridiumToQuantaExponent = 0.7121f;
	[HideInInspector] [LoadFromSheet("Iridium to Quanta Multiplier")] public float m_iridiumToQuantaMultiplier = 0.017f;
	[HideInInspector] [LoadFromSheet("Iridium to Quanta Exponent")] public float m_iridiumToQuantaExponent = 0.72f;
	[HideInInspector] [LoadFromSheet("Daily Reward Quanta Amount")] public int m_dailyRewardQuantaAmount = 5;
	[HideInInspector] [LoadFromSheet("Daily Reward Local Hour")] public int m_dailyRewardLocalHour = 6;
	[HideInInspector] [LoadFromSheet("Days before new opponent button is enabled for colonies")] public readonly float m_daysBeforeNewOpponentButtonIsEnabledForColonies = 3f;
	[HideInInspector] [LoadFromSheet("Days before new opponent button is enabled for resource bases")] public readonly float m_daysBeforeNewOpponentButtonIsEnabledForResourceBases = 3f;

	void Awake()
	{
		Singleton<GameData>.instance.loadParamsFromSheet( GameData.eSheetsType.SHEETSTYPE_ECONOMY, gameObject );

		OnEconomyChanged += BuildScreen.economyChanged;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		// During application quit the unsubscribe is skipped.
		if ( !Singleton<EconomyController>.m_appQuit )
		{
			OnEconomyChanged -= BuildScreen.economyChanged;
		}
	}
	
	/// <summary>
	/// With the default values, 1 hour gives floor(1.25 × 20.14716 × 1) = 25 quanta, while 0.01
	/// hours gives about 0.79, which Max raises to 1.
	/// </summary>
	public int hoursToQuanta( float hours )
	{
		// Only an exact zero costs nothing; any positive duration costs at least 1 quanta.
		if ( hours == 0f )
		{
			return 0;
		}

		return Mathf.Max( 1, Mathf.FloorToInt( m_timeToQuantaMultiplier * m_timeToQuantaBase * Mathf.Pow( hours, m_timeToQuantaHoursExponent ) ) );
	}

	/// <summary>
	/// Takes seconds, so 3600 becomes 1 hour and costs 25 quanta at the default values.
	/// </summary>
	public int timeToQuanta( float time )
	{
		return hoursToQuanta( time / 3600f );
	}

	/// <summary>
	/// Null data returns 0. The zero test uses the sum, so amounts that cancel each other also
	/// return 0. Otherwise each resource is priced on its own curve and the results are added, so
	/// every nonzero resource adds at least 1.
	/// </summary>
	public int resourcesToQuanta( EconomyData data )
	{
		if ( data == null || data.m_carbon + data.m_iridium + data.m_uranium == 0 )
		{
			return 0;
		}
		
		int quantaAmount = 0;
		quantaAmount += carbonOrUraniumToQuanta( data.m_carbon );
		quantaAmount += iridiumToQuanta( data.m_iridium );
		quantaAmount += carbonOrUraniumToQuanta( data.m_uranium );
		return quantaAmount;
	}

	public int iridiumToQuanta( int iridiumAmount )
	{
		if ( iridiumAmount == 0 )
		{
			return 0;
		}

		// With the defaults, 100 iridium gives 0.017 × 1000^0.72 ≈ 2.46, which floors to 2.
		return Mathf.Max( 1, Mathf.FloorToInt( m_iridiumToQuantaMultiplier * Mathf.Pow( iridiumAmount * 10f, m_iridiumToQuantaExponent ) ) );
	}

	public int carbonOrUraniumToQuanta( int carbonOrUraniumAmount )
	{
		if ( carbonOrUraniumAmount == 0 )
		{
			return 0;
		}
		
		// With the defaults, 100 carbon gives 0.0408 × 1000^0.7121 ≈ 5.58, which floors to 5.
		return Mathf.Max( 1, Mathf.FloorToInt( m_notIridiumToQuantaMultiplier * Mathf.Pow( carbonOrUraniumAmount * 10f, m_notIridiumToQuantaExponent ) ) );
	}

	public int getMineLevel( string prefabTypeName )
	{
		// This value is returned when the player has no descriptor for the prefab type.
		int mineLevel = 1;
		UnitTypeDescriptor ud = CWPlayer.instance.getUnitTypeDescriptor( prefabTypeName );

		if ( ud != null )
		{
			mineLevel = ud.m_level;
		}

		return mineLevel;
	}

	/// <summary>
	/// Needs a queued operation, because m_currentPendingOperation is dereferenced without a null
	/// check. The subtraction changes the operation's own EconomyData object, so every holder of
	/// that object sees the lowered cost.
	/// </summary>
	public void discountPendingOperation( EconomyData resourcesConvertedFromQuanta )
	{
		EconomyData currentCost = m_currentPendingOperation.m_economyData;

		currentCost.m_carbon -= resourcesConvertedFromQuanta.m_carbon;
		currentCost.m_iridium -= resourcesConvertedFromQuanta.m_iridium;
		currentCost.m_uranium -= resourcesConvertedFromQuanta.m_uranium;
	}

	/// <summary>
	/// Tests the requirements in a fixed order and returns the first failing one as a localized
	/// message. An empty string means nothing blocks the action. Resource amounts and radar level
	/// are not checked here.
	/// </summary>
	public string getEconomyFailReason( string baseTypeName, int level, EconomyData requirement, BuildScreen.buildScreenMode buildMode, int builtAmount )
	{
		string reason = string.Empty;
		int playerHqLevel = CWPlayer.instance.getSpecialBuildingLevel( Building.eSpecialBuildingType.Hq );
		int maxAmount = 0;
		int hqLevelOfMoreAmount = 0;

		// The count cap and the HQ level that raises it are looked up only in Build mode; in other
		// modes both stay 0.
		if ( buildMode == BuildScreen.buildScreenMode.Build )
		{
			maxAmount = Singleton<GameData>.instance.getMaxAmount( baseTypeName, 0 );// 0 - Level
			hqLevelOfMoreAmount = Singleton<GameData>.instance.getHqLevelOfMoreAmount( baseTypeName, 0 );// 0 - Level
		}

		if ( EconomyData.isNullOrZero( requirement ) )
		{
			if ( buildMode == BuildScreen.buildScreenMode.Upgrade )
			{
				return I2.Loc.LocalizationManager.GetTermTranslation( upgradeMaxedOutTerm );
			}
			return reason;// No requirements
		}

		// The HQ check runs before the count cap, so a build that is both capped and HQ-locked
		// reports the HQ level.
		if ( requirement.m_hqLevel != 0 && requirement.m_hqLevel > playerHqLevel )
		{
			if ( buildMode == BuildScreen.buildScreenMode.RemoveTerrain )
			{
				return string.Format( I2.Loc.LocalizationManager.GetTermTranslation( removeTerrainHqTerm ), requirement.m_hqLevel );
			}

			return string.Format( I2.Loc.LocalizationManager.GetTermTranslation( hqRequiredTerm ), requirement.m_hqLevel );
		}

		// For example, with a cap of 2, 2 already built, more allowed at HQ 4 and the player at HQ
		// 3, this returns the "maxed out for HQ level" message with 4. If the player is already at
		// HQ 4, the plain maxed-out message is returned.
		if ( buildMode == BuildScreen.buildScreenMode.Build && builtAmount >= maxAmount && hqLevelOfMoreAmount != 0 )
		{
			if ( hqLevelOfMoreAmount != playerHqLevel )
			{
				return string.Format( I2.Loc.LocalizationManager.GetTermTranslation( maxedOutForHqTerm ), hqLevelOfMoreAmount );
			}

			return string.Format( I2.Loc.LocalizationManager.GetTermTranslation( maxedOutTerm ), hqLevelOfMoreAmount );
		}

		// The remaining level checks run in the order XP, research center, factory, barracks.
		if ( requirement.m_xpLevel != 0 && requirement.m_xpLevel > CWPlayer.instance.m_xpLevel )
		{
			return string.Format( I2.Loc.LocalizationManager.GetTermTranslation( xpRequiredTerm ), requirement.m_xpLevel );
		}

		if ( requirement.m_researchCenterLevel != 0 && requirement.m_researchCenterLevel > CWPlayer.instance.getSpecialBuildingLevel( Building.eSpecialBuildingType.ResearchCenter ) )
		{
			return string.Format( I2.Loc.LocalizationManager.GetTermTranslation( researchCenterRequiredTerm ), requirement.m_researchCenterLevel );
		}

		if ( requirement.m_factoryLevel != 0 && requirement.m_factoryLevel > CWPlayer.instance.getSpecialBuildingLevel( Building.eSpecialBuildingType.Factory ) )
		{
			return string.Format( I2.Loc.LocalizationManager.GetTermTranslation( factoryRequiredTerm ), requirement.m_factoryLevel );
		}

		if ( requirement.m_barracksLevel != 0 && requirement.m_barracksLevel > CWPlayer.instance.getSpecialBuildingLevel( Building.eSpecialBuildingType.Barracks ) )
		{
			return string.Format( I2.Loc.LocalizationManager.GetTermTranslation( barracksRequiredTerm ), requirement.m_barracksLevel );
		}

		return string.Empty;
	}

	public void queueOperation( PendingEconomyOperation newOperation )
	{
		if ( newOperation == null )
		{
			return;
		}

		// None and LAST are rejected as non-operations, and the current pending operation is left
		// in place.
		if ( newOperation.m_operationType == PendingEconomyOperation.eOperationType.None || newOperation.m_operationType == PendingEconomyOperation.eOperationType.LAST)
		{
			return;
		}

		m_currentPendingOperation = newOperation;
	}
	
	public bool firePendingOperation()
	{
		if ( m_currentPendingOperation == null )
		{
			return false;
		}

		// The field is cleared only after fireOperation returns, so an operation queued during
		// that call is dropped.
		m_currentPendingOperation.fireOperation();
		m_currentPendingOperation = null;
		return true;
	}
	
	public PendingEconomyOperation getPendingOperation()
	{
		return m_currentPendingOperation;
	}

	public int getDailyRewardQuantaAmount()
	{
		return m_dailyRewardQuantaAmount;
	}
	
	/// <summary>
	/// The integer hour is widened to double.
	/// </summary>
	public double getDailyRewardLocalHour()
	{
		return m_dailyRewardLocalHour;
	}
}
