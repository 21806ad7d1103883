/*
 * Tags a Button or Toggle with an id and its owning screen, so that listeners on
 * UIElementModifierController can intercept its presses. Awake wraps any Button or Toggle on the
 * same GameObject in a wrapper that routes presses through the controller. It then announces the
 * element to the listeners, and assigning id announces it again.
 */
using UnityEngine;

public class UIElementModifier : MonoBehaviour
{
    protected string m_id;
    public bool m_enable = false; // This variable can be set to false by editor to disable the feature by default
    public bool m_forceAlwaysEnable = false; // Should not be changed by editor, edit code instead
    public ScreenType m_parentScreen;
    public UIElementModifierTypes.UIElementBase m_elementBase;

    string name => gameObject.name;
    public string id
    {
        // With no id assigned, the GameObject's name serves as the id.
        get => m_id != null ? m_id : name;
        set
        {
            m_id = value;
            Singleton<UIElementModifierController>.instance.ItemChanged(this);
        }
    }

    public void Awake()
    {
        // The enclosing CWScreen is looked up only when the inspector left the screen unset.
        if(m_parentScreen == ScreenType.None)
        {
            CWScreen parentScreen = GetComponentInParent<CWScreen>();
            if (parentScreen != null)
                m_parentScreen = parentScreen.m_sceenType;
        }

        UnityEngine.UI.Button button = gameObject.GetComponent<UnityEngine.UI.Button>();
        if (button)
        {
            m_elementBase = new UIElementModifierTypes.UIElementButton(this, button);
        }
        UnityEngine.UI.Toggle toggle = gameObject.GetComponent<UnityEngine.UI.Toggle>();
        if (toggle)
        {
            m_elementBase = new UIElementModifierTypes.UIElementToggle(this, toggle);
        }

        Singleton<UIElementModifierController>.instance.ItemChanged(this);
    }

    public bool isParentScreenActiveAndVisible()
    {
        return gameObject.activeInHierarchy && GUIController.instance.isActive(m_parentScreen);
    }
}
