/*
 * Fills one row of an alliance member list from a member record and that member's profile table,
 * and decides which admin controls the local player sees on it. setAllianceMember has to run
 * before setProfileTable, because setProfileTable reads the stored member's Role and awsid.
 * setProfileTable also computes m_hasAdminFunctions, which later gates onRowClick. Buttons in the
 * row's popup pass their name to onButtonClicked, which sends it as an
 * "AllianceElementButtonClicked" message with this row as sender.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// Attached on the Members lists element
/// </summary>
public class AlliancesMemberElement : MonoBehaviour
{
    [SerializeField]
    private EnabledDisabledGraphic[] m_myselfOrNotGraphics;

    [SerializeField]
    private Image m_raceImage;

    [SerializeField]
    private Text m_xpLevelText;

    [SerializeField]
    public Text m_nameText;

    [SerializeField]
    private Text m_roleText;

    [SerializeField]
    public Image m_rankImage;

    [SerializeField]
    private Text m_medalsAmountText;
    [SerializeField]
    private Text m_prestigePointsAmountText;

    [SerializeField]
    private GameObject m_infoButtonHolder;
    [SerializeField]
    private Button m_promoteButton;
    [SerializeField]
    private Button m_demoteButton;
    [SerializeField]
    private Button m_banishButton;
    [SerializeField]
    private Button m_visitButton;
    [SerializeField]
    private ResourcePopupController m_popup;

    public AllianceData.AllianceMember m_allianceMember;
    public PlayerProfileTable m_playerProfileTable;
    public int m_rank;
    public int m_medals;
    private bool m_hasAdminFunctions;

    //Called from eventtrigger:
    public void setAllianceMember(AllianceData.AllianceMember allianceMember)
    {
        // A null member is ignored, so any member stored earlier stays in place.
        if (allianceMember == null)
            return;

        m_allianceMember = allianceMember;
    }

    public void setProfileTable(PlayerProfileTable playerProfileTable, bool showPrestigePointsForOnlyMatchingWeeklyId)
    {
        m_playerProfileTable = playerProfileTable;

        // A null table returns before any widget is touched, so the row keeps whatever it showed
        // before.
        if (m_playerProfileTable == null)
        {
            return;
        }

        // Each non-null graphic switches to its "myself" look only when the profile's player id
        // equals the local player id.
        foreach (EnabledDisabledGraphic m_myselfOrNotGraphic in m_myselfOrNotGraphics)
        {
            if (m_myselfOrNotGraphic != null)
                m_myselfOrNotGraphic.changeGraphic(m_playerProfileTable.playerid == CWPlayer.m_playerid);
        }

        // Rank and medals are stored in public fields as well as shown, so other code can read
        // them from the row.
        m_rank     = m_playerProfileTable == null ? 0 : m_playerProfileTable.currentRank;
        int xpLevel = m_playerProfileTable == null ? 0 : Singleton<GameData>.instance.getXpLevel(m_playerProfileTable.xp);

        //Texts

        Singleton<GameData>.instance.setSpriteIfDifferent(m_raceImage, "racelogo_" + CWUtil.getRaceName(m_playerProfileTable == null ? 0 : m_playerProfileTable.race).ToLower(), -1, eSpriteSize.Small);
        if (m_xpLevelText)
            m_xpLevelText.text = xpLevel.ToString();
        if (m_nameText)
            m_nameText.text = m_playerProfileTable == null ? string.Empty : m_playerProfileTable.name;

        // The role enum's name is used as the localization key for the role label.
        CWUtil.localizeWithPostfix(m_roleText, m_allianceMember.Role.ToString());
        CWUtil.changeCaseIfNeeded(m_roleText);

        if (m_rankImage)
            m_rankImage.sprite = CWUtil.getPlayerRankSprite(m_playerProfileTable == null ? (byte)0 : m_playerProfileTable.race, (byte)m_rank, eSpriteSize.Small);

        m_medals = m_playerProfileTable.medals;

        if (m_medalsAmountText)
            m_medalsAmountText.text = m_playerProfileTable == null ? string.Empty : m_medals.ToString();

        if(m_prestigePointsAmountText)
        {
            if (showPrestigePointsForOnlyMatchingWeeklyId)
            {
                bool showPrestige = true;
                int thePrestige = m_playerProfileTable.prest;
                int myPrestigeId = PrefabSingleton<CWPlayer>.instance.GetCalendarEventIdAlliance(false);
                bool noActiveAllianceWar = PrefabSingleton<CWPlayer>.instance.GetCalendarEventIdAlliance(true) == 0;

                // If I have not yet reported any prestige (or the event is over)
                if (PrefabSingleton<CWPlayer>.instance.m_playerProfile.prestid == 0)
                {
                    // Show it when no alliance war is active, or when the member's event id is the previous one
                    showPrestige = noActiveAllianceWar || m_playerProfileTable.prestid == myPrestigeId - 1;
                }
                // If the member has participated in an older war (that I have not taken part of), show zero
                else if (PrefabSingleton<CWPlayer>.instance.m_playerProfile.prestid > m_playerProfileTable.prestid)
                {
                    showPrestige = true;
                    thePrestige = 0;
                }
                // Otherwise, show it only if we have participated in the same weekly event
                else
                {
                    showPrestige = PrefabSingleton<CWPlayer>.instance.m_playerProfile.prestid == m_playerProfileTable.prestid;
                }

                m_prestigePointsAmountText.text = showPrestige ? thePrestige.ToString() : "N/A";
            }
            else
            {
                // Without weekly matching, the member's raw prestige is shown.
                m_prestigePointsAmountText.text = m_playerProfileTable.prest.ToString();
            }
        }
        AllianceData alliance = Alliance.GetAlliance(AlliancesDialog.m_allianceID);
        // Admin functions need a known local role, at least the Officer right in this alliance,
        // and a member role strictly below the local player's role. An officer therefore cannot
        // act on equals or superiors.
        m_hasAdminFunctions = AlliancesDialog.m_playerRole.HasValue && Alliance.checkRight(alliance, CWPlayer.m_playerid, AllianceData.Role.Officer) && m_allianceMember.Role < AlliancesDialog.m_playerRole.Value;

        //Buttons
        if (m_promoteButton)
            m_promoteButton.gameObject.SetActive(m_hasAdminFunctions && Alliance.checkRight(alliance, CWPlayer.m_playerid, AllianceData.Role.CoLeader) && m_allianceMember.Role < AllianceData.Role.Official_Leader);
        // Promote (above) also needs the CoLeader right and a member role below Official_Leader.
        // Demote needs CoLeader and a member role above Member, so the lowest role cannot be
        // demoted.
        if (m_demoteButton)
            m_demoteButton.gameObject.SetActive(m_hasAdminFunctions && Alliance.checkRight(alliance, CWPlayer.m_playerid, AllianceData.Role.CoLeader) && m_allianceMember.Role > AllianceData.Role.Member);
        if (m_banishButton)
            m_banishButton.gameObject.SetActive(m_hasAdminFunctions);
        // The info holder is hidden on the player's own row even with admin rights. Visit is shown
        // on every other row regardless of rights.
        if (m_infoButtonHolder)
            m_infoButtonHolder.SetActive(m_hasAdminFunctions && m_allianceMember.awsid != CWPlayer.m_playerid);
        if (m_visitButton)
            m_visitButton.gameObject.SetActive(m_allianceMember.awsid != CWPlayer.m_playerid);
    }

    //Called from EventTrigger
    public void onRowClick()
    {
        // Rows without admin functions ignore clicks, so their popup never opens.
        if (!m_hasAdminFunctions)
            return;

        // A second click closes every popup through the screen popup controller, not only this
        // row's popup.
        if (m_popup.isOpen())
            BasicSingleton<ScreenGuiPopupController>.instance.hideAllPopups();
        else
        {
            m_popup.showPopup();
        }
    }

    /// <summary>
    /// Called from popup-buttons
    /// </summary>
    /// <param name="buttonName"></param>
    public void onButtonClicked(string buttonName)
    {
        // The button name travels as the message data; listeners get the row, and through it the
        // member, from sender.
        MessageDispatcher.sendMessage(new Message
        {
            type = "AllianceElementButtonClicked",
            sender = this,
            data = buttonName
        });
    }

}
