/*
 * Spins the object about its local axes at X_axis, Y_axis and Z_axis degrees per second.
 */
using UnityEngine;

public class rotateGalaxy : MonoBehaviour {

	public float X_axis;
	public float Y_axis;
	public float Z_axis;

	void Awake() {

	}

	void LateUpdate () {
		transform.Rotate (X_axis * Time.deltaTime, Y_axis * Time.deltaTime,Z_axis * Time.deltaTime, Space.Self);
	}
}
