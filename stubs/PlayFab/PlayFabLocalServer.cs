// Stand-in for the PlayFab service itself (the title's server behind PlayFabClientAPI): keeps players, their
// sign-in links (custom id, Android/iOS device id, Game Center, Google), user data, statistics, friends and display
// names in process. When HostSettings "playfab.state.path" names a folder, the state lives in a JSON file there
// (read and written under an exclusive file lock on every call), so a second process sees the first one's players.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using PlayFab.ClientModels;
using PlayFab.SharedModels;
using UnityEngine;

namespace PlayFab
{
    public static partial class PlayFabLocalServer
    {
        internal class Player
        {
            public string PlayFabId;
            public string DisplayName;
            public Dictionary<string, string> Links = new Dictionary<string, string>();
            public Dictionary<string, UserDataRecord> Data = new Dictionary<string, UserDataRecord>();
            public Dictionary<string, int> Stats = new Dictionary<string, int>();
            public List<string> Friends = new List<string>();
        }

        internal class State
        {
            public List<Player> Players = new List<Player>();
        }

        internal class Failure : Exception
        {
            public readonly PlayFabErrorCode Code;
            public Failure(PlayFabErrorCode code, string message) : base(message) { Code = code; }
        }

        private static readonly object s_lock = new object();
        private static State s_state = new State();
        private static string s_sessionId;
        private static string s_sessionTicket;

        public static string LoggedInPlayFabId { get { return s_sessionId; } }

        public static void Reset()
        {
            lock (s_lock)
            {
                s_state = new State();
                s_sessionId = null;
                s_sessionTicket = null;
                string file = StateFile();
                if (file != null && File.Exists(file))
                {
                    File.Delete(file);
                }
            }
        }

        private static string StateFile()
        {
            string dir = HostSettings.GetPath("playfab.state.path", null);
            if (string.IsNullOrEmpty(dir))
            {
                return null;
            }
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, "playfab-state.json");
        }

        private static FileStream OpenLocked(string file)
        {
            for (int i = 0; ; i++)
            {
                try
                {
                    return new FileStream(file, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                }
                catch (IOException) when (i < 2000)
                {
                    Thread.Sleep(5);
                }
            }
        }

        // Runs body over the current state; with a state file, loads it first and saves it afterwards unless body failed.
        private static T Run<T>(Func<State, T> body)
        {
            lock (s_lock)
            {
                string file = StateFile();
                if (file == null)
                {
                    return body(s_state);
                }
                using (FileStream fs = OpenLocked(file))
                {
                    string json;
                    using (var reader = new StreamReader(fs, System.Text.Encoding.UTF8, false, 4096, true))
                    {
                        json = reader.ReadToEnd();
                    }
                    s_state = string.IsNullOrWhiteSpace(json) ? new State() : JsonConvert.DeserializeObject<State>(json);
                    T result = body(s_state);
                    fs.SetLength(0);
                    using (var writer = new StreamWriter(fs, new System.Text.UTF8Encoding(false), 4096, true))
                    {
                        writer.Write(JsonConvert.SerializeObject(s_state, Formatting.Indented));
                    }
                    return result;
                }
            }
        }

        // Answers one client call: body runs over the state (me is the signed-in player when login is required), and
        // its result or its Failure goes to the matching callback, synchronously, on the caller's thread.
        internal static void Call<R>(Action<R> ok, Action<PlayFabError> fail, object customData, bool login, Func<State, Player, R> body)
            where R : PlayFabResultCommon
        {
            if (login && s_sessionId == null)
            {
                // The service itself never sees such a call; this stub throws
                // InvalidOperationException where the SDK throws a PlayFabException.
                throw new InvalidOperationException("Must be logged in to call this method");
            }
            R result = null;
            PlayFabError error = null;
            try
            {
                result = Run(st =>
                {
                    Player me = null;
                    if (login && (me = Find(st, s_sessionId)) == null)
                    {
                        throw new Failure(PlayFabErrorCode.AccountNotFound, "User not found");
                    }
                    return body(st, me);
                });
            }
            catch (Failure f)
            {
                error = new PlayFabError
                {
                    HttpCode = 400,
                    HttpStatus = "BadRequest",
                    Error = f.Code,
                    ErrorMessage = f.Message,
                    CustomData = customData
                };
            }
            if (error != null)
            {
                Deliver(fail, error);
            }
            else
            {
                result.CustomData = customData;
                Deliver(ok, result);
            }
        }

        private static void Deliver<T>(Action<T> callback, T arg)
        {
            if (callback == null)
            {
                return;
            }
            try
            {
                callback(arg);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private static Player Find(State st, string playFabId)
        {
            return string.IsNullOrEmpty(playFabId) ? null : st.Players.Find(p => p.PlayFabId == playFabId);
        }

        private static Player FindOrFail(State st, string playFabId)
        {
            Player p = Find(st, playFabId);
            if (p == null)
            {
                throw new Failure(PlayFabErrorCode.AccountNotFound, "User not found");
            }
            return p;
        }

        private static Player FindByLink(State st, string kind, string id)
        {
            return st.Players.Find(p => p.Links.TryGetValue(kind, out string v) && v == id);
        }

        private static void Require(bool condition, string message)
        {
            if (!condition)
            {
                throw new Failure(PlayFabErrorCode.InvalidParams, message);
            }
        }

        private static string NewId(int length)
        {
            return Guid.NewGuid().ToString("N").Substring(0, length).ToUpperInvariant();
        }

        // Sign-in and links -----------------------------------------------------------------------------

        internal static void Login(string kind, string id, bool? createAccount, Action<LoginResult> ok, Action<PlayFabError> fail, object customData)
        {
            Call(ok, fail, customData, false, (st, _) =>
            {
                Require(!string.IsNullOrEmpty(id), kind + " is required");
                Player p = FindByLink(st, kind, id);
                bool created = false;
                if (p == null)
                {
                    if (createAccount != true)
                    {
                        throw new Failure(PlayFabErrorCode.AccountNotFound, "User not found");
                    }
                    p = new Player { PlayFabId = NewId(16) };
                    p.Links[kind] = id;
                    st.Players.Add(p);
                    created = true;
                }
                s_sessionId = p.PlayFabId;
                s_sessionTicket = p.PlayFabId + "-" + NewId(24);
                return new LoginResult { PlayFabId = p.PlayFabId, NewlyCreated = created, SessionTicket = s_sessionTicket };
            });
        }

        internal static void Link<R>(string kind, string id, bool? forceLink, Action<R> ok, Action<PlayFabError> fail, object customData)
            where R : PlayFabResultCommon, new()
        {
            Call(ok, fail, customData, true, (st, me) =>
            {
                Require(!string.IsNullOrEmpty(id), kind + " is required");
                Player owner = FindByLink(st, kind, id);
                if (owner != me)
                {
                    if (owner != null && forceLink != true)
                    {
                        throw new Failure(PlayFabErrorCode.LinkedAccountAlreadyClaimed, "Linked account already claimed");
                    }
                    if (me.Links.ContainsKey(kind) && forceLink != true)
                    {
                        throw new Failure(PlayFabErrorCode.AccountAlreadyLinked, "Account already linked");
                    }
                    if (owner != null)
                    {
                        owner.Links.Remove(kind);
                    }
                    me.Links[kind] = id;
                }
                return new R();
            });
        }

        internal static GetPlayFabIDsFromGameCenterIDsResult GameCenterIds(State st, List<string> ids)
        {
            return new GetPlayFabIDsFromGameCenterIDsResult
            {
                Data = (ids ?? new List<string>()).Select(id => new GameCenterPlayFabIdPair
                {
                    GameCenterId = id,
                    PlayFabId = FindByLink(st, "GameCenter", id)?.PlayFabId
                }).ToList()
            };
        }

        internal static GetPhotonAuthenticationTokenResult PhotonToken(string appId)
        {
            Require(!string.IsNullOrEmpty(appId), "PhotonApplicationId is required");
            // The token is built from the session ticket and the app id rather than issued by the
            // service.
            return new GetPhotonAuthenticationTokenResult { PhotonCustomAuthenticationToken = s_sessionTicket + "-" + appId };
        }

        // User data and statistics ----------------------------------------------------------------------

        internal static UpdateUserDataResult UpdateData(Player me, Dictionary<string, string> data)
        {
            if (data != null)
            {
                Require(data.Keys.All(k => !string.IsNullOrWhiteSpace(k)), "Data keys must not be empty");
                foreach (var kv in data)
                {
                    if (kv.Value == null)
                    {
                        me.Data.Remove(kv.Key);
                    }
                    else
                    {
                        me.Data[kv.Key] = new UserDataRecord { Value = kv.Value, LastUpdated = DateTime.UtcNow };
                    }
                }
            }
            return new UpdateUserDataResult();
        }

        internal static GetUserDataResult GetData(State st, Player me, string playFabId, List<string> keys)
        {
            // Another player's data comes back in full here, because records have no permission;
            // the service returns only that player's public keys.
            Player p = string.IsNullOrEmpty(playFabId) ? me : FindOrFail(st, playFabId);
            var data = new Dictionary<string, UserDataRecord>();
            foreach (var kv in p.Data)
            {
                if (keys == null || keys.Contains(kv.Key))
                {
                    data[kv.Key] = new UserDataRecord { Value = kv.Value.Value, LastUpdated = kv.Value.LastUpdated };
                }
            }
            return new GetUserDataResult { Data = data };
        }

        internal static UpdatePlayerStatisticsResult UpdateStats(Player me, List<StatisticUpdate> stats)
        {
            Require(stats != null && stats.Count > 0, "Statistics are required");
            Require(stats.All(s => !string.IsNullOrEmpty(s.StatisticName)), "StatisticName is required");
            foreach (StatisticUpdate s in stats)
            {
                me.Stats[s.StatisticName] = s.Value;
            }
            return new UpdatePlayerStatisticsResult();
        }

        internal static GetPlayerStatisticsResult GetStats(Player me, List<string> names)
        {
            return new GetPlayerStatisticsResult
            {
                Statistics = me.Stats.Where(kv => names == null || names.Contains(kv.Key))
                    .Select(kv => new StatisticValue { StatisticName = kv.Key, Value = kv.Value }).ToList()
            };
        }

        // Leaderboards ----------------------------------------------------------------------------------

        // The players among who have the statistic, by value descending (ties by PlayFabId), positions from 0.
        private static List<PlayerLeaderboardEntry> Board(IEnumerable<Player> among, string stat)
        {
            Require(!string.IsNullOrEmpty(stat), "StatisticName is required");
            int pos = 0;
            return among.Where(p => p.Stats.ContainsKey(stat))
                .OrderByDescending(p => p.Stats[stat]).ThenBy(p => p.PlayFabId, StringComparer.Ordinal)
                .Select(p => new PlayerLeaderboardEntry { PlayFabId = p.PlayFabId, DisplayName = p.DisplayName, StatValue = p.Stats[stat], Position = pos++ })
                .ToList();
        }

        internal static List<PlayerLeaderboardEntry> Leaderboard(State st, string stat, int start, int? max)
        {
            Require(start >= 0, "StartPosition must not be negative");
            // MaxResultsCount defaults to 10 as in the service, but here it is not capped at the
            // service's limit of 100.
            return Board(st.Players, stat).Skip(start).Take(max ?? 10).ToList();
        }

        // A window of max entries around the player; a player without the statistic is listed last with value 0.
        private static List<PlayerLeaderboardEntry> Around(List<PlayerLeaderboardEntry> board, Player p, int? max)
        {
            // The default of 10 matches the service, but no upper limit of 100 is applied here.
            int count = Math.Max(1, max ?? 10);
            int idx = board.FindIndex(e => e.PlayFabId == p.PlayFabId);
            if (idx < 0)
            {
                idx = board.Count;
                board.Add(new PlayerLeaderboardEntry { PlayFabId = p.PlayFabId, DisplayName = p.DisplayName, StatValue = 0, Position = idx });
            }
            int first = Math.Max(0, Math.Min(idx - count / 2, board.Count - count));
            return board.Skip(first).Take(count).ToList();
        }

        internal static List<PlayerLeaderboardEntry> LeaderboardAround(State st, Player me, string playFabId, string stat, int? max)
        {
            Player p = string.IsNullOrEmpty(playFabId) ? me : FindOrFail(st, playFabId);
            return Around(Board(st.Players, stat), p, max);
        }

        internal static List<PlayerLeaderboardEntry> FriendLeaderboardAround(State st, Player me, string playFabId, string stat, int? max)
        {
            Player p = string.IsNullOrEmpty(playFabId) ? me : FindOrFail(st, playFabId);
            var among = new List<Player> { p };
            among.AddRange(p.Friends.Select(id => Find(st, id)).Where(f => f != null));
            return Around(Board(among, stat), p, max);
        }

        // Display name and friends ----------------------------------------------------------------------

        internal static UpdateUserTitleDisplayNameResult SetDisplayName(Player me, string name)
        {
            // Only the length is checked; the service also refuses a name that another player of
            // the title already uses.
            Require(name != null && name.Length >= 3 && name.Length <= 25, "DisplayName must be 3 to 25 characters");
            me.DisplayName = name;
            return new UpdateUserTitleDisplayNameResult { DisplayName = name };
        }

        internal static AddFriendResult AddFriend(State st, Player me, string friendId)
        {
            Require(!string.IsNullOrEmpty(friendId), "FriendPlayFabId is required");
            Player friend = FindOrFail(st, friendId);
            Require(friend != me, "Cannot add yourself as a friend");
            if (me.Friends.Contains(friendId))
            {
                throw new Failure(PlayFabErrorCode.UsersAlreadyFriends, "Users are already friends");
            }
            me.Friends.Add(friendId);
            return new AddFriendResult { Created = true };
        }

        internal static RemoveFriendResult RemoveFriend(Player me, string friendId)
        {
            Require(!string.IsNullOrEmpty(friendId), "FriendPlayFabId is required");
            me.Friends.Remove(friendId);
            return new RemoveFriendResult();
        }

        internal static GetFriendsListResult FriendsList(State st, Player me)
        {
            return new GetFriendsListResult
            {
                Friends = me.Friends.Select(id => Find(st, id)).Where(f => f != null)
                    .Select(f => new FriendInfo { FriendPlayFabId = f.PlayFabId, TitleDisplayName = f.DisplayName }).ToList()
            };
        }
    }
}
