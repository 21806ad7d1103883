/*
 * Registers this object's Unit as the battle controller's hero while enabled, except at the home
 * base or in editor mode, and clears it again when disabled.
 */
using UnityEngine;

public class Hero : MonoBehaviour
{

	//Unity Methods//

	void OnEnable()
	{
		Unit unit = GetComponent<Unit>();
		if (unit != null && !Singleton<GameController>.instance.isAtHomeBase() && BasicSingleton<PlayfieldPlayerController>.instance.mode != PlayfieldPlayerController.Mode.Editor )
		{
			PrefabSingleton<BattleController>.instance.m_hero = unit;
		}
	}

	void OnDisable()
	{
		Unit unit = GetComponent<Unit>();
		// Clears only if the hero is still this unit, so a newer hero stays in place.
		if (unit != null && Singleton<BattleController>.isCreated() && PrefabSingleton<BattleController>.instance.m_hero == unit)
		{
			PrefabSingleton<BattleController>.instance.m_hero = null;
		}
	}

	//Public Varaibles//

	public GameObject m_specialAbilityPrefab;
}
