// Stand-in for the Photon Chat cloud: an in-process chat server shared by every ChatClient of this process. It keeps
// who is connected, channel subscribers, each channel's recent history, online statuses and friend lists, and queues
// what each client is to receive; a client gets it on its next Service() call.
using System.Collections.Generic;
using System.Linq;

namespace ExitGames.Client.Photon.Chat
{
    public static class LocalChatServer
    {
        public const int HistoryLength = 100;

        internal static readonly object Lock = new object();
        private static readonly List<ChatClient> s_clients = new List<ChatClient>();
        private static readonly Dictionary<string, List<ChatClient>> s_subscribers = new Dictionary<string, List<ChatClient>>();
        private static readonly Dictionary<string, List<KeyValuePair<string, object>>> s_history = new Dictionary<string, List<KeyValuePair<string, object>>>();

        public static void Reset()
        {
            lock (Lock)
            {
                s_clients.Clear();
                s_subscribers.Clear();
                s_history.Clear();
            }
        }

        internal static void Connect(ChatClient client)
        {
            lock (Lock)
            {
                s_clients.Add(client);
            }
        }

        internal static void Disconnect(ChatClient client)
        {
            lock (Lock)
            {
                s_clients.Remove(client);
                foreach (List<ChatClient> subs in s_subscribers.Values)
                {
                    subs.Remove(client);
                }
                if (client.m_status != ChatUserStatus.Offline && !s_clients.Any(c => c.UserId == client.UserId))
                {
                    NotifyStatus(client.UserId, ChatUserStatus.Offline, null, false);
                }
                client.m_status = ChatUserStatus.Offline;
                client.m_friends.Clear();
            }
        }

        internal static void Subscribe(ChatClient client, string[] channels, int messagesFromHistory)
        {
            lock (Lock)
            {
                var history = new Dictionary<string, List<KeyValuePair<string, object>>>();
                foreach (string name in channels)
                {
                    if (!s_subscribers.TryGetValue(name, out List<ChatClient> subs))
                    {
                        s_subscribers[name] = subs = new List<ChatClient>();
                    }
                    if (!subs.Contains(client))
                    {
                        subs.Add(client);
                    }
                    if (messagesFromHistory != 0 && s_history.TryGetValue(name, out List<KeyValuePair<string, object>> h))
                    {
                        int take = messagesFromHistory < 0 ? h.Count : System.Math.Min(messagesFromHistory, h.Count);
                        history[name] = h.Skip(h.Count - take).ToList();
                    }
                }
                string[] names = (string[])channels.Clone();
                client.Post(() =>
                {
                    foreach (string name in names)
                    {
                        client.Channel(name, false);
                    }
                    client.Listener.OnSubscribed(names, names.Select(n => true).ToArray());
                    foreach (var kv in history.Where(kv => kv.Value.Count > 0))
                    {
                        ChatChannel channel = client.Channel(kv.Key, false);
                        foreach (var m in kv.Value)
                        {
                            channel.Add(m.Key, m.Value);
                        }
                        client.Listener.OnGetMessages(kv.Key, kv.Value.Select(m => m.Key).ToArray(), kv.Value.Select(m => m.Value).ToArray());
                    }
                });
            }
        }

        internal static void Unsubscribe(ChatClient client, string[] channels)
        {
            lock (Lock)
            {
                foreach (string name in channels)
                {
                    if (s_subscribers.TryGetValue(name, out List<ChatClient> subs))
                    {
                        subs.Remove(client);
                    }
                }
                string[] names = (string[])channels.Clone();
                client.Post(() =>
                {
                    foreach (string name in names)
                    {
                        client.PublicChannels.Remove(name);
                    }
                    client.Listener.OnUnsubscribed(names);
                });
            }
        }

        // Reaches every subscriber of the channel, the sender included; false when the sender is not subscribed.
        internal static bool Publish(ChatClient sender, string channelName, object message)
        {
            lock (Lock)
            {
                if (!s_subscribers.TryGetValue(channelName, out List<ChatClient> subs) || !subs.Contains(sender))
                {
                    return false;
                }
                if (!s_history.TryGetValue(channelName, out List<KeyValuePair<string, object>> h))
                {
                    s_history[channelName] = h = new List<KeyValuePair<string, object>>();
                }
                string from = sender.UserId;
                h.Add(new KeyValuePair<string, object>(from, message));
                if (h.Count > HistoryLength)
                {
                    h.RemoveAt(0);
                }
                foreach (ChatClient c in subs)
                {
                    ChatClient to = c;
                    to.Post(() =>
                    {
                        if (to.PublicChannels.TryGetValue(channelName, out ChatChannel channel))
                        {
                            channel.Add(from, message);
                            to.Listener.OnGetMessages(channelName, new[] { from }, new[] { message });
                        }
                    });
                }
                return true;
            }
        }

        // Reaches the target's connected clients and comes back to the sender; each side files it under
        // "<own user id>:<other user id>".
        internal static void SendPrivate(ChatClient sender, string target, object message)
        {
            lock (Lock)
            {
                string from = sender.UserId;
                foreach (ChatClient c in s_clients.Where(c => c.UserId == target || c == sender).ToList())
                {
                    ChatClient to = c;
                    string channelName = to.UserId + ":" + (to == sender ? target : from);
                    to.Post(() =>
                    {
                        to.Channel(channelName, true).Add(from, message);
                        to.Listener.OnPrivateMessage(from, message, channelName);
                    });
                }
            }
        }

        internal static void SetStatus(ChatClient client, int status, object message, bool withMessage)
        {
            lock (Lock)
            {
                client.m_status = status;
                if (withMessage)
                {
                    client.m_statusMessage = message;
                }
                // Invisible users look offline to others.
                NotifyStatus(client.UserId, status == ChatUserStatus.Invisible ? ChatUserStatus.Offline : status, client.m_statusMessage, withMessage);
            }
        }

        // Adds to the client's friend list and sends it the current status of each friend who is online.
        internal static void AddFriends(ChatClient client, string[] friends)
        {
            lock (Lock)
            {
                foreach (string friend in friends)
                {
                    if (!client.m_friends.Add(friend))
                    {
                        continue;
                    }
                    ChatClient online = s_clients.LastOrDefault(c => c.UserId == friend && c.m_status != ChatUserStatus.Offline && c.m_status != ChatUserStatus.Invisible);
                    if (online != null)
                    {
                        int status = online.m_status;
                        object msg = online.m_statusMessage;
                        client.Post(() => client.Listener.OnStatusUpdate(friend, status, true, msg));
                    }
                }
            }
        }

        private static void NotifyStatus(string user, int status, object message, bool gotMessage)
        {
            foreach (ChatClient c in s_clients.Where(c => c.m_friends.Contains(user)))
            {
                ChatClient to = c;
                to.Post(() => to.Listener.OnStatusUpdate(user, status, gotMessage, message));
            }
        }
    }
}
