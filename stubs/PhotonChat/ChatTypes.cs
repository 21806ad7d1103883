// Stand-in for Photon Chat's value types (ChatState, ChatDisconnectCause, ChatUserStatus, AuthenticationValues,
// ChatChannel, IChatClientListener) and the Photon base library's DebugLevel: plain data, no networking.
using System.Collections.Generic;
using ExitGames.Client.Photon;

namespace ExitGames.Client.Photon
{
    public enum DebugLevel : byte
    {
        OFF = 0,
        ERROR = 1,
        WARNING = 2,
        INFO = 3,
        ALL = 5
    }
}

namespace ExitGames.Client.Photon.Chat
{
    public enum ChatState
    {
        Uninitialized,
        ConnectingToNameServer,
        ConnectedToNameServer,
        Authenticating,
        Authenticated,
        DisconnectingFromNameServer,
        ConnectingToFrontEnd,
        ConnectedToFrontEnd,
        DisconnectingFromFrontEnd,
        QueuedComingFromFrontEnd,
        Disconnecting,
        Disconnected
    }

    public enum ChatDisconnectCause
    {
        None,
        DisconnectByServerUserLimit,
        ExceptionOnConnect,
        DisconnectByServer,
        TimeoutDisconnect,
        Exception,
        InvalidAuthentication,
        MaxCcuReached,
        InvalidRegion,
        OperationNotAllowedInCurrentState,
        CustomAuthenticationFailed
    }

    public static class ChatUserStatus
    {
        public const int Offline = 0;
        public const int Invisible = 1;
        public const int Online = 2;
        public const int Away = 3;
        public const int DND = 4;
        public const int LFG = 5;
        public const int Playing = 6;
    }

    public enum CustomAuthenticationType : byte
    {
        Custom = 0,
        None = byte.MaxValue
    }

    public class AuthenticationValues
    {
        public CustomAuthenticationType AuthType = CustomAuthenticationType.None;
        public string AuthGetParameters;
        public string Token;
        public string UserId;

        public AuthenticationValues() { }

        public AuthenticationValues(string userId)
        {
            UserId = userId;
        }

        public void AddAuthParameter(string key, string value)
        {
            string sep = string.IsNullOrEmpty(AuthGetParameters) ? "" : "&";
            // A null value is escaped as an empty string here. Photon's AddAuthParameter passes
            // the value straight to Uri.EscapeDataString, which throws ArgumentNullException on
            // null.
            AuthGetParameters = AuthGetParameters + sep + System.Uri.EscapeDataString(key) + "=" + System.Uri.EscapeDataString(value ?? "");
        }
    }

    public class ChatChannel
    {
        public readonly string Name;
        public readonly List<string> Senders = new List<string>();
        public readonly List<object> Messages = new List<object>();
        public int MessageLimit;

        public ChatChannel(string name)
        {
            Name = name;
        }

        public bool IsPrivate { get; internal set; }

        public int MessageCount
        {
            get { return Messages.Count; }
        }

        public void Add(string sender, object message)
        {
            Senders.Add(sender);
            Messages.Add(message);
            if (MessageLimit > 0 && Messages.Count > MessageLimit)
            {
                int excess = Messages.Count - MessageLimit;
                Senders.RemoveRange(0, excess);
                Messages.RemoveRange(0, excess);
            }
        }

        public void ClearMessages()
        {
            Senders.Clear();
            Messages.Clear();
        }
    }

    public interface IChatClientListener
    {
        void DebugReturn(DebugLevel level, string message);
        void OnDisconnected();
        void OnConnected();
        void OnChatStateChange(ChatState state);
        void OnGetMessages(string channelName, string[] senders, object[] messages);
        void OnPrivateMessage(string sender, object message, string channelName);
        void OnSubscribed(string[] channels, bool[] results);
        void OnUnsubscribed(string[] channels);
        void OnStatusUpdate(string user, int status, bool gotMessage, object message);
    }
}
