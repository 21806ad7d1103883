/*
 * Applies ambient light presets when inspector flags are set, checking them on every frame. The
 * intro flag clears itself, so intro settings are applied once. The game-mode flag stays set, so
 * game lighting and enabling ControllerToEnable are repeated every frame, and ControllerToEnable
 * must be assigned before the flag is set.
 */
using UnityEngine;

public class IntroCamHelper : MonoBehaviour
{

    public bool SetToGameMode = false;
    public PlayfieldCameraController ControllerToEnable;
    public bool SetLightsToIntroMode = false;

    public float AmbientStrengthForGame = 1.0f;
    public Color AmbientColorForGame = Color.grey;

    public float AmbientStrengthForIntro = 1.0f;
    public Color AmbientColorForIntro = Color.grey;

    void Start()
    {

    }

    void Update()
    {
        if (SetLightsToIntroMode)
        {
            RenderSettings.ambientLight = AmbientColorForIntro;
            RenderSettings.ambientIntensity = AmbientStrengthForIntro;
            SetLightsToIntroMode = false;
        }

        if (SetToGameMode)
        {
            RenderSettings.ambientLight = AmbientColorForGame;
            RenderSettings.ambientIntensity = AmbientStrengthForGame;
            ControllerToEnable.enabled = true;
        }
    }
}
