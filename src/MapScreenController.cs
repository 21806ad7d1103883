using UnityEngine;

/// <summary>
/// The galaxy map's screen: the player panel shows the player (his home planet), and the buttons
/// lead back to the home base and to the journal. The planet popup and the area popup on it are
/// GalaxyMapController's.
/// </summary>
public class MapScreenController : CWScreen, IOnCWScreenEnable
{
	public PlayerPanel m_playerPanel;

	void OnEnable()
	{
		OnCWScreenEnable();
	}

	public void OnCWScreenEnable()
	{
		if (m_playerPanel != null && Singleton<PlanetController>.isCreated())
		{
			m_playerPanel.setPlanet(Singleton<PlanetController>.instance.Homebase);
		}
	}

	public void onHomeBaseButton()
	{
		BasicSingleton<GalaxyMapController>.instance.onHomeBaseButton();
	}

	public void onJournalButton()
	{
		GUIController.instance.showScreen(ScreenType.journal);
	}
}
