using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;

/// <summary>
/// Modifies an attached Text's content to make it look as if it were typed letter by letter in a slow, cinematic manner.
/// </summary>
public class SlowTyper : MonoBehaviour {
	[Header("Animation")]
	[Tooltip("0 means instant")] [Range(0, 0.1f)] public float m_typeRate = 0.01f;
	public bool m_alwaysShowFullText;
	[Range(0.01f, 0.2f)] public float m_spectrumBarNewValueRate = 0.05f;
	[Range(0.01f, 0.2f)] public float m_spectrumBarRefreshRate = 0.01f;
	[Range(0.01f, 0.2f)] public float m_spectrumBarDecayRate = 0.05f;
	public float m_volumeBar1Value = 0.05f;
	public float m_volumeBar15Value = 0.95f;
	public Animator m_animatorToNotify;
	
	[Space(10)]
	public Slider[] m_sliders;
	public Image[] m_fillImages;
	
	public Sprite[] m_randomWaveSources;
	public Image[] m_randomWaveTargets;

	[Space(10)]
	public Image[] m_spectrumBars;

	[Space(10)]
	public Image m_volumeBar;

	private string m_fullText;
	private Text m_text;
	private bool m_paused;
	private float m_fCursor;
	private float m_progressPercent;
	private PlaySoundResult m_playSoundResult;

	private void Awake() {
		m_text = GetComponent<Text>();
	}
	
	private void Update() {
		if(m_text == null) {
			// Already destroyed means already unnecessary :)
			return;
		}

		if(m_animatorToNotify) {
			m_animatorToNotify.SetBool("SlowTyper finished", m_progressPercent >= 1);
		}

		// True only on frames that cross a multiple of the refresh period, because the wrapped
		// time drops below last frame's wrapped time.
		if(Mathf.Repeat(Time.time, m_spectrumBarRefreshRate) < Mathf.Repeat(Time.time - Time.deltaTime, m_spectrumBarRefreshRate)) {
			bool incrementBar = isTypingInProgress() && !m_paused && Mathf.Repeat(Time.time, m_spectrumBarNewValueRate) < Mathf.Repeat(Time.time - Time.deltaTime, m_spectrumBarNewValueRate);
			bool decrementBar = Mathf.Repeat(Time.time, m_spectrumBarDecayRate) < Mathf.Repeat(Time.time - Time.deltaTime, m_spectrumBarDecayRate);
			foreach(Image b in m_spectrumBars) {
				if(b == null) {
					// A missing bar ends the whole Update, so text typing stops for that frame as
					// well; keep the array free of empty entries.
					return;
				}
				if(decrementBar) {
					// Bars fall in 0.2 steps and rise to a random multiple of 0.2, so fills stay
					// in fifths from 0 to 1.
					b.fillAmount = Mathf.Clamp01(b.fillAmount - 0.2f);
				}
				// Each bar gets a new peak on about half of the new-value ticks, and only while
				// unpaused typing continues.
				if(incrementBar && Random.Range(0, 2) != 0) {
					b.fillAmount = Mathf.Max(b.fillAmount, Random.Range(0, 6) * 0.2f);
				}
			}
		}

		if(string.IsNullOrEmpty(m_fullText)) {
			m_text.text = string.Empty;
			return;
		}

		if(m_paused) {
			return;			
		}

		if(m_typeRate == 0) {
			m_text.text = m_fullText;
			CWUtil.changeCaseIfNeeded(m_text);
			return;
		}

		int oldChars = Mathf.FloorToInt(m_fCursor);

		// With a playing voice clip the cursor follows playback position, so text finishes with
		// the audio rather than the type rate.
		if(m_playSoundResult != null && m_playSoundResult.ActingVariation != null && m_playSoundResult.ActingVariation.VarAudio != null) {
			if(m_playSoundResult.ActingVariation.VarAudio.isPlaying && m_playSoundResult.ActingVariation.VarAudio.clip != null) {
				m_fCursor = Mathf.InverseLerp(0, m_playSoundResult.ActingVariation.VarAudio.clip.length, m_playSoundResult.ActingVariation.VarAudio.time) * m_fullText.Length;
			} else {
				if(!Mathf.Approximately(m_fCursor, m_fullText.Length)) {
					// Once the voice stops or has no clip, the text is completed at once.
					m_fCursor = m_fullText.Length; // Force text to finish
				}
			}
		} else {
			// Without audio, one character appears every type-rate seconds, e.g. 0.01 gives 100
			// characters per second.
			m_fCursor += Time.deltaTime / m_typeRate;
		}

		int newChars = Mathf.FloorToInt(m_fCursor);

		m_progressPercent = Mathf.Clamp01((float)m_fCursor / m_fullText.Length);

		if(newChars < m_fullText.Length) {
			// The cursor mark is shown only while typing; the full text is written once, on the
			// frame the cursor reaches the end.
			m_text.text = m_alwaysShowFullText ? m_fullText : m_fullText.Substring(0, newChars) + "|";
			CWUtil.changeCaseIfNeeded(m_text);
		} else if(oldChars < m_fullText.Length) {
			m_text.text = m_fullText;
			CWUtil.changeCaseIfNeeded(m_text);
		}

		foreach(Slider s in m_sliders) {
			if(s != null) {
				s.normalizedValue = m_progressPercent;
			}
		}

		foreach(Image i in m_fillImages) {
			if(i != null) {
				i.fillAmount = m_progressPercent;
			}
		}
	}

	/// <summary>
	/// Sets the text to be typed
	/// </summary>
	/// <param name="newText">New text.</param>
	public void setText(string newText, PlaySoundResult playSoundResult, bool autoStart = true) {
		m_playSoundResult = playSoundResult;
		m_fullText = newText;
		m_fCursor = 0;
		// With autoStart false the text is prepared but waits for resume().
		m_paused = !autoStart;
		
		if(m_text != null && !string.IsNullOrEmpty(m_fullText)) {
			if(m_typeRate == 0) {
				m_text.text = m_fullText;
				CWUtil.changeCaseIfNeeded(m_text);
				m_fCursor = m_fullText.Length;
				m_progressPercent = 1;
			} else {
				m_text.text = m_alwaysShowFullText ? m_fullText : string.Empty;
				CWUtil.changeCaseIfNeeded(m_text);
				m_progressPercent = 0;
			}
		}

		if(m_randomWaveSources.Length > 0 && m_randomWaveTargets.Length > 0) {
			Sprite newWave = m_randomWaveSources[Random.Range(0, m_randomWaveSources.Length)];
			foreach(Image i in m_randomWaveTargets) {
				if(i) {
					i.sprite = newWave;
				}
			}
		}

		if(m_volumeBar) {
			// We multiply the steps so that the values are between m_volumeBar1Value and m_volumeBar15Value, yet still at evenly spaced steps.
			float valueStep = Random.Range(1, 16) / 15f;
			if(valueStep != 1) {
				valueStep = Mathf.Lerp(m_volumeBar1Value, m_volumeBar15Value, valueStep);
			}
			m_volumeBar.fillAmount = valueStep;
		}
	}
	
	/// <summary>
	/// Pauses the typing at the current position.
	/// </summary>
	public void pause() {
		m_paused = true;
	}

	/// <summary>
	/// Resumes the paused typed writer animation
	/// </summary>
	public void resume() {
		m_paused = false;
	}

	/// <summary>
	/// Displays the full text and stops the animation.
	/// </summary>
	public void skipTyping() {
		if(!string.IsNullOrEmpty(m_fullText)) {
			// A playing voice is faded out quickly and dropped, so Update no longer moves the
			// cursor from it.
			if(m_playSoundResult != null && m_playSoundResult.ActingVariation != null && m_playSoundResult.ActingVariation.VarAudio != null && m_playSoundResult.ActingVariation.VarAudio.isPlaying) {
				m_playSoundResult.ActingVariation.FadeOutNow(0.1f);
				m_playSoundResult = null;
			}
			m_fCursor = m_fullText.Length;
			m_text.text = m_fullText;
			CWUtil.changeCaseIfNeeded(m_text);
			m_progressPercent = 1;
		}
	}
	
	/// <summary>
	/// Determines whether this instance has more text to type.
	/// </summary>
	/// <returns><c>true</c> if this instance has more text to type; otherwise, <c>false</c>.</returns>
	public bool isTypingInProgress() {
		// Empty or missing text counts as finished.
		return !string.IsNullOrEmpty(m_fullText) && Mathf.FloorToInt(m_fCursor) < m_fullText.Length;
	}
}
