/*
 * Wraps the PlayFab client for this game: logging in by custom ID, Game Center ID or device ID,
 * linking those IDs, and the post-login setup. After any successful login, onLoginSuccess stores
 * PlayFabId, starts a server-time check and runs PfabInit. PfabInit writes starting stats and
 * requests a Photon token, then CallFinished holds the caller's completion until the time check
 * settles. The remaining methods call Cloud Script functions for matchmaking, leadership and
 * alliance medals, read and write statistics and leaderboards, and manage friends. Session state
 * shared between them includes PlayFabId, serverTimeConfirmed, the cached friend list and the last
 * uploaded medals and rank.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;
using Amazon.DynamoDBv2;

using System.Linq;
using Fabric.Crashlytics;

/// <summary>
/// Singleton holding the PlayFab session state; every login path funnels into onLoginSuccess, so
/// the fields below are set there and read by the later calls.
/// </summary>
public class CWPlayFab : Singleton<CWPlayFab>
{
	/// <summary>
	/// Set from the login result in onLoginSuccess; LeaderboardMatchmaking puts it in the exclusion
	/// list sent to the resource matchmaking script.
	/// </summary>
	public string PlayFabId;
	/// <summary>
	/// Filled only when the Photon token request in PfabInit succeeds, just before the chat
	/// controller connects; a failed request leaves the earlier value in place.
	/// </summary>
	public string PhotonToken;

    /// <summary>
    /// Zero is also what GetUserId passes to its callback when the Cloud Script call fails.
    /// </summary>
    public const int NoUID = 0;

    /// <summary>
    /// State of the server-time check started at each login; CallFinished reads it to decide
    /// whether to finish, wait or report a lost connection.
    /// </summary>
    protected enum eServerTime
    {
        NOT_CONFIRMED,
        VALID,
        INVALID
    }
    /// <summary>
    /// UploadMedals compares the Radar special building level against this; with the value 2, a
    /// player at Radar level 1 uploads only the rvp statistic, while level 2 or higher also uploads
    /// vp and pdr.
    /// </summary>
    public static int PVPEnabledAtRadarLevel = 2;
    /// <summary>
    /// Reset to NOT_CONFIRMED at every login and then set by the GetServerTime callback;
    /// CallFinished polls it.
    /// </summary>
    protected eServerTime serverTimeConfirmed;
    /// <summary>
    /// When true, the next login is handled as a new account even if PlayFab reports an existing
    /// one; PfabInit clears it so only one login is affected.
    /// </summary>
    public bool ForceNewUser = false;
    /// <summary>
    /// Copied into PlayFabSettings.TitleId by the login methods and by LinkDeviceID before their
    /// requests are built.
    /// </summary>
    public static string PrefabGameTitleId = "595D";

    /// <summary>
    /// Holds the value sent by the last UploadMedals upload, so an unchanged value is not sent
    /// again.
    /// </summary>
    protected int lastUploadedMedals = -1;
    /// <summary>
    /// Since currentRank is a byte it can never equal -1, so the first UploadMedals call after
    /// construction always uploads.
    /// </summary>
    protected int lastUploadedRank = -1;

    #region COMMON STUFF
    /// <summary>
    /// Cached friends of the current player, replaced as a whole by refreshFriendList; empty until
    /// the first successful response.
    /// </summary>
    List<PlayFab.ClientModels.FriendInfo> m_friendList = new List<PlayFab.ClientModels.FriendInfo>();
    /// <summary>
    /// Asynchronous; isFriend answers from the previous list until the response arrives, and a
    /// failed request leaves the cache unchanged because GetFriendsList ignores errors.
    /// </summary>
    public void refreshFriendList()
    {
        GetFriendsList(res => {
            m_friendList = res.Friends;
        });
    }

    /// <summary>
    /// Answers from the cached list only, by linear search on FriendPlayFabId; null or empty IDs
    /// are never friends.
    /// </summary>
    public bool isFriend(string playfabId)
    {
        if(string.IsNullOrEmpty(playfabId))
        {
            return false;
        }
        return m_friendList.Find(a => a.FriendPlayFabId == playfabId) != null;
    }
    public delegate void d_profile(MyPlayerProfileTable mppt);
    /// <summary>
    /// Two chained lookups: the PlayFab ID is first resolved to a PlayfabIDConversion record, whose
    /// playerid then keys the MyPlayerProfileTable load. The callback runs exactly once, with the
    /// profile, or with null if either load throws or finds nothing.
    /// </summary>
    public void GetPlayerProfileByPfid(string pfid, d_profile cb)
    {
        Singleton<AmazonCloud>.instance.loadAsync<PlayfabIDConversion, string>(pfid, (res, pfid2) =>
        {
            if (res.Exception == null && res.Result != null)
            {
                Singleton<AmazonCloud>.instance.loadAsync<MyPlayerProfileTable, uint>(res.Result.playerid, (res2, pid) =>
                {
                    if (res2.Exception == null && res2.Result != null)
                    {
                        cb(res2.Result);
                    }
                    else
                    {
                        cb(null);
                    }
                });
            }
            else
            {
                cb(null);
            }
        });
    }
    /// <summary>
    /// Sets the title ID, then logs in with the custom ID. On success the callback gets null, but
    /// only after onLoginSuccess and CallFinished let it through, which waits for the server-time
    /// check. On failure the error is logged at error level when account creation was asked for,
    /// otherwise as a warning, and is passed to the callback.
    /// </summary>
    public void LoginWithCustomId(string customId, uint playerid, bool createAccountIfRequired, Action<PlayFabError> callback)
    {
        PlayFabSettings.TitleId = PrefabGameTitleId;
        var request = new LoginWithCustomIDRequest
        {
            TitleId = PlayFabSettings.TitleId,
            CreateAccount = createAccountIfRequired,
            CustomId = customId
        };

        PlayfabCall.LoginWithCustomID(request, result =>
        {
            onLoginSuccess(result, playerid, () => { callback(null); });
        }, error =>
        {
            if (createAccountIfRequired)
            {
                Debug.LogError("Error logging in player with custom ID: " + error.ErrorMessage);
            }
            else
            {
                Debug.LogWarning("Error logging in player with custom ID: " + error.ErrorMessage);
            }
            callback(error);
        });
    }
    #endregion

    #region UNITY SOCIAL ID
    /// <summary>
    /// Logs in with the Unity social ID sent as a PlayFab custom ID. It passes 0 as playerid, so
    /// PfabInit writes a uid of 0 into the statistics, and for new accounts into user data as well.
    /// The callback follows the same null-on-success, error-on-failure rule as LoginWithCustomId.
    /// </summary>
    public void LoginWithUnitySocialID(string unitySocialID, bool createAccountIfRequired, Action<PlayFabError> callback)
    {
        PlayFabSettings.TitleId = PrefabGameTitleId;
        PSLog.Game.V("Playfab.LoginWithUnitySocialID: "+ unitySocialID+" titleId: "+PrefabGameTitleId);
        var request = new LoginWithCustomIDRequest()
        {
            TitleId = PlayFabSettings.TitleId,
            CreateAccount = createAccountIfRequired,
            CustomId = unitySocialID
        };
        PlayfabCall.LoginWithCustomID(request, result => {
            Debug.Log("Player LogIn completed succesfully with Unity Social ID: " + unitySocialID);
            onLoginSuccess(result, 0, () => {callback(null);});
            PSLog.Game.V("onLoginSuccessReturned");
        }, error => 
         {

            if(createAccountIfRequired)
            {
                Debug.LogError("Player Login Failed with Unity Social ID: " + unitySocialID + " - " + error.ErrorMessage);
            }

            else
            {
                Debug.LogWarning("Player Login Failed with Unity Social ID: " + unitySocialID + " - " + error.ErrorMessage);
            }

            callback(error);
            PSLog.Game.V("onLoginSuccessReturned");
        });
    }

    /// <summary>
    /// Links the Unity social ID, as a custom ID, to the account already logged in; ForceLink is
    /// not set in the request.
    /// </summary>
    public void LinkUnitySocialID(string unitySocialID, Action<PlayFabError> callback)
    {
        var request = new LinkCustomIDRequest() { CustomId = unitySocialID };
        // The callback receives null on success or the error on failure.
        PlayfabCall.LinkCustomID(request, result =>
            {
                Debug.Log("Linking completed succesfully with Unity Social ID: " + unitySocialID);
                callback(null);
            }, error => 
            {
                Debug.LogError("Linking Failed with Unity Social ID: " + unitySocialID + " - " + error.ErrorMessage );
                callback(error);
            });
    }
    #endregion

    #region GAME CENTER
    /// <summary>
    /// Same flow as LoginWithUnitySocialID, but uses PlayFab's Game Center login with the given ID
    /// as PlayerId; playerid 0 is passed on to onLoginSuccess.
    /// </summary>
    public void LoginWithGameCenter(string gameCenterID, bool createAccountIfRequired, Action<PlayFabError> callback)
    {
        PlayFabSettings.TitleId = PrefabGameTitleId;
        PSLog.Game.V("Playfab.LoginWithGameCenterID: "+ gameCenterID+" titleId: "+PrefabGameTitleId);
        var request = new LoginWithGameCenterRequest()
        {
            TitleId = PlayFabSettings.TitleId,
            CreateAccount = createAccountIfRequired,
            PlayerId = gameCenterID
        };
        PlayfabCall.LoginWithGameCenter(request, result => {
            PSLog.Network.N("Player LogIn completed succesfully with GameCenter ID: " + gameCenterID);
            onLoginSuccess(result, 0, () => {callback(null);});
            PSLog.Game.V("onLoginSuccessReturned succ");
        }, error =>
            {

                if(createAccountIfRequired)
                {
                    PSLog.Game.E("Player Login Failed with GameCenter ID: " + gameCenterID + " - " + error.ErrorMessage);
                }

                else
                {
                    PSLog.Game.W("Player Login Failed with GameCenter ID: " + gameCenterID + " - " + error.ErrorMessage);
                }

                callback(error);
                PSLog.Game.V("onLoginSuccessReturned fail");
            });
    }
    #endregion

    #region DEVICE ID
    /// <summary>
    /// Always sends an Android device ID request, whatever the platform, with the device model and
    /// the OS string; playerid 0 is passed on to onLoginSuccess.
    /// </summary>
    public void LoginWithDeviceID(bool createAccountIfRequired, Action<PlayFabError> callback)
    {
        PlayFabSettings.TitleId = PrefabGameTitleId;
        string device_id = CWUtil.GetDeviceUniqueIdentifier();   // not reliable, as it can be different value on every build or on every install, unless it is hardware...
        string model = SystemInfo.deviceModel;
        var request = new LoginWithAndroidDeviceIDRequest()
        {
            AndroidDeviceId = device_id,
            AndroidDevice = model,
            TitleId = PlayFabSettings.TitleId,
            CreateAccount = createAccountIfRequired,
            OS = SystemInfo.operatingSystem
        };
        PlayfabCall.LoginWithAndroidDeviceID(request, result => {
            Debug.Log("Player LogIn completed succesfully with Device ID: " + device_id);
            onLoginSuccess(result, 0, () => {callback(null);});
        }, error =>
            {

                if(createAccountIfRequired)
                {
                    PSLog.Game.E("Player Login Failed with Device ID: " + device_id + " - " + error.ErrorMessage);
                }

                else
                {
                    PSLog.Game.W("Player Login Failed with Device ID: " + device_id + " - " + error.ErrorMessage);
                }


                callback(error);
            });
    }
    #endregion

    #region LINK CUSTOM ID
    /// <summary>
    /// Links a custom ID to the current account; the callback gets null on success or the error,
    /// with no logging here.
    /// </summary>
    public void LinkCustomID(string customID, bool forceLink, Action<PlayFabError> callback)
    {
        // ForceLink is sent as given by the forceLink argument.
        var request = new LinkCustomIDRequest() { CustomId = customID, ForceLink = forceLink };
        PlayfabCall.LinkCustomID(request, result =>
        {
            callback(null);
        }, error =>
        {
            callback(error);
        });
    }
    #endregion

    #region LINK DEVICE ID
    /// <summary>
    /// Unlike the other link methods, this one sets the title ID first; it sends the same device
    /// identifier and model used by LoginWithDeviceID.
    /// </summary>
    public void LinkDeviceID(bool forceLink, Action<PlayFabError> callback)
    {
        PlayFabSettings.TitleId = PrefabGameTitleId;
        string device_id = CWUtil.GetDeviceUniqueIdentifier();   // not reliable, as it can be different value on every build or on every install, unless it is hardware...

        string model = SystemInfo.deviceModel;
        var request = new LinkAndroidDeviceIDRequest()
        {
            AndroidDeviceId = device_id,
            AndroidDevice = model,
            ForceLink = forceLink
        };

        PlayfabCall.LinkAndroidDeviceID(request, result =>
        {
            callback(null);
        }, error =>
        {
            callback(error);
        });
    }
    #endregion

    #region LINK GAME CENTER

    /// <summary>
    /// Links a Game Center ID to the current account; the callback gets null on success or the
    /// error.
    /// </summary>
    public void LinkGameCenter(string gameCenterID, bool forceLink, Action<PlayFabError> callback)
    {
        var request = new LinkGameCenterAccountRequest() { GameCenterId = gameCenterID, ForceLink = forceLink };
        PlayfabCall.LinkGameCenterAccount(request, result =>
            {
                callback(null);
            }, error =>
            {
                callback(error);
            });
    }

    /// <summary>
    /// Asks PlayFab for the PlayFab ID of one Game Center ID and only logs whether the request
    /// succeeded; the returned IDs are not read here.
    /// </summary>
    public void GetPlayfabIDs(string gameCenterID, Action<PlayFabError> callback)
    {
        var request = new GetPlayFabIDsFromGameCenterIDsRequest() { GameCenterIDs = new List<string> { gameCenterID } };
        PlayfabCall.GetPlayFabIDsFromGameCenterIDs(request, result =>
            {
                Debug.Log("Found!");
            }, error =>
                {
                    Debug.Log("Not found!");
                }
            );
    }

    #endregion

    #region LOGIN STATE

	/// <summary>
	/// Common success path for every login. The order matters: serverTimeConfirmed is reset before
	/// GetServerTime starts, and PfabInit, which ends in CallFinished, runs last, so finished waits
	/// for the new time check rather than a result left over from an earlier login.
	/// </summary>
	protected void onLoginSuccess(LoginResult result, uint playerid, Action finished)
	{
		PlayFabId = result.PlayFabId;
        LoadingScreen.playerId = PlayFabId;

		Debug.Log( "Got PlayFabID: " + PlayFabId );
        PSLog.Game.N("onLoginSuccess: Logged in playerid {0}, playfabid {1}", playerid, result.PlayFabId);
        // Tags crash reports with the PlayFab ID, both as the user identifier and as a key-value
        // pair.
        Crashlytics.SetUserIdentifier(PlayFabId);
        Crashlytics.SetKeyValue("PlayFabID", PlayFabId);

        refreshFriendList();

        // Without this reset, a VALID or INVALID state from a previous login would let
        // CallFinished decide before the new server time arrives.
        this.serverTimeConfirmed = eServerTime.NOT_CONFIRMED;

        Profiler pr = Profiler.start("GetServerTime");
        // Compares server time u with local Unix time. diffmin and diffmax order the two values,
        // so the unsigned subtraction gives their absolute difference without wrapping. Example:
        // now 1000 and u 1400 give 400, which is under 600, so VALID; u 1700 gives 700, so
        // INVALID. A u of 0, which GetServerTime returns on failure, counts as valid, so a failed
        // time request does not block login.
        GetServerTime (delegate(uint u) {
            PSLog.Game.N ("GetServerTime finished in {0}ms", pr.stop ());

            uint now = TimeUtil.UtcNowInUnix ();
            uint diffmin = now < u ? now : u;
            uint diffmax = now >= u ? now : u;

            if(u == 0 || diffmax - diffmin < 600)
            {
                this.serverTimeConfirmed = eServerTime.VALID;
            }
            else
            {
                this.serverTimeConfirmed = eServerTime.INVALID;
                PSLog.Game.E ("Invalid Unix time detected PFAB: " + u + " Local: " + now);
            }
        });

        PfabInit(result, playerid, finished);
    }

    /// <summary>
    /// A new account, or a forced one, gets user data uid and ls plus statistics rvp 0 and uid; an
    /// existing account gets only the uid statistic rewritten. These writes and the Photon token
    /// request are not awaited: CallFinished waits only for the server-time check.
    /// </summary>
    void PfabInit(LoginResult result, uint playerid, Action finished)
    {
        if (result.NewlyCreated || this.ForceNewUser)
        {
            // Cleared here so that only one login is handled as new.
            this.ForceNewUser = false;
            PSLog.Game.N("New (or forced new) account");
            Debug.Log("(new account)");
            UpdateUserData (new Dictionary<string, string> {
                { "uid", playerid.ToString() },
                { "ls", TimeUtil.UtcNowInUnix().ToString() }
            });

            UpdatePlayerStats (new List<StatisticUpdate> {
                new StatisticUpdate {
                    StatisticName = "rvp",
                    Value = 0
                },
                new StatisticUpdate {
                    StatisticName = "uid",
                    Value = (int)playerid
                }
            });
        }
        else
        {
            UpdatePlayerStats(new List<StatisticUpdate> {
                new StatisticUpdate {
                    StatisticName = "uid",
                    Value = (int)playerid
                }
            });

            PSLog.Game.N("Existing account");
            Debug.Log("(existing account)");
        }

        PlayFab.ClientModels.GetPhotonAuthenticationTokenRequest request = new PlayFab.ClientModels.GetPhotonAuthenticationTokenRequest();
        // The chat settings app ID is trimmed before being sent as the Photon application ID.
        request.PhotonApplicationId = ChatSettings.Instance.AppId.Trim();

        // On success the token is stored and the chat controller connects with it; the error
        // handler is empty, so on failure chat is not connected.
        PlayFabClientAPI.GetPhotonAuthenticationToken(request, token =>
            {
                this.PhotonToken = token.PhotonCustomAuthenticationToken;
                Singleton<ChatController>.instance.connect();
            }, err =>
            {
            }, null);

        CallFinished(finished);
	}

    /// <summary>
    /// Polls the server-time state every 0.1 seconds through the Scheduler. VALID runs finished,
    /// which completes the login callback. INVALID reports NetworkError.UserTimeInvalid to the
    /// GameController, and finished is never called. While the state stays NOT_CONFIRMED, the check
    /// keeps rescheduling itself.
    /// </summary>
    protected void CallFinished(Action finished)
    {
        if (this.serverTimeConfirmed == eServerTime.VALID)
        {
            PSLog.Game.N("CallFinished UserTime is VALID");
            finished();
        }
        else if (this.serverTimeConfirmed == eServerTime.NOT_CONFIRMED)
        {
            PSLog.Game.N("CallFinished reschedule");
            Singleton<Scheduler>.instance.DelayAction(() => CallFinished(finished), 0.1f);
        }
        else if (this.serverTimeConfirmed == eServerTime.INVALID)
        {
            PSLog.Game.E("CallFinished UserTime is INVALID");
            Singleton<GameController>.instance.connectionLost(NetworkError.UserTimeInvalid);
            return;
        }

    }

	/// <summary>
	/// Fire-and-forget write of the given keys to the current player's user data; failures are only
	/// logged.
	/// </summary>
	public void UpdateUserData( Dictionary<string, string> data)
	{
        PSLog.Game.N("UpdateUserData started");

		var request = new UpdateUserDataRequest();
        request.Data = data;

        PlayfabCall.UpdateUserData(request, success =>
        {
        },
        fail =>
        {
            Debug.LogError("UpdateUserData: " + fail.ErrorMessage);
        });
	}


    /// <summary>
    /// Keys is null, so all of the player's data keys are requested. The callback gets null both
    /// when the request fails and when the player has no data, so callers cannot tell the two
    /// apart; otherwise it gets the full record dictionary after each key and value is logged.
    /// </summary>
    public void GetUserData(string playfabid, Action<Dictionary<string, UserDataRecord>> cb)
    {
        PSLog.Game.N("GetUserData started for " + playfabid);
        var request = new GetUserDataRequest();
        request.PlayFabId = playfabid;
        request.Keys = null;
        PlayfabCall.GetUserData(request, result =>
        {
            if (result.Data == null || result.Data.Count == 0)
            {
                PSLog.Game.E("  GetUserData returned: No user data available");
                cb(null);
                return;
            }

            foreach (var eachRecord in result.Data)
            {
                Debug.Log("    " + eachRecord.Key + " == " + eachRecord.Value.Value);
            }

            cb(result.Data);
        },
            error =>
            {
                Debug.LogError("Got error retrieving user data:" + error.ErrorMessage);
                cb(null);
            }
            );
    }

    /// <summary>
    /// Sends all updates in one request; the optional callback gets true on success and false on
    /// failure.
    /// </summary>
    public void UpdatePlayerStats(List<StatisticUpdate> data, Action<bool> cb = null)
    {
        PSLog.Game.N("UpdateUserStats started");
        PlayfabCall.UpdatePlayerStatistics(new UpdatePlayerStatisticsRequest
        {
            // request.Statistics is a list, so multiple StatisticUpdate objects can be defined if required.
            Statistics = data
        },
            r2 => {
                if(cb != null)
                    cb(true);
            },
            fail =>
            {
                Debug.LogError("UpdatePlayerStats: " + fail.ErrorMessage);
                if (cb != null)
                    cb(false);

            });

    }
    #endregion

	#region CLOUD SCRIPT

    /// <summary>
    /// Runs the GetTimeSeconds Cloud Script. The result is parsed as a float and then cast, so a
    /// fractional value is truncated, for example "12.7" gives 12. A failed call passes 0, which
    /// onLoginSuccess accepts as valid.
    /// </summary>
    public void GetServerTime( Action<uint> cb )
	{
        PSLog.Game.N("GetTimeSeconds through playfab");
		var request = new ExecuteCloudScriptRequest {
			FunctionName = "GetTimeSeconds"
		};
        PlayfabCall.ExecuteCloudScript(request, result => {
            LogExecuteCloudScript(result);
            cb((uint)float.Parse(result.FunctionResult.ToString()));
		},
            fail => {
                Debug.LogError ("Error calling Cloud Script:" + fail.ErrorMessage);
                cb(0);
			});
	}

    /// <summary>
    /// Runs the GetUserID Cloud Script for the given PlayFab ID and parses the result as an
    /// unsigned integer; a failed call passes 0.
    /// </summary>
    public void GetUserId(string pfabname, Action<uint> cb)
	{
        PSLog.Game.N("GetUserId started for pfabid {0}", pfabname);
		var request = new ExecuteCloudScriptRequest {
			FunctionName = "GetUserID",
			FunctionParameter = new
			{
				name = pfabname
			}
		};
        PlayfabCall.ExecuteCloudScript(request, result => {
            LogExecuteCloudScript(result);
			uint uid = uint.Parse (result.FunctionResult.ToString ());
            PSLog.Game.N("GetUserId for pfabid {0} is " + uid, pfabname);
			cb (uid);
		},
            fail => {
                Debug.LogError ("Error calling Cloud Script:" + fail.ErrorMessage);
			    cb (0);
			});
	}

    /// <summary>
    /// The callback gets true whenever the Cloud Script call itself succeeds, whether or not it
    /// returned a value, and false only on request failure.
    /// </summary>
    public void TransferLeadership(string newleader = null, Action<bool> cb = null)
    {
        if(string.IsNullOrEmpty(newleader))
        {
            newleader = string.Empty; // null can't be sent
        }
        PSLog.Game.N("TransferLeadership started for newleader " + newleader);
        var request = new ExecuteCloudScriptRequest {
            FunctionName = "TransferLeadership",
            FunctionParameter = new
            {
                pfid = newleader
            }
        };
        PlayfabCall.ExecuteCloudScript(request, result =>
        {
            LogExecuteCloudScript(result);
            if(result.FunctionResult != null)
            {
                PSLog.Common.NU("TransferLeadership: Success calling Cloud Script: " + result.FunctionResult);
            }
            else
            {
                PSLog.Common.NU("TransferLeadership: Success calling Cloud Script");
            }
            if (cb != null)
            {
                cb(true);
            }
        },
            fail => {
            PSLog.Common.E("TransferLeadership: Error calling Cloud Script:" + fail.ErrorMessage);
                if (cb != null)
                {
                    cb(false);
                }
            });
    }

    /// <summary>
    /// Shape of the JSON returned by the matchmaking scripts; LeaderboardMatchmaking deserializes
    /// FunctionResult into it, so field names must match the script's keys.
    /// </summary>
    public class MMAnswer
    {
        public string pfid;
        public uint uid;
        public int err;
    }

    /// <summary>
    /// Only logs the script error and the script's own log lines; it changes nothing, so callers
    /// must still check Error and FunctionResult themselves.
    /// </summary>
    public static void LogExecuteCloudScript(ExecuteCloudScriptResult ecsr)
    {
        PSLog.Game.N("ExecuteCloudScript returned.");

        if (ecsr.Error != null)
        {
            PSLog.Game.E("ExecuteCloudScript returned error: Error {0}, Message {1}, Stack {2}", ecsr.Error.Error, ecsr.Error.Message, ecsr.Error.StackTrace);
        }

        if (ecsr.Logs != null)
        {
            foreach (var eachLog in ecsr.Logs)
            {
                PSLog.Game.N("ExecuteCloudScript log: " + eachLog.Message);
            }
        }
    }

    // Matchmaking type of players with resource base/base result having at matching rank+-1
    public void LeaderboardMatchmaking(string statname, bool resbase, bool nopool, Action<MMAnswer> CallbackResult, string previousPlayer = "")
    {
        // Picks one of three Cloud Script functions. Resource bases with a previousPlayer use
        // FindNewOpponentResource, which also receives that player. Resource bases without one use
        // MatchmakingResource. Otherwise MatchmakingColony runs with the PC opponents already on
        // colonies excluded. Only the resource variants send stat, medals, nopool and uid.
        var request = new ExecuteCloudScriptRequest();

        if (resbase)
        {
            // exclude players already scouted
            List<string> scouteddPfid = new List<string>();
            // The exclusion list for resource matchmaking holds only the current player's own
            // PlayFab ID.
            scouteddPfid.Add(PlayFabId);

            PlayerProfileData ppd = CWPlayer.instance.m_playerProfile;

            if (!string.IsNullOrEmpty(previousPlayer))
            {
                // Player already scouted and want to find another one.
                request.FunctionName = "FindNewOpponentResource";
                request.FunctionParameter = new
                {
                    stat = statname,
                    medals = ppd.medals,
                    pfidlist = scouteddPfid,
                    previousPlayer = previousPlayer,
                    nopool = nopool,
                    uid = CWPlayer.m_playerid
                };
                PSLog.Game.N("LeaderboardMatchmaking running 'FindNewOpponentResource' data = statname {0} opponentId {1} nopool {2}", statname, previousPlayer, nopool);

            }
            else
            {
                request.FunctionName = "MatchmakingResource";
                request.FunctionParameter = new
                {
                    stat = statname,
                    medals = ppd.medals,
                    pfidlist = scouteddPfid,
                    nopool = nopool,
                    uid = CWPlayer.m_playerid
                };
                PSLog.Game.N("LeaderboardMatchmaking running 'MatchmakingResource' data = statname {0}  nopool {1}", statname, nopool);
            }
        }
        else
        {
            List<string> keepOutPcList = CWPlayer.instance.GetPCOppsPfidOnColonies();

            PlayerProfileData ppd = CWPlayer.instance.m_playerProfile;

            request.FunctionName = "MatchmakingColony";
            
            // The two ratings are medals plus the attack or defense rating; for example, 500
            // medals and attackRating 120 give par 620.
            request.FunctionParameter = new
            {
                pfidList = keepOutPcList,
                par = ppd.medals + ppd.attackRating,
                pdr = ppd.medals + ppd.defenseRating
            };

            PSLog.Game.N("LeaderboardMatchmaking running 'MatchmakingColony' data = excludeCount {0}, par {1}, pdr {2}", keepOutPcList.Count, (ppd.medals+ppd.attackRating), (ppd.medals+ppd.defenseRating));
        }
        PlayfabCall.ExecuteCloudScript(request, result => {
            LogExecuteCloudScript(result);
            
            // The result is handled in a Scheduler action with delay 0. A script error or an empty
            // result sends null to the callback through yet another delayed action. A successful
            // result is deserialized and passed directly, since it already runs inside a scheduled
            // action.
            Singleton<Scheduler>.instance.DelayAction(() =>
            {

                        if (result.Error != null || result.FunctionResult == null)
                        {
                            if (result.Error != null)
                            {
                                PSLog.Game.E("ExecuteCloudScript returned error: Error {0}, Message {1}, Stack {2}", result.Error.Error, result.Error.Message, result.Error.StackTrace);
                            }
                            else if (result.FunctionResult == null)
                            {
                                PSLog.Game.E("ExecuteCloudScript returned nothing");
                            }

                            if (CallbackResult != null)
                            {
                                // Use the scheduler to make sure the callback is executed on the GUI thread (if it's updating GameObjects or creating new
                                // C# objects interacting with GameObjects).
                                Singleton<Scheduler>.instance.DelayAction(() => { CallbackResult(null); }, 0);
                            }
                        }
                        else
                        {
                            // Converts the returned JSON object to text and deserializes it into
                            // MMAnswer.
                            MMAnswer mma = PlayFab.Json.JsonWrapper.DeserializeObject<MMAnswer>(result.FunctionResult.ToString());
                            PSLog.Game.N("JsonConvert.DeserializeObject successful");

                            if (CallbackResult != null)
                            {
                                CallbackResult(mma);
                            }
                        }
                    }, 0);
        },
            fail => {
                // A failed request also yields a null answer, delivered through the Scheduler like
                // the script-error case.
                PSLog.Game.E("Error calling Cloud Script: " + fail.ErrorMessage);

                if (CallbackResult != null)
                {
                    // Use the scheduler to make sure the callback is executed on the GUI thread (if it's updating GameObjects or creating new
                    // C# objects interacting with GameObjects).
                    Singleton<Scheduler>.instance.DelayAction(() => { CallbackResult(null); }, 0);
                }
            });
    }
    #endregion

    #region FRIENDS
    /// <summary>
    /// The callback runs only on success; the error handler is empty, so on failure the caller gets
    /// no call at all.
    /// </summary>
    public void AddFriend(string pfid, Action<AddFriendResult> cb)
    {
        AddFriendRequest request = new AddFriendRequest() { FriendPlayFabId = pfid };
        PlayfabCall.AddFriend(request, cb, err => { });
    }

    /// <summary>
    /// Like AddFriend, the callback is called only on success.
    /// </summary>
    public void RemoveFriend(string pfid, Action<RemoveFriendResult> cb)
    {
        RemoveFriendRequest request = new RemoveFriendRequest() { FriendPlayFabId = pfid };
        PlayfabCall.RemoveFriend(request, cb, err => { });
    }

    /// <summary>
    /// Facebook and Steam friends are excluded; on failure the callback is not called.
    /// </summary>
    public void GetFriendsList(Action<GetFriendsListResult> cb)
    {
        GetFriendsListRequest request = new GetFriendsListRequest() { IncludeFacebookFriends = false, IncludeSteamFriends = false };
        PlayfabCall.GetFriendsList(request,cb, err => { });
    }
    #endregion

    /// <summary>
    /// Reports through cb(quanta, reset) whether the alliance earned a reward for the event stored
    /// in the profile's prestid. If prestid is neither the current alliance event nor a finished
    /// one, it sends (-1, false). If the event is finished and the next event is current, or there
    /// is no new event, the leader's position on that event's all_weekly statistic is read. If
    /// there is a new event to compete in instead, it sends (-1, true). Load and lookup failures
    /// give (-1, false).
    /// </summary>
    public void getQuantaReward(string leader_id, Action<int, bool> cb)
    {
        ushort prid = CWPlayer.instance.m_playerProfile.prestid;
        ushort eventOfAlliance = CWPlayer.instance.GetCalendarEventIdAlliance();

        WeeklyEventGuiController.EventGuiStateEnum state = CWPlayer.instance.getStateOfAllianceCompetitiveEvent(prid);
        if (prid != eventOfAlliance || (prid != 0 && state == WeeklyEventGuiController.EventGuiStateEnum.AllianceFinished))
        {
            WeeklyEventGuiController.EventGuiStateEnum allyprevevt_state = CWPlayer.instance.getStateOfAllianceCompetitiveEvent(prid + 1);
            if (prid + 1 == eventOfAlliance || ((prid != 0 && state == WeeklyEventGuiController.EventGuiStateEnum.AllianceFinished &&
                allyprevevt_state == WeeklyEventGuiController.EventGuiStateEnum.AllianceNoEvent) ||
                (eventOfAlliance == 0 && prid != 0 && allyprevevt_state == WeeklyEventGuiController.EventGuiStateEnum.AllianceNoEvent)))
            {   // Get the alliance's position for this week's event
                PlayfabCall.GetLeaderboardAroundPlayer(new GetLeaderboardAroundPlayerRequest()
                    {
                        PlayFabId = leader_id,
                        MaxResultsCount = 1,
                        StatisticName = "all_weekly" + CWPlayer.instance.GetCalendarEventIdAllianceStatID(prid)
                    },
                    succ =>
                    {

                        // Only one entry is requested, the leader's own, and positions are
                        // zero-based.
                        int pos = succ.Leaderboard[0].Position;
                            // Positions 0 to 3 earn a reward, so each reward row must have entries
                            // for all four positions; any other position returns (0, true).
                            if (pos >= 0 && pos <= 3) // We won
                            {
                                ResourcebaseFixer.LoadAllianceCache(cache =>
                                {
                                    ResourcebaseFixer.AllianceDataCache alliance = Alliance.FindInCacheByLeaderId(cache, leader_id);
                                    if (alliance != null)
                                    {
                                        Alliance.loadAlliance(alliance.allid, (res2, id) =>     // load alliance members
                                        {
                                            if (res2.Exception == null && res2.Result != null && res2.Result.mems.Count != 0 && res2.Result.name != null)
                                            {
                                                var reward = Singleton<GameData>.instance.m_allianceRewards;
                                                // The event's reward for this position is split
                                                // evenly over the members and rounded up. For
                                                // example, a reward of 1000 with 3 members gives
                                                // ceil(333.33) = 334. The reward row is chosen by
                                                // prid modulo the number of rows.
                                                int quanta = Mathf.CeilToInt((float)reward[prid % reward.Count][pos] / (float)res2.Result.mems.Count);
                                                cb(quanta, false);
                                            }
                                            else
                                            {
                                                cb(-1, false);
                                            }
                                        });
                                    }
                                    else
                                    {
                                        cb(-1, false);
                                    }

                                });
                            }
                            else  // Not in the rewarded positions
                            {
                                cb(0, true);
                            }
                    },
                    fail =>
                    {
                        cb(-1, false);
                    });
            }
            // Alliance has missed the competition or did not win yet, but has new competition to compete for this week
            else
            {
                cb(-1, true);
            }
        }
        // Alliance has won all competitions this week, or did not win the resource
        // Player joined to alliance after this week's competition
        else
        {
            cb(-1, false);
        }
    }

    /// <summary>
    /// Rejects non-positive medals with InvalidDataException before any request. It then asks
    /// getQuantaReward whether a reward is pending. When there is none and reset is set, the
    /// profile moves to the current alliance event and its points restart at 0. Afterwards the
    /// points are added, the profile is saved, and the Cloud Script is told.
    /// </summary>
    public void WonMedalsForAlliance(string leader_id, int medals)
    {
        if (medals <= 0)
        {
            throw new InvalidDataException("Medals cant be less than 1, current value is " + medals);
        }

        getQuantaReward(leader_id, (quanta, reset) =>
        {
            bool gotquanta = quanta > 0;
            if (gotquanta)
            {
                PSLog.Game.N("Still have reward to collect " + quanta);
            }

            if (!gotquanta && reset)
            {
                CWPlayer.instance.m_playerProfile.prestid = CWPlayer.instance.GetCalendarEventIdAlliance();
                if (CWPlayer.instance.m_playerProfile.prestid != 0)
                {
                    CWPlayer.instance.m_playerProfile.GetPlayerProfileTable().prest = 0;
                }
            }


            // Save points
            ushort wonMedalsForAlly = (ushort)(medals * 2);
            // wonMedalsForAlly is medals doubled and cast to ushort, so 15 medals give 30 points
            // and values above 32767 wrap, for example 40000 gives 14464. The points are added to
            // the profile only while prestid is the current, nonzero alliance event.
            if (CWPlayer.instance.m_playerProfile.prestid != 0 && CWPlayer.instance.m_playerProfile.prestid == CWPlayer.instance.GetCalendarEventIdAlliance())
            {
                CWPlayer.instance.m_playerProfile.GetPlayerProfileTable().prest += wonMedalsForAlly;
            }

            // Saves only the profile, passing this method's name as the reason.
            Singleton<GameController>.instance.SavePlayerData(GameController.SaveFlags.Profile, System.Reflection.MethodBase.GetCurrentMethod().Name);

           // Now sending message to allyserver to store this in alliance quanta count for this event week
           var st2 = new ExecuteCloudScriptRequest
            {
               FunctionName = "WonMedalsForAlliance",
               FunctionParameter = new
               {
                   medals = wonMedalsForAlly,
                   allianceLeadersPfid = leader_id,
                   statname = CWPlayer.instance.GetCalendarEventIdAllianceStatID(0),
                   toWeekCompetition = CWPlayer.instance.getStateOfAllianceCompetitiveEvent(CWPlayer.instance.m_playerProfile.prestid) == WeeklyEventGuiController.EventGuiStateEnum.AllianceJoined
               }
            };
           // The alliance is marked dirty before the script call. On success, two refresh messages
           // ask the player and alliance views to reload; a failure is only logged.
           Alliance.SetDirty(CWPlayer.instance.m_allianceId);
           PSLog.Game.N("WonMedalsForAlliance running PlayfabCall.ExecuteCloudScript.{0}", st2.FunctionName);
           PlayfabCall.ExecuteCloudScript(st2, result =>
            {
                LogExecuteCloudScript(result);
                MessageDispatcher.sendMessage("Player's alliance state refresh required", 0);
                MessageDispatcher.sendMessage("Alliance state refresh required", 0);
            },
            fail =>
            {
                Debug.LogError("Error calling Cloud Script:" + fail.ErrorMessage);
            });
        }
        );
    }

    /// <summary>
    /// Fire-and-forget Cloud Script call that sends the medals together with a statistic name built
    /// from the planet ID, for example planet 7 gives "vp_7".
    /// </summary>
    public void IHaveConqueredAResourcebaseFromScavenger(short planetid, int medals)
    {


        ExecuteCloudScriptRequest st2 = new ExecuteCloudScriptRequest
        {
            FunctionName = "ScavengerResbaseConquered",
            FunctionParameter = new
            {
                statname = "vp_" + planetid,
                medals = medals
            }
        };

        PSLog.Game.N("IHaveConqueredAResourcebaseFromScavenger running PlayfabCall.ExecuteCloudScript.{0}", st2.FunctionName);
        PlayfabCall.ExecuteCloudScript(st2, result =>
        {
            LogExecuteCloudScript(result);
        },

        fail =>
        {
            Debug.LogError("Error calling Cloud Script:" + fail.ErrorMessage);
        });
    }
	
    /// <summary>
    /// Uploads statistics only when medals or rank differ from the last upload, otherwise it
    /// reports true at once. With PvP enabled it sends vp, pdr and rvp, without it only rvp. rvp
    /// packs rank above medals: rank 4 with 1234 medals gives (4+1)*100000+1234 = 501234, so the
    /// order follows rank first as long as medals stay below 100000.
    /// </summary>
    public void UploadMedals(Action<bool> cb = null)
    {
        int medals = CWPlayer.instance.m_playerProfile.medals;
        byte rank = CWPlayer.instance.m_playerProfile.currentRank;
        int pdr = CWPlayer.instance.m_playerProfile.medals + CWPlayer.instance.m_playerProfile.defenseRating;

        bool pvpenabled = CWPlayer.instance.getSpecialBuildingLevel(Building.eSpecialBuildingType.Radar) >= PVPEnabledAtRadarLevel;

        if (medals != lastUploadedMedals || rank != lastUploadedRank)
        {
            PSLog.Game.N("UploadMedals running UpdateUserStats");
            // The cached values are updated before the request completes, so if the upload fails,
            // later calls skip it until medals or rank change.
            lastUploadedMedals = medals;
            lastUploadedRank = rank;

            List<StatisticUpdate> lst = null;
            
            if(pvpenabled)
            {
                lst = new List<StatisticUpdate> {
                    new StatisticUpdate {
                        StatisticName = "vp",
                        Value = (int)medals
                    },
                    new StatisticUpdate {
                        StatisticName = "pdr",
                        Value = (int)(pdr)
                    },
                    new StatisticUpdate { // This is just value packed, for sorting on leaderboard. (rank + 1) * 100000 + medals
                        StatisticName = "rvp",
                        Value = (int)(rank+1)*100000 + medals
                    }
                };
            }
            else
            {
                lst = new List<StatisticUpdate> {
                    new StatisticUpdate { // This is just value packed, for sorting on leaderboard. (rank + 1) * 100000 + medals
                        StatisticName = "rvp",
                        Value = (int)(rank+1)*100000 + medals
                    }
                };
            }
            UpdatePlayerStats(lst, cb);
        }
        else
        {
            if(cb != null)
                cb(true);
        }
    }

    /// <summary>
    /// No PlayFabId is set, so the entries are centered on the logged-in player; the callback gets
    /// null on failure.
    /// </summary>
    public void GetMyLeaderboardInfo(Action<List<PlayerLeaderboardEntry>> cb, int cnt, string stat)
    {
        PSLog.Game.N("GetMyLeaderboardInfo running GetLeaderboardAroundCurrentUser");
        GetLeaderboardAroundPlayerRequest request = new GetLeaderboardAroundPlayerRequest() { StatisticName = stat, MaxResultsCount = cnt };
        PlayfabCall.GetLeaderboardAroundPlayer(request, result => {
            cb(result.Leaderboard);
        },
            fail => {
                Debug.LogError ("Error calling Cloud Script:" + fail.ErrorMessage);
                cb(null);
    });
    }
    /// <summary>
    /// Reads the top 50 entries of the statistic from position 0; the callback gets null on
    /// failure.
    /// </summary>
    public void GetLeaderboardHallOfFame(string stat, Action<List<PlayerLeaderboardEntry>> cb)
    {
        PSLog.Game.N("GetGlobalLeaderboard running GetLeaderboard");
        GetLeaderboardRequest request = new GetLeaderboardRequest()
        {
            StatisticName = stat,
            MaxResultsCount = 50,
            StartPosition = 0
        };
        PlayfabCall.GetLeaderboard(request, result => {
            cb(result.Leaderboard);
        },
        fail => {
            Debug.LogError("Error calling Cloud Script:" + fail.ErrorMessage);
            cb(null);
        });
    }
    /// <summary>
    /// Always uses the packed rvp statistic, limited to 50 friends around the player; the callback
    /// gets null on failure.
    /// </summary>
    public void GetFriendLeaderboard(Action<List<PlayerLeaderboardEntry>> cb)
    {
        PSLog.Game.N("GetFriendLeaderboard running GetFriendLeaderboardAroundCurrentUserRequest");
        GetFriendLeaderboardAroundPlayerRequest request = new GetFriendLeaderboardAroundPlayerRequest() 
        { 
            StatisticName = "rvp", 
            MaxResultsCount = 50
        };
        PlayfabCall.GetFriendLeaderboardAroundPlayer(request, result =>
        {
            cb(result.Leaderboard);
        },
        fail =>
        {
            Debug.LogError("Error calling Cloud Script:" + fail.ErrorMessage);
            cb(null);
        });
    }
    /// <summary>
    /// Same as GetMyLeaderboardInfo but centered on the given PlayFab ID.
    /// </summary>
    public void GetLeaderboardAroundPlayer(string pfid, string stat, int cnt, Action<List<PlayerLeaderboardEntry>> cb)
    {
        PSLog.Game.N("GetLeaderboardAroundPlayer running GetLeaderboardAroundCurrentUserRequest");
        GetLeaderboardAroundPlayerRequest request = new GetLeaderboardAroundPlayerRequest() { PlayFabId = pfid, StatisticName = stat, MaxResultsCount = cnt };
        PlayfabCall.GetLeaderboardAroundPlayer(request, result => {
            cb(result.Leaderboard);
        },
        fail => {
            Debug.LogError ("Error calling Cloud Script:" + fail.ErrorMessage);
            cb(null);
        });
    }
	
	/// <summary>
	/// Pads short names with underscores up to 3 characters and cuts long ones to 25. For example,
	/// "ab" becomes "ab_"; null or empty input is returned unchanged.
	/// </summary>
	public static string MakePlayFabCompatibleUsername(string new_name)
	{
		if( !string.IsNullOrEmpty( new_name ) )
		{
			while( new_name.Length < 3 )
				new_name += '_';//Make sure new_name has at least 3 characters

			//Make sure new_name has less than 25 characters
			if( new_name.Length > 25 )
			{
				new_name = new_name.Substring( 0, 25 );
			}
		}
		return new_name;
	}

    #region VISIT
    /// <summary>
    /// Builds a new GameObject carrying a VisitPlanet aimed at the opponent, with planetid -1, and
    /// hands it to the GameController's scoutPlanet; the object is not destroyed in this method.
    /// </summary>
    public void VisitHomebase(GalaxyData.Opponent opponent, GameController.ScoutFrom scoutFrom)
    {
        GameObject go = new GameObject();
        VisitPlanet vp = go.AddComponent<VisitPlanet>();
        vp.planetid = -1;
        vp.set(opponent);
        Singleton<GameController>.instance.scoutPlanet(vp, scoutFrom);
    }
    #endregion
}
