/*
 * Draws one daily task row and handles its change and claim buttons. create works out a mode from
 * the task's progress and reward state, then fills in the texts, slider and reward holders.
 * updateVisibilities shows the children that match the mode. Changing a task spends quanta by a
 * price table indexed by rank and today's change count, refreshes the tasks screen and saves the
 * profile. Claiming grants XP and quanta and switches the row to Claimed locally.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class DailyTasksElement : MonoBehaviour
{
	[SerializeField] GameObject m_newHolder;
	[SerializeField] Image m_categoryImage;
	[SerializeField] Text m_descriptionText;
	[SerializeField] Color m_descriptionInProgressColor;
	[SerializeField] Color m_descriptionCompletedColor;
	[SerializeField] Slider m_progressSlider;
	[SerializeField] Text m_progressText;
	[SerializeField] GameObject m_quantaRewardHolder;
	[SerializeField] Text m_quantaRewardAmount;
	[SerializeField] GameObject m_xpRewardHolder;
	[SerializeField] Text m_xpRewardAmount;

	[SerializeField] GameObject m_changeCostHolder;
	[SerializeField] Text m_changeQuantaCost;

	[SerializeField] GameObject m_flyUpSource;

	DailyTaskData m_task = null;

	public enum Mode
	{
		InProgress,
		Completed,
		Claimed
	}
	Mode m_mode;


	private void Awake()
	{
	}

	public void create(DailyTaskData task, bool isNew)
	{
		m_task = task;
		// A counter of -1 is displayed as if the target were reached.
		float progress = (m_task.Cntr == -1)? m_task.Tg : m_task.Cntr;

		if (progress < m_task.Tg)
		{
			m_mode = Mode.InProgress;
		}
		else
		{
			int reward = PrefabSingleton<CWPlayer>.instance.GetDailyTaskReward(m_task.Type, false);
			// A finished task whose reward lookup, with false as its second argument, returns 0 is
			// shown as already claimed. Any other finished task waits to be claimed.
			m_mode = (reward == 0) ? Mode.Claimed : Mode.Completed;
		}

		m_newHolder.SetActive(isNew);

		// The icon name comes from the lowercase task type up to its first underscore, so a type
		// named Kill_Enemies gives "icon_kill".
		string iconName = "icon_" + m_task.Type.ToString().ToLower().Split('_')[0];
		Singleton<GameData>.instance.setSpriteIfDifferent(m_categoryImage, iconName, -1, eSpriteSize.Big);

		// The localized description is looked up by task type name, and the target fills its {0}
		// placeholder.
		m_descriptionText.text = string.Format(LocalizationManager.GetTermTranslation(string.Format("Daily Tasks/Description/{0}", m_task.Type.ToString())), m_task.Tg);
		CWUtil.changeCaseIfNeeded(m_descriptionText);
		m_descriptionText.color = (progress >= m_task.Tg) ? m_descriptionCompletedColor : m_descriptionInProgressColor;
		m_progressSlider.minValue = 0f;
		m_progressSlider.maxValue = 1f;
		// The fill is progress over target, so 3 of 4 gives 0.75. A target of 0 gives an empty bar
		// instead of a division by zero.
		m_progressSlider.value = (m_task.Tg != 0) ? ((float)progress / m_task.Tg) : 0f;
		m_progressText.text = string.Format("{0} / {1}", progress, m_task.Tg);
		m_quantaRewardHolder.SetActive(m_task.QR > 0);
		m_quantaRewardAmount.text = m_task.QR.ToString();
		m_xpRewardHolder.SetActive(m_task.XR > 0);
		m_xpRewardAmount.text = m_task.XR.ToString();
		m_changeCostHolder.SetActive(getChangeQuantaCost() > 0);
		m_changeQuantaCost.text = getChangeQuantaCost().ToString();

		updateVisibilities();
	}

	int getChangeQuantaCost()
	{
		MyPlayerProfileTable playerProfile = PrefabSingleton<CWPlayer>.instance.m_playerProfile.GetPlayerProfileTable();

		GameData.DailyTaskReward dailyTaskReward = Singleton<GameData>.instance.m_DailyTaskRewards[(int)(playerProfile.currentRank)];
		if (dailyTaskReward == null)
		{
			return 0;
		}
		// The index is clamped to the last price. With three prices and five changes today, index
		// 2 is used, so the highest price repeats.
		int changeQuantaPriceIndex = Mathf.Clamp((int)playerProfile.dtaskchangestoday, 0, dailyTaskReward.changePrice.Length - 1);

		return dailyTaskReward.changePrice[changeQuantaPriceIndex];
	}

	public void updateVisibilities()
	{
		// Children are shown or hidden by the mode name: InProgress, Completed or Claimed.
		VisibilityHelper.setAllChildrenVisibility(transform, m_mode.ToString());
	}

	public void onChangeButtonClicked()
	{
		int cost = getChangeQuantaCost();
		// Quanta is deducted only when the player can afford the change. Otherwise the
		// not-enough-quanta dialog opens and nothing changes.
		if (PrefabSingleton<CWPlayer>.instance.m_playerProfile.quanta >= cost)
		{
			PrefabSingleton<CWPlayer>.instance.AddResource(new TransactionParams() { quantaAmount = -cost }, CWPlayer.Resource_Origination.Unknown);

			PrefabSingleton<CWPlayer>.instance.ChangeDailyTask(m_task.Type);

			// The tasks screen is rebuilt so it lists the replacement task before the profile is
			// saved.
			GUIController.instance.getScreenByType(ScreenType.dailyTasks, (screen) =>
			{
				if (screen is DailyTasksScreen)
				{
					(screen as DailyTasksScreen).updateDisplay();
				}
			});

			Singleton<GameController>.instance.SavePlayerData(GameController.SaveFlags.Profile, System.Reflection.MethodInfo.GetCurrentMethod().Name);
		}
		else
		{
			GUIController.instance.showScreen(ScreenType.notEnoughQuantaDialog);
		}
	}

	public void onClaimButtonClicked()
	{
		if (m_task == null)
		{
			return;
		}

		PrefabSingleton<CWPlayer>.instance.addXp(m_task.XR, m_flyUpSource, true, true, System.DateTime.UtcNow);
		PrefabSingleton<CWPlayer>.instance.AddResource(new TransactionParams() { quantaAmount = m_task.QR }, CWPlayer.Resource_Origination.Unknown);
		CollectResourceSpawner.spawnCollectResource(eResourceType.Quanta, m_flyUpSource, m_task.QR);

		// Called again with true after the rewards are granted; its return value is not used here.
		PrefabSingleton<CWPlayer>.instance.GetDailyTaskReward(m_task.Type, true);
		if (ResourceHUDScreenController.instance != null)
		{
			ResourceHUDScreenController.instance.setRefresh(false, true);
		}

		// The row switches to Claimed in place, without rebuilding it through create.
		m_mode = Mode.Claimed;
		updateVisibilities();
	}
}
