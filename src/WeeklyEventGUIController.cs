/*
 * Drives the weekly competitive event screen, which has an individual tab and an alliance tab.
 * Enabling the screen asks the player object for the current standings and asks for the alliance
 * leaderboard. The standings come back through atom, which builds a Params object and passes it to
 * Init, fills the leaderboard rows and saves the current order to eventinfo.dat so the next visit
 * can show position changes. The alliance list comes back through OnAllianceListArrived. Each
 * frame, Update refreshes the timers and the goal slider, then CheckAndSwitch picks an
 * EventGuiStateEnum value. The eventState setter shows only the children tagged with that state's
 * name, and claim handlers grant quanta and save the profile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

/// <summary>
/// Screen controller whose visible layout is driven entirely by eventState. It keeps the last event
/// Params in m_params and the total quanta awaiting a final claim in claimAllTheseAtTheEnd.
/// </summary>
public class WeeklyEventGuiController : CWScreen, IOnCWScreenEnable
{
    /// <summary>
    /// One fixed milestone reward: once VictoryPointsEarned reaches Goal, Prize quanta can be
    /// claimed, and Claimed records that this has happened.
    /// </summary>
    public class FixReward
    {
        public int Goal;
        public int Prize;
        public bool Claimed;
    }

    /// <summary>
    /// Snapshot of one individual event, built in atom or FakeInit and read by the timers, the
    /// slider and CheckAndSwitch.
    /// </summary>
    public class Params
    {
        public DateTime EventStartTime;
        public DateTime EventEndTime;
        /// <summary>
        /// Read by index 0 to PRIZES_COUNT - 1, with goals expected in rising order for the
        /// three-segment slider.
        /// </summary>
        public FixReward[] FixRewards;
        public List<int> RankPrizes;
        public bool RadarLevelRequirementMet;
        public int VictoryPointsEarned;
    }

    public static WeeklyEventGuiController instance = null;
    public bool operatedFromEditor;

    /// <summary>
    /// Each name doubles as the tag that VisibilityHelper.setAllChildrenVisibility matches against
    /// child objects, so renaming a value changes which children are shown.
    /// </summary>
    public enum EventGuiStateEnum
    {
        Loading,
        NoEvent,
        NotJoined,
        Joined,
        Finished,
        NotEnoughLvl,

        AllianceLoading,
        AllianceNoEvent,
        AllianceNotJoined,
        AllianceJoined,
        AllianceFinished,
        AllianceNotEnoughLvl,

        /// <summary>
        /// Starting value of _eventState, so the first real assignment always differs and triggers
        /// a visibility refresh.
        /// </summary>
        INVALID // keep it at the end please
    }

    private EventGuiStateEnum _eventState = EventGuiStateEnum.INVALID;
    /// <summary>
    /// Holds the untouched finished-event text template, so later calls to FinishedEvent replace
    /// "###" in the template and not in text that has already been filled.
    /// </summary>
    private string localizedFinishedEventText;
    public EventPrizeCardCollector epc;

    public EventGuiStateEnum eventState
    {
        get { return _eventState; }
        // Reapplies child visibility only when the state changes, or on every set while
        // operatedFromEditor is true. FinishedEvent runs only when entering Finished outside
        // editor mode, so the claim totals are computed once per transition.
        set
        {
            if (operatedFromEditor || value != _eventState)
            {
                VisibilityHelper.setAllChildrenVisibility(transform, value.ToString());
                if (value == EventGuiStateEnum.Finished && !operatedFromEditor)
                {
                    FinishedEvent();
                }
            }

            // Stored after the refresh, so FinishedEvent and the visibility helper still see the
            // previous state in _eventState while they run.
            _eventState = value;
        }
    }

    [Header("Leaderboard Elements, Event GUI States")]
    public EventRankListElement[] leaderboardElements;

    public const int PRIZES_COUNT = 3;

    [Header("Edar, Sliders, Texts")]
    public Image edarBGImage;

    public Slider eventEndTimerSlider;
    public Slider eventStartTimerSlider;
    public Slider eventGoalSlider;

    public Text eventEndTimerText;
    public Text eventStartTimerText;
    public Text currentPointsText;
    public Text allClaimText;
    public Text eventClaimText;
    public Text eventFinishedText;

    public GameObject allClaimGameObject;
    public Transform m_weeklyEventsSpawnPoint;

    /// <summary>
    /// Registers the singleton before onRestartGame, because the restart path goes through
    /// eventState and CheckAndSwitch, which use this instance's fields.
    /// </summary>
    public void Awake()
    {
        instance = this;
        onRestartGame();
        MessageDispatcher.addListener("AllianceElementButtonClicked", elementClickMessageHandler);
    }

    /// <summary>
    /// Resets to individual mode with both loading flags set. The NotEnoughLvl assignment is
    /// followed at once by CheckAndSwitch, which moves the state to Loading because m_stillLoading
    /// is true.
    /// </summary>
    public override void onRestartGame()
    {
        base.onRestartGame();

        operatedFromEditor = false;
        m_stillLoading = true;
        m_allianceStillLoading = true;

        SetAllianceMode(false);
        eventState = EventGuiStateEnum.NotEnoughLvl;
        CheckAndSwitch();
    }

    protected Params m_params;

    #region Fix Reward

    [Header("Fix Reward")] public Button[] m_fixRewardClaimButtons = new Button[PRIZES_COUNT];
    public Text[] m_fixRewardGoalTexts = new Text[PRIZES_COUNT];
    public Text[] m_fixRewardClaimButtonTexts = new Text[PRIZES_COUNT];
    public Text[] m_fixRewardTexts = new Text[PRIZES_COUNT];
    public GameObject[] m_fixRewardClaimed = new GameObject[PRIZES_COUNT];

    #endregion

    /// <summary>
    /// Clears the static instance only if it still points here, so a newer screen that has already
    /// replaced it stays registered.
    /// </summary>
    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }

        m_hasNewEvent = false;
        MessageDispatcher.removeListener("AllianceElementButtonClicked", elementClickMessageHandler, true);
    }

    #region Edar Image

    [Header("Edar background")] public Sprite[] edarBGSprites;

    public Sprite edarBGAllianceSprite;

    #endregion

    #region Alliance

    /// <summary>
    /// Container of AlliancesSearchElement rows. Its child count also caps how many alliances are
    /// requested and displayed.
    /// </summary>
    [Header("Alliance")] [SerializeField] private Transform m_allianceRowsHolder;
    [SerializeField] private Text m_playersAlliancePrestigePoints;
    [SerializeField] private Text[] m_allianceRankRewardTexts;
    [SerializeField] private Transform m_weeklyEventsAllianceSpawnPoint;
    [SerializeField] private Text m_allianceFinalRankText;
    [SerializeField] private GameObject m_allianceClaimButtonHolder;
    [SerializeField] private GameObject m_allianceClaimedHolder;
    [SerializeField] private Text m_allianceFinalRewardText;
    [SerializeField] private ButtonNotification m_allianceButtonNotification;

    [SerializeField] private Toggle m_individualTab;
    [SerializeField] private Toggle m_allianceTab;
    /// <summary>
    /// False means the individual tab; it selects both the background and the branch taken in the
    /// timers and CheckAndSwitch.
    /// </summary>
    protected bool m_allianceMode;
    /// <summary>
    /// Both flags stay true until atom or OnAllianceListArrived runs, and while set, CheckAndSwitch
    /// shows the matching Loading state.
    /// </summary>
    public bool m_stillLoading = true;
    public bool m_allianceStillLoading = true;

    #endregion

    public static bool m_hasNewEvent = false;
    /// <summary>
    /// Total set by FinishedEvent (unclaimed milestone quanta plus the rank prize) and paid out by
    /// ClaimAll.
    /// </summary>
    protected int claimAllTheseAtTheEnd;
    /// <summary>
    /// Span that the countdown to the next individual event is scaled against on
    /// eventStartTimerSlider.
    /// </summary>
    private float m_maxSecondsBetweenEvents = 604800f; // seven days in seconds
    private float m_maxSecondsBetweenAllianceEvents = 86400f; // one day in seconds
    /// <summary>
    /// Set to false while SetAllianceMode flips the toggles in code, so the OnTabChanged callbacks
    /// those flips raise are ignored.
    /// </summary>
    private bool m_tabsInteractiveMode = true;


    /// <summary>
    /// Copies params into the milestone widgets. Each prize label's parent is hidden once claimed,
    /// and every claim button starts hidden; CalcCollectible re-shows buttons later, once the state
    /// is Joined. Expects FixRewards to hold at least PRIZES_COUNT entries.
    /// </summary>
    public void Init(Params initParams)
    {
        m_params = initParams;

        NewRandomImage();

        for (int i = 0; i < PRIZES_COUNT; i++)
        {
            m_fixRewardGoalTexts[i].text = m_params.FixRewards[i].Goal.ToString();
            m_fixRewardClaimButtonTexts[i].text = m_params.FixRewards[i].Prize.ToString();
            m_fixRewardTexts[i].text = m_params.FixRewards[i].Prize.ToString();
            m_fixRewardTexts[i].transform.parent.gameObject.SetActive(!m_params.FixRewards[i].Claimed);
            m_fixRewardClaimButtons[i].gameObject.SetActive(false);
            m_fixRewardClaimed[i].SetActive(m_params.FixRewards[i].Claimed);
        }

        operatedFromEditor = false;
        // RankPrizes is the whole reward row; the prize card collector receives it as is.
        epc.Init(m_params.RankPrizes);
        PrepareAllianceEventPrizes();
    }

    /// <summary>
    /// Builds a random test event: it starts 10 to 20 seconds from now and ends 0 to 2 hours plus 0
    /// to 59 seconds from now, with fixed milestones of 10, 20 and 30 points.
    /// </summary>
    protected void FakeInit()
    {
        Init(new Params
            {
                EventStartTime = Singleton<GameController>.instance.m_dateTimeInsp.GetTime().AddSeconds(Random.Range(10, 20)),
                EventEndTime = Singleton<GameController>.instance.m_dateTimeInsp.GetTime()
                    .Add(new TimeSpan(Random.Range(0, 3), 0, 0, Random.Range(0, 60))),
                FixRewards = new[]
                {
                    new FixReward {Claimed = false, Goal = 10, Prize = 30},
                    new FixReward {Claimed = false, Goal = 20, Prize = 50},
                    new FixReward {Claimed = false, Goal = 30, Prize = 100}
                },
                RankPrizes = new List<int> {100, 80, 80, 60, 60, 60, 30, 30, 30, 30, 30, 10, 10, 10, 5},
                RadarLevelRequirementMet = true,
                VictoryPointsEarned = 200
            }
        );

        List<WeeklyEventLeaderboardElement> fakeElements = new List<WeeklyEventLeaderboardElement>();
        const string chars = "abcdefghijklmnopqrstuvwxyz0123456789";
        int ignoredRoll = Random.Range(0, 10);
        for (int i = 0; i < leaderboardElements.Length; i++)
        {
            string name = string.Empty;
            int n = Random.Range(5, 10);
            for (int k = 0; k < n; k++)
                name += chars[Random.Range(0, chars.Length)];

            var race = Random.Range(0, 2) == 0
                ? CWPlayer.eRaceType.Human
                : CWPlayer.eRaceType.Gem;
        }

        // Rows beyond the element count are hidden by InitLeaderboard.
        InitLeaderboard(fakeElements.ToArray());
    }

    /// <summary>
    /// Fills row i from elements[i]. Rows without data are hidden and given rank 16, so
    /// OrderLeaderBoard, which walks ranks below leaderboardElements.Length, skips them as long as
    /// there are at most 16 rows.
    /// </summary>
    public void InitLeaderboard(WeeklyEventLeaderboardElement[] elements)
    {
        for (int i = 0; i < leaderboardElements.Length; i++)
        {
            if (elements.Length > i)
            {
                leaderboardElements[i].gameObject.SetActive(true);
                leaderboardElements[i].Init(elements[i]);
            }
            else
            {
                leaderboardElements[i].gameObject.SetActive(false);
                leaderboardElements[i].currentRank = 16;
            }
        }
    }

    /// <summary>
    /// Acts only while visible, so repeated close calls do not notify the player object or clear
    /// the new-event flag twice.
    /// </summary>
    public override void hide()
    {
        if (m_visible)
        {
            base.hide();
            PrefabSingleton<CWPlayer>.instance.IsThereNewEvent(true);
            m_hasNewEvent = false;
        }
    }

    private void OnEnable()
    {
        OnCWScreenEnable();
    }

    /// <summary>
    /// Restarts both loads on every enable. atom and the alliance callback clear the loading flags
    /// when their data arrives, and until then CheckAndSwitch keeps the Loading states.
    /// </summary>
    public void OnCWScreenEnable()
    {
        m_hasNewEvent = false;
        m_stillLoading = true;
        m_allianceStillLoading = true;

        PrefabSingleton<CWPlayer>.instance.CurrentStandingsofCompetitiveEvent(atom);

        // The alliance tab shows an exclamation only when the player has a stored alliance event
        // id (prestid non-zero) and that event is in the AllianceFinished state.
        if (m_allianceButtonNotification)
        {
            var allianceEventState = PrefabSingleton<CWPlayer>.instance.getStateOfAllianceCompetitiveEvent(PrefabSingleton<CWPlayer>.instance.m_playerProfile.prestid, true);
            m_allianceButtonNotification.setExclamation(PrefabSingleton<CWPlayer>.instance.m_playerProfile.prestid != 0 && allianceEventState == EventGuiStateEnum.AllianceFinished);
        }

        // Asks for as many alliance entries as there are row elements, including inactive ones,
        // using the statistic "all_weekly" plus the alliance event stat id.
        Alliance.getAllianceLeaderboard(
            Alliance.GetMyAlliance() != null
                ? Alliance.GetMyAlliance().leaderpfid
                : null, "all_weekly" + PrefabSingleton<CWPlayer>.instance.GetCalendarEventIdAllianceStatID(PrefabSingleton<CWPlayer>.instance.m_playerProfile.prestid),
            m_allianceRowsHolder.GetComponentsInChildren<AlliancesSearchElement>(true).Length,
            (players, alliances) =>
            {
                // Drops alliances with no members or with a missing leader id, or one shorter than
                // 3 characters, since rank and prestige are looked up through the leader's PlayFab
                // id.
                int removedCount = alliances.RemoveAll(x => x.mems.Count == 0 || string.IsNullOrEmpty(x.leaderpfid) || x.leaderpfid.Length < 3);

                foreach (AllianceData alliance in alliances)
                {
                    // The leaderboard position and stat value of the leader's entry become the
                    // alliance's rank and weekly prestige, and are copied into the shared cached
                    // AllianceData so other screens see the same numbers.
                    PlayerLeaderboardEntry playerLeaderboardEntry =
                        players.Find(x => x.PlayFabId == alliance.leaderpfid);
                    if (playerLeaderboardEntry != null)
                    {
                        alliance.cachedRank = playerLeaderboardEntry.Position;
                        alliance.weeklyPrestige = playerLeaderboardEntry.StatValue;

                        AllianceData cachedAlliance = Alliance.GetAlliance(alliance.allid);
                        if (cachedAlliance != null)
                        {
                            cachedAlliance.cachedRank = alliance.cachedRank;
                            cachedAlliance.weeklyPrestige = alliance.weeklyPrestige;
                        }
                    }
                }

                // Removes alliances whose weekly prestige is negative, then sorts ascending by
                // cachedRank so list index order matches leaderboard order.
                removedCount = alliances.RemoveAll(x => x.weeklyPrestige < 0);
                alliances.Sort((x, y) => x.cachedRank - y.cachedRank);
                OnAllianceListArrived(alliances);
            });
    }

    /// <summary>
    /// Callback for the individual standings. When list is null, error holds an ErrorCodes value.
    /// Otherwise error holds the local player's index in list, which is why isPlayer compares i
    /// with error below.
    /// </summary>
    public void atom(List<KeyValuePair<UInt16, PlayerProfileTable>> list, int error)
    {
        m_stillLoading = false;
        DateTime startTime, endTime;
        ushort eid = PrefabSingleton<CWPlayer>.instance.GetActiveEventId(out startTime, out endTime, true);
        PlayerProfileTable.CompetitiveEventInfo cAl = PrefabSingleton<CWPlayer>.instance.m_playerProfile.GetPlayerProfileTable().GetCompEvList();
        CompetitiveEvent cew = cAl.EventList.Find(ei => ei.eid == eid);
        List<List<int>> rewards = Singleton<GameData>.instance.m_competitiveRewards;
        // The reward row is chosen by the event id modulo the table size: with 4 rows, event id 10
        // uses row 2.
        int index = eid % rewards.Count;

        Params param = new Params();

        param.EventStartTime = startTime;
        param.EventEndTime = endTime;
        // Columns 15 to 20 of the row hold the three milestone goals and prizes as goal/prize
        // pairs; the first goal is column 15 and its prize column 16.
        param.FixRewards = new[]
        {
            new FixReward {Claimed = cew != null && cew.claimed[0], Goal = rewards[index][15], Prize = rewards[index][16]},
            new FixReward {Claimed = cew != null && cew.claimed[1], Goal = rewards[index][17], Prize = rewards[index][18]},
            new FixReward {Claimed = cew != null && cew.claimed[2], Goal = rewards[index][19], Prize = rewards[index][20]}
        };
        param.RankPrizes = rewards[index];
        param.RadarLevelRequirementMet = true;
        param.VictoryPointsEarned = cew != null ? cew.vp : 0;

        // Init runs before the error handling, so the branches below patch m_params after the
        // widgets have been filled.
        Init(param);

        if (list == null)
        {
            switch ((CWPlayer.ErrorCodes) error)
            {
                case CWPlayer.ErrorCodes.EVENTID_MISMATCH:
                    m_params.VictoryPointsEarned = 0;
                    break;
                case CWPlayer.ErrorCodes.INSUFFICIENT_RADAR_LEVEL:
                    m_params.RadarLevelRequirementMet = false;
                    break;
                case CWPlayer.ErrorCodes.ENTER_COMPETITION:
                    m_params.VictoryPointsEarned = 0;
                    break;
                case CWPlayer.ErrorCodes.REST_DAY:
                    break;
                case CWPlayer.ErrorCodes.PLAYER_DATA_LOAD_FAILED:
                    // Hiding is scheduled through the scheduler with zero delay instead of being
                    // done directly inside this callback.
                    Singleton<Scheduler>.instance.DelayAction(hide, 0f);
                    break;
                default:
                    // Any error code not listed here throws instead of leaving the screen in a
                    // partial state.
                    throw new ArgumentOutOfRangeException(nameof(error), error, null);
            }
        }
        else
        {
            List<uint> lastKnownPlacement = null;
            // eventinfo.dat holds a ushort event id, an int count, then that many uint player ids
            // in leaderboard order, matching what is written at the end of this method.
            if (File.Exists(UserProfile.getPersistentUserPath("eventinfo.dat")))
            {
                FileStream file = File.Open(UserProfile.getPersistentUserPath("eventinfo.dat"), FileMode.Open);
                BinaryReader reader = new BinaryReader(file);

                try
                {
                    ushort bEid = reader.ReadUInt16();
                    int count = reader.ReadInt32();
                    var objs = new List<uint>();
                    for (int i = 0; i < count; i++)
                    {
                        objs.Add(reader.ReadUInt32());
                    }
                    file.Close();

                    // Saved order from a different event is ignored, so position changes read 0
                    // when a new event starts.
                    if (bEid == eid)
                    {
                        lastKnownPlacement = objs;
                    }
                }
                catch (IOException e)
                {
                    PSLog.Game.X(e);
                }

                file.Close();
            }

            List<WeeklyEventLeaderboardElement> elements = new List<WeeklyEventLeaderboardElement>();
            // Fills at most as many entries as there are row widgets, even when the standings list
            // is longer.
            for (int i = 0; i < leaderboardElements.Length && i < list.Count; i++)
            {
                elements.Add(new WeeklyEventLeaderboardElement
                    {
                        position = i, positionChange = CalcPosChange(lastKnownPlacement, list, i),
                        race = (CWPlayer.eRaceType) list[i].Value.race, isPlayer = i == error,
                        name = list[i].Value.name,
                        lvl = Singleton<GameData>.instance.getXpLevel(list[i].Value.xp),
                        medalCount = list[i].Key
                    }
                );
            }

            InitLeaderboard(elements.ToArray());

            // Overwrites the file with the full current order, not just the displayed part, for
            // the position change on the next visit.
            FileStream fs = File.Create(UserProfile.getPersistentUserPath("eventinfo.dat"));
            BinaryWriter writer = new BinaryWriter(fs);
            writer.Write(eid);
            writer.Write(list.Count);
            for (int i = 0; i < list.Count; i++)
            {
                writer.Write(list[i].Value.playerid);
            }
            writer.Close();
        }
    }

    /// <summary>
    /// Returns old index minus new index for the same player id, so a positive value means the
    /// player moved up: old 5, new 2 gives +3. Returns 0 when there is no saved order or the player
    /// is not in it.
    /// </summary>
    protected int CalcPosChange(List<uint> oldList,
        List<KeyValuePair<UInt16, PlayerProfileTable>> newList, int idInNew)
    {
        if (oldList == null) return 0;
        uint pid = newList[idInNew].Value.playerid;

        for (int i = 0; i < oldList.Count; i++)
        {
            if (oldList[i] == pid)
                return i - idInNew;
        }

        return 0;
    }

    /// <summary>
    /// Fills one third of the goal slider: progress from min to max, clamped to 0..1, then divided
    /// by 3. With min 10, max 20 and 15 points this gives 0.5 / 3 ≈ 0.167.
    /// </summary>
    protected float CalculateEventSliderValue(int min, int max, int current)
    {
        float ret = 0f;

        ret = (current - min) / (float) (max - min);
        ret = Mathf.Clamp(ret, 0f, 1f);
        ret /= 3f;

        return ret;
    }

    /// <summary>
    /// Sums three segments, one per milestone interval. With goals 10, 20, 30 and 25 points: 1/3 +
    /// 1/3 + 0.5/3 ≈ 0.833.
    /// </summary>
    protected void CalculateEventSlider()
    {
        if (m_params == null)
            return;

        float i = 0f;
        i = CalculateEventSliderValue(0, m_params.FixRewards[0].Goal, m_params.VictoryPointsEarned)
            + CalculateEventSliderValue(m_params.FixRewards[0].Goal, m_params.FixRewards[1].Goal, m_params.VictoryPointsEarned)
            + CalculateEventSliderValue(m_params.FixRewards[1].Goal, m_params.FixRewards[2].Goal, m_params.VictoryPointsEarned);

        eventGoalSlider.value = i;
        currentPointsText.text = m_params.VictoryPointsEarned.ToString();
    }

    /// <summary>
    /// The alliance tab always uses the single alliance sprite; the individual tab picks a random
    /// one from edarBGSprites.
    /// </summary>
    protected void NewRandomImage()
    {
        Sprite newSprite = (m_allianceMode
            ? edarBGAllianceSprite
            : edarBGSprites[Random.Range(0, edarBGSprites.Length - 1)]);
        edarBGImage.sprite = newSprite;

    }

    /// <summary>
    /// Sets the end countdown as remaining seconds a over total duration b, with the slider filling
    /// as time passes. With maxValue 1, a 7200 s event with 1800 s left gives 0.75.
    /// </summary>
    protected void SetEndEventTimer()
    {
        if (m_params == null)
            return;
        float a = 1f;
        float b = 2f;
        if (m_allianceMode)
        {
            DateTime eventAllianceStart;
            DateTime eventAllianceEnd;

            DateTime now = Singleton<GameController>.instance.m_dateTimeInsp.GetTime();

            PrefabSingleton<CWPlayer>.instance.GetCurrentCalendarEventAllianceTimes(out eventAllianceStart,
                out eventAllianceEnd, PrefabSingleton<CWPlayer>.instance.m_playerProfile.prestid);

            // Remaining time is clamped at zero, so once the alliance event ends the slider is
            // hidden and the text shows zero.
            a = Mathf.Max((float) (eventAllianceEnd - now).TotalSeconds, 0f);
            b = (float) (eventAllianceEnd - eventAllianceStart).TotalSeconds;

            eventEndTimerSlider.gameObject.SetActive(a > 0f);
        }
        else
        {
            a = Mathf.Max((float) (m_params.EventEndTime - Singleton<GameController>.instance.m_dateTimeInsp.GetTime()).TotalSeconds, 0f);
            b = (float) (m_params.EventEndTime - m_params.EventStartTime).TotalSeconds;

            if (!eventEndTimerSlider.gameObject.activeSelf)
                eventEndTimerSlider.gameObject.SetActive(true);
        }

        eventEndTimerSlider.value = eventEndTimerSlider.maxValue - (a / b);
        eventEndTimerText.text = HumanReadableTimer.formatTime(Mathf.CeilToInt(a), false, 3);
    }

    /// <summary>
    /// Counts down to the next event start, scaled against one day for alliances and seven days for
    /// individual events. With a maxValue of 1, 3.5 days left before an individual event gives 0.5.
    /// </summary>
    protected void SetStartEventTimer()
    {
        if (m_params == null)
            return;

        float a = 1f;

        if (m_allianceMode)
        {
            DateTime eventAllianceStart;
            DateTime eventAllianceEnd;
            DateTime now = Singleton<GameController>.instance.m_dateTimeInsp.GetTime();

            // When the current-event lookup returns 0, the countdown targets the calendar id one
            // past the id from the other lookup.
            int calendarEventId = PrefabSingleton<CWPlayer>.instance.GetCalendarEventIdAlliance(true);
            if (calendarEventId == 0)
            {
                calendarEventId = PrefabSingleton<CWPlayer>.instance.GetCalendarEventIdAlliance(false) + 1;
            }

            PrefabSingleton<CWPlayer>.instance.GetCurrentCalendarEventAllianceTimes(out eventAllianceStart,
                out eventAllianceEnd, calendarEventId);

            a = Mathf.Max((float) (eventAllianceStart - now).TotalSeconds, 0f);

            eventStartTimerSlider.value = eventEndTimerSlider.maxValue - (a / m_maxSecondsBetweenAllianceEvents);
            eventStartTimerSlider.gameObject.SetActive(a > 0f);
        }
        else
        {
            a =
            Mathf.Max(
                (float)(m_params.EventStartTime - Singleton<GameController>.instance.m_dateTimeInsp.GetTime())
                .TotalSeconds, 0f);

            eventStartTimerSlider.value = eventEndTimerSlider.maxValue - (a / m_maxSecondsBetweenEvents);
            if (!eventStartTimerSlider.gameObject.activeSelf)
                eventStartTimerSlider.gameObject.SetActive(true);
        }

        eventStartTimerText.text = HumanReadableTimer.formatTime(Mathf.CeilToInt(a), false, 3);
    }

    protected void SetActiveThese(GameObject[] target, bool state)
    {
        for (int i = 0; i < target.Length; i++)
            target[i].SetActive(state);
    }

    /// <summary>
    /// Marks milestone id as claimed in the profile's competitive event list and writes the list
    /// back, so the claim is stored in the profile. It then updates the widgets and m_params,
    /// grants the prize and saves the profile.
    /// </summary>
    public void Claim(int id)
    {
        ushort eid = PrefabSingleton<CWPlayer>.instance.GetCalendarEventId();
        PlayerProfileTable.CompetitiveEventInfo cAl = PrefabSingleton<CWPlayer>.instance.m_playerProfile.GetPlayerProfileTable().GetCompEvList();
        CompetitiveEvent cew = cAl.EventList.Find(ei => ei.eid == eid);
        cew.claimed[id] = true;
        PrefabSingleton<CWPlayer>.instance.m_playerProfile.GetPlayerProfileTable().SetCompEvList(cAl);

        Singleton<GameStats>.instance.WeeklyEvent_Individual_PrizeClaimed();
        m_fixRewardClaimButtons[id].gameObject.SetActive(false);
        m_fixRewardTexts[id].transform.parent.gameObject.SetActive(false);
        m_fixRewardClaimed[id].SetActive(true);
        m_params.FixRewards[id].Claimed = true;

        // The spawner and flyer only show the reward on screen; AddResource below is what actually
        // credits the quanta.
        CollectResourceSpawner.spawnCollectResource(eResourceType.Quanta, m_fixRewardClaimed[id], m_params.FixRewards[id].Prize, true, false);
        FlyerCargoAmountDisplay.create(m_fixRewardClaimed[id].transform, eResourceType.Quanta, m_params.FixRewards[id].Prize, true, true);
        Debug.Log("Adding " + m_params.FixRewards[id].Prize + " quanta");
        PrefabSingleton<CWPlayer>.instance.AddResource(new TransactionParams {quantaAmount = m_params.FixRewards[id].Prize},
            CWPlayer.Resource_Origination.Unknown);

        Singleton<GameController>.instance.SavePlayerData(GameController.SaveFlags.Profile, MethodBase.GetCurrentMethod().Name);
    }

    /// <summary>
    /// Chooses the state each frame. Alliance mode takes its state from the player object once
    /// loading ends. Individual mode checks in order: not started, ended with points, radar level
    /// too low, no points, and otherwise Joined.
    /// </summary>
    protected void CheckAndSwitch()
    {
        if (m_allianceMode)
        {
            if (m_allianceStillLoading)
            {
                eventState = EventGuiStateEnum.AllianceLoading;
            }
            else
            {
                var allianceEventState = PrefabSingleton<CWPlayer>.instance.getStateOfAllianceCompetitiveEvent(PrefabSingleton<CWPlayer>.instance.m_playerProfile.prestid, true);

                // Refreshes the alliance claim buttons only when entering AllianceFinished, so the
                // reward request is not repeated every frame.
                if (allianceEventState == EventGuiStateEnum.AllianceFinished && eventState != EventGuiStateEnum.AllianceFinished)
                {
                    setAllianceQuantaRewardButton();
                }

                eventState = allianceEventState;
            }
        }
        else
        {
            if (m_stillLoading)
            {
                eventState = EventGuiStateEnum.Loading;
                return;
            }

            // An event whose start is in the future shows NoEvent, unless the screen is already
            // Finished, so the final claim stays reachable after a new event is scheduled.
            if (m_params.EventStartTime >
                Singleton<GameController>.instance.m_dateTimeInsp.GetTime() && eventState != EventGuiStateEnum.Finished)
            {
                eventState = EventGuiStateEnum.NoEvent;
            }
            else if (m_params.EventEndTime <
                     Singleton<GameController>.instance.m_dateTimeInsp.GetTime() && m_params.VictoryPointsEarned > 0)
            {
                eventState = EventGuiStateEnum.Finished;
            }
            else if (!m_params.RadarLevelRequirementMet)
            {
                eventState = EventGuiStateEnum.NotEnoughLvl;
            }
            else if (m_params.VictoryPointsEarned == 0)
            {
                eventState = EventGuiStateEnum.NotJoined;
                // If the player never scored and the event has already ended, the standings are
                // requested again through the enable path.
                if (m_params.EventEndTime < Singleton<GameController>.instance.m_dateTimeInsp.GetTime())
                {
                    this.OnEnable();
                }
            }
            else
            {
                eventState = EventGuiStateEnum.Joined;
                // Joined is the only state that re-checks milestone buttons and re-sorts the rank
                // rows.
                for (int i = 0; i < PRIZES_COUNT; i++)
                {
                    CalcCollectible(i);
                }

                OrderLeaderBoard();
            }
        }
    }

    /// <summary>
    /// Shows a claim button once the points reach an unclaimed goal. The IsActive check means the
    /// button and label are switched only on the first frame that qualifies.
    /// </summary>
    private void CalcCollectible(int id)
    {
        m_fixRewardClaimed[id].SetActive(m_params.FixRewards[id].Claimed);

        if (!m_params.FixRewards[id].Claimed && !m_fixRewardClaimButtons[id].IsActive() &&
            m_params.VictoryPointsEarned >= m_params.FixRewards[id].Goal)
        {
            m_fixRewardClaimButtons[id].gameObject.SetActive(true);
            m_fixRewardTexts[id].transform.parent.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Sums unclaimed milestone prizes whose goals were reached, then adds the rank prize for the
    /// local player's row. Example: 25 points, goals 10/20/30, prizes 30/50/100, first claimed
    /// gives 50; with rank 3 inside a collector covering ranks 3 to 5 with prize 60, the total is
    /// 110.
    /// </summary>
    protected void FinishedEvent()
    {
        int claimableQuanta = m_params.FixRewards.Where(g => (m_params.VictoryPointsEarned >= g.Goal && !g.Claimed))
            .Sum(g => g.Prize);
        if (claimableQuanta > 0)
        {
            allClaimGameObject.gameObject.SetActive(true);
            allClaimText.text = claimableQuanta.ToString();
        }
        else
        {
            allClaimGameObject.SetActive(false);
        }

        claimAllTheseAtTheEnd = claimableQuanta;

        foreach (int lockExtraResults in leaderboardElements.Where(t => t.isLocal).Select(t => t.currentRank))
        {
            foreach (EventPrizeCollector prizeCollector in epc.epc)
            {
                // A collector with maxRank -1 pays out for exactly minRank; otherwise it covers
                // the inclusive range from minRank to maxRank.
                if (prizeCollector.maxRank != -1)
                {

                    if (prizeCollector.minRank <= lockExtraResults &&
                        lockExtraResults <= prizeCollector.maxRank)
                    {
                        claimAllTheseAtTheEnd += prizeCollector.prize;
                        eventClaimText.text = prizeCollector.prize.ToString();
                    }
                }
                else
                {
                    if (prizeCollector.minRank == lockExtraResults)
                    {
                        claimAllTheseAtTheEnd += prizeCollector.prize;
                        eventClaimText.text = prizeCollector.prize.ToString();
                    }
                }
            }

            if (string.IsNullOrEmpty(localizedFinishedEventText))
            {
                localizedFinishedEventText = eventFinishedText.text;
            }

            // Ranks are zero-based, so "###" is replaced with rank + 1: rank 0 shows as 1.
            eventFinishedText.text = localizedFinishedEventText.Replace("###", "" + (lockExtraResults + 1));
        }
    }

    /// <summary>
    /// Pays out claimAllTheseAtTheEnd, marks the rank prize as claimed in the profile and moves to
    /// NoEvent before granting, so the Finished state is left at once.
    /// </summary>
    public void ClaimAll()
    {
        m_hasNewEvent = false;
        PlayerProfileTable.CompetitiveEventInfo cAl = PrefabSingleton<CWPlayer>.instance.m_playerProfile.GetPlayerProfileTable().GetCompEvList();
        cAl.RankPrizeClaimed = true;
        PrefabSingleton<CWPlayer>.instance.m_playerProfile.GetPlayerProfileTable().SetCompEvList(cAl);

        eventState = EventGuiStateEnum.NoEvent;

        CollectResourceSpawner.spawnCollectResource(eResourceType.Quanta, m_weeklyEventsSpawnPoint.gameObject,
            claimAllTheseAtTheEnd, true, true);
        FlyerCargoAmountDisplay.create(m_weeklyEventsSpawnPoint, eResourceType.Quanta, claimAllTheseAtTheEnd, true, true);
        Debug.Log("Adding " + claimAllTheseAtTheEnd + " quanta");
        Singleton<GameStats>.instance.WeeklyEvent_Event_PrizeWon(claimAllTheseAtTheEnd);
        PrefabSingleton<CWPlayer>.instance.AddResource(new TransactionParams {quantaAmount = claimAllTheseAtTheEnd},
            CWPlayer.Resource_Origination.Unknown);
        Singleton<GameStats>.instance.WeeklyEvent_Event_PrizeClaimed(claimAllTheseAtTheEnd);

        // Array slot 0 holds position 0 from InitLeaderboard, so the achievement advances only
        // when the local player finished first.
        if (leaderboardElements.Length > 0 && leaderboardElements[0] != null && leaderboardElements[0].isLocal)
        {
            PrefabSingleton<AchievementController>.instance.GetAchievement(eAchievements.WeeklyEvent)
                .Increment(1);
        }

        Singleton<GameController>.instance.SavePlayerData(GameController.SaveFlags.Profile,
            MethodBase.GetCurrentMethod().Name);
        hide();
    }

    /// <summary>
    /// Runs only while visible. Editor mode keeps the timers and slider updating but leaves the
    /// chosen state alone.
    /// </summary>
    protected void Update()
    {
        if (!m_visible) return;
        SetStartEventTimer();
        SetEndEventTimer();
        CalculateEventSlider();

        if (!operatedFromEditor)
            CheckAndSwitch();
    }

    /// <summary>
    /// Puts each row at the sibling index equal to its rank, one rank at a time from 0 upward. If
    /// two rows share a rank, the one moved last ends up at that index.
    /// </summary>
    public void OrderLeaderBoard()
    {
        int currentRank = 0;
        while (currentRank < leaderboardElements.Length)
        {
            foreach (EventRankListElement t in leaderboardElements.Where(t => t.currentRank == currentRank))
            {
                t.transform.SetSiblingIndex(currentRank);
            }

            currentRank++;
        }
    }

    public void OnCheatDayButton(bool increase)
    {
    }

    public void OnCheatHourButton(bool increase)
    {
    }

    public void OnCheatMinuteButton(bool increase)
    {
    }

    /// <summary>
    /// Closing also asks the offer controller to show its next offer.
    /// </summary>
    public void OnCloseButton()
    {
        hide();
        Singleton<OfferController>.instance.showNextOffer();
    }

    public void OnTabChanged(Toggle source)
    {
        if (!m_tabsInteractiveMode)
        {
            return;
        }

        SetAllianceMode(source == m_allianceTab);
    }

    #region Alliance Event

    /// <summary>
    /// Uses the stored alliance event id, or the calendar one when none is stored, to pick a reward
    /// row (id 7 with 3 rows uses row 1). Each rank label gets the entry at its index, up to the
    /// shorter of the row and the label array. The Count check keeps the modulo off an empty table.
    /// </summary>
    private void PrepareAllianceEventPrizes()
    {
        ushort eid = PrefabSingleton<CWPlayer>.instance.m_playerProfile.prestid;
        if (eid == 0)
        {
            eid = PrefabSingleton<CWPlayer>.instance.GetCalendarEventIdAlliance(false);
        }

        List<List<int>> rewards = Singleton<GameData>.instance.m_allianceRewards;
        for (int i = 0; rewards.Count > 0 && i < rewards[eid % rewards.Count].Count && i < m_allianceRankRewardTexts.Length; i++)
        {
            // This loops over the entries of the selected table, limited to the number of
            // m_allianceRankRewardTexts.
            if (m_allianceRankRewardTexts[i])
            {
                m_allianceRankRewardTexts[i].text = rewards[eid % rewards.Count][i].ToString();
            }
        }
    }

    /// <summary>
    /// Setting isOn on the toggles raises OnTabChanged, so m_tabsInteractiveMode is cleared first
    /// and restored at the end; otherwise the handler would call back into this method. The
    /// background is replaced only when the mode actually changes.
    /// </summary>
    public void SetAllianceMode(bool newMode)
    {
        bool changed = !(m_allianceMode == newMode);
        m_allianceMode = newMode;
        if (changed)
        {
            NewRandomImage();
        }

        m_tabsInteractiveMode = false;
        if (m_allianceMode)
        {
            if (m_individualTab)
            {
                m_individualTab.isOn = false;
            }

            if (m_allianceTab)
            {
                m_allianceTab.isOn = true;
            }
        }
        else
        {
            if (m_allianceTab)
            {
                m_allianceTab.isOn = false;
            }

            if (m_individualTab)
            {
                m_individualTab.isOn = true;
            }
        }

        // Switching to the alliance tab clears its exclamation, since the tab has now been viewed.
        if (newMode && m_allianceButtonNotification)
        {
            m_allianceButtonNotification.setExclamation(false);
        }

        m_tabsInteractiveMode = true;
    }

    /// <summary>
    /// Gives row i the i-th alliance and hides rows beyond the list. The player's alliance fills
    /// the summary panel whether it falls inside the visible rows or beyond them, which the second
    /// loop covers.
    /// </summary>
    private void OnAllianceListArrived(List<AllianceData> orderedAllianceList)
    {
        m_allianceStillLoading = false;

        for (int i = 0; i < m_allianceRowsHolder.childCount; ++i)
        {
            AlliancesSearchElement element = m_allianceRowsHolder.GetChild(i).GetComponent<AlliancesSearchElement>();

            if (element == null)
            {
                continue;
            }

            if (i < orderedAllianceList.Count)
            {
                element.create(orderedAllianceList[i]);
                if (!element.gameObject.activeSelf)
                {
                    element.gameObject.SetActive(true);
                }

                if (orderedAllianceList[i].allid == PrefabSingleton<CWPlayer>.instance.m_allianceId)
                {
                    fillGuiWithMyAlliance(orderedAllianceList[i], orderedAllianceList[i].cachedRank);
                }
            }
            else if (element.gameObject.activeSelf)
            {
                element.gameObject.SetActive(false);
            }
        }

        for (int i = m_allianceRowsHolder.childCount; i < orderedAllianceList.Count; ++i)
        {
            if (orderedAllianceList[i].allid == PrefabSingleton<CWPlayer>.instance.m_allianceId)
            {
                fillGuiWithMyAlliance(orderedAllianceList[i], orderedAllianceList[i].cachedRank);
            }
        }
    }

    /// <summary>
    /// Shows rankNumber + 1 because cachedRank is the zero-based leaderboard position.
    /// </summary>
    private void fillGuiWithMyAlliance(AllianceData allianceData, int rankNumber)
    {
        if (m_playersAlliancePrestigePoints)
        {
            m_playersAlliancePrestigePoints.text = allianceData.weeklyPrestige.ToString();
        }

        if (m_allianceFinalRankText)
        {
            m_allianceFinalRankText.text = (rankNumber + 1).ToString();
        }

        setAllianceQuantaRewardButton();
    }

    /// <summary>
    /// Hides both claim widgets before the asynchronous reward request, so neither shows stale data
    /// while it is pending.
    /// </summary>
    private void setAllianceQuantaRewardButton()
    {
        if (m_allianceClaimButtonHolder)
        {
            m_allianceClaimButtonHolder.SetActive(false);
        }

        if (m_allianceClaimedHolder)
        {
            m_allianceClaimedHolder.SetActive(false);
        }

        if (Alliance.GetMyAlliance() != null)
        {
            Singleton<CWPlayFab>.instance.getQuantaReward(Alliance.GetMyAlliance().leaderpfid, (rewardAmount, resetNeeded) =>
            {
                // With nothing to claim and a reset requested, the stored alliance event id is set
                // to the current calendar id, and if that id is non-zero the profile's prest value
                // is cleared to 0.
                if (rewardAmount == 0 && resetNeeded)
                {
                    PrefabSingleton<CWPlayer>.instance.m_playerProfile.prestid =
                        PrefabSingleton<CWPlayer>.instance.GetCalendarEventIdAlliance(true);

                    if (PrefabSingleton<CWPlayer>.instance.m_playerProfile.prestid != 0)
                    {
                        PrefabSingleton<CWPlayer>.instance.m_playerProfile.GetPlayerProfileTable()
                            .prest = 0;
                    }
                }

                if (m_allianceFinalRewardText)
                {
                    m_allianceFinalRewardText.text = rewardAmount.ToString();
                }

                if (m_allianceClaimButtonHolder)
                {
                    m_allianceClaimButtonHolder.SetActive(rewardAmount > 0);
                }

                if (m_allianceClaimedHolder)
                {
                    // Ranks 1 to 4 count as a placing: cachedRank 2 gives rankNumber 3, so with no
                    // reward left the claimed marker is shown.
                    int rankNumber = Alliance.GetMyAlliance().cachedRank + 1;
                    bool didParticipate = rankNumber > 0 && rankNumber <= 4;
                    m_allianceClaimedHolder.SetActive(didParticipate && rewardAmount == 0);
                }
            });
        }
    }


    /// <summary>
    /// Needs an alliance with members. The button is hidden before the request so repeated taps do
    /// not grant twice, and the amount is fetched again instead of taken from the label.
    /// </summary>
    public void OnAllianceClaimButton()
    {
        if (Alliance.GetMyAlliance() == null || Alliance.GetMyAlliance().mems.Count == 0)
        {
            return;
        }

        if (m_allianceClaimButtonHolder)
        {
            m_allianceClaimButtonHolder.SetActive(false);
        }

        Singleton<CWPlayFab>.instance.getQuantaReward(Alliance.GetMyAlliance().leaderpfid,
            (allianceClaimableQuantaAmount, resetNeeded) =>
            {
                if (allianceClaimableQuantaAmount <= 0)
                {
                    return;
                }

                CollectResourceSpawner.spawnCollectResource(eResourceType.Quanta,
                    m_weeklyEventsAllianceSpawnPoint.gameObject,
                    allianceClaimableQuantaAmount, true, true);
                FlyerCargoAmountDisplay.create(m_weeklyEventsAllianceSpawnPoint, eResourceType.Quanta,
                    allianceClaimableQuantaAmount, true, true);
                Debug.Log("Adding " + allianceClaimableQuantaAmount + " quanta");

                // Clearing the stored alliance event id here marks this reward as taken before the
                // quanta are credited.
                PrefabSingleton<CWPlayer>.instance.m_playerProfile.prestid = 0;
                PrefabSingleton<CWPlayer>.instance.AddResource(
                    new TransactionParams {quantaAmount = allianceClaimableQuantaAmount},
                    CWPlayer.Resource_Origination.Unknown);
                if (m_allianceClaimButtonHolder)
                {
                    m_allianceClaimButtonHolder.SetActive(false);
                }

                if (m_allianceClaimedHolder)
                {
                    m_allianceClaimedHolder.SetActive(true);
                }
            });
    }

    /// <summary>
    /// Only row clicks tagged "weeklyRow" from an AlliancesSearchElement sender open the alliance
    /// info; other data strings or senders are ignored.
    /// </summary>
    public void elementClickMessageHandler(IMessage message)
    {
        var element = message.sender as AlliancesSearchElement;
        var dataMessage = message.data as string ?? string.Empty;
        if (element)
        {
            switch (dataMessage)
            {
                case "weeklyRow":
                    AlliancesDialog.openInfo(element.m_allianceId);
                    break;
            }
        }
    }

    public void OnFindAllianceButton()
    {
        AlliancesDialog.openJoinTab();
    }

    #endregion
}
