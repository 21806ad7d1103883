using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.Chat;
using GameDevWare.Serialization;
using UnityEngine;

/// <summary>
/// The chat. One Photon chat connection, made once PlayFab has handed out the Photon token
/// (CWPlayFab.PhotonToken), holds two channels: the global one of the chosen chat language and the
/// one of the player's alliance; both follow m_language and the player's alliance as they change.
/// Messages are ChatMessage JSON strings, kept per channel (false: global, true: alliance) with
/// what the player has read. A message for a channel not subscribed waits until it is, and a
/// channel subscribed only to send (another alliance's, for a join request) is left afterwards.
/// </summary>
public class ChatController : Singleton<ChatController>, IChatClientListener
{
    public enum eState
    {
        DISCONNECTED,
        CONNECTING,
        CONNECTED,
    }

    /// <summary>
    /// Raised with the channel (false: global, true: alliance) whose messages changed.
    /// </summary>
    public event Action<bool> onNewMessages;

    /// <summary>
    /// The tab the chat screen shows; it picks the channel messages are sent to.
    /// </summary>
    public bool m_allianceMode;

    /// <summary>
    /// Timestamps of join requests already answered; their accept and reject buttons are hidden.
    /// </summary>
    public HashSet<uint> m_allianceTimestampsToHideButtons = new HashSet<uint>();

    public SystemLanguage m_language;

    private const int c_historyLength = 50;
    private const float c_reconnectDelay = 10f;
    private const string c_languageKey = "ChatLanguage";
    private const string c_lastReadKey = "ChatLastRead";

    private class Entry
    {
        public string m_json;
        public uint m_timestamp;
        public bool m_read;
    }

    private ChatClient m_client;
    private float m_reconnectAt;
    private uint m_settingsPlayerId;
    private string m_globalChannel;
    private string m_allianceChannel;
    private readonly HashSet<string> m_subscribed = new HashSet<string>();
    private readonly HashSet<string> m_subscribing = new HashSet<string>();
    private readonly Dictionary<string, List<string>> m_outbox = new Dictionary<string, List<string>>();
    private readonly Dictionary<bool, List<Entry>> m_messages = new Dictionary<bool, List<Entry>> { { false, new List<Entry>() }, { true, new List<Entry>() } };
    private readonly Dictionary<bool, uint> m_lastRead = new Dictionary<bool, uint>();

    void Awake()
    {
        m_language = Application.systemLanguage;
        m_lastRead[false] = 0u;
        m_lastRead[true] = 0u;
        m_client = new ChatClient(this) { MessageLimit = c_historyLength };
    }

    // The chat language and what was read are kept per player (UserProfile), so they are read once
    // the player is known.
    private void loadSettings()
    {
        m_settingsPlayerId = CWPlayer.m_playerid;
        m_language = (SystemLanguage)UserProfile.GetInt(c_languageKey, (int)m_language);
        m_lastRead[false] = (uint)UserProfile.GetInt(c_lastReadKey + false, 0);
        m_lastRead[true] = (uint)UserProfile.GetInt(c_lastReadKey + true, 0);
    }

    void Update()
    {
        if (m_client.State == ChatState.Uninitialized || m_client.State == ChatState.Disconnected)
        {
            connect();
        }
        m_client.Service();
        if (m_client.CanChat)
        {
            updateChannels();
            sendWaitingMessages();
        }
    }

    protected override void OnDestroy()
    {
        if (m_client != null)
        {
            m_client.Disconnect();
        }
        base.OnDestroy();
    }

    public override void OnApplicationQuit()
    {
        if (m_client != null)
        {
            m_client.Disconnect();
        }
        base.OnApplicationQuit();
    }

    //--------------------------------------------------------------------------- STATE AND CHANNELS

    public bool isState(eState state)
    {
        return getState() == state;
    }

    private eState getState()
    {
        switch (m_client.State)
        {
            case ChatState.ConnectedToFrontEnd:
                return eState.CONNECTED;
            case ChatState.Uninitialized:
            case ChatState.Disconnecting:
            case ChatState.Disconnected:
                return eState.DISCONNECTED;
            default:
                return eState.CONNECTING;
        }
    }

    public static string getGlobalChannelName(SystemLanguage language)
    {
        return "Global_" + language;
    }

    public static string getAllianceChannelName(uint allid)
    {
        return allid == 0 ? null : "Alliance_" + allid;
    }

    private static uint myAllianceId
    {
        get { return PrefabSingleton<CWPlayer>.isCreated() ? CWPlayer.instance.m_allianceId : 0u; }
    }

    /// <summary>
    /// The channel of the shown tab; null on the alliance tab without an alliance.
    /// </summary>
    public string getCurrentChannelName()
    {
        return m_allianceMode ? getAllianceChannelName(myAllianceId) : getGlobalChannelName(m_language);
    }

    /// <summary>
    /// Signs in with the PlayFab account once its Photon token is there and the player is known;
    /// Update calls it until then, and after a failure or a drop every c_reconnectDelay seconds.
    /// </summary>
    public void connect()
    {
        if (Time.realtimeSinceStartup < m_reconnectAt || !CWPlayFab.isCreated() || CWPlayer.m_playerid == 0 || !isState(eState.DISCONNECTED))
        {
            return;
        }
        CWPlayFab playFab = CWPlayFab.instance;
        if (string.IsNullOrEmpty(playFab.PhotonToken) || string.IsNullOrEmpty(playFab.PlayFabId))
        {
            return;
        }
        if (m_settingsPlayerId != CWPlayer.m_playerid)
        {
            loadSettings();
        }
        m_reconnectAt = Time.realtimeSinceStartup + c_reconnectDelay;
        var auth = new AuthenticationValues(playFab.PlayFabId) { AuthType = CustomAuthenticationType.Custom };
        auth.AddAuthParameter("username", playFab.PlayFabId);
        auth.AddAuthParameter("token", playFab.PhotonToken);
        m_client.Connect(ChatSettings.Instance.AppId, Application.version, auth);
    }

    // Follows the chat language and the player's alliance: leaves the old channel, clears its log
    // and joins the new one with its recent history.
    private void updateChannels()
    {
        string global = getGlobalChannelName(m_language);
        if (global != m_globalChannel)
        {
            UserProfile.SetInt(c_languageKey, (int)m_language);
            switchChannel(false, ref m_globalChannel, global);
        }
        string alliance = getAllianceChannelName(myAllianceId);
        if (alliance != m_allianceChannel)
        {
            m_allianceTimestampsToHideButtons.Clear();
            switchChannel(true, ref m_allianceChannel, alliance);
        }
    }

    private void switchChannel(bool allianceMode, ref string current, string next)
    {
        if (current != null && m_subscribed.Contains(current))
        {
            m_client.Unsubscribe(new[] { current });
        }
        current = next;
        m_messages[allianceMode].Clear();
        if (next != null)
        {
            subscribe(next, c_historyLength);
        }
        if (onNewMessages != null)
        {
            onNewMessages(allianceMode);
        }
    }

    private void subscribe(string channel, int history)
    {
        if (m_subscribing.Add(channel))
        {
            m_client.Subscribe(new[] { channel }, history);
        }
    }

    //--------------------------------------------------------------------------- MESSAGES

    /// <summary>
    /// The channel's messages (ChatMessage JSON), oldest first.
    /// </summary>
    public List<string> getMessages(bool allianceMode)
    {
        return m_messages[allianceMode].Select(e => e.m_json).ToList();
    }

    public int getUnreadMessageCount(bool allianceMode)
    {
        return m_messages[allianceMode].Count(e => !e.m_read);
    }

    /// <summary>
    /// Marks the channel's messages read (or all unread again) and raises onNewMessages for it.
    /// </summary>
    public void setMessagesRead(bool read, bool allianceMode)
    {
        List<Entry> entries = m_messages[allianceMode];
        foreach (Entry e in entries)
        {
            e.m_read = read;
        }
        // Remembered across sessions, so the history a new subscription brings is read up to here.
        if (!read)
        {
            m_lastRead[allianceMode] = 0u;
        }
        else if (entries.Count > 0)
        {
            m_lastRead[allianceMode] = Math.Max(m_lastRead[allianceMode], entries.Max(e => e.m_timestamp));
        }
        UserProfile.SetInt(c_lastReadKey + allianceMode, (int)m_lastRead[allianceMode]);
        if (onNewMessages != null)
        {
            onNewMessages(allianceMode);
        }
    }

    public void SendChatMessage(string text, string channelName)
    {
        SendChatMessage(text, channelName, null, null, 0u);
    }

    /// <summary>
    /// Builds a message from sender (the player when null) with the given parameters and timestamp
    /// (now when 0) and sends it to the channel; with no channel it is only built. Returns its JSON.
    /// </summary>
    public string SendChatMessage(string text, string channelName, List<KeyValuePair<string, string[]>> parameters, PlayerProfileTable sender, uint timestamp)
    {
        var message = new ChatMessage
        {
            msg = text ?? string.Empty,
            Timestamp = timestamp != 0 ? timestamp : TimeUtil.UtcNowInUnix(),
        };
        if (sender != null)
        {
            message.Name = sender.name;
            message.Race = sender.race;
            message.Level = Singleton<GameData>.instance.getXpLevel(sender.xp);
            message.PlayerID = sender.playerid;
            message.Pfid = sender.pfid;
        }
        else
        {
            PlayerProfileData profile = PrefabSingleton<CWPlayer>.isCreated() ? CWPlayer.instance.m_playerProfile : null;
            if (profile != null)
            {
                message.Name = profile.name;
                message.Race = profile.race;
                message.Level = Singleton<GameData>.instance.getXpLevel(profile.xp);
            }
            message.PlayerID = CWPlayer.m_playerid;
            message.Pfid = CWPlayFab.isCreated() ? CWPlayFab.instance.PlayFabId : null;
        }
        message.Name = message.Name ?? string.Empty;
        if (parameters != null)
        {
            message.param.AddRange(parameters);
        }
        string json = Json.SerializeToString(message);
        if (!string.IsNullOrEmpty(channelName))
        {
            List<string> waiting;
            if (!m_outbox.TryGetValue(channelName, out waiting))
            {
                m_outbox[channelName] = waiting = new List<string>();
            }
            waiting.Add(json);
            if (m_client.CanChat)
            {
                sendWaitingMessages();
            }
        }
        return json;
    }

    /// <summary>
    /// Tells the player with that PlayFab id, if online, that the alliance changed them (accepted,
    /// banished): their client reloads its alliance state.
    /// </summary>
    public void sendPlayerRefreshNotice(string playfabId)
    {
        if (m_client.CanChat && !string.IsNullOrEmpty(playfabId))
        {
            m_client.SendPrivateMessage(playfabId, Alliance.c_playerRefreshRequired);
        }
    }

    private void sendWaitingMessages()
    {
        foreach (string channel in m_outbox.Keys.ToList())
        {
            if (!m_subscribed.Contains(channel))
            {
                subscribe(channel, 0);
                continue;
            }
            foreach (string json in m_outbox[channel])
            {
                m_client.PublishMessage(channel, json);
            }
            m_outbox.Remove(channel);
            if (channel != m_globalChannel && channel != m_allianceChannel)
            {
                m_client.Unsubscribe(new[] { channel });
            }
        }
    }

    //--------------------------------------------------------------------------- IChatClientListener

    public void DebugReturn(DebugLevel level, string message)
    {
        if (level == DebugLevel.ERROR)
        {
            Debug.LogError("Chat: " + message);
        }
        else if (level == DebugLevel.WARNING)
        {
            Debug.LogWarning("Chat: " + message);
        }
        else
        {
            Debug.Log("Chat: " + message);
        }
    }

    public void OnConnected()
    {
        PSLog.Game.N("Chat connected as {0}", m_client.UserId);
    }

    public void OnDisconnected()
    {
        PSLog.Game.N("Chat disconnected ({0})", m_client.DisconnectedCause);
        m_subscribed.Clear();
        m_subscribing.Clear();
        m_globalChannel = null;
        m_allianceChannel = null;
        m_reconnectAt = Time.realtimeSinceStartup + c_reconnectDelay;
    }

    public void OnChatStateChange(ChatState state)
    {
    }

    public void OnSubscribed(string[] channels, bool[] results)
    {
        for (int i = 0; i < channels.Length; i++)
        {
            m_subscribing.Remove(channels[i]);
            if (results[i])
            {
                m_subscribed.Add(channels[i]);
            }
        }
    }

    public void OnUnsubscribed(string[] channels)
    {
        foreach (string channel in channels)
        {
            m_subscribed.Remove(channel);
        }
    }

    public void OnGetMessages(string channelName, string[] senders, object[] messages)
    {
        bool allianceMode;
        if (channelName == m_globalChannel)
        {
            allianceMode = false;
        }
        else if (channelName == m_allianceChannel)
        {
            allianceMode = true;
        }
        else
        {
            return;
        }
        List<Entry> entries = m_messages[allianceMode];
        bool allianceChanged = false;
        foreach (object o in messages)
        {
            string json = o as string;
            ChatMessage parsed = null;
            try
            {
                parsed = json == null ? null : Json.Deserialize<ChatMessage>(json);
            }
            catch (Exception)
            {
            }
            if (parsed == null)
            {
                continue;
            }
            bool mine = parsed.PlayerID != 0 && parsed.PlayerID == CWPlayer.m_playerid;
            entries.Add(new Entry { m_json = json, m_timestamp = parsed.Timestamp, m_read = mine || parsed.Timestamp <= m_lastRead[allianceMode] });
            // Join requests and alliance notices from others change the alliance (its requests,
            // members), so its cached row is read again.
            allianceChanged |= allianceMode && !mine && parsed.param != null && parsed.param.Count > 0;
        }
        if (entries.Count > c_historyLength)
        {
            entries.RemoveRange(0, entries.Count - c_historyLength);
        }
        if (allianceChanged)
        {
            AllianceData.sendRefreshRequestMessage(myAllianceId, Alliance.c_allianceRefreshRequired);
        }
        if (onNewMessages != null)
        {
            onNewMessages(allianceMode);
        }
    }

    public void OnPrivateMessage(string sender, object message, string channelName)
    {
        if (sender != m_client.UserId && message as string == Alliance.c_playerRefreshRequired)
        {
            MessageDispatcher.sendMessage(Alliance.c_playerRefreshRequired);
        }
    }

    public void OnStatusUpdate(string user, int status, bool gotMessage, object message)
    {
    }
}
