/*
 * Shows a value as a fill bar, clamping it to the maximum and tinting the fill with the colour
 * range the value has reached.
 */
using UnityEngine;

[ExecuteInEditMode]
public class HPBarController : MonoBehaviour {
	[System.Serializable]
	public class ColorRange {
		[Range(0f, 1f)]
		public float minimumPercent; // Percentage as value between 0 and 1. 
		public Color color = Color.white;
	}

	public ColorRange[] colorRanges;
	public UnityEngine.UI.Image fillImage;

	public float value = 1.0f;

	[Space(1.0f)]
	public float maxValue = 1.0f;

	public bool useColorRanges = true;

	public void setValue(float newValue, float newMaxValue) {
		maxValue = newMaxValue;
		value = Mathf.Clamp(newValue, 0.0f, maxValue);

		if (fillImage == null)
			return;

		if (useColorRanges) {
			ColorRange validColorRange = null;
			// Ranges must be in ascending minimumPercent order: the scan keeps the last one met
			// and stops at the first one missed. For example, thresholds 0, 0.3 and 0.6 at a value
			// of 45 of 100 pick 0.3.
			for (int index = 0; index < colorRanges.Length; ++index) {
				float minimumPercentRequired = colorRanges[index].minimumPercent;
				if (value >= maxValue * minimumPercentRequired) {
					validColorRange = colorRanges[index];
				} else {
					break;
				}
			}

			if (validColorRange != null) {
				fillImage.color = validColorRange.color;
			}

		}
        
		// A zero maximum is skipped to avoid dividing by zero.
		if (maxValue > 0) {
			fillImage.fillAmount = value / maxValue;
		}
	}
}
