/*
 * Shows the XP level, medals, rank sprite and name for whoever holds a planet: the local player,
 * an opponent, or a resource base. setPlanet stores the planet and refreshes at once. The static
 * setRefresh marks panels for a deferred refresh, which Update then runs. refresh only works out a
 * target XP value. Each frame, updateLerpingDisplay eases the shown value toward that target. A
 * static pause, set by increaseDelayedAmount and cleared by decreaseDelayedAmount, freezes that
 * easing for every panel at the same time.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PlayerPanel : MonoBehaviour, IOnCWScreenEnable
{
    public Text m_nameText;

    public Image m_xpPercent;
    public Text m_xpText;

    public Text m_medalsText;
    public Image m_rankingSprite;

    public GameObject m_medalsHolder;

    /// <summary>
    /// Every panel adds itself here in Awake, so the static setRefresh can reach all of them.
    /// </summary>
    static private HashSet<PlayerPanel> m_instances = new HashSet<PlayerPanel>();
    Planet m_planet;
    bool m_refresh = false;

    // local lerping
    float m_lerpingXpCurrent = 0;
    int  m_lerpingXpTarget = 0;
    bool m_instantMode = true;
    float m_lerpFactor = 1.0f;
    bool m_planetOwnerIsMe = true;
    /// <summary>
    /// Static, so one pause call holds the XP animation of all panels together.
    /// </summary>
    static bool m_lerpingPaused = false;

    private void Awake()
    {
        m_instances.Add(this);
        // Before setPlanet has run, m_planet is still null, so this refresh returns without doing
        // anything.
        refresh();
    }

    private void Update()
    {
        // setRefresh only sets this flag, so several calls in one frame lead to a single refresh
        // here.
        if (m_refresh)
        {
            m_refresh = false;
            refresh();
        }

        updateLerpingDisplay();
    }

    void OnEnable()
    {
        OnCWScreenEnable();
    }

    public void OnCWScreenEnable()
    {
        // Each enabled panel points the shared xpIcon at its own XP text object, so the panel
        // enabled last holds it.
        CollectResourceSpawner.xpIcon = m_xpText.gameObject;
        // Instant mode makes the next updateLerpingDisplay jump straight to the target instead of
        // animating from a stale value.
        m_instantMode = true;

        updateLerpingDisplay();     // so we don't have lingering value
    }

    /// <summary>
    /// Has three cases: in instant mode it snaps to the target once; otherwise it eases toward the
    /// target unless the rounded value already matches or easing is paused; in every other case it
    /// leaves the display alone. Example: current 10, target 20, factor 1, deltaTime 0.1 gives Lerp
    /// 10 + 10 * 0.1 = 11. Later frames keep closing the gap until it is within 0.5, when the value
    /// snaps to 20. Mathf.Lerp clamps t to 1, so a large factor * deltaTime jumps straight to the
    /// target.
    /// </summary>
    private void updateLerpingDisplay()
    {
        if (m_instantMode)
        {
            m_lerpingXpCurrent = m_lerpingXpTarget;
            m_instantMode = false;
        }
        else if ((Mathf.RoundToInt(m_lerpingXpCurrent) != m_lerpingXpTarget) && !m_lerpingPaused)
        {
            m_lerpingXpCurrent = Mathf.Lerp(m_lerpingXpCurrent, m_lerpingXpTarget, m_lerpFactor * GameController.deltaTime);

            if (m_lerpingXpCurrent != m_lerpingXpTarget)
            {
                if (Mathf.Abs(m_lerpingXpCurrent - m_lerpingXpTarget) <= 0.5f)
                {
                    m_lerpingXpCurrent = m_lerpingXpTarget;
                }
            }
        }
        else
        {
            return;     // nothing to change
        }

        // Floors the eased value, so 11.7 shows as 11.
        uint currentLevel = (uint)Mathf.FloorToInt(m_lerpingXpCurrent);

        if (m_xpPercent != null)
        {
            // Only the local player's panel fills the bar, with half of GameData's percent toward
            // the next level; other panels show it empty.
            m_xpPercent.fillAmount = (m_planetOwnerIsMe) ? Singleton<GameData>.instance.getXpLevelPercentToNext(m_lerpingXpCurrent)*0.5f : 0.0f;
        }

        if (m_xpText)
        {
            // For the local player the value is raw XP and is turned into a level. For other
            // owners the target is already a level or rating, so it is shown directly.
            m_xpText.text = (m_planetOwnerIsMe) ? Singleton<GameData>.instance.getXpLevel(currentLevel).ToString() : currentLevel.ToString();
        }
    }

    /// <summary>
    /// Only panels that show the local player's own data are marked; panels for opponents and
    /// resource bases keep their values.
    /// </summary>
    static public void setRefresh(bool selfOnly = false)     //call when you want to refresh all layouts
    {
        foreach (PlayerPanel instance in m_instances)
        {
            if (instance.m_planetOwnerIsMe)
            {
                instance.m_refresh = true;
            }
        }
    }

    public void setPlanet(Planet planet)
    {

        m_planet = planet;
        // The pending flag is cleared because refresh runs right here, and the display then snaps
        // to the new target.
        m_refresh = false;
        m_instantMode = true;
        refresh();

        updateLerpingDisplay();
    }

    private void refresh()
    {
        if (m_planet == null)
        {
            return;
        }

        GalaxyData.Opponent opponent = m_planet.GetOpponent();
        // The planet counts as the player's own only when it has no opponent and is not a resource
        // base.
        m_planetOwnerIsMe = (opponent == null) && (!m_planet.isResourceBase());

        // The name text is left unchanged while a BattleController exists and is in its Eval
        // state.
        if (!(Singleton<BattleController>.isCreated() && (PrefabSingleton<BattleController>.instance.currentState == BattleController.StateID.Eval)))
        {
            if (m_nameText != null)
            {
                m_nameText.text = m_planet.getFriendlyName();
            }
        }

        if (m_medalsHolder)
        {
            m_medalsHolder.SetActive(m_planet.GetPlanetOwnerType() != ePlanetOwnerType.Scavenger);
        }

        // The target source depends on the owner. For a resource base it is the planet level. For
        // opponent id 0 whose scavenger layout has level info, it is that level's Rating. For any
        // other opponent it is the cached XP level. For the local player it is raw profile XP.
        m_lerpingXpTarget = 0;
        if (m_planet.isResourceBase())
        {
            m_lerpingXpTarget = GalaxyDataUtility.getPlanetLevel(m_planet);
        }
        else if (opponent != null)
        {
            if ((opponent.opponentId == 0) && Singleton<GameData>.instance.m_LevelInfos.ContainsKey((int)opponent.scavengerLayoutId))
            {
                GameData.LevelInfo li = Singleton<GameData>.instance.m_LevelInfos[(int)opponent.scavengerLayoutId];
                m_lerpingXpTarget = li.Rating;
            }
            else
            {
                m_lerpingXpTarget = opponent.cached_opponentXPLevel;
            }
        }
        else
        {
            m_lerpingXpTarget = (int)PrefabSingleton<CWPlayer>.instance.m_playerProfile.xp;
        }

        if (m_medalsText != null)
        {
            // Medals come from the opponent's cached count, or from the player's profile when
            // there is no opponent.
            m_medalsText.text = (opponent != null) ? opponent.cached_opponentMedals.ToString() : PrefabSingleton<CWPlayer>.instance.m_playerProfile.medals.ToString();
        }

        if (m_rankingSprite != null)
        {
            if (opponent != null)
            {
                m_rankingSprite.sprite = CWUtil.getPlayerRankSprite(opponent.cached_opponentRace, (byte)opponent.cached_opponentRank, eSpriteSize.Small);
            }
            else
            {
                m_rankingSprite.sprite = CWUtil.getPlayerRankSprite(PrefabSingleton<CWPlayer>.instance.m_playerProfile.race, PrefabSingleton<CWPlayer>.instance.m_playerProfile.currentRank, eSpriteSize.Small);
            }

            // The rank sprite is hidden on scavenger planets, just like the medals holder above.
            m_rankingSprite.gameObject.SetActive(m_planet.GetPlanetOwnerType() != ePlanetOwnerType.Scavenger);
        }
    }


    public static void increaseDelayedAmount(float amountToDelay)
    {
        // Sets the shared pause; until decreaseDelayedAmount runs, no panel advances its eased
        // value.
        m_lerpingPaused = true;
    }

    public static void increaseDelayedCount()
    {
    }

    public static void decreaseDelayedAmount(float amountArrived)
    {
        // Clears the shared pause, so every panel resumes easing on its next Update.
        m_lerpingPaused = false;
    }

    public void onRankClicked()
    {
        GUIController.instance.showScreen(ScreenType.rankList);
    }
}
