/*
 * Registers itself as the playfield's spaceport marker on Awake and draws a cyan 8 by 2 by 8 wire
 * box in the editor.
 */
using UnityEngine;

public class SpaceportMarker : MonoBehaviour
{
    void Awake()
    {
        Playfield.m_spaceportMarker = this;
    }

    void OnDrawGizmos()
    {
        Gizmos.color = new Color(0.0f, 1.0f, 1.0f, 1.0f);
        Gizmos.DrawWireCube(transform.position, new Vector3(8.0f, 2.0f, 8.0f));
    }
}
