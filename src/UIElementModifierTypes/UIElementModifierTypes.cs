/*
 * Wraps a Button or Toggle so that its click or value change first goes to
 * UIElementModifierController.Process. The original handlers run only if no listener stops it.
 * Each constructor keeps the component's existing event object and installs a fresh one holding
 * just the wrapper's handler, and the finalizer puts the original back.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UIElementModifierTypes
{
    public class UIElementBase
    {
        protected UIElementModifier m_mod;
        public UIElementBase(UIElementModifier mod)
        {
            m_mod = mod;
        }
        public UIElementModifier getModifier()
        {
            return m_mod;
        }
    }
    public class UIElementButton : UIElementBase
    {
        public Button m_button;
        protected Button.ButtonClickedEvent onClickOriginal;

        public UIElementButton(UIElementModifier id, Button b) : base(id)
        {
            m_button = b;
            onClickOriginal = b.onClick;
            b.onClick = new Button.ButtonClickedEvent();
            b.onClick.AddListener(onClick);
        }

        ~UIElementButton()
        {
            m_button.onClick = onClickOriginal;
        }

        public void onClick()
        {
            // Process returns STOP_PROCESSING as soon as one listener does, and the original
            // handlers are then skipped.
            if (Singleton<UIElementModifierController>.instance.Process(this) == eProcessControl.CONTINUE_PROCESSING)
                onClickOriginal.Invoke();
        }
    }

    public class UIElementToggle : UIElementBase
    {
        public Toggle m_toggle;
        protected Toggle.ToggleEvent onOriginalEvent;

        public UIElementToggle(UIElementModifier id, Toggle b) : base(id)
        {
            m_toggle = b;
            onOriginalEvent = b.onValueChanged;
            b.onValueChanged = new Toggle.ToggleEvent();
            b.onValueChanged.AddListener(onClick);
        }

        ~UIElementToggle()
        {
            m_toggle.onValueChanged = onOriginalEvent;
        }

        public void onClick(bool b)
        {
            // When processing continues, the toggle's new value is passed unchanged to the
            // original listeners.
            if (Singleton<UIElementModifierController>.instance.Process(this) == eProcessControl.CONTINUE_PROCESSING)
                onOriginalEvent.Invoke(b);
        }
    }
}
