using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The tutorial: whether the player is in it (the profile's tutorialState), which step runs
/// (m_guiMode, which screens use to show and hide their tutorial elements), and the game events
/// that move it on. The steps play a story, ask for the player's name, send them into a battle
/// and end with the choice of race, which gives the player their real home base.
/// </summary>
public class StoryController : Singleton<StoryController>
{
    public enum eTutorialStates
    {
        NotInTutorial,
        NotShowingStartupPopup,
        InTutorial,
    }

    /// <summary>
    /// How the tutorial deploys a troop by itself: the battle lands it at this ground point as it starts.
    /// </summary>
    public class AutoDeployParams
    {
        public Vector2 m_groundPos;
    }

    /// <summary>
    /// One story for StoryDialog: the id of its terms ("Story/&lt;id&gt;/..."), how it shows, and
    /// the info handed back when it finishes.
    /// </summary>
    public class StoryQueue
    {
        public string storyID;
        public bool soundOnly;
        public bool transparentBackground;
        public List<float> autoAdvanceTimes;
        public Dictionary<string, Func<string, string>> fillParams = new Dictionary<string, Func<string, string>>();
        public GameData.StoryInfo storyInfo;

        public StoryQueue()
        {
        }

        public StoryQueue(GameData.StoryInfo info)
        {
            storyInfo = info;
        }
    }

    /// <summary>
    /// Entry points for scripts that finish a step themselves (the name dialog, the hero carrier).
    /// </summary>
    public static class StoryControllerCallables
    {
        public static void ManualNextStory()
        {
            if (!m_appQuit && isCreated())
            {
                instance.advance(eTrigger.Manual);
            }
        }
    }

    private enum eTrigger
    {
        StoryFinished,
        Manual,
        PlanetAttack,
        WeaponryUsed,
        RaceChosen,
        BattleWon,
    }

    private class StoryStep
    {
        public int m_guiMode;
        public string m_storyId;
        public ScreenType m_screen;
        public eTrigger m_advanceOn;

        public StoryStep(int guiMode, string storyId, ScreenType screen, eTrigger advanceOn)
        {
            m_guiMode = guiMode;
            m_storyId = storyId;
            m_screen = screen;
            m_advanceOn = advanceOn;
        }
    }

    private static readonly StoryStep[] s_steps =
    {
        new StoryStep(0, "Tutorial 1", ScreenType.INVALID, eTrigger.StoryFinished),
        new StoryStep(10, null, ScreenType.tutorialNameInputDialog, eTrigger.Manual),
        new StoryStep(20, "Tutorial 2", ScreenType.INVALID, eTrigger.PlanetAttack),
        new StoryStep(30, "Tutorial 3", ScreenType.INVALID, eTrigger.WeaponryUsed),
        new StoryStep(31, null, ScreenType.INVALID, eTrigger.BattleWon),
        new StoryStep(36, "Tutorial 4", ScreenType.INVALID, eTrigger.StoryFinished),
        new StoryStep(57, null, ScreenType.tutorialRaceSelect, eTrigger.RaceChosen),
    };

    /// <summary>
    /// The GUI mode outside the tutorial: after every step.
    /// </summary>
    public const int c_guiModeTutorialEnded = 1000;

    private const string c_stepKey = "StoryStep";

    /// <summary>
    /// The tutorial state a new player's profile starts with: NotInTutorial skips the tutorial
    /// (the login dialog's tutorial option asks for InTutorial).
    /// </summary>
    public eTutorialStates InTutorialHack { get; set; } = eTutorialStates.NotInTutorial;

    public int m_guiMode = c_guiModeTutorialEnded;
    public bool m_checkButtonsOnNextUpdate = false;
    public bool heroCarrierOnScene = false;

    public event Action onTutorialChanged;

    private int m_step = -1;
    // The current step still has to show its story or screen.
    private bool m_stepPending = false;

    /// <summary>
    /// After login: picks the tutorial up at the step the player left it.
    /// </summary>
    public void Init()
    {
        if (isInTutorialMode())
        {
            setStep(Mathf.Clamp(UserProfile.GetInt(c_stepKey, 0), 0, s_steps.Length - 1));
        }
        else
        {
            m_step = -1;
            m_stepPending = false;
            setGuiMode(c_guiModeTutorialEnded);
        }
    }

    public bool isInTutorialMode()
    {
        if (!PrefabSingleton<CWPlayer>.isCreated())
        {
            return false;
        }
        CWPlayer player = PrefabSingleton<CWPlayer>.instance;
        return player.m_playerProfile != null && !player.m_debugDisableStory
            && player.m_playerProfile.GetPlayerProfileTable().tutorialState == (byte)eTutorialStates.InTutorial;
    }

    /// <summary>
    /// The tutorial is played on its own galaxy map until the race is chosen.
    /// </summary>
    public bool isInTutorialGalaxy()
    {
        return isInTutorialMode();
    }

    public bool isTutorialEnded()
    {
        return !isInTutorialMode();
    }

    /// <summary>
    /// The player's units do not die in the tutorial battle.
    /// </summary>
    public bool isInvincible(Unit unit)
    {
        return unit != null && isInTutorialMode();
    }

    /// <summary>
    /// Whether a button may be used now: always outside the tutorial; in it, not while a story or
    /// a step's own screen waits to show.
    /// </summary>
    public bool checkButtonEnable(GameObject target)
    {
        if (!isInTutorialMode() || target == null)
        {
            return true;
        }
        return !m_stepPending;
    }

    #region game events

    public void onPlanetAttack()
    {
        // The tutorial's attack brings its own marines, which land by themselves at the south drop zone.
        if (isInTutorialMode() && m_step >= 0 && s_steps[m_step].m_advanceOn == eTrigger.PlanetAttack)
        {
            PrefabSingleton<CWPlayer>.instance.addTroop("T_Marine", 5, 1);
            PrefabSingleton<CWPlayer>.instance.getTroops().Last().m_autoDeployTutorial = new AutoDeployParams { m_groundPos = new Vector2(0f, -42f) };
        }
        advance(eTrigger.PlanetAttack);
    }

    public void onBeaconUsed()
    {
        advance(eTrigger.WeaponryUsed);
    }

    public void onBeaconOrSeismicDeployed()
    {
        advance(eTrigger.WeaponryUsed);
    }

    public void onSeismicShot()
    {
        advance(eTrigger.WeaponryUsed);
    }

    public void onPulseCannonShot()
    {
        advance(eTrigger.WeaponryUsed);
    }

    public void onBattleWon()
    {
        advance(eTrigger.BattleWon);
    }

    public void onResoureFlyerArrived()
    {
        m_checkButtonsOnNextUpdate = true;
    }

    public void onRaceChosen()
    {
        if (isInTutorialMode())
        {
            advance(eTrigger.RaceChosen);
        }
    }

    /// <summary>
    /// Skipping the tutorial goes straight to the choice of race.
    /// </summary>
    public void SkipToFactionSelect()
    {
        if (isInTutorialMode())
        {
            setStep(s_steps.Length - 1);
        }
    }

    #endregion

    #region steps

    private void advance(eTrigger trigger)
    {
        if (!isInTutorialMode() || m_step < 0 || m_step >= s_steps.Length || s_steps[m_step].m_advanceOn != trigger)
        {
            return;
        }

        if (TrackingManager.instance != null)
        {
            TrackingManager.instance.TutorialStepCompleted(new TrackingManager.GameStepParams { Action = "tutorial_step_" + s_steps[m_step].m_guiMode });
        }

        if (m_step + 1 < s_steps.Length)
        {
            setStep(m_step + 1);
        }
        else
        {
            finishTutorial();
        }
    }

    private void setStep(int step)
    {
        m_step = step;
        m_stepPending = true;
        UserProfile.SetInt(c_stepKey, step);
        setGuiMode(s_steps[step].m_guiMode);
    }

    private void setGuiMode(int guiMode)
    {
        m_guiMode = guiMode;
        m_checkButtonsOnNextUpdate = true;
        if (onTutorialChanged != null)
        {
            onTutorialChanged();
        }
    }

    private void showStep(StoryStep step)
    {
        if (!string.IsNullOrEmpty(step.m_storyId))
        {
            StoryDialog.OnStoryFinished -= onStoryFinished;
            StoryDialog.OnStoryFinished += onStoryFinished;
            StoryDialog.startStoryDialog(new StoryQueue(new GameData.StoryInfo { m_storyID = step.m_storyId }) { storyID = step.m_storyId });
        }
        if (step.m_screen != ScreenType.INVALID)
        {
            GUIController.instance.showScreen(step.m_screen);
        }
    }

    private void onStoryFinished(GameData.StoryInfo info)
    {
        if (m_step >= 0 && m_step < s_steps.Length && info != null && info.m_storyID == s_steps[m_step].m_storyId)
        {
            advance(eTrigger.StoryFinished);
        }
    }

    /// <summary>
    /// The race is chosen: the profile leaves the tutorial and gets the race's home base and a
    /// fresh galaxy map, then the game starts over on them.
    /// </summary>
    private void finishTutorial()
    {
        CWPlayer player = PrefabSingleton<CWPlayer>.instance;
        MyPlayerProfileTable table = player.m_playerProfile.GetPlayerProfileTable();
        table.tutorialState = (byte)eTutorialStates.NotShowingStartupPopup;
        table.galaxyData = new GalaxyData();
        player.clearTroops();

        m_step = -1;
        m_stepPending = false;
        UserProfile.DeleteKey(c_stepKey);
        setGuiMode(c_guiModeTutorialEnded);

        if (TrackingManager.instance != null)
        {
            TrackingManager.instance.TutorialCompleted();
        }

        bool cloud = Singleton<GameController>.instance.m_useAmazonCloud;
        Action restart = () => Singleton<Scheduler>.instance.DelayAction(() => Singleton<GameController>.instance.restartGame(), 0f);
        Action saveProfile = () => player.savePlayerProfile(restart);

        NewUserPrefab newUser = PrefabSingleton<NewUserPrefab>.instance;
        UnityEngine.Object scene = table.race == (byte)CWPlayer.eRaceType.Terran ? newUser.TerranScene : newUser.AlterianScene;
        if (scene == null)
        {
            saveProfile();
            return;
        }
        Action<Amazon.DynamoDBv2.AmazonDynamoDBResult> saved = result =>
        {
            if (result != null && result.Exception != null)
            {
                PSLog.Story.E("Saving the home base of race {0} failed: {1}", table.race, result.Exception.Message);
            }
            saveProfile();
        };
        PlanetData homebase = Matchmaking.SavePlanetFromTxtToAWS(CWPlayer.m_playerid, 0, scene.name, TimeUtil.UtcNowInUnix(), 0, cloud ? saved : null, cloud);
        if (homebase != null)
        {
            table.homebase = homebase;
        }
        if (!cloud)
        {
            saveProfile();
        }
    }

    #endregion

    /// <summary>
    /// Steps show on a planet or the galaxy map, not while the game loads or the intro plays.
    /// </summary>
    private static bool canShowStep()
    {
        if (GUIController.instance == null || LoadingScreen.isVisible() || !Singleton<GameController>.isCreated())
        {
            return false;
        }
        GameController.StateID state = Singleton<GameController>.instance.state;
        return state == GameController.StateID.Planet || state == GameController.StateID.GalaxyMap;
    }

    void Update()
    {
        if (m_stepPending && m_step >= 0 && canShowStep() && isInTutorialMode())
        {
            m_stepPending = false;
            m_checkButtonsOnNextUpdate = true;
            showStep(s_steps[m_step]);
        }

        if (m_checkButtonsOnNextUpdate)
        {
            m_checkButtonsOnNextUpdate = false;
            if (isInTutorialMode())
            {
                foreach (UIElementModifier modifier in FindObjectsOfType<UIElementModifier>())
                {
                    Selectable selectable = modifier.GetComponent<Selectable>();
                    if (selectable != null)
                    {
                        selectable.interactable = checkButtonEnable(modifier.gameObject);
                    }
                }
            }
        }
    }
}
