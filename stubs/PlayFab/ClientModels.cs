// Stand-in for the PlayFab SDK's PlayFab.ClientModels: the request and result types of the client calls the game
// makes (sign-in and links, user data, statistics, leaderboards, friends, display name, cloud script, Photon token).
using System;
using System.Collections.Generic;
using PlayFab.SharedModels;

namespace PlayFab.ClientModels
{
    // Sign-in and account links
    public class LoginResult : PlayFabResultCommon
    {
        /// <summary>
        /// Carries only the player id, the new-account flag and the session ticket; the SDK's
        /// LoginResult also has fields such as EntityToken and LastLoginTime, which this stub
        /// lacks.
        /// </summary>
        public string PlayFabId;
        public bool NewlyCreated;
        public string SessionTicket;
    }

    public class LoginWithCustomIDRequest : PlayFabRequestCommon
    {
        public string TitleId;
        public bool? CreateAccount;
        public string CustomId;
    }

    public class LoginWithAndroidDeviceIDRequest : PlayFabRequestCommon
    {
        public string TitleId;
        public bool? CreateAccount;
        public string AndroidDeviceId;
        public string AndroidDevice;
        public string OS;
    }

    public class LoginWithIOSDeviceIDRequest : PlayFabRequestCommon
    {
        public string TitleId;
        public bool? CreateAccount;
        public string DeviceId;
    }

    public class LoginWithGameCenterRequest : PlayFabRequestCommon
    {
        public string TitleId;
        public bool? CreateAccount;
        public string PlayerId;
    }

    public class LoginWithGoogleAccountRequest : PlayFabRequestCommon
    {
        public string TitleId;
        public bool? CreateAccount;
        public string ServerAuthCode;
    }

    public class LinkCustomIDRequest : PlayFabRequestCommon
    {
        public string CustomId;
        public bool? ForceLink;
    }
    public class LinkCustomIDResult : PlayFabResultCommon { }

    public class LinkAndroidDeviceIDRequest : PlayFabRequestCommon
    {
        public string AndroidDeviceId;
        public string AndroidDevice;
        public bool? ForceLink;
    }
    public class LinkAndroidDeviceIDResult : PlayFabResultCommon { }

    public class LinkIOSDeviceIDRequest : PlayFabRequestCommon
    {
        public string DeviceId;
        public bool? ForceLink;
    }
    public class LinkIOSDeviceIDResult : PlayFabResultCommon { }

    public class LinkGameCenterAccountRequest : PlayFabRequestCommon
    {
        public string GameCenterId;
        public bool? ForceLink;
    }
    public class LinkGameCenterAccountResult : PlayFabResultCommon { }

    public class LinkGoogleAccountRequest : PlayFabRequestCommon
    {
        public string ServerAuthCode;
        public bool? ForceLink;
    }
    public class LinkGoogleAccountResult : PlayFabResultCommon { }

    public class GetPlayFabIDsFromGameCenterIDsRequest : PlayFabRequestCommon
    {
        public List<string> GameCenterIDs;
    }
    public class GameCenterPlayFabIdPair
    {
        public string GameCenterId;
        public string PlayFabId;
    }
    public class GetPlayFabIDsFromGameCenterIDsResult : PlayFabResultCommon
    {
        public List<GameCenterPlayFabIdPair> Data;
    }

    public class GetPhotonAuthenticationTokenRequest : PlayFabRequestCommon
    {
        public string PhotonApplicationId;
    }
    public class GetPhotonAuthenticationTokenResult : PlayFabResultCommon
    {
        public string PhotonCustomAuthenticationToken;
    }

    // User data
    public class UserDataRecord
    {
        /// <summary>
        /// Has no Permission field, so every record here is alike; in the SDK each record also says
        /// whether it is public or private.
        /// </summary>
        public string Value;
        public DateTime LastUpdated;
    }

    public class UpdateUserDataRequest : PlayFabRequestCommon
    {
        public Dictionary<string, string> Data;
    }
    public class UpdateUserDataResult : PlayFabResultCommon { }

    public class GetUserDataRequest : PlayFabRequestCommon
    {
        public string PlayFabId;
        public List<string> Keys;
    }
    public class GetUserDataResult : PlayFabResultCommon
    {
        public Dictionary<string, UserDataRecord> Data;
    }

    // Statistics
    public class StatisticUpdate
    {
        public string StatisticName;
        public int Value;
    }
    public class StatisticValue
    {
        /// <summary>
        /// The SDK's StatisticValue and StatisticUpdate also carry a statistic Version; these stubs
        /// have none, so versions are never tracked.
        /// </summary>
        public string StatisticName;
        public int Value;
    }

    public class UpdatePlayerStatisticsRequest : PlayFabRequestCommon
    {
        public List<StatisticUpdate> Statistics;
    }
    public class UpdatePlayerStatisticsResult : PlayFabResultCommon { }

    public class GetPlayerStatisticsRequest : PlayFabRequestCommon
    {
        public List<string> StatisticNames;
    }
    public class GetPlayerStatisticsResult : PlayFabResultCommon
    {
        public List<StatisticValue> Statistics;
    }

    // Leaderboards
    public class PlayerLeaderboardEntry
    {
        /// <summary>
        /// The SDK's entry also has a Profile field, which this stub lacks.
        /// </summary>
        public string PlayFabId;
        public string DisplayName;
        public int Position;
        public int StatValue;
    }

    public class GetLeaderboardRequest : PlayFabRequestCommon
    {
        public string StatisticName;
        public int StartPosition;
        public int? MaxResultsCount;
    }
    public class GetLeaderboardResult : PlayFabResultCommon
    {
        public List<PlayerLeaderboardEntry> Leaderboard;
    }

    public class GetLeaderboardAroundPlayerRequest : PlayFabRequestCommon
    {
        public string PlayFabId;
        public string StatisticName;
        public int? MaxResultsCount;
    }
    public class GetLeaderboardAroundPlayerResult : PlayFabResultCommon
    {
        public List<PlayerLeaderboardEntry> Leaderboard;
    }

    public class GetFriendLeaderboardAroundPlayerRequest : PlayFabRequestCommon
    {
        public string PlayFabId;
        public string StatisticName;
        public int? MaxResultsCount;
    }
    public class GetFriendLeaderboardAroundPlayerResult : PlayFabResultCommon
    {
        public List<PlayerLeaderboardEntry> Leaderboard;
    }

    // Display name
    public class UpdateUserTitleDisplayNameRequest : PlayFabRequestCommon
    {
        public string DisplayName;
    }
    public class UpdateUserTitleDisplayNameResult : PlayFabResultCommon
    {
        public string DisplayName;
    }

    // Friends
    public class FriendInfo
    {
        public string FriendPlayFabId;
        public string TitleDisplayName;
    }

    public class AddFriendRequest : PlayFabRequestCommon
    {
        public string FriendPlayFabId;
    }
    public class AddFriendResult : PlayFabResultCommon
    {
        public bool Created;
    }

    public class RemoveFriendRequest : PlayFabRequestCommon
    {
        public string FriendPlayFabId;
    }
    public class RemoveFriendResult : PlayFabResultCommon { }

    public class GetFriendsListRequest : PlayFabRequestCommon
    {
        public bool? IncludeFacebookFriends;
        public bool? IncludeSteamFriends;
    }
    public class GetFriendsListResult : PlayFabResultCommon
    {
        public List<FriendInfo> Friends;
    }

    // Cloud script
    public class ExecuteCloudScriptRequest : PlayFabRequestCommon
    {
        public string FunctionName;
        public object FunctionParameter;
    }

    public class LogStatement
    {
        public string Level;
        public string Message;
    }

    public class ScriptExecutionError
    {
        public string Error;
        public string Message;
        public string StackTrace;
    }

    public class ExecuteCloudScriptResult : PlayFabResultCommon
    {
        /// <summary>
        /// The SDK's result also reports execution metrics and the script Revision; this stub keeps
        /// only the name, result, logs and error.
        /// </summary>
        public string FunctionName;
        public object FunctionResult;
        public List<LogStatement> Logs;
        public ScriptExecutionError Error;
    }
}
