/*
 * Reads a pad number from 1 to 8 out of the object's name, registers with Playfield under a
 * zero-based index, and finds unit marker children by name.
 */
using UnityEngine;

public class LandingPadMarker : MonoBehaviour
{
  [HideInInspector]
  public int m_index = -1;

  void Awake()
  {
    // Non-digits give -1, so "Pad3x" falls back to its second-to-last character; "Pad3" yields 3,
    // stored as 2.
    m_index = (int)char.GetNumericValue(name, name.Length - 1);
    if (m_index > 8 || m_index < 1)
      m_index = (int)char.GetNumericValue(name, name.Length - 2);

    if (m_index > 8 || m_index < 1)
    {
      Debug.LogWarning("LandingPadMarker: Invalid index in name!!!");

      return;
    }

    m_index--;

    Playfield.SetLandingPadMarker(m_index, this);
  }

  void OnDrawGizmos()
  {
    Gizmos.color = new Color(1, 1, 1, 1);
    Gizmos.DrawWireCube(transform.position, new Vector3(4, 4, 4));
  }

  public Transform getUnitMarkerTransform(string typeName, int idx)
  {
    // For typeName "Tank" and idx 0, finds child path "Tank/Tank_0".
    return transform.Find(typeName + "/" + typeName + "_" + idx);
  }
}
