/*
 * Tracks progress toward achievements that have several tiers, turns newly reached tiers into
 * collectable rewards, and saves that state as compact binary. AchievementController holds the
 * settings for each achievement from its prefab. Once postLoadFromSheet runs, it also holds one
 * AchievementData per settings slot, and both arrays are indexed by the eAchievements value. Game
 * code calls SetProgress or Increment, which find the reached tier from the Levels goals, mark new
 * tiers AVAILABLE, may show a message, report to Social and queue an unlock event, and then save
 * the profile. RewardsTaken moves claimable tiers to COLLECTED, and WriteAchievementProgress and
 * ReadAchievementProgress round-trip reward states and progress.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// One tier of an achievement: reaching Goal reaches the tier, Reward counts in
/// GetRewardQuantaValue while the tier is AVAILABLE, and a non-empty SocialID is reported through
/// Social when the tier is first announced.
/// </summary>
[System.Serializable]
public class AchievementLevel
{

    public int Goal;
    public int Reward;
    public string SocialID;

    public AchievementLevel(int goal, int reward, string achivementID)
    {
        Goal = goal;
        Reward = reward;
        SocialID = achivementID;
    }

    public virtual int DescriptionValue
    {
        get { return Goal; }
    }
}


[System.Serializable]
public class DefeatOpponentAchievementLevel : AchievementLevel
{

    public int OpponentLevel;

    public DefeatOpponentAchievementLevel(int goal, int opponentXpLevel, int reward, string achivementID) 
        : base(goal, reward, achivementID)
    {
        OpponentLevel = opponentXpLevel;
    }

    /// <summary>
    /// Shows the opponent level in place of the Goal, while Goal still drives all progress and tier
    /// checks.
    /// </summary>
    public override int DescriptionValue
    {
        get { return OpponentLevel; }
    }
}


/// <summary>
/// Levels is read up to index MAX_ACHIEVEMENT_LEVEL - 1, so it needs at least three entries with
/// rising goals; the last goal also caps progress.
/// </summary>
[System.Serializable]
public class AchievementSettings
{
    public eAchievements EAchievement;
    public AchievementLevel[] Levels;
    public int DisplayOrder = -1;

    public AchievementSettings(eAchievements enumVal, AchievementLevel[] levels, int displayOrder)
    {
        EAchievement = enumVal;
        Levels = levels;
        this.DisplayOrder = displayOrder;
    }
}


public abstract class AchievementDataBase
{
    public enum eRewardState : byte
    {
        NOT_REACHED = 0,
        AVAILABLE,
        COLLECTED
    }

    public eRewardState[] m_RewardState;

    protected AchievementDataBase()
    {
        // Holds one state per tier, and each starts as NOT_REACHED.
        m_RewardState = new eRewardState[AchievementController.MAX_ACHIEVEMENT_LEVEL];
    }
    
    public bool HasRewardAvailable()
    {
        for (int i = 0; i < AchievementController.MAX_ACHIEVEMENT_LEVEL; i++)
        {
            if (m_RewardState[i] == eRewardState.AVAILABLE) return true;
        }

        return false;
    }

    public void RewardsTaken()
    {
        for (int i = 0; i < AchievementController.MAX_ACHIEVEMENT_LEVEL; i++)
        {
            if (m_RewardState[i] == eRewardState.AVAILABLE)
            {
                m_RewardState[i] = eRewardState.COLLECTED;
            }
        }
    }

    public abstract float GetProgressPercentage();

    public abstract void Serialize(BinaryWriter bw);

    public abstract void Deserialize(BinaryReader br);
}


public class AchievementData : AchievementDataBase
{
    protected int m_Progress;

    public AchievementSettings m_Settings;

    public AchievementData(AchievementSettings settings)
    {
        m_Settings = settings;
        m_Progress = 0;
    }

    public int GetProgress()
    {
        return m_Progress;
    }

    /// <summary>
    /// Returns the fraction of the way from the previous tier's goal to the next one. With goals
    /// 10, 50, 100 and progress 30, the level is 1, so the result is (30 - 10) / (50 - 10) = 0.5.
    /// </summary>
    public override float GetProgressPercentage()
    {
        int curLevel = GetCurrentLevel();

        if (curLevel == AchievementController.MAX_ACHIEVEMENT_LEVEL)
        {
            return 1.0f;    
        }

        int minXp = 0;
        if (curLevel > 0)
        {
            minXp = m_Settings.Levels[curLevel - 1].Goal;
        }

        return (float)(m_Progress - minXp) / (float)(m_Settings.Levels[curLevel].Goal - minXp);
    }

    /// <summary>
    /// Writes three state bytes and then a 32-bit progress value, which is seven bytes per
    /// achievement; Deserialize must read the same layout in the same order.
    /// </summary>
    public override void Serialize(BinaryWriter bw)
    {
        for (int i = 0; i < AchievementController.MAX_ACHIEVEMENT_LEVEL; i++)
        {
            bw.Write((byte)m_RewardState[i]);
        }
        bw.Write(m_Progress);
    }

    public override void Deserialize(BinaryReader br)
    {
        for (int i = 0; i < AchievementController.MAX_ACHIEVEMENT_LEVEL; i++)
        {
            m_RewardState[i] = (eRewardState)br.ReadByte();
        }
        m_Progress = br.ReadInt32();
    }

    /// <summary>
    /// Counts reached tiers, from 0 to MAX_ACHIEVEMENT_LEVEL, by scanning down from the highest
    /// goal and stopping at the first one met. With goals 10, 50, 100 and progress 60, index 2
    /// fails and index 1 passes, which gives 2.
    /// </summary>
    public int GetCurrentLevel()
    {
        int curLevel = 0;
        for (int i = AchievementController.MAX_ACHIEVEMENT_LEVEL - 1; i >= 0; i--)
        {
            if (m_Progress >= m_Settings.Levels[i].Goal)
            {
                curLevel = i + 1;
                break;
            }
        }
        return curLevel;
    }

    public void SetProgress(int value)
    {
        // Outside normal play mode or during the tutorial, the call returns before it logs,
        // changes anything or saves.
        if (Singleton<GameController>.instance.m_playMode != GameCommandProcessor.Mode.Normal)
            return;
        
        if (Singleton<StoryController>.instance.isInTutorialMode())
            return;

        PSLog.Game.N("SetProgress callstack " + System.Environment.StackTrace);

        int startIndex = GetCurrentLevel() - 1;

        // Progress never drops and never passes the final goal: with a last goal of 100, a value
        // of 250 stores 100.
        m_Progress = Mathf.Max(m_Progress, Mathf.Min(m_Settings.Levels[AchievementController.MAX_ACHIEVEMENT_LEVEL - 1].Goal, value));

        int endIndex = GetCurrentLevel() - 1;

        // With goals 10, 50, 100 and progress rising from 5 to 60, startIndex is -1 and endIndex
        // is 1, so tiers 0 and 1 are visited.
        for (int i = startIndex + 1; i <= endIndex; i++)
        {
            //Level Up
            if (m_RewardState[i] != eRewardState.COLLECTED)
            {
                // Only the highest newly reached tier is announced and reported, and only if it
                // was never reached before, so a jump across several tiers shows one message.
                if (m_RewardState[i] == eRewardState.NOT_REACHED && i == endIndex)
                {
                    SystemMessages.showMessageAt(
                        "Achievements/_Common/Achievement x reached level y", SystemMessages.Location.NonBattle_HomeBaseOrMap,
                        null,
                        I2.Loc.LocalizationManager.GetTermTranslation
                        (string.Format("Achievements/{0}/Title", m_Settings.EAchievement)),
                        endIndex + 1);

                    AchievementLevel lvl = m_Settings.Levels[i];
					if (!string.IsNullOrEmpty(lvl.SocialID))
					{
						// Progress already meets this goal here, so the reported value is at least
						// 100; progress 60 against goal 50 reports 120.
						double percent = 100.0 * m_Progress / lvl.Goal;

						string achID = lvl.SocialID;
						TrackingManager.instance.AchievementCompleted(new TrackingManager.AchievementParams
						{
							Achievement_name = m_Settings.EAchievement.ToString() + "_" + (endIndex + 1).ToString(),
							Achievement_reward = lvl.Reward,
						});
						if (UnityEngine.Social.localUser.authenticated)
							Social.ReportProgress(achID, percent,
								(bool achSuccess) =>
								{
									if (achSuccess)
									{
										PSLog.Log(PSLog.FileFlag.Game, PSLog.Level.Normal, "Achievement unlocked: " + achID);
									}
									else
									{
										PSLog.Log(PSLog.FileFlag.Game, PSLog.Level.Error, "Unlocking Achievement failed: " + achID);
									}
								});
					}
				}
                // Every newly reached tier that isn't collected becomes claimable and records this
                // achievement as the controller's last achieved one.
                m_RewardState[i] = eRewardState.AVAILABLE;

                PrefabSingleton<AchievementController>.instance.m_lastAchieved = m_Settings.EAchievement;
            }
        }

        if (PrefabSingleton<AchievementController>.instance.m_lastAchieved != eAchievements.LAST)
        {
            Dictionary<string, string> nvc = new Dictionary<string, string>();
            nvc["lastAchieved"] = PrefabSingleton<AchievementController>.instance.m_lastAchieved.ToString();
            PrefabSingleton<CWPlayer>.instance.addPostponedEffectEvent(CWPlayer.PostponedEffectType.AchievementUnlocked, nvc);
        }

        if (HomebaseScreenController.instance != null)
        {
            HomebaseScreenController.instance.requestAchievementsNotificationUpdate();
        }
        // The profile is saved on every call that passes the mode checks, even when no tier
        // changed.
        Singleton<GameController>.instance.SavePlayerData(GameController.SaveFlags.Profile, System.Reflection.MethodBase.GetCurrentMethod().Name, false, null);
    }

    /// <summary>
    /// Adds up the rewards of tiers waiting to be collected; with tiers 0 and 1 AVAILABLE at
    /// rewards 5 and 10, it returns 15.
    /// </summary>
    public int GetRewardQuantaValue()
    {
        int value = 0;
        for (int i = 0; i < AchievementController.MAX_ACHIEVEMENT_LEVEL; i++)
        {
            if (m_RewardState[i] == eRewardState.AVAILABLE)
            {
                value += m_Settings.Levels[i].Reward;
            }
        }
        return value;
    }

	/// <summary>
	/// Goes through SetProgress, so the same mode checks, cap and tier handling apply.
	/// </summary>
	public void Increment(int incrementBy = 1)
	{
		SetProgress(m_Progress + incrementBy);
	}
}

/// <summary>
/// m_Achievements entries stay null until postLoadFromSheet builds them, so GetAchievement and the
/// save methods must run after it.
/// </summary>
[Prefab("managers/CWAchievementController", true, "Controllers")]
[System.Serializable]
public class AchievementController : PrefabSingleton<AchievementController>
{
    public const int MAX_ACHIEVEMENT_LEVEL = 3;

    //Gets defined at runtime, once the settings are defined;
    [System.NonSerialized]
    public AchievementData[] m_Achievements;
    //Gets defined in prefab
    public AchievementSettings[] m_Settings;

    //Not to be saved. 
    public eAchievements m_lastAchieved = eAchievements.LAST;

    public AchievementController()
    {
        m_Achievements = new AchievementData[22];
        m_Settings = new AchievementSettings[22];
    }


    /// <summary>
    /// Writes the count as a 32-bit int and then each achievement in index order. The writer isn't
    /// closed, and the returned stream sits at its end, so it must be rewound before it is read.
    /// </summary>
    public MemoryStream WriteAchievementProgress()
    {
        MemoryStream ms = new MemoryStream();
        BinaryWriter bw = new BinaryWriter(ms);

        bw.Write(m_Achievements.Length);

        for (int i = 0; i < m_Achievements.Length; i++)
        {
            m_Achievements[i].Serialize(bw);
        }

        return ms;
    }

    /// <summary>
    /// Any exception is logged and swallowed, and the entries read before it keep their loaded
    /// values.
    /// </summary>
    public void ReadAchievementProgress(MemoryStream ms)
    {
        try
        {
            BinaryReader br = new BinaryReader(ms);
            int aNumber = br.ReadInt32();

            for (int i = 0; i < aNumber; i++)
            {
                m_Achievements[i].Deserialize(br);
            }
        }
        catch (System.Exception e)
        {
            PSLog.Game.X(e);
        }

    }

    public AchievementSettings GetSetting(eAchievements ach)
    {
        return m_Settings[(int) ach];
    }

	/// <summary>
	/// Builds fresh entries with zero progress, so calling it again discards loaded progress.
	/// </summary>
	public void postLoadFromSheet()
	{
		for (int i = 0; i < 22; i++)
		{
			m_Achievements[i] = new AchievementData(m_Settings[i]);
		}
	}

    public AchievementData GetAchievement(eAchievements eAchievements)
    {
        return m_Achievements[(int) eAchievements];
    }
}
