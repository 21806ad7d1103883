using UnityEngine;

/// <summary>
/// Sits on a renderer of an effect whose material is animated by its owner (ScaffShield): the owner
/// hands its material instance over, so every renderer shows the same animated copy.
/// </summary>
public class Material_anim_helper : MonoBehaviour
{
	public void SetMaterial(Material material)
	{
		GetComponent<Renderer>().sharedMaterial = material;
	}
}
