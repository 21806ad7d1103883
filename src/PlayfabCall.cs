/*
 * Sends PlayFab client calls from the public wrappers through one generic call method. That method
 * names each call after its wrapper, looks up an optional write-lock key and wraps the request in
 * an ActionHolder. call_impl then drops the action during a network error, hands it to the
 * Scheduler under its lock key, or runs it at once. onSuccess and onFailure log the result,
 * release the lock and then run the caller's callback; failures are also stored for
 * RetryFailedActions and passed to checkPlayfabError.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;
using PlayFab;
using PlayFab.ClientModels;

public static class PlayfabCall {

	/// <summary>
	/// The signature matches the PlayFabClientAPI methods, so each wrapper can pass the API method
	/// group directly as pfCall; customData is never supplied here.
	/// </summary>
	public delegate void pfDel<in REQ, RESP>(REQ request, Action<RESP> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		where RESP : PlayFab.SharedModels.PlayFabResultCommon;

	/// <summary>
	/// Returns silently for HTTP 400 and for the three listed PlayFab error codes. Any other non-OK
	/// HTTP code is logged with each non-empty ErrorDetails message on its own line and, unless
	/// skippable is true, reported to GameController.HttpErrorOccured. An error carrying HTTP 200
	/// does nothing.
	/// </summary>
	public static void checkPlayfabError(PlayFabError e, string fname, bool skippable = false)
	{
		if (e.HttpCode == 400 || (int)e.Error == 1184 || (int)e.Error == 1011 || (int)e.Error == 1001) {
			return;
		}
		if (e.HttpCode != (int) System.Net.HttpStatusCode.OK) {
			string s = string.Empty;
			if(e.ErrorDetails != null){
				foreach (KeyValuePair<string, List<string>> pair in e.ErrorDetails) {
					if (pair.Value != null) {
						foreach (string msg in pair.Value) {
							if (!String.IsNullOrEmpty(msg)) {
								s += msg+'\n';
							}
						}
					}	
				}
			}
			PSLog.Network.E("Playfab http call "+fname+" error code "+e.HttpCode+" pfaberror "+e.Error+"\n\tmessage "+e.ErrorMessage+"\n"+s);
			if (!skippable)
			{
				Singleton<GameController>.instance.HttpErrorOccured((System.Net.HttpStatusCode)e.HttpCode);
			}
		}
	}

	/// <summary>
	/// Reports the lock complete before the caller's success code runs, so any follow-up call that
	/// code starts comes after the release.
	/// </summary>
	private static void onSuccess(Action succ, string fnName, ActionHolder actionHolder)
	{
		PSLog.Game.N("{0} returned OK", fnName);
		if (!string.IsNullOrEmpty(actionHolder.writeLock))
		{
			Singleton<Scheduler>.instance.CompletedAction(actionHolder.writeLock);
		}
		succ();
	}

	/// <summary>
	/// Order matters: the holder is stored for retry and the error is checked, which may notify
	/// GameController, before the lock is released and fail runs. Every failure is stored,
	/// including the codes that checkPlayfabError ignores.
	/// </summary>
	private static void onFailure(Action<PlayFabError> fail, string fnName, PlayFabError e, ActionHolder actionHolder)
	{
		PSLog.Game.W("{0} returned error {1}", fnName, e.ErrorMessage);
		m_FailedActions.Add(actionHolder);
		checkPlayfabError(e, fnName);
		if (!string.IsNullOrEmpty(actionHolder.writeLock))
		{
			Singleton<Scheduler>.instance.CompletedAction(actionHolder.writeLock);
		}
		fail(e);
	}

	/// <summary>
	/// Takes a copy and clears the list before re-running, so holders that fail again are added to
	/// a fresh list rather than the one being enumerated. Retries reuse each holder's original
	/// action and lock key.
	/// </summary>
	private static void RetryFailedActions()
	{
		List<ActionHolder> failedActions = new List<ActionHolder>(m_FailedActions);
		m_FailedActions.Clear();
		foreach(var a in failedActions)
		{
			call_impl(a);
		}
	}

	/// <summary>
	/// Pairs the deferred API invocation with its lock key; the same instance reaches onSuccess and
	/// onFailure, so they know which lock to release and what to retry.
	/// </summary>
	private sealed class ActionHolder
	{
		public Action action;
		public string writeLock;
		public ActionHolder () { }
		public void Setup(Action a, string wl)
		{
			action = a;
			writeLock = wl;
		}
	}

	private static List<ActionHolder> m_FailedActions = new List<ActionHolder>();

	/// <summary>
	/// During a network error the action is dropped: neither callback runs, no lock is taken or
	/// released, and it is not added to m_FailedActions.
	/// </summary>
	private static void call_impl(ActionHolder a)
	{
		if (Singleton<GameController>.instance.isNetworkError())
		{
			PSLog.Game.W("Not calling a pfab action due to network error.");
			return;
		}

		if (!string.IsNullOrEmpty(a.writeLock))
		{
			Singleton<Scheduler>.instance.EnqueueAction(a.writeLock, a.action);
		}
		else
		{
			a.action();
		}
	}

	/// <summary>
	/// Keys must equal the wrapper method names, because call gets fname by reflection. Calls
	/// missing from this table get no lock and run directly.
	/// </summary>
	private static readonly Dictionary<string, string> m_PlayfabMutex = new Dictionary<string, string>
	{
		{ "UpdateUserData", PlayfabDBWrite },
		{ "UpdateUserStatistics", PlayfabDBWrite },
		{ "ExecuteCloudScript", PlayfabDBWrite },
		{ "UpdatePlayerStatistics", PlayfabDBWrite },
	};

	/// <summary>
	/// Example: UpdateUserData gives writeLock "PlayfabDBWrite" and goes to the Scheduler;
	/// GetUserData gives null and runs immediately inside call_impl.
	/// </summary>
	private static void call<REQ, RESP>(string fname, REQ req, Action<RESP> succ, Action<PlayFabError> fail, pfDel<REQ,RESP> pfCall)
		where RESP : PlayFab.SharedModels.PlayFabResultCommon
	{
		string writeLock = null;
		if (m_PlayfabMutex.ContainsKey(fname))
		{
			writeLock = m_PlayfabMutex[fname];
		}

		PSLog.Network.N("Pfab call: "+fname+(writeLock != null ? " lock: "+writeLock : string.Empty));
		
		ActionHolder wrap = new ActionHolder();
		// The lambdas capture wrap itself, so the holder passed to onSuccess and onFailure is the
		// same object stored for retry.
		wrap.Setup(() => {
			pfCall(
				req,
				(RESP result) => onSuccess(()=>succ(result), fname, wrap),
				(PlayFabError error) => onFailure(fail, fname, error, wrap));
		}, writeLock);
		
		call_impl(wrap);
	}

	private const string PlayfabDBWrite = "PlayfabDBWrite";

	// Login ------------------
	public static void LoginWithCustomID(LoginWithCustomIDRequest req, Action<LoginResult>  succ, Action<PlayFabError> fail)
	{
		// GetCurrentMethod().Name yields "LoginWithCustomID" here; every wrapper relies on this so
		// fname matches the m_PlayfabMutex keys, and renaming a wrapper changes its lock lookup.
		call(MethodBase.GetCurrentMethod().Name, req, succ, fail, PlayFab.PlayFabClientAPI.LoginWithCustomID);
	}

	public static void LinkCustomID(LinkCustomIDRequest req, Action<LinkCustomIDResult>  succ, Action<PlayFabError> fail)
	{
		call(MethodBase.GetCurrentMethod().Name, req, succ, fail, PlayFab.PlayFabClientAPI.LinkCustomID);
	}	

	public static void LoginWithGoogleAccount(LoginWithGoogleAccountRequest req, Action<LoginResult>  succ, Action<PlayFabError> fail)
	{
		call(MethodBase.GetCurrentMethod().Name, req, succ, fail, PlayFab.PlayFabClientAPI.LoginWithGoogleAccount);
	}

	public static void LinkGoogleAccount(LinkGoogleAccountRequest req, Action<LinkGoogleAccountResult>  succ, Action<PlayFabError> fail)
	{
		call(MethodBase.GetCurrentMethod().Name, req, succ, fail, PlayFab.PlayFabClientAPI.LinkGoogleAccount);
	}

	public static void LoginWithAndroidDeviceID(LoginWithAndroidDeviceIDRequest req, Action<LoginResult>  succ, Action<PlayFabError> fail)
	{
		call(MethodBase.GetCurrentMethod().Name, req, succ, fail, PlayFab.PlayFabClientAPI.LoginWithAndroidDeviceID);
	}

	public static void LinkAndroidDeviceID(LinkAndroidDeviceIDRequest req, Action<LinkAndroidDeviceIDResult>  succ, Action<PlayFabError> fail)
	{
		call(MethodBase.GetCurrentMethod().Name, req, succ, fail, PlayFab.PlayFabClientAPI.LinkAndroidDeviceID);
	}

	public static void LoginWithIOSDeviceID(LoginWithIOSDeviceIDRequest req, Action<LoginResult>  succ, Action<PlayFabError> fail)
	{
		call(MethodBase.GetCurrentMethod().Name, req, succ, fail, PlayFab.PlayFabClientAPI.LoginWithIOSDeviceID);
	}

	public static void LinkIOSDeviceID(LinkIOSDeviceIDRequest req, Action<LinkIOSDeviceIDResult>  succ, Action<PlayFabError> fail)
	{
		call(MethodBase.GetCurrentMethod().Name, req, succ, fail, PlayFab.PlayFabClientAPI.LinkIOSDeviceID);
	}

	public static void LoginWithGameCenter(LoginWithGameCenterRequest req, Action<LoginResult>  succ, Action<PlayFabError> fail)
	{
		call(MethodBase.GetCurrentMethod().Name, req, succ, fail, PlayFab.PlayFabClientAPI.LoginWithGameCenter);
	}

	public static void LinkGameCenterAccount(LinkGameCenterAccountRequest req, Action<LinkGameCenterAccountResult>  succ, Action<PlayFabError> fail)
	{
		call(MethodBase.GetCurrentMethod().Name, req, succ, fail, PlayFab.PlayFabClientAPI.LinkGameCenterAccount);
	}

	// Data -------------------
	public static void UpdateUserData(UpdateUserDataRequest req, Action<UpdateUserDataResult> succ, Action<PlayFabError> fail)
	{
		// Listed in m_PlayfabMutex, so this runs through the Scheduler under the PlayfabDBWrite
		// key.
		call(MethodBase.GetCurrentMethod().Name, req, succ, fail, PlayFab.PlayFabClientAPI.UpdateUserData);
	}

	public static void GetUserData(GetUserDataRequest req, Action<GetUserDataResult> succ, Action<PlayFabError> fail)
	{
		call(MethodBase.GetCurrentMethod().Name, req, succ, fail, PlayFab.PlayFabClientAPI.GetUserData);
	}

	public static void UpdatePlayerStatistics(UpdatePlayerStatisticsRequest req, Action<UpdatePlayerStatisticsResult> succ, Action<PlayFabError> fail)
	{
		call(MethodBase.GetCurrentMethod().Name, req, succ, fail, PlayFab.PlayFabClientAPI.UpdatePlayerStatistics);
	}

	public static void GetPlayerStatistics(GetPlayerStatisticsRequest req, Action<GetPlayerStatisticsResult> succ, Action<PlayFabError> fail)
	{
		call(MethodBase.GetCurrentMethod().Name, req, succ, fail, PlayFab.PlayFabClientAPI.GetPlayerStatistics);
	}

	public static void ExecuteCloudScript(ExecuteCloudScriptRequest req, Action<ExecuteCloudScriptResult> succ, Action<PlayFabError> fail)
	{
		// Shares the PlayfabDBWrite key with UpdateUserData and UpdatePlayerStatistics.
		call(MethodBase.GetCurrentMethod().Name, req, succ, fail, PlayFab.PlayFabClientAPI.ExecuteCloudScript);
	}

	public static void GetLeaderboard(GetLeaderboardRequest req, Action<GetLeaderboardResult> succ, Action<PlayFabError> fail)
	{
		call(MethodBase.GetCurrentMethod().Name, req, succ, fail, PlayFab.PlayFabClientAPI.GetLeaderboard);
	}

	// Users ------------------
	public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest req, Action<UpdateUserTitleDisplayNameResult>  succ, Action<PlayFabError> fail)
	{
		call(MethodBase.GetCurrentMethod().Name, req, succ, fail, PlayFab.PlayFabClientAPI.UpdateUserTitleDisplayName);
	}

	// Meta ------------------
	public static void GetFriendLeaderboardAroundPlayer(GetFriendLeaderboardAroundPlayerRequest req, Action<GetFriendLeaderboardAroundPlayerResult>  succ, Action<PlayFabError> fail)
	{
		call(MethodBase.GetCurrentMethod().Name, req, succ, fail, PlayFab.PlayFabClientAPI.GetFriendLeaderboardAroundPlayer);
	}

	public static void GetLeaderboardAroundPlayer(GetLeaderboardAroundPlayerRequest req, Action<GetLeaderboardAroundPlayerResult>  succ, Action<PlayFabError> fail)
	{
		call(MethodBase.GetCurrentMethod().Name, req, succ, fail, PlayFab.PlayFabClientAPI.GetLeaderboardAroundPlayer);
	}

	public static void GetPlayFabIDsFromGameCenterIDs(GetPlayFabIDsFromGameCenterIDsRequest req, Action<GetPlayFabIDsFromGameCenterIDsResult>  succ, Action<PlayFabError> fail)
	{
		call(MethodBase.GetCurrentMethod().Name, req, succ, fail, PlayFab.PlayFabClientAPI.GetPlayFabIDsFromGameCenterIDs);
	}

	// Friends -------------------
	public static void AddFriend(AddFriendRequest req, Action<AddFriendResult> succ, Action<PlayFabError> fail)
	{
		call(MethodBase.GetCurrentMethod().Name, req, succ, fail, PlayFab.PlayFabClientAPI.AddFriend);
	}

	public static void RemoveFriend(RemoveFriendRequest req, Action<RemoveFriendResult> succ, Action<PlayFabError> fail)
	{
		call(MethodBase.GetCurrentMethod().Name, req, succ, fail, PlayFab.PlayFabClientAPI.RemoveFriend);
	}

	public static void GetFriendsList(GetFriendsListRequest req, Action<GetFriendsListResult> succ, Action<PlayFabError> fail)
	{
		// Not in m_PlayfabMutex, so it runs directly unless a network error is flagged.
		call(MethodBase.GetCurrentMethod().Name, req, succ, fail, PlayFab.PlayFabClientAPI.GetFriendsList);
	}
}
