using UnityEngine;

/// <summary>
/// The end of a battle (ScreenType.evaluate): the victory with the loot won (VictoryRewardController)
/// or the defeat; continuing leaves the battle for the galaxy map.
/// </summary>
public class EvaluateScreenController : CWScreen
{
	public GameObject m_victory;
	public GameObject m_defeat;

	void OnEnable()
	{
		bool victory = PrefabSingleton<BattleController>.instance.m_victory;
		m_victory.SetActive(victory);
		m_defeat.SetActive(!victory);
	}

	public void onContinueButton()
	{
		hideWithCallback(delegate() {
			Singleton<GameController>.instance.goToGalaxyMap(true);
		});
	}
}
