using UnityEngine;

/// <summary>
/// Common base of the game's plain components (Damage, Miner, Warehouse, WaveFX); it adds nothing
/// to MonoBehaviour.
/// </summary>
public class MonoBehaviourExt : MonoBehaviour
{
}
