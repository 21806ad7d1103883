/*
 * Shows a daily-quanta offer element and lets the player claim it. create must run before
 * onClickClaimButton, because it stores the element that the claim reads. It also fills in the
 * days left and the claim amount. Claiming grants the quanta, plays a collect effect, refreshes
 * the resource HUD and notifies offer listeners. It then hides the dialog and forgets the element.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class DailyQuantaDialog : CWScreen
{
	[SerializeField] Text m_daysAmount;
	[SerializeField] Text m_claimQuantaAmount;

	OfferElement m_element;

	private void Awake()
	{
	}

	public void create(OfferElement element)
	{
        m_element = element;

        if (m_daysAmount)
		{
			string daysAmount;

            if (m_element != null && m_element.effectType == OfferElement.EffectType.DailyQuanta)
            {
                int quanta = Mathf.RoundToInt(m_element.effectAmount);
                System.DateTime endTime = TimeUtil.ConvertUnixToDateTime(m_element.endTime);
                // TimeSpan.Days truncates toward zero, so 2 days 23 hours shows "2". An end time
                // already passed by less than a day shows "0".
                int remainingDays = (endTime - System.DateTime.UtcNow).Days;
                daysAmount = remainingDays.ToString();
            }
            else
            {
                daysAmount = "?";
            }

			m_daysAmount.text = daysAmount;
		}

		if (m_claimQuantaAmount)
		{
            // Rounded to the nearest whole number, so an effectAmount of 12.6 shows "13".
            m_claimQuantaAmount.text = m_element != null && m_element.effectType == OfferElement.EffectType.DailyQuanta
                ? Mathf.RoundToInt(m_element.effectAmount).ToString()
                : "null";
        }
	}

	public void onClickClaimButton()
	{
		if (m_element != null)
		{
            int amount = m_element.claimDailyQuantaAmount();

            PrefabSingleton<CWPlayer>.instance.AddResource(new TransactionParams() {quantaAmount = amount}, CWPlayer.Resource_Origination.Unknown);
			CollectResourceSpawner.spawnCollectResource(eResourceType.Quanta, m_claimQuantaAmount.gameObject, amount, true, false);

			ResourceHUDScreenController.instance.setRefresh(false, true);

            Singleton<OfferController>.instance.notifyDelegates();
        }

		// The dialog hides even when no element was set. Clearing m_element afterwards means a
		// repeated click grants nothing and only hides again.
		hide();
		m_element = null;
	}
}
