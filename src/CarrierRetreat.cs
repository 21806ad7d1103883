/*
 * Animates a pickup vehicle for a drop zone slot through three phases held in state: flying in,
 * hovering until the slot's retreating units are gone, then flying away and destroying itself. The
 * first frame plays Fly_in and schedules leave after that clip's length. leave switches to the
 * Hower clip and sets the slot's occupied value. Each CWUpdate scales clip speeds in replay mode
 * and polls the battle controller's retreat flag for the slot. Slot must be assigned before the
 * first frame, because leave and the poll both read it.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using Debug = DebugEx;

public class CarrierRetreat : CWUpdatable
{
    /// <summary>
    /// 0 means flying in, 1 hovering and polling, 2 flying away; only leave and CWUpdate advance
    /// it.
    /// </summary>
    int state = 0;
    public GameObject m_flyInSound;
    public GameObject m_hoverSound;
    public GameObject m_flyAwaySound;
    PlaySoundResult m_flyInSoundResult;
    PlaySoundResult m_hoverSoundResult;
    public DropZoneSlot Slot
    {
        set
        {
            m_Slot = value;
        }
    }
    

    public override void CWOnFirstFrame()
    {
        Animation anim = GetComponent<Animation>();
        if (anim != null)
        {
            AnimationState anim_in = anim["Fly_in"];
            AnimationState anim_hower = anim["Hower"];
            AnimationState anim_out = anim["Fly_away"];
            if (anim_in != null)
            {
                anim_in.wrapMode = WrapMode.Once;
                anim.Play(anim_in.name);
                // Loop keeps the hover going for the whole of phase 1, and Once lets isPlaying
                // turn false after Fly_away so phase 2 can finish.
                if (anim_hower != null)
                    anim_hower.wrapMode = WrapMode.Loop;
                if (anim_out != null)
                    anim_out.wrapMode = WrapMode.Once;
            }
        }

        MasterAudio.StopAllSoundsOfTransform(transform);
        if (m_flyInSound)
            m_flyInSoundResult = MasterAudio.PlaySound3DFollowTransform(m_flyInSound.name, transform, 1.0f);

        state = 0;
        // leave is scheduled for the length of the Fly_in clip in seconds.
        CWInvoke(leave, anim["Fly_in"].length);
    }

	public void leave()
    {
        Animation anim = GetComponent<Animation>();
        anim.Play("Hower");
        state = 1;
        m_Slot.occupied = 10000;

        if (m_hoverSound)
        {
            if (m_flyInSoundResult != null && m_flyInSoundResult.SoundPlayed)
                m_flyInSoundResult.ActingVariation.FadeOutNow(0.1f);
            m_hoverSoundResult = MasterAudio.PlaySound3DFollowTransform(m_hoverSound.name, transform, 1.0f);
        }
    }

    public override void CWLateUpdate()
    {
    }
    public override void CWUpdate()
    {
        Animation anim = GetComponent<Animation>();
        if (Singleton<GameController>.instance.m_playMode == GameCommandProcessor.Mode.Replay)
        {
            foreach (AnimationState s in anim)
            {
                // Every clip's speed follows the replay speed, whereas Carrier changes only its
                // default clip.
                s.speed = Singleton<GameController>.instance.gcp.replaySpeed;
            }
        }
        switch (state)
        {
            case 0:
                {
                    break;
                }
            case 1:
                {
                    //we should check if there're units yet
                    if (checkRetreatingUnits())
                    {
                        // Fly-away starts only when checkRetreatingUnits returns true; the
                        // fly-away sound's result is stored in m_flyInSoundResult.
                        state = 2;
                        anim.Play("Fly_away");

                        if (m_flyAwaySound)
                        {
                            if (m_flyInSoundResult != null && m_flyInSoundResult.SoundPlayed)
                                m_flyInSoundResult.ActingVariation.FadeOutNow(0.1f);
                            if (m_hoverSoundResult != null && m_hoverSoundResult.SoundPlayed)
                                m_hoverSoundResult.ActingVariation.FadeOutNow(0.1f);
                            m_flyInSoundResult = MasterAudio.PlaySound3DFollowTransform(m_flyAwaySound.name, transform, 1.0f);
                        }
                    }
                    break;
                }
            case 2:
                {
                    //destroy immediately after fly away animation ends
                    if (!anim.isPlaying)
                    {
                        kill();
                    }
                    break;
                }
        }
    }
    DropZoneSlot m_Slot;

    bool checkRetreatingUnits()
    {
        BattleController ctrlr = PrefabSingleton<BattleController>.instance;
        // The flag is cleared as soon as it is seen, even when units remain, so later calls return
        // false until the flag is raised again.
        if (ctrlr.isUnitRetreated(m_Slot))
        {
            
            ctrlr.clearUnitRetreatFlag(m_Slot);
            //find retreating unit(s)
            foreach (var u in ctrlr.activeUnits)
            {
                // Any active unit whose troop still uses this slot keeps the carrier hovering.
                if (u.Troop.m_dropzoneSlot == m_Slot)
                {
                    return false;
                }
            }
            return true;
        }
        return false;
    }
    void kill()
    {
        Destroy(gameObject);
    }
}
