/*
 * Shows BattleController's m_chanceToGet on a Slider whenever enabled, finding a child named
 * "Slider" if none is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChanceToGetController : MonoBehaviour
{
	public Slider slider;

	private void Awake()
	{
		if (!slider)
		{
			Transform transform = base.transform.Find("Slider");
			if ((bool)transform)
			{
				slider = transform.GetComponent<Slider>();
			}
		}
	}

	private void OnEnable()
	{
		if (!(slider == null))
		{
			slider.value = (float)PrefabSingleton<BattleController>.instance.m_chanceToGet;
		}
	}
}
