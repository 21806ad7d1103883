// Stand-in for Photon Chat's ChatClient: talks to the in-process LocalChatServer instead of the Photon cloud. Calls
// change the server at once; what the server sends back (state changes, subscriptions, messages, status updates)
// waits in the client's queue and reaches its IChatClientListener on the client's next Service() call (which first
// reads the server's shared channel files, when it keeps them in a folder).
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;

namespace ExitGames.Client.Photon.Chat
{
    public class ChatClient
    {
        private readonly IChatClientListener m_listener;
        internal readonly Queue<Action> m_pending = new Queue<Action>();
        internal readonly HashSet<string> m_friends = new HashSet<string>();
        // With the server's shared folder: how far this client has read each channel's file ("@<user id>": its own
        // private one).
        internal readonly Dictionary<string, long> m_offsets = new Dictionary<string, long>();
        internal int m_status = ChatUserStatus.Offline;
        internal object m_statusMessage;

        public readonly Dictionary<string, ChatChannel> PublicChannels = new Dictionary<string, ChatChannel>();
        public readonly Dictionary<string, ChatChannel> PrivateChannels = new Dictionary<string, ChatChannel>();
        public int MessageLimit;

        public ChatClient(IChatClientListener listener)
        {
            m_listener = listener;
            State = ChatState.Uninitialized;
        }

        public ChatState State { get; private set; }
        public ChatDisconnectCause DisconnectedCause { get; private set; }
        public string AppId { get; private set; }
        public string AppVersion { get; private set; }
        public AuthenticationValues AuthValues { get; set; }
        public string UserId { get; private set; }

        public bool CanChat
        {
            get { return State == ChatState.ConnectedToFrontEnd; }
        }

        public bool Connect(string appId, string appVersion, AuthenticationValues authValues)
        {
            if (State != ChatState.Uninitialized && State != ChatState.Disconnected)
            {
                Debug(DebugLevel.WARNING, "Connect() called while already connecting or connected.");
                return false;
            }
            if (string.IsNullOrEmpty(appId))
            {
                Debug(DebugLevel.ERROR, "Connect() needs an AppId.");
                return false;
            }
            AppId = appId;
            AppVersion = appVersion;
            AuthValues = authValues;
            UserId = authValues != null && !string.IsNullOrEmpty(authValues.UserId) ? authValues.UserId : Guid.NewGuid().ToString();
            DisconnectedCause = ChatDisconnectCause.None;
            State = ChatState.ConnectingToFrontEnd;
            LocalChatServer.Connect(this);
            // The Photon client reports each step through the name server and authentication to
            // OnChatStateChange. This stub goes straight from ConnectingToFrontEnd to
            // ConnectedToFrontEnd, and the listener hears of that only once, on the next Service()
            // call.
            Post(() =>
            {
                State = ChatState.ConnectedToFrontEnd;
                m_listener.OnChatStateChange(State);
                m_listener.OnConnected();
            });
            return true;
        }

        public void Disconnect()
        {
            if (State == ChatState.Uninitialized || State == ChatState.Disconnected || State == ChatState.Disconnecting)
            {
                return;
            }
            State = ChatState.Disconnecting;
            LocalChatServer.Disconnect(this);
            Post(() =>
            {
                State = ChatState.Disconnected;
                PublicChannels.Clear();
                PrivateChannels.Clear();
                m_listener.OnChatStateChange(State);
                m_listener.OnDisconnected();
            });
        }

        // Delivers what the server queued for this client since the last call.
        public void Service()
        {
            List<Action> due;
            LocalChatServer.Poll(this);
            lock (LocalChatServer.Lock)
            {
                due = new List<Action>(m_pending);
                m_pending.Clear();
            }
            foreach (Action a in due)
            {
                a();
            }
        }

        public bool Subscribe(string[] channels, int messagesFromHistory = 0)
        {
            if (!CheckCanChat("Subscribe") || channels == null || channels.Length == 0)
            {
                return false;
            }
            LocalChatServer.Subscribe(this, channels, messagesFromHistory);
            return true;
        }

        public bool Unsubscribe(string[] channels)
        {
            if (!CheckCanChat("Unsubscribe") || channels == null || channels.Length == 0)
            {
                return false;
            }
            LocalChatServer.Unsubscribe(this, channels);
            return true;
        }

        public bool PublishMessage(string channelName, object message)
        {
            if (!CheckCanChat("PublishMessage") || string.IsNullOrEmpty(channelName))
            {
                return false;
            }
            if (!LocalChatServer.Publish(this, channelName, message))
            {
                Debug(DebugLevel.ERROR, "PublishMessage to " + channelName + " failed: not subscribed.");
                return false;
            }
            return true;
        }

        public bool SendPrivateMessage(string target, object message)
        {
            if (!CheckCanChat("SendPrivateMessage") || string.IsNullOrEmpty(target))
            {
                return false;
            }
            LocalChatServer.SendPrivate(this, target, message);
            return true;
        }

        public bool SetOnlineStatus(int status)
        {
            return SetStatus(status, null, false);
        }

        public bool SetOnlineStatus(int status, object message)
        {
            return SetStatus(status, message, true);
        }

        private bool SetStatus(int status, object message, bool withMessage)
        {
            if (!CheckCanChat("SetOnlineStatus"))
            {
                return false;
            }
            LocalChatServer.SetStatus(this, status, message, withMessage);
            return true;
        }

        public bool AddFriends(string[] friends)
        {
            if (!CheckCanChat("AddFriends") || friends == null)
            {
                return false;
            }
            LocalChatServer.AddFriends(this, friends);
            return true;
        }

        public bool RemoveFriends(string[] friends)
        {
            if (!CheckCanChat("RemoveFriends") || friends == null)
            {
                return false;
            }
            lock (LocalChatServer.Lock)
            {
                m_friends.ExceptWith(friends);
            }
            return true;
        }

        public string GetPrivateChannelNameByUser(string userName)
        {
            return UserId + ":" + userName;
        }

        public bool TryGetChannel(string channelName, out ChatChannel channel)
        {
            return PublicChannels.TryGetValue(channelName, out channel) || PrivateChannels.TryGetValue(channelName, out channel);
        }

        // Called by the server, under its lock; a is run by Service().
        internal void Post(Action a)
        {
            lock (LocalChatServer.Lock)
            {
                m_pending.Enqueue(a);
            }
        }

        internal IChatClientListener Listener
        {
            get { return m_listener; }
        }

        internal ChatChannel Channel(string name, bool isPrivate)
        {
            Dictionary<string, ChatChannel> channels = isPrivate ? PrivateChannels : PublicChannels;
            if (!channels.TryGetValue(name, out ChatChannel channel))
            {
                channel = new ChatChannel(name) { MessageLimit = MessageLimit, IsPrivate = isPrivate };
                channels[name] = channel;
            }
            return channel;
        }

        private bool CheckCanChat(string operation)
        {
            if (!CanChat)
            {
                Debug(DebugLevel.ERROR, operation + " called while not connected to front end server.");
            }
            return CanChat;
        }

        private void Debug(DebugLevel level, string message)
        {
            m_listener.DebugReturn(level, message);
        }
    }
}
