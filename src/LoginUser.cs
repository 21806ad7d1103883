using System;
using UnityEngine;
using PlayFab;

/// <summary>
/// Signs the player in while GameController is in Login: finds the player id (a new player is
/// set up first, NewUserSetup), logs in to PlayFab, then hands the id to GameController.playerID,
/// which loads the profile. The device keeps the account it plays as (PlayerPrefs).
/// </summary>
public class LoginUser : PrefabSingleton<LoginUser>
{
	private const string UsernameKey = "login.username";
	private const string PlayerIdKey = "login.playerid";

	private NewUserSetup m_newUser;

	public static void touch()
	{
		LoginUser created = instance;
	}

	/// <summary>
	/// A device without an account waits for the login dialog when the scene has one (the login
	/// scene, where the dialog picks the name, the race and the tutorial).
	/// </summary>
	private void Start()
	{
		if (FindObjectOfType<LoginUserDialog>() != null && string.IsNullOrEmpty(PlayerPrefs.GetString(PlayerIdKey, string.Empty)))
		{
			return;
		}
		ContinueWithDeviceIDProfile();
	}

	/// <summary>
	/// Plays on as the account this device has; a device without one starts a new player.
	/// </summary>
	public void ContinueWithDeviceIDProfile()
	{
		string username = PlayerPrefs.GetString(UsernameKey, string.Empty);
		uint playerId;
		if (string.IsNullOrEmpty(username) || !uint.TryParse(PlayerPrefs.GetString(PlayerIdKey, string.Empty), out playerId) || playerId == 0)
		{
			createPlayer(CWUtil.GetDeviceUniqueIdentifier(), string.Empty, string.Empty, CWPlayer.eRaceType.Terran);
			return;
		}
		loginToPlayFab(username, playerId, false);
	}

	/// <summary>
	/// Plays on as the player the device's PlayFab account was last bound to (its "uid").
	/// </summary>
	public void ContinueWithGameCenterProfile()
	{
		Singleton<CWPlayFab>.instance.LoginWithDeviceID(false, error =>
		{
			if (error != null)
			{
				ContinueWithDeviceIDProfile();
				return;
			}
			string pfid = Singleton<CWPlayFab>.instance.PlayFabId;
			Singleton<CWPlayFab>.instance.GetUserId(pfid, uid =>
			{
				if (uid == 0)
				{
					ContinueWithDeviceIDProfile();
					return;
				}
				remember(pfid, uid);
				loginToPlayFab(pfid, uid, false);
			});
		});
	}

	/// <summary>
	/// Signs in to the named account, or makes it with these details when there is none yet.
	/// </summary>
	public void LoginUserNameAndPassword(string username, string password, string email, CWPlayer.eRaceType race, bool tutorial, bool intro, bool gameCenter, bool forceNew)
	{
		// A new account starts in the tutorial (on its own home base) when asked; the intro plays
		// before the first planet.
		Singleton<StoryController>.instance.InTutorialHack = tutorial ? StoryController.eTutorialStates.InTutorial : StoryController.eTutorialStates.NotInTutorial;
		Singleton<GameController>.instance.m_showIntro = intro;
		if (forceNew)
		{
			createPlayer(username, password, email, race);
			return;
		}
		Singleton<AmazonCloud>.instance.loadAsync<PlayerTable, string>(username, (res, name) =>
		{
			if (res.Exception != null)
			{
				PSLog.Game.E("Looking up user {0} failed: {1}", name, res.Exception.Message);
				return;
			}
			if (res.Result == null)
			{
				createPlayer(name, password, email, race);
				return;
			}
			if (res.Result.password != password)
			{
				PSLog.Game.E("Wrong password for user {0}", name);
				return;
			}
			remember(name, res.Result.playerid);
			loginToPlayFab(name, res.Result.playerid, false);
		});
	}

	/// <summary>
	/// Lets others find the player by PlayFab id (PlayfabIDConversion rows).
	/// </summary>
	public void RegisterOnConversionTable()
	{
		Singleton<AmazonCloud>.instance.saveAsync(new PlayfabIDConversion
		{
			username = Singleton<CWPlayFab>.instance.PlayFabId,
			playerid = CWPlayer.m_playerid,
		});
	}

	private void createPlayer(string username, string password, string email, CWPlayer.eRaceType race)
	{
		PSLog.Game.N("Setting up new player {0}", username);
		m_newUser = new NewUserSetup
		{
			username = username,
			passwd = password,
			email = email,
			race = (uint)race,
		};
		m_newUser.callback = success =>
		{
			uint playerId = m_newUser.playerid;
			m_newUser = null;
			if (!success)
			{
				PSLog.Game.E("Setting up new player {0} failed", username);
				Singleton<GameController>.instance.connectionLost(NetworkError.ConnectionLost);
				return;
			}
			remember(username, playerId);
			loginToPlayFab(username, playerId, true);
		};
		m_newUser.SetupNewUser();
	}

	private static void remember(string username, uint playerId)
	{
		// Device-wide: UserProfile's keys belong to a player, and the player isn't known yet at login.
		PlayerPrefs.SetString(UsernameKey, username);
		PlayerPrefs.SetString(PlayerIdKey, playerId.ToString());
		PlayerPrefs.Save();
	}

	private void loginToPlayFab(string username, uint playerId, bool createAccount)
	{
		Singleton<CWPlayFab>.instance.LoginWithCustomId(username, playerId, createAccount, error =>
		{
			if (error != null && !createAccount)
			{
				// The account is gone from PlayFab; it is made again for the same player.
				loginToPlayFab(username, playerId, true);
				return;
			}
			if (error != null)
			{
				Singleton<GameController>.instance.connectionLost(NetworkError.ConnectionLost);
				return;
			}
			PSLog.Game.N("Logged in as player {0}", playerId);
			Singleton<GameController>.instance.playerID = playerId;
		});
	}
}
