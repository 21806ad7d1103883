/*
 * Plays unit voice lines through MasterAudio sound groups while throttling them globally. Each
 * voice played locks out all others until m_minTimeBetweenVoices plus its own delay has passed,
 * then Invoke calls enableVoice to unlock; requests made during the lockout are dropped, not
 * queued. reset unlocks at once.
 */
using UnityEngine;



using DarkTonic.MasterAudio;

[PrefabAttribute("managers/UnitVoiceManager", true)]
public class UnitVoiceManager : PrefabSingleton<UnitVoiceManager> {

	/// ////////////////////////////////////////////////////////////////////////////////
	/// MEMBERS
	/// ////////////////////////////////////////////////////////////////////////////////

	private bool m_isVoiceEnabled = true;

	/// <summary>
	/// Lockout in seconds; with 2 and a delay of 0.5 no other voice can start for 2.5 seconds.
	/// </summary>
	public float m_minTimeBetweenVoices = 2.0f;

	/// ////////////////////////////////////////////////////////////////////////////////
	///  FUNCTIONS
	/// ////////////////////////////////////////////////////////////////////////////////

	public void reset()
	{
		m_isVoiceEnabled = true;
	}


	public bool hasVoice(Unit u, string voice )
	{
		// The group name is the unit's typeName followed by the voice; if no such group exists,
		// the same name plus "/voice" is tried.
		string n = u.typeName + voice;
		if(MasterAudio.SoundGroupExists(n))
			return true;

		n += "/voice";
		if(MasterAudio.SoundGroupExists(n))
			return true;
		
		return false;
	}
	private void enableVoice()
	{
		m_isVoiceEnabled = true;
	}


	public void playVoice( Unit u , string voice , float delay = 0.0f)
	{
		if(!m_isVoiceEnabled || u == null)
			return;

		m_isVoiceEnabled = false;
		// Invoke finds enableVoice by its name string, so renaming that method silently stops the
		// unlock.
		Invoke("enableVoice", m_minTimeBetweenVoices + delay);

		// Passing the unit's transform places the sound at the unit; the overload below plays it
		// without a position.
		CWUtil.playSoundGroup(u.typeName + voice, delay, u.transform);
	}


	public void playVoice(string voice, float delay = 0.0f )
	{
		if(!m_isVoiceEnabled || string.IsNullOrEmpty(voice))
			return;

		m_isVoiceEnabled = false;
		Invoke("enableVoice", m_minTimeBetweenVoices + delay);

		CWUtil.playSoundGroup(voice, delay);
	}
}
