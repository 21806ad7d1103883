/*
 * Collects game analytics and sends them to the Amplitude and Appboy SDKs, and forwards in-app
 * purchases to AppsFlyerController as well. It is a MonoBehaviour whose Awake stores it in the
 * static instance and starts Amplitude. Public methods build or receive a parameter object and
 * pass it to TrackEvent. TrackEvent uses reflection to split the object into per-service buckets
 * keyed by tracking attribute, adds a fresh user-property snapshot from GameStats, and lets
 * TrackEventFunction make the SDK calls. The AmplitudeTracking and AppboyTracking attributes on
 * the nested parameter classes, or on single properties, decide which service gets each value.
 * Purchases can be buffered between EnableAccumlatedPurchaseItem and FlushAccumlatedPurchases and
 * sent as one summed event.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Reflection;
using Appboy;

public class TrackingManager : MonoBehaviour {
	
	/// <summary>
	/// API key passed to Amplitude.init in Awake; every later Amplitude call depends on that init
	/// having run.
	/// </summary>
	string amplitudeID = "YOUR_AMPLITUDE_API_KEY";
	/// <summary>
	/// Bucket key that CreateArgDictionary produces for the AmplitudeTracking attribute; it has to
	/// equal that attribute's ToString() text, or the lookups in TrackEventFunction, EndBattle and
	/// LogEvent will not find the bucket.
	/// </summary>
	private const string amplitudeTrackingString = "AmplitudeTracking";
	/// <summary>
	/// Bucket key for AppboyTracking, with the same rule as above: it must equal the attribute's
	/// ToString() text for BuyIAP and TrackEventFunction to see any Appboy data.
	/// </summary>
	private const string appboyTrackingString = "AppboyTracking";
	/// <summary>
	/// Set in Awake to the newest TrackingManager, so it is null until some instance has woken.
	/// </summary>
	public static TrackingManager instance;

	/// <summary>
	/// Running totals while accumulation is on. FlushAccumlatedPurchases sets this to null, so
	/// EnableAccumlatedPurchaseItem has to run again before the next flush or buffered purchase.
	/// </summary>
	private PurchaseParams purchaseBuffer = new PurchaseParams();
	/// <summary>
	/// When true, PurchaseItem adds into purchaseBuffer instead of sending an event.
	/// </summary>
	private bool accumlatedPurchase;

	void Awake() {

		// Assigned before Amplitude setup, so instance exists even when initialization throws.
		instance = this;

        PSLog.Log(PSLog.FileFlag.Analytics, PSLog.Level.Normal, "TrackingManager.Awake called");

		// Any exception from Amplitude setup is caught and logged only, which keeps Awake, and the
		// game object, running without analytics being ready.
		try {
			Amplitude amplitude = Amplitude.Instance;
			// Session events are switched on before init, so the setting is in place when the key
			// is applied.
			amplitude.trackSessionEvents(true);
			amplitude.init(amplitudeID);

            PSLog.Log(PSLog.FileFlag.Analytics, PSLog.Level.Normal, "Amplitude is succesfully initialized");
		} catch (Exception) {
            PSLog.Log(PSLog.FileFlag.Analytics, PSLog.Level.Normal, "Amplitude initialization failed");
		}

    }

	void Start () {
        PSLog.Log(PSLog.FileFlag.Analytics, PSLog.Level.Normal, "TrackingManager.Start called");
    }

	public void Register() {
		PSLog.Log(PSLog.FileFlag.Analytics, PSLog.Level.Normal, "TrackingManager.Register called");
		// RegisterParams reads SystemInfo in its constructor, so the event carries the device
		// snapshot taken at this moment, sent to both services.
		TrackEvent("Register", new RegisterParams());
	}

	public void SetUserID() {
		// Both services get the same PlayFab id, so events from either one can be matched to the
		// same player.
		Amplitude.Instance.setUserId(Singleton<CWPlayFab>.instance.PlayFabId);
		AppboyBinding.ChangeUser(Singleton<CWPlayFab>.instance.PlayFabId);
	}

	public void VideoAdsWatched(VideoAdParams videoAdParams) {
		TrackEvent("VideoAdShown", videoAdParams);
	}

	public void EnableAccumlatedPurchaseItem() {
		// A fresh buffer is made here, so any totals left from an earlier run are dropped, not
		// carried into the new batch.
		accumlatedPurchase = true;
		purchaseBuffer = new PurchaseParams();
	}

	public void FlushAccumlatedPurchases() {
		// The flag is cleared before PurchaseItem is called below, so that call takes the sending
		// branch instead of adding the buffer into itself.
		accumlatedPurchase = false;
		// PurchaseParams.Add sums only numeric fields, so the item name and category for the batch
		// come from the GameStats cache.
		purchaseBuffer.Item_Id = Singleton<GameStats>.instance.GetVarS(GameStats.eVariables.Cache_ItemName);
		purchaseBuffer.Item_Category = Singleton<GameStats>.instance.GetVarS(GameStats.eVariables.Cache_ItemCategory);
		PurchaseItem(purchaseBuffer);
		// After the flush, the buffer is gone until EnableAccumlatedPurchaseItem makes a new one.
		purchaseBuffer = null;
	}

	public void PurchaseItem(PurchaseParams purchaseParams) {
		// In tutorial mode the purchase is dropped entirely: it is neither buffered nor sent, and
		// the cache is not reset.
		if (Singleton<StoryController>.instance.isInTutorialMode()) {
			return;
		}

		// Example: after Enable, two calls with Resource_Spent_Carbon 100 and 50 leave the buffer
		// at 150; Flush then sends one "Purchase item" event with 150.
		if (accumlatedPurchase) {
			purchaseBuffer.Add(purchaseParams);
		} else {
			// Outside accumulation the event is sent only when steal mode is on, but the GameStats
			// cache is reset either way.
			bool stealMode = Singleton<GameStats>.instance.IsStealModeEnabled();
			if (stealMode) {
				TrackEvent("Purchase item", purchaseParams);
			}
			Singleton<GameStats>.instance.ResetCacheVariables();
		}
	}

	/// <summary>
	/// Reports one in-app purchase to every service. The generic "Buy IAP" event goes through the
	/// attribute pipeline. Amplitude revenue uses Real_amount converted to double. Appboy and
	/// AppsFlyerController get localizedPrice, so the two prices can differ. Quantity is always 1.
	/// </summary>
	public void BuyIAP(BuyIAPParams buyIapParams, decimal localizedPrice, string type, string receipt, string receiptSignature) {
		buyIapParams.Payment_provider = "Google Play";
		// The profile is saved before any tracking call starts.
		SaveStats();
		TrackEvent("Buy IAP", buyIapParams);

		PSLog.IAP.V("Amplitude.Instance.logRevenue begin");
		Amplitude.Instance.logRevenue(buyIapParams.Item_name, 1, Convert.ToDouble(buyIapParams.Real_amount), receipt, receiptSignature);

		PSLog.IAP.V("AppboyBinding.logPurchase begin");
		UserParams userParams = Singleton<GameStats>.instance.GetUserProperties();
		// Appboy's purchase properties are the Appboy bucket of the current user snapshot, not
		// fields of the purchase itself.
		Dictionary<string, Dictionary<string, object>> userDict = CreateArgDictionary(userParams);
		// LogPurchase is skipped when the snapshot has no Appboy bucket.
		if (userDict.ContainsKey(appboyTrackingString)) {
			Dictionary<string, object> appboyProperties = userDict[appboyTrackingString];
			AppboyBinding.LogPurchase(buyIapParams.Item_name, buyIapParams.Real_currency, localizedPrice, 1, appboyProperties);
		}

		PSLog.IAP.V("AppsFlyerController.instance.Purchase begin");
		// The decimal price is turned into text with the current culture's ToString format before
		// it is passed on.
		Singleton<AppsFlyerController>.instance.Purchase(localizedPrice.ToString(), type, buyIapParams.Item_name, buyIapParams.Real_currency);
		PSLog.IAP.V("AppsFlyerController.instance.Purchase end");
	}

	/// <summary>
	/// Shared by tutorial steps. It fills the two elapsed fields, sends the event under eventName,
	/// and then saves a new step timestamp.
	/// </summary>
	private void GameStepCompleted(GameStepParams gameStepParams, string eventName) {
		GameStats stats = Singleton<GameStats>.instance;
		// Read before SaveTutorialStepTimeStamp below, so the value is measured from the stamp
		// written at the previous step, not from this one.
		gameStepParams.Elapsed_time = stats.GetElapsedTimeFromLastTutorialStepSecond();
		gameStepParams.Elapsed_session = Singleton<GameStats>.instance.GetVarL(GameStats.eVariables.Game_NumberOfSessions);
		TrackEvent(eventName, gameStepParams);
		// Saved only after the event is sent, so this step's elapsed time is not affected by its
		// own stamp.
		stats.SaveTutorialStepTimeStamp();
	}

	public void TutorialStepCompleted(GameStepParams gameStepParams) {
		GameStepCompleted(gameStepParams, "Tutorial");
	}

	public void TutorialCompleted() {
		// This bypasses the attribute pipeline: only Appboy gets a custom event, with one fixed
		// property, and Amplitude and user attributes are not touched.
		Dictionary<string, object> properties = new Dictionary<string, object>();
		properties.Add("Tutorial completed", "true");
		AppboyBinding.LogCustomEvent("Tutorial completed", properties);
	}

	/// <summary>
	/// Sends a "Battle" event. The EndBattleParams fields are extended in the Amplitude bucket with
	/// per-unit-type counts and per-weaponry usage. The Appboy bucket keeps only the attributed
	/// properties. Nothing is sent in tutorial mode.
	/// </summary>
	public void EndBattle(EndBattleParams battleEndParams, List<BattleTroop> battleTroops) {
		if (Singleton<StoryController>.instance.isInTutorialMode()) {
			return;
		}

		Dictionary<string, object> armyBrought = new Dictionary<string, object>();
		Dictionary<string, object> armyDeployed = new Dictionary<string, object>();
		Dictionary<string, object> armySurvived = new Dictionary<string, object>();

		// Every unit counts as brought. Example: troop A is deployed with two units of one type
		// and one of them is killed; troop B is not deployed and has one unit of that type. The
		// counts are brought 3, deployed 2, survived 2.
		foreach (BattleTroop troop in battleTroops) {
			foreach (Unit unit in troop.m_units) {
				string typeName = unit.typeName;
				IncrementValInDictionary(ref armyBrought, typeName);

				if (troop.m_deployed) {
					IncrementValInDictionary(ref armyDeployed, typeName);
				} else {
					// Undeployed units still seed a 0, so each type that was brought appears as a
					// key in all three maps, even with a zero count.
					InitValInDictionaryIfNeeded(ref armyDeployed, typeName);
				}

				if (!unit.m_isKilledInAction) {
					IncrementValInDictionary(ref armySurvived, typeName);
				} else {
					// Killed units seed a 0 for the same reason, so the survived map keeps a key
					// for a type that was wiped out.
					InitValInDictionaryIfNeeded(ref armySurvived, typeName);
				}
			}
		}

		BattleController battleController = PrefabSingleton<BattleController>.instance;
		Dictionary<string, object> abilityUsed = new Dictionary<string, object>();
		// Usage is keyed by the weaponry prefab's typeName. If two indexes share a name, the later
		// index overwrites the earlier value.
		for (int i = 0; i < battleController.getWeaponryCount(); i++) {
			int usage = battleController.getWeaponryUsage(i);
			Weaponry weaponry = PrefabSingleton<CWPlayer>.instance.getAvailableWeaponryPrefab(i);
			abilityUsed[weaponry.typeName] = usage;
		}

		// CreateArgDictionary is called directly, not through TrackEvent, so the Amplitude bucket
		// can be changed before sending.
		Dictionary<string, Dictionary<string, object>> argDict = CreateArgDictionary(battleEndParams);
		Dictionary<string, object> amplitudeArgs = argDict[amplitudeTrackingString];
		// The prefixes keep the merged keys apart from the property keys, which hold spaces rather
		// than dots. A key that already exists would make Add throw.
		MergeArgDictionary(amplitudeArgs, "Army_Brought.", armyBrought);
		MergeArgDictionary(amplitudeArgs, "Army_Deployed.", armyDeployed);
		MergeArgDictionary(amplitudeArgs, "Army_Survived.", armySurvived);
		MergeArgDictionary(amplitudeArgs, "Ability_Used.", abilityUsed);
		// This strips the listed fragments from every Amplitude key. Example:
		// "Army_Brought.T_Tank_unit" becomes "Army_Brought.Tank". Two keys that end up the same
		// would throw in BeautyfyDictionary.
		BeautyfyDictionary(amplitudeArgs, new List<string>() { "T_", "A_", "_unit" });

		SaveStats();
		// TrackEventRaw is used because argDict is already built. The profile was saved just
		// before.
		TrackEventRaw("Battle", argDict);
	}

	/// <summary>
	/// Adds a 0 for a missing key and leaves an existing count as it is. The 0 is a boxed int,
	/// while IncrementValInDictionary stores long.
	/// </summary>
	private void InitValInDictionaryIfNeeded(ref Dictionary<string, object> dict, string key) {
		object value;
		if (!dict.TryGetValue(key, out value)) {
			dict[key] = 0;
		}
	}

	/// <summary>
	/// Convert.ToInt64 accepts the int 0 seeded by InitValInDictionaryIfNeeded as well as earlier
	/// long counts, so both kinds of entries can be incremented. A new key goes from 0 to 1.
	/// </summary>
	private void IncrementValInDictionary(ref Dictionary<string, object> dict, string key) {
		object value;
		if (!dict.TryGetValue(key, out value)) {
			value = 0;
		}
		dict[key] = Convert.ToInt64(value) + 1L;
	}

	public void AchievementCompleted(AchievementParams achievementParams) {
		TrackEvent("Achievements", achievementParams);
	}

	/// <summary>
	/// The user snapshot is passed in by the caller, so unlike TrackEvent this path does not call
	/// CalcPlanetStats or GetUserProperties.
	/// </summary>
	public void EndSession(UserParams userParams, EndSessionParams endSessionParams) {
		Dictionary<string, Dictionary<string, object>> userDict = CreateArgDictionary(userParams);
		Dictionary<string, Dictionary<string, object>> argDict = CreateArgDictionary(endSessionParams);
		TrackEventFunction("Session_end", argDict, userDict);
	}

	public void OpenSession(UserParams up) {
		// The argument map is empty, so TrackEventFunction logs the Amplitude event without
		// properties and sends no Appboy custom event.
		Dictionary<string, Dictionary<string, object>> argDict = new Dictionary<string, Dictionary<string, object>>();
		Dictionary<string, Dictionary<string, object>> userDict = CreateArgDictionary(up);
		// Forced Appboy tracking pushes the user attributes to Appboy even though no event
		// arguments exist.
		TrackEventFunction("Open", argDict, userDict, true);
	}

	/// <summary>
	/// Builds the weekly-event report from GameStats counters and player data, saves the profile,
	/// and sends "Timed_events".
	/// </summary>
	public void TimedEvent() {
		GameStats stats = Singleton<GameStats>.instance;
		CWPlayer player = PrefabSingleton<CWPlayer>.instance;
		ushort calendarEventId = player.GetCalendarEventId();

		PlayerProfileTable.CompetitiveEventInfo compEvents = PrefabSingleton<CWPlayer>.instance.m_playerProfile.GetPlayerProfileTable().GetCompEvList();
		// Each competitive event with positive vp is reported to GameStats before the counters are
		// read below.
		foreach (CompetitiveEvent compEvent in compEvents.EventList) {
			if (compEvent.vp > 0) {
				Singleton<GameStats>.instance.WeeklyEvent_Individual_PrizeWon();
			}
		}

		TimedEventParams timedEventParams = new TimedEventParams();
		// Eligible means the Radar special building is at level 2 or higher.
		timedEventParams.Player_IsEligible = player.getSpecialBuildingLevel(Building.eSpecialBuildingType.Radar) >= 2;
		timedEventParams.Player_IsJoined = stats.GetVarL(GameStats.eVariables.WeeklyEvent_Player_IsJoined) != 0L;
		timedEventParams.Medals_AtStart = stats.GetVarL(GameStats.eVariables.WeeklyEvent_Medals_AtStart);
		// Example: 340 medals now and 300 at the event's start give Medals_Won 40. The result is
		// negative if medals fell.
		timedEventParams.Medals_Won = player.m_playerProfile.medals - stats.GetVarL(GameStats.eVariables.WeeklyEvent_Medals_AtStart);
		timedEventParams.Player_Event_Rank = stats.GetVarL(GameStats.eVariables.WeeklyEvent_Player_Event_Rank);
		timedEventParams.Individual_Prize_Won = stats.GetVarL(GameStats.eVariables.WeeklyEvent_Individual_Prize_Won);
		timedEventParams.Individual_Prize_Claimed = stats.GetVarL(GameStats.eVariables.WeeklyEvent_Individual_Prize_Claimed);
		timedEventParams.Individual_Prize_WonToDate = stats.GetVarL(GameStats.eVariables.Game_WeeklyEvent_Individual_Prize_WonToDate);
		timedEventParams.Individual_Prize_ClaimedToDate = stats.GetVarL(GameStats.eVariables.Game_WeeklyEvent_Individual_Prize_ClaimedToDate);
		timedEventParams.Event_Prize_Won = stats.GetVarL(GameStats.eVariables.WeeklyEvent_Event_Prize_Won);
		timedEventParams.Event_Prize_Claimed = stats.GetVarL(GameStats.eVariables.WeeklyEvent_Event_Prize_Claimed);
		timedEventParams.Event_Prize_WonToDate = stats.GetVarL(GameStats.eVariables.Game_WeeklyEvent_Event_Prize_WonToDate);
		timedEventParams.Event_Prize_ClaimedToDate = stats.GetVarL(GameStats.eVariables.Game_WeeklyEvent_Event_Prize_ClaimedToDate);
		long eventsJoined = stats.GetVarL(GameStats.eVariables.Game_WeeklyEvent_Player_IsJoined);
		// Integer division, and 0 when no events were joined. Example: a cumulative rank of 25
		// over 4 events joined gives 6.
		timedEventParams.Player_Lifetime_AverageRank = eventsJoined != 0L ? stats.GetVarL(GameStats.eVariables.Game_WeeklyEvent_CumulativeRank) / eventsJoined : 0L;
		timedEventParams.Battle_NPC_Won = stats.GetVarL(GameStats.eVariables.WeeklyEvent_Battle_NPC_Won);
		timedEventParams.Battle_PvP_Won = stats.GetVarL(GameStats.eVariables.WeeklyEvent_Battle_PvP_Won);
		timedEventParams.Battle_NPC_Lost = stats.GetVarL(GameStats.eVariables.WeeklyEvent_Battle_NPC_Lost);
		timedEventParams.Battle_PvP_Lost = stats.GetVarL(GameStats.eVariables.WeeklyEvent_Battle_PvP_Lost);
		// The ushort calendar id is widened to long before the subtraction. Example: id 12 with
		// first available id 9 gives 3.
		timedEventParams.Events_Eligibilty = calendarEventId - stats.GetVarL(GameStats.eVariables.Game_WeeklyEvent_FirstAvailableEventID);
		timedEventParams.Events_Joined = stats.GetVarL(GameStats.eVariables.Game_WeeklyEvent_Player_IsJoined);

		SaveStats();
		TrackEvent("Timed_events", timedEventParams);
	}

	/// <summary>
	/// Generic so that CreateArgDictionary can read properties through typeof(T). Every public
	/// tracking method with its own parameter class goes through here.
	/// </summary>
	private void TrackEvent<T>(string id, T logParams, bool forceAppboyTracking = false) {
		Dictionary<string, Dictionary<string, object>> argDict = CreateArgDictionary(logParams);
		TrackEventRaw(id, argDict, forceAppboyTracking);
	}

	private void TrackEventRaw(string id, Dictionary<string, Dictionary<string, object>> argDict, bool forceAppboyTracking = false) {
		// CalcPlanetStats runs first so that the user-property snapshot taken next comes after
		// that calculation.
		Singleton<GameStats>.instance.CalcPlanetStats(Singleton<PlanetController>.instance);
		UserParams userParams = Singleton<GameStats>.instance.GetUserProperties();
		Dictionary<string, Dictionary<string, object>> userDict = CreateArgDictionary(userParams);
		TrackEventFunction(id, argDict, userDict, forceAppboyTracking);
	}

	/// <summary>
	/// Formats an event and its Amplitude buckets as one line of text. userProperties must contain
	/// the Amplitude bucket when either map is non-empty, or the indexer throws
	/// KeyNotFoundException. Debug.Log runs only when argDict has entries.
	/// </summary>
	private void LogEvent(string id, Dictionary<string, Dictionary<string, object>> argDict, Dictionary<string, Dictionary<string, object>> userProperties) {
		string message = "Event tracked: " + id;
		if (argDict.Count > 0 || userProperties.Count > 0) {
			message += " - ";
			Dictionary<string, object> userProps = userProperties[amplitudeTrackingString];
			message = message + "userProps: {" + string.Join(",", userProps.Select(kv => kv.Key + "=" + kv.Value).ToArray()) + "}";

			if (argDict.Count > 0) {
				message += " - ";
				Dictionary<string, object> args = argDict[amplitudeTrackingString];
				message = message + "args: {" + string.Join(",", args.Select(kv => kv.Key + "=" + kv.Value).ToArray()) + "}";
				Debug.Log(message);
			}
		}
	}

	/// <summary>
	/// Sends one event. Amplitude always gets the user properties, plus the event with or without
	/// arguments. Appboy gets user attributes, and a custom event when arguments exist, only if
	/// argDict has an Appboy bucket or the caller forces it.
	/// </summary>
	private void TrackEventFunction(string id, Dictionary<string, Dictionary<string, object>> argDict, Dictionary<string, Dictionary<string, object>> userProperties, bool forceAppboyTracking = false) {
		// Throws KeyNotFoundException if the user map has no Amplitude bucket.
		Amplitude.Instance.setUserProperties(userProperties[amplitudeTrackingString]);
		// An empty argDict, as in OpenSession, logs the event name alone.
		if (argDict.Count > 0) {
			Amplitude.Instance.logEvent(id, argDict[amplitudeTrackingString]);
		} else {
			Amplitude.Instance.logEvent(id);
		}

		if (argDict.ContainsKey(appboyTrackingString) || forceAppboyTracking) {
			foreach (KeyValuePair<string, object> property in userProperties[appboyTrackingString]) {
				if (property.Key == null || property.Value == null) {
					PSLog.Analytics.Verbose("Appboy User propety is NULL error");
				}

				// Only bool, int, float and string values reach Appboy. long, uint and decimal
				// properties of UserParams, such as Player_XpAmount or
				// IAP_TotalAmountOfRealMoneySpent, match no branch and are not sent.
				Type valueType = property.Value.GetType();
				if (valueType.Equals(typeof(bool))) {
					AppboyBinding.SetCustomUserAttribute(property.Key, (bool)property.Value);
				} else if (valueType.Equals(typeof(int))) {
					AppboyBinding.SetCustomUserAttribute(property.Key, (int)property.Value);
				} else if (valueType.Equals(typeof(float))) {
					AppboyBinding.SetCustomUserAttribute(property.Key, (float)property.Value);
				} else if (valueType.Equals(typeof(string))) {
					AppboyBinding.SetCustomUserAttribute(property.Key, (string)property.Value);
				}
			}

			// A custom event is logged only when arguments exist, so forced tracking with an empty
			// map updates user attributes only.
			if (argDict.Count > 0) {
				PSLog.Analytics.Verbose("Appboy.LogCustomEvent begin {0}", id);
				AppboyBinding.LogCustomEvent(id, argDict[appboyTrackingString]);
				PSLog.Analytics.Verbose("Appboy.LogCustomEvent end {0}", id);
			}
		}
	}

	/// <summary>
	/// Splits the public properties of T into buckets keyed by each attribute's ToString(). A
	/// property goes into every bucket named by an attribute on its class or on itself. Example: in
	/// EndBattleParams, "Battle_Type" becomes "Battle Type" in both buckets, while
	/// "Battle_OpponentRating" is only in the Amplitude bucket. A property with no attributes
	/// anywhere is left out.
	/// </summary>
	private static Dictionary<string, Dictionary<string, object>> CreateArgDictionary<T>(T logParams) {
		Dictionary<string, Dictionary<string, object>> result = new Dictionary<string, Dictionary<string, object>>();
		// Class attributes come from the runtime type, but the properties come from typeof(T), the
		// declared type.
		object[] classAttributes = logParams.GetType().GetCustomAttributes(true);

		foreach (PropertyInfo property in typeof(T).GetProperties()) {
			object value = property.GetValue(logParams, null);
			object[] propertyAttributes = property.GetCustomAttributes(true);

			List<object> attributes = new List<object>();
			attributes.AddRange(classAttributes);
			attributes.AddRange(propertyAttributes);

			// Distinct relies on Attribute.Equals, so a marker found on both the class and the
			// property counts once. Without it, the second Add of the same name would throw.
			foreach (object attribute in attributes.Distinct()) {
				string key = attribute.ToString();
				Dictionary<string, object> targetDict = null;
				result.TryGetValue(key, out targetDict);
				if (targetDict == null) {
					targetDict = new Dictionary<string, object>();
					result.Add(key, targetDict);
				}

				if (value == null) {
					// Null values are stored as empty strings, so no SDK receives a null property
					// value.
					value = string.Empty;
				}
				// Underscores become spaces in every key. Example: "Item_Category" is stored as
				// "Item Category".
				targetDict.Add(property.Name.Replace('_', ' '), value);
			}
		}
		return result;
	}

	/// <summary>
	/// A flat version with no attribute filtering: every public property of T is included, and null
	/// values stay null.
	/// </summary>
	private static Dictionary<string, object> CreateArgDictionarySimple<T>(T logParams) {
		Dictionary<string, object> result = new Dictionary<string, object>();
		foreach (PropertyInfo property in typeof(T).GetProperties()) {
			object value = property.GetValue(logParams, null);
			result.Add(property.Name.Replace('_', ' '), value);
		}
		return result;
	}

	/// <summary>
	/// Rebuilds the map in place: every removable fragment is deleted from each key,
	/// case-sensitively and in list order. The source is cleared only after the new map is built.
	/// Keys that collide after stripping throw ArgumentException in beautified.Add.
	/// </summary>
	private void BeautyfyDictionary(Dictionary<string, object> map, List<string> removables) {
		Dictionary<string, object> beautified = new Dictionary<string, object>();
		foreach (KeyValuePair<string, object> entry in map) {
			string key = entry.Key;
			foreach (string removable in removables) {
				key = key.Replace(removable, string.Empty);
			}
			beautified.Add(key, entry.Value);
		}
		map.Clear();
		foreach (KeyValuePair<string, object> entry in beautified) {
			map.Add(entry.Key, entry.Value);
		}
	}

	/// <summary>
	/// Copies every entry under prefix plus its key. Add throws if destMap already holds the
	/// prefixed key.
	/// </summary>
	private void MergeArgDictionary(Dictionary<string, object> destMap, string prefix, Dictionary<string, object> mergeMap) {
		foreach (KeyValuePair<string, object> entry in mergeMap) {
			destMap.Add(prefix + entry.Key, entry.Value);
		}
	}

	/// <summary>
	/// Converts each value with Convert.ToString, which returns an empty string for null. Duplicate
	/// keys cannot occur because the keys come from an existing dictionary.
	/// </summary>
	private Dictionary<string, string> GetStringDictionary(Dictionary<string, object> srcDict) {
		Dictionary<string, string> result = new Dictionary<string, string>();
		foreach (KeyValuePair<string, object> entry in srcDict) {
			result.Add(entry.Key, Convert.ToString(entry.Value));
		}
		return result;
	}

	/// <summary>
	/// Called before tracking in BuyIAP, EndBattle and TimedEvent.
	/// </summary>
	private void SaveStats() {
		UserProfile.Save();
	}

    //
    // Analytics events
    //

    [AmplitudeTracking,
    AppboyTracking]
    public class RegisterParams
    {
        /// <summary>
        /// Records device and graphics capabilities from SystemInfo when the object is built. The
        /// class carries both markers, so every field goes to both services.
        /// </summary>
        public RegisterParams() {
            graphicsDeviceName = SystemInfo.graphicsDeviceName;
            graphicsDeviceVendor = SystemInfo.graphicsDeviceVendor;
            graphicsDeviceVersion = SystemInfo.graphicsDeviceVersion;
            graphicsMemorySize = SystemInfo.graphicsMemorySize;
            graphicsMultiThreaded = SystemInfo.graphicsMultiThreaded;
            graphicsShaderLevel = SystemInfo.graphicsShaderLevel;
            maxTextureSize = SystemInfo.maxTextureSize;
            // Restricted and Full are kept as text; any other value is reported as "None".
            switch (SystemInfo.npotSupport)
            {
                case NPOTSupport.Restricted: npotSupport = "Restricted"; break;
                case NPOTSupport.Full: npotSupport = "Full"; break;
                default: npotSupport = "None"; break;
            }
            processorCount = SystemInfo.processorCount;
            processorFrequency = SystemInfo.processorFrequency;
            processorType = SystemInfo.processorType;
            supportedRenderTargetCount = SystemInfo.supportedRenderTargetCount;
            supports2DArrayTextures = SystemInfo.supports2DArrayTextures;
            supports3DTextures = SystemInfo.supports3DTextures;
            supportsAccelerometer = SystemInfo.supportsAccelerometer;
            supportsAudio = SystemInfo.supportsAudio;
            supportsComputeShaders = SystemInfo.supportsComputeShaders;
            supportsGyroscope = SystemInfo.supportsGyroscope;
            supportsImageEffects = SystemInfo.supportsImageEffects;
            supportsInstancing = SystemInfo.supportsInstancing;
            supportsLocationService = SystemInfo.supportsLocationService;
            supportsMotionVectors = SystemInfo.supportsMotionVectors;
            supportsRawShadowDepthSampling = SystemInfo.supportsRawShadowDepthSampling;
            supportsRenderToCubemap = SystemInfo.supportsRenderToCubemap;
            supportsShadows = SystemInfo.supportsShadows;
            supportsSparseTextures = SystemInfo.supportsSparseTextures;
            // The stencil support value is an integer, so any non-zero value counts as true.
            supportsStencil = SystemInfo.supportsStencil != 0;
            supportsVibration = SystemInfo.supportsVibration;
            systemMemorySize = SystemInfo.systemMemorySize;
    }
        
        public string graphicsDeviceName { get; set; }
        public string graphicsDeviceVendor { get; set; }
        public string graphicsDeviceVersion { get; set; }
        public int graphicsMemorySize { get; set; }
        public bool graphicsMultiThreaded { get; set; }
        public int graphicsShaderLevel { get; set; }
        public int maxTextureSize { get; set; }
        public string npotSupport { get; set; }
        public int processorCount { get; set; }
        public int processorFrequency { get; set; }
        public string processorType { get; set; }
        public int supportedRenderTargetCount { get; set; }
        public bool supports2DArrayTextures { get; set; }
        public bool supports3DTextures { get; set; }
        public bool supportsAccelerometer { get; set; }
        public bool supportsAudio { get; set; }
        public bool supportsComputeShaders { get; set; }
        public bool supportsGyroscope { get; set; }
        public bool supportsImageEffects { get; set; }
        public bool supportsInstancing { get; set; }
        public bool supportsLocationService { get; set; }
        public bool supportsMotionVectors { get; set; }
        public bool supportsRawShadowDepthSampling { get; set; }
        public bool supportsRenderToCubemap { get; set; }
        public bool supportsShadows { get; set; }
        public bool supportsSparseTextures { get; set; }
        public bool supportsStencil { get; set; }
        public bool supportsVibration { get; set; }
        public int systemMemorySize { get; set; }
    };

    /// <summary>
    /// Video ad counters. Both markers are on the class, so every property goes to both services.
    /// Its float properties pass the Appboy type check in TrackEventFunction only when used as user
    /// properties, not as event arguments.
    /// </summary>
    [AmplitudeTracking,
    AppboyTracking]
    public class VideoAdParams
    {
        public VideoAdParams() {
        }
        
        public string Screen { get; set; }
        public string Offer { get; set; }
        public string BoosterType { get; set; }

        public long Offer_All { get; set; }
        public long Offer_DoubleUp { get; set; }
        public long Offer_Training { get; set; }
        public long Offer_BoosterHP { get; set; }
        public long Offer_BoosterDamage { get; set; }
        public long Offer_BoosterEnergy { get; set; }
        public long Offer_Build { get; set; }

        public long Offer_7days_All { get; set; }
        public long Offer_7days_DoubleUp { get; set; }
        public long Offer_7days_Training { get; set; }
        public long Offer_7days_BoosterHP { get; set; }
        public long Offer_7days_BoosterDamage { get; set; }
        public long Offer_7days_BoosterEnergy { get; set; }
        public long Offer_7days_Build { get; set; }

        public float Pop_All { get; set; }
        public float Pop_DoubleUp { get; set; }
        public float Pop_Training { get; set; }
        public float Pop_BoosterHP { get; set; }
        public float Pop_BoosterDamage { get; set; }
        public float Pop_BoosterEnergy { get; set; }
        public float Pop_Build { get; set; }

        public float Pop_7days_All { get; set; }
        public float Pop_7days_DoubleUp { get; set; }
        public float Pop_7days_Training { get; set; }
        public float Pop_7days_BoosterHP { get; set; }
        public float Pop_7days_BoosterDamage { get; set; }
        public float Pop_7days_BoosterEnergy { get; set; }
        public float Pop_7days_Build { get; set; }

        public float Watch_All { get; set; }
        public float Watch_DoubleUp { get; set; }
        public float Watch_Training { get; set; }
        public float Watch_BoosterHP { get; set; }
        public float Watch_BoosterDamage { get; set; }
        public float Watch_BoosterEnergy { get; set; }
        public float Watch_Build { get; set; }

        public float Watch_7days_All { get; set; }
        public float Watch_7days_DoubleUp { get; set; }
        public float Watch_7days_Training { get; set; }
        public float Watch_7days_BoosterHP { get; set; }
        public float Watch_7days_BoosterDamage { get; set; }
        public float Watch_7days_BoosterEnergy { get; set; }
        public float Watch_7days_Build { get; set; }

        public float Watch_Session_All { get; set; }
        public float Watch_Session_DoubleUp { get; set; }
        public float Watch_Session_Training { get; set; }
        public float Watch_Session_BoosterHP { get; set; }
        public float Watch_Session_BoosterDamage { get; set; }
        public float Watch_Session_BoosterEnergy { get; set; }
        public float Watch_Session_Build { get; set; }
    };

	/// <summary>
	/// Only the class-level Amplitude marker covers every field. Item and resource-spent fields
	/// also carry the Appboy marker, so the received and time fields reach Amplitude only.
	/// </summary>
	[AmplitudeTracking]
	public class PurchaseParams
	{
		/// <summary>
		/// Item fields start empty rather than null, so a purchase that is never named still sends
		/// empty strings.
		/// </summary>
		public PurchaseParams() {
			Item_Id = string.Empty;
			Item_Category = string.Empty;
		}

        [AppboyTracking]
        public string Item_Id { get; set; }

        [AppboyTracking]
        public string Item_Category { get; set; }

        // amount of resource which is spent on shop item during the buy transaction

        [AppboyTracking]
        public long Resource_Spent_Iridium { get; set; }
        [AppboyTracking]
        public long Resource_Spent_Carbon { get; set; }
        [AppboyTracking]
        public long Resource_Spent_Uranium { get; set; }
        [AppboyTracking]
        public long Resource_Spent_Quanta { get; set; }

        // amount of resource which is got from quanta spending

        public long Resource_ReceivedFromQuanta_Iridium { get; set; }
        public long Resource_ReceivedFromQuanta_Carbon { get; set; }
        public long Resource_ReceivedFromQuanta_Uranium { get; set; }

        // amount of resource which is got straight from quanta shop pack

        public long Resource_Received_Quanta { get; set; }

        // amount of time which is spent on buying something with quanta which spending of
        // other resource would take

        public long Time_Received_BuildAndResearch { get; set; }
        public long Time_Received_Troop { get; set; }

		/// <summary>
		/// Adds every numeric field of pp into this object. Item_Id and Item_Category are left
		/// alone, so a summed batch gets them from the flush step.
		/// </summary>
		public void Add(PurchaseParams pp) {
			Resource_Spent_Iridium+=pp.Resource_Spent_Iridium;
			Resource_Spent_Carbon+=pp.Resource_Spent_Carbon;
			Resource_Spent_Uranium+=pp.Resource_Spent_Uranium;
			Resource_Spent_Quanta+=pp.Resource_Spent_Quanta;
			Resource_ReceivedFromQuanta_Iridium+=pp.Resource_ReceivedFromQuanta_Iridium;
			Resource_ReceivedFromQuanta_Carbon+=pp.Resource_ReceivedFromQuanta_Carbon;
			Resource_ReceivedFromQuanta_Uranium+=pp.Resource_ReceivedFromQuanta_Uranium;
			Resource_Received_Quanta+=pp.Resource_Received_Quanta;
			Time_Received_BuildAndResearch+=pp.Time_Received_BuildAndResearch;
			Time_Received_Troop+=pp.Time_Received_Troop;
		}
	}

    /// <summary>
    /// In-app purchase details, sent to both services. BuyIAP sets Payment_provider, so callers do
    /// not need to fill it.
    /// </summary>
    [AmplitudeTracking,
    AppboyTracking]
    public class BuyIAPParams {
        /// <summary>
        /// Active_promotion defaults to empty, so a purchase without a promotion sends an empty
        /// string.
        /// </summary>
        public BuyIAPParams()
        {
            Active_promotion = string.Empty;
        }

        // Price in real money
        public decimal Real_amount { get; set; }
        public string Real_currency { get; set; }

        // The amount of quanta to be granted for this payment.
        public int Amount_of_quanta_received { get; set; }

        // Item ID
        public string Item_name { get; set; }

        public string Payment_provider { get; set; }

        // promo_launchoffer	Name of the promo active during this iap if exists
        public string Active_promotion { get; set; }

        // Player level at the moment of payment.
        public int Actual_Player_Level { get; set; }

    };

    // To track Tutorial progress and to track som other less game play related steps
    [AmplitudeTracking]
    public class GameStepParams {
        /// <summary>
        /// The class carries only the Amplitude marker, so tutorial step events have no Appboy
        /// bucket and skip Appboy entirely.
        /// </summary>
        public GameStepParams() {
            
        }

        public string Action { get; set; }
        public long Elapsed_time { get; set; }
        public long Elapsed_session { get; set; }
    };

    /// <summary>
    /// The class-level marker sends every field to Amplitude; only the properties also marked with
    /// AppboyTracking reach Appboy. EndBattle adds army and ability keys to the Amplitude bucket
    /// only.
    /// </summary>
    [AmplitudeTracking]
    public class EndBattleParams
    {
        public EndBattleParams() {
        }

        // Type of the battle. NPC | PvP
        [AppboyTracking]
        public string Battle_Type { get; set; }

        // The location of the battle. Local (local base) | Core Planet | Orbital
        [AppboyTracking]
        public string Battle_Location { get; set; }


        // To track battle results (player is victor or not)
        [AppboyTracking]
        public bool Battle_Result { get; set; }

        // # opponent's current rating when a matching was made *PvP onlly.
        public long Battle_OpponentRating { get; set; }

        // # opponent's level when a matching was made *PvP onlly.
        public long Battle_OpponentLevel { get; set; }

        // The battle falls into disconnect, retreat or suring the whole battle*PvP onlly
        public string Battle_EndCondition { get; set; }

        // # Total time of the battle t.b.d
        [AppboyTracking]
        public long Battle_TimeTotal { get; set; }

        // # Time left until the battle end t.b.d
        public long Battle_TimeRemaining { get; set; }

        // # The number of battle attempts of the same opponent during a single session.
        public long Battle_AttemptNumber { get; set; }

        //
        // Resources waste or earned
        //

        [AppboyTracking]
        public long Resource_Earned_Iridium { get; set; }
        
        [AppboyTracking]
        public long Resource_Earned_Carbon { get; set; }

        [AppboyTracking]
        public long Resource_Earned_Uranium { get; set; }

        [AppboyTracking]
        public long Medal_Earned { get; set; }
    };

    /// <summary>
    /// Achievement report with a name and a decimal reward, sent to both services.
    /// </summary>
    [AmplitudeTracking,
    AppboyTracking]
    public class AchievementParams
    {
        public AchievementParams() {
        }
                
        public string Achievement_name { get; set; }
        public decimal Achievement_reward { get; set; }

    };

    /// <summary>
    /// Session summary counters, all sent to both services through the class-level markers.
    /// </summary>
    [AmplitudeTracking,
    AppboyTracking]
    public class EndSessionParams
    {
        public EndSessionParams() {

        }
        
        //
        // Resource consuming
        //

        public long Battle_Raid_PvP_Iridium { get; set; }
        public long Battle_Raid_NPC_Iridium { get; set; }
        public long Battle_Lost_Iridium { get; set; }

        public long Battle_Raid_PvP_Carbon { get; set; }
        public long Battle_Raid_NPC_Carbon { get; set; }
        public long Battle_Lost_Carbon { get; set; }

        public long Battle_Raid_PvP_Uranium { get; set; }
        public long Battle_Raid_NPC_Uranium { get; set; }
        public long Battle_Lost_Uranium { get; set; }

        //
        // Game activities
        //

        // # Number of PvP battles started
        public long Battle_PvP_Started { get; set; }

        // # Number of NPC battles started
        public long Battle_NPC_Started { get; set; }

        // # Total amount of victories in PvP battles
        public long Battle_PvP_Won { get; set; }

        // # Total amount of victories in NPC battles
        public long Battle_NPC_Won { get; set; }

        //
        // Gains
        //

        // Resources
        public long Resource_ProductFromBase_Iridium { get; set; }
        public long Resource_FromPlanet_Iridium { get; set; }
        public long Resource_PurcaseWithQuanta_Iridium { get; set; }

        public long Resource_ProductFromBase_Carbon { get; set; }
        public long Resource_FromPlanet_Carbon { get; set; }
        public long Resource_PurcaseWithQuanta_Carbon { get; set; }

        public long Resource_ProductFromBase_Uranium { get; set; }
        public long Resource_FromPlanet_Uranium { get; set; }
        public long Resource_PurcaseWithQuanta_Uranium { get; set; }

        // Quanta
        public long Quanta_From_Map { get; set; }
        public long Quanta_From_Achivements { get; set; }
        public long Quanta_From_IAP { get; set; }

        //
        // Session and chat
        //

        public long Session_Number { get; set; }
        public long Session_Length { get; set; } 
        public long Chat_OpenPanelCount { get; set; } 
        public long Chat_SentMessages { get; set; }
        public long Chat_Duration { get; set; } 
        public double Chat_DurationShare { get; set; }
    };

    /// <summary>
    /// The class has no markers, so each property's own markers decide where it goes.
    /// Player_XpBuildings and Player_XpResearch go to Amplitude only; Other_UserID,
    /// Other_DeviceType, Other_PlatformName and Other_OS go to Appboy only.
    /// </summary>
    public class UserParams
    {
        public UserParams() { }

        [AmplitudeTracking]
        [AppboyTracking]
        public int Resource_Balance_Iridium { get; set; }

        [AmplitudeTracking]
        [AppboyTracking]
        public int Resource_Balance_Carbon { get; set; }

        [AmplitudeTracking]
        [AppboyTracking]
        public int Resource_Balance_Uranium { get; set; }

        [AmplitudeTracking]
        [AppboyTracking]
        public int Resource_Balance_Quanta { get; set; }

        [AmplitudeTracking]
        [AppboyTracking]
        public string Player_Name { get; set; }

        [AmplitudeTracking]
        [AppboyTracking]
        public int Player_Medals { get; set; }

        [AmplitudeTracking]
        [AppboyTracking]
        public uint Player_XpAmount { get; set; }

        [AmplitudeTracking]
        public long Player_XpBuildings { get; set; }

        [AmplitudeTracking]
        public long Player_XpResearch { get; set; }

        [AmplitudeTracking]
        [AppboyTracking]
        public int Player_Level { get; set; }

        [AmplitudeTracking]
        [AppboyTracking]
        public long Player_PointInLifetime { get; set; }

        [AmplitudeTracking]
        [AppboyTracking]
        public int Base_Level_CommandCenter { get; set; }

        [AmplitudeTracking]
        [AppboyTracking]
        public int Base_Level_SpaceScanner { get; set; }

        [AmplitudeTracking]
        [AppboyTracking]
        public int Base_Level_Bunker { get; set; }

        [AmplitudeTracking]
        [AppboyTracking]
        public int Base_Level_ResearchLab { get; set; }

        [AmplitudeTracking]
        [AppboyTracking]
        public int Base_Level_Factory { get; set; }

        [AmplitudeTracking]
        [AppboyTracking]
        public int Base_Troop_Capacity { get; set; }

        [AmplitudeTracking]
        [AppboyTracking]
        public long Map_Planets_Unlocked { get; set; }

        [AmplitudeTracking]
        [AppboyTracking]
        public long Map_Planets_Controlled { get; set; }

        [AmplitudeTracking]
        [AppboyTracking]
        public long IAP_TotalNumberOfPayments { get; set; }

        [AmplitudeTracking]
        [AppboyTracking]
        public decimal IAP_TotalAmountOfRealMoneySpent { get; set; }

        [AmplitudeTracking]
        [AppboyTracking]
        public long Total_Time_Spent_In_Game { get; set; }

        [AmplitudeTracking]
        [AppboyTracking]
        public long Resource_TotalSpent_Iridium { get; set; }

        [AmplitudeTracking]
        [AppboyTracking]
        public long Resource_TotalSpent_Carbon { get; set; }

        [AmplitudeTracking]
        [AppboyTracking]
        public long Resource_TotalSpent_Uranium { get; set; }

        [AmplitudeTracking]
        [AppboyTracking]
        public long Resource_TotalSpent_Quanta { get; set; }

        [AmplitudeTracking]
        [AppboyTracking]
        public long Resource_Stolen_PvP_Iridium { get; set; }

        [AmplitudeTracking]
        [AppboyTracking]
        public long Resource_Stolen_PvP_Carbon { get; set; }

        [AmplitudeTracking]
        [AppboyTracking] 
        public long Resource_Stolen_PvP_Uranium { get; set; }

        [AmplitudeTracking]
        [AppboyTracking]
        public long Total_Number_of_Sessions { get; set; }

        [AmplitudeTracking]
        [AppboyTracking]
        public long Battle_PvP_Defenses { get; set; }

        [AmplitudeTracking]
        [AppboyTracking]
        public long Battle_PvP_SuccessfulDefenses { get; set; }

        [AmplitudeTracking]
        [AppboyTracking]
        public long Battle_PvP_Attacks { get; set; }

        [AmplitudeTracking]
        [AppboyTracking]
        public long Battle_PvP_SuccessfulAttacks { get; set; }

        [AmplitudeTracking]
        [AppboyTracking]
        public long Battle_NPC_Attacks { get; set; }

        [AmplitudeTracking]
        [AppboyTracking]
        public long Battle_NPC_SuccessfulAttacks { get; set; }

        [AppboyTracking]
        public string Other_UserID { get; set; }

        [AppboyTracking]
        public string Other_DeviceType { get; set; }

        [AmplitudeTracking]
        [AppboyTracking]
        public string Other_CountryIP { get; set; }

        [AppboyTracking]
        public string Other_PlatformName { get; set; }

        [AppboyTracking]
        public string Other_OS { get; set; }

        [AmplitudeTracking]
        [AppboyTracking]
        public string Other_ClientVersion { get; set; }

        [AmplitudeTracking]
        [AppboyTracking]
        public string Other_UTCoffset { get; set; }

        [AmplitudeTracking]
        [AppboyTracking]
        public string Other_TimeStamp { get; set; }

        [AmplitudeTracking]
        [AppboyTracking]
        public string Faction { get; set; }

        [AmplitudeTracking]
        [AppboyTracking]
        public long Ads_TotalVideosOffered { get; set; }

        [AmplitudeTracking]
        [AppboyTracking]
        public long Ads_TotalVideosWatched { get; set; }
    };

    /// <summary>
    /// Carries both markers but no properties, so CreateArgDictionary returns an empty map for it.
    /// </summary>
    [AmplitudeTracking,
    AppboyTracking]
    public class OpenParams
    {
    }

    /// <summary>
    /// Weekly-event snapshot filled field by field in TimedEvent and sent to both services.
    /// </summary>
    [AmplitudeTracking,
    AppboyTracking]
    public class TimedEventParams {
        public TimedEventParams() { }

        public bool Player_IsEligible { get; set; } // Player unlocked the Radar building
        public bool Player_IsJoined { get; set; } // Player participated in Timed Events
        public long Medals_AtStart { get; set; } // Medals at Start of the Event
        public long Medals_Won { get; set; } // Medals won
        public long Player_Event_Rank { get; set; } // Player rank for the event
        public long Individual_Prize_Won { get; set; } // Individual Prize won for the event
        public long Individual_Prize_Claimed { get; set; } // Individual Prize claimed for the event
        public long Individual_Prize_WonToDate { get; set; } // Individual Prize won to date cumulative
        public long Individual_Prize_ClaimedToDate { get; set; } // Individual Prize claimed to date cumulative
        public long Event_Prize_Won { get; set; } // Event prize won for the event
        public long Event_Prize_Claimed { get; set; } // Event prize claimed for the event
        public long Event_Prize_WonToDate { get; set; } // Event prize won to date cumulative
        public long Event_Prize_ClaimedToDate { get; set; } // Event prize claimed to date cumulative
        public long Player_Lifetime_AverageRank { get; set; } // Average rank of the player for the lifetime of the game
        public long Battle_NPC_Won { get; set; } // Victories against NPC
        public long Battle_PvP_Won { get; set; } // Victories in PvP
        public long Battle_NPC_Lost { get; set; } // Defeats against NPC
        public long Battle_PvP_Lost { get; set; } // Defeats in PvP
        public long Events_Eligibilty { get; set; } // # of Events player is eligible
        public long Events_Joined { get; set; } // # of Events player has joined
    };

}
