/*
 * Lists the player's daily tasks in the child DailyTasksElement rows, capped at c_MAXELEMENTS.
 * Enabling the screen re-toggles the first tab, which leads to updateDisplay through onTabClicked
 * and setMode. updateDisplay sorts the tasks and marks the newest as new. The number of new tasks
 * comes from the seconds between lastdtask and lastdtaskopened. Disabling the screen copies
 * lastdtask into lastdtaskopened, saves the profile and broadcasts a refresh message.
 * setDailyTaskNotificationNumber uses the same count for a button badge.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using I2.Loc;

public class DailyTasksScreen : CWScreen, IOnCWScreenEnable, IOnCWScreenDisable
{
	public const string c_refreshDailyTaskEventName = "Refresh Daily Tasks";
	public enum TEMP_mode
	{
		Mission,
		Leader,
		Alliance
	}
	[SerializeField] Text m_missionCount;
	TEMP_mode m_mode;

	[SerializeField] Color m_maxColor = Color.red;
	[SerializeField] Color m_notMaxColor = Color.white;

	[SerializeField] Toggle[] m_toggles;

	[SerializeField] GameObject m_noTasksTodayText;

	/// <summary>
	/// Caps how many rows are filled and is the denominator of the "n / max" count text.
	/// </summary>
	[HideInInspector] public int c_MAXELEMENTS = 5;
	List<DailyTasksElement> m_elements;

	void Awake()
	{
		// Rows are collected once, in hierarchy order, and reused on every updateDisplay.
		m_elements = new List<DailyTasksElement>(GetComponentsInChildren<DailyTasksElement>());
	}

	public void OnEnable()
	{
		OnCWScreenEnable();
	}

	public void OnCWScreenEnable()
	{
		GUIController.scrollToTop(transform);

		// Setting isOn to false and then true makes the first toggle raise its value-changed event
		// even when it was already on.
		if (m_toggles.Length > 0 && m_toggles[0] != null)
		{
			m_toggles[0].isOn = false;
			m_toggles[0].isOn = true;
		}
	}

	public void OnDisable()
	{
		OnCWScreenDisable();
	}

	public void OnCWScreenDisable()
	{
		// Nothing is saved or broadcast while the application is quitting.
		if (Singleton<GameController>.m_appQuit)
		{
			return;
		}
		MyPlayerProfileTable playerProfile = PrefabSingleton<CWPlayer>.instance.m_playerProfile.GetPlayerProfileTable();
		// Marks all current tasks as seen, so the new-task count below becomes 0 on the next
		// display.
		playerProfile.lastdtaskopened = playerProfile.lastdtask;

		Singleton<GameController>.instance.SavePlayerData(GameController.SaveFlags.Profile, System.Reflection.MethodInfo.GetCurrentMethod().Name);

		MessageDispatcher.sendMessage(c_refreshDailyTaskEventName, 0f);
	}

	public void updateDisplay()
	{
		MyPlayerProfileTable playerProfile = PrefabSingleton<CWPlayer>.instance.m_playerProfile.GetPlayerProfileTable();

		List<DailyTaskData> sortedList = new List<DailyTaskData>();
		// Tasks with a real counter are added first and those with -1 after them. Reversing the
		// list puts the -1 tasks on top, so [A, B(-1), C] becomes [A, C, B] and then [B, C, A].
		sortedList.AddRange(playerProfile.dtask.Where((x) => x != null && x.Cntr != -1));
		sortedList.AddRange(playerProfile.dtask.Where((x) => x != null && x.Cntr == -1));
		sortedList.Reverse();

		m_missionCount.text = string.Format("{0} / {1}", sortedList.Count, c_MAXELEMENTS);
		m_missionCount.color = (sortedList.Count >= c_MAXELEMENTS) ? m_maxColor : m_notMaxColor;

		// Whole days since tasks were last seen, times two, clamped to the task count. Integer
		// division happens before the multiply: 129600 s gives 1 × 2 = 2, and anything under 86400
		// s gives 0.
		int numberOfNewDailyTask = Mathf.Clamp((int)(playerProfile.lastdtask - playerProfile.lastdtaskopened) / 86400 * 2, 0, playerProfile.dtask.Count);

		for (int i = 0; i < c_MAXELEMENTS && i < m_elements.Count; i++)
		{
			if (sortedList != null && i < sortedList.Count && sortedList[i] != null)
			{
				// Only the first numberOfNewDailyTask rows in sorted order get the new marker.
				m_elements[i].create(sortedList[i], (i < numberOfNewDailyTask));
				m_elements[i].gameObject.SetActive(true);
			}
			else
			{
				m_elements[i].gameObject.SetActive(false);
			}
		}

		m_noTasksTodayText.SetActive(sortedList == null || sortedList.Count == 0);
	}

	public void onTabClicked(bool active)
	{
		if (!active) return;

		for (int i = 0; i < m_toggles.Length; i++)
		{
			if (m_toggles[i] != null && m_toggles[i].isOn)
			{
				// The toggle's array index is cast straight to TEMP_mode, so the toggle order must
				// match the enum order.
				setMode((TEMP_mode)i);
			}
		}
	}

	public void setMode(TEMP_mode newMode)
	{
		m_mode = newMode;
		updateDisplay();
	}

	public void OnCloseButton()
	{
		// OfferController is notified only after the hide completes, through the callback.
		hideWithCallback(() => { Singleton<OfferController>.instance.onDailyTasksClosed(); });
	}

	public static void setDailyTaskNotificationNumber(ButtonNotification notification)
	{
		if (notification == null)
		{
			return;
		}

		List<DailyTaskData> missions = PrefabSingleton<CWPlayer>.instance.m_playerProfile.GetPlayerProfileTable().dtask;
		// Any task with a counter of -1 shows an exclamation mark instead of a number. Otherwise
		// the badge shows the same new-task count that updateDisplay computes.
		bool hasChangedTask = missions.Any((x) => x != null && x.Cntr == -1);

		if (hasChangedTask)
		{
			notification.setExclamation(true);
		}
		else
		{
			MyPlayerProfileTable playerProfile = PrefabSingleton<CWPlayer>.instance.m_playerProfile.GetPlayerProfileTable();
			int numberOfNewDailyTask = Mathf.Clamp((int)(playerProfile.lastdtask - playerProfile.lastdtaskopened) / 86400 * 2, 0, playerProfile.dtask.Count);
			notification.setValue(numberOfNewDailyTask);
		}
	}
}
