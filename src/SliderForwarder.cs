/*
 * Mirrors a source slider's normalized position onto an optional slider and an optional image
 * fill, each remapped into its own range.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Links a foreign slider or image  fill value to its own existing one
/// </summary>
[ExecuteInEditMode]
public class SliderForwarder : MonoBehaviour {
	
	[SerializeField] private Slider m_sourceSlider;
	[SerializeField] private Image m_fillImage;
	[SerializeField, Range(0, 1)] private float m_fillImageMin = 0, m_fillImageMax = 1;
	[SerializeField] private Slider m_realSlider;
	[SerializeField, Range(0, 1)] private float m_realSliderMin = 0, m_realSliderMax = 1;
	
	/// <summary>
	/// Does nothing without a source slider; otherwise reads its normalized value, e.g. source at
	/// 0.5 with a 0.2–0.6 range yields 0.4.
	/// </summary>
	public void setSliderAndImageFill(float value) {
		if(m_sourceSlider == null) {
			return;
		}
		
		float normalizedSourceValue = m_sourceSlider.normalizedValue;
		if(m_realSlider != null) {
			m_realSlider.value = Mathf.Lerp(m_realSliderMin, m_realSliderMax, normalizedSourceValue);
		}
		if(m_fillImage != null) {
			m_fillImage.fillAmount = Mathf.Lerp(m_fillImageMin, m_fillImageMax, normalizedSourceValue);
		}
	}
	
}
