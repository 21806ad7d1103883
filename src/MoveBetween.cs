/*
 * Keeps a PathfinderAgent wandering between 2D waypoints: after a one-second delay it sends the
 * agent to a random waypoint, and each reached or invalid destination triggers another random
 * pick.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof (PathfinderAgent))]
public class MoveBetween : MonoBehaviour {

	private PathfinderAgent m_agent;

	public PathfinderAgent agent {
		get {
			if (!m_agent) {
				m_agent = this.GetComponent<PathfinderAgent>();
			}
			return m_agent;
		}
	}

	public List<Vector2> m_wayPoints = new List<Vector2>();
	void OnEnable() {
		// Subscribing here and unsubscribing in OnDisable means a disabled component stops
		// chaining new destinations.
		agent.m_onDestinationReached += moveRandom;
		agent.m_onDestinationInvalid += moveRandom;
	}
	void OnDisable() {
		agent.m_onDestinationReached -= moveRandom;
		agent.m_onDestinationInvalid -= moveRandom;
	}
	
	IEnumerator Start () {
		yield return new WaitForSeconds(1f);
		if (m_wayPoints.Count > 0) {
			moveRandom();
		}
	}
	
	void moveRandom () {
		agent.setDestination(m_wayPoints[Random.Range(0, m_wayPoints.Count)], null, true);
	}


	void OnDrawGizmosSelected () {
		for (int i=0; i<m_wayPoints.Count; i++) {
			Gizmos.DrawSphere(m_wayPoints[i], 0.05f);
		}
	}
}
