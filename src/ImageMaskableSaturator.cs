using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Inherited class from UnityEngine.UI.Image to support dynamic effects on Image elements
/// </summary>
public class ImageMaskableSaturator : Image
{
	/// <summary>
	/// Called with every modified material that the UI builds for this image.
	/// </summary>
	public delegate void ChangeMaterial(Material material);

	public ChangeMaterial onMaterialChanged;

	/// <summary>
	/// Listeners see the final material after masking has been applied.
	/// </summary>
	public override Material GetModifiedMaterial(Material baseMaterial)
	{
		Material resultMaterial = base.GetModifiedMaterial(baseMaterial);

		if(onMaterialChanged != null)
			onMaterialChanged(resultMaterial);

		return resultMaterial;
	}
}
