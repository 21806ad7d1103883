/*
 * Runs a vehicle that flies in over a deploy position, hands its troop to the battle when its
 * deploy step fires, and deactivates once its animation stops. SetTroop must run first to place it
 * and spawn a start waypoint. On the first frame playFx starts the fly-in animation and sound and
 * subscribes to the battle's retreat event. invoke_deploy records the current position as the
 * troop's deploy point and schedules Deploy after m_deployTime, which enables the units unless a
 * retreat was signalled in the meantime.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using Debug = DebugEx;

public class Carrier : CWUpdatable 
{
	public float m_deployTime = 2.0f;
	protected BattleTroop m_troopToDeploy;
	Vector2 m_startPos;
	public	GameObject m_flyInSound;
	public	GameObject m_hoverSound;
	public	GameObject m_deploySound;
	public	GameObject m_flyAwaySound;
	PlaySoundResult m_flyInSoundResult;
	PlaySoundResult m_hoverSoundResult;
    bool globalretreat;

	public void SetTroop(BattleTroop troopToDeploy, Vector2 deployPos, Vector2 startpos)
    {
		m_troopToDeploy = troopToDeploy;

		// Starts below the ground plane at y = -7; the 2D deploy position maps to x and z.
		transform.position = new Vector3(deployPos.x, -7f, deployPos.y);
		transform.rotation = Quaternion.LookRotation(Vector3.left);

		m_startPos = startpos;

		GameObject startWpGo = Singleton<CWFactory>.instance.create("StartWaypoint");
		// If the factory returns null, the start position is still stored, but no waypoint is
		// placed and no GUI refresh is requested.
		if (startWpGo == null)
		{
			return;
		}
		startWpGo.transform.position = new Vector3(m_startPos.x, 0f, m_startPos.y);
		StartWaypointController startWpCtrl = startWpGo.GetComponent<StartWaypointController>();
		if (startWpCtrl != null)
		{
			startWpCtrl.setUnits(troopToDeploy);
		}
		BattleScreenController.requestGuiRefresh = true;
	}

    void	onGlobalRetreat()
    { 
        globalretreat = true;
    }
    public override void OnDisable()
    {
        base.OnDisable();
        // Removes the handler added in playFx; removing a handler that was never added does
        // nothing.
        PrefabSingleton<BattleController>.instance.m_onRetreat -= onGlobalRetreat;
    }
	public virtual void playFx()
	{
		Animation anim = GetComponent<Animation>();
        PrefabSingleton<BattleController>.instance.m_onRetreat+=onGlobalRetreat;
		if (anim != null)
		{
			AnimationState anim_in = anim["Fly_in"];
			if (anim_in != null)
			{
                anim_in.wrapMode = WrapMode.Once;
				// Plays the component's default clip, after Fly_in's wrap mode has been set to
				// Once.
				anim.Play();
				MasterAudio.StopAllSoundsOfTransform (transform);
				if (m_flyInSound)
				    m_flyInSoundResult = MasterAudio.PlaySound3DFollowTransform(m_flyInSound.name, transform, 1.0f);
			}
		}
	}

    public override void CWOnFirstFrame()
    {
        base.CWOnFirstFrame();
        playFx();
    }
	public void invoke_deploy()
	{
        m_troopToDeploy.setDeployPos(new Vector2(transform.position.x, transform.position.z));
        Singleton<GameController>.instance.gcp.CarrierStart();
		CWInvoke(Deploy, m_deployTime);
	}

	public void kill()
	{
		gameObject.SetActive(false);
	}

    public override void CWLateUpdate()
    {
    }
    public override void CWUpdate()
    {
    }

	public void Update()
	{
		Animation anim = GetComponent<Animation>();
		if (anim != null)
		{
			// In replay mode, the default clip's speed follows the replay speed every frame.
			if (Singleton<GameController>.instance.m_playMode == GameCommandProcessor.Mode.Replay)
			{
				float replaySpeed = Singleton<GameController>.instance.getReplaySpeed();
				anim[anim.clip.name].speed = replaySpeed;
			}
			// Deactivating also triggers OnDisable, which unsubscribes the retreat handler.
			if (!anim.isPlaying)
			{
				kill();
			}
		}
	}

    public virtual void enableUnit(Unit u)
    {
        u.gameObject.SetActive(true);
        u.enabled = true;
        PrefabSingleton<BattleController>.instance.addActiveUnit(u);
    }
    public virtual void enableUnits()
    {
        foreach (var u in m_troopToDeploy.m_units)
        {
            enableUnit(u);
        }
    }
	void Deploy()
	{
		if (m_troopToDeploy == null)
			return;

        // A retreat signalled after scheduling cancels the deployment, and the units are not
        // enabled.
        if (globalretreat)
            return;
        enableUnits();
		PrefabSingleton<BattleController>.instance.RealDeploy(m_troopToDeploy, new Vector2(transform.position.x, transform.position.z), m_startPos);
		Singleton<GameController>.instance.gcp.RealDeploy();

		if(m_deploySound)
			MasterAudio.PlaySound3DAtVector3AndForget (m_deploySound.name, transform.position);
		if (m_flyAwaySound)
		{
			if (m_flyInSoundResult != null && m_flyInSoundResult.SoundPlayed)
				m_flyInSoundResult.ActingVariation.FadeOutNow(0.1f);
			if (m_hoverSoundResult != null && m_hoverSoundResult.SoundPlayed)
				m_hoverSoundResult.ActingVariation.FadeOutNow(0.1f);
			MasterAudio.PlaySound3DFollowTransform (m_flyAwaySound.name, transform, 1.0f);
		}
    }
}
