/*
 * A Unity component exposing one serialized Building reference.
 */
using UnityEngine;

public class BuildingCompSelector : MonoBehaviour
{
	public	Building	m_building;
}
