/*
 * Passes the sheet-loaded missile damage to the hero's TerranHeroController, starts it toward the
 * target point and kills itself inside activate. Without a hero it only kills itself.
 */
using UnityEngine;
using TouchInput;

public class TerranHeroWeaponry : Weaponry, ISheetLoadable {

	[LoadFromSheet("MissileDamage")]
	public float m_missileDamage = -1;
	
	public TerranHeroWeaponry() : base() {
	}
	
	public override string getFxDir() {
		return string.Empty;
	}
	
	public override void activate() {
		base.activate();
		
		if (PrefabSingleton<BattleController>.instance.m_hero != null) {
			TerranHeroController heroController = PrefabSingleton<BattleController>.instance.m_hero.GetComponent<TerranHeroController>();
			heroController.m_projDamage = m_missileDamage;
			heroController.start(targetPos);
		}		
		
		kill();
	}
	
	public override void CWUpdate() {
	}
	
	public override void CWLateUpdate() {
	}
	
}
