/*
 * Uses a slider as an on/off switch: while grabbed, the slider position sets the state; otherwise
 * the slider eases toward 0 or 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class SlidingToggle : MonoBehaviour {
	public delegate void ValueChangedDelegate(bool value);
	public ValueChangedDelegate onValueChanged;
	
	[SerializeField] private Slider m_slider;
	[SerializeField] private float m_lerpFactor = 1;

	[HideInInspector] public bool m_instant;
	[HideInInspector] public bool m_grabbed {get;set;}

	/// <summary>
	/// Fires onValueChanged only when the state actually flips; 0.5 counts as on.
	/// </summary>
	public bool isOn {
		get { return m_targetValue >= 0.5f; }
		set {
			bool current = m_targetValue >= 0.5f;
			if(current != value) {
				m_targetValue = value ? 1 : 0;
				if(onValueChanged != null) {
					onValueChanged(value);
				}
			}
		}
	}

	private float m_targetValue;

	/// <summary>
	/// Called at class instantiation time.
	/// </summary>
	private void Awake() {
	}
	
	/// <summary>
	/// Called every frame while the object is active.
	/// </summary>
	private void Update() {
		if(m_grabbed) {
			isOn = m_slider.value >= 0.5f;
		} else {
			// With m_instant set, t is 1 and the slider snaps at once.
			m_slider.value = Mathf.Lerp(m_slider.value, m_targetValue, m_instant ? 1 : m_lerpFactor * Time.deltaTime);
		}
	}
}
