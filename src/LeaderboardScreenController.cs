using System.Collections.Generic;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The leaderboard screen with one tab per list: the best players, the players around the player,
/// and the player's friends. Each tab loads its list from PlayFab when it is opened or told to
/// update; a list arriving for a tab no longer shown is dropped.
/// </summary>
public class LeaderboardScreenController : CWInstanceScreen<LeaderboardScreenController>
{
	/// <summary>
	/// The values are the indices of the tab toggles.
	/// </summary>
	public enum eActiveToggle
	{
		Global,
		AroundMe,
		Friends
	}

	public Toggle[] m_toggles;
	public GameObject m_elementPrefab;
	public Transform m_elementHolder;
	public GameObject m_loadingIndicator;
	public GameObject m_emptyListHint;

	public string m_statisticName = "rvp";
	public int m_aroundMeCount = 50;

	private eActiveToggle m_activeTab = eActiveToggle.Global;
	private int m_requestId = 0;
	private List<LeaderboardElement> m_elements = new List<LeaderboardElement>();

	public override void OnCWScreenEnable()
	{
		if (m_toggles != null && (int)m_activeTab < m_toggles.Length && m_toggles[(int)m_activeTab] != null)
		{
			m_toggles[(int)m_activeTab].isOn = true;
		}
		updateTab(m_activeTab);
	}

	/// <summary>
	/// Called by the tab toggles; the tab whose toggle is on becomes the active one.
	/// </summary>
	public void onTabSelected(bool selected)
	{
		if (!selected || m_toggles == null)
		{
			return;
		}
		for (int i = 0; i < m_toggles.Length; i++)
		{
			if (m_toggles[i] != null && m_toggles[i].isOn)
			{
				if ((eActiveToggle)i != m_activeTab)
				{
					m_activeTab = (eActiveToggle)i;
					updateTab(m_activeTab);
				}
				return;
			}
		}
	}

	/// <summary>
	/// Reloads the tab if it is the one shown; another tab loads anew when it is opened anyway.
	/// </summary>
	public void updateTab(eActiveToggle tab)
	{
		if (tab != m_activeTab || !isVisible() || !CWPlayFab.isCreated())
		{
			return;
		}

		int requestId = ++m_requestId;
		setLoading(true);
		System.Action<List<PlayerLeaderboardEntry>> onList = delegate(List<PlayerLeaderboardEntry> entries)
		{
			if (this == null || requestId != m_requestId)
			{
				return;
			}
			setLoading(false);
			fillList(entries);
		};

		switch (tab)
		{
			case eActiveToggle.Global:
				Singleton<CWPlayFab>.instance.GetLeaderboardHallOfFame(m_statisticName, onList);
				break;
			case eActiveToggle.AroundMe:
				Singleton<CWPlayFab>.instance.GetMyLeaderboardInfo(onList, m_aroundMeCount, m_statisticName);
				break;
			case eActiveToggle.Friends:
				Singleton<CWPlayFab>.instance.GetFriendLeaderboard(onList);
				break;
		}
	}

	public void onCloseButton()
	{
		hide();
	}

	private void setLoading(bool loading)
	{
		if (m_loadingIndicator)
		{
			m_loadingIndicator.SetActive(loading);
		}
		if (loading && m_emptyListHint)
		{
			m_emptyListHint.SetActive(false);
		}
	}

	/// <summary>
	/// Rows are reused in order; surplus ones are hidden. A failed request (null) shows the empty
	/// list hint.
	/// </summary>
	private void fillList(List<PlayerLeaderboardEntry> entries)
	{
		int count = (entries != null) ? entries.Count : 0;
		string myId = Singleton<CWPlayFab>.instance.PlayFabId;
		int index = 0;
		for (; index < count; index++)
		{
			if (index >= m_elements.Count)
			{
				if (m_elementPrefab == null || m_elementHolder == null)
				{
					break;
				}
				LeaderboardElement created = addRow<LeaderboardElement>(m_elementPrefab, m_elementHolder);
				if (created == null)
				{
					break;
				}
				m_elements.Add(created);
			}
			m_elements[index].gameObject.SetActive(true);
			m_elements[index].create(entries[index], !string.IsNullOrEmpty(myId) && entries[index].PlayFabId == myId);
		}
		for (; index < m_elements.Count; index++)
		{
			m_elements[index].gameObject.SetActive(false);
		}
		if (m_emptyListHint)
		{
			m_emptyListHint.SetActive(count == 0);
		}
		GUIController.scrollToTop(transform);
	}
}
