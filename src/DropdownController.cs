/*
 * A dropdown whose options are DropdownElement children of an options holder. The open state is an
 * animator bool named "Open". Options are wired in Awake, or rebuilt by generateOptions from
 * localization terms or raw text. The selection is held in m_currentElement and mirrored into an
 * always-visible element. Selection and lookup by index use sibling order, so sortOptions changes
 * which option an index means. Clicks set the selection, close the list and raise
 * onOptionChangedEvent. hideScreenGuiPopup closes the list when the selected UI object lies
 * outside the dropdown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DropdownController : ScreenGuiPopup
{
    /// <summary>
    /// Shared by all instances; -1 marks it as not yet hashed, so the hash is computed once.
    /// </summary>
    private static int m_animatorOpenHash = -1;

    public delegate void OptionChangedDelegate(DropdownElement element);
    public event OptionChangedDelegate onOptionChangedEvent;

    [SerializeField] private Animator m_animator;
    [SerializeField] private Transform m_optionsHolder;
    [SerializeField] private GameObject m_elementPrefab;
    [SerializeField] private DropdownElement m_alwaysVisibleElement;
    [SerializeField] private Button m_arrowButton;

    private DropdownElement m_currentElement;

    private bool m_enabled = true;

    public override void Awake()
    {
        base.Awake();

        if (m_animatorOpenHash == -1)
        {
            m_animatorOpenHash = Animator.StringToHash("Open");
        }

        // Options already in the hierarchy, including inactive ones, are wired here. Options made
        // later by generateOptions are wired as they are created.
        DropdownElement[] optionElements = m_optionsHolder.GetComponentsInChildren<DropdownElement>(true);
        foreach (DropdownElement element in optionElements)
        {
            element.registerClickEvent(onOptionClicked);
        }

        // With nothing selected, the first child is selected. An empty holder leaves the selection
        // null.
        if (m_currentElement == null)
        {
            setSelected(0);
        }
    }

    public void generateOptions(List<string> options, int? selectedIndex = null, string selectedOption = null)
    {
        if (m_optionsHolder == null || m_elementPrefab == null)
        {
            return;
        }

        // Clean up the holder first.
        foreach (Transform child in m_optionsHolder.Cast<Transform>().ToList())
        {
            if (child.gameObject)
            {
                child.SetParent(null);
                Destroy(child.gameObject);
            }
        }

        // Populate options.
        foreach (string option in options)
        {
            // Null or empty strings make no option, so indices count only real options.
            if (string.IsNullOrEmpty(option))
            {
                continue;
            }

            GameObject go = Instantiate(m_elementPrefab, m_optionsHolder, false);
            DropdownElement dropdownElement = go.GetComponent<DropdownElement>();
            
            // For now, assume all the options are language terms from lookup.
            if (!dropdownElement.setOptionTerm(option))
            {
                dropdownElement.setOptionText(option);
            }

            dropdownElement.registerClickEvent(onOptionClicked);
        }

        // Selects by name only. A null or unmatched selectedOption leaves m_currentElement
        // unchanged.
        setSelected(selectedOption);
    }

    public void sortOptions(Comparison<DropdownElement> comparer)
    {
        var options = new List<DropdownElement>(m_optionsHolder.GetComponentsInChildren<DropdownElement>(true));
        options.Sort(comparer);

        // Reorder the element transform.
        for (int i = 0; i < options.Count; ++i)
        {
            // Sibling order is what getOption(int) and getSelectedIndex read, so sorting changes
            // the option indices.
            options[i].transform.SetSiblingIndex(i);
        }
    }

    // For GUI Event's On Click setting
    public void onArrowClickedByGUI()
    {
        bool flipShow = true;

        if (!m_enabled)
            return;

        // XOR with true flips the Open bool, toggling the list open or closed.
        m_animator.SetBool(m_animatorOpenHash, m_animator.GetBool(m_animatorOpenHash) ^ flipShow);
    }

    public void show()
    {
        m_animator.SetBool(m_animatorOpenHash, true);
    }

    public void hide()
    {
        m_animator.SetBool(m_animatorOpenHash, false);
    }

    public DropdownElement getSelectedOption()
    {
        return m_currentElement;
    }

    public int getSelectedIndex()
    {
        // The index is the selected option's position among its siblings and changes after
        // sortOptions.
        return getSelectedOption().transform.GetSiblingIndex();
    }

    public string getSelectedTerm()
    {
        // Returns an empty string when nothing is selected.
        return m_currentElement != null ? m_currentElement.Term : string.Empty;
    }

    public string getSelectedText()
    {
        return getSelectedOption().Text;
    }

    /// <summary>
    /// Disabling also closes the list and desaturates the arrow button, and option clicks are
    /// ignored while disabled.
    /// </summary>
    public void setEnabled(bool enabled)
    {
        m_enabled = enabled;

        // if dropdown is disabled, then hide it
        if (!m_enabled)
        {
            hide();
        }

        // update state of arrow button
        MaterialSaturator.setButtonSaturation(m_arrowButton, m_enabled);
    }

    public void setSelected(int index)
    {
        DropdownElement element = getOption(index);
        if (element != null)
        {
            m_currentElement = element;
            setAlwaysVisibleElement(element);
        }
    }

    public void setSelected(string optionName)
    {
        DropdownElement element = getOption(optionName);
        if (element != null)
        {
            m_currentElement = element;
            setAlwaysVisibleElement(element);
        }
    }

    public void enableOption(int index, bool enabled)
    {
        DropdownElement element = getOption(index);
        if (element != null)
        {
            element.setEnabled(enabled);
        }
    }

    public void enableOption(string optionName, bool enabled)
    {
        DropdownElement element = getOption(optionName);
        if (element != null)
        {
            element.setEnabled(enabled);
        }
    }

    public void enableAllOptions(bool enabled = true)
    {
        DropdownElement[] options = m_optionsHolder.GetComponentsInChildren<DropdownElement>(true);
        foreach (DropdownElement option in options)
        {
            if (option)
            {
                option.setEnabled(enabled);
            }
        }
    }

    private DropdownElement getOption(int index)
    {
        // Out-of-range indices return null, so setSelected and enableOption do nothing for them.
        if (m_optionsHolder == null || index >= m_optionsHolder.childCount || index < 0)
        {
            return null;
        }

        Transform t = m_optionsHolder.GetChild(index);
        if (t == null)
        {
            return null;
        }

        return t.GetComponent<DropdownElement>();
    }

    private DropdownElement getOption(string optionName)
    {
        if (m_optionsHolder == null || string.IsNullOrEmpty(optionName))
        {
            return null;
        }

        // Returns the first child, in hierarchy order, whose term or text equals the name or whose
        // term ends with it. So "Easy" matches a term such as "Difficulty/Easy".
        return m_optionsHolder.GetComponentsInChildren<DropdownElement>(true).FirstOrDefault(x =>
            x.Term == optionName || x.Text == optionName || x.Term.EndsWith(optionName));
    }

    private void setAlwaysVisibleElement(DropdownElement element)
    {
        if (element == null)
        {
            return;
        }

        if (m_alwaysVisibleElement)
        {
            // The chosen option's contents are copied into the element that stays shown while the
            // list is closed.
            m_alwaysVisibleElement.copyFromElement(element);
        }
    }

    private void onOptionClicked(DropdownElement clickedElement)
    {
        if (clickedElement == null || !m_enabled)
        {
            return;
        }

        m_currentElement = clickedElement;
        setAlwaysVisibleElement(m_currentElement);
        hide();

        // Listeners run after the selection is stored and the close has been requested.
        if (onOptionChangedEvent != null)
        {
            onOptionChangedEvent.Invoke(m_currentElement);
        }
    }

    public override void hideScreenGuiPopup()
    {
        // Skipped while inactive, before the animator is initialized, or when there is no
        // EventSystem.
        if (!gameObject.activeInHierarchy || !m_animator || !m_animator.isInitialized || EventSystem.current == null)
        {
            return;
        }

        bool hideIfClicked = false;

        GameObject clickedObject = EventSystem.current.currentSelectedGameObject;
        if (clickedObject == null)
        {
            hideIfClicked = true;
        }
        else
        {
            // Only active descendants are found, so a selected object that is inactive counts as
            // outside the dropdown.
            Transform[] dropdownComponents = GetComponentsInChildren<Transform>();
            hideIfClicked = !dropdownComponents.Any(x => x.gameObject == clickedObject);
        }

        if (hideIfClicked)
        {
            hide();
        }
    }
}
