using UnityEngine;

/// <summary>
/// A screen others reach through its static instance: the screen registers itself when it wakes
/// and lets go when destroyed, and it runs OnCWScreenEnable whenever it is enabled as well as when
/// its CWScreen is shown.
/// </summary>
public abstract class CWInstanceScreen<T> : CWScreen, IOnCWScreenEnable where T : CWInstanceScreen<T>
{
	public static T instance = null;

	protected virtual void Awake()
	{
		instance = (T)this;
	}

	protected virtual void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	void OnEnable()
	{
		OnCWScreenEnable();
	}

	public abstract void OnCWScreenEnable();

	/// <summary>
	/// A row made from the prefab under the holder; null, and no row left, when the prefab has no T.
	/// </summary>
	protected static U addRow<U>(GameObject prefab, Transform holder) where U : Component
	{
		GameObject go = Instantiate(prefab, holder, false);
		U row = go.GetComponent<U>();
		if (row == null)
		{
			Destroy(go);
		}
		return row;
	}
}
