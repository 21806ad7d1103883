/*
 * On Start, reads the current terrain type from the CWTerrain singleton and shows the matching
 * graphics object while hiding the other three. If the singleton has not been created, it logs an
 * error and leaves every object as it was. ChangeObject can also be called later to switch the
 * look.
 */
using UnityEngine;

public class NPCUndestroyable : MonoBehaviour {

    public GameObject AsteroidGraphics;
    public GameObject IceGraphics;
    public GameObject JungleGraphics;
    public GameObject MarsGraphics;

    void Start () {
        if(BasicSingleton<CWTerrain>.isCreated()){
            ChangeObject(BasicSingleton<CWTerrain>.instance.m_type);
        }else{
            Debug.LogError("CwTerrain.instance is null");
        }
	}

    /// <summary>
    /// A type not covered by the four cases changes nothing. Each case sets all four objects, so
    /// every referenced GameObject must be assigned.
    /// </summary>
    public void ChangeObject(CWTerrain.Type inputType){
        switch(inputType){
            case CWTerrain.Type.Asteroid:
                AsteroidGraphics.SetActive(true);
                IceGraphics.SetActive(false);
                JungleGraphics.SetActive(false);
                MarsGraphics.SetActive(false);
                break;

            case CWTerrain.Type.Ice:
                AsteroidGraphics.SetActive(false);
                IceGraphics.SetActive(true);
                JungleGraphics.SetActive(false);
                MarsGraphics.SetActive(false);
                break;

            case CWTerrain.Type.Jungle:
                AsteroidGraphics.SetActive(false);
                IceGraphics.SetActive(false);
                JungleGraphics.SetActive(true);
                MarsGraphics.SetActive(false);
                break;

            case CWTerrain.Type.Mars:
                AsteroidGraphics.SetActive(false);
                IceGraphics.SetActive(false);
                JungleGraphics.SetActive(false);
                MarsGraphics.SetActive(true);
                break;
        }
    }
}
