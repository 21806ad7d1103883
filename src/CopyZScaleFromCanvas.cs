/*
 * Every frame, including in edit mode, copies the canvas's x scale into this object's z scale.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CopyZScaleFromCanvas : MonoBehaviour {

	public Canvas					   m_canvas;

	void Update() {
		if (m_canvas) {
			var scale = this.transform.localScale;
			scale.z = m_canvas.transform.localScale.x;
			this.transform.localScale = scale;
		}
	}
}
