using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using DarkTonic.MasterAudio;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// General helpers: names of prefabs, races and ranks, localized texts, sounds and animator triggers.
/// The Text helpers are extensions, so they are called either way.
/// </summary>
public static class CWUtil
{
    #region prefab names

    /// <summary>
    /// A prefab or object name without its level suffix and without "(Clone)":
    /// "T_Marine_3(Clone)" gives "T_Marine".
    /// </summary>
    public static string getPrefabBaseClassName(string name)
    {
        string n = stripClone(name);
        int level;
        int cut = levelSuffixStart(n, out level);
        return cut >= 0 ? n.Substring(0, cut) : n;
    }

    /// <summary>
    /// The level a prefab or object name ends with ("T_Marine_3" gives 3); 0 when it has none.
    /// </summary>
    public static int getPrefabLevel(string name)
    {
        int level;
        return levelSuffixStart(stripClone(name), out level) >= 0 ? level : 0;
    }

    static string stripClone(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return string.Empty;
        }
        int clone = name.IndexOf("(Clone)", StringComparison.Ordinal);
        return (clone >= 0 ? name.Substring(0, clone) : name).Trim();
    }

    static int levelSuffixStart(string name, out int level)
    {
        level = 0;
        int underscore = name.LastIndexOf('_');
        if (underscore <= 0 || underscore == name.Length - 1)
        {
            return -1;
        }
        for (int i = underscore + 1; i < name.Length; i++)
        {
            if (name[i] < '0' || name[i] > '9')
            {
                return -1;
            }
        }
        return int.TryParse(name.Substring(underscore + 1), NumberStyles.None, CultureInfo.InvariantCulture, out level) ? underscore : -1;
    }

    /// <summary>
    /// Localized name of a unit, building or other game object type.
    /// </summary>
    public static string getDisplayName(string typeName)
    {
        return translate("Game Objects/" + typeName + "/Display name");
    }

    #endregion

    #region races and ranks

    public static string getRaceName(int race)
    {
        return ((CWPlayer.eRaceType)race).ToString();
    }

    /// <summary>
    /// The race a type name belongs to, by its prefix: "T_..." is Terran, anything else Alterian.
    /// </summary>
    public static CWPlayer.eRaceType getRaceFromString(string typeName)
    {
        return typeName != null && typeName.StartsWith("T_", StringComparison.Ordinal) ? CWPlayer.eRaceType.Terran : CWPlayer.eRaceType.Alterian;
    }

    /// <summary>
    /// Localized name of a rank, "Rankings/&lt;race&gt;/&lt;rank&gt;"; without a race, the player's.
    /// </summary>
    public static string getRankingName(int rank, CWPlayer.eRaceType? race = null)
    {
        int r = race.HasValue ? (int)race.Value : playerRace();
        return translate("Rankings/" + getRaceName(r) + "/" + rank);
    }

    /// <summary>
    /// The rank badge sprite "rank_&lt;race&gt;_&lt;rank&gt;" in the given size.
    /// </summary>
    public static Sprite getPlayerRankSprite(byte race, byte rank, eSpriteSize size)
    {
        return Singleton<GameData>.instance.getSprite("rank_" + getRaceName(race).ToLowerInvariant() + "_" + rank, -1, size);
    }

    static int playerRace()
    {
        if (!CWPlayer.isCreated() || PrefabSingleton<CWPlayer>.instance.m_playerProfile == null)
        {
            return 0;
        }
        return PrefabSingleton<CWPlayer>.instance.m_playerProfile.race;
    }

    #endregion

    #region texts

    // Texts without a Localize component keep the text they first had as their term or format.
    static readonly ConditionalWeakTable<Text, string> s_sourceTexts = new ConditionalWeakTable<Text, string>();

    static string sourceOf(Text text)
    {
        Localize localize = text.GetComponent<Localize>();
        if (localize != null && !string.IsNullOrEmpty(localize.Term))
        {
            return localize.Term;
        }
        return s_sourceTexts.GetValue(text, t => t.text ?? string.Empty);
    }

    static string translate(string term)
    {
        return LocalizationManager.GetTermTranslation(term) ?? term;
    }

    static string format(string format, object[] args)
    {
        if (args == null || args.Length == 0)
        {
            return format;
        }
        try
        {
            return string.Format(format, args);
        }
        catch (FormatException)
        {
            Debug.LogWarning("Bad format text: " + format);
            return format;
        }
    }

    /// <summary>
    /// The text's translation, used as a format for args: a Localize term "Level {0}" with 5 shows "Level 5".
    /// </summary>
    public static void localizeTranslationFormat(this Text text, params object[] args)
    {
        if (text == null)
        {
            return;
        }
        text.text = format(translate(sourceOf(text)), args);
    }

    /// <summary>
    /// The text's term is a format for the term to show: "Game Objects/{0}/Title" with "T_Marine"
    /// shows the translation of "Game Objects/T_Marine/Title".
    /// </summary>
    public static void localizeTermFormat(this Text text, string param)
    {
        if (text == null)
        {
            return;
        }
        text.text = translate(format(sourceOf(text), new object[] { param }));
    }

    /// <summary>
    /// Shows the translation of the text's term with postfix appended, formatted with args.
    /// </summary>
    public static void localizeWithPostfix(this Text text, string postfix, params object[] args)
    {
        if (text == null)
        {
            return;
        }
        text.text = format(translate(sourceOf(text) + postfix), args);
    }

    /// <summary>
    /// Gives the text a new term and shows its translation formatted with args.
    /// </summary>
    public static void setTermAndFormat(this Text text, string term, params object[] args)
    {
        if (text == null)
        {
            return;
        }
        Localize localize = text.GetComponent<Localize>();
        if (localize != null)
        {
            localize.SetTerm(term);
        }
        else
        {
            s_sourceTexts.AddOrUpdate(text, term);
        }
        text.text = format(translate(term), args);
    }

    /// <summary>
    /// The UI fonts draw Latin capitals only; texts in a Cyrillic or Greek language are upper-cased
    /// so they look the same.
    /// </summary>
    public static void changeCaseIfNeeded(this Text text)
    {
        if (text == null || string.IsNullOrEmpty(text.text))
        {
            return;
        }
        string code = LocalizationManager.CurrentLanguageCode;
        if (string.IsNullOrEmpty(code))
        {
            return;
        }
        string lang = code.Split('-', '_')[0].ToLowerInvariant();
        if (Array.IndexOf(s_upperCaseLanguages, lang) < 0)
        {
            return;
        }
        CultureInfo culture;
        try
        {
            culture = CultureInfo.GetCultureInfo(lang);
        }
        catch (CultureNotFoundException)
        {
            culture = CultureInfo.InvariantCulture;
        }
        text.text = text.text.ToUpper(culture);
    }

    static readonly string[] s_upperCaseLanguages = { "ru", "uk", "be", "bg", "sr", "mk", "kk", "el" };

    public static string removeLineBreaks(this string s)
    {
        if (string.IsNullOrEmpty(s))
        {
            return s;
        }
        return s.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ');
    }

    #endregion

    #region sound, animation, device

    /// <summary>
    /// Plays a Master Audio sound group after delay seconds, following follow when given; null
    /// when the group does not exist.
    /// </summary>
    public static PlaySoundResult playSoundGroup(string groupName, float delay = 0f, Transform follow = null)
    {
        if (string.IsNullOrEmpty(groupName) || !MasterAudio.SoundGroupExists(groupName))
        {
            return null;
        }
        if (follow != null)
        {
            return MasterAudio.PlaySound3DFollowTransform(groupName, follow, 1f, null, delay);
        }
        return MasterAudio.PlaySound(groupName, 1f, null, delay);
    }

    /// <summary>
    /// Sets the triggers in set and resets those in reset, each only if the animator has a
    /// parameter of that name. True when at least one trigger of set was set.
    /// </summary>
    public static bool setResetAnimationTriggersIfExist(Animator animator, string[] set, string[] reset)
    {
        if (animator == null)
        {
            return false;
        }
        AnimatorControllerParameter[] parameters = animator.parameters;
        bool anySet = false;
        if (reset != null)
        {
            foreach (string trigger in reset)
            {
                if (hasParameter(parameters, trigger))
                {
                    animator.ResetTrigger(trigger);
                }
            }
        }
        if (set != null)
        {
            foreach (string trigger in set)
            {
                if (hasParameter(parameters, trigger))
                {
                    animator.SetTrigger(trigger);
                    anySet = true;
                }
            }
        }
        return anySet;
    }

    static bool hasParameter(AnimatorControllerParameter[] parameters, string name)
    {
        if (parameters == null || string.IsNullOrEmpty(name))
        {
            return false;
        }
        foreach (AnimatorControllerParameter p in parameters)
        {
            if (p.name == name)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// An id made once per install and kept in PlayerPrefs.
    /// </summary>
    public static string GetDeviceUniqueIdentifier()
    {
        const string key = "DeviceUniqueIdentifier";
        string id = PlayerPrefs.GetString(key, string.Empty);
        if (string.IsNullOrEmpty(id))
        {
            id = Guid.NewGuid().ToString("N");
            PlayerPrefs.SetString(key, id);
            PlayerPrefs.Save();
        }
        return id;
    }

    /// <summary>
    /// The game's store page.
    /// </summary>
    public static string getRateUrl()
    {
        return "market://details?id=" + Application.identifier;
    }

    #endregion
}
