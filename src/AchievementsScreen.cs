/*
 * Builds the achievement list on every enable. It creates rows only for achievements that
 * m_elements lacks, refreshes each row, sorts with AchievementElement.compare and moves each row
 * to its sorted sibling index. Nothing happens until AchievementController exists.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The achievements screen: one row per achievement, those with a reward to claim first, then in
/// their display order.
/// </summary>
public class AchievementsScreen : CWScreen, IOnCWScreenEnable
{
	public GameObject m_elementPrefab;
	public Transform m_elementHolder;

	private List<AchievementElement> m_elements = new List<AchievementElement>();

	void OnEnable()
	{
		OnCWScreenEnable();
	}

	public void OnCWScreenEnable()
	{
		if (!AchievementController.isCreated())
		{
			return;
		}
		// Starts at the current count, so rows made earlier are kept across enables and only
		// missing ones are instantiated.
		for (int i = m_elements.Count; i < (int)eAchievements.LAST; i++)
		{
			AchievementElement element = Instantiate(m_elementPrefab, m_elementHolder, false).GetComponent<AchievementElement>();
			element.m_Achievement = (eAchievements)i;
			element.name = element.m_Achievement.ToString();
			m_elements.Add(element);
		}
		foreach (AchievementElement element in m_elements)
		{
			element.UpdateElement();
		}
		m_elements.Sort(AchievementElement.compare);
		for (int i = 0; i < m_elements.Count; i++)
		{
			// The holder's layout follows sibling order, so this makes the screen show the sorted
			// order.
			m_elements[i].transform.SetSiblingIndex(i);
		}
		GUIController.scrollToTop(transform);
	}

	public void onCloseButton()
	{
		hide();
	}
}
