/*
 * Orbits the camera around point about the downward axis. The rate is accel evaluated at the
 * elapsed time, times speedMod, in degrees per second. The camera also turns toward the point,
 * with the turn capped by the same rate using speedMod's absolute value, so a negative speedMod
 * reverses the orbit but still lets the camera turn.
 */
using UnityEngine;

public class IntroCameraRotator : MonoBehaviour {

	public Transform point;
	public AnimationCurve accel;

	public Vector3 wantedPosition;
	public Vector3 wantedRotation;

	private float startTime;

	public float speedMod = 10;

	void Start()
	{
		startTime = Time.time;
	}

	void Update()
	{
		transform.RotateAround(
			point.position,
			new Vector3(0, -1, 0),
			accel.Evaluate(Time.time - startTime) * Time.deltaTime * speedMod
		);


		 // wantedPosition and wantedRotation only record the result of each frame; nothing here
		 // reads them back.
		 wantedPosition = transform.position;

		transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(point.transform.position - transform.position), accel.Evaluate(Time.time - startTime) * Time.deltaTime * Mathf.Abs(speedMod));
		wantedRotation = transform.rotation.eulerAngles;

	}

	void OnDrawGizmos()
	{
		// Editor-only guide that draws the view direction 1000 units ahead.
		Gizmos.DrawLine(transform.position, transform.position + transform.forward * 1000);
	}
}
