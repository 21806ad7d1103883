/*
 * Drives the battle replay overlay. init shows the opponent name, resets the timer and speed,
 * unpauses and shows the during-replay elements. The battle loop then pushes the remaining time
 * through setTime. Button handlers cycle the speed, toggle pause through GameController, restart
 * the replay, or tear the battle down and return to the screen held in m_returnScreen. The static
 * instance is set in Awake and cleared in OnDestroy.
 */
using I2.Loc;

using UnityEngine;
using UnityEngine.UI;

public class ReplayScreen : CWScreen
{
	public static ScreenType m_returnScreen = ScreenType.map;
	public static ReplayScreen instance;

    [SerializeField]
    Text m_nameText;

    [SerializeField]
    Text m_timeText;

    [SerializeField]
    Text m_speedAmountText;

    [SerializeField]
    Image m_pauseImage;

    [SerializeField]
    Sprite m_playSprite;

    [SerializeField]
    Sprite m_pauseSprite;

    /// <summary>
    /// getSpeed returns the entry at m_currentSpeedIndex, so the only possible results are 1, 2 or
    /// 4.
    /// </summary>
    readonly int[] m_replaySpeeds = new int[] { 1, 2, 4 };
    int m_currentSpeedIndex = 1;
    int m_currentTimeSeconds = 0; // declared so it won't be updated unnecessarily
    bool m_paused = false;

    private bool paused
    {
        get { return m_paused; }
        // Every assignment updates the icon and forwards the state to GameController, even when
        // the value is unchanged; while paused, the play sprite is shown.
        set
        {
            m_paused = value;
            if (m_pauseImage)
                m_pauseImage.sprite = m_paused ? m_pauseSprite : m_playSprite;
            GameController.instance.setReplayPaused(m_paused);
        }
    }

    public GameObject[] m_duringReplayElements;
    public GameObject[] m_afterReplayElements;

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        instance = null;
    }

    public int getSpeed()
    {
        return m_replaySpeeds[m_currentSpeedIndex];
    }

    public void init()
    {
        if (m_nameText)
        {
            m_nameText.text = GameController.instance.replayEvent.opponentName;

            // A name starting with the marker is treated as a localization key: "<MAP_FAMILY>X" is
            // looked up as the term "Map/Planet name/X".
            if (m_nameText.text.StartsWith("<MAP_FAMILY>"))
            {
                m_nameText.text = LocalizationManager.GetTermTranslation("Map/Planet name/" + m_nameText.text.Replace("<MAP_FAMILY>", string.Empty));
            }
        }
        // With the cached time at 0, a first setTime(0) leaves the text as it was.
        m_currentTimeSeconds = 0;
        setSpeed(0);
        paused = false;
        setGuiState(true);
    }

    /// <summary>
    /// Called from Battle class (from FixedUpdate) when ReplayScreen is used
    /// </summary>
    /// <param name="remainingSeconds"></param>
    public void setTime(int remainingSeconds)
    {
        // Negative remaining time is shown as 0.
        if (remainingSeconds < 0)
            remainingSeconds = 0;

        // performance: string building and various generates garbage collection, so only update if an update is required
        if (m_timeText && remainingSeconds != m_currentTimeSeconds)
        {
            m_currentTimeSeconds = remainingSeconds;
            m_timeText.text = HumanReadableTimer.formatTime(m_currentTimeSeconds, false);
        }
    }

    public void onMapButton()
    {
        // Cleans up the playfield, the battle, gcp processing and the player's troops before
        // leaving; homebase goes home and any other value goes to the galaxy map.
        Playfield.instance.cleanUp(false);
        BattleController.instance.cleanUp();
        GameController.instance.gcp.endProcessing();
        CWPlayer.instance.restoreTroops();

        if (m_returnScreen == ScreenType.homebase)
            GameController.instance.goToHomeBase();
        else
            GameController.instance.goToGalaxyMap(false);
    }

    public void onSpeedButton()
    {
        // Wraps through the speed list: index 2 becomes (2+1)%3 = 0, which is 1x.
        m_currentSpeedIndex = (m_currentSpeedIndex + 1) % m_replaySpeeds.Length;
        setSpeed(m_currentSpeedIndex);
    }

    void setSpeed(int speedIndex)
    {
        // The modulo also wraps indices passed directly, so setSpeed(3) selects 1x.
        m_currentSpeedIndex = speedIndex % m_replaySpeeds.Length;

        if (m_speedAmountText)
        {
            m_speedAmountText.text = string.Format("{0}x", m_replaySpeeds[m_currentSpeedIndex]);
        }
    }

    public void onReplayEnd()
    {
        setGuiState(false);
    }

    public void onReplayReplayButton()
    {
        setGuiState(true);

        GameController.instance.gcp.endProcessing();
        BattleController.instance.cleanUp();
        // Replays the same stored replayEvent after ending processing and clearing the previous
        // battle.
        GameController.instance.replayBattle(GameController.instance.replayEvent);
    }

    public void onPauseButton()
    {
        paused = !paused;
    }

    private void setGuiState(bool duringReplay)
    {
        foreach (GameObject m_afterReplayElement in m_afterReplayElements)
        {
            m_afterReplayElement.SetActive(!duringReplay);
        }
        foreach (GameObject m_duringReplayElement in m_duringReplayElements)
        {
            m_duringReplayElement.SetActive(duringReplay);
        }
    }
}
