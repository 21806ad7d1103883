using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The journal over the galaxy map: the offline events from the mailbox, newest first, grouped by
/// UTC day. Each day starts with a summary row (JournalDayElement) followed by a row per event
/// (JournalElement); opening a row shows it in the planet popup.
/// </summary>
public class JournalScreenController : CWInstanceScreen<JournalScreenController>
{
	/// <summary>
	/// What happened on one day, counted per other player (name, or id where only that is known).
	/// </summary>
	public class DayStats
	{
		public Dictionary<string, int> m_scouts = new Dictionary<string, int>();
		public Dictionary<string, int> m_raids = new Dictionary<string, int>();
		public Dictionary<string, int> m_attacks = new Dictionary<string, int>();
		public DateTime m_firstTimestampOfDay;
		public List<EventBase> m_events = new List<EventBase>();
	}

	public GameObject m_dayElementPrefab;
	public GameObject m_eventElementPrefab;
	public Transform m_elementHolder;
	public GameObject m_emptyListHint;

	/// <summary>
	/// Where on the screen a planet goes when the journal opens its popup, beside the journal.
	/// </summary>
	public RectTransform m_planetPopupTarget;

	public int m_maxDays = 7;

	private List<GameObject> m_rows = new List<GameObject>();

	public override void OnCWScreenEnable()
	{
		createList();
		if (MailSystem.isCreated())
		{
			MailSystem.instance.markAllRead();
		}
	}

	public override void onRestartGame()
	{
		base.onRestartGame();
		clearList();
	}

	/// <summary>
	/// The screen point a planet is panned to so its popup sits beside the journal; with
	/// belowPopup the planet goes half a popup lower, so the popup above it stays in place.
	/// </summary>
	public Vector3 setPlanetPopupTarget(bool belowPopup)
	{
		Vector3 target = (m_planetPopupTarget != null) ? m_planetPopupTarget.position : new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
		target.z = 0f;
		if (belowPopup && BasicSingleton<GalaxyMapController>.instance)
		{
			target.y -= BasicSingleton<GalaxyMapController>.instance.getPlanetPopupHeight() * 0.5f;
		}
		return target;
	}

	public void onCloseButton()
	{
		hide();
	}

	/// <summary>
	/// Groups the events by UTC day, newest day first; at most m_maxDays days are kept.
	/// </summary>
	private static List<DayStats> collectDays(IEnumerable<EventBase> events, int maxDays)
	{
		List<DayStats> days = new List<DayStats>();
		Dictionary<DateTime, DayStats> byDate = new Dictionary<DateTime, DayStats>();
		foreach (EventBase eventBase in events)
		{
			if (eventBase == null || eventBase.offlineEventType == eOfflineEventTypes.NoEvent)
			{
				continue;
			}
			DateTime time = TimeUtil.ConvertUnixToDateTime(eventBase.timestamp);
			DayStats day;
			if (!byDate.TryGetValue(time.Date, out day))
			{
				day = new DayStats { m_firstTimestampOfDay = time };
				byDate[time.Date] = day;
				days.Add(day);
			}
			if (time < day.m_firstTimestampOfDay)
			{
				day.m_firstTimestampOfDay = time;
			}
			day.m_events.Add(eventBase);

			switch (eventBase.offlineEventType)
			{
				case eOfflineEventTypes.HomebaseScouted:
					count(day.m_scouts, ((HomebaseScouted)eventBase).opponentID.ToString());
					break;
				case eOfflineEventTypes.ResourcebaseAttacked:
					count(day.m_raids, JournalElement.getOpponentName(eventBase));
					break;
				case eOfflineEventTypes.HomebaseAttacked:
					HomebaseAttacked homebaseAttacked = eventBase as HomebaseAttacked;
					// Only attacks on the player count; his own attacks are in the log too.
					if (homebaseAttacked != null && !homebaseAttacked.attack)
					{
						count(day.m_attacks, homebaseAttacked.opponentName);
					}
					break;
			}
		}

		days.Sort((a, b) => b.m_firstTimestampOfDay.CompareTo(a.m_firstTimestampOfDay));
		foreach (DayStats day in days)
		{
			day.m_events.Sort((a, b) => b.timestamp.CompareTo(a.timestamp));
		}
		if (days.Count > maxDays)
		{
			days.RemoveRange(maxDays, days.Count - maxDays);
		}
		return days;
	}

	private static void count(Dictionary<string, int> counts, string key)
	{
		key = key ?? string.Empty;
		int value;
		counts.TryGetValue(key, out value);
		counts[key] = value + 1;
	}

	private void clearList()
	{
		foreach (GameObject row in m_rows)
		{
			if (row != null)
			{
				row.transform.SetParent(null, false);
				Destroy(row);
			}
		}
		m_rows.Clear();
	}

	private void createList()
	{
		clearList();
		List<DayStats> days = MailSystem.isCreated() ? collectDays(MailSystem.instance.events, m_maxDays) : new List<DayStats>();
		if (m_emptyListHint)
		{
			m_emptyListHint.SetActive(days.Count == 0);
		}
		if (m_elementHolder == null)
		{
			return;
		}

		foreach (DayStats day in days)
		{
			// Rows are parented before create, which picks the background by sibling index.
			JournalDayElement dayElement = addRow<JournalDayElement>(m_dayElementPrefab);
			if (dayElement != null)
			{
				dayElement.create(day);
			}
			foreach (EventBase eventBase in day.m_events)
			{
				JournalElement element = addRow<JournalElement>(m_eventElementPrefab);
				if (element != null)
				{
					element.create(eventBase);
				}
			}
		}
		GUIController.scrollToTop(transform);
	}

	private T addRow<T>(GameObject prefab) where T : Component
	{
		if (prefab == null)
		{
			return null;
		}
		GameObject go = Instantiate(prefab, m_elementHolder, false);
		m_rows.Add(go);
		return go.GetComponent<T>();
	}
}
