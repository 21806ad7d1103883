/*
 * Base for timed effects on the Killable of the same object. Awake caches it and, when
 * m_deactivateWhenKilled is set, subscribes deactivate to its m_onKilled. It then starts the
 * component disabled.
 */
using UnityEngine;

public abstract class KillableOperator : CWGameObject {
	public bool m_deactivateWhenKilled = true;
	protected Killable m_killable;

	public override void Awake()
	{
		base.Awake();
		if(m_killable == null) {
			m_killable = GetComponent<Killable> ();
			if (m_deactivateWhenKilled) {
				m_killable.m_onKilled += deactivate;
			}
		}
		base.enabled = false;
	}

	void onKillableKilled () {
		CWDestroy();
	}

	public virtual void activate(float duration = 0) {}
	public abstract void deactivate (Killable k);
}
