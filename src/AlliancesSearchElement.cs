/*
 * Fills one alliance search-result row from an AllianceData and keeps its allid. updateButtons and
 * updatePrestige use that id to look the alliance up again later. Prestige comes either from the
 * weekly field at once or from an asynchronous getPrestige callback. The join button's label
 * depends on the alliance's join type and the CanJoin result. Its saturation depends on CanJoin
 * and on whether the local player already has an alliance. Popup buttons report through the same
 * "AllianceElementButtonClicked" message used by member rows.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Attached on the allaince search results list element
/// </summary>
public class AlliancesSearchElement : MonoBehaviour
{
    /// <summary>
    /// The rank objects below show the top-three badges or the generic badge.
    /// </summary>
    [Header("Weekly")]

    [SerializeField]
    private GameObject m_rank1Object;
    [SerializeField]
    private GameObject m_rank2Object;
    [SerializeField]
    private GameObject m_rank3Object;
    [SerializeField]
    private GameObject m_rankOtherObject;

    [Header("Search element")]
    [SerializeField]
    private EnabledDisabledGraphic[] m_memberOrNotGraphics;

    [SerializeField]
    private Text m_leaderboardRankText;

    [SerializeField]
    private AllianceLogo m_allianceLogo;

    [SerializeField]
    private Text m_allianceNameText;

    [SerializeField]
    private Text m_typeText;

    [SerializeField]
    private Image m_raceLogo;

    [SerializeField]
    private Text m_membersAmountText;

    [SerializeField]
    private Text m_prestigePointAmountText;
    [SerializeField]
    private ResourcePopupController m_popup;

    [SerializeField]
    private Text m_joinButtonText;

    [SerializeField]
    private bool m_weeklyPrestigeMode = false;


    /// <summary>
    /// Set by create. Later updates look the alliance up by this id and do nothing when the lookup
    /// yields null.
    /// </summary>
    public uint m_allianceId;

    void OnEnable()
    {
    }

    //called from SearchResultManager
    public void create(AllianceData alliance)
    {
        // A null alliance clears the id to 0 and leaves the widgets as they were.
        if(alliance == null)
        {
            m_allianceId = 0;
            return;
        }

        m_allianceId = alliance.allid;
        // cachedRank is shifted by one for display. Example: 0 becomes rank 1 and shows the first
        // badge, 4 becomes 5 and shows the generic badge, and -1 becomes 0, which hides the rank
        // text and every badge.
        int rank = alliance.cachedRank + 1;

        if (m_leaderboardRankText)
        {
            m_leaderboardRankText.text = rank.ToString();
            m_leaderboardRankText.gameObject.SetActive(rank > 0);
        }
        if (m_rank1Object)
            m_rank1Object.SetActive(rank == 1);
        if (m_rank2Object)
            m_rank2Object.SetActive(rank == 2);
        if (m_rank3Object)
            m_rank3Object.SetActive(rank == 3);
        if (m_rankOtherObject)
            m_rankOtherObject.SetActive(rank >= 4);

        if (m_allianceLogo)
            m_allianceLogo.set(alliance.logo);
        if (m_allianceNameText)
            m_allianceNameText.text = alliance.name;

        // The label key is the join type's name, with "WithMedals" appended when a medal minimum
        // exists; minmedals is passed in as the value.
        string type = alliance.joinType.ToString();
        if (alliance.minmedals != 0)
            type += "WithMedals";
        CWUtil.localizeWithPostfix(m_typeText, type, alliance.minmedals);

        Singleton<GameData>.instance.setSpriteIfDifferent(m_raceLogo, "racelogo_" + alliance.Faction.ToString().ToLower(), -1, eSpriteSize.Big);

        // Shows the current member count against capacity, e.g. "12 / 50".
        if (m_membersAmountText)
            m_membersAmountText.text = string.Format("{0} / {1}", alliance.mems.Count, alliance.maxmembercount);

        if(m_prestigePointAmountText)
        {
            if (m_weeklyPrestigeMode)
            {
                m_prestigePointAmountText.text = alliance.weeklyPrestige.ToString();
            }
            else
            {
                // The text is written whenever getPrestige invokes the callback, which may be
                // after create has returned.
                alliance.getPrestige(false, delegate(int prestige)
                {
                    m_prestigePointAmountText.text = prestige.ToString();
                });
            }
        }

        // updateButtons never reads its message argument, so null is enough here.
        updateButtons(null);
    }

    //Called from EventTrigger
    public void onRowClick()
    {
        // Clicking toggles the popup; closing it hides all popups through the screen popup
        // controller.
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
        MessageDispatcher.sendMessage(new Message
        {
            type = "AllianceElementButtonClicked",
            sender = this,
            data = buttonName
        });
    }

    /// <summary>
    /// Only the saturation of the join text's parent changes; the button's interactable flag is
    /// left untouched.
    /// </summary>
    public void enableJoinButton(bool enabled)
    {
        if (m_joinButtonText)
            MaterialSaturator.setButtonSaturation(m_joinButtonText.transform.parent, enabled);
    }

    public void updateButtons(IMessage message)
    {
        AllianceData alliance = Alliance.GetAlliance(m_allianceId);
        if (alliance == null)
        {
            return;
        }
        Alliance.eCanJoin canJoin = Alliance.CanJoin(alliance);

        // Request-type alliances, and alliances the player is banned from, get the "Apply" label;
        // all others get "Join".
        bool isARequest = alliance.joinType == AllianceData.JoinType.Request || canJoin == Alliance.eCanJoin.YouAreBanned;
        CWUtil.localizeWithPostfix(m_joinButtonText, isARequest ? "Apply" : "Join");
        CWUtil.changeCaseIfNeeded(m_joinButtonText);

        AllianceData.AllianceMember playerStatus = alliance.get_member(CWPlayer.m_playerid);

		// A nonzero alliance id on the local player keeps the join button desaturated, whatever
		// CanJoin returns.
		bool hasAllianceOrScreenWeeklyId = PrefabSingleton<CWPlayer>.instance.m_allianceId != 0;

        // The member graphics switch on when the local player appears in this alliance's member
        // list.
        for (int i = 0; i < m_memberOrNotGraphics.Length; i++)
        {
            if(m_memberOrNotGraphics[i] != null)
                m_memberOrNotGraphics[i].changeGraphic(playerStatus != null);
        }

        enableJoinButton(!hasAllianceOrScreenWeeklyId && (
            canJoin == Alliance.eCanJoin.CanSendRequest ||
            canJoin == Alliance.eCanJoin.CanJoin
        ));
    }

    public void updatePrestige()
    {
        // In weekly mode the value set once by create is kept, so there is nothing to refresh.
        if (!m_prestigePointAmountText)
            return;

        if (m_weeklyPrestigeMode)
            return;

        AllianceData alliance = Alliance.GetAlliance(m_allianceId);
        if (alliance == null)
            return;

        alliance.getPrestige(false, delegate(int prestige)
        {
            m_prestigePointAmountText.text = prestige.ToString();
        });
    }

}
