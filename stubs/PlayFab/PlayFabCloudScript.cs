// Stand-in for the title's cloud script functions run by PlayFabClientAPI.ExecuteCloudScript: each function the game
// names is answered plainly from the local PlayFab state (server time, player ids, alliance statistics, matchmaking).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;

namespace PlayFab
{
    public static partial class PlayFabLocalServer
    {
        private const string AllianceWeeklyPrefix = "all_weekly";

        internal static ExecuteCloudScriptResult CloudScript(State st, Player me, string name, object parameter)
        {
            JObject args = parameter == null ? new JObject()
                : parameter as JObject ?? (parameter is string s ? JObject.Parse(s) : JObject.FromObject(parameter));
            var result = new ExecuteCloudScriptResult { FunctionName = name, Logs = new List<LogStatement>() };
            try
            {
                switch (name)
                {
                    case "GetTimeSeconds":
                        result.FunctionResult = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                        break;
                    case "GetUserID":
                        result.FunctionResult = (long)Uid(Find(st, Str(args, "name")));
                        break;
                    case "TransferLeadership":
                        TransferLeadership(st, me, Str(args, "pfid"), result);
                        break;
                    case "WonMedalsForAlliance":
                        WonMedalsForAlliance(st, args, result);
                        break;
                    case "ScavengerResbaseConquered":
                        Require(!string.IsNullOrEmpty(Str(args, "statname")), "statname is required");
                        me.Stats[Str(args, "statname")] = (int)Num(args, "medals");
                        break;
                    case "MatchmakingResource":
                    case "FindNewOpponentResource":
                    {
                        var exclude = new HashSet<string>(Strs(args, "pfidlist"));
                        if (name == "FindNewOpponentResource" && !string.IsNullOrEmpty(Str(args, "previousPlayer")))
                        {
                            exclude.Add(Str(args, "previousPlayer"));
                        }
                        result.FunctionResult = Match(st, me, Str(args, "stat"), Num(args, "medals"), exclude, (uint)Num(args, "uid"));
                        break;
                    }
                    case "MatchmakingColony":
                        result.FunctionResult = Match(st, me, "pdr", Num(args, "par"), new HashSet<string>(Strs(args, "pfidList")), 0);
                        break;
                    default:
                        result.Error = new ScriptExecutionError
                        {
                            Error = "CloudScriptNotFound",
                            Message = "No function named " + name + " was found to execute"
                        };
                        break;
                }
            }
            catch (Failure f)
            {
                // A function that throws answers with a script error, not a failed call.
                result.Error = new ScriptExecutionError { Error = "JavascriptException", Message = f.Message };
            }
            return result;
        }

        private static string Str(JObject args, string key)
        {
            JToken t = args[key];
            return t == null || t.Type == JTokenType.Null ? null : t.ToString();
        }

        private static long Num(JObject args, string key)
        {
            JToken t = args[key];
            return t == null || t.Type == JTokenType.Null ? 0 : t.Value<long>();
        }

        private static List<string> Strs(JObject args, string key)
        {
            return args[key] is JArray a ? a.Select(t => t.ToString()).ToList() : new List<string>();
        }

        private static void Log(ExecuteCloudScriptResult result, string message)
        {
            result.Logs.Add(new LogStatement { Level = "Info", Message = message });
        }

        // The game's player id of a PlayFab player: its "uid" user data, else its "uid" statistic, else 0.
        private static uint Uid(Player p)
        {
            if (p == null)
            {
                return 0;
            }
            if (p.Data.TryGetValue("uid", out UserDataRecord r) && uint.TryParse(r.Value, out uint uid))
            {
                return uid;
            }
            return p.Stats.TryGetValue("uid", out int v) ? (uint)v : 0;
        }

        // Alliance competition standings are statistics on the leader's account; they move to the new leader (added to
        // what it has), or are dropped when no new leader is named.
        private static void TransferLeadership(State st, Player me, string newLeaderId, ExecuteCloudScriptResult result)
        {
            Player newLeader = string.IsNullOrEmpty(newLeaderId) ? null : FindOrFail(st, newLeaderId);
            foreach (string stat in me.Stats.Keys.Where(k => k.StartsWith(AllianceWeeklyPrefix, StringComparison.Ordinal)).ToList())
            {
                if (newLeader != null && newLeader != me)
                {
                    newLeader.Stats[stat] = (newLeader.Stats.TryGetValue(stat, out int v) ? v : 0) + me.Stats[stat];
                    me.Stats.Remove(stat);
                }
                else if (newLeader == null)
                {
                    me.Stats.Remove(stat);
                }
            }
            Log(result, "Leadership moved to " + (newLeader != null ? newLeader.PlayFabId : "nobody"));
        }

        // Adds the medals to the alliance leader's weekly statistic when they count toward this week's competition.
        private static void WonMedalsForAlliance(State st, JObject args, ExecuteCloudScriptResult result)
        {
            Player leader = Find(st, Str(args, "allianceLeadersPfid"));
            if (leader == null)
            {
                Log(result, "Alliance leader not found");
                return;
            }
            if (args["toWeekCompetition"]?.Type != JTokenType.Boolean || !args["toWeekCompetition"].Value<bool>())
            {
                Log(result, "Not in this week's competition");
                return;
            }
            string stat = AllianceWeeklyPrefix + Str(args, "statname");
            int total = (leader.Stats.TryGetValue(stat, out int v) ? v : 0) + (int)Num(args, "medals");
            leader.Stats[stat] = total;
            result.FunctionResult = (long)total;
        }

        // Names the known player whose statistic is nearest the rating, leaving out the caller, the excluded ids and
        // players without a game player id; null when there is none.
        private static object Match(State st, Player me, string stat, long rating, HashSet<string> exclude, uint excludeUid)
        {
            Require(!string.IsNullOrEmpty(stat), "stat is required");
            Player best = null;
            long bestDiff = long.MaxValue;
            foreach (Player p in st.Players)
            {
                uint uid = Uid(p);
                if (p == me || exclude.Contains(p.PlayFabId) || uid == 0 || uid == excludeUid || !p.Stats.TryGetValue(stat, out int v))
                {
                    continue;
                }
                long diff = Math.Abs(v - rating);
                if (diff < bestDiff)
                {
                    best = p;
                    bestDiff = diff;
                }
            }
            // No one to match answers an error code (MMAnswer.err); the game then takes a scavenger.
            return best == null ? new JObject { ["uid"] = 0, ["err"] = 1 } : new JObject { ["pfid"] = best.PlayFabId, ["uid"] = Uid(best), ["err"] = 0 };
        }
    }
}
