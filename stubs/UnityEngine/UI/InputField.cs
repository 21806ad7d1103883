// Stand-in for Unity's UI InputField and TouchScreenKeyboard: headless; text with limit and content validation, focus through an on-screen keyboard that the host types into.
using System;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TouchScreenKeyboardType { Default = 0, ASCIICapable = 1, NumbersAndPunctuation = 2, URL = 3, NumberPad = 4, PhonePad = 5, NamePhonePad = 6, EmailAddress = 7, Social = 9, Search = 10 }

    public class TouchScreenKeyboard
    {
        public enum Status { Visible, Done, Canceled, LostFocus }

        // Host hook (not Unity API): the keyboard on screen now, null when none is.
        public static TouchScreenKeyboard visibleKeyboard { get; private set; }
        /// <summary>
        /// Always true here; Unity reports false on platforms without a touch keyboard.
        /// </summary>
        public static bool isSupported => true;
        public static bool hideInput { get; set; }
        public static bool visible => visibleKeyboard != null;
        public static Rect area => default;

        string m_Text;
        internal Action<string> onTextChanged;
        public string text { get => m_Text; set { if (m_Text == value) return; m_Text = value; onTextChanged?.Invoke(value); } }
        public Status status { get; private set; } = Status.Visible;
        public bool done => status == Status.Done || status == Status.Canceled;
        public bool wasCanceled => status == Status.Canceled;
        public TouchScreenKeyboardType type { get; private set; }
        public int characterLimit { get; set; }
        public bool active
        {
            get => status == Status.Visible;
            set
            {
                if (value) { status = Status.Visible; visibleKeyboard = this; }
                else if (status == Status.Visible) Close(Status.LostFocus);
            }
        }

        TouchScreenKeyboard(string text, TouchScreenKeyboardType type) { m_Text = text ?? ""; this.type = type; }

        /// <summary>
        /// autocorrection, multiline, secure, alert and textPlaceholder are ignored; only text,
        /// keyboard type and character limit are kept.
        /// </summary>
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default, bool autocorrection = true,
            bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "", int characterLimit = 0)
        {
            visibleKeyboard?.Close(Status.LostFocus);
            var kb = new TouchScreenKeyboard(text, keyboardType) { characterLimit = characterLimit };
            visibleKeyboard = kb;
            return kb;
        }

        // Host hooks (not Unity API): the user presses Done (after typing `text`, when given) or cancels the keyboard.
        public void HostSubmit(string typed = null) { if (typed != null) text = typed; Close(Status.Done); }
        public void HostCancel() => Close(Status.Canceled);

        void Close(Status s)
        {
            if (status != Status.Visible) return;
            status = s;
            if (visibleKeyboard == this) visibleKeyboard = null;
        }
    }
}

namespace UnityEngine.UI
{
    public class InputField : Selectable, IPointerClickHandler, ISubmitHandler, IUpdateSelectedHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        protected TouchScreenKeyboard m_Keyboard;
        [SerializeField] protected Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] ContentType m_ContentType = ContentType.Standard;
        [SerializeField] LineType m_LineType = LineType.SingleLine;
        [SerializeField] TouchScreenKeyboardType m_KeyboardType = TouchScreenKeyboardType.Default;
        [SerializeField] int m_CharacterLimit;
        [SerializeField] bool m_ReadOnly;
        [SerializeField] bool m_HideMobileInput;
        [SerializeField] char m_AsteriskChar = '*';
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        bool m_ShouldActivateNextUpdate, m_AllowInput, m_WasCanceled;
        string m_OriginalText = "";

        public Text textComponent { get => m_TextComponent; set { m_TextComponent = value; UpdateLabel(); } }
        public Graphic placeholder { get => m_Placeholder; set { m_Placeholder = value; UpdateLabel(); } }
        /// <summary>
        /// Only Password and Pin force one line here; in Unity, setting a content type also sets
        /// keyboard type, character validation and input type.
        /// </summary>
        public ContentType contentType { get => m_ContentType; set { m_ContentType = value; if (value == ContentType.Password || value == ContentType.Pin) m_LineType = LineType.SingleLine; UpdateLabel(); } }
        public LineType lineType { get => m_LineType; set => m_LineType = value; }
        public TouchScreenKeyboardType keyboardType { get => m_KeyboardType; set => m_KeyboardType = value; }
        public bool multiLine => m_LineType != LineType.SingleLine;
        public int characterLimit { get => m_CharacterLimit; set { m_CharacterLimit = Math.Max(0, value); text = m_Text; } }
        public bool readOnly { get => m_ReadOnly; set => m_ReadOnly = value; }
        public bool shouldHideMobileInput { get => m_HideMobileInput; set => m_HideMobileInput = value; }
        public char asteriskChar { get => m_AsteriskChar; set { m_AsteriskChar = value; UpdateLabel(); } }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public bool isFocused => m_AllowInput;
        public bool wasCanceled => m_WasCanceled;
        public bool shouldActivateOnSelect { get; set; } = true;

        public string text
        {
            get => m_Text;
            set => SetText(value, true);
        }
        public void SetTextWithoutNotify(string input) => SetText(input, false);

        void SetText(string value, bool sendCallback)
        {
            string v = Validate(value ?? "");
            if (m_Text == v) return;
            m_Text = v;
            if (m_Keyboard != null && m_Keyboard.active) m_Keyboard.text = m_Text;
            UpdateLabel();
            if (sendCallback) m_OnValueChanged.Invoke(m_Text);
        }

        // Keeps the characters the content type accepts, on one line unless multi-line, cut at the character limit.
        string Validate(string s)
        {
            if (!multiLine) s = s.Replace("\r", "").Replace("\n", "");
            // Name and EmailAddress pass every character here; Unity filters both by their own
            // character rules.
            switch (m_ContentType)
            {
                case ContentType.IntegerNumber:
                case ContentType.DecimalNumber:
                    bool dot = false;
                    s = new string(s.Where((c, i) => char.IsDigit(c) || (c == '-' && i == 0)
                        || (c == '.' && m_ContentType == ContentType.DecimalNumber && !dot && (dot = true))).ToArray());
                    break;
                case ContentType.Pin: s = new string(s.Where(char.IsDigit).ToArray()); break;
                // char.IsLetterOrDigit accepts any Unicode letter or digit; Unity's Alphanumeric
                // accepts only ASCII letters and digits.
                case ContentType.Alphanumeric: s = new string(s.Where(char.IsLetterOrDigit).ToArray()); break;
            }
            if (m_CharacterLimit > 0 && s.Length > m_CharacterLimit) s = s.Substring(0, m_CharacterLimit);
            return s;
        }

        protected void UpdateLabel()
        {
            if (m_TextComponent != null)
                m_TextComponent.text = m_ContentType == ContentType.Password || m_ContentType == ContentType.Pin ? new string(m_AsteriskChar, m_Text.Length) : m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
        }

        protected override void OnEnable() { base.OnEnable(); m_Text ??= ""; UpdateLabel(); }
        protected override void OnDisable() { DeactivateInputField(); base.OnDisable(); }

        // Focus comes on the next LateUpdate, as on a device.
        public void ActivateInputField()
        {
            // Unity also returns when there is no text component or it has no font; only activity
            // and interactability are checked here.
            if (!IsActive() || !IsInteractable()) return;
            if (isFocused && m_Keyboard != null && !m_Keyboard.active) { m_Keyboard.active = true; m_Keyboard.text = m_Text; }
            m_ShouldActivateNextUpdate = true;
        }

        public void DeactivateInputField()
        {
            if (!m_AllowInput) return;
            m_AllowInput = false;
            if (m_WasCanceled) text = m_OriginalText;
            if (m_Keyboard != null) m_Keyboard.active = false;
            UpdateLabel();
            m_OnEndEdit.Invoke(m_Text);
        }

        // Opens the keyboard when activation is pending; when it closes
        // (done, canceled or lost) ends the edit and gives up the selection.
        protected virtual void LateUpdate()
        {
            if (m_ShouldActivateNextUpdate)
            {
                m_ShouldActivateNextUpdate = false;
                if (!isFocused)
                {
                    m_OriginalText = m_Text;
                    m_WasCanceled = false;
                    if (!m_ReadOnly && TouchScreenKeyboard.isSupported)
                        m_Keyboard = TouchScreenKeyboard.Open(m_Text, m_KeyboardType, m_ContentType == ContentType.Autocorrected, multiLine,
                            m_ContentType == ContentType.Password, false, (m_Placeholder as Text)?.text ?? "", m_CharacterLimit);
                    // What the user types shows in the field at once.
                    if (m_Keyboard != null) m_Keyboard.onTextChanged = s => { if (m_AllowInput && !m_ReadOnly) text = s; };
                    m_AllowInput = true;
                    return;
                }
            }
            if (!isFocused || m_Keyboard == null) return;
            if (m_Keyboard.status != TouchScreenKeyboard.Status.Visible)
            {
                m_WasCanceled = m_Keyboard.status == TouchScreenKeyboard.Status.Canceled;
                var es = EventSystem.current;
                if (es != null && es.currentSelectedGameObject == gameObject && !es.alreadySelecting) es.SetSelectedGameObject(null);
                else DeactivateInputField();
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            ActivateInputField();
        }
        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); if (shouldActivateOnSelect) ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }
        public virtual void OnSubmit(BaseEventData eventData) { if (IsActive() && IsInteractable() && !isFocused) m_ShouldActivateNextUpdate = true; }
        /// <summary>
        /// Empty here; Unity reads keystrokes through it while focused when no touch keyboard is
        /// used.
        /// </summary>
        public virtual void OnUpdateSelected(BaseEventData eventData) { }
    }
}
