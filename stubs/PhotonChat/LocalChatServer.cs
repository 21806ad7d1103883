// Stand-in for the Photon Chat cloud: an in-process chat server shared by every ChatClient of this process. It keeps
// who is connected, channel subscribers, each channel's recent history, online statuses and friend lists, and queues
// what each client is to receive; a client gets it on its next Service() call. When HostSettings "chat.state.path"
// names a folder, channels are files there, so that clients in other processes chat too: a message is a line appended
// to "<channel>.chat" (a private one to "@<user id>.chat"), and each client's Service() reads what is new in the files
// of its channels and its own private file.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

namespace ExitGames.Client.Photon.Chat
{
    public static class LocalChatServer
    {
        public const int HistoryLength = 100;

        internal static readonly object Lock = new object();
        private static readonly List<ChatClient> s_clients = new List<ChatClient>();
        private static readonly Dictionary<string, List<ChatClient>> s_subscribers = new Dictionary<string, List<ChatClient>>();
        private static readonly Dictionary<string, List<KeyValuePair<string, object>>> s_history = new Dictionary<string, List<KeyValuePair<string, object>>>();

        // Forgets what this process holds; the shared folder's files stay, as the service outlives a process.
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
                string dir = Dir();
                if (dir != null)
                {
                    string file = FileOf(dir, "@" + client.UserId);
                    client.m_offsets["@" + client.UserId] = File.Exists(file) ? new FileInfo(file).Length : 0;
                }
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
                client.m_offsets.Clear();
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
                    string dir = Dir();
                    if (dir != null)
                    {
                        long offset = 0;
                        List<KeyValuePair<string, object>> lines = ReadFrom(FileOf(dir, name), ref offset);
                        client.m_offsets[name] = offset;
                        int take = messagesFromHistory < 0 ? lines.Count : System.Math.Min(messagesFromHistory, lines.Count);
                        history[name] = lines.Skip(lines.Count - take).ToList();
                    }
                    else if (messagesFromHistory != 0 && s_history.TryGetValue(name, out List<KeyValuePair<string, object>> h))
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
                    // Each requested channel is reported as subscribed with result true. The
                    // Photon service can return false for a channel whose subscription failed.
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
                    client.m_offsets.Remove(name);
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
                string from = sender.UserId;
                string dir = Dir();
                if (dir != null)
                {
                    Append(FileOf(dir, channelName), from, message);
                    return true;
                }
                if (!s_history.TryGetValue(channelName, out List<KeyValuePair<string, object>> h))
                {
                    s_history[channelName] = h = new List<KeyValuePair<string, object>>();
                }
                h.Add(new KeyValuePair<string, object>(from, message));
                if (h.Count > HistoryLength)
                {
                    h.RemoveAt(0);
                }
                foreach (ChatClient c in subs)
                {
                    Deliver(c, channelName, from, message);
                }
                return true;
            }
        }

        private static void Deliver(ChatClient to, string channelName, string from, object message)
        {
            to.Post(() =>
            {
                if (to.PublicChannels.TryGetValue(channelName, out ChatChannel channel))
                {
                    channel.Add(from, message);
                    to.Listener.OnGetMessages(channelName, new[] { from }, new[] { message });
                }
            });
        }

        private static void DeliverPrivate(ChatClient to, string other, string from, object message)
        {
            string channelName = to.UserId + ":" + other;
            to.Post(() =>
            {
                to.Channel(channelName, true).Add(from, message);
                to.Listener.OnPrivateMessage(from, message, channelName);
            });
        }

        // With the shared folder: queues for the client what its channels' files and its private file got since it
        // last looked.
        internal static void Poll(ChatClient client)
        {
            lock (Lock)
            {
                string dir = Dir();
                if (dir == null)
                {
                    return;
                }
                foreach (string name in client.m_offsets.Keys.ToList())
                {
                    long offset = client.m_offsets[name];
                    List<KeyValuePair<string, object>> lines = ReadFrom(FileOf(dir, name), ref offset);
                    client.m_offsets[name] = offset;
                    foreach (var m in lines)
                    {
                        if (name.StartsWith("@"))
                        {
                            DeliverPrivate(client, m.Key, m.Key, m.Value);
                        }
                        else
                        {
                            Deliver(client, name, m.Key, m.Value);
                        }
                    }
                }
            }
        }

        private static string Dir()
        {
            string dir = HostSettings.GetPath("chat.state.path", null);
            if (string.IsNullOrEmpty(dir))
            {
                return null;
            }
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static string FileOf(string dir, string name)
        {
            char[] bad = Path.GetInvalidFileNameChars();
            return Path.Combine(dir, new string(name.Select(c => bad.Contains(c) ? '_' : c).ToArray()) + ".chat");
        }

        // One line a message, [sender, text]; a single append, so writers in other processes don't interleave.
        private static void Append(string file, string from, object message)
        {
            // A message that is not a string is stored as its Convert.ToString text, so with the
            // shared folder receivers always get a string. Photon instead delivers serializable
            // objects such as arrays and hashtables with their types.
            byte[] line = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new[] { from, message as string ?? System.Convert.ToString(message) }) + "\n");
            using (var f = new FileStream(file, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
            {
                f.Write(line, 0, line.Length);
            }
        }

        // The whole lines from offset on; offset moves past them (a line still being written waits).
        private static List<KeyValuePair<string, object>> ReadFrom(string file, ref long offset)
        {
            var lines = new List<KeyValuePair<string, object>>();
            if (!File.Exists(file))
            {
                return lines;
            }
            byte[] bytes;
            using (var f = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                if (f.Length <= offset)
                {
                    return lines;
                }
                f.Seek(offset, SeekOrigin.Begin);
                bytes = new byte[f.Length - offset];
                f.ReadExactly(bytes, 0, bytes.Length);
            }
            int end = System.Array.LastIndexOf(bytes, (byte)'\n');
            if (end < 0)
            {
                return lines;
            }
            offset += end + 1;
            foreach (string line in Encoding.UTF8.GetString(bytes, 0, end).Split('\n'))
            {
                string[] m = JsonConvert.DeserializeObject<string[]>(line);
                lines.Add(new KeyValuePair<string, object>(m[0], m[1]));
            }
            return lines;
        }

        // Reaches the target's connected clients and comes back to the sender; each side files it under
        // "<own user id>:<other user id>".
        internal static void SendPrivate(ChatClient sender, string target, object message)
        {
            lock (Lock)
            {
                string from = sender.UserId;
                string dir = Dir();
                if (dir != null)
                {
                    Append(FileOf(dir, "@" + target), from, message);
                    if (target != from)
                    {
                        DeliverPrivate(sender, target, from, message);
                    }
                    return;
                }
                foreach (ChatClient c in s_clients.Where(c => c.UserId == target || c == sender).ToList())
                {
                    DeliverPrivate(c, c == sender ? target : from, from, message);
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
