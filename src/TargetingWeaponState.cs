/*
 * Poses a weapon by sampling rotation clips at times proportional to angles, and starts or fades a
 * 3D ambient sound that follows this object. set goes through every non-null vertical clip and
 * then every horizontal clip. Each clip is enabled, sampled once at full weight on layer 0, and
 * disabled again, so the pose holds without the clip playing on. playAmbient keeps the sound
 * result, which stopAmbient later fades out.
 */
using System;
using DarkTonic.MasterAudio;
using UnityEngine;

[AddComponentMenu("CW/States/Weapon/TargetingWeaponState")]
[Serializable]
public class TargetingWeaponState : WeaponState {
	public AnimationClip[] m_verticalRotClips;
	public AnimationClip[] m_horizontalRotClips;

	public GameObject m_ambientSound;
	/// <summary>
	/// The result of the last playAmbient call; stopAmbient fades it but does not clear it.
	/// </summary>
	PlaySoundResult m_sfxRes;

	public void set(Animation animCtrl, float horAngle, float vertAngle) {
		foreach (AnimationClip vertRodClip in m_verticalRotClips) {
			if(vertRodClip != null) {
				// One clip length covers 360 degrees. With a 2 s clip and -90 degrees the time is
				// -0.5 s, which wraps to 1.5 s.
				float sampleTime = vertRodClip.length / 360.0f * vertAngle;
				if(sampleTime < 0.0f) {
					sampleTime += vertRodClip.length;
				}
				animCtrl.clip = vertRodClip;
				AnimationState animationState = animCtrl[animCtrl.clip.name];
				if(animationState != null) {
					animationState.enabled = true;
					animationState.blendMode = AnimationBlendMode.Blend;
					animationState.weight = 1.0f;
					animationState.layer = 0;
					animationState.time = sampleTime;
					animCtrl.Sample();
					animationState.enabled = false;
				}
			}
		}

		foreach (AnimationClip horRodClip in m_horizontalRotClips) {
			if(horRodClip != null) {
				// Same mapping as the vertical clips, driven by horAngle.
				float sampleTime = horRodClip.length / 360.0f * horAngle;
				if(sampleTime < 0.0f) {
					sampleTime += horRodClip.length;
				}
				animCtrl.clip = horRodClip;
				AnimationState animationState = animCtrl[animCtrl.clip.name];
				if(animationState != null) {
					animationState.enabled = true;
					animationState.blendMode = AnimationBlendMode.Blend;
					animationState.weight = 1.0f;
					animationState.layer = 0;
					animationState.time = sampleTime;
					animCtrl.Sample();
					animationState.enabled = false;
				}
			}
		}
	}

	public void playAmbient() {
        if (m_ambientSound != null)
        {
            // The sound group is looked up by the ambient sound object's name.
            m_sfxRes = MasterAudio.PlaySound3DFollowTransform(m_ambientSound.name, transform);
        }
	}

	public void stopAmbient() {
		if(m_sfxRes != null) {
			m_sfxRes.ActingVariation.FadeOutNow();
		}
	}
}
