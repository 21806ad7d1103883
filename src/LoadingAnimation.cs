/*
 * Shows a target GameObject while any loading request is outstanding and hides it when none
 * remain. Static calls add or remove an id in a shared set, then tryUpdateGfx either applies
 * visibility at once or schedules updateGfx after a delay. Pair is a generic two-value holder.
 */
using UnityEngine;
using System.Collections.Generic;


public class Pair<T, U>
{
	public Pair()
	{
	}

	public Pair(T first, U second)
	{
		First = first;
		Second = second;
	}

	public T First { get; set; }
	public U Second { get; set; }
};

[Prefab("managers/LoadingAnimation", true, "GUIController")]
public class LoadingAnimation : PrefabSingleton<LoadingAnimation>
{
	#region interface
	public static void showAnimationDelayed(string loadingId)
	{
        Debug.LogFormat("LoadingAnimation: +{0} at {1}", loadingId, Time.time);
        LoadingAnimation.instance.m_requests.Add( loadingId );
		// "planetLoading" uses the shorter delay (0.3 s by default, versus 1.2 s); a further
		// request while one is scheduled does not restart the timer.
		LoadingAnimation.instance.tryUpdateGfx( loadingId == "planetLoading" ? LoadingAnimation.instance.m_showDelayPlanetLoading : LoadingAnimation.instance.m_showDelay );
	}

    public static void showAnimationImmediately(string loadingId)
    {
        Debug.LogFormat("LoadingAnimation: +{0} at {1}", loadingId, Time.time);
        LoadingAnimation.instance.m_requests.Add( loadingId );
		LoadingAnimation.instance.tryUpdateGfx( 0f );
    }

    public static void hideAnimation(string loadingId)
    {
        Debug.LogFormat("LoadingAnimation: -{0} at {1}", loadingId, Time.time);
        // Ids are set entries, so one hide clears an id that was shown twice.
        LoadingAnimation.instance.m_requests.Remove( loadingId );
		LoadingAnimation.instance.tryUpdateGfx( 0f );
    }
    #endregion

    #region inspector
    [SerializeField] GameObject m_targetObject;
   
    [SerializeField] float m_showDelayPlanetLoading = 0.3f;
    [SerializeField] float m_showDelay = 1.2f;
    #endregion

    #region life_cycle
    private void Awake()
    {
		tryUpdateGfx( 0f );
	}
    #endregion

    #region internal
    private HashSet<string> m_requests = new HashSet<string>();

	private void tryUpdateGfx(float delayTime)
	{
		if( m_targetObject == null )
			return;

		bool showAnimation = m_requests.Count > 0;
		// Nothing to do when the object already matches, e.g. a second show while visible.
		if( m_targetObject.activeSelf == showAnimation )
			return;

        if (delayTime == 0f) 
		{
			if( IsInvoking( "updateGfx" ))
				CancelInvoke( "updateGfx" );
			updateGfx();
		}
		else if( !IsInvoking( "updateGfx" ))
		{
			Invoke("updateGfx", delayTime);
		}
	}

	void updateGfx()
	{
		if( m_targetObject == null )
			return;

        // Reads the set when the call fires, so requests removed during the delay keep the object
        // hidden.
        bool showAnimation = m_requests.Count > 0;
        m_targetObject.SetActive(showAnimation);
    }
    #endregion
}
