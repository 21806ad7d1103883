/*
 * Fills one journal row from a day's stats: a background that alternates by position, totals for
 * scouts, raids and attacks, and the time since the day began. Its open button shows that day's
 * summary in the galaxy map popup.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class JournalDayElement : MonoBehaviour {
	public GameObject m_backgroundEven;
	public GameObject m_backgroundOdd;

	public Text m_scoutsText;
	public Text m_attacksText;
	public Text m_raidsText;
	public Text m_timestampText;

	private JournalScreenController.DayStats m_dayStats;
	
	public void create(JournalScreenController.DayStats dayStats)
	{
		m_dayStats = dayStats;

		if (transform.parent != null && m_backgroundEven != null && m_backgroundOdd != null)
		{
			// Sibling index parity picks the background: index 0 shows the even one, index 3 the
			// odd one. Rows without a parent keep their backgrounds unchanged.
			bool odd = (transform.GetSiblingIndex() % 2 != 0);
			m_backgroundEven.SetActive(!odd);
			m_backgroundOdd.SetActive(odd);
		}

		if (m_scoutsText)
		{
			// Sums the entries' values, not the number of entries.
			m_scoutsText.text = dayStats.m_scouts.Sum(x=>x.Value).ToString();
		}

		if (m_raidsText)
		{
			m_raidsText.text = dayStats.m_raids.Sum(x=>x.Value).ToString();
		}

		if (m_attacksText)
		{
			m_attacksText.text = dayStats.m_attacks.Sum(x=>x.Value).ToString();
		}

        // Elapsed time is measured against UtcNow, so m_firstTimestampOfDay must be in UTC for the
        // result to be right.
        CWUtil.localizeTranslationFormat(m_timestampText, HumanReadableTimer.formatTime(System.DateTime.UtcNow-dayStats.m_firstTimestampOfDay));
	}

	public void onOpenButtonClicked()
	{
		// Ignores clicks that come before create has stored the stats.
		if (m_dayStats == null) return;
		GalaxyMapController.instance.setPlanetPopupToDailySummary(m_dayStats);
        // The popup is shown only after the camera pan completes.
        GalaxyMapController.instance.panCameraToPlanet(null, JournalScreenController.instance.setPlanetPopupTarget(true), 
		() => 
		{
			GalaxyMapController.instance.showPlanetPopup(true);
		});
	}
}
