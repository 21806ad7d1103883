/*
 * Drives one row of an achievement list. UpdateElement pulls the achievement's record from the
 * AchievementController singleton, picks which level to show, and fills the title, description,
 * reward, progress bar, glow, level icons and show/hide groups from it. OnClaimRewards pays out
 * the pending reward as Quanta, saves the profile and reruns UpdateElement. The record is cached
 * in m_achievementData only by UpdateElement, so UpdateElement must run before OnClaimRewards or
 * compare can use it. compare puts rows with a claimable reward first, then orders by configured
 * display order.
 */
using UnityEngine;
using UnityEngine.UI;

public class AchievementElement : MonoBehaviour
{
    public eAchievements m_Achievement;
    public Text m_Title;
    public Text m_Desc;
    public Text m_RewardAmount;
    public Text m_RewardAmount2;
    public Text m_ProgressValue;
    public Slider m_Progress;
    public Button m_ClaimReward;

    /// <summary>
    /// UpdateElement enables icon i-1 for each level i up to the current level, so this needs at
    /// least three entries.
    /// </summary>
    public Image[] m_Levels;

    public Image m_sliderGlow;
    /// <summary>
    /// Progress fraction at which the glow alpha starts rising from 0. With 0.05 here and 0.15
    /// below, a bar 0.10 full gets alpha 0.5, and anything at or above 0.15 gets full alpha.
    /// </summary>
    [Range(0, 1)]
    public float m_sliderGlowMinAlphaAtValue = 0.05f;
    [Range(0, 1)]
    public float m_sliderGlowMaxAlphaAtValue = 0.15f;

    [Tooltip("UNUSED")]
    public Material NormalMat;

    [Tooltip("UNUSED")]
    public Material GreyscaleMat;

    public GameObject[] m_HideOnAchievementCompleted;
    public GameObject[] m_ShowOnAchievementCompleted;
    public GameObject[] m_HideOnRewardClaimable;
    public GameObject[] m_ShowOnRewardClaimable;
    public EnabledDisabledGraphic[] m_changeGraphicOnCompleted;

    AchievementData m_achievementData;


    /// <summary>
    /// Every entry must be non-null, because each one is dereferenced.
    /// </summary>
    protected void SetArrayActive( GameObject[] goa, bool show )
    {
        foreach( GameObject item in goa )
        {
            item.SetActive( show );
        }
    }

    public void UpdateElement()
    {
        m_achievementData = PrefabSingleton<AchievementController>.instance.GetAchievement( m_Achievement );

        m_Title.text = I2.Loc.LocalizationManager.GetTermTranslation( string.Format( "Achievements/{0}/Title", m_Achievement.ToString() ) );

        int currentLevel = m_achievementData.GetCurrentLevel();

        // Scans levels from the top down and stops at the first collected one, leaving the lowest
        // index whose level and all levels above it are uncollected. Example: states [COLLECTED,
        // pending, pending] give 1; if level 2 is collected, the loop breaks at once and 0
        // remains.
        int firstNotFinishedLevel = 0;
        for( int i = 2; i >= 0; i-- )
        {
            if( m_achievementData.m_RewardState[i] == AchievementDataBase.eRewardState.COLLECTED )
                break;

            firstNotFinishedLevel = i;
        }

        // currentLevel reaches 3 once every level is done, so it is clamped to the last settings
        // entry.
        AchievementLevel data = m_achievementData.m_Settings.Levels[Mathf.Min( currentLevel, 2 )];

        bool rewardAvailable = m_achievementData.HasRewardAvailable();
        // A claimable reward for a level below the current one takes over the row: that level's
        // settings are shown, and the progress bar and text are hidden.
        if( firstNotFinishedLevel != currentLevel && rewardAvailable )
        {
            data = m_achievementData.m_Settings.Levels[firstNotFinishedLevel];
            m_ProgressValue.gameObject.SetActive( false );
            m_Progress.gameObject.SetActive( false );
        }
        else
        {
            m_ProgressValue.gameObject.SetActive( true );
            m_Progress.gameObject.SetActive( true );
        }

        bool finished = currentLevel >= 3;

        m_RewardAmount.text = data.Reward.ToString();
        m_Progress.minValue = 0;

        // These two achievements display as a single step, 0/1 or 1/1, instead of their goal
        // counts.
        if( m_Achievement == eAchievements.BlazeOfGlory || m_Achievement == eAchievements.WarHammer )
        {
            m_Progress.maxValue = 1;
            m_Progress.value = ( ( finished || rewardAvailable ) ? 1 : 0 );
            m_ProgressValue.text = string.Format( "{0}/{1}", ( (finished || rewardAvailable) ? 1 : 0 ), 1 );
        }
        else
        {
            m_Progress.maxValue = data.Goal;
            m_Progress.value = m_achievementData.GetProgress();
            m_ProgressValue.text = string.Format( "{0}/{1}", m_achievementData.GetProgress(), data.Goal );
        }

        Color c = m_sliderGlow.color;
        c.a = Mathf.Clamp01( Mathf.InverseLerp( m_sliderGlowMinAlphaAtValue, m_sliderGlowMaxAlphaAtValue, m_Progress.normalizedValue ) );
        m_sliderGlow.color = c;

        // The localized description is a format string; its arguments depend on which achievement
        // this is.
        string descriptionTerm = string.Format( "Achievements/{0}/Description", m_Achievement.ToString() );
        if( m_Achievement == eAchievements.ChainOfCommand )
        {
            m_Desc.text = string.Format( I2.Loc.LocalizationManager.GetTermTranslation( descriptionTerm ), CWUtil.getRankingName( data.DescriptionValue ) );
        }
        else if( m_Achievement == eAchievements.UnfairAdvantage )
        {
            // The second argument is the display name of the key built from the first character of
            // the player's race name plus "_Hero".
            m_Desc.text = string.Format( I2.Loc.LocalizationManager.GetTermTranslation( descriptionTerm ), data.DescriptionValue, CWUtil.getDisplayName(CWUtil.getRaceName(PrefabSingleton<CWPlayer>.instance.m_playerProfile.race)[0] + "_Hero") );
        }
        else
        {
            m_Desc.text = string.Format( I2.Loc.LocalizationManager.GetTermTranslation( descriptionTerm ), data.DescriptionValue );
        }

        // Unity's implicit bool check skips the secondary reward label when it is not assigned.
        if( rewardAvailable && m_RewardAmount2 )
        {
            m_RewardAmount2.text = m_achievementData.GetRewardQuantaValue().ToString();
        }

        // turn on/off based on:
        // - claimed state
        // - unclaimed state
        SetArrayActive( m_HideOnRewardClaimable,  ( !finished && !rewardAvailable ) );
        SetArrayActive( m_ShowOnRewardClaimable,  (  rewardAvailable ) );
        SetArrayActive( m_HideOnAchievementCompleted, ( !finished && !rewardAvailable ) );
        SetArrayActive( m_ShowOnAchievementCompleted, ( finished && !rewardAvailable ) );

        foreach(var eag in m_changeGraphicOnCompleted)
        {
            // Null entries are skipped.
            if (eag != null)
                eag.changeGraphic(!finished);
        }

        for ( int i = 1; i <= 3; i++ )
        {
            if ( i <= currentLevel )
                m_Levels[i - 1].enabled = true;
            else
                m_Levels[i - 1].enabled = false;
        }
    }

    public void OnClaimRewards()
    {
        // The amount is captured before RewardsTaken, and that one value feeds the resource grant,
        // both collect effects and the stats, so all of them agree.
        int rewardAmount = m_achievementData.GetRewardQuantaValue();
        m_achievementData.RewardsTaken();
        PrefabSingleton<CWPlayer>.instance.AddResource( new TransactionParams() { quantaAmount = rewardAmount }, CWPlayer.Resource_Origination.Unknown );
        CollectResourceSpawner.spawnCollectResource( eResourceType.Quanta, gameObject, rewardAmount, true, true );
        
        FlyerCargoAmountDisplay.create( transform, eResourceType.Quanta, rewardAmount, true, true );

        Singleton<GameStats>.instance.QuantaRewardFromAchievements( rewardAmount );
        // Saves the profile right after granting, tagging the save with this method's name.
        Singleton<GameController>.instance.SavePlayerData( GameController.SaveFlags.Profile, System.Reflection.MethodBase.GetCurrentMethod().Name );
        
        // Redraws this row from the updated record before notifying the other screens.
        UpdateElement();

        // Both screens are optional; each is refreshed only if its instance exists.
        if( (bool)HomebaseScreenController.instance)
        {
            HomebaseScreenController.instance.requestAchievementsNotificationUpdate();
        }
        
        if( (bool)ResourceHUDScreenController.instance )
        {
            ResourceHUDScreenController.instance.setRefresh( false, true );
        }
    }

    public static int compare( AchievementElement ae1, AchievementElement ae2 )
    {
        // Missing rows, or rows whose UpdateElement has not run yet, compare as equal.
        if ( ae1 == null || ae2 == null || ae1.m_achievementData == null || ae2.m_achievementData == null )
            return 0;

        bool firstRewardAvailable = false;
        bool secondRewardAvailable = false;
        firstRewardAvailable = ae1.m_achievementData.HasRewardAvailable();
        secondRewardAvailable = ae2.m_achievementData.HasRewardAvailable();

        if( firstRewardAvailable && !secondRewardAvailable )
        {
            return -1;
        }
        else if( !firstRewardAvailable && secondRewardAvailable )
        {
            return 1;
        }

        // Otherwise rows sort by ascending DisplayOrder: settings of 2 and 5 give -3, so the first
        // row comes first. The signature fits Comparison<AchievementElement>.
        return ae1.m_achievementData.m_Settings.DisplayOrder - ae2.m_achievementData.m_Settings.DisplayOrder;
    }
}
