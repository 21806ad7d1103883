using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using I2.Loc;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

/// <summary>
///  Displays the hints and messages on loading screen. 
///  Also positions the progress bar/text holder accordingly. 
///  All other controls that the loading screen requires those can be set from inside the BaseStack -IconLoadingScreen.
///  [NOTE]  Loading screen can't be used as a standalone scene because it relies on BaseStack -IconLoadingScreens settings for Loading screen hints, messages and ui elements.
///          You are free to change anything in BaseStack -IconLoadingScreen that you need. Only restriction is the @m_backgroundChangeEveryXHints variable.
///  [NOTE]  You can only display one of the messages at the time. 
/// </summary>
public class LoadingScreen : MonoBehaviour
{
    /// <summary>
    /// The possible messages in the loading screen. 
    /// Each message has a corresponding group in the Base Stack Icon/Loading Screen/Common/I2 Language source/loading_screen.json file.
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// Values start at 0 and each name doubles as a term suffix and as a child name under the
        /// info panels holder, so renaming one breaks both lookups.
        /// </summary>
        ServerVersionMismatch = 0,
        BaseUnderAttack,
        LoggedInFromOtherDevice,
        ServerMaintenance,
        GameCenterRequired,
        ProfileMismatch
    }

    public Text m_hintText;
    public Text m_playerIdText;
    public Text m_progressText;
    public Slider m_progressBar;
    public RawImage m_background;       //  One of the images gets chosen randomly
    public Texture[] m_loadingImages;

    /// <summary>
    /// After each @m_backgroundChangeEveryXHints, the background will be set to a random of the source images. 
    /// </summary>
    [SerializeField] private int m_backgroundChangeEveryXHints = 2;
    /// <summary>
    /// The hint change interval in seconds. Each @m_backgroundChangeEveryXHints * this seconds, a random hint from the loading_hints_captions I2 Language source will be displayed and after 
    /// @m_backgroundChangeEveryXHints * @m_backgroundChangeEveryXHints hints, a new random background will be displayed.
    /// </summary>
    [Range(0f, 60f)] public float m_hintAutoChangeIntervalSeconds = 6f;

    /// <summary>
    /// Static so an ID set before the scene loads survives until Awake shows it.
    /// </summary>
    private static string m_playerId;

    /// <summary>
    /// The translation terms prefix for messages. One of the messages in the loading_screen.json file will be decided with the suffix of the MessageType. 
    /// </summary>
    public const string m_messagePrefix = "Loading screen/";

    // all hint terms should be under this parent term.
    private const string m_hintsTerms = "Loading hints";

    /// <summary>
    /// This player pref must be set by the prefab using this script before this script loads. This player pref should reflect the current hq level of the player. 
    /// This will actually prevent the players to see the hints that doesn't suit them.
    /// [NOTE]  This can only be used once. After this hints player pref set, since server will be still loading and this should not set, hints will not reload for that session.
    /// </summary>
    public const string m_hqLevelKey = "Hq level for loading hints";

    /// <summary>
    /// Message window root. Establish the connection in editor.
    /// </summary>
    [SerializeField] private GameObject m_messageWindow;
    /// <summary>
    /// The message title text. Establish the connection in editor.
    /// </summary>
    [SerializeField] private Text m_messageTitleText;
    /// <summary>
    /// The message description text. Establish the connection in editor.
    /// </summary>
    [SerializeField] private Text m_messageDescriptionText;
    /// <summary>
    /// Parent for panels that include details for messages. Each first level child will be named with the corresponding message type.
    /// </summary>
    [SerializeField] private Transform m_infoPanelsHolder;
    /// <summary>
    /// The message time left in string format text. Establish the connection in editor.
    /// </summary>
    [SerializeField] private Text m_messageTimeLeftText;
    /// <summary>
    /// Time left seconds for the message.
    /// </summary>
    private float m_messageRemainingTime = 0f;
    /// <summary>
    /// Remaining hint time. When hint changes, if it will change the background as well is calculated using @m_backgroundChangeEveryXHints.
    /// </summary>
    private float m_hintRemainingTime = 0f;
    /// <summary>
    /// How many times the hint text changed (not every frame)
    /// </summary>
    int m_numHintChanges;

    public PrivacyAndTermsDialog m_privacyAndTerms;

    static GameObject m_root;

    static LoadingScreen m_instance;

    /// <summary>
    /// The player id. When changed, it will be displayed on the loading screen (only if loading screen currently loaded). 
    /// </summary>
    public static string playerId
    {
        get { return m_playerId; }

        set
        {
            m_playerId = value;

            // With no live instance the value is only stored; Awake displays it when the scene
            // loads.
            if (m_instance != null && !string.IsNullOrEmpty(value))
            {
                //  if it's not 0, set ID
                if (value != 0.ToString())
                {
                    m_instance.m_playerIdText.localizeTranslationFormat(value);
                }
            }
        }
    }

    /// <summary>
    /// The only reason for this method is when change the value of textfield at Start, it might reload the hints and background twice. 
    /// If there is an instance of loading screen it is enabled. If not, a new one will load. 
    /// </summary>
    public static bool hasInstance()
    {
        return m_instance != null;
    }

    public static LoadingScreen instance
    {
        get
        {
            return m_instance;
        }
    }

    /// <summary>
    /// Loading is asynchronous through the scene, so the instance stays null until the new scene's
    /// Awake runs.
    /// </summary>
    public static void load()
    {
        if (m_instance == null)
        {
            GameController.LoadSceneIfNotLoaded("loadingscreen", LoadSceneMode.Additive);
        }
    }

    /// <summary>
    /// Unloads the loading screen scene. Since within the hierarchy it isn't Singleton but FindObjectOfType, it's not a problem. Now it will load again when necessary. 
    /// </summary>
    public static void unload()
    {
        if (m_instance != null)
        {
            GameController.UnloadSceneIfLoaded("loadingscreen");
        }
    }

    public static void show()
    {
        // Throws if called before any loading screen has run Awake, because m_root is only set
        // there.
        m_root.SetActive(true);
    }

    public static void hide()
    {
        if (m_root != null)
        {
            m_root.SetActive(false);
        }
    }

    public static bool isVisible()
    {
        return m_root != null && m_root.activeInHierarchy;
    }

    private void Awake()
    {
        // A second copy destroys the older instance and becomes the instance itself.
        if (m_instance != null && m_instance != this)
        {
            DestroyImmediate(m_instance.gameObject);
        }

        m_instance = this;

        setRandomBackgroundImage();

        // When m_playerIdText is unassigned but an ID exists, the else branch still calls into the
        // missing text.
        if (string.IsNullOrEmpty(m_playerId) && m_playerIdText)
            m_playerIdText.text = string.Empty;

        else
            m_playerIdText.localizeTranslationFormat(m_playerId);

        hideMessageWindow();

        // Set last, so show and hide act on whichever instance finished Awake most recently.
        m_root = gameObject;
    }

    private void OnEnable()
    {
        // Restarting at zero means each time the screen is enabled the hint counter begins again.
        m_numHintChanges = 0;
        setHintText();

        // Sets the value first while the old max still applies; the max is then reset to 1000 for
        // the new session.
        setProgressBar(0f);
        setProgressBarMaxValue(1000);
    }

    private void Update()
    {
        m_hintRemainingTime -= Time.deltaTime;

        // Resetting happens inside setHintText, so the timer restarts even when no hint text is
        // assigned.
        if (m_hintRemainingTime < 0)
        {
            setHintText();
            m_numHintChanges++;
        }
    }

    /// <summary>
    /// Sets a random hint caption from the collection of loading hint titles with the same prefixes [and suffixes based on HQ condition] (@m_hintsTerms).
    /// @m_hqLevelKey Must be set before this script starts. Based on HQ level condition of the suffixed hints, this searches for hints that are viewable.
    /// </summary>
    private void setHintText()
    {
        // Reset before the null check so Update does not call this every frame when there is no
        // hint text.
        m_hintRemainingTime = m_hintAutoChangeIntervalSeconds;

        if (m_hintText == null)
            return;

        var hintTerm = string.Empty;

        // Matches terms like "Loading hints/5_mincc3_maxcc7", giving an inclusive HQ range of 3 to
        // 7.
        Regex hqRegex = new Regex(@"\d+_mincc(\d+)_maxcc(\d+)");
        // Without the key the level is 0, which selects the fixed default hint below.
        int hqLevel = PlayerPrefs.HasKey(m_hqLevelKey) ? PlayerPrefs.GetInt(m_hqLevelKey) : 0;

        List<string> suitableHintTerms = new List<string>();
        foreach (var hintListTerm in LocalizationManager.GetTermsList().FindAll(x => x.StartsWith(m_hintsTerms)))
        {
            
            GroupCollection groups = hqRegex.Match(hintListTerm).Groups;
            // A failed match still reports three groups, with empty values.
            if (groups.Count != 3) continue; // the whole match and the two range numbers

            // A failed parse writes 0 into the out argument, so an unmatched term ends up with
            // range 0 to 0 and is shown only at HQ level 0.
            int minCC = 0;
            int.TryParse(groups[1].Value, out minCC);
            int maxCC = int.MaxValue;
            int.TryParse(groups[2].Value, out maxCC);

            if (hqLevel >= minCC && hqLevel <= maxCC)
            {
                suitableHintTerms.Add(hintListTerm);
            }
        }

        // Progress and max are floats, so the ratio is fractional: 250 of 1000 gives 0.25.
        var current = getProgress();
        var max = getProgressBarMaxValue();

        // when entering base lower than 30% progress.
        if (hqLevel == 0 && max != 0 && current / max <= 0.3f)
        {
            hintTerm = "Loading hints/0_mincc100_maxcc100";
        }
        //  for first start, show default hint until time passes
        else if (hqLevel == 0 && Time.timeSinceLevelLoad < m_hintAutoChangeIntervalSeconds * 0.9f)
        {
            hintTerm = "Loading hints/0_mincc100_maxcc100";
        }
        else if (suitableHintTerms.Count > 0)
        {
            hintTerm = suitableHintTerms[UnityEngine.Random.Range(0, suitableHintTerms.Count)];
        }

        // If nothing matched, hintTerm stays empty and the text shows whatever translating an
        // empty term returns.
        m_hintText.text = LocalizationManager.GetTermTranslation(hintTerm);
    }

    /// <summary>
    /// Sets the background of the loading screen to a random image. Can be used to re-set it to another 
    /// image in a session.
    /// </summary>
    private void setRandomBackgroundImage()
    {
        //  remove nulls and get it as a list
        if (m_background)
        {
            // Throws if m_loadingImages is null even though m_background is assigned.
            var imagesList = m_loadingImages.Where(x => x != null).ToList();

            //  if there are images to show after removing nulls, choose one of ones that left 
            if (imagesList != null && imagesList.Count > 0)
                m_background.texture = imagesList[UnityEngine.Random.Range(0, imagesList.Count)];
        }
    }

    private void OnDestroy()
    {
        if (m_instance == this)
            m_instance = null;
    }

    /// <summary>
    /// Set the maximum value to our progress bar.
    /// </summary>
    /// <param name="value">Value.</param>
    public void setProgressBarMaxValue(int value)
    {
        if (m_progressBar)
            m_progressBar.maxValue = value;
    }

    /// <summary>
    /// Gets the progress bar max value.
    /// </summary>
    /// <returns>The progress bar max value.</returns>
    public float getProgressBarMaxValue()
    {
        return m_progressBar ? m_progressBar.maxValue : 0f;
    }

    /// <summary>
    /// Sets the value of progress bar to its max value if the value is higher than that
    /// </summary>
    /// <param name="value">Value.</param>
    public void setProgressBar(float value)
    {
        // Without a progress bar the max is 0, which also suppresses the percentage text.
        float max = getProgressBarMaxValue();

        if (value > max)
            value = max;

        // Skipping an unchanged value avoids rebuilding the text each call.
        if (m_progressBar && m_progressBar.value == value)
            return;

        //  set the main bar
        if (m_progressBar)
            m_progressBar.value = value;

        //  and text
        if (max != 0 && m_progressText)
            m_progressText.text = string.Format("{0}%", Mathf.RoundToInt(value / max * 100));
    }

    /// <summary>
    /// Gets the progress bar's current value 
    /// </summary>
    /// <returns>The progress.</returns>
    public float getProgress()
    {
        return m_progressBar ? m_progressBar.value : 0f;
    }

    /// <summary>
    /// Increases the value of the progress bar by one
    /// </summary>
    public void nudgeProgressBar()
    {
        if (m_progressBar)
            setProgressBar((int)m_progressBar.value + 1);
    }

    /// <summary>
    /// Shows the message window.
    /// </summary>
    /// <param name="oldPlayerName"> Only needed if this is profile mismatch message</param>
    /// <param name="oldHQLevel"> Only needed if this is profile mismatch message</param>
    public void showMessageWindow(MessageType messageType, string oldPlayerName = null, int oldHQLevel = 0, float remainingTimeInSeconds = 0)
    {
        /// If any of the objects are missing don't show it.
        if (m_infoPanelsHolder == null || m_messageDescriptionText == null || m_messageTimeLeftText == null || m_messageTitleText == null || m_messageWindow == null)
        {
            return;
        }

        // The enum name selects the term group, e.g. "Loading screen/ServerMaintenance/Title".
        var message = messageType.ToString();
        m_messageRemainingTime = remainingTimeInSeconds;

        // activate the message window
        m_messageWindow.SetActive(true);

        // set texts
        m_messageTitleText.text = LocalizationManager.GetTermTranslation(m_messagePrefix + message + "/Title");
        m_messageDescriptionText.text = LocalizationManager.GetTermTranslation(m_messagePrefix + message + "/Description");

        if (messageType == MessageType.ProfileMismatch)
        {
            // The service name fills {0}; the description also takes the old player name as {1}
            // and the HQ level as {2}.
            var service = "Google Play";
            m_messageTitleText.text = string.Format(m_messageTitleText.text, service);
            m_messageDescriptionText.text = string.Format(m_messageDescriptionText.text, service, oldPlayerName ?? "Unknown", oldHQLevel);
        }

        m_messageTitleText.changeCaseIfNeeded();
        m_messageDescriptionText.changeCaseIfNeeded();

        // Only the panel whose child name equals the message type is activated; the others are
        // hidden, so one panel shows at a time.
        foreach (var enumName in System.Enum.GetNames(typeof(MessageType)))
        {
            var t = m_infoPanelsHolder.Find(enumName);
            if (t != null && t.gameObject != null)
            {
                t.gameObject.SetActive(messageType.ToString() == enumName);
            }
        }

        //  Update the time left text while the base under attack message is shown. 
        if (messageType == MessageType.BaseUnderAttack && remainingTimeInSeconds > 0)
        {
            StartCoroutine(messageTimerUpdater());
        }
    }

    /// <summary>
    /// Hiden the message window.
    /// </summary>
    public void hideMessageWindow()
    {
        // While the game is error-paused the window stays open, including after the retry buttons
        // are pressed.
        if (m_messageWindow && !GameController.instance.errorPaused)
            m_messageWindow.SetActive(false);
    }

    /// <summary>
    /// Called when try again to login pressed after server Maintenance. 
    /// </summary>
    public void onRetryLoginButton()
    {
        // hide the message window
        hideMessageWindow();
        GameController.instance.retryLoginFromServerMaintenance();
    }

    /// <summary>
    /// Called when try again to login with gamecenter pressed after canceling the gamecenter login. 
    /// </summary>
    public void onRetryLoginWithGameCenter()
    {
        //  Here, because if we are in this state, GameController hasn't started to login yet. GooglePlayRequired will reinitiate the login process. 
        if (GooglePlayRequired.instance != null)
            GooglePlayRequired.instance.Login();
    }

    /// <summary>
    /// Called when find out more on server maintenance pressed
    /// </summary>
    public void onFindOutMoreButton()
    {
        // The term holds a link; it opens only if the translation contains a scheme separator.
        string url = LocalizationManager.GetTermTranslation(m_messagePrefix + MessageType.ServerMaintenance + "/FindOutMoreURL");

        if (url.Contains(@"://"))
        {
            Application.OpenURL(url);
        }
    }

    /// <summary>
    /// Called when store button pressed on server version mimsatch error message in loading screen
    /// </summary>
    public void onStoreButton()
    {
        var storeUrl = CWUtil.getRateUrl();

        if (!string.IsNullOrEmpty(storeUrl))
        {
            Debug.LogFormat("Store button clicked. Opening {0}", storeUrl);
            Application.OpenURL(storeUrl);
        }
    }

    private IEnumerator messageTimerUpdater()
    {
        while (m_messageRemainingTime > 0)
        {
            // update the time left.
            if (m_messageTimeLeftText)
                m_messageTimeLeftText.text = HumanReadableTimer.formatTime(Mathf.CeilToInt(m_messageRemainingTime));

            // wait for the end of the frame
            yield return new WaitForEndOfFrame();
            m_messageRemainingTime -= Time.deltaTime;
        }

        Debug.LogWarning("Time is over. Trying to log in again.");
    }

    /// <summary>
    /// Called when pressed to continue with local version on profile mismatch error message
    /// </summary>
    public void onUseLocalProfileButton()
    {
        hideMessageWindow();
        LoginUser.instance.ContinueWithDeviceIDProfile();
    }

    /// <summary>
    /// Called when pressed to continue with cloud version on profile mismatch error message
    /// </summary>
    public void onLoadOldProfileButton()
    {
        hideMessageWindow();
        LoginUser.instance.ContinueWithGameCenterProfile();
    }
}
