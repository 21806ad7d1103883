using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The game's design tables, read from the sheets (GoogleSheetsData) by loadData: parameters of
/// every building, unit and weaponry per level, build and upgrade costs, build limits per HQ
/// level, XP levels, ranks, rewards and loot tables; plus the sprites looked up by name.
/// </summary>
public class GameData : Singleton<GameData>
{
    public enum AccessRights
    {
        READONLY_PUBLIC,
        READWRITE_PLAYER,
    }

    public enum eSheetsType
    {
        SHEETSTYPE_ECONOMY,
    }

    // Sheets holding type parameters; the sheet name is the type's class (see CWFactory).
    static readonly string[] m_typeSheets = { "Buildings", "Units", "Weaponries" };

    const string c_spriteListPath = "managers/SpriteContainerList";

    /// <summary>
    /// One building, unit or weaponry type: its parameter rows by level in its sheet. An empty
    /// cell of a column the sheet has reads as 0.
    /// </summary>
    public class TypeInfo
    {
        public string m_typeName;
        public GoogleSheetsData.Sheet m_sheet;
        public SortedDictionary<int, int> m_rowByLevel = new SortedDictionary<int, int>();
    }

    public class StoryInfo
    {
        public string m_storyID;
    }

    public class LevelInfo
    {
        public int CCLevel;
        public int Rating;
    }

    public class NPCLoot
    {
        public int Iridium;
        public int Carbon;
        public int Uranium;
    }

    public class LootInfo
    {
        public enum eResTypes
        {
            Iridium,
            Carbon,
            Uranium,
        }

        /// <summary>
        /// [resource, 0..2]: lowest, middle and highest share of the maximum loot.
        /// </summary>
        public float[,] Percentages = new float[3, 3];

        /// <summary>
        /// [HQ level - 1, resource]: the most a raid takes.
        /// </summary>
        public float[,] MaxLoot = new float[0, 3];
    }

    public class RankingInfo
    {
        public int Medals;
        public int PlayerLevel;
        public int Reward;
    }

    public class DailyTaskInfo
    {
        public enum Type
        {
            Win_Battles,
            Destroy_Buildings,
            Kill_Units,
            Collect_Resources,
            Train_Units,
            Upgrade_Buildings,
        }

        public Type m_type;
        public int m_target;
        public int m_quantaReward;
        public int m_xpReward;
    }

    public class DailyTaskReward
    {
        /// <summary>
        /// Quanta price of the first, second ... task change of a day.
        /// </summary>
        public int[] changePrice;
    }

    public class AllianceMisc
    {
        public int MinimumHQLevelToJoinAFaction;
        public int RequestExpireHours;

        /// <summary>
        /// Join requests sent before this time (unix seconds) have expired.
        /// </summary>
        public uint getRequestExpireDate()
        {
            uint now = TimeUtil.UtcNowInUnix();
            uint span = (uint)Mathf.Max(0, RequestExpireHours) * 3600u;
            return now > span ? now - span : 0u;
        }
    }

    public Dictionary<string, TypeInfo> m_unitsAndBuildings = new Dictionary<string, TypeInfo>();
    public RankingInfo[] m_Rankings = new RankingInfo[0];
    public Dictionary<int, LevelInfo> m_LevelInfos = new Dictionary<int, LevelInfo>();
    public NPCLoot[] m_NPCLootInfo = new NPCLoot[0];
    public LootInfo m_LootInfo = new LootInfo();
    public List<DailyTaskInfo> m_DailyTasks = new List<DailyTaskInfo>();
    public DailyTaskReward[] m_DailyTaskRewards = new DailyTaskReward[0];
    public AllianceMisc m_allianceMisc = new AllianceMisc();
    public List<List<int>> m_allianceRewards = new List<List<int>>();
    public List<List<int>> m_competitiveRewards = new List<List<int>>();

    // Kind "Build": the cost of one more (a unit trained, a mine laid) at a level; kind
    // "Upgrade": the cost of reaching a level (level 1 of a building is building it).
    Dictionary<string, Dictionary<int, EconomyData>> m_buildCosts = new Dictionary<string, Dictionary<int, EconomyData>>();
    Dictionary<string, Dictionary<int, EconomyData>> m_upgradeCosts = new Dictionary<string, Dictionary<int, EconomyData>>();
    // Type -> how many may stand at HQ level i + 1.
    Dictionary<string, int[]> m_maxAmounts = new Dictionary<string, int[]>();
    // XP needed for level i + 1.
    int[] m_xpLevels = new int[] { 0 };
    Dictionary<string, string> m_economyValues = new Dictionary<string, string>();
    // Obstacle type with level -> obstacle prefab name with level, per terrain column.
    GoogleSheetsData.Sheet m_obstacles;
    bool m_loaded = false;

    #region loading

    /// <summary>
    /// Reads every table from the sheets. There is no download source: the sheets come from the
    /// cache shipped in the resources, and alwaysDownload only makes that cache be read anew.
    /// </summary>
    public void loadData(bool alwaysDownload)
    {
        if (m_loaded && !alwaysDownload)
        {
            return;
        }
        GoogleSheetsData sheets = Singleton<GoogleSheetsData>.instance;
        if (alwaysDownload)
        {
            sheets.clearCache();
        }

        loadTypes(sheets);
        loadCosts(sheets.getSheet("Costs"));
        loadMaxAmounts(sheets.getSheet("MaxAmounts"));
        loadXpLevels(sheets.getSheet("XpLevels"));
        loadRankings(sheets.getSheet("Rankings"));
        loadDailyTasks(sheets.getSheet("DailyTasks"), sheets.getSheet("DailyTaskRewards"));
        loadLoot(sheets.getSheet("LevelInfos"), sheets.getSheet("NPCLoot"), sheets.getSheet("Loot"), sheets.getSheet("LootPercentages"));
        m_economyValues = readNameValues(sheets.getSheet("Economy"));
        loadAllianceMisc(readNameValues(sheets.getSheet("Alliance")));
        m_allianceRewards = readIntRows(sheets.getSheet("AllianceRewards"));
        m_competitiveRewards = readIntRows(sheets.getSheet("CompetitiveRewards"));
        loadAchievements(sheets.getSheet("Achievements"));
        m_obstacles = sheets.getSheet("Obstacles");
        m_loaded = true;
    }

    void loadTypes(GoogleSheetsData sheets)
    {
        m_unitsAndBuildings = new Dictionary<string, TypeInfo>();
        foreach (string sheetName in m_typeSheets)
        {
            GoogleSheetsData.Sheet sheet = sheets.getSheet(sheetName);
            if (sheet == null)
            {
                continue;
            }
            for (int row = 0; row < sheet.rowCount; row++)
            {
                string typeName = sheet.get(row, "Type");
                int level = sheet.getInt(row, "Level", 1);
                if (typeName.Length == 0 || level < 1)
                {
                    continue;
                }
                TypeInfo info;
                if (!m_unitsAndBuildings.TryGetValue(typeName, out info))
                {
                    info = new TypeInfo { m_typeName = typeName, m_sheet = sheet };
                    m_unitsAndBuildings[typeName] = info;
                }
                info.m_rowByLevel[level] = row;
            }
        }
    }

    void loadCosts(GoogleSheetsData.Sheet sheet)
    {
        m_buildCosts = new Dictionary<string, Dictionary<int, EconomyData>>();
        m_upgradeCosts = new Dictionary<string, Dictionary<int, EconomyData>>();
        if (sheet == null)
        {
            return;
        }
        for (int row = 0; row < sheet.rowCount; row++)
        {
            string typeName = sheet.get(row, "Type");
            if (typeName.Length == 0)
            {
                continue;
            }
            EconomyData economy = new EconomyData();
            economy.m_hqLevel = sheet.getInt(row, "HQ");
            economy.m_xpLevel = sheet.getInt(row, "XP");
            economy.m_factoryLevel = sheet.getInt(row, "Factory");
            economy.m_barracksLevel = sheet.getInt(row, "Barracks");
            economy.m_radarLevel = sheet.getInt(row, "Radar");
            economy.m_researchCenterLevel = sheet.getInt(row, "ResearchCenter");
            economy.m_carbon = sheet.getInt(row, "Carbon");
            economy.m_iridium = sheet.getInt(row, "Iridium");
            economy.m_uranium = sheet.getInt(row, "Uranium");
            economy.m_quanta = sheet.getInt(row, "Quanta");
            economy.m_instantQuanta = sheet.getInt(row, "InstantQuanta");
            economy.m_timeToFinish = sheet.getInt(row, "Time");
            economy.m_xpReward = sheet.getInt(row, "XPReward");

            bool isBuild = string.Equals(sheet.get(row, "Kind"), "Build", StringComparison.OrdinalIgnoreCase);
            Dictionary<string, Dictionary<int, EconomyData>> table = isBuild ? m_buildCosts : m_upgradeCosts;
            Dictionary<int, EconomyData> byLevel;
            if (!table.TryGetValue(typeName, out byLevel))
            {
                byLevel = new Dictionary<int, EconomyData>();
                table[typeName] = byLevel;
            }
            byLevel[sheet.getInt(row, "Level", 1)] = economy;
        }
    }

    /// <summary>
    /// Columns after "Type" are headed by the HQ level they are for.
    /// </summary>
    void loadMaxAmounts(GoogleSheetsData.Sheet sheet)
    {
        m_maxAmounts = new Dictionary<string, int[]>();
        if (sheet == null)
        {
            return;
        }
        int typeColumn = sheet.getColumn("Type");
        int maxHq = 0;
        for (int c = 0; c < sheet.m_header.Length; c++)
        {
            int hq;
            if (int.TryParse(sheet.m_header[c], out hq))
            {
                maxHq = Mathf.Max(maxHq, hq);
            }
        }
        for (int row = 0; row < sheet.rowCount; row++)
        {
            string typeName = sheet.get(row, typeColumn);
            if (typeName.Length == 0)
            {
                continue;
            }
            int[] amounts = new int[maxHq];
            for (int c = 0; c < sheet.m_header.Length; c++)
            {
                int hq;
                float amount;
                if (int.TryParse(sheet.m_header[c], out hq) && hq >= 1 && GoogleSheetsData.parseFloat(sheet.get(row, c), out amount))
                {
                    amounts[hq - 1] = Mathf.RoundToInt(amount);
                }
            }
            m_maxAmounts[typeName] = amounts;
        }
    }

    void loadXpLevels(GoogleSheetsData.Sheet sheet)
    {
        List<int> xps = new List<int>();
        if (sheet != null)
        {
            for (int row = 0; row < sheet.rowCount; row++)
            {
                int level = sheet.getInt(row, "Level");
                if (level < 1)
                {
                    continue;
                }
                while (xps.Count < level)
                {
                    xps.Add(xps.Count == 0 ? 0 : xps[xps.Count - 1]);
                }
                xps[level - 1] = sheet.getInt(row, "Xp");
            }
        }
        m_xpLevels = xps.Count > 0 ? xps.ToArray() : new int[] { 0 };
    }

    void loadRankings(GoogleSheetsData.Sheet sheet)
    {
        List<RankingInfo> ranks = new List<RankingInfo>();
        if (sheet != null)
        {
            for (int row = 0; row < sheet.rowCount; row++)
            {
                ranks.Add(new RankingInfo
                {
                    Medals = sheet.getInt(row, "Medals"),
                    PlayerLevel = sheet.getInt(row, "PlayerLevel"),
                    Reward = sheet.getInt(row, "Reward"),
                });
            }
        }
        m_Rankings = ranks.ToArray();
    }

    void loadDailyTasks(GoogleSheetsData.Sheet tasks, GoogleSheetsData.Sheet rewards)
    {
        m_DailyTasks = new List<DailyTaskInfo>();
        if (tasks != null)
        {
            for (int row = 0; row < tasks.rowCount; row++)
            {
                DailyTaskInfo.Type type;
                if (!Enum.TryParse(tasks.get(row, "Type"), true, out type))
                {
                    Debug.LogWarning("GameData: unknown daily task type " + tasks.get(row, "Type"));
                    continue;
                }
                m_DailyTasks.Add(new DailyTaskInfo
                {
                    m_type = type,
                    m_target = tasks.getInt(row, "Target"),
                    m_quantaReward = tasks.getInt(row, "QuantaReward"),
                    m_xpReward = tasks.getInt(row, "XpReward"),
                });
            }
        }

        // One row per rank, in rank order; every column after "Rank" is a change price.
        List<DailyTaskReward> rewardRows = new List<DailyTaskReward>();
        if (rewards != null)
        {
            int rankColumn = rewards.getColumn("Rank");
            for (int row = 0; row < rewards.rowCount; row++)
            {
                List<int> prices = new List<int>();
                for (int c = rankColumn + 1; c < rewards.m_header.Length; c++)
                {
                    float price;
                    if (GoogleSheetsData.parseFloat(rewards.get(row, c), out price))
                    {
                        prices.Add(Mathf.RoundToInt(price));
                    }
                }
                rewardRows.Add(new DailyTaskReward { changePrice = prices.Count > 0 ? prices.ToArray() : new int[] { 0 } });
            }
        }
        m_DailyTaskRewards = rewardRows.ToArray();
    }

    /// <summary>
    /// One row per achievement: its goal and quanta reward per level, and its place in the list;
    /// the achievements' progress starts anew from these settings.
    /// </summary>
    void loadAchievements(GoogleSheetsData.Sheet sheet)
    {
        AchievementController controller = PrefabSingleton<AchievementController>.instance;
        for (int row = 0; sheet != null && row < sheet.rowCount; row++)
        {
            eAchievements achievement;
            if (!Enum.TryParse(sheet.get(row, "Achievement"), out achievement) || achievement >= eAchievements.LAST)
            {
                Debug.LogWarning("GameData: unknown achievement " + sheet.get(row, "Achievement"));
                continue;
            }
            AchievementLevel[] levels = new AchievementLevel[AchievementController.MAX_ACHIEVEMENT_LEVEL];
            for (int i = 0; i < levels.Length; i++)
            {
                levels[i] = new AchievementLevel(sheet.getInt(row, "Goal" + (i + 1)), sheet.getInt(row, "Reward" + (i + 1)), null);
            }
            controller.m_Settings[(int)achievement] = new AchievementSettings(achievement, levels, sheet.getInt(row, "DisplayOrder"));
        }
        controller.postLoadFromSheet();
    }

    void loadLoot(GoogleSheetsData.Sheet levelInfos, GoogleSheetsData.Sheet npcLoot, GoogleSheetsData.Sheet maxLoot, GoogleSheetsData.Sheet percentages)
    {
        m_LevelInfos = new Dictionary<int, LevelInfo>();
        if (levelInfos != null)
        {
            for (int row = 0; row < levelInfos.rowCount; row++)
            {
                m_LevelInfos[levelInfos.getInt(row, "LayoutId")] = new LevelInfo
                {
                    CCLevel = levelInfos.getInt(row, "CCLevel", 1),
                    Rating = levelInfos.getInt(row, "Rating"),
                };
            }
        }

        // Indexed by CC level - 1.
        List<NPCLoot> npc = new List<NPCLoot>();
        if (npcLoot != null)
        {
            for (int row = 0; row < npcLoot.rowCount; row++)
            {
                int ccLevel = npcLoot.getInt(row, "CCLevel");
                if (ccLevel < 1)
                {
                    continue;
                }
                while (npc.Count < ccLevel)
                {
                    npc.Add(new NPCLoot());
                }
                npc[ccLevel - 1] = new NPCLoot
                {
                    Iridium = npcLoot.getInt(row, "Iridium"),
                    Carbon = npcLoot.getInt(row, "Carbon"),
                    Uranium = npcLoot.getInt(row, "Uranium"),
                };
            }
        }
        m_NPCLootInfo = npc.ToArray();

        LootInfo loot = new LootInfo();
        string[] resources = Enum.GetNames(typeof(LootInfo.eResTypes));
        if (maxLoot != null)
        {
            int maxHq = 0;
            for (int row = 0; row < maxLoot.rowCount; row++)
            {
                maxHq = Mathf.Max(maxHq, maxLoot.getInt(row, "HQ"));
            }
            loot.MaxLoot = new float[maxHq, resources.Length];
            for (int row = 0; row < maxLoot.rowCount; row++)
            {
                int hq = maxLoot.getInt(row, "HQ");
                for (int r = 0; r < resources.Length && hq >= 1; r++)
                {
                    loot.MaxLoot[hq - 1, r] = maxLoot.getFloat(row, resources[r]);
                }
            }
        }
        if (percentages != null)
        {
            for (int row = 0; row < percentages.rowCount; row++)
            {
                LootInfo.eResTypes res;
                if (Enum.TryParse(percentages.get(row, "Resource"), true, out res))
                {
                    loot.Percentages[(int)res, 0] = percentages.getFloat(row, "Min");
                    loot.Percentages[(int)res, 1] = percentages.getFloat(row, "Mid");
                    loot.Percentages[(int)res, 2] = percentages.getFloat(row, "Max");
                }
            }
        }
        m_LootInfo = loot;
    }

    void loadAllianceMisc(Dictionary<string, string> values)
    {
        m_allianceMisc = new AllianceMisc
        {
            MinimumHQLevelToJoinAFaction = Mathf.RoundToInt(valueOf(values, "Minimum HQ Level To Join A Faction", 1f)),
            RequestExpireHours = Mathf.RoundToInt(valueOf(values, "Join Request Expire Hours", 72f)),
        };
    }

    static Dictionary<string, string> readNameValues(GoogleSheetsData.Sheet sheet)
    {
        Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        if (sheet != null)
        {
            for (int row = 0; row < sheet.rowCount; row++)
            {
                string name = sheet.get(row, "Name");
                if (name.Length > 0)
                {
                    values[name] = sheet.get(row, "Value");
                }
            }
        }
        return values;
    }

    static float valueOf(Dictionary<string, string> values, string name, float defaultValue)
    {
        string text;
        float f;
        return values.TryGetValue(name, out text) && GoogleSheetsData.parseFloat(text, out f) ? f : defaultValue;
    }

    /// <summary>
    /// Every row as a list of its numbers (the header only names the columns).
    /// </summary>
    static List<List<int>> readIntRows(GoogleSheetsData.Sheet sheet)
    {
        List<List<int>> rows = new List<List<int>>();
        if (sheet == null)
        {
            return rows;
        }
        for (int row = 0; row < sheet.rowCount; row++)
        {
            List<int> values = new List<int>();
            foreach (string cell in sheet.m_rows[row])
            {
                float f;
                values.Add(GoogleSheetsData.parseFloat(cell, out f) ? Mathf.RoundToInt(f) : 0);
            }
            rows.Add(values);
        }
        return rows;
    }

    /// <summary>
    /// Fills the [LoadFromSheet("name")] fields of the object's components from the name/value
    /// sheet of the given kind; a name the sheet lacks leaves its field as it is.
    /// </summary>
    public void loadParamsFromSheet(eSheetsType sheetsType, GameObject go)
    {
        if (go == null)
        {
            return;
        }
        Dictionary<string, string> values;
        switch (sheetsType)
        {
            case eSheetsType.SHEETSTYPE_ECONOMY:
                values = m_economyValues;
                break;
            default:
                return;
        }
        foreach (MonoBehaviour component in go.GetComponents<MonoBehaviour>())
        {
            SheetLoadable.fillFields(component, (type, name) =>
            {
                string text;
                if (!values.TryGetValue(name, out text) || text.Length == 0)
                {
                    return null;
                }
                object value = convert(text, type);
                if (value == null)
                {
                    Debug.LogWarning("GameData: sheet value '" + text + "' of " + name + " is no " + type.Name);
                }
                return value;
            });
        }
    }

    static object convert(string text, Type type)
    {
        if (type == typeof(string))
        {
            return text;
        }
        if (type.IsEnum)
        {
            try
            {
                return Enum.Parse(type, text, true);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
        float f;
        return GoogleSheetsData.parseFloat(text, out f) ? SheetLoadable.fromFloat(f, type) : null;
    }

    #endregion

    #region type parameters

    /// <summary>
    /// The cell of a type's parameter at a level (0: the type's first level); null when the
    /// type, the parameter's column or the level is not in the sheets.
    /// </summary>
    string getCell(string typeName, string param, int level)
    {
        TypeInfo info;
        if (typeName == null || param == null || !m_unitsAndBuildings.TryGetValue(typeName, out info))
        {
            return null;
        }
        int column = info.m_sheet.getColumn(param);
        if (column < 0)
        {
            return null;
        }
        int row = -1;
        if (level <= 0)
        {
            foreach (int r in info.m_rowByLevel.Values)
            {
                row = r;
                break;
            }
        }
        else if (!info.m_rowByLevel.TryGetValue(level, out row))
        {
            return null;
        }
        return row < 0 ? null : info.m_sheet.get(row, column);
    }

    /// <summary>
    /// A parameter's level-independent raw value (the text of its first level), or null when the
    /// sheets have none.
    /// </summary>
    public object getParam(string typeName, string param)
    {
        string cell = getCell(typeName, param, 0);
        return string.IsNullOrEmpty(cell) ? null : cell;
    }

    /// <summary>
    /// A parameter at a level; a negative level gives the largest value over all levels. NaN
    /// when the type, the parameter or the level is not in the sheets; an empty cell is 0.
    /// </summary>
    public float getParamFloat(string typeName, string param, int level)
    {
        if (level < 0)
        {
            float max = float.NaN;
            TypeInfo info;
            if (typeName != null && m_unitsAndBuildings.TryGetValue(typeName, out info))
            {
                foreach (int l in info.m_rowByLevel.Keys)
                {
                    float f = getParamFloat(typeName, param, l);
                    if (!float.IsNaN(f) && (float.IsNaN(max) || f > max))
                    {
                        max = f;
                    }
                }
            }
            return max;
        }
        string cell = getCell(typeName, param, level);
        if (cell == null)
        {
            return float.NaN;
        }
        if (cell.Length == 0)
        {
            return 0f;
        }
        float value;
        return GoogleSheetsData.parseFloat(cell, out value) ? value : float.NaN;
    }

    public int getParamInt(string typeName, string param, int level, int defaultValue = 0)
    {
        float f = getParamFloat(typeName, param, level);
        return float.IsNaN(f) ? defaultValue : Mathf.RoundToInt(f);
    }

    public int getUnitSlotsNeeded(string typeName, int level)
    {
        return getParamInt(typeName, "Slots", Mathf.Max(1, level), 1);
    }

    /// <summary>
    /// Position in the build menu; types without one go last.
    /// </summary>
    public int getBuildMenuOrder(string typeName)
    {
        return getParamInt(typeName, "BuildMenuOrder", 0, 999);
    }

    /// <summary>
    /// Types of one race ("T_" Terran, "A_" Alterian) fit only that race's player; the others fit
    /// every player.
    /// </summary>
    public bool isRaceCompatible(string typeName)
    {
        if (string.IsNullOrEmpty(typeName) || !(typeName.StartsWith("T_", StringComparison.Ordinal) || typeName.StartsWith("A_", StringComparison.Ordinal)))
        {
            return true;
        }
        return CWUtil.getRaceFromString(typeName) == PrefabSingleton<CWPlayer>.instance.getRace();
    }

    /// <summary>
    /// The prefab (with level) whose parameters tell what removing an obstacle gives back, for
    /// the player's terrain (Alterian: "Ice", Terran: "Mars"); the obstacle itself when the
    /// sheet names none.
    /// </summary>
    public string getObstaclePrefabNameByTerrainType(string obstacleNameWithLevel)
    {
        if (m_obstacles == null)
        {
            return obstacleNameWithLevel;
        }
        string terrain = PrefabSingleton<CWPlayer>.instance.getRace() == CWPlayer.eRaceType.Alterian ? "Ice" : "Mars";
        int column = m_obstacles.getColumn(terrain);
        for (int row = 0; row < m_obstacles.rowCount; row++)
        {
            if (m_obstacles.get(row, "Type") == obstacleNameWithLevel)
            {
                string name = m_obstacles.get(row, column);
                return name.Length > 0 ? name : obstacleNameWithLevel;
            }
        }
        return obstacleNameWithLevel;
    }

    #endregion

    #region economy

    static EconomyData copyOf(EconomyData source)
    {
        if (source == null)
        {
            return null;
        }
        return new EconomyData
        {
            m_hqLevel = source.m_hqLevel,
            m_xpLevel = source.m_xpLevel,
            m_factoryLevel = source.m_factoryLevel,
            m_barracksLevel = source.m_barracksLevel,
            m_radarLevel = source.m_radarLevel,
            m_researchCenterLevel = source.m_researchCenterLevel,
            m_carbon = source.m_carbon,
            m_uranium = source.m_uranium,
            m_iridium = source.m_iridium,
            m_quanta = source.m_quanta,
            m_instantQuanta = source.m_instantQuanta,
            m_timeToFinish = source.m_timeToFinish,
            m_xpReward = source.m_xpReward,
        };
    }

    static EconomyData find(Dictionary<string, Dictionary<int, EconomyData>> table, string typeName, int level)
    {
        Dictionary<int, EconomyData> byLevel;
        EconomyData economy;
        if (typeName != null && table.TryGetValue(typeName, out byLevel) && byLevel.TryGetValue(level, out economy))
        {
            return copyOf(economy);
        }
        return null;
    }

    /// <summary>
    /// What making one more at a level takes (training a unit, laying a mine); null when the
    /// sheet has no such row. The result is the caller's own copy.
    /// </summary>
    public EconomyData getBuildRequirement(string typeName, int level)
    {
        return find(m_buildCosts, typeName, level);
    }

    /// <summary>
    /// What reaching a level takes (level 1 of a building is building it); null when there is no
    /// such level. The result is the caller's own copy.
    /// </summary>
    public EconomyData getUpgradeRequirement(string typeName, int level)
    {
        return find(m_upgradeCosts, typeName, level);
    }

    public EconomyData getPlanetAttackCost()
    {
        return new EconomyData
        {
            m_iridium = Mathf.RoundToInt(valueOf(m_economyValues, "Planet Attack Iridium", 0f)),
            m_carbon = Mathf.RoundToInt(valueOf(m_economyValues, "Planet Attack Carbon", 0f)),
            m_uranium = Mathf.RoundToInt(valueOf(m_economyValues, "Planet Attack Uranium", 0f)),
        };
    }

    int resolveHqLevel(int hqLevel)
    {
        return hqLevel > 0 ? hqLevel : CWPlayer.instance.getSpecialBuildingLevel(Building.eSpecialBuildingType.Hq);
    }

    static int amountAt(int[] amounts, int hqLevel)
    {
        if (amounts.Length == 0 || hqLevel < 1)
        {
            return 0;
        }
        return amounts[Mathf.Min(hqLevel, amounts.Length) - 1];
    }

    /// <summary>
    /// How many of a type may stand at an HQ level (0: the player's HQ level; levels past the
    /// sheet count as its last). 0 for a type the sheet does not list.
    /// </summary>
    public int getMaxAmount(string typeName, int hqLevel)
    {
        int[] amounts;
        if (typeName == null || !m_maxAmounts.TryGetValue(typeName, out amounts))
        {
            return 0;
        }
        return amountAt(amounts, resolveHqLevel(hqLevel));
    }

    /// <summary>
    /// The first HQ level above the given one (0: the player's) that allows more of the type;
    /// the given level itself when none does, and 0 for a type the sheet does not list.
    /// </summary>
    public int getHqLevelOfMoreAmount(string typeName, int hqLevel)
    {
        int[] amounts;
        if (typeName == null || !m_maxAmounts.TryGetValue(typeName, out amounts))
        {
            return 0;
        }
        int level = resolveHqLevel(hqLevel);
        int current = amountAt(amounts, level);
        for (int l = level + 1; l <= amounts.Length; l++)
        {
            if (amounts[l - 1] > current)
            {
                return l;
            }
        }
        return level;
    }

    #endregion

    #region xp

    /// <summary>
    /// The XP level (from 1) that an amount of XP reaches.
    /// </summary>
    public int getXpLevel(long xp)
    {
        int level = 1;
        for (int i = 1; i < m_xpLevels.Length; i++)
        {
            if (xp >= m_xpLevels[i])
            {
                level = i + 1;
            }
        }
        return level;
    }

    /// <summary>
    /// The XP at which the next level starts; at the last level, that level's own.
    /// </summary>
    public int getXpRequiredForNextLevel(long xp)
    {
        int level = getXpLevel(xp);
        return m_xpLevels[Mathf.Min(level, m_xpLevels.Length - 1)];
    }

    /// <summary>
    /// How far into its level an amount of XP is, 0..1; 1 at the last level.
    /// </summary>
    public float getXpLevelPercentToNext(float xp)
    {
        int level = getXpLevel((long)xp);
        if (level >= m_xpLevels.Length)
        {
            return 1f;
        }
        float from = m_xpLevels[level - 1];
        float to = m_xpLevels[level];
        return to > from ? Mathf.Clamp01((xp - from) / (to - from)) : 1f;
    }

    #endregion

    #region sprites

    /// <summary>
    /// A sprite by name from the sprite catalog; with a level, "&lt;name&gt;_&lt;level&gt;" is
    /// preferred. Null when there is none (or the catalog is not shipped).
    /// </summary>
    public Sprite getSprite(string spriteName, int level = -1, eSpriteSize size = eSpriteSize.Big)
    {
        if (string.IsNullOrEmpty(spriteName) || Resources.Load<TextAsset>(c_spriteListPath) == null)
        {
            return null;
        }
        Sprite sprite = null;
        if (level > 0)
        {
            sprite = CWSpriteCatalog.getSprite(size, spriteName + "_" + level);
        }
        return sprite != null ? sprite : CWSpriteCatalog.getSprite(size, spriteName);
    }

    /// <summary>
    /// Shows the named sprite on the image unless it already does; a null name clears it. Huge
    /// sprites are counted per image, so the one replaced is unloaded when no image uses it.
    /// </summary>
    public void setSpriteIfDifferent(Image image, string spriteName, int level = -1, eSpriteSize size = eSpriteSize.Big)
    {
        if (image == null)
        {
            return;
        }
        Sprite sprite = getSprite(spriteName, level, size);
        Sprite old = image.sprite;
        if (old == sprite)
        {
            return;
        }
        if (size == eSpriteSize.Huge)
        {
            CWSpriteCatalog.unloadHugeSprite(image, old);
            CWSpriteCatalog.registerHugeSprite(image, sprite);
        }
        image.sprite = sprite;
    }

    #endregion
}
