/*
 * Generic dialog with a title, a description, an optional image or alliance logo, buttons, an
 * optional input field and an optional close button. showSimpleConfirm opens the dialog screen and
 * fills it through create inside the show callback. A button click hides the dialog and passes the
 * button's index to the stored callback. The close button follows the same path, using the index
 * given as closeIndex.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class SimpleConfirmWindow : CWScreen
{
    [SerializeField]
    private Text[] m_titleTexts;

    [SerializeField]
    private Text[] m_descriptionTexts;

    [SerializeField]
    private Image m_centerImage;

    [SerializeField]
    private CWInputField m_inputField;

    [SerializeField]
    private AllianceLogo m_allianceLogo;

    [SerializeField]
    private GameObject m_closeXButton;

    [SerializeField]
    private Sprite m_blueBackgroundSprite;

    [SerializeField]
    private Sprite m_yellowBackgroundSprite;

    [SerializeField]
    private List<ButtonOption> m_buttonOptions = new List<ButtonOption>();

    /// <summary>
    /// Set by create and called with the clicked index; it stays set until the next create.
    /// </summary>
    private Action<int> m_callbackWithButtonIndex;

    /// <summary>
    /// Index reported when the close button is pressed; a negative value hides the close button and
    /// makes closing do nothing.
    /// </summary>
    private int m_closeIndex = -1;

    /// <summary>
    /// ButtonOption has two roles: entries on this screen hold the button objects, while entries
    /// passed in by callers only need buttonTerm and isYellow.
    /// </summary>
    [Serializable]
    public class ButtonOption
    {
        [SerializeField]
        private GameObject m_holder;

        [SerializeField]
        private Image m_backgroundImage;

        [SerializeField]
        private Text m_buttonText;

        [HideInInspector]
        public string buttonTerm;

        [HideInInspector]
        public bool isYellow;

        public void set(string term, Sprite backgroundSprite)
        {
            // A null or empty term hides the button; SetActive is called only when the state
            // actually changes.
            if (string.IsNullOrEmpty(term))
            {
                if (m_holder.activeSelf)
                {
                    m_holder.SetActive(false);
                }
            }
            else
            {
                if (!m_holder.activeSelf)
                {
                    m_holder.SetActive(true);
                }
                CWUtil.setTermAndFormat(m_buttonText, term);
                // A null sprite leaves the current background unchanged.
                if (backgroundSprite != null)
                {
                    m_backgroundImage.sprite = backgroundSprite;
                }
            }
        }
    }

    public static void showSimpleConfirm(string titleTerm, string descriptionTerm, string spriteName, List<ButtonOption> buttonOptions, int closeIndex, string inputFieldPlaceholder, bool fskMode, Action<int> callbackWithButtonIndex,
        params object[] descriptionParams)
    {
        GUIController.instance.showScreen(ScreenType.simpleConfirmDialog, delegate(CWScreen screen) { (screen as SimpleConfirmWindow).create(titleTerm, descriptionTerm, spriteName, buttonOptions, closeIndex, inputFieldPlaceholder, fskMode, callbackWithButtonIndex, descriptionParams); });
    }

    private void create(string titleTerm, string descriptionTerm, string spriteName, List<ButtonOption> buttonOptions, int closeIndex, string inputFieldPlaceholder, bool fskMode, Action<int> callbackWithButtonIndex, params object[] descriptionParams)
    {
        foreach (Text t in m_titleTexts)
        {
            CWUtil.setTermAndFormat(t, titleTerm);
        }

        object[] param = null;

        // String parameters are treated as terms and translated before formatting, while other
        // values pass through unchanged, e.g. a term string and the number 5 become that term's
        // translation and 5.
        if (descriptionParams != null)
        {
            param = new object[descriptionParams.Length];
            for (int i = 0; i < descriptionParams.Length; i++)
            {
                if (descriptionParams[i] is string)
                {
                    param[i] = LocalizationManager.GetTermTranslation((string) descriptionParams[i]);
                }
                else
                {
                    param[i] = descriptionParams[i];
                }
            }
        }

        foreach (Text t in m_descriptionTexts)
        {
            CWUtil.setTermAndFormat(t, descriptionTerm, param);
        }

        // The sprite name decides the centre: an empty name shows nothing, a three-character name
        // is treated as an alliance logo, and any other name is loaded as a big sprite.
        if (string.IsNullOrEmpty(spriteName))
        {
            if (m_centerImage.gameObject.activeSelf)
            {
                m_centerImage.gameObject.SetActive(false);
            }
            if (m_allianceLogo.gameObject.activeSelf)
            {
                m_allianceLogo.gameObject.SetActive(false);
            }
        }
        else if (spriteName.Length == 3)
        {
            if (m_centerImage.gameObject.activeSelf)
            {
                m_centerImage.gameObject.SetActive(false);
            }
            m_allianceLogo.set(spriteName);
            if (!m_allianceLogo.gameObject.activeSelf)
            {
                m_allianceLogo.gameObject.SetActive(true);
            }
        }
        else
        {
            if (!m_centerImage.gameObject.activeSelf)
            {
                m_centerImage.gameObject.SetActive(true);
            }
            Singleton<GameData>.instance.setSpriteIfDifferent(m_centerImage, spriteName, -1, eSpriteSize.Big);
            if (m_allianceLogo.gameObject.activeSelf)
            {
                m_allianceLogo.gameObject.SetActive(false);
            }
        }

        // Caller options fill the screen's buttons in order. Surplus screen buttons are hidden,
        // and caller options beyond the screen's count are ignored, e.g. two options on a
        // three-button screen hide the third button.
        for (int i = 0; i < m_buttonOptions.Count; i++)
        {
            if (i < buttonOptions.Count)
            {
                m_buttonOptions[i].set(buttonOptions[i].buttonTerm, buttonOptions[i].isYellow ? m_yellowBackgroundSprite : m_blueBackgroundSprite);
            }
            else
            {
                m_buttonOptions[i].set(null, null);
            }
        }

        // The input is cleared every time. A null placeholder hides the field, while any other
        // value, even an empty one, shows the field with that placeholder term.
        m_inputField.text = string.Empty;

        if (inputFieldPlaceholder == null)
        {
            if (m_inputField.gameObject.activeSelf)
            {
                m_inputField.gameObject.SetActive(false);
            }
        }
        else
        {
            if (!m_inputField.gameObject.activeSelf)
            {
                m_inputField.gameObject.SetActive(true);
            }
            Text placeholder = getPlaceholderComponent();
            CWUtil.setTermAndFormat(placeholder, inputFieldPlaceholder);
        }

        m_closeIndex = closeIndex;
        bool closeButtonVisible = m_closeIndex >= 0;
        if (m_closeXButton && m_closeXButton.activeSelf != closeButtonVisible)
        {
            m_closeXButton.SetActive(closeButtonVisible);
        }

        m_callbackWithButtonIndex = callbackWithButtonIndex;
        // Child visibility follows fskMode through the FSk or NoFSk tag.
        VisibilityHelper.setAllChildrenVisibility(transform, fskMode ? "FSk" : "NoFSk");
    }

    public void onButtonClicked(int index)
    {
        hide();
        if (m_callbackWithButtonIndex != null)
        {
            m_callbackWithButtonIndex(index);
        }
    }

    public void onCloseButtonClicked()
    {
        if (m_closeIndex >= 0)
        {
            onButtonClicked(m_closeIndex);
        }
    }

    public string getInputFieldText()
    {
        // Empty input falls back to the placeholder text, so a shown suggestion counts as the
        // answer; with neither, the result is an empty string.
        if (!string.IsNullOrEmpty(m_inputField.text))
        {
            return m_inputField.text;
        }
        Text placeholder = getPlaceholderComponent();
        return placeholder && !string.IsNullOrEmpty(placeholder.text) ? placeholder.text : string.Empty;
    }

    private Text getPlaceholderComponent()
    {
        // Returns null when there is no input field, no placeholder, or no Text on the
        // placeholder.
        return m_inputField && m_inputField.placeholder ? m_inputField.placeholder.GetComponent<Text>() : null;
    }
}
