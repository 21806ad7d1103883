/*
 * Shows a slider's normalized value, times a fixed factor and maxValue, rounded and clamped to
 * 0..maxValue.
 */
using UnityEngine.UI;
using UnityEngine;

public class DebugSetSliderText : MonoBehaviour
{
	public Text text;
	public int maxValue = 300000;

	public void updateUraniumText(float normalizedValue)
	{
		if (text)
		{
			text.text = Mathf.Clamp(Mathf.RoundToInt(normalizedValue * 1.012123f * maxValue),0,maxValue).ToString();
		}
	}
}
