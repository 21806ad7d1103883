// Stand-in for the PlayFab SDK's PlayFabClientAPI: each call is answered by the in-process PlayFabLocalServer and its
// result or error callback runs synchronously on the calling (main) thread; nothing goes over the network.
using System;
using PlayFab.ClientModels;
using S = PlayFab.PlayFabLocalServer;

namespace PlayFab
{
    /// <summary>
    /// Each call is answered before it returns, whereas the SDK's calls return at once and run
    /// their callbacks later from its HTTP queue. A call that needs a login throws
    /// InvalidOperationException here when no one is signed in; the SDK throws a PlayFabException
    /// instead.
    /// </summary>
    public static class PlayFabClientAPI
    {
        // Sign-in and links
        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            // TitleId is ignored and never checked here; the SDK takes it from its settings when
            // the request has none, and throws when neither has one.
            S.Login("CustomId", request.CustomId, request.CreateAccount, resultCallback, errorCallback, customData);
        }

        public static void LoginWithAndroidDeviceID(LoginWithAndroidDeviceIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            // AndroidDevice and OS are ignored; only the device id is stored as the link.
            S.Login("AndroidDevice", request.AndroidDeviceId, request.CreateAccount, resultCallback, errorCallback, customData);
        }

        public static void LoginWithIOSDeviceID(LoginWithIOSDeviceIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            S.Login("IOSDevice", request.DeviceId, request.CreateAccount, resultCallback, errorCallback, customData);
        }

        public static void LoginWithGameCenter(LoginWithGameCenterRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            S.Login("GameCenter", request.PlayerId, request.CreateAccount, resultCallback, errorCallback, customData);
        }

        // The auth code stands for the Google account itself here; no Google server is asked.
        public static void LoginWithGoogleAccount(LoginWithGoogleAccountRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            S.Login("Google", request.ServerAuthCode, request.CreateAccount, resultCallback, errorCallback, customData);
        }

        public static void LinkCustomID(LinkCustomIDRequest request, Action<LinkCustomIDResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            S.Link("CustomId", request.CustomId, request.ForceLink, resultCallback, errorCallback, customData);
        }

        public static void LinkAndroidDeviceID(LinkAndroidDeviceIDRequest request, Action<LinkAndroidDeviceIDResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            // AndroidDevice is ignored; only the device id is stored as the link.
            S.Link("AndroidDevice", request.AndroidDeviceId, request.ForceLink, resultCallback, errorCallback, customData);
        }

        public static void LinkIOSDeviceID(LinkIOSDeviceIDRequest request, Action<LinkIOSDeviceIDResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            S.Link("IOSDevice", request.DeviceId, request.ForceLink, resultCallback, errorCallback, customData);
        }

        public static void LinkGameCenterAccount(LinkGameCenterAccountRequest request, Action<LinkGameCenterAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            S.Link("GameCenter", request.GameCenterId, request.ForceLink, resultCallback, errorCallback, customData);
        }

        public static void LinkGoogleAccount(LinkGoogleAccountRequest request, Action<LinkGoogleAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            S.Link("Google", request.ServerAuthCode, request.ForceLink, resultCallback, errorCallback, customData);
        }

        public static void GetPlayFabIDsFromGameCenterIDs(GetPlayFabIDsFromGameCenterIDsRequest request, Action<GetPlayFabIDsFromGameCenterIDsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            S.Call(resultCallback, errorCallback, customData, true, (st, me) => S.GameCenterIds(st, request.GameCenterIDs));
        }

        public static void GetPhotonAuthenticationToken(GetPhotonAuthenticationTokenRequest request, Action<GetPhotonAuthenticationTokenResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            S.Call(resultCallback, errorCallback, customData, true, (st, me) => S.PhotonToken(request.PhotonApplicationId));
        }

        // User data and statistics
        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            S.Call(resultCallback, errorCallback, customData, true, (st, me) => S.UpdateData(me, request.Data));
        }

        public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            S.Call(resultCallback, errorCallback, customData, true, (st, me) => S.GetData(st, me, request.PlayFabId, request.Keys));
        }

        public static void UpdatePlayerStatistics(UpdatePlayerStatisticsRequest request, Action<UpdatePlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            S.Call(resultCallback, errorCallback, customData, true, (st, me) => S.UpdateStats(me, request.Statistics));
        }

        public static void GetPlayerStatistics(GetPlayerStatisticsRequest request, Action<GetPlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            S.Call(resultCallback, errorCallback, customData, true, (st, me) => S.GetStats(me, request.StatisticNames));
        }

        public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            S.Call(resultCallback, errorCallback, customData, true, (st, me) => S.CloudScript(st, me, request.FunctionName, request.FunctionParameter));
        }

        // Leaderboards
        public static void GetLeaderboard(GetLeaderboardRequest request, Action<GetLeaderboardResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            S.Call(resultCallback, errorCallback, customData, true, (st, me) => new GetLeaderboardResult
            {
                Leaderboard = S.Leaderboard(st, request.StatisticName, request.StartPosition, request.MaxResultsCount)
            });
        }

        public static void GetLeaderboardAroundPlayer(GetLeaderboardAroundPlayerRequest request, Action<GetLeaderboardAroundPlayerResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            S.Call(resultCallback, errorCallback, customData, true, (st, me) => new GetLeaderboardAroundPlayerResult
            {
                Leaderboard = S.LeaderboardAround(st, me, request.PlayFabId, request.StatisticName, request.MaxResultsCount)
            });
        }

        public static void GetFriendLeaderboardAroundPlayer(GetFriendLeaderboardAroundPlayerRequest request, Action<GetFriendLeaderboardAroundPlayerResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            S.Call(resultCallback, errorCallback, customData, true, (st, me) => new GetFriendLeaderboardAroundPlayerResult
            {
                Leaderboard = S.FriendLeaderboardAround(st, me, request.PlayFabId, request.StatisticName, request.MaxResultsCount)
            });
        }

        // Display name and friends
        public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            S.Call(resultCallback, errorCallback, customData, true, (st, me) => S.SetDisplayName(me, request.DisplayName));
        }

        public static void AddFriend(AddFriendRequest request, Action<AddFriendResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            S.Call(resultCallback, errorCallback, customData, true, (st, me) => S.AddFriend(st, me, request.FriendPlayFabId));
        }

        public static void RemoveFriend(RemoveFriendRequest request, Action<RemoveFriendResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            S.Call(resultCallback, errorCallback, customData, true, (st, me) => S.RemoveFriend(me, request.FriendPlayFabId));
        }

        public static void GetFriendsList(GetFriendsListRequest request, Action<GetFriendsListResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            // IncludeFacebookFriends and IncludeSteamFriends are ignored; only friends added
            // through AddFriend are listed.
            S.Call(resultCallback, errorCallback, customData, true, (st, me) => S.FriendsList(st, me));
        }
    }
}
