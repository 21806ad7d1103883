using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Watches the scenes asked for with SceneManager: loading is finished once every scene in the
/// scene list has been built. GameController waits on it before leaving the login.
/// </summary>
public class SceneLoader : Singleton<SceneLoader>
{
	public bool isFinished()
	{
		for (int i = 0; i < SceneManager.sceneCount; i++)
		{
			if (!SceneManager.GetSceneAt(i).isLoaded)
			{
				return false;
			}
		}
		return true;
	}
}
