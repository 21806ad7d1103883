/*
 * Holds the look of one UI Graphic for an enabled and a disabled state and applies it on demand.
 * changeGraphic swaps the sprite, sets the color and writes a saturation value to the graphic's
 * material and to an optional MaterialSaturator. When the target is an ImageMaskableSaturator, the
 * attach and detach methods subscribe to its material changes so the current state is reapplied to
 * each new material.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class EnabledDisabledGraphic
{
    public Graphic m_targetGraphic;

    public Color m_enabledColor = Color.white;
    public Sprite m_enabledSprite;

    public Color m_disabledColor = Color.white;
    public Sprite m_disabledSprite;
    public float m_disabledSaturation;

    public MaterialSaturator m_materialSaturator;

    private int m_saturationId;
    private Material m_targetMaterial;
    /// <summary>
    /// Null until changeGraphic first runs.
    /// </summary>
    private bool? m_enabled = null;

    public void attachToImageMaskableSaturator()
    {
        if (m_targetGraphic is ImageMaskableSaturator)
        {
            (m_targetGraphic as ImageMaskableSaturator).onMaterialChanged += onImageMaskableSaturatorMaterialChanged;
        }
    }

    /// <summary>
    /// Pair with attachToImageMaskableSaturator so the handler is not left on the image's event.
    /// </summary>
    public void detachFromImageMaskableSaturator()
    {
        if (m_targetGraphic is ImageMaskableSaturator)
        {
            (m_targetGraphic as ImageMaskableSaturator).onMaterialChanged -= onImageMaskableSaturatorMaterialChanged;
        }
    }

    public void onImageMaskableSaturatorMaterialChanged(Material newMaterial)
    {
        m_targetMaterial = newMaterial;
        // A state not yet set is applied as disabled.
        changeGraphic(m_enabled.HasValue && m_enabled.Value);
    }

    public void changeGraphic(bool newEnabled)
    {
        if (m_enabled.HasValue || m_enabled != newEnabled)
        {
            m_enabled = newEnabled;
        }
        else
        {
            return;
        }

        if (m_targetGraphic == null)
        {
            // Nothing to modify
            return;
        }

        // The sprite changes only when both sprites are set; otherwise only color and saturation
        // change.
        if (m_targetGraphic is Image && m_enabledSprite != null && m_disabledSprite != null)
        {
            (m_targetGraphic as Image).sprite = m_enabled.Value ? m_enabledSprite : m_disabledSprite;
        }

        m_targetGraphic.color = m_enabled.Value ? m_enabledColor : m_disabledColor;

        if (m_targetGraphic.material != null && m_saturationId == 0)
        {
            m_saturationId = Shader.PropertyToID("_Saturation");
            if (m_targetMaterial == null)
            {
                // Unity names instantiated objects with a "(Clone)" suffix, so an uncloned shared
                // material is copied before its saturation is changed.
                if (!m_targetGraphic.material.name.EndsWith("(Clone)"))
                {
                    m_targetGraphic.material = GameObject.Instantiate(m_targetGraphic.material);
                }
                m_targetMaterial = m_targetGraphic.material;
            }
        }
        if (m_targetMaterial)
        {
            // Enabled writes full saturation 1; disabled writes m_disabledSaturation, which
            // defaults to 0.
            m_targetMaterial.SetFloat(m_saturationId, m_enabled.Value ? 1f : m_disabledSaturation);
        }

        if (m_materialSaturator)
        {
            m_materialSaturator._saturation = m_enabled.Value ? 1f : m_disabledSaturation;
        }
    }
}
