using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Draws the UI graphic it sits on with its own copy of the material whose "_Saturation" is
/// _saturation (1 full colour, 0 grey). setButtonSaturation greys out or restores every
/// saturator of a button.
/// </summary>
public class MaterialSaturator : MonoBehaviour, IMaterialModifier
{
    [SerializeField]
    [Range(0f, 1f)]
    float m_saturation = 1.0f;

    Material m_baseMaterial;
    Material m_modifiedMaterial;

    public float _saturation
    {
        get { return m_saturation; }
        set
        {
            if (m_saturation == value)
            {
                return;
            }
            m_saturation = value;
            if (m_modifiedMaterial != null)
            {
                m_modifiedMaterial.SetFloat("_Saturation", m_saturation);
            }
            Graphic graphic = GetComponent<Graphic>();
            if (graphic != null)
            {
                graphic.SetMaterialDirty();
            }
        }
    }

    public Material GetModifiedMaterial(Material baseMaterial)
    {
        if (baseMaterial == null)
        {
            return null;
        }
        if (m_modifiedMaterial == null || m_baseMaterial != baseMaterial)
        {
            m_baseMaterial = baseMaterial;
            m_modifiedMaterial = new Material(baseMaterial);
            m_modifiedMaterial.name = baseMaterial.name + " (Saturated)";
        }
        m_modifiedMaterial.SetFloat("_Saturation", m_saturation);
        return m_modifiedMaterial;
    }

    void OnEnable()
    {
        Graphic graphic = GetComponent<Graphic>();
        if (graphic != null)
        {
            graphic.SetMaterialDirty();
        }
    }

    /// <summary>
    /// Full colour when saturated, grey otherwise, for every saturator on the button and its
    /// children.
    /// </summary>
    public static void setButtonSaturation(Component button, bool saturated)
    {
        if (button == null)
        {
            return;
        }
        foreach (MaterialSaturator saturator in button.GetComponentsInChildren<MaterialSaturator>(true))
        {
            saturator._saturation = saturated ? 1.0f : 0.0f;
        }
    }
}
