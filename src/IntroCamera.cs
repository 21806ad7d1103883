using UnityEngine;

/// <summary>
/// Marks the camera of the intro scene, so the game can reach it globally; destroy() removes it
/// when the game restarts.
/// </summary>
[RequireComponent(typeof(Camera))]
public class IntroCamera : BasicSingleton<IntroCamera>
{
}
