using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The popup over a planet of the galaxy map (also used by the chat). It shows one of three
/// things: the planet with the actions the player can take on it, an offline event that happened
/// there (from the journal or the chat), or the home base's summary of one day. Its buttons hand
/// the popup to GalaxyMapController, which reads m_parentPlanet and m_attackEconomy.
/// </summary>
public class PlanetPopup : MonoBehaviour
{
	[Header("Planet")]
	public GameObject m_planetHolder;
	public Text m_planetNameText;
	public Text m_ownerNameText;
	public Text m_ownerLevelText;
	public Text m_attackCostText;
	public Color m_enoughAmountColor = Color.white;
	public Color m_missingAmountColor = Color.red;

	public Button m_attackButton;
	public Button m_scoutButton;
	public Button m_goHereButton;
	public Button m_findNewOpponentButton;

	[Header("Event")]
	public GameObject m_eventHolder;
	public Text m_eventTitleText;
	public Text m_eventNameText;
	public Text m_eventTimeText;
	public Button m_replayButton;

	[Header("Daily summary")]
	public GameObject m_dailySummaryHolder;
	public Text m_scoutsText;
	public Text m_raidsText;
	public Text m_attacksText;
	public Text m_dayTimeText;

	[Header("Placement")]
	public Vector3 m_screenOffset = Vector3.zero;

	[HideInInspector] public Planet m_parentPlanet;
	[HideInInspector] public EconomyData m_attackEconomy = new EconomyData();
	/// <summary>
	/// Name to show for an event opened from the chat, where the sender's name is known.
	/// </summary>
	[HideInInspector] public string m_playerNameFromChat;

	private EventBase m_eventBase;
	private bool m_followPlanet = false;

	//---------------------------------------------------------------------------
	// SHOW / HIDE
	//---------------------------------------------------------------------------

	public void show()
	{
		gameObject.SetActive(true);
		placeAtPlanet();
	}

	public void hide()
	{
		m_followPlanet = false;
		gameObject.SetActive(false);
	}

	/// <summary>
	/// From now on the popup stays over its planet while the map camera moves.
	/// </summary>
	public void followPlanetTransform()
	{
		m_followPlanet = true;
		placeAtPlanet();
	}

	public float getHeight()
	{
		RectTransform rectTransform = transform as RectTransform;
		if (rectTransform == null)
		{
			return 0f;
		}
		return rectTransform.rect.height * rectTransform.lossyScale.y;
	}

	public void onRestartGame()
	{
		m_parentPlanet = null;
		m_eventBase = null;
		m_playerNameFromChat = null;
		m_attackEconomy = new EconomyData();
		hide();
	}

	void LateUpdate()
	{
		if (m_followPlanet)
		{
			placeAtPlanet();
		}
	}

	private void placeAtPlanet()
	{
		if (!m_followPlanet || m_parentPlanet == null || !BasicSingleton<GalaxymapCameraController>.instance)
		{
			return;
		}
		Camera mapCamera = BasicSingleton<GalaxymapCameraController>.instance.camera;
		if (mapCamera == null)
		{
			return;
		}
		Vector3 screenPosition = mapCamera.WorldToScreenPoint(m_parentPlanet.transform.position);
		screenPosition.z = 0f;
		transform.position = screenPosition + m_screenOffset;
	}

	//---------------------------------------------------------------------------
	// POPULATE
	//---------------------------------------------------------------------------

	/// <summary>
	/// The planet view: name, owner, attack cost, and only the buttons that apply to the planet.
	/// </summary>
	public void populate()
	{
		m_eventBase = null;
		m_playerNameFromChat = null;
		showPart(m_planetHolder);
		if (m_parentPlanet == null)
		{
			return;
		}

		if (m_planetNameText)
		{
			m_planetNameText.text = m_parentPlanet.getFriendlyName();
			m_planetNameText.changeCaseIfNeeded();
		}

		ePlanetOwnerType ownerType = m_parentPlanet.GetPlanetOwnerType();
		GalaxyData.Opponent opponent = m_parentPlanet.GetOpponent();
		bool isMine = ownerType == ePlanetOwnerType.Me || m_parentPlanet.isHomeBase();

		if (m_ownerNameText)
		{
			string ownerName = isMine ? PrefabSingleton<CWPlayer>.instance.m_playerProfile.name : (opponent != null ? opponent.cached_opponentName : null);
			m_ownerNameText.gameObject.SetActive(!string.IsNullOrEmpty(ownerName));
			m_ownerNameText.text = ownerName ?? string.Empty;
		}
		if (m_ownerLevelText)
		{
			int level = isMine ? PrefabSingleton<CWPlayer>.instance.m_xpLevel : (opponent != null ? opponent.cached_opponentXPLevel : 0);
			GameData.LevelInfo layout;
			if (!isMine && opponent != null && opponent.opponentId == 0 && Singleton<GameData>.instance.m_LevelInfos.TryGetValue(opponent.scavengerLayoutId, out layout))
			{
				// A scavenger's level is the rating of its layout, as on the planet's overlay.
				level = layout.Rating;
			}
			m_ownerLevelText.gameObject.SetActive(level > 0);
			m_ownerLevelText.text = level.ToString();
		}

		m_attackEconomy = Singleton<GameData>.instance.getPlanetAttackCost();
		bool canAttack = m_parentPlanet.canBeAttacked && !isMine;
		if (m_attackCostText)
		{
			bool isEnough = PrefabSingleton<CWPlayer>.instance.m_playerProfile.iridium >= m_attackEconomy.m_iridium;
			m_attackCostText.text = m_attackEconomy.m_iridium.ToString();
			m_attackCostText.color = isEnough ? m_enoughAmountColor : m_missingAmountColor;
		}

		setButton(m_attackButton, canAttack);
		setButton(m_scoutButton, !isMine && opponent != null);
		setButton(m_goHereButton, isMine);
		setButton(m_findNewOpponentButton, !isMine && m_parentPlanet.canFindNewOpponent());
		setButton(m_replayButton, false);
	}

	/// <summary>
	/// The event view: what happened, who did it and how long ago; attacks on the player can be
	/// replayed.
	/// </summary>
	public void populate(JournalElement journalElement, EventBase eventBase)
	{
		m_eventBase = eventBase;
		showPart(m_eventHolder);
		if (eventBase == null)
		{
			return;
		}

		if (m_eventTitleText)
		{
			m_eventTitleText.localizeWithPostfix(JournalElement.getTitlePostfix(eventBase));
		}
		if (m_eventNameText)
		{
			string name = !string.IsNullOrEmpty(m_playerNameFromChat) ? m_playerNameFromChat : JournalElement.getOpponentName(eventBase);
			m_eventNameText.text = name ?? string.Empty;
		}
		if (m_eventTimeText)
		{
			m_eventTimeText.localizeTranslationFormat(HumanReadableTimer.formatTime(System.DateTime.UtcNow - TimeUtil.ConvertUnixToDateTime(eventBase.timestamp)));
		}
		setButton(m_replayButton, eventBase is HomebaseAttacked);
	}

	public void populateDailySummary(JournalScreenController.DayStats dayStats)
	{
		m_eventBase = null;
		showPart(m_dailySummaryHolder);
		if (dayStats == null)
		{
			return;
		}
		if (m_scoutsText)
		{
			m_scoutsText.text = dayStats.m_scouts.Sum(x => x.Value).ToString();
		}
		if (m_raidsText)
		{
			m_raidsText.text = dayStats.m_raids.Sum(x => x.Value).ToString();
		}
		if (m_attacksText)
		{
			m_attacksText.text = dayStats.m_attacks.Sum(x => x.Value).ToString();
		}
		if (m_dayTimeText)
		{
			m_dayTimeText.localizeTranslationFormat(HumanReadableTimer.formatTime(System.DateTime.UtcNow - dayStats.m_firstTimestampOfDay));
		}
	}

	private void showPart(GameObject part)
	{
		if (m_planetHolder)
		{
			m_planetHolder.SetActive(part == m_planetHolder);
		}
		if (m_eventHolder)
		{
			m_eventHolder.SetActive(part == m_eventHolder);
		}
		if (m_dailySummaryHolder)
		{
			m_dailySummaryHolder.SetActive(part == m_dailySummaryHolder);
		}
	}

	private static void setButton(Button button, bool visible)
	{
		if (button)
		{
			button.gameObject.SetActive(visible);
		}
	}

	//---------------------------------------------------------------------------
	// BUTTONS
	//---------------------------------------------------------------------------

	public void onAttackButton()
	{
		if (BasicSingleton<GalaxyMapController>.instance)
		{
			BasicSingleton<GalaxyMapController>.instance.onPlanetAttackButton(this);
		}
	}

	public void onScoutButton()
	{
		if (BasicSingleton<GalaxyMapController>.instance)
		{
			BasicSingleton<GalaxyMapController>.instance.onPlanetScoutButton(this);
		}
	}

	public void onGoHereButton()
	{
		if (BasicSingleton<GalaxyMapController>.instance)
		{
			BasicSingleton<GalaxyMapController>.instance.onPlanetGoHereButton(this);
		}
	}

	public void onFindNewOpponentButton()
	{
		if (BasicSingleton<GalaxyMapController>.instance)
		{
			BasicSingleton<GalaxyMapController>.instance.onFindNewOpponentButton(this);
		}
	}

	public void onReplayButton()
	{
		HomebaseAttacked homebaseAttacked = m_eventBase as HomebaseAttacked;
		if (homebaseAttacked == null)
		{
			return;
		}
		hide();
		Singleton<GameController>.instance.replayBattle(homebaseAttacked);
	}

	public void onCloseButton()
	{
		hide();
	}
}
