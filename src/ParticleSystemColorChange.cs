/*
 * Gives this particle system a start colour that matches the terrain type. It picks one of two
 * inspector colours per type, each with an even chance. In builds the type is read from CWTerrain
 * when one exists; in the editor the inspector value is kept.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class ParticleSystemColorChange : MonoBehaviour
{
    public Color asteroid1;
    public Color asteroid2;
    public Color desert1;
    public Color desert2;
    public Color ice1;
    public Color ice2;
    public Color jungle1;
    public Color jungle2;
    public CWTerrain.Type terrainType;

    // Use this for initialization
    void Start()
    {
        if (Application.isEditor)
        {
            if (CWTerrain.isCreated())
            {
            }
        }
        else
        {
            if (CWTerrain.isCreated())
            {
                terrainType = CWTerrain.instance.m_type;
            }
        }

        Color tmpColor1 = Color.black;
        Color tmpColor2 = Color.black;

        // A terrain type outside these four cases leaves both colours black.
        switch (terrainType)
        {
            case CWTerrain.Type.Asteroid:
                {
                    tmpColor1 = asteroid1;
                    tmpColor2 = asteroid2;
                    break;
                }
            case CWTerrain.Type.Ice:
                {
                    tmpColor1 = ice1;
                    tmpColor2 = ice2;
                    break;
                }
            case CWTerrain.Type.Jungle:
                {
                    tmpColor1 = jungle1;
                    tmpColor2 = jungle2;
                    break;
                }
            case CWTerrain.Type.Mars:
                {
                    tmpColor1 = desert1;
                    tmpColor2 = desert2;
                    break;
                }
        }

        // Random.value above 0.5 picks the first colour, otherwise the second, so each has about
        // half the chance.
        GetComponent<ParticleSystem>().startColor = (Random.value > 0.5f) ? tmpColor1 : tmpColor2;
    }
}
