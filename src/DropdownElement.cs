using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base class for an AbilityControlButton dropdown option.
/// </summary>
public class DropdownElement : MonoBehaviour
{
    /// <summary>
    /// Handlers receive the element itself, so one handler can serve several options and tell them
    /// apart.
    /// </summary>
    public delegate void OnOptionClickedEvent(DropdownElement self);

    /// <summary>
    /// Fired when the option is clicked
    /// </summary>
    event OnOptionClickedEvent OnOptionClicked;

    [SerializeField]
    private Localize m_localize;

    [SerializeField]
    private Text m_text;

    [SerializeField]
    private Image m_image;

    /// <summary>
    /// Contains the button event.
    /// </summary>
    [SerializeField]
    private Button m_button;

    /// <summary>
    /// If inactive, onButtonClicked will have no effect.
    /// </summary>
    [SerializeField]
    private EnabledDisabledGraphic m_enableDisable;

    /// <summary>
    /// To be used by onButtonClicked, set with setEnabled
    /// </summary>
    private bool m_clickEnabled = true;



    public string Term
    {
        get { return m_localize ? m_localize.Term : string.Empty; }
    }

    public string Text
    {
        get { return m_text ? m_text.text : string.Empty; }
    }

    /// <summary>
    /// Sets the display term for this element.
    /// </summary>
    /// <param name="optionName"></param>
    /// <returns></returns>
    public bool setOptionTerm(string optionName)
    {
        // Returns false when no Localize component is assigned, so the caller can fall back to
        // setOptionText.
        if (!m_localize) { return false; }

        m_localize.SetTerm(optionName, null);
        return true;
    }


    /// <summary>
    /// Sets the text that is displayed by this element alone, if "Term" is not used.
    /// </summary>
    public bool setOptionText(string optionName)
    {
        if (!m_text) { return false; }

        m_text.text = optionName;
        return true;
    }

    /// <summary>
    /// Registers for the OnOptionClickedEvent
    /// </summary>
    /// <param name="newDelegate"></param>
    public void registerClickEvent(OnOptionClickedEvent newDelegate)
    {
        OnOptionClicked += newDelegate;
    }

    public void unregisterClickEvent(OnOptionClickedEvent newDelegate)
    {
        OnOptionClicked -= newDelegate;
    }

    /// <summary>
    /// If not enabled, this element won't fire the onButtonClicked event.
    /// </summary>
    /// <param name="enabled"></param>
    public void setEnabled(bool enabled)
    {
        // The flag is set even when no graphic is assigned, so clicks are gated either way.
        m_clickEnabled = enabled;
        if (m_enableDisable != null)
        {
            m_enableDisable.changeGraphic(enabled);
        }
    }

    public void onButtonClicked()
    {
        // A disabled option still receives the button click but drops it here, so listeners never
        // see it.
        if (!m_clickEnabled) { return; }

        if (OnOptionClicked != null) { OnOptionClicked(this); }
    }

    /// <summary>
    /// Copies the attributes of the passed element to itself.
    /// </summary>
    /// <param name="element"></param>
    public virtual void copyFromElement(DropdownElement element)
    {
        // A null source leaves this element unchanged.
        if (element == null) { return; }

        //if both display text from the same source, copy it, giving preference to 
        //display text through localize.
        if (m_localize && element.m_localize)
        {
            // Only one text source is copied: the localized term wins, and the plain text is
            // copied only when the term cannot be.
            m_localize.Term = element.m_localize.Term;
        }
        else if (m_text && element.m_text)
        {
            m_text.text = element.m_text.text;
        }

        //if both use an image, copy that, too.
        if (m_image && element.m_image)
        {
            m_image.sprite = element.m_image.sprite;
        }
    }
}
