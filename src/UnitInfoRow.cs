/*
 * Builds one stat row in an info panel from a shared prefab: an optional icon, a translated
 * description, a value and an optional + gain. When a maximum is given, the row also gets two
 * sliders for the current and next amount. The int overload turns numbers into text, lets the
 * string overload create and fill the row, and then sets the sliders. Values prefixed TERM: are
 * translated instead of shown as they are.
 */
using System;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class UnitInfoRow : MonoBehaviour
{
    /// <summary>
    /// Set by the dialog before rows are made. While it is null, every create call returns null and
    /// adds nothing.
    /// </summary>
    public static GameObject staticPrefab = null;

    public Image m_image;
    public Text m_descriptionText;

    public Text m_valueTextNonSlider;
    public Text m_addendumTextNonSlider;

    [Space(10)]
    public GameObject m_sliderHolder;

    public Slider m_currentSlider;
    public Slider m_nextSlider;

    [Space(10)]
    public GameObject m_valuesHolderWhenSlider;

    public Text m_valueTextWhenSlider;
    public Text m_addendumTextWhenSlider;

    [Space(10)]
    public Color m_validColor = Color.white;
    public Color m_invalidColor = Color.red;

    public const string m_termPrefix = "Home Base/Unit Info/";

    /// <summary>
    /// Adds a row whose description, icon, values and sliders are all hidden.
    /// </summary>
    public static void create(Transform parent)
    {
        create(parent, null, null, null);
    }

    public static UnitInfoRow create(Transform parent, string descriptionTermPostfix, string spriteName, int value, int addendum = 0, int? maxValue = null, bool isValid = true, string forcedValueString = null)
    {
        // Zero becomes empty text so the value or gain is hidden; a gain of 50 becomes +50.
        UnitInfoRow result = create(parent, descriptionTermPostfix, spriteName, value == 0 ? string.Empty : value.ToString(), addendum == 0 ? string.Empty : ("+" + addendum.ToString()), maxValue, isValid, forcedValueString);
        // A null or zero maximum leaves the sliders unset. With a maximum of 500, a value of 100
        // and a gain of 50, the sliders sit at 100 and 150.
        if (result != null && maxValue != null && maxValue != 0)
        {
            result.m_currentSlider.maxValue = (float)maxValue.Value;
            result.m_currentSlider.value = (float)value;

            result.m_nextSlider.maxValue = (float)maxValue.Value;
            result.m_nextSlider.value = (float)(value + addendum);
        }
        return result;
    }

    public static UnitInfoRow create(Transform parent, string descriptionTermPostfix, string spriteName, string value, string addendum = null, int? maxValue = null, bool isValid = true, string forcedValueString = null)
    {
        if (staticPrefab == null || parent == null)
        {
            return null;
        }

        GameObject newObj = Instantiate(staticPrefab);
        newObj.transform.SetParent(parent, false);

        UnitInfoRow result = newObj.GetComponent<UnitInfoRow>();
        if (result)
        {
            // The slider group shows whenever a maximum is passed and both sliders exist.
            bool isSlider = maxValue != null && result.m_currentSlider != null && result.m_nextSlider != null;

            if (result.m_descriptionText)
            {
                result.m_descriptionText.text = LocalizationManager.GetTermTranslation(m_termPrefix + descriptionTermPostfix);
                result.m_descriptionText.gameObject.SetActive(!string.IsNullOrEmpty(descriptionTermPostfix));
            }

            if (result.m_image)
            {
                if (string.IsNullOrEmpty(spriteName))
                {
                    result.m_image.gameObject.SetActive(false);
                }
                else
                {
                    GameData.instance.setSpriteIfDifferent(result.m_image, spriteName, -1, eSpriteSize.Small);
                    result.m_image.gameObject.SetActive(true);
                }
            }

            // Only the slider-layout texts carry values; the non-slider texts are always hidden.
            if (result.m_valueTextNonSlider)
            {
                result.m_valueTextNonSlider.gameObject.SetActive(false);
            }
            // A forced string, such as the used / limit slot text, replaces the value text.
            result.setValueText(result.m_valueTextWhenSlider, string.IsNullOrEmpty(forcedValueString) ? value : forcedValueString, isValid);

            if (result.m_addendumTextNonSlider)
            {
                result.m_addendumTextNonSlider.gameObject.SetActive(false);
            }
            if (result.m_addendumTextWhenSlider)
            {
                result.m_addendumTextWhenSlider.text = addendum;
                result.m_addendumTextWhenSlider.gameObject.SetActive(!string.IsNullOrEmpty(addendum));
            }

            if (result.m_sliderHolder)
            {
                result.m_sliderHolder.gameObject.SetActive(isSlider);
            }

            if (result.m_valuesHolderWhenSlider)
            {
                result.m_valuesHolderWhenSlider.gameObject.SetActive(true);
            }
        }

        return result;
    }

    void setValueText(Text text, string value, bool isValid)
    {
        if (text)
        {
            // The length check leaves a bare TERM: untranslated. TERM:Range low becomes the term
            // Home Base/Unit Info/Range low.
            if (!string.IsNullOrEmpty(value) && value.StartsWith("TERM:") && value.Length > 5)
            {
                value = LocalizationManager.GetTermTranslation(m_termPrefix + value.Substring(5));
            }
            text.text = value;
            text.gameObject.SetActive(!string.IsNullOrEmpty(value));
        }
    }
}
