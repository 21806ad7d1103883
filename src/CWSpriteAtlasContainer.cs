/*
 * Holds the serialized sprites of one atlas, plus an unserialized scratch list.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class CWSpriteAtlasContainer : MonoBehaviour
{
    [SerializeField]
    public Sprite[] m_sprites;

    [System.NonSerialized]
    [HideInInspector]
    public List<Sprite> m_tempList;
}
