/*
 * Keeps the registered listeners keyed by their priority value. Any one of them can veto a UI
 * element's click or toggle, and id changes are passed on to every listener.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class UIElementModifierController : Singleton<UIElementModifierController>
{
    protected Dictionary<int, IUIElementListener> m_Listeners = new Dictionary<int, IUIElementListener>();

    public eProcessControl Process(UIElementModifierTypes.UIElementBase tp)
    {
        return m_Listeners.Any(l => l.Value.process(tp.getModifier()) == eProcessControl.STOP_PROCESSING) ? eProcessControl.STOP_PROCESSING : eProcessControl.CONTINUE_PROCESSING;
    }

    public void AddListener(IUIElementListener il)
    {
        // A listener reporting a priority that is already in use replaces the listener stored
        // there.
        m_Listeners[il.getListenerPriority()] = il;
    }

    public void RemoveListener(IUIElementListener il)
    {
        m_Listeners.Remove(il.getListenerPriority());
    }

    public void ItemChanged(UIElementModifier mod)
    {
        foreach (var l in m_Listeners)
        {
            l.Value.onItemIdChange(mod);
        }
    }
}
