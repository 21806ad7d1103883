/*
 * Shows a weekly-event announcement whose child objects are made visible according to the current
 * event GUI state, plus a countdown slider and label. The state is recomputed by CheckAndSwitch on
 * init, on enable and every frame while visible. In alliance mode it comes from the player object;
 * otherwise it mirrors a live WeeklyEventGuiController, or falls back to deriving it from the
 * stored params and the game clock.
 */
using UnityEngine;
using UnityEngine.UI;

public class WeeklyEventAnnouncementScreen : CWScreen, IOnCWScreenEnable
{
	public Slider eventEndTimerSlider;

	public Text eventEndTimerText;

	private bool m_allianceMode;

	private WeeklyEventGuiController.Params m_params;

	private WeeklyEventGuiController.EventGuiStateEnum m_eventState;

	public WeeklyEventGuiController.EventGuiStateEnum eventState
	{
		get
		{
			return m_eventState;
		}
		set
		{
			// Children are re-shown only on an actual change, keyed by the enum name as a string.
			if (m_eventState != value)
			{
				m_eventState = value;
				VisibilityHelper.setAllChildrenVisibility(base.transform, m_eventState.ToString());
			}
		}
	}

	public void init(WeeklyEventGuiController.Params newParams, bool allianceMode)
	{
		m_allianceMode = allianceMode;
		m_params = newParams;
		CheckAndSwitch();
	}

	private void OnEnable()
	{
		OnCWScreenEnable();
	}

	public void OnCWScreenEnable()
	{
		CWUtil.playSoundGroup("GUI/Weekly Events Announcement", 0f, null);
		CheckAndSwitch();
	}

	private void Update()
	{
		if (m_visible)
		{
			SetEndEventTimer();
			CheckAndSwitch();
		}
	}

	protected void SetEndEventTimer()
	{
		if (m_params != null)
		{
			float remainingSeconds = 1f;
			float totalSeconds = 2f;
			remainingSeconds = Mathf.Max((float)(m_params.EventEndTime - Singleton<GameController>.instance.m_dateTimeInsp.GetTime()).TotalSeconds, 0f);
			totalSeconds = (float)(m_params.EventEndTime - m_params.EventStartTime).TotalSeconds;
			// The slider shows elapsed fraction: with maxValue 1, a 100s event with 25s left gives
			// 0.75, reaching 1 once remaining clamps to 0.
			eventEndTimerSlider.value = eventEndTimerSlider.maxValue - remainingSeconds / totalSeconds;
			// Rounding up keeps the label at 1 second until time fully runs out, e.g. 0.2s shows
			// 1.
			eventEndTimerText.text = HumanReadableTimer.formatTime(Mathf.CeilToInt(remainingSeconds), false, 3, false);
		}
	}

	private void CheckAndSwitch()
	{
		if (m_allianceMode)
		{
			WeeklyEventGuiController.EventGuiStateEnum stateOfAllianceCompetitiveEvent = PrefabSingleton<CWPlayer>.instance.getStateOfAllianceCompetitiveEvent(PrefabSingleton<CWPlayer>.instance.m_playerProfile.prestid, true);
			eventState = stateOfAllianceCompetitiveEvent;
		}
		else if (WeeklyEventGuiController.instance == null)
		{
			if (m_params == null)
			{
				eventState = WeeklyEventGuiController.EventGuiStateEnum.Loading;
			}
			else if (!m_params.RadarLevelRequirementMet)
			{
				eventState = WeeklyEventGuiController.EventGuiStateEnum.NotEnoughLvl;
			}
			else if (m_params.EventStartTime > Singleton<GameController>.instance.m_dateTimeInsp.GetTime() && eventState != WeeklyEventGuiController.EventGuiStateEnum.Finished)
			{
				eventState = WeeklyEventGuiController.EventGuiStateEnum.NoEvent;
			}
			else if (m_params.EventEndTime <= Singleton<GameController>.instance.m_dateTimeInsp.GetTime())
			{
				eventState = WeeklyEventGuiController.EventGuiStateEnum.Finished;
			}
			else if (m_params.VictoryPointsEarned == 0)
			{
				// Zero victory points is treated as not having joined yet.
				eventState = WeeklyEventGuiController.EventGuiStateEnum.NotJoined;
			}
			else
			{
				eventState = WeeklyEventGuiController.EventGuiStateEnum.Joined;
			}
		}
		else
		{
			eventState = WeeklyEventGuiController.instance.eventState;
		}
	}

	public void onGoToEventClicked()
	{
		hide();
		// The callback passes alliance mode to the dialog after it is shown.
		GUIController.instance.showScreen(ScreenType.weeklyEventsDialog, delegate(CWScreen screen)
		{
			(screen as WeeklyEventGuiController).SetAllianceMode(m_allianceMode);
		});
	}

	public void onFindAllianceClicked()
	{
		AlliancesDialog.openJoinTab();
	}

	public void onCloseButton()
	{
		hide();
		Singleton<OfferController>.instance.showNextOffer();
	}
}
