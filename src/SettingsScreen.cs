/*
 * Settings screen that binds the music and sound toggles to the persisted mute flags and fills the
 * interface and chat language dropdowns. It also switches the look of the Facebook and Google
 * buttons and opens mail and web links. Awake builds both option dictionaries, keyed by what the
 * dropdown reports for an element, so the change handlers can map a clicked element back to its
 * language. Toggle handlers are attached on enable and removed on disable, while dropdown handlers
 * stay attached from Awake to OnDestroy. Choosing an interface language passes it to
 * ShowLanguageConfirm instead of switching directly.
 */
using System.Linq;
using DarkTonic.MasterAudio;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class SettingsScreen : CWScreen, IOnCWScreenDisable, IOnCWScreenEnable
{
    [SerializeField] private SlidingToggle m_musicToggle;
    [SerializeField] private SlidingToggle m_soundToggle;
    [SerializeField] private DropdownController m_languageDropdown;
    [SerializeField] private DropdownController m_chatLanguageDropdown;

    [SerializeField] private Localize m_facebookButtonText;
    [SerializeField] private GameObject m_facebookButtonHighlight;
    [SerializeField] private GameObject m_googlePlayButton;
    [SerializeField] private Localize m_googleButtonText;
    [SerializeField] private GameObject m_googleButtonHighlight;
    [SerializeField] private Text m_playerIdText;

    //E-Mail to Developer
    private const string m_emailAddress = "support@studio.example";
    private const string m_emailSubject = "Planetstorm";
    private const string m_emailBody = "{0}";

    //Facebook Button
    private const string m_connectedTerm = "Settings/Buttons/Facebook/On";
    private const string m_disconnectedTerm = "Settings/Buttons/Facebook/Off";

    public const string m_privacyPolicyLink = "http://www.studio.example/privacy";

    /// <summary>
    /// Maps each language's display name, translated into that language, to the language name
    /// LocalizationManager uses.
    /// </summary>
    private System.Collections.Generic.Dictionary<string, string> m_localizationLanguageOptions = new System.Collections.Generic.Dictionary<string, string>();

    /// <summary>
    /// Maps a chat language name term to its SystemLanguage value.
    /// </summary>
    private System.Collections.Generic.Dictionary<string, SystemLanguage> m_chatLanguageOptions = new System.Collections.Generic.Dictionary<string, SystemLanguage>();

    private void Awake()
    {
        // A missing persisted value counts as not muted, so both toggles default to on.
        bool musicEnabled = PersistentAudioSettings.MusicMuted.HasValue == false || !PersistentAudioSettings.MusicMuted.Value;
        bool soundEnabled = PersistentAudioSettings.MixerMuted.HasValue == false || !PersistentAudioSettings.MixerMuted.Value;

        if (m_musicToggle && m_musicToggle.isOn != musicEnabled)
        {
            m_musicToggle.isOn = musicEnabled;
        }
        if (m_soundToggle && m_soundToggle.isOn != soundEnabled)
        {
            m_soundToggle.isOn = soundEnabled;
        }

        foreach (string language in LocalizationManager.GetAllLanguages())
        {
            // Every language is offered, in the order of GetAllLanguages, each labelled in its own
            // language.
            m_localizationLanguageOptions[ShowLanguageConfirm.getTermInSpecificLanguage("Settings/Language selector/Language name/" + language, language)] = language;
        }

        // The preselected option is the key whose language equals the current one; if none
        // matches, FirstOrDefault yields a null key. Two languages with the same translated name
        // share one key, and the later one wins.
        m_languageDropdown.generateOptions(m_localizationLanguageOptions.Keys.ToList(), null, m_localizationLanguageOptions.FirstOrDefault(x => x.Value == LocalizationManager.CurrentLanguage).Key);

        // Chat options are keyed by term, with one entry per SystemLanguage name except the one
        // skipped below.
        foreach (SystemLanguage sl in System.Enum.GetValues(typeof (SystemLanguage)))
        {
            if (sl.ToString() == "Hugarian")
            {
                continue;
            }
            m_chatLanguageOptions["Settings/Chat language name/" + sl.ToString()] = sl;
        }
        // The current chat language preselects its term; sorting then works on the displayed,
        // translated texts.
        m_chatLanguageDropdown.generateOptions(m_chatLanguageOptions.Keys.ToList(), null, "Settings/Chat language name/" + Singleton<ChatController>.instance.m_language.ToString());
        sortTranslatedChatLanguages();

        if (m_languageDropdown)
        {
            m_languageDropdown.onOptionChangedEvent += onLanguageChanged;
        }

        if (m_chatLanguageDropdown)
        {
            m_chatLanguageDropdown.onOptionChangedEvent += onChatLanguageChanged;
        }
    }

    void OnEnable()
    {
        OnCWScreenEnable();
    }

    public void OnCWScreenEnable()
    {
        updateFacebookButtonState(Random.Range(0, 2) != 0);
        updateGoogleButtonState(Random.Range(0, 2) != 0);

        //because of initial states init (enabling, disabling objects), it should be done with delay
        Invoke("setButtonAnimatorsToNonInstant", 0.2f);

        // The toggles snap now and go back to animated through the Invoke above 0.2 seconds later,
        // so the state set while opening does not play a slide animation.
        setButtonAnimatorsInstant(m_musicToggle, true);
        setButtonAnimatorsInstant(m_soundToggle, true);

        if (m_musicToggle)
        {
            m_musicToggle.onValueChanged += onMusicChanged;
        }
        if (m_soundToggle)
        {
            m_soundToggle.onValueChanged += onSoundChanged;
        }

        // The player id text is refreshed on every enable; onContactUsClicked reads it back for
        // the mail body.
        CWUtil.localizeTranslationFormat(m_playerIdText, LoadingScreen.playerId);
    }

    void setButtonAnimatorsToNonInstant()
    {
        setButtonAnimatorsInstant(m_musicToggle, false);
        setButtonAnimatorsInstant(m_soundToggle, false);
    }

    void setButtonAnimatorsInstant(SlidingToggle targetButton, bool instant)
    {
        if (targetButton == null) return;
        targetButton.m_instant = instant;
    }

    void OnDisable()
    {
        OnCWScreenDisable();
    }

    /// <summary>
    /// Removes exactly the handlers OnCWScreenEnable attached, so repeated enable and disable
    /// cycles never register a handler twice.
    /// </summary>
    public void OnCWScreenDisable()
    {
        if (m_musicToggle)
        {
            m_musicToggle.onValueChanged -= onMusicChanged;
        }
        if (m_soundToggle)
        {
            m_soundToggle.onValueChanged -= onSoundChanged;
        }
    }

    private void OnDestroy()
    {
        if (m_languageDropdown)
        {
            m_languageDropdown.onOptionChangedEvent -= onLanguageChanged;
        }

        if (m_chatLanguageDropdown)
        {
            m_chatLanguageDropdown.onOptionChangedEvent -= onChatLanguageChanged;
        }
    }

    /// <summary>
    /// Static so it can be called without a screen instance; a toggle that is on means the flag is
    /// stored as not muted.
    /// </summary>
    public static void onSoundChanged(bool enabled)
    {
        PersistentAudioSettings.MixerMuted = !enabled;
    }

    public static void onMusicChanged(bool enabled)
    {
        PersistentAudioSettings.MusicMuted = !enabled;
    }

    private void onLanguageChanged(DropdownElement element)
    {
        // The clicked element's term is the language's name, the key of its option.
        string newLanguage = m_localizationLanguageOptions[element.Term];

        // The language confirm screen asks in the new language and switches to it.
        GUIController.instance.getScreenByType(ScreenType.languageConfirm, screen => screen.GetComponent<ShowLanguageConfirm>().prepareScreenAndShow(newLanguage));

        sortTranslatedChatLanguages();
    }

    private void onChatLanguageChanged(DropdownElement element)
    {
        // TryGetValue writes the chat controller's language field directly. If the term is
        // missing, the field receives the enum's default value and nothing is logged.
        if (m_chatLanguageOptions.TryGetValue(element.Term, out Singleton<ChatController>.instance.m_language))
        {
            PSLog.Game.N("Changing chat language to {0}", Singleton<ChatController>.instance.m_language.ToString());
        }
    }

    //--------------------------------------------------------------------------- CALLBACK METHODS
    public void onFacebookClicked()
    {
        if (m_facebookButtonHighlight == null)
        {
            return;
        }

        // The highlight's current state is the source of truth: an active highlight means
        // connected, so each click flips it.
        bool connect = !m_facebookButtonHighlight.activeSelf;

        updateFacebookButtonState(connect);
    }

    private void sortTranslatedChatLanguages()
    {
        if (m_chatLanguageDropdown == null) return;

        m_chatLanguageDropdown.sortOptions(delegate(DropdownElement x, DropdownElement y)
        {
            // Terms ending in Unknown sort after everything else; the rest sort by displayed text,
            // ignoring case, e.g. "english" comes before "French".
            if (x.Term.EndsWith("Unknown")) return 1;
            if (y.Term.EndsWith("Unknown")) return -1;
            return string.Compare(x.Text, y.Text, true);
        });
    }

    //--------------------------------------------------------------------------- UI MODIFIERS
    public void updateFacebookButtonState(bool connected)
    {
        if (m_facebookButtonText)
        {
            m_facebookButtonText.SetTerm(connected ? m_connectedTerm : m_disconnectedTerm);
        }

        if (m_facebookButtonHighlight)
        {
            m_facebookButtonHighlight.SetActive(connected);
        }
    }

    public void hideGooglePlayButton()
    {
        m_googlePlayButton.SetActive(false);
    }

    public void onGooglePlayClicked()
    {
        if (m_googleButtonHighlight == null)
        {
            return;
        }

        bool connect = !m_googleButtonHighlight.activeSelf;

        updateGoogleButtonState(connect);
    }

    public void updateGoogleButtonState(bool connected)
    {
        if (m_googleButtonText)
        {
            m_googleButtonText.SetTerm(connected ? m_connectedTerm : m_disconnectedTerm);
        }

        if (m_googleButtonHighlight)
        {
            m_googleButtonHighlight.SetActive(connected);
        }
    }

    //--------------------------------------------------------------------------- BUTTON BEHAVIOUR
    public void onContactUsClicked()
    {
        // The body is the player id text, or empty when there is no text field.
        string body = string.Format(m_emailBody, m_playerIdText ? m_playerIdText.text : string.Empty);
        sendMail(m_emailSubject, body);
    }

    public static void sendMail(string emailSubject, string body)
    {
        // Subject and body are URL-escaped so spaces and symbols survive inside the mailto link.
        string mailURL = "mailto:" + m_emailAddress + "?subject=" + WWW.EscapeURL(emailSubject) + "&body=" + WWW.EscapeURL(body);
        Application.OpenURL(mailURL);
    }

    public void onHelpClicked()
    {
    }

    public void onCreditsClicked()
    {
    }

    public void onLinkADeviceClicked()
    {
    }

    public void onPrivacyPolicyClicked()
    {
        Application.OpenURL(m_privacyPolicyLink);
    }
}
