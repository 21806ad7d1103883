using System.Linq;
using UnityEngine;

/// <summary>
/// The home base screen: the buttons leading from the base to the map and the other screens, and
/// the bubbles on the achievements button (rewards waiting to be claimed) and on the daily tasks
/// button (a task to claim, or the new tasks).
/// </summary>
public class HomebaseScreenController : CWInstanceScreen<HomebaseScreenController>
{
	public ButtonNotification m_achievementsNotification;
	public ButtonNotification m_dailyTasksNotification;

	private bool m_achievementsNotificationDirty = true;

	protected override void Awake()
	{
		base.Awake();
		MessageDispatcher.addListener(DailyTasksScreen.c_refreshDailyTaskEventName, onDailyTasksChanged);
	}

	protected override void OnDestroy()
	{
		MessageDispatcher.removeListener(DailyTasksScreen.c_refreshDailyTaskEventName, onDailyTasksChanged, true);
		base.OnDestroy();
	}

	public override void OnCWScreenEnable()
	{
		requestAchievementsNotificationUpdate();
	}

	private void onDailyTasksChanged(IMessage message)
	{
		requestAchievementsNotificationUpdate();
	}

	/// <summary>
	/// The counts are worked out on the next update, so several requests in a frame cost one count.
	/// </summary>
	public void requestAchievementsNotificationUpdate()
	{
		m_achievementsNotificationDirty = true;
	}

	void Update()
	{
		if (m_achievementsNotificationDirty && isVisible())
		{
			m_achievementsNotificationDirty = false;
			updateAchievementsNotification();
			if (CWPlayer.isCreated() && CWPlayer.instance.m_playerProfile != null)
			{
				DailyTasksScreen.setDailyTaskNotificationNumber(m_dailyTasksNotification);
			}
		}
	}

	private void updateAchievementsNotification()
	{
		if (m_achievementsNotification == null || !AchievementController.isCreated())
		{
			return;
		}
		AchievementData[] achievements = PrefabSingleton<AchievementController>.instance.m_Achievements;
		int available = (achievements == null) ? 0 : achievements.Count(x => x != null && x.HasRewardAvailable());
		m_achievementsNotification.setValue(available);
	}

	/// <summary>
	/// Starts the galaxy map only after the screen's hide finishes.
	/// </summary>
	public void onMapButton()
	{
		hideWithCallback(delegate() {
			Singleton<GameController>.instance.goToGalaxyMap(true);
		});
	}

	public void onBuildButton()
	{
		GUIController.instance.showScreen(ScreenType.economy);
	}

	public void onAchievementsButton()
	{
		GUIController.instance.showScreen(ScreenType.achievements);
	}

	public void onLeaderboardButton()
	{
		GUIController.instance.showScreen(ScreenType.leaderboard);
	}

	public void onSettingsButton()
	{
		GUIController.instance.showScreen(ScreenType.settings);
	}

	public void onChatButton()
	{
		GUIController.instance.showScreen(ScreenType.chat);
	}

	public void onDailyTasksButton()
	{
		GUIController.instance.showScreen(ScreenType.dailyTasks);
	}

	public void onWeeklyEventsButton()
	{
		GUIController.instance.showScreen(ScreenType.weeklyEventsDialog);
	}
}
