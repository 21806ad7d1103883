/*
 * Hands a sheet-loaded heal amount to the hero's AlterianHeroSkill and starts that skill at the
 * target point. The weaponry then kills itself on its first frame, so the skill carries the effect
 * and this object is only a short-lived launcher.
 */
using UnityEngine;
using TouchInput;

public class AlterianHeroWeaponry : Weaponry, ISheetLoadable {
	[LoadFromSheet("Healing HP")]
	public float m_HealingHP = 5000.0f;
	
	public AlterianHeroWeaponry() : base() {
	}
	
	public override void initialize() {
		base.initialize();
	}
	
	public override void activate() {
		base.activate();
		// Without a hero, base activation still runs but no skill starts.
		if (PrefabSingleton<BattleController>.instance.m_hero != null) {
			AlterianHeroSkill heroSkill = PrefabSingleton<BattleController>.instance.m_hero.GetComponent<AlterianHeroSkill>();
			// Set before activate so the skill gets this level's sheet value.
			heroSkill.m_HealingHP = m_HealingHP;
			heroSkill.activate(targetPos);			
		}
	}

    public override void CWOnFirstFrame()
    {
        base.CWOnFirstFrame();
        kill();
    }

	public override string getFxDir() {
		return "A_Hero_healing";
	}
	
	public override void CWUpdate() {
	}
	
	public override void CWLateUpdate() {
	}
	
}
