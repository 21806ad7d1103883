using UnityEngine;
using UnityEngine.UI;

/*
* The name input dialog that is displayed upon entering the Tutorial.
* Will not allow the Player to continue to next phase unless there is a valid
* name in the input field
*/
public class TutorialNameInputDialog : CWScreen, IOnCWScreenDisable, IOnCWScreenEnable
{
    public CWInputField m_nameField;
    public Button m_okButton;

    void OnEnable()
    {
        OnCWScreenEnable();
    }

    public void OnCWScreenEnable()
    {
        // Clear field
        m_nameField.text = string.Empty;
        // The result is discarded here; the button is not disabled, and the check runs again on
        // submit.
        validateName();

        m_nameField.m_doneAction += onOkButtonClicked;

        activateInputField();
    }

    /// <summary>
    /// Selection and activation are spaced apart (0.2 s, then 0.3 s) so the field is selected
    /// before it starts taking input.
    /// </summary>
    private void activateInputField()
    {
        // Highlight input field
        Singleton<Scheduler>.instance.DelayAction(() =>
        {
            m_nameField.Select();
        }, 0.2f);
        Singleton<Scheduler>.instance.DelayAction(() =>
        {
            m_nameField.ActivateInputField();
        }, 0.3f);
    }

    void OnDisable()
    {
        OnCWScreenDisable();
    }

    public void OnCWScreenDisable()
    {
        if (m_nameField != null)
        {
            m_nameField.m_doneAction -= onOkButtonClicked;
        }
    }

    void Update()
    {
        // Enter is ignored while the screen is hidden, because the component can still be enabled
        // then.
        if (!m_visible)
        {
            return;
        }
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            onOkButtonClicked();
        }
    }

    //! Button event for the name input field
    public void onFieldValidate()
    {
        validateName();
    }

    public bool validateName()
    {
        // Length is measured after trimming, so surrounding spaces do not count; 3 to 21
        // characters pass.
        var name = m_nameField.text.Trim();

        var succeeded
            = name.Length >= 3
            && name.Length < 22;

        return succeeded;
    }

    //! Button event for the "OK" button
    public void onOkButtonClicked()
    {
        if (!m_visible)
        {
            return;
        }

        if (validateName())
        {
            // The trimmed text is written back so the profile and the server get the same value
            // that was validated.
            m_nameField.text = m_nameField.text.Trim();

            PrefabSingleton<CWPlayer>.instance.m_playerProfile.name = m_nameField.text;
            Singleton<GameController>.instance.ResourcebaseFixer.SetPlayerDisplayNameClient(m_nameField.text, 0); // Allow other players to queary right away. We know the player will accept the name he entered.
            PlayerPanel.setRefresh(false);

            hide();
            StoryController.StoryControllerCallables.ManualNextStory();
        }
        else
        {
            SystemMessages.showErrorMessageAt("Tutorial/Error/Name at least 3 characters", SystemMessages.Location.InitialLoadingState, null);
            // Refocuses the field so the player can retype without clicking it.
            activateInputField();
        }
    }
}
