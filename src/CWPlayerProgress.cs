using System.IO;
using UnityEngine;

/// <summary>
/// The player's progress: the achievements kept in the profile, medals and the rank they and the
/// XP level give (a change of rank shows the rank up screen and goes to the leaderboards).
/// </summary>
public partial class CWPlayer
{
    #region achievements

    /// <summary>
    /// The achievements start anew from their settings and take the progress the profile holds.
    /// </summary>
    private void loadAchievementProgress(MyPlayerProfileTable table)
    {
        AchievementController controller = PrefabSingleton<AchievementController>.instance;
        controller.postLoadFromSheet();
        if (table.achiev != null && table.achiev.Length > 0)
        {
            controller.ReadAchievementProgress(new MemoryStream(table.achiev.ToArray()));
        }
    }

    private void writeAchievementProgress(MyPlayerProfileTable table)
    {
        if (AchievementController.isCreated() && PrefabSingleton<AchievementController>.instance.m_Achievements[0] != null)
        {
            table.achiev = PrefabSingleton<AchievementController>.instance.WriteAchievementProgress();
        }
    }

    #endregion

    #region medals and ranks

    /// <summary>
    /// Medals won (or lost, negative) in a battle or a raid; they never drop below zero.
    /// </summary>
    public void addMedals(int medals)
    {
        if (m_playerProfile == null || medals == 0)
        {
            return;
        }
        m_playerProfile.medals = Mathf.Max(0, m_playerProfile.medals + medals);
        updateRank();
        uploadMedals();
        Singleton<GameController>.instance.SavePlayerData(GameController.SaveFlags.Profile, System.Reflection.MethodBase.GetCurrentMethod().Name);
    }

    private void uploadMedals()
    {
        if (CWPlayFab.isCreated())
        {
            Singleton<CWPlayFab>.instance.UploadMedals();
        }
    }

    /// <summary>
    /// The highest rank whose medals and XP level the player has.
    /// </summary>
    public static int getRank(int medals, int xpLevel)
    {
        GameData.RankingInfo[] ranks = Singleton<GameData>.instance.m_Rankings;
        int rank = 0;
        for (int i = 1; i < ranks.Length; i++)
        {
            if (medals >= ranks[i].Medals && xpLevel >= ranks[i].PlayerLevel)
            {
                rank = i;
            }
        }
        return rank;
    }

    /// <summary>
    /// Moves the player to the rank medals and XP level give. A rank never held before is a first
    /// promotion, whose reward the rank up screen pays.
    /// </summary>
    private void updateRank()
    {
        if (m_playerProfile == null || !GameData.isCreated())
        {
            return;
        }
        int previous = m_playerProfile.currentRank;
        int rank = getRank(m_playerProfile.medals, m_xpLevel);
        if (rank == previous)
        {
            return;
        }
        bool firstPromotion = rank > m_playerProfile.highestRank;
        m_playerProfile.currentRank = (byte)rank;
        if (firstPromotion)
        {
            m_playerProfile.highestRank = (byte)rank;
        }
        PrefabSingleton<AchievementController>.instance.GetAchievement(eAchievements.ChainOfCommand).SetProgress(rank);
        if (GUIController.instance != null)
        {
            GUIController.instance.showScreen(ScreenType.rankUp, screen => ((RankUpScreen)screen).create(rank, previous, firstPromotion));
        }
        uploadMedals();
        Singleton<GameController>.instance.SavePlayerData(GameController.SaveFlags.Profile, System.Reflection.MethodBase.GetCurrentMethod().Name);
    }

    #endregion
}
