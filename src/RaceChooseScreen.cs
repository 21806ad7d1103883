using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tutorial screen where the player picks Alterian or Terran; m_selectedRace of LAST means nothing
/// is picked yet.
/// </summary>
public class RaceChooseScreen : CWScreen
{
    public Animator m_alterianDarkening;
    public Animator m_terranDarkening;

    //this animator manages the state change between opened and closed tutorial texts for Alterian & Terran
    public Animator m_alterianDescription;
    public Animator m_terranDescription;

    //both bookmarks has to be named Dark in race choose screen animator
    private bool m_alterianIsDark;
    private bool m_terranIsDark;

    //two bookmarks called Open are representing the state of the race info
    private bool m_alterianIsOpen = false;
    private bool m_terranIsOpen = false;

    // race description texts holders
    public Text m_alterianLongText;
    public Text m_terranLongText;

    //read more / read less button texts
    public Text m_alterianReadMoreText;
    public Text m_terranReadMoreText;

    // race consent buttons (important: needs to be disable when pressed first time to avoid overlaps)
    public Button m_JoinTerrans;
    public Button m_JoinAlterians;
    
    //flag of race choosing state
    bool m_raceChosen = false;

    // minimal font size at 4:3 resolutions
    public int m_minimumTextSizeAt4_3 = 13;

    // maximal font size at 16:9 resolutions
    public int m_maximumTextSizeAt16_9 = 16;

    // line spacing of the description texts
    public float m_lineSpacingAt4_3 = 0.9f;
    public float m_lineSpacingAt16_9 = 0.8f;
    
    //race to set for player
    CWPlayer.eRaceType m_selectedRace = CWPlayer.eRaceType.LAST;
	
	void Start()
	{
        m_alterianReadMoreText.text = I2.Loc.LocalizationManager.GetTermTranslation("Tutorial/Buttons/Read more");
        m_terranReadMoreText.text = I2.Loc.LocalizationManager.GetTermTranslation("Tutorial/Buttons/Read more");
        // Requesting the confirm dialog here makes sure it exists before the first join button is
        // pressed.
        GUIController.instance.getScreenByType(ScreenType.tutorialRaceConfirmDialog);
    }
    
    // resetting the race selection when the screen is shown
    void OnEnable()
    {
        hideConfirmDialog();
        m_selectedRace = CWPlayer.eRaceType.LAST;
        m_alterianIsOpen = false;
        m_terranIsOpen = false;
        updateAnimators();
        
        // Sizing is deferred so the canvas layout has settled before sizeDelta is read.
        Singleton<Scheduler>.instance.DelayAction(setTextSize, 0);
    }
    

    void setTextSize()
    {
        Canvas.ForceUpdateCanvases();

        CanvasScaler canvasScaler = GetComponent<CanvasScaler>();
        RectTransform rectTransform = transform as RectTransform;
        
        // Without a CanvasScaler and a RectTransform on this object, the font sizes stay as set in
        // the editor.
        if ((canvasScaler != null) && (rectTransform != null))
        {
            float resolutionX = canvasScaler.referenceResolution.x;
            float resolutionY = canvasScaler.referenceResolution.y;
            float aspectRatio = resolutionX / resolutionY;    // e.g. 16 / 9, or 4 / 3

            float screenX = rectTransform.sizeDelta.x;
            float screenY = rectTransform.sizeDelta.y;
            float pixelsPerUnit = screenX / screenY;        // e.g. 1344 / 800

            // lerp through the aspect ratio
            float aspect9_16 = 16f / 9f;
            // Maps the actual width/height ratio between the reference ratio (0) and 16:9 (1);
            // with a 4:3 reference, 1344/800 = 1.68 gives about 0.83, so the font is about 15.5
            // and rounds to 16.
            float pixelsPerUnitLevel = Mathf.InverseLerp(aspectRatio, aspect9_16, pixelsPerUnit);
            pixelsPerUnitLevel = Mathf.Clamp01(pixelsPerUnitLevel);

            // lerp through the font sizes, and choose one
            float exactFontSize = Mathf.Lerp(m_minimumTextSizeAt4_3, m_maximumTextSizeAt16_9, pixelsPerUnitLevel);
            float lineSpacingValue = Mathf.Lerp(m_lineSpacingAt4_3, m_lineSpacingAt16_9, pixelsPerUnitLevel);

            // apply to the texts
            if (m_alterianLongText)
            {
                m_alterianLongText.fontSize = Mathf.RoundToInt(exactFontSize);
                m_alterianLongText.lineSpacing = lineSpacingValue;
            }

            if (m_terranLongText)
            {
                m_terranLongText.fontSize = Mathf.RoundToInt(exactFontSize);
                m_terranLongText.lineSpacing = lineSpacingValue;
            }
        }
    }

    // calling animator for Alterian race tutorial zoom panel
    public void toggleAlterianDescription()
    {
        bool useAnimators = true;
        
        // useAnimators is always true here, so this simply flips the open state.
        m_alterianIsOpen = !(m_alterianIsOpen && useAnimators);
        if (m_alterianIsOpen)
        {
            m_alterianReadMoreText.text = I2.Loc.LocalizationManager.GetTermTranslation("Tutorial/Buttons/Read less");
        }
        else
        {
            m_alterianReadMoreText.text = I2.Loc.LocalizationManager.GetTermTranslation("Tutorial/Buttons/Read more");
        }
        updateAnimators();
    }

    // calling animator for Terran race tutorial zoom panel
    public void toggleTerranDescription()
    {
        bool useAnimators = true;
        
        m_terranIsOpen = !(m_terranIsOpen && useAnimators);
        if (m_terranIsOpen)
        {
            m_terranReadMoreText.text = I2.Loc.LocalizationManager.GetTermTranslation("Tutorial/Buttons/Read less");
        }
        else
        {
            m_terranReadMoreText.text = I2.Loc.LocalizationManager.GetTermTranslation("Tutorial/Buttons/Read more");
        }
        updateAnimators();
    }

    // updating zoom panel animators
    private void updateAnimators()
    {
        // A panel is darkened only when the other race is selected; with no selection neither is
        // dark.
        m_alterianIsDark = (m_selectedRace != CWPlayer.eRaceType.LAST) && (m_selectedRace != CWPlayer.eRaceType.Alterian);
        m_terranIsDark = (m_selectedRace != CWPlayer.eRaceType.LAST) && (m_selectedRace != CWPlayer.eRaceType.Terran);
        m_alterianDarkening.SetBool("Dark", m_alterianIsDark);
        m_terranDarkening.SetBool("Dark", m_terranIsDark);
        m_alterianDescription.SetBool("Open", m_alterianIsOpen);
        m_terranDescription.SetBool("Open", m_terranIsOpen);
    }

    // race joining buttons call function for race to select
    public void onJoinAlteriansButton()
    {
        // Ignored once a race is selected, so a second tap cannot switch race while the confirm
        // dialog is up.
        if (m_selectedRace == CWPlayer.eRaceType.LAST)
        {
            m_selectedRace = CWPlayer.eRaceType.Alterian;
            onJoinRaceButton();
        }
    }
    // race joining buttons call function for race to select
    public void onJoinTerransButton()
    {
        if (m_selectedRace == CWPlayer.eRaceType.LAST)
        {
            m_selectedRace = CWPlayer.eRaceType.Terran;
            onJoinRaceButton();
        }
    }

    // call function when any race joining button pressed
    private void onJoinRaceButton()
    {
        // After confirmation no further selection is accepted, even if a button event still
        // arrives.
        if (m_raceChosen)
        {
            return;
        }
        updateAnimators();
        if (m_selectedRace == CWPlayer.eRaceType.LAST)
        {
            onRaceCanceledButton();
        }
        showConfirmDialog();
    }

    // registering confirmation dialog screen and showing its texts for the selected race
    private void showConfirmDialog()
    {
        // Dialog texts are filled in the callback, so the race name is applied once the screen
        // instance is available.
        GUIController.instance.showScreen(ScreenType.tutorialRaceConfirmDialog, delegate(CWScreen screen)
        {
            var dialog = screen as RaceConfirmScreen;
            if (dialog == null)
            {
                return;
            }
            // The race enum name is passed to the localization helpers, so renaming eRaceType
            // members changes the text used.
            CWUtil.localizeTranslationFormat(dialog.m_confirmDescriptionText, m_selectedRace.ToString());
            CWUtil.localizeTermFormat(dialog.m_confirmButtonText, m_selectedRace.ToString());
            CWUtil.changeCaseIfNeeded(dialog.m_confirmButtonText);
        });
    }

    // hide the confirmation dialog screen
    private void hideConfirmDialog()
    {
        GUIController.instance.hideScreen(ScreenType.tutorialRaceConfirmDialog);
    }

    // set race for player when confirmed session
    public void onRaceConfirmedButton()
    {
        // disable joining race buttons in this screen when race was joined
        if (m_JoinTerrans != null)
        {
            m_JoinTerrans.enabled = false;
        }
        if (m_JoinAlterians != null)
        {
            m_JoinAlterians.enabled = false;
        }
        m_raceChosen = true;
        
        hideConfirmDialog();

        // The race is stored and stats reported only when a player profile exists; the story still
        // continues without one.
        if (PrefabSingleton<CWPlayer>.instance.m_playerProfile != null)
        {
            PrefabSingleton<CWPlayer>.instance.m_playerProfile.race = (byte)m_selectedRace;
			Singleton<GameStats>.instance.FractionChoosed ();
        }
        
        // The story step is deferred to run after this handler and the dialog hide have finished.
        Singleton<Scheduler>.instance.DelayAction(Singleton<StoryController>.instance.onRaceChosen, 0);
    }

    // cancel setting race for player
    public void onRaceCanceledButton()
    {
        m_selectedRace = CWPlayer.eRaceType.LAST;
        updateAnimators();
        hideConfirmDialog();
    }
}
