/*
 * Vehicle state holding tread, retreat and shoot-while-moving clips, a retreat speed multiplier,
 * and a random voice timer. Each call to updateRandomVoice either counts m_voiceTimer down by
 * Time.deltaTime or, once it reaches zero, plays the voice and rolls a new delay.
 */
using System;
using DarkTonic.MasterAudio;
using UnityEngine;

[AddComponentMenu("CW/States/Vehicle/MovingVehicleState")]
[Serializable]
public class MovingVehicleState : VehicleState {
    public AnimationClip m_leftTread;
    public AnimationClip m_rightTread;
    public AnimationClip[] m_retreatAnimations;
    public AnimationClip[] m_movingWhileShootAnimations;

    public GameObject m_idleMovingVoiceSound;
    [Tooltip("X is the time minimum, Y is the time maximum. If any value is zero, voice won't play!")]
    public Vector2 m_minMaxRandomVoiceDelay;
    /// <summary>
    /// Doubles as a flag: float.MinValue marks a fresh state, so the first expiry skips playing,
    /// and float.MaxValue marks the voice switched off.
    /// </summary>
    private float m_voiceTimer = float.MinValue;

    public float m_retreatSpeedMultiplier = 2.0f;
    public void updateRandomVoice()
    {
        if (m_voiceTimer == float.MaxValue)
        {
            return;
        }

        if (m_voiceTimer <= 0)
        {
            if (m_minMaxRandomVoiceDelay.x <= 0 || m_minMaxRandomVoiceDelay.y <= 0 || m_idleMovingVoiceSound == null)
            {
                // Nothing else in this class resets the timer, so the voice stays off from here
                // on.
                m_voiceTimer = float.MaxValue;
            }
            else
            {
                // On the first pass the timer is still MinValue, so nothing plays and only the
                // delay is armed.
                if(m_voiceTimer != float.MinValue && MasterAudio.SoundGroupExists(m_idleMovingVoiceSound.name)) //Don't play voice if state was just changed!
                    MasterAudio.PlaySoundAndForget(m_idleMovingVoiceSound.name);
                // With a delay of (3, 8), the next play comes 3 to 8 seconds later.
                m_voiceTimer = UnityEngine.Random.Range(m_minMaxRandomVoiceDelay.x, m_minMaxRandomVoiceDelay.y);
            }
        }
        else
        {
            m_voiceTimer -= Time.deltaTime;
        }
    }
}
