using UnityEngine;
using UnityEngine.UI;
using System.Linq;

/// <summary>
/// Login screen controller. Enter or the login button starts sign-in at most once; m_finished
/// blocks any further attempt after a name passes the length check.
/// </summary>
public class LoginUserDialog : MonoBehaviour
{
    // The title text for the login dialog.
    public string title = "User Login";

    // The text that appears next to the user name / email field.
    public string userNameLabel = "E-mail";

    // The text that appears next to the password field.
    public string passwordLabel = "Password";

    // The text that appears next to the error label when no account can be found.
    public string accountNotFound = "That account could not be found.";

    // The text that appears next to the error label when the account is banned.
    public string accountBanned = "That account has been banned.";

    // The text that appears next to the error label when the password is invalid.
    public string invalidPassword = "Password is invalid (6-24 characters).";

    // The text that appears next to the error label when the e-mail is invalid.
    public string invalidUsername = "E-mail is invalid.";

    // The text that appears next to the error label when a valid password is entered 
    // but is the wrong password for that user.
    public string wrongPassword = "Wrong password for that user.";

    public Texture2D loginBackground;
    public Texture2D cursor;

    public string m_nextScene = "battle";

    private string strErrorLabel = string.Empty;
    private GUIStyle strErrorLabelStyle = new GUIStyle();
    private float yStart;

    private uint m_race;
    private bool returnedError;

    public CanvasGroup m_canvasGroup;
    public Text m_errorText;
    public ToggleGroup m_toggleGroup;
    public InputField m_userNameField;
    public InputField m_passwordField;
    public InputField m_confirmPasswordField;
    public InputField m_emailField;
    public Button m_loginButton;
    public Button m_registerButton;
    public Button m_switchToLoginButton;
    public Button m_switchToRegisterButton;
    public GameObject[] m_showOnlyOnLogin;
    public GameObject[] m_showOnlyOnRegister;

    private bool m_finished;

    void Start()
    {
        strErrorLabelStyle.normal.textColor = Color.red;
        m_passwordField.text = "111";
        m_confirmPasswordField.text = "111";
        m_emailField.text = "1@1.11";
    }

    void Update()
    {
        if(!m_finished)
        {
            if(Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
            {
                onEnterPressed();
            }
        }
    }
    void onLogin()
    {
        if(!m_finished)
        {
            // A trimmed name shorter than 3 characters is rejected without setting m_finished, so
            // the user can correct it and try again.
            string userName = ((string)m_userNameField.text.Trim().Clone());

            if (userName.Length < 3)
            {
                PSLog.Game.E("Username should be at least 3 char long");
                return;
            }

            // Set before the sign-in call so an Enter press in a later frame cannot start a second
            // sign-in.
            m_finished = true;

            //set race
            CWPlayer.eRaceType raceType = CWPlayer.eRaceType.Alterian;
            bool isIntro = false;
            bool isTutorial = false;
            // With no active toggle the defaults stand: Alterian, no tutorial, no intro.
            if (m_toggleGroup.ActiveToggles().Count() > 0)
            {

                foreach (Toggle toggle in m_toggleGroup.ActiveToggles())
                {
                    
                    // Toggles are matched by substring of their object name, so renaming a toggle
                    // in the scene changes which race or mode it selects.
                    if (toggle.name.Contains("lterian"))
                    {
                        raceType = CWPlayer.eRaceType.Alterian;
                    }
                    else if (toggle.name.Contains("erran"))
                    {
                        raceType = CWPlayer.eRaceType.Terran;
                    }
                    else if (toggle.name.Contains("utorial"))
                    {
                        // Any tutorial toggle forces the Terran race, overriding a race toggle
                        // matched earlier in the same loop.
                        isTutorial = true;
						raceType = CWPlayer.eRaceType.Terran;
                        // A toggle name containing both substrings marks the intro tutorial as
                        // well.
                        if (toggle.name.Contains("ntro"))
                        {
                            isTutorial = true;
                         		isIntro = true;
                        }
                    }
                }
            }

            // Only the user name is trimmed; the password and e-mail are passed exactly as typed.
            PrefabSingleton<LoginUser>.instance.LoginUserNameAndPassword(userName, m_passwordField.text, m_emailField.text, raceType, isTutorial, isIntro, false, false);
        }
    }

    public void onLoginButton()
    {
        onLogin();
    }

    public void onEnterPressed()
    {
        onLogin();
    }
}
