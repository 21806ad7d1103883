using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the journal: an offline event with who caused it and how long ago. Clicking it pans
/// the map to the planet it happened on and opens the planet popup on the event.
/// </summary>
public class JournalElement : MonoBehaviour
{
	public GameObject m_backgroundEven;
	public GameObject m_backgroundOdd;

	public Text m_titleText;
	public Text m_nameText;
	public Text m_timestampText;
	public GameObject m_replayButton;

	private EventBase m_eventBase;

	public EventBase eventBase
	{
		get { return m_eventBase; }
	}

	public void create(EventBase eventBase)
	{
		m_eventBase = eventBase;

		if (transform.parent != null && m_backgroundEven != null && m_backgroundOdd != null)
		{
			// Alternates the background by sibling index, so rows must already be parented and
			// ordered before create is called.
			bool odd = (transform.GetSiblingIndex() % 2 != 0);
			m_backgroundEven.SetActive(!odd);
			m_backgroundOdd.SetActive(odd);
		}

		if (eventBase == null)
		{
			return;
		}

		// The row's term is the prefix; the event type completes it, or the player's own attack.
		CWUtil.localizeWithPostfix(m_titleText, getTitlePostfix(eventBase));

		if (m_nameText)
		{
			m_nameText.text = getOpponentName(eventBase) ?? string.Empty;
		}

		CWUtil.localizeTranslationFormat(m_timestampText, HumanReadableTimer.formatTime(System.DateTime.UtcNow - TimeUtil.ConvertUnixToDateTime(eventBase.timestamp)));

		if (m_replayButton)
		{
			m_replayButton.SetActive(eventBase is HomebaseAttacked);
		}
	}

	/// <summary>
	/// What completes an event's title term: its type, or "You attacked" for the player's own attack.
	/// </summary>
	public static string getTitlePostfix(EventBase eventBase)
	{
		HomebaseAttacked homebaseAttacked = eventBase as HomebaseAttacked;
		return homebaseAttacked != null && homebaseAttacked.attack ? "You attacked" : eventBase.offlineEventType.ToString();
	}

	/// <summary>
	/// The other player of an event, where the event names one.
	/// </summary>
	public static string getOpponentName(EventBase eventBase)
	{
		HomebaseAttacked homebaseAttacked = eventBase as HomebaseAttacked;
		if (homebaseAttacked != null)
		{
			// A map planet's name is stored in the form ReplayScreen translates.
			string name = homebaseAttacked.opponentName ?? string.Empty;
			return name.StartsWith("<MAP_FAMILY>") ? I2.Loc.LocalizationManager.GetTermTranslation("Map/Planet name/" + name.Replace("<MAP_FAMILY>", string.Empty)) : name;
		}
		ColonyLost colonyLost = eventBase as ColonyLost;
		if (colonyLost != null)
		{
			return colonyLost.playerName;
		}
		return null;
	}

	public void onOpenButtonClicked()
	{
		// Rows that were never created do nothing when clicked.
		if (m_eventBase == null) return;
		GalaxyMapController.instance.setPlanetPopupToEvent(this, m_eventBase);
		GalaxyMapController.instance.panCameraToPlanet(null, JournalScreenController.instance.setPlanetPopupTarget(true),
		() =>
		{
			// The popup opens only after the camera pan completes.
			GalaxyMapController.instance.showPlanetPopup(true);
		});
	}

	public void onReplayButtonClicked()
	{
		HomebaseAttacked homebaseAttacked = m_eventBase as HomebaseAttacked;
		if (homebaseAttacked != null)
		{
			Singleton<GameController>.instance.replayBattle(homebaseAttacked);
		}
	}
}
