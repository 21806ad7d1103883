/*
 * Drives both tabs from static state: openInfo sets m_allianceID, refreshInfo sets m_playerRole,
 * and changeRole and banish act on m_allianceID. Views draw from Alliance's cache and redraw when
 * a refresh-finished message arrives while the screen is visible. Actions go through
 * withFreshAlliance, change the freshly read row and pass it to save. On success, save marks the
 * alliance dirty and sends the refresh-required message before its callback posts the chat notice.
 * Listeners are added in onSpawn and removed in OnDestroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The alliances screen. The Join tab lists the alliances (AlliancesSearchElement rows), the Info tab
/// shows one alliance (m_allianceID) with its members (AlliancesMemberElement rows). Children are
/// shown per tab by VisibilityHelper tags "Join" and "Info". The rows' popup buttons arrive as
/// "AllianceElementButtonClicked" messages: join/apply and info on alliance rows, promote, demote,
/// banish and visit on member rows. The static calls (join answers, invites) also serve the chat.
/// Every change reads the alliance row fresh, changes it and saves it, then tells the alliance chat.
/// </summary>
public class AlliancesDialog : CWScreen
{
    /// <summary>
    /// showTab turns the value's name into the VisibilityHelper tag, so renaming a value changes
    /// which children that tab shows.
    /// </summary>
    public enum eTab
    {
        Join,
        Info,
    }

    /// <summary>
    /// The alliance the Info tab shows.
    /// </summary>
    public static uint m_allianceID;

    /// <summary>
    /// The player's role in that alliance; null when the player is not a member of it.
    /// </summary>
    public static AllianceData.Role? m_playerRole;

    [SerializeField]
    private Transform m_searchRowsHolder;
    [SerializeField]
    private GameObject m_searchRowPrefab;
    [SerializeField]
    private Transform m_memberRowsHolder;
    [SerializeField]
    private GameObject m_memberRowPrefab;
    [SerializeField]
    private AllianceLogo m_infoLogo;
    [SerializeField]
    private Text m_infoNameText;
    [SerializeField]
    private Text m_infoDescriptionText;
    [SerializeField]
    private Text m_infoMembersText;

    /// <summary>
    /// Caps the number of distinct alliance ids taken from the cache, each costing one row read.
    /// Cache order decides which ones are kept, because sorting happens only after loading.
    /// </summary>
    private const int c_maxSearchResults = 50;

    /// <summary>
    /// Decides what onAllianceStateRefreshed redraws: the Info view or the visible search rows.
    /// </summary>
    private eTab m_tab = eTab.Join;

    /// <summary>
    /// Both refresh-finished messages share one handler, so a change to the player's own alliance
    /// redraws this screen too.
    /// </summary>
    public override void onSpawn()
    {
        base.onSpawn();
        MessageDispatcher.addListener("AllianceElementButtonClicked", onElementButtonClicked);
        MessageDispatcher.addListener("AllianceLogoClicked", onLogoClicked);
        MessageDispatcher.addListener(Alliance.c_allianceRefreshFinished, onAllianceStateRefreshed);
        MessageDispatcher.addListener(Alliance.c_playerRefreshFinished, onAllianceStateRefreshed);
    }

    void OnDestroy()
    {
        MessageDispatcher.removeListener("AllianceElementButtonClicked", onElementButtonClicked);
        MessageDispatcher.removeListener("AllianceLogoClicked", onLogoClicked);
        MessageDispatcher.removeListener(Alliance.c_allianceRefreshFinished, onAllianceStateRefreshed);
        MessageDispatcher.removeListener(Alliance.c_playerRefreshFinished, onAllianceStateRefreshed);
    }

    //--------------------------------------------------------------------------- OPENING

    public static void openJoinTab()
    {
        GUIController.instance.showScreen(ScreenType.alliances, screen =>
        {
            // The cast yields null when the shown screen is not this dialog, and then no tab is
            // chosen.
            var dialog = screen as AlliancesDialog;
            if (dialog != null)
            {
                dialog.showTab(eTab.Join);
            }
        });
    }

    public static void openInfo(uint allianceId)
    {
        // Set before the screen opens so showTab reads the new id. The role stays null until
        // refreshInfo finds the player among the members.
        m_allianceID = allianceId;
        m_playerRole = null;
        GUIController.instance.showScreen(ScreenType.alliances, screen =>
        {
            var dialog = screen as AlliancesDialog;
            if (dialog != null)
            {
                dialog.showTab(eTab.Info);
            }
        });
    }

    public void showTab(eTab tab)
    {
        m_tab = tab;
        VisibilityHelper.setAllChildrenVisibility(transform, tab.ToString());
        if (tab == eTab.Join)
        {
            refreshSearch();
        }
        else
        {
            // Marking the alliance dirty makes GetAlliance read the row again even when it is
            // cached. The cached copy is drawn first, and the arrival message redraws it.
            Alliance.SetDirty(m_allianceID);
            refreshInfo();
        }
    }

    //--------------------------------------------------------------------------- CONTENT

    // The known alliances, those with the most members first.
    private void refreshSearch()
    {
        ResourcebaseFixer.LoadAllianceCache(cache =>
        {
            // `this == null` is true for a destroyed Unity object; the cache callback can arrive
            // after the dialog is gone.
            if (cache == null || this == null)
            {
                return;
            }
            // Distinct comes before Take, so up to c_maxSearchResults different alliances are
            // loaded even if the cache repeats an id.
            List<uint> ids = cache.Select(c => c.allid).Distinct().Take(c_maxSearchResults).ToList();
            var found = new List<AllianceData>();
            // Counts down once per answered load, failed or not, and the last answer shows the
            // list. Failed reads are left out. With no ids, an empty list hides every row at once.
            int pending = ids.Count;
            if (pending == 0)
            {
                showSearchResults(found);
            }
            foreach (uint id in ids)
            {
                Alliance.loadAlliance(id, (res, rid) =>
                {
                    if (res.isValid())
                    {
                        found.Add(res.Result);
                    }
                    // The dialog may have been destroyed while the loads were in flight.
                    if (--pending == 0 && this != null)
                    {
                        showSearchResults(found);
                    }
                });
            }
        });
    }

    private void showSearchResults(List<AllianceData> alliances)
    {
        // Most members first, with ties ordered by name. For example, with a at 12 members and b
        // at 30, the comparison gives 30 − 12 = 18 > 0, so b comes first.
        alliances.Sort((a, b) => b.mems.Count != a.mems.Count ? b.mems.Count - a.mems.Count : string.CompareOrdinal(a.name, b.name));
        // The row loop is bounded by rows.Count, so alliances beyond the rows obtained are not
        // shown.
        List<AlliancesSearchElement> rows = prepareRows<AlliancesSearchElement>(m_searchRowsHolder, m_searchRowPrefab, alliances.Count);
        for (int i = 0; i < rows.Count; i++)
        {
            rows[i].create(alliances[i]);
        }
    }

    // Header and member rows of m_allianceID as cached; one not cached (or dirty) is read, and its
    // arrival ("Alliance state refresh finished") draws it again.
    private void refreshInfo()
    {
        AllianceData alliance = Alliance.GetAlliance(m_allianceID);
        // Null while the first read is in flight or when the alliance does not exist. Member rows
        // are hidden but the header keeps its old text until the arrival message redraws.
        if (alliance == null)
        {
            prepareRows<AlliancesMemberElement>(m_memberRowsHolder, m_memberRowPrefab, 0);
            return;
        }
        AllianceData.AllianceMember me = alliance.get_member(CWPlayer.m_playerid);
        // Null when the player is not a member of the shown alliance.
        m_playerRole = me != null ? me.Role : (AllianceData.Role?)null;

        if (m_infoLogo)
            m_infoLogo.set(alliance.logo);
        if (m_infoNameText)
            m_infoNameText.text = alliance.name;
        if (m_infoDescriptionText)
            m_infoDescriptionText.text = alliance.info ?? string.Empty;
        if (m_infoMembersText)
            m_infoMembersText.text = string.Format("{0} / {1}", alliance.mems.Count, alliance.maxmembercount);

        List<AllianceData.AllianceMember> members = AllianceData.get_members(alliance.mems);
        // Orders by descending role value, so the Official_Leader (3) comes first and Members (0)
        // come last.
        members.Sort((a, b) => b.Role - a.Role);
        List<AlliancesMemberElement> rows = prepareRows<AlliancesMemberElement>(m_memberRowsHolder, m_memberRowPrefab, members.Count);
        for (int i = 0; i < rows.Count; i++)
        {
            AlliancesMemberElement row = rows[i];
            AllianceData.AllianceMember member = members[i];
            row.setAllianceMember(member);
            // Each row's profile loads separately. A later redraw may reuse the row for another
            // member object, so the callback fills the row only while it still holds the same
            // member instance.
            Singleton<AmazonCloud>.instance.loadAsync<PlayerProfileTable, uint>(member.awsid, (res, rid) =>
            {
                if (res.isValid() && row != null && row.m_allianceMember == member)
                {
                    row.setProfileTable(res.Result, true);
                }
            });
        }
    }

    // The first count children of holder, made from the prefab as needed, active; the rest hidden.
    private static List<T> prepareRows<T>(Transform holder, GameObject prefab, int count) where T : Component
    {
        var rows = new List<T>();
        // Without a holder nothing is drawn and the caller's loop does nothing.
        if (holder == null)
        {
            return rows;
        }
        for (int i = 0; i < count; i++)
        {
            // Existing children are reused in order; past them the prefab is instantiated under
            // the holder, which grows childCount. Without a prefab, filling stops early.
            GameObject go = i < holder.childCount ? holder.GetChild(i).gameObject : (prefab != null ? Instantiate(prefab, holder, false) : null);
            if (go == null)
            {
                break;
            }
            go.SetActive(true);
            T row = go.GetComponent<T>();
            if (row != null)
            {
                rows.Add(row);
            }
        }
        // Surplus children are only deactivated, so they remain for reuse by the next call.
        for (int i = count; i < holder.childCount; i++)
        {
            holder.GetChild(i).gameObject.SetActive(false);
        }
        return rows;
    }

    //--------------------------------------------------------------------------- MESSAGES

    private void onAllianceStateRefreshed(IMessage message)
    {
        // A hidden screen skips redraws; showTab draws fresh content when it is opened again.
        if (!m_visible)
        {
            return;
        }
        if (m_tab == eTab.Info)
        {
            refreshInfo();
        }
        else if (m_searchRowsHolder != null)
        {
            // A row whose alliance is cached shows it anew (members, buttons).
            foreach (AlliancesSearchElement row in m_searchRowsHolder.GetComponentsInChildren<AlliancesSearchElement>(false))
            {
                // GetAlliance may itself start a read for an uncached or dirty alliance, and its
                // arrival sends this message again. Rows whose alliance isn't cached keep what
                // they show.
                AllianceData alliance = Alliance.GetAlliance(row.m_allianceId);
                if (alliance != null)
                {
                    row.create(alliance);
                }
            }
        }
    }

    private void onElementButtonClicked(IMessage message)
    {
        // The button id comes as the message data; ids not matched below are ignored.
        string button = message.data as string ?? string.Empty;
        var allianceRow = message.sender as AlliancesSearchElement;
        var memberRow = message.sender as AlliancesMemberElement;
        // The sender's type tells an alliance row from a member row.
        if (allianceRow != null)
        {
            switch (button)
            {
                case "join":
                case "apply":
                    joinAlliance(allianceRow.m_allianceId);
                    break;
                case "info":
                    openInfo(allianceRow.m_allianceId);
                    break;
            }
        }
        else if (memberRow != null && memberRow.m_allianceMember != null)
        {
            BasicSingleton<ScreenGuiPopupController>.instance.hideAllPopups();
            // Both are blank while the member's profile hasn't loaded. Then a handover to leader
            // does nothing, because changeRole needs the PlayFab id.
            string name = memberRow.m_playerProfileTable != null ? memberRow.m_playerProfileTable.name : string.Empty;
            string pfid = memberRow.m_playerProfileTable != null ? memberRow.m_playerProfileTable.pfid : null;
            switch (button)
            {
                case "promote":
                    changeRole(memberRow.m_allianceMember.awsid, name, pfid, 1);
                    break;
                case "demote":
                    changeRole(memberRow.m_allianceMember.awsid, name, pfid, -1);
                    break;
                case "banish":
                    banish(memberRow.m_allianceMember.awsid, name, pfid);
                    break;
                case "visit":
                    // The screen closes before the visit starts from the home base, using the
                    // member's id, PlayFab id and name.
                    GUIController.instance.hideScreen(ScreenType.alliances);
                    Singleton<GameController>.instance.initiateVisit(new GalaxyData.Opponent
                    {
                        opponentId = memberRow.m_allianceMember.awsid,
                        opponentPlayfabId = pfid,
                        cached_opponentName = name,
                        loot = new Loot { Iridium = -1 }
                    }, GameController.ScoutFrom.HomeBase);
                    break;
            }
        }
    }

    // A logo on an alliance row opens that alliance.
    private void onLogoClicked(IMessage message)
    {
        var logo = message.sender as AllianceLogo;
        // Only logos inside a search row open an alliance; other logos are ignored.
        AlliancesSearchElement row = logo != null ? logo.GetComponentInParent<AlliancesSearchElement>() : null;
        if (row != null && row.m_allianceId != 0)
        {
            openInfo(row.m_allianceId);
        }
    }

    //--------------------------------------------------------------------------- ACTIONS

    private static List<KeyValuePair<string, string[]>> notice(string term, params string[] termParams)
    {
        // Chat parameters for a localized notice: the term and its parameters. For example,
        // notice("Alliances/Chat message/Banned", name) yields the term tag with that term and the
        // param tag with the name.
        return new List<KeyValuePair<string, string[]>>
        {
            new KeyValuePair<string, string[]>(ChatLogElement.c_termTag, new[] { term }),
            new KeyValuePair<string, string[]>(ChatLogElement.c_termParamTag, termParams),
        };
    }

    private static void tellAlliance(uint allid, List<KeyValuePair<string, string[]>> parameters, uint timestamp = 0u)
    {
        // The message text is empty; the parameters carry the content. A zero timestamp is the
        // default unless the caller passes one, as join requests do.
        Singleton<ChatController>.instance.SendChatMessage(string.Empty, ChatController.getAllianceChannelName(allid), parameters, null, timestamp);
    }

    private static string myName
    {
        // Empty while the player's profile is not loaded.
        get { return CWPlayer.instance.m_playerProfile != null ? CWPlayer.instance.m_playerProfile.name : string.Empty; }
    }

    // Saves the alliance; once saved, every view of it here reads it again.
    private static void save(AllianceData alliance, Action saved = null)
    {
        // On failure an error is shown and saved is skipped, so no chat notice goes out. On
        // success the alliance is marked dirty and the refresh-required message is sent before
        // saved runs.
        Singleton<AmazonCloud>.instance.saveAsync(alliance, res =>
        {
            if (res.Exception != null)
            {
                SystemMessages.showErrorMessage("Alliances/Error/Saving failed");
                return;
            }
            AllianceData.sendRefreshRequestMessage(alliance.allid, Alliance.c_allianceRefreshRequired);
            if (saved != null)
            {
                saved();
            }
        });
    }

    // Reads the alliance fresh and hands it over; a missing one is reported.
    private static void withFreshAlliance(uint allid, Action<AllianceData> action)
    {
        Alliance.loadAlliance(allid, (res, id) =>
        {
            // A read that isn't valid is reported as not found, and the action is never called.
            if (!res.isValid())
            {
                SystemMessages.showErrorMessage("Alliances/Error/Alliance not found");
                return;
            }
            action(res.Result);
        });
    }

    /// <summary>
    /// The player joins the alliance (open, or invited) or asks to (request only); a join request is
    /// posted to the alliance chat with the request's own timestamp, so officers can answer it there.
    /// </summary>
    public static void joinAlliance(uint allid)
    {
        // Taken before the async read, so the callbacks use the id of the player who asked.
        uint me = CWPlayer.m_playerid;
        withFreshAlliance(allid, alliance =>
        {
            // The join check runs against the freshly read row rather than the cache.
            Alliance.eCanJoin canJoin = Alliance.CanJoin(alliance);
            switch (canJoin)
            {
                case Alliance.eCanJoin.CanJoin:
                    // The profile update succeeds only while the player's profile names no
                    // alliance, so a second concurrent join fails. On failure the alliance row is
                    // left untouched.
                    Alliance.setPlayerAlliance(me, 0, allid, (done, pfid) =>
                    {
                        if (!done)
                        {
                            SystemMessages.showErrorMessage("Alliances/Error/Joining failed");
                            return;
                        }
                        // A pending invite or request is dropped from the row that will list the
                        // player as a member.
                        alliance.invites.RemoveAll(r => r.awsid == me);
                        alliance.requests.RemoveAll(r => r.awsid == me);
                        // The first to join an empty alliance (a new one, or one all have left) leads it.
                        bool first = alliance.mems.Count == 0;
                        alliance.mems.Add(new AllianceData.AllianceMember { awsid = me, Role = first ? AllianceData.Role.Official_Leader : AllianceData.Role.Member });
                        if (first)
                        {
                            alliance.leaderpfid = Singleton<CWPlayFab>.instance.PlayFabId;
                        }
                        // Set locally at once, so GetMyAlliance points here before the profile is
                        // read again.
                        CWPlayer.instance.m_allianceId = allid;
                        save(alliance, () =>
                        {
                            tellAlliance(allid, notice("Alliances/Chat message/Joined", myName));
                            // Asks for the profile and alliance to be reloaded so every view
                            // reflects the new membership.
                            MessageDispatcher.sendMessage(Alliance.c_playerRefreshRequired);
                        });
                    });
                    break;
                case Alliance.eCanJoin.CanSendRequest:
                    // The same timestamp becomes the chat message time, which answerRequest later
                    // passes back to hide that request's buttons.
                    uint ts = TimeUtil.UtcNowInUnix();
                    // A repeated request replaces the old one, so the row holds at most one
                    // request per player.
                    alliance.requests.RemoveAll(r => r.awsid == me);
                    alliance.requests.Add(new AllianceData.Request { awsid = me, ts = ts });
                    save(alliance, () =>
                    {
                        tellAlliance(allid, new List<KeyValuePair<string, string[]>>
                        {
                            new KeyValuePair<string, string[]>(ChatLogElement.c_joinRequestTag, new[] { string.Empty }),
                            new KeyValuePair<string, string[]>(ChatLogElement.c_termTag, new[] { "Alliances/Confirm/Send request/Placeholder" }),
                            new KeyValuePair<string, string[]>(ChatLogElement.c_termParamTag, new[] { myName }),
                        }, ts);
                        SystemMessages.showMessage("Alliances/Request sent", null, alliance.name);
                    });
                    break;
                default:
                    // The error term is built from the enum name, e.g. "Alliances/Cannot
                    // join/AllianceFull".
                    SystemMessages.showErrorMessage("Alliances/Cannot join/" + canJoin, null, alliance.name);
                    break;
            }
        });
    }

    /// <summary>
    /// An officer of the player's alliance invites the player (the invite lets them join directly).
    /// An Alterian or Terran alliance invites only players of its race.
    /// </summary>
    public static void invitePlayer(uint playerId, string name, byte race)
    {
        // Rights are checked on the cached copy; checkRight is false for a null alliance, so
        // mine.allid is only reached when an alliance is cached.
        AllianceData mine = Alliance.GetMyAlliance();
        if (!Alliance.checkRight(mine, CWPlayer.m_playerid, AllianceData.Role.Officer))
        {
            return;
        }
        withFreshAlliance(mine.allid, alliance =>
        {
            // A member or an already invited player is skipped without a message.
            if (alliance.get_member(playerId) != null || alliance.invites.Any(r => r.awsid == playerId))
            {
                return;
            }
            if (alliance.bans.Any(r => r.awsid == playerId) || alliance.mems.Count >= alliance.maxmembercount)
            {
                SystemMessages.showErrorMessage("Alliances/Error/Cannot invite", null, name);
                return;
            }
            // Only Alterian and Terran alliances restrict race; the faction's byte value must
            // equal the player's race.
            if ((alliance.Faction == AllianceLogo.RaceType.Alterian || alliance.Faction == AllianceLogo.RaceType.Terran) && (byte)alliance.Faction != race)
            {
                SystemMessages.showErrorMessage("Alliances/Error/Wrong faction", null, name);
                return;
            }
            alliance.invites.Add(new AllianceData.Request { awsid = playerId, ts = TimeUtil.UtcNowInUnix() });
            save(alliance, () => SystemMessages.showMessage("Alliances/Invite sent", null, name));
        });
    }

    /// <summary>
    /// An officer accepts or rejects a join request. requestTimestamp is the request's chat message
    /// time; the answer carries it, so every member's chat hides that request's buttons.
    /// </summary>
    public static void answerRequest(uint playerId, string name, bool accept, uint requestTimestamp)
    {
        AllianceData mine = Alliance.GetMyAlliance();
        if (!Alliance.checkRight(mine, CWPlayer.m_playerid, AllianceData.Role.Officer))
        {
            return;
        }
        uint allid = mine.allid;
        withFreshAlliance(allid, alliance =>
        {
            List<KeyValuePair<string, string[]>> answer = notice(accept ? "Alliances/Chat message/Request accepted" : "Alliances/Chat message/Request rejected", name);
            answer.Add(new KeyValuePair<string, string[]>(ChatLogElement.c_requestToHideTimestampTag, new[] { requestTimestamp.ToString() }));
            // RemoveAll returns how many entries went; zero means the request is gone already. Its
            // buttons are then hidden locally and the alliance is reloaded, without saving.
            if (alliance.requests.RemoveAll(r => r.awsid == playerId) == 0)
            {
                // Another officer answered it already.
                Singleton<ChatController>.instance.m_allianceTimestampsToHideButtons.Add(requestTimestamp);
                AllianceData.sendRefreshRequestMessage(allid, Alliance.c_allianceRefreshRequired);
                return;
            }
            // A rejection only needs the request removed and the answer posted.
            if (!accept)
            {
                save(alliance, () => tellAlliance(allid, answer));
                return;
            }
            // These failures return without saving, so the stored row keeps the request.
            if (alliance.get_member(playerId) != null || alliance.bans.Any(r => r.awsid == playerId) || alliance.mems.Count >= alliance.maxmembercount)
            {
                SystemMessages.showErrorMessage("Alliances/Error/Cannot accept", null, name);
                return;
            }
            // The profile moves to this alliance only if it names none, the same guard
            // joinAlliance uses.
            Alliance.setPlayerAlliance(playerId, 0, allid, (done, pfid) =>
            {
                if (!done)
                {
                    // The player is in another alliance by now: the request is only dropped.
                    SystemMessages.showErrorMessage("Alliances/Error/Player already in an alliance", null, name);
                    // Saving the row with the request removed clears it for every officer; no chat
                    // notice is sent.
                    save(alliance);
                    return;
                }
                alliance.mems.Add(new AllianceData.AllianceMember { awsid = playerId, Role = AllianceData.Role.Member });
                save(alliance, () =>
                {
                    tellAlliance(allid, answer);
                    // The PlayFab id comes from the profile update's returned attributes and tells
                    // the accepted player to refresh.
                    Singleton<ChatController>.instance.sendPlayerRefreshNotice(pfid);
                });
            });
        });
    }

    /// <summary>
    /// One step up or down for a member below the player; a co-leader or higher may do it. Promoting
    /// a co-leader hands the leadership over (the leader only): the alliance statistics move to the
    /// new leader's account and the old leader becomes a co-leader.
    /// </summary>
    private static void changeRole(uint playerId, string name, string pfid, int step)
    {
        withFreshAlliance(m_allianceID, alliance =>
        {
            AllianceData.AllianceMember me = alliance.get_member(CWPlayer.m_playerid);
            AllianceData.AllianceMember member = alliance.get_member(playerId);
            // Only a co-leader or higher acts, and only on members strictly below their own role.
            if (me == null || member == null || me.Role < AllianceData.Role.CoLeader || member.Role >= me.Role)
            {
                return;
            }
            // One step: Officer (1) + 1 gives CoLeader (2), while Member (0) − 1 gives −1 and is
            // refused. Because the role may not exceed the player's own, only the Official_Leader
            // reaches Official_Leader, by promoting a co-leader.
            AllianceData.Role role = member.Role + step;
            if (role < AllianceData.Role.Member || role > me.Role)
            {
                return;
            }
            string term = step > 0 ? "Alliances/Chat message/Promoted" : "Alliances/Chat message/Demoted";
            if (role == AllianceData.Role.Official_Leader)
            {
                if (string.IsNullOrEmpty(pfid))
                {
                    return;
                }
                // The PlayFab leadership transfer runs first, and the row changes only when it
                // reports success. A failure leaves both roles as they were.
                Singleton<CWPlayFab>.instance.TransferLeadership(pfid, ok =>
                {
                    if (!ok)
                    {
                        return;
                    }
                    // The roles swap: the promoted member leads, and the previous leader becomes a
                    // co-leader.
                    member.Role = AllianceData.Role.Official_Leader;
                    me.Role = AllianceData.Role.CoLeader;
                    alliance.leaderpfid = pfid;
                    save(alliance, () => tellAlliance(alliance.allid, notice(term, name, role.ToString())));
                });
                return;
            }
            member.Role = role;
            save(alliance, () => tellAlliance(alliance.allid, notice(term, name, role.ToString())));
        });
    }

    /// <summary>
    /// An officer or higher removes a member below them and bans them from the alliance.
    /// </summary>
    private static void banish(uint playerId, string name, string pfid)
    {
        withFreshAlliance(m_allianceID, alliance =>
        {
            AllianceData.AllianceMember me = alliance.get_member(CWPlayer.m_playerid);
            AllianceData.AllianceMember member = alliance.get_member(playerId);
            // An officer or higher may banish only members of a lower role.
            if (me == null || member == null || me.Role < AllianceData.Role.Officer || member.Role >= me.Role)
            {
                return;
            }
            alliance.mems.Remove(member);
            // Earlier ban entries for the player are replaced, so the row holds one ban with the
            // current time.
            alliance.bans.RemoveAll(r => r.awsid == playerId);
            alliance.bans.Add(new AllianceData.Request { awsid = playerId, ts = TimeUtil.UtcNowInUnix() });
            // The profile is cleared only while it still names this alliance. Its result is not
            // awaited, and the alliance row is saved regardless.
            Alliance.setPlayerAlliance(playerId, alliance.allid, 0, (done, playerPfid) => { });
            save(alliance, () =>
            {
                tellAlliance(alliance.allid, notice("Alliances/Chat message/Banned", name));
                // The banished player is told to refresh by PlayFab id, which is null when their
                // profile never loaded.
                Singleton<ChatController>.instance.sendPlayerRefreshNotice(pfid);
            });
        });
    }
}
