/*
 * Drives the chat screen, which has a global log and an alliance log, each kept as a ChatList
 * keyed by a bool (false for global, true for alliance). While the screen is enabled it subscribes
 * to ChatController.onNewMessages, and each notification rebuilds the matching log. The rebuild
 * reuses existing child elements through a cursor, creates new ones only when it runs out, and
 * hides any left over. In alliance mode it also finds pending join requests from the alliance data
 * that have no entry in the log yet. It loads each such player's profile and sends a join-request
 * chat message for it. Tab clicks switch which log the scroll view shows and which placeholder or
 * input panels are visible.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;



/// <summary>
/// The static instance is set in onSpawn and cleared in onRestartGame.
/// </summary>
public class ChatScreenController : CWScreen, IOnCWScreenDisable, IOnCWScreenEnable
{
    public static ChatScreenController instance;

    [SerializeField] private Transform m_chatlogHolder;
    [SerializeField] private Transform m_alliancelogHolder;

    [SerializeField] private GameObject m_chatLogElementPrefab;
    [SerializeField] private Button m_sendButton;
    [SerializeField] private GameObject m_inputFieldHolder;
    public CWInputField m_inputField;
    [SerializeField] private GameObject m_notEnoughHqHolder;
    [SerializeField] private GameObject m_notAMemberHolder;
    [SerializeField] private GameObject m_chatScrollRectHolder;
    [SerializeField] private ButtonNotification m_allianceButtonNotification;

    [SerializeField] private PlanetPopup m_planetPopup;
    [SerializeField] private RectTransform m_popupArrow;
    [SerializeField] private RectTransform m_popupHolder;

    public static char m_packDelimiter = '|';

    /// <summary>
    /// false holds the global log and true holds the alliance log. Both are filled in onSpawn, and
    /// onTabClicked and onNewMessages index this dictionary directly.
    /// </summary>
    public Dictionary<bool, ChatList> m_chatLists = new Dictionary<bool, ChatList>() { };

    /// <summary>
    /// Pools chat log elements under one holder. m_elementCursor points at the next existing child
    /// to reuse, counting down from the last child; -1 means new elements must be instantiated.
    /// </summary>
    public class ChatList
    {
        public Transform m_chatlogHolder;
        GameObject m_chatLogElementPrefab;
        int m_elementCursor = -1;

        public List<AllianceData.Request> m_requestsInList = new List<AllianceData.Request>() { };

        public ChatList(Transform chatlogHolder, GameObject chatLogElementPrefab)
        {
            m_chatlogHolder = chatlogHolder;
            m_chatLogElementPrefab = chatLogElementPrefab;
        }

        /// <summary>
        /// Starts a rebuild: the cursor moves to the last child so every existing element can be
        /// reused. The join requests recorded for the log are cleared.
        /// </summary>
        public void clearChatLogUI()
        {
            if (m_chatlogHolder == null)
                return;

            m_elementCursor = m_chatlogHolder.childCount - 1;
            m_requestsInList.Clear();
        }

        /// <summary>
        /// Fills the next pooled element, or instantiates one at sibling index 0 when the pool is
        /// used up. For example, with 5 children and 7 messages, children 4 to 0 are reused and
        /// then two new elements are created.
        /// </summary>
        public void addMessageToChatLogUI(string unParsedMessage, bool allianceMode = false)
        {
            if (m_chatlogHolder == null || m_chatLogElementPrefab == null)
                return;

            GameObject chatLogElementGO = null;
            if (m_elementCursor < 0)
            {
                chatLogElementGO = (GameObject) UnityEngine.Object.Instantiate(m_chatLogElementPrefab, m_chatlogHolder, false);
                chatLogElementGO.transform.SetSiblingIndex(0);
            }
            else
            {
                chatLogElementGO = m_chatlogHolder.GetChild(m_elementCursor).gameObject;
                chatLogElementGO.SetActive(true);
                m_elementCursor--;
            }

            ChatLogElement chatLogElement = chatLogElementGO.GetComponent<ChatLogElement>();
            if (chatLogElement == null)
                return;

            bool aSuccess = chatLogElement.create(unParsedMessage, allianceMode);
            // A rejected message hides its element and steps the cursor back, so the next message
            // reuses it. A new element sits at index 0, which the cursor of 0 then points to.
            if (!aSuccess)
            {
                chatLogElementGO.SetActive(false);
                m_elementCursor++;
            }
            else if (chatLogElement.m_isJoinRequest && chatLogElement.m_joinRequest != null)
            {
                // Shown join requests are recorded so onNewMessages can tell which alliance
                // requests already appear in the log.
                m_requestsInList.Add(chatLogElement.m_joinRequest);
            }
        }

        public void hideButtonsOnSomeTimestamps()
        {
            if (m_chatlogHolder == null)
                return;

            // Only active elements are checked; those whose timestamp appears in the controller's
            // hide list lose their join-request buttons.
            foreach (ChatLogElement element in m_chatlogHolder.GetComponentsInChildren<ChatLogElement>(false))
                if (Singleton<ChatController>.instance.m_allianceTimestampsToHideButtons.Contains(element.m_timeStamp))
                    element.forceHideAllianceJoinRequestButtons();
        }

        /// <summary>
        /// Ends a rebuild: every child the cursor did not reach is hidden. For example, with 5
        /// children and 3 messages, children 1 and 0 are hidden.
        /// </summary>
        public void hideRemainingChatLogEntries(bool allianceMode)
        {
            while (m_elementCursor >= 0)
            {
                m_chatlogHolder.GetChild(m_elementCursor).gameObject.SetActive(false);
                m_elementCursor--;
            }

            // In alliance mode, active join-request entries older than the request expiry date are
            // hidden as well.
            if (allianceMode)
                foreach (ChatLogElement element in m_chatlogHolder.GetComponentsInChildren<ChatLogElement>(false))
                    if (element.m_isJoinRequest && element.m_timeStamp < Singleton<GameData>.instance.m_allianceMisc.getRequestExpireDate() && element.gameObject.activeSelf)
                        element.gameObject.SetActive(false);
        }
    }

    public override void onSpawn()
    {
        base.onSpawn();
        instance = this;
        
        m_chatLists[false] = new ChatList(m_chatlogHolder, m_chatLogElementPrefab);
        m_chatLists[true] = new ChatList(m_alliancelogHolder, m_chatLogElementPrefab);

        // Shows the alliance unread count on the tab button as soon as the screen is spawned.
        if (m_allianceButtonNotification)
            m_allianceButtonNotification.setValue(Singleton<ChatController>.instance.getUnreadMessageCount(true));

        VisibilityHelper.setAllChildrenVisibility(transform, "Global"); // Relevant only on first open

        // The listener added here is removed in OnDestroy.
        MessageDispatcher.addListener("Player's alliance state refresh finished", onAlliancePlayerStateChanged);
    }

    void OnDestroy()
    {
        MessageDispatcher.removeListener("Player's alliance state refresh finished", onAlliancePlayerStateChanged);
    }

    public override void onRestartGame()
    {
        base.onRestartGame();
        instance = null;
    }

    public void Update()
    {
        if (!m_visible) return;

        // GetKey stays true while the key is held, so this fires every frame. After a send, the
        // input is empty and OnChatButtonClicked returns early.
        if (Input.GetKey(KeyCode.Return) || Input.GetKey(KeyCode.KeypadEnter))
            OnChatButtonClicked();
    }

    void OnEnable()
    {
        OnCWScreenEnable();
    }

    /// <summary>
    /// OnEnable routes here, and OnCWScreenDisable undoes both subscriptions. The current tab's log
    /// is rebuilt first; for the alliance tab, onTabClicked then rebuilds it a second time.
    /// </summary>
    public void OnCWScreenEnable()
    {
        Singleton<GameStats>.instance.ChatStarted();
        Singleton<ChatController>.instance.onNewMessages += onNewMessages;
        m_inputField.m_doneAction += OnChatButtonClicked;
        VisibilityHelper.setAllChildrenVisibility(transform, "Global");

        bool aAllianceMode = Singleton<ChatController>.isCreated() && Singleton<ChatController>.instance.m_allianceMode;
        onNewMessages(aAllianceMode);
        onTabClicked(aAllianceMode ? "Alliance" : "Global");
        GUIController.scrollToTop(transform);
    }

    void OnDisable()
    {
        OnCWScreenDisable();
    }

    public void OnCWScreenDisable()
    {
        // The unsubscribe and stats call are skipped when the app-quit flags are set or the
        // singletons are not created.
        if (!ChatController.m_appQuit && Singleton<ChatController>.isCreated())
            Singleton<ChatController>.instance.onNewMessages -= onNewMessages;
        m_inputField.m_doneAction -= OnChatButtonClicked;
        if (!GameStats.m_appQuit && Singleton<GameStats>.isCreated())
            Singleton<GameStats>.instance.ChatEnded();
    }

    /// <summary>
    /// Sends only when chat is connected, the input is not empty and the input holder is active.
    /// The holder is inactive on the alliance tab for non-members.
    /// </summary>
    public void OnChatButtonClicked()
    {
        if (m_inputField == null || m_inputFieldHolder == null || !Singleton<ChatController>.instance.isState(ChatController.eState.CONNECTED))
            return;

        if (string.IsNullOrEmpty(m_inputField.text))
            return;

        if (!m_inputFieldHolder.gameObject.activeSelf)
            return;

        var aChannelName = Singleton<ChatController>.instance.getCurrentChannelName();
        Debug.LogFormat("Sending message '{0}' to channel {1}...", m_inputField.text, aChannelName);
        Singleton<ChatController>.instance.SendChatMessage(m_inputField.text, aChannelName);
        m_inputField.text = string.Empty;
        GUIController.scrollToTop(transform);
    }

    /// <summary>
    /// tabName is compared with "Alliance"; any other name is treated as the global tab.
    /// </summary>
    public void onTabClicked(string tabName)
    {
        VisibilityHelper.setAllChildrenVisibility(transform, tabName);
        
        bool allianceHudMode = (tabName == "Alliance");
        bool alreadyJoined = (PrefabSingleton<CWPlayer>.instance.m_allianceId != 0);
        // The HQ level requirement applies only to players who are not yet in an alliance.
        bool notEnoughHq = (!alreadyJoined && PrefabSingleton<CWPlayer>.instance.getSpecialBuildingLevel(Building.eSpecialBuildingType.Hq) < Singleton<GameData>.instance.m_allianceMisc.MinimumHQLevelToJoinAFaction);
        
        if (m_chatScrollRectHolder)
        {
            var aScrollRect = m_chatScrollRectHolder.GetComponentInChildren<ScrollRect>();
            if (aScrollRect)
                aScrollRect.content = m_chatLists[allianceHudMode].m_chatlogHolder as RectTransform;
        }

        if (Singleton<ChatController>.instance)
            Singleton<ChatController>.instance.m_allianceMode = allianceHudMode;
        if (m_notEnoughHqHolder)
            m_notEnoughHqHolder.SetActive(allianceHudMode && !alreadyJoined && notEnoughHq);
        if (m_notAMemberHolder)
            m_notAMemberHolder.SetActive(allianceHudMode && !alreadyJoined && !notEnoughHq);

        if (allianceHudMode && !alreadyJoined)//this is only for alliance tab
            m_inputField.DeactivateInputField();
        if (m_inputFieldHolder)
            m_inputFieldHolder.gameObject.SetActive(!allianceHudMode || alreadyJoined);
        if (m_chatScrollRectHolder)
            m_chatScrollRectHolder.gameObject.SetActive(!allianceHudMode || alreadyJoined);
        if (allianceHudMode)
            onNewMessages(true);
    }

    public void onFindAllianceButtonClicked()
    {
        AlliancesDialog.openJoinTab();
    }

    public void onNewMessages(bool allianceMode)
    {
        // This handler is detached while messages are marked read, so any onNewMessages raised by
        // setMessagesRead does not re-enter it.
        if (allianceMode == Singleton<ChatController>.instance.m_allianceMode)
        {   // Mark messages as read if we are currently viewing the same tab
            Singleton<ChatController>.instance.onNewMessages -= onNewMessages;
            Singleton<ChatController>.instance.setMessagesRead(true, allianceMode);
            Singleton<ChatController>.instance.onNewMessages += onNewMessages;
        }

        // Rebuilds the whole log from the controller's message list each time, rather than
        // appending only the new messages.
        m_chatLists[allianceMode].clearChatLogUI();
        foreach (var currMessage in Singleton<ChatController>.instance.getMessages(allianceMode))
            m_chatLists[allianceMode].addMessageToChatLogUI(currMessage.ToString(), allianceMode); // Collect new messages
        if (allianceMode)
        {
            m_chatLists[allianceMode].hideButtonsOnSomeTimestamps(); // Hide buttons if confirmation isn't needed.

            if (PrefabSingleton<CWPlayer>.instance.m_allianceId != 0 && Alliance.GetMyAlliance() != null)
            {
                var requests = AllianceData.get_members<AllianceData.Request>(Alliance.GetMyAlliance().requests);
                var expireDate = Singleton<GameData>.instance.m_allianceMisc.getRequestExpireDate();
                var allianceMembers = AllianceData.get_members<AllianceData.AllianceMember>(Alliance.GetMyAlliance().mems);
                // Keeps only requests that are not expired, not already shown in this log, and not
                // from a player who is already a member.
                requests.RemoveAll(request => request.ts < expireDate || m_chatLists[allianceMode].m_requestsInList.Find(alreadyHandled => alreadyHandled.ts == request.ts) != null || allianceMembers.Find(member => member.awsid == request.awsid) != null);
                
                foreach (var request in requests) //this means the message is not delivered yet. should be handled soon, but duplicates are dealt with.
                {
                    PSLog.ErrorLog.Warning("Missing request: player id {0} at epoch time {1} = {2} local", request.awsid, request.ts, TimeUtil.ConvertUnixToDateTime(request.ts).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"));
                    Singleton<AmazonCloud>.instance.loadAsync<PlayerProfileTable, uint>(request.awsid, (res, rid) => {
                        // The shown-request check runs again when the profile arrives, because an
                        // entry with the same timestamp may have been added while it loaded.
                        if (res.Exception != null || res.Result == null || m_chatLists[allianceMode].m_requestsInList.Find(alreadyHandled => alreadyHandled.ts == request.ts) != null) return;
                        // The synthesized message carries the request's own timestamp, so later
                        // rebuilds match it against the request by ts.
                        var chatMessage = Singleton<ChatController>.instance.SendChatMessage(string.Empty, null, new List<KeyValuePair<string, string[]>> {
                            new KeyValuePair<string, string[]>("joinRequest", new string[]{ string.Empty }),
                            new KeyValuePair<string, string[]>("term", new string[]{ "Alliances/Confirm/Send request/Placeholder" }),
                            new KeyValuePair<string, string[]>("termParam", new string[]{ res.Result.name })
                        }, res.Result, request.ts);
                        if (chatMessage != null) m_chatLists[allianceMode].addMessageToChatLogUI(chatMessage, allianceMode);
                    });
                }
            }
        }
        // Runs after the synchronous additions. Entries added later by the asynchronous callbacks
        // take elements past the cursor.
        m_chatLists[allianceMode].hideRemainingChatLogEntries(allianceMode);

        if (m_allianceButtonNotification && allianceMode)
            m_allianceButtonNotification.setValue(Singleton<ChatController>.instance.getUnreadMessageCount(true));
    }

    public void hidePopupsOnScrollRectMove()
    {
        // Popups are hidden only while a touch is active, so scrolling with the mouse does not
        // close them.
        if (Input.touchCount > 0)
            ScreenGuiPopupController.instance.hideAllPopups(false);
    }

    /// <summary>
    /// Moves the popup arrow to the clicked element's height and sets the popup's pivot to match,
    /// then fills and shows the planet popup for that element's event.
    /// </summary>
    public void showReplayPopup(ChatLogElement element)
    {
        if (m_popupArrow == null || m_popupHolder == null || m_planetPopup == null)
            return;

        float targetHeight = 0.0f;

        m_planetPopup.transform.localScale = Vector3.one;

        //temporalily set rectTransform to top to get it's y difference from bottom. is absolute scale while scrolling.
        m_popupArrow.anchorMin = new Vector2(m_popupArrow.anchorMin.x, 1.0f);
        m_popupArrow.anchorMax = new Vector2(m_popupArrow.anchorMax.x, 1.0f);
        m_popupArrow.anchoredPosition = new Vector2(m_popupArrow.anchoredPosition.x, 0.0f);
        // The arrow's y is read once with its anchors at the top and once at the bottom, to
        // measure how far it can travel.
        var top = m_popupArrow.localPosition.y;

        //set back to bottom to get actual height so we can calculate pivot position
        m_popupArrow.anchorMin = new Vector2(m_popupArrow.anchorMin.x, 0.0f);
        m_popupArrow.anchorMax = new Vector2(m_popupArrow.anchorMax.x, 0.0f);
        m_popupArrow.anchoredPosition = new Vector2(m_popupArrow.anchoredPosition.x, 0.0f);

        //height component of popup point rect transform bounds rect transform
        var otherBottom = m_popupArrow.localPosition.y;

        // 512 is used when the measured travel is zero, which keeps the division below defined.
        var diff = (top - otherBottom);
        if (diff == 0.0f) //just in case it isn't working and it doesn't already show up.
            diff = 512.0f;

        m_popupArrow.anchorMin = new Vector2(m_popupArrow.anchorMin.x, 0.0f); // return it back to bottom

        m_popupArrow.position = new Vector3(m_popupArrow.position.x, element.transform.position.y, m_popupArrow.position.z);

        // The arrow's height above the bottom is expressed as a fraction of its travel and
        // clamped. For example, a height of 100 with a travel of 400 gives a pivot y of 0.25.
        targetHeight = Mathf.Clamp01(m_popupArrow.anchoredPosition.y / diff);

        m_popupHolder.pivot = new Vector2(0.0f, targetHeight);

        m_planetPopup.m_playerNameFromChat = element.m_nameText.text;
        m_planetPopup.populate(null, element.m_eventBase);
        m_planetPopup.show();
    }

    void onAlliancePlayerStateChanged(IMessage message)
    {
        // A refresh redraws the alliance tab only while the screen is visible and the alliance tab
        // is the current one.
        if (m_visible && ChatController.isCreated() && ChatController.instance.m_allianceMode) onTabClicked("Alliance");
    }
}
