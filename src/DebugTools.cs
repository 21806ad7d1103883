/*
 * An empty MonoBehaviour component with an empty public constructor.
 */
using UnityEngine;


public class DebugTools : MonoBehaviour {

	public DebugTools()
	{
	}
}
