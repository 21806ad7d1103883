using UnityEngine;

/// <summary>
/// Where the platform's game service sign-in is required before the game may log in: Login checks
/// the sign-in and, without it, keeps the loading screen's "game service required" message up so
/// the player can try again. Placed in a scene only on platforms that require it.
/// </summary>
public class GooglePlayRequired : MonoBehaviour
{
	public static GooglePlayRequired instance = null;

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	/// <summary>
	/// True when the player is signed in and the login may go on.
	/// </summary>
	public bool Login()
	{
		if (Social.localUser.authenticated)
		{
			if (LoadingScreen.hasInstance())
			{
				LoadingScreen.instance.hideMessageWindow();
			}
			return true;
		}
		if (LoadingScreen.hasInstance())
		{
			LoadingScreen.instance.showMessageWindow(LoadingScreen.MessageType.GameCenterRequired);
		}
		return false;
	}
}
