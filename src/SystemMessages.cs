/*
 * Queues localized pop-up messages and shows them in a UI holder once the current screen location
 * allows, and also drives a single hint line. Static methods reach one shared instance set in
 * Awake. Each queued message carries a Location, and Update calls checkQueue every frame to
 * instantiate a prefab for each message that is due, cap the holder at maxMessages, and drop shown
 * entries from the queue. Loading-finished messages are held back while troop-loading collect mode
 * is on. flushLoadingFinished swaps them for one summary message once NonBattle_HomeBaseOrMap is
 * entered.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using System.Linq;
using System.Collections.Generic;

// The holder for system messages that pop-up on the left side of the screen.
// Errors are shown with special red styling.
public class SystemMessages : CWScreen
{
	public GameObject liveServersText;

	[Header("System Messages")]
	public GameObject messageHolder;
	public GameObject messagePrefab;

	[Range(1, 20)]
	public float messageDuration = 8;
	[Range(0.1f, 10)]
	public float fadeOutDuration = 3;
	public int maxMessages = 6;

	public Color m_normalColor = Color.white;
	public Color m_errorColor = Color.red;

	[Header("Hint Line")]
	// The hint line that tells the player what they should be doing next.
	public GameObject m_hintLineHolder;
	public Text m_hintText;

	/// <summary>
	/// Declaration order matters because shouldShow compares these values numerically, from 0 for
	/// NonBattle_HomeBaseOrMap to 4 for InitialLoadingState.
	/// </summary>
	public enum Location
	{
		NonBattle_HomeBaseOrMap,
		NonBattle_AnyPlanetOrMap,
		AfterBattle,
		EvenInBattle,
		InitialLoadingState // fixes initial interstitial popping over messages
	}
	
	public class SystemMessageData
	{
		public string message;
		public Color? color;
		public float? messageDuration;
		public float? fadeOutDuration;
		public bool shown;
		public bool isLoadingFinishedMessage;

		public Location location = Location.NonBattle_AnyPlanetOrMap;
		
		/// <summary>
		/// A message shows when the current location is at or before its own. For example, a
		/// NonBattle_AnyPlanetOrMap (1) message shows at HomeBaseOrMap (0) or AnyPlanetOrMap (1)
		/// but waits during AfterBattle (2). While the location is InitialLoadingState (4), only
		/// messages tagged InitialLoadingState pass.
		/// </summary>
		public bool shouldShow(Location currentLocation)
		{
			return currentLocation <= location;
		}
	}

	private List<SystemMessageData> m_messageQueue = new List<SystemMessageData>();
	/// <summary>
	/// Starting at the highest value means ordinary messages stay queued until enableMessages
	/// lowers the location.
	/// </summary>
	private Location m_currentLocation = Location.InitialLoadingState; // fixes initial interstitial popping over messages

	private bool m_troopLoadingCollectMode = false;

	private static SystemMessages instance = null;

	// Used in game term
	public const string buildFinishedTerm = "Build/_Common/Deploy building finished";
	public const string buildTurretFinishedTerm = "Build/_Common/Deploy turret finished";
	public const string upgradeFinishedTerm = "Build/_Common/Upgrade finished";
	public const string loadingFinishedTerm = "Build/_Common/Loading units finished";
	public const string armingCompletedCanReinforceTerm = "Build/_Common/Loading all units finished/Can reinforce";
	public const string armingCompletedCannotReinforceTerm = "Build/_Common/Loading all units finished/Cannot reinforce";
	public const string baseIsFullTerm = "Build/_Common/Base is full";

	private void Awake()
	{
		// Only the first instance is kept; a later component does not replace it, and OnDestroy
		// clears the reference only for the kept one.
		if (instance == null)
		{
			instance = this;
		}

		onRestartGame();

		liveServersText.SetActive(false); // inited active to find custom names in editor, must deactivate when playing
	}

	public override void onRestartGame()
	{
		base.onRestartGame();

		m_troopLoadingCollectMode = false;
		clearAllMessages();

		// fixes initial interstitial popping over messages
		enableMessages(Location.InitialLoadingState);
	}

	private void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	private void Update()
	{
		checkQueue();
	}

	public static void enableMessages(Location newLocation)
	{
		if (instance == null) return;

		Location previousLocation = instance.m_currentLocation;
		instance.m_currentLocation = newLocation;

		// Flushing happens only on the transition into NonBattle_HomeBaseOrMap, not on repeated
		// calls with the same location.
		if (instance.m_currentLocation == Location.NonBattle_HomeBaseOrMap && previousLocation != Location.NonBattle_HomeBaseOrMap)
		{
			flushLoadingFinished();
		}
	}

	// Clear it after battle. This allows for the multi troop dequeue feature.
	public static void clearAllMessages()
	{
		if (instance == null) return;

		// Removes both the displayed message objects and everything still queued, including held
		// loading-finished messages.
		foreach (Transform child in instance.messageHolder.transform)
		{
			if (child.gameObject)
			{
				Destroy(child.gameObject);
			}
		}

		if (instance)
		{
			instance.m_messageQueue.Clear();
		}
	}

	public static void showErrorMessageAt(string message, Location location, float? duration = null, params object[] parameters)
	{
		if (instance)
		{
			instance.showMessageInternal(message, instance.m_errorColor, duration, location, parameters);
		}
	}

	public static void showErrorMessage(string message, float? duration = null, params object[] parameters)
	{
		if (instance)
		{
			instance.showMessageInternal(message, instance.m_errorColor, duration, Location.NonBattle_AnyPlanetOrMap, parameters);
		}
	}

	public static bool isInTroopLoadingCollectMode()
	{
		return instance != null && instance.m_troopLoadingCollectMode;
	}

	public static void setTroopLoadingCollectMode()
	{
		// Collect mode is turned on only outside the tutorial, while a StoryController exists and
		// the app is not quitting.
		if (instance != null
			&& StoryController.isCreated() 
			&& !StoryController.m_appQuit
			&& !StoryController.instance.isInTutorialMode())
		{
			instance.m_troopLoadingCollectMode = true;
		}
	}

	public static void flushLoadingFinished()
	{
		if (instance == null) return;
		// Elsewhere this returns early without leaving collect mode, so held messages stay held.
		if (instance.m_currentLocation != Location.NonBattle_HomeBaseOrMap) return;

		// We turn of the loading flush, but we want to show only 1 message.
		instance.m_troopLoadingCollectMode = false;

		// Nothing to summarize unless a loading-finished entry (or a null entry) is queued.
		if (instance.m_messageQueue.Any(x => x == null || x.isLoadingFinishedMessage) == false)
			return;

		// Only troops that have a type, are below their max unit count and whose landing pad is
		// not upgrading are counted.
		List<Troop> troops = PrefabSingleton<CWPlayer>.instance.getTroops()
			.Where(troop=>troop != null
				&& !troop.hasNoType()
				&& troop.m_unitCount < troop.getMaxUnitCount()
				&& !troop.m_isLandingPadUpgrading
				).ToList();
				

		// With an empty list both flags are false, so the queued entries are replaced by the
		// cannot-reinforce message. With two troops, one still loading, nothing is removed.
		// Because collect mode is already off, the held messages then show individually on the
		// next checkQueue.
		bool areAllLanded = troops != null 
			&& troops.Count > 0
			&& !troops.Any(x => x.isLoading());

		bool areSomeStillLoading = troops != null 
			&& troops.Count > 0
			&& troops.Any(x => x.isLoading());

		if (!areSomeStillLoading)
		{
			// Remove the old message, and show the freshly created message.
			instance.m_messageQueue.RemoveAll(x => x == null || x.isLoadingFinishedMessage);

			if (areAllLanded)
			{
				showMessage(armingCompletedCanReinforceTerm);
				CWUtil.playSoundGroup("GUI/Homebase/Deploy finished/Unit");
			}
			else
			{
				showMessage(armingCompletedCannotReinforceTerm);
				CWUtil.playSoundGroup("GUI/Homebase/Deploy finished/All units");
			}
		}
	}

	public static void showMessage(string message, float? duration = null, params object[] parameters)
	{
		if (instance)
		{
			instance.showMessageInternal(message, instance.m_normalColor, duration, Location.NonBattle_AnyPlanetOrMap, parameters);
		}
	}

	public static void showMessageAt(string message, Location location, float? duration = null, params object[] parameters)
	{
		if (instance)
		{
			instance.showMessageInternal(message, instance.m_normalColor, duration, location, parameters);
		}
	}

	public static void showColoredMessageAt(string message, Location location, Color color, float? duration = null, params object[] parameters )
	{
		if (instance)
		{
			instance.showMessageInternal(message, color, duration, location, parameters);
		}
	}


	private void showMessageInternal(string message, Color? color, float? duration, Location location, params object[] parameters)
	{
		// An empty translation falls back to the raw text. Either result goes through
		// string.Format, so literal braces must be escaped or the call throws.
		var term = LocalizationManager.GetTermTranslation(message);
		if (term.Length == 0)
		{
			term = message;
		}

		term = string.Format(term, parameters);

		var message_data = new SystemMessageData();
		message_data.message = term;
		message_data.color = color;
		message_data.messageDuration = duration;
		// Fade-out time always comes from the component's field, not from the caller.
		message_data.fadeOutDuration = fadeOutDuration;
		message_data.location = location;
		// Only an exact match with loadingFinishedTerm marks a message for holding. The summary
		// terms used by flushLoadingFinished are never held.
		message_data.isLoadingFinishedMessage = message == loadingFinishedTerm;
		m_messageQueue.Add(message_data);

		// Checking right away lets an allowed message appear in the same frame instead of waiting
		// for Update.
		checkQueue();
	}

	private void checkQueue()
	{
		// show all in queue
		foreach (var messageData in m_messageQueue)
		{
			if (messageData.shouldShow(m_currentLocation))
			{
				// loading finished messages are held back while troop loading messages are being collected
				if (messageData.isLoadingFinishedMessage && m_troopLoadingCollectMode)
				{
					continue;
				}

				showMessageNow(messageData);
			}
		}

		// remove all shown
		m_messageQueue.RemoveAll(x => x.shown);
	}

	private void showMessageNow(SystemMessageData messageData)
	{
		if (messageData == null) return;

		// The shown flag keeps a message from being instantiated twice.
		if (!messageData.shown)
		{
			// create the message object
			GameObject messageObject = UnityEngine.Object.Instantiate(messagePrefab);
			messageObject.transform.SetParent(messageHolder.transform, false);
			SystemMessageElement message = messageObject.GetComponent<SystemMessageElement>();
			message.setupMessage(messageData);

			// if maximum messages reached then delete last
			if (messageHolder.transform.childCount > maxMessages && messageHolder.transform.childCount > 0)
			{
				Transform deleteChild = messageHolder.transform.GetChild(0);
				if (deleteChild.gameObject)
				{
					Destroy(deleteChild.gameObject);
				}
			}
		}

		messageData.shown = true;
	}

	public static void setCalloutLocalized(string term)
	{
		// A null term passes null through, which hides the hint line.
		setCallout(term == null ? null : LocalizationManager.GetTermTranslation(term));
	}

	public static void setCallout(string newText)
	{
		if (instance == null || instance.m_hintLineHolder == null || instance.m_hintText == null) return;

		// Null or empty text hides the holder and leaves the previous text in place.
		if (string.IsNullOrEmpty(newText))
		{
			instance.m_hintLineHolder.SetActive(false);
		}
		else
		{
			instance.m_hintLineHolder.SetActive(true);
			instance.m_hintText.text = newText;

			CWUtil.changeCaseIfNeeded(instance.m_hintText);
		}
	}
}
