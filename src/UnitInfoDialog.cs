/*
 * Fills a unit, weapon or building info panel with one row per stat, read from the game's
 * parameter sheet. Each stat is read for the current level and, in upgrade mode, for the gain at
 * the next level. create resolves the type's prefab and descriptor, fixes the two levels, clears
 * old rows and adds new ones through UnitInfoRow, whose static prefab it sets first. The three
 * sheet helpers read the levels and the next-level flag that create stores, so their results
 * depend on create having set them. setTitleAndLevelText reuses those stored levels and the type
 * name, so it belongs after create.
 */
using System;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class UnitInfoDialog : MonoBehaviour
{
    /// <summary>
    /// The speed row builds a term from a value's name by replacing underscores with spaces, so
    /// very_slow looks up the term ending in "Speed very slow".
    /// </summary>
    public enum DisplaySpeedRange
    {
        INVALID = 0,
        slow,
        moderate,
        fast,
        very_slow
    }

    /// <summary>
    /// The range row builds its term from these names the same way, so very_high becomes "Range
    /// very high".
    /// </summary>
    public enum DisplayWeaponRange
    {
        INVALID = 0,
        melee,
        low,
        medium,
        high,
        very_high,
        // the weapons' default, like INVALID: no range category
        None = INVALID
    }

    public Text m_titleText;
    public Text m_levelText;

    private const string m_upgradeFinishedTitleTerm = "Home Base/Building Upgrade Finished/Window title";
    private const string m_upgradeTitleTerm = "Home Base/Building Upgrade/Window title";
    private const string m_infoTitleTerm = "Home Base/Building Info/Window title";
    private const string m_upgradeLevelTerm = "Home Base/Building Upgrade/Level";
    private const string m_infoLevelTerm = "Home Base/Building Info/Level";

    public Transform m_infoHolder;
    public GameObject m_infoRowPrefab;

    public Image m_unitImage;

    public Text m_unitDescriptionHeaderText;
    public Text m_unitDescriptionLongText;

    private bool m_requirePadding = false;

    /// <summary>
    /// Levels used by every sheet lookup. create keeps the current one at 1 or more, and the next
    /// one is 0 when no upgrade is shown.
    /// </summary>
    private int m_actualLevel = 0;
    private int m_nextLevel = 0;
    /// <summary>
    /// Type name that the sheet helpers and setTitleAndLevelText fall back to.
    /// </summary>
    private string m_baseTypeName = null;
    private bool m_showNextLevel = false;

    void Awake()
    {
    }

    /// <summary>
    /// Builds the rows for baseTypeName. actualBuilding is only read for landing pad occupancy and
    /// may be null.
    /// </summary>
    public void create(string baseTypeName, int currentLevel, bool showNextLevel, Building actualBuilding)
    {
        m_baseTypeName = baseTypeName;

        // Must be set before any row is created, because UnitInfoRow.create returns null while it
        // has no prefab.
        UnitInfoRow.staticPrefab = m_infoRowPrefab;

        m_showNextLevel = showNextLevel;

        // Clamping keeps lookups at level 1 or higher: a currentLevel of 0 gives an actual level
        // of 1 and, with showNextLevel, a next level of 1 as well.
        m_actualLevel = Mathf.Max(1, currentLevel);
        m_nextLevel = m_showNextLevel ? Mathf.Max(1, currentLevel + 1) : 0;

        CWFactory.AssetElem assetElem = CWFactory.instance.getAssetElem(m_baseTypeName);
        // Simplified assets get no rows, description or image, because the method stops before
        // touching the panel.
        if (assetElem.isSimplified())
        {
            return;
        }

        string baseClassType = assetElem.getClassType();

        bool isUnitType = baseClassType == "Units";
        bool isWeaponryType = baseClassType == "Weaponries";

        // Units and weaponries share one prefab across levels, while other types use a per-level
        // prefab, so a type X at level 3 requests X_3.
        string requestedPrefabDefinition = (isUnitType || isWeaponryType) ? m_baseTypeName : (m_baseTypeName + "_" + m_actualLevel.ToString());
        GameObject prefab = CWFactory.instance.getPrefab(requestedPrefabDefinition);
        if (prefab == null)
        {
            return;
        }

        // Any of these components may be missing. The checks below use them to pick which stat
        // groups apply, so one prefab can yield several groups.
        Killable killablePrefab = prefab.GetComponent<Killable>();
        Building buildingPrefab = prefab.GetComponent<Building>();
        Miner minerPrefab = prefab.GetComponent<Miner>();
        Weapon weaponPrefab = prefab.GetComponent<Weapon>();
        Vehicle vehiclePrefab = prefab.GetComponent<Vehicle>();

        // A non-null descriptor supplies the economy data and level, which then take precedence
        // over the sheet values.
        UnitTypeDescriptor actualUnitTypeDescriptor = CWPlayer.instance.getUnitTypeDescriptor(m_baseTypeName);

        bool isLandingPadPrefab = prefab.GetComponent<LandingPadComponent>() != null;

        // Without a descriptor, the build cost comes from the level 1 upgrade requirement. The
        // upgrade cost comes from the requirement at m_nextLevel, which at this point is still
        // based on currentLevel.
        EconomyData economyData = actualUnitTypeDescriptor == null ? GameData.instance.getUpgradeRequirement(m_baseTypeName, 1) : actualUnitTypeDescriptor.m_buildEconomy;
        EconomyData economyDiffData = !m_showNextLevel ? null : (actualUnitTypeDescriptor == null ? GameData.instance.getUpgradeRequirement(m_baseTypeName, m_nextLevel) : actualUnitTypeDescriptor.m_upgradeEconomy);

        if (actualUnitTypeDescriptor != null)
        {
            // Replaces the caller's level with the descriptor's level, so every later lookup and
            // the title use it.
            m_actualLevel = Mathf.Max(1, actualUnitTypeDescriptor.m_level);
            m_nextLevel = m_showNextLevel ? Mathf.Max(1, actualUnitTypeDescriptor.m_level + 1) : 0;
        }

        // Upgrade mode survives only if upgrade data exists. This guarantees economyDiffData is
        // non-null wherever m_showNextLevel is true from here on.
        m_showNextLevel = showNextLevel && economyDiffData != null;

        m_requirePadding = false;

        // Shared out-slots for every sheet lookup below; each call overwrites all three.
        int value = 0;
        int addendum = 0;
        int maxValue = 0;

        CWUtil.localizeTermFormat(m_unitDescriptionLongText, m_baseTypeName);

        // In upgrade mode the image shows the next level's sprite.
        GameData.instance.setSpriteIfDifferent(m_unitImage, m_baseTypeName, (m_showNextLevel ? m_nextLevel : m_actualLevel), eSpriteSize.Huge);

        // Without a row holder, only the description and image are updated.
        if (m_infoHolder == null)
        {
            return;
        }

        // Unity's Destroy takes effect after the current update, so childCount stays fixed during
        // the loop and the index walk reaches every old row.
        for (int i = 0; i < m_infoHolder.childCount; i++)
        {
            Destroy(m_infoHolder.GetChild(i).gameObject);
        }

        // HP
        if (killablePrefab != null && killablePrefab.m_attackable && getIntValuesFromSheet("HP", out value, out addendum, out maxValue))
        {
            // Only attackable prefabs get a health row.
            UnitInfoRow.create(m_infoHolder, "HP", "health", value, addendum, maxValue);
        }

        // damage per second
        if (weaponPrefab)
        {
            addPaddingIfNeeded();
            if (getIntValuesFromSheet("DPS", out value, out addendum, out maxValue))
            {
                UnitInfoRow.create(m_infoHolder, "Damage per second", "damage", value, addendum, maxValue);
            }
        }

        // A weaponry may define several timed effects. Each one with a non-zero duration or gain
        // adds its own Duration row, so one weaponry can show several.
        if (isWeaponryType)
        {
            // damage per second
            if (getIntValuesFromSheet("DPS", out value, out addendum, out maxValue))
            {
                UnitInfoRow.create(m_infoHolder, "Damage", "damage", value, addendum, maxValue);
            }

            // healing
            if (getIntValuesFromSheet("Healing HP", out value, out addendum, out maxValue))
            {
                UnitInfoRow.create(m_infoHolder, "Heal", "heal", value, addendum, maxValue);
            }

            // flare
            string strValue, strAddendum;
            // Times arrive already formatted as strings, with an empty addendum when there is no
            // gain.
            if (getSemiRoundedFloatTimeValuesFromSheet("Flare Active Time", out strValue, out strAddendum))
            {
                UnitInfoRow.create(m_infoHolder, "Duration", "clock", strValue, strAddendum);
            }

            // rage
            if (getSemiRoundedFloatTimeValuesFromSheet("Rage Active Time", out strValue, out strAddendum))
            {
                UnitInfoRow.create(m_infoHolder, "Duration", "clock", strValue, strAddendum);
            }

            // stealth
            if (getSemiRoundedFloatTimeValuesFromSheet("Invisibility Active Time", out strValue, out strAddendum))
            {
                UnitInfoRow.create(m_infoHolder, "Duration", "clock", strValue, strAddendum);
            }

            // shield
            if (getSemiRoundedFloatTimeValuesFromSheet("Shield Active Time", out strValue, out strAddendum))
            {
                UnitInfoRow.create(m_infoHolder, "Duration", "clock", strValue, strAddendum);
            }

            // EMP
            if (getSemiRoundedFloatTimeValuesFromSheet("EMP Active Time", out strValue, out strAddendum))
            {
                UnitInfoRow.create(m_infoHolder, "Duration", "clock", strValue, strAddendum);
            }

            // healing
            if (getSemiRoundedFloatTimeValuesFromSheet("Healing Active Time", out strValue, out strAddendum))
            {
                UnitInfoRow.create(m_infoHolder, "Duration", "clock", strValue, strAddendum);
            }
        }

        if (isUnitType)
        {
            Hero heroPrefab = prefab.GetComponent<Hero>();
            // Ability rows read the sheet under the special ability prefab's name instead of the
            // unit's own.
            if (heroPrefab && heroPrefab.m_specialAbilityPrefab)
            {
                // special ability
                string abilityName = heroPrefab.m_specialAbilityPrefab.name;
                // Rocket damage is listed only when the ability defines MissileDamage, but the
                // row's numbers come from the ability's DPS parameter.
                if (GameData.instance.getParam(abilityName, "MissileDamage") != null)
                {
                    // damage per second
                    if (getIntValuesFromSheet("DPS", out value, out addendum, out maxValue, abilityName))
                    {
                        UnitInfoRow.create(m_infoHolder, "Rocket damage", "damage", value, addendum, maxValue);
                    }
                }

                // healing again
                if (getIntValuesFromSheet("Healing HP", out value, out addendum, out maxValue, abilityName))
                {
                    UnitInfoRow.create(m_infoHolder, "Healing ability", "heal", value, addendum, maxValue);
                }
            }
        }

        // Speed and range are shown as categories with no level gain, so they appear only outside
        // upgrade mode.
        if (vehiclePrefab && !m_showNextLevel)
        {
            addPaddingIfNeeded();
            // speed display
            UnitInfoRow.create(m_infoHolder, "Speed", "speed", "TERM:Speed " + vehiclePrefab.m_displayRange.ToString().Replace('_', ' '));
        }

        // The TERM: prefix makes UnitInfoRow translate the value, so a weapon with range high
        // shows the term ending in "Range high".
        if (weaponPrefab && !m_showNextLevel)
        {
            // range display
            UnitInfoRow.create(m_infoHolder, "Range", "range", "TERM:Range " + weaponPrefab.m_displayRange.ToString().Replace('_', ' '));
        }

        // mine damage
        if (buildingPrefab != null && buildingPrefab.m_specialBuildingType == Building.eSpecialBuildingType.Mine)
        {
            if (getIntValuesFromSheet("Mine Damage", out value, out addendum, out maxValue))
            {
                UnitInfoRow.create(m_infoHolder, "Mine Damage", "damage", value, addendum, maxValue);
            }
        }

        // stun time
        if (buildingPrefab != null)
        {
            string strValue, strAddendum;
            // Any building with a Stun Time parameter gets this row; the building kind is not
            // checked.
            if (getSemiRoundedFloatTimeValuesFromSheet("Stun Time", out strValue, out strAddendum))
            {
                UnitInfoRow.create(m_infoHolder, "Stun duration", "stun", strValue, strAddendum);
            }
        }

        // storage capacity
        if (buildingPrefab != null && buildingPrefab.GetComponent<Warehouse>() != null)
        {
            // The headquarters' storage rows pass no maximum, so they show no slider.
            bool showMaxValue = buildingPrefab.m_specialBuildingType != Building.eSpecialBuildingType.Hq;
            if (getIntValuesFromSheet("StoreIridium", out value, out addendum, out maxValue))
            {
                UnitInfoRow.create(m_infoHolder, "Storage capacity iridium", "iridium", value, addendum, showMaxValue ? maxValue : (int?)null);
            }
            if (getIntValuesFromSheet("StoreCarbon", out value, out addendum, out maxValue))
            {
                UnitInfoRow.create(m_infoHolder, "Storage capacity carbon", "carbon", value, addendum, showMaxValue ? maxValue : (int?)null);
            }
            if (getIntValuesFromSheet("StoreUranium", out value, out addendum, out maxValue))
            {
                UnitInfoRow.create(m_infoHolder, "Storage capacity uranium", "uranium", value, addendum, showMaxValue ? maxValue : (int?)null);
            }

            // protect percentage
            float fValue, fAddendum;
            // Sheet values are fractions scaled by 100: 0.25 now and 0.30 next shows 25% with +5%.
            if (getIntPercentValuesFromSheet("StoreProtectPercent", out fValue, out fAddendum, null, 100))
            {
                UnitInfoRow.create(m_infoHolder, "Protect percent", "protect", Mathf.RoundToInt(fValue) + "%", (fAddendum != 0 ? "+" + Mathf.RoundToInt(fAddendum) + "%" : null));
            }
        }

        // miner
        if (minerPrefab)
        {
            // miner capacity
            if (getIntValuesFromSheet("ProdMaxHold", out value, out addendum, out maxValue))
            {
                addPaddingIfNeeded();
                // Only the row matching the miner's resource type is added.
                if (minerPrefab.m_miningType == eResourceType.Carbon)
                {
                    UnitInfoRow.create(m_infoHolder, "Miner carbon max hold", "carbon", value, addendum, maxValue);
                }
                if (minerPrefab.m_miningType == eResourceType.Iridium)
                {
                    UnitInfoRow.create(m_infoHolder, "Miner iridium max hold", "iridium", value, addendum, maxValue);
                }
                if (minerPrefab.m_miningType == eResourceType.Uranium)
                {
                    UnitInfoRow.create(m_infoHolder, "Miner uranium max hold", "uranium", value, addendum, maxValue);
                }
            }
            // miner production
            if (getIntValuesFromSheet("ProdAmount", out value, out addendum, out maxValue))
            {
                addPaddingIfNeeded();
                if (minerPrefab.m_miningType == eResourceType.Carbon)
                {
                    UnitInfoRow.create(m_infoHolder, "Miner carbon production", "carbon", value, addendum, maxValue);
                }
                if (minerPrefab.m_miningType == eResourceType.Iridium)
                {
                    UnitInfoRow.create(m_infoHolder, "Miner iridium production", "iridium", value, addendum, maxValue);
                }
                if (minerPrefab.m_miningType == eResourceType.Uranium)
                {
                    UnitInfoRow.create(m_infoHolder, "Miner uranium production", "uranium", value, addendum, maxValue);
                }
            }
        }

        // landing slots
        if (isLandingPadPrefab && buildingPrefab != null && buildingPrefab.m_specialBuildingType != Building.eSpecialBuildingType.SpacePort)
        {
            // Set only when a live building with a troop is given; it replaces the row's value
            // text with used / limit.
            string forcedValueString = null;
            // In upgrade mode these values alone drive the row. In info mode, addendum and
            // maxValue are replaced below, and value is too when a troop is present.
            getIntValuesFromSheet("SlotsLimit", out value, out addendum, out maxValue);
            if (!m_showNextLevel)
            {
                // display slots in use
                addendum = 0;

                // In info mode the slider's maximum is the limit at the current level, not the
                // sheet maximum.
                maxValue = GameData.instance.getParamInt(m_baseTypeName, "SlotsLimit", m_actualLevel);
                if (maxValue != 0)
                {
                    addPaddingIfNeeded();
                    if (actualBuilding != null && actualBuilding.m_landingPadComponent != null && actualBuilding.m_landingPadComponent.m_troop != null)
                    {
                        Troop troop = actualBuilding.m_landingPadComponent.m_troop;
                        if (troop.hasNoType())
                        {
                            value = 0;
                        }
                        else
                        {
                            // Used slots count placed units plus any still loading: 4 units
                            // needing 2 slots each, with 3 more loading, give 11, shown as 11 / 20
                            // for a limit of 20.
                            value = troop.m_unitCount * troop.m_unitTypeDescriptor.m_slotsNeeded + (troop.isLoading() ? troop.m_buildAmount : 0);
                        }
                        forcedValueString = string.Format("{0} / {1}", value, maxValue);
                    }
                }
            }

            // A zero limit means the type has no slots, so no row is added.
            if (maxValue != 0)
            {
                UnitInfoRow.create(m_infoHolder, "Slot capacity", "size", value, addendum, (int?)maxValue, true, forcedValueString);
            }
        }

        // spaceport power capacity
        if (getIntValuesFromSheet("SpacePortEnergy", out value, out addendum, out maxValue))
        {
            // Shown for any type whose sheet has a SpacePortEnergy value; no component is checked.
            UnitInfoRow.create(m_infoHolder, "Spaceport energy", "energy", value, addendum, maxValue);
        }

        // radar explored areas
        if (buildingPrefab != null && buildingPrefab.m_specialBuildingType == Building.eSpecialBuildingType.Radar)
        {
            // Indexed directly by level, so entry 0 is never read, because levels start at 1.
            int[] radarExploreSteps = new int[] { 0, 6, 11, 16, 21, 27, 33, 39, 45, 51, 57, 63, 69, 75, 82, 89, 95, 101, 108, 114, 120 };
            value = radarExploreSteps[m_actualLevel];
            // Uses m_showNextLevel, so this row shows no gain without upgrade data.
            addendum = m_showNextLevel ? (radarExploreSteps[m_nextLevel] - value) : 0;
            UnitInfoRow.create(m_infoHolder, "Explorable sectors", "radar", value, addendum);
        }

        // Slot size, training cost and training time describe the unit itself, so they appear only
        // outside upgrade mode.
        if (!m_showNextLevel && isUnitType)
        {
            addPaddingIfNeeded( true );

            // unit size
            if (actualUnitTypeDescriptor != null && actualUnitTypeDescriptor.m_slotsNeeded != 0)
            {
                UnitInfoRow.create(m_infoHolder, "Unit slots", "size", actualUnitTypeDescriptor.m_slotsNeeded);
            }

            // iridium cost
            if (economyData.m_iridium != 0)
            {
                // The isValid flag is false when the player holds less iridium than the cost.
                UnitInfoRow.create(m_infoHolder, "Training cost iridium", "iridium", economyData.m_iridium, 0, null, (CWPlayer.instance.m_playerProfile.iridium >= economyData.m_iridium));
            }

            // training time
            if (economyData.m_timeToFinish != 0)
            {
                UnitInfoRow.create(m_infoHolder, "Training time", "clock", HumanReadableTimer.formatTime(economyData.m_timeToFinish, false, 2, false));
            }
        }

        // Only the next level's XP reward is shown, as a gain from 0 with no slider.
        if (m_showNextLevel && economyDiffData.m_xpReward != 0)
        {
            addPaddingIfNeeded( true );
            UnitInfoRow.create(m_infoHolder, "XP", "xp", 0, economyDiffData.m_xpReward);
        }

        // Reset so the flag does not carry into the next create call.
        m_requirePadding = false;
    }

    /// <summary>
    /// Reads a parameter at the current and next level, plus the sheet maximum stored under level
    /// -1, using forcedTypeName when given. With 100 now and 150 next, value is 100 and addendum
    /// 50; a lower next value gives an addendum of 0. Returns false when there is nothing to show,
    /// so callers skip the row.
    /// </summary>
    bool getIntValuesFromSheet(string paramname, out int value, out int addendum, out int maxValue, string forcedTypeName = null)
    {
        if (string.IsNullOrEmpty(forcedTypeName))
        {
            forcedTypeName = m_baseTypeName;
        }

        value = GameData.instance.getParamInt(forcedTypeName, paramname, m_actualLevel);
        addendum = !m_showNextLevel ? 0 : Mathf.Max(0, GameData.instance.getParamInt(forcedTypeName, paramname, m_nextLevel) - value);
        maxValue = GameData.instance.getParamInt(forcedTypeName, paramname, -1);

        return value != 0 || (m_showNextLevel && addendum != 0);
    }

    /// <summary>
    /// Same reading as getIntValuesFromSheet but in floats and without a maximum. Both results are
    /// multiplied by preMultiplier after the gain is computed.
    /// </summary>
    bool getIntPercentValuesFromSheet(string paramname, out float fValue, out float fAddendum, string forcedTypeName = null, float preMultiplier = 1f)
    {
        if (string.IsNullOrEmpty(forcedTypeName))
        {
            forcedTypeName = m_baseTypeName;
        }

        fValue = GameData.instance.getParamFloat(forcedTypeName, paramname, m_actualLevel);
        fAddendum = !m_showNextLevel ? 0f : Mathf.Max(0f, GameData.instance.getParamFloat(forcedTypeName, paramname, m_nextLevel) - fValue);

        fValue *= preMultiplier;
        fAddendum *= preMultiplier;

        return fValue != 0 || (m_showNextLevel && fAddendum != 0f);
    }

    /// <summary>
    /// Reads like the other helpers but formats both numbers as times. strAddendum is empty when
    /// there is no gain and starts with + otherwise.
    /// </summary>
    bool getSemiRoundedFloatTimeValuesFromSheet(string paramname, out string strValue, out string strAddendum, string forcedTypeName = null)
    {
        if (string.IsNullOrEmpty(forcedTypeName))
        {
            forcedTypeName = m_baseTypeName;
        }

        float fValue = GameData.instance.getParamFloat(forcedTypeName, paramname, m_actualLevel);
        float fAddendum = !m_showNextLevel ? 0 : Mathf.Max(0f, GameData.instance.getParamFloat(forcedTypeName, paramname, m_nextLevel) - fValue);

        strValue = HumanReadableTimer.formatTimeSplitSeconds(fValue);
        strAddendum = fAddendum == 0 ? string.Empty : ("+" + HumanReadableTimer.formatTimeSplitSeconds(fAddendum));

        return fValue != 0 || (m_showNextLevel && fAddendum != 0);
    }

    void addPaddingIfNeeded( bool forceHere = false )
    {
        if (m_requirePadding || forceHere)
        {
            m_requirePadding = false;
        }
    }

    /// <summary>
    /// Uses the levels stored by create: the upgrade modes name the next level and the other modes
    /// the current one. Modes not listed here leave the text unchanged.
    /// </summary>
    public void setTitleAndLevelText(BuildingUpgradeDialog.Mode upgradeMode)
    {
        // A null display name is logged and replaced by ?, so the format calls still get a name.
        string name_id = CWUtil.getDisplayName(m_baseTypeName);
        if (name_id == null)
        {
            PSLog.Log(PSLog.FileFlag.ErrorLog, PSLog.Level.Error, "UnitInfoDialog.setTitleAndLevelText returned null displayName. m_baseTypeName is " + (m_baseTypeName ?? "null"));
            name_id = "?";
        }

        if (m_levelText)
        {
            switch ( upgradeMode )
            {
            case BuildingUpgradeDialog.Mode.HQUpgraded:
                // Each term takes the name as {0} and the level as {1}.
                m_levelText.text = String.Format(LocalizationManager.GetTermTranslation(m_upgradeLevelTerm), name_id, m_actualLevel);
                break;

            case BuildingUpgradeDialog.Mode.UnitUpgrade:
            case BuildingUpgradeDialog.Mode.UnitUpgradeAndBackButton:
                m_levelText.text = String.Format(LocalizationManager.GetTermTranslation(m_upgradeLevelTerm), name_id, m_nextLevel);
                break;

            case BuildingUpgradeDialog.Mode.UnitInfo:
            case BuildingUpgradeDialog.Mode.UnitInfoAndUpgradeButton:
                m_levelText.text = String.Format(LocalizationManager.GetTermTranslation(m_infoLevelTerm), name_id, m_actualLevel);
                break;
            }

            CWUtil.changeCaseIfNeeded( m_levelText );
        }

        if (m_titleText)
        {
            switch ( upgradeMode )
            {
            case BuildingUpgradeDialog.Mode.HQUpgraded:
                m_titleText.text = String.Format(LocalizationManager.GetTermTranslation(m_upgradeFinishedTitleTerm), name_id, m_actualLevel);
                break;

            case BuildingUpgradeDialog.Mode.UnitUpgrade:
            case BuildingUpgradeDialog.Mode.UnitUpgradeAndBackButton:
                m_titleText.text = String.Format(LocalizationManager.GetTermTranslation(m_upgradeTitleTerm), name_id, m_nextLevel);
                break;

            case BuildingUpgradeDialog.Mode.UnitInfo:
            case BuildingUpgradeDialog.Mode.UnitInfoAndUpgradeButton:
                m_titleText.text = String.Format(LocalizationManager.GetTermTranslation(m_infoTitleTerm), name_id, m_actualLevel);
                break;
            }

            CWUtil.changeCaseIfNeeded( m_titleText );
        }
    }
}
