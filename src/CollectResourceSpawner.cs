using System;
using UnityEngine;
using System.Timers;
using System.Collections.Generic;
using System.Collections;

public class CollectResourceSpawner : MonoBehaviour  {
    #region editor fields
    public AnimationCurve spawnRate;
    [Header("Icons on HUD")]
    public GameObject iridiumIcon;
    public GameObject carbonIcon;
    public GameObject uraniumIcon;
    public GameObject quantaIcon;
    [Header("Collector prefabs")]
    public GameObject iridiumCollector;
    public GameObject carbonCollector;
    public GameObject uraniumCollector;
    public GameObject quantaCollector;
	public GameObject xpCollector;

	[Tooltip("Will be changed to system messages screen")]
	public Transform spawnedCollectorsHolder;

    #endregion

    public static GameObject xpIcon = null;

    /// <summary>
    /// Singleton slot filled by the first Awake and cleared only by that same object's OnDestroy.
    /// The static entry point reads it to decide whether to run now or retry later.
    /// </summary>
    private static CollectResourceSpawner instance;

    [Header("Settings")]
    [Tooltip("Absolute maximum time of all flyups spawning")]
    [Range(0.001f, 5f)]
    public float fullTimeSpan = 0.5f;
    [Tooltip("Until this flyup amount, overall timespan will decrease. Above this amount, the timespan will cap at fullTimeSpan")]
    [Range(1, 100)]
    public int minimumAmountToFullTimeSpan = 20;

    Dictionary<eResourceType, float> m_flyUpMultipliers = new Dictionary<eResourceType, float>();
    Dictionary<eResourceType, int> m_flyUpCaps = new Dictionary<eResourceType, int>();

	/// <summary>
	/// Later copies destroy their own GameObject and return before they change the callback, the
	/// tables or the emitter targets. This means only the first spawner's HUD icons are ever
	/// registered.
	/// </summary>
	void Awake ()
    {
        if (instance == null )
        {
            instance = this;
        }
        else
        {
            Destroy(this.gameObject);
            return;
        }

        // If the system messages screen is found, collectors get parented under it and the
        // inspector holder is replaced. If not, the inspector value stays.
        GUIController.instance.getScreenByType(ScreenType.systemMessages, (CWScreen screen) =>
        {
            if (screen)
            {
                spawnedCollectorsHolder = screen.transform;
            }
        });

        CollectResource.rotationSpeedId = Animator.StringToHash("RotationSpeed");

        m_flyUpMultipliers[eResourceType.Iridium] = 0.1f;
        m_flyUpMultipliers[eResourceType.Carbon] = 0.1f;
        m_flyUpMultipliers[eResourceType.Uranium] = 0.1f;
        m_flyUpMultipliers[eResourceType.Quanta] = 1f;
        m_flyUpMultipliers[eResourceType.XP] = 1f;

        m_flyUpCaps[eResourceType.Iridium] = 50;
        m_flyUpCaps[eResourceType.Carbon] = 50;
        m_flyUpCaps[eResourceType.Uranium] = 50;
        m_flyUpCaps[eResourceType.Quanta] = 50;
        m_flyUpCaps[eResourceType.XP] = 50;

        // Slot order must match the resource order used by ResourceEmitter: Iridium 0, Carbon 1,
        // Uranium 2, Quanta 3, XP 4. xpIcon is static and may still be null here, so slot 4 is
        // refreshed again when XP is spawned.
        ResourceEmitter.targetObjects[0] = iridiumIcon;
        ResourceEmitter.targetObjects[1] = carbonIcon;
        ResourceEmitter.targetObjects[2] = uraniumIcon;
        ResourceEmitter.targetObjects[3] = quantaIcon;
        ResourceEmitter.targetObjects[4] = xpIcon;
    }

	private void OnDestroy ()
	{
		if ( instance == this )
		{
			instance = null;
		}
	}

    public static void spawnCollectResource ( eResourceType resourceType, GameObject source, int resourceAmount, bool fromScreenSpace=false, bool staticEmit=false )
    {
        if (instance == null )
        {
            // With no live spawner yet, the call re-queues itself every 0.5 seconds with the same
            // arguments until an instance exists.
            Singleton<Scheduler>.instance.DelayAction(() => {

                spawnCollectResource( resourceType, source, resourceAmount, fromScreenSpace, staticEmit );

            }, 0.5f);
        }
        else
        {
            instance.StartCoroutine( instance.spawnCollector(resourceType, source, resourceAmount, fromScreenSpace, staticEmit) );
        }
    }

    /// <summary>
    /// Evaluates spawnRate at the player's XP level divided by 62. Quanta skips this and keeps a
    /// rate of 1. Example: amount 200 with a rate of 0.5 gives real 100, capped to 50 pieces.
    /// realmul is then 0.5 * 50 / 100 = 0.25.
    /// </summary>
    public void calculateMultiplier( eResourceType resourceType, float resourceAmount, out float realmul, out int cappedNumPieces )
    {
        float simpleMul = 1;
        if ( resourceType != eResourceType.Quanta )
        {
            simpleMul = spawnRate.Evaluate( PrefabSingleton<CWPlayer>.instance.m_xpLevel / 62 );
        }
        int capAmount = 1;
        m_flyUpCaps.TryGetValue( resourceType, out capAmount );
        float max = capAmount;


        float real = resourceAmount * simpleMul; //this calculates how many pieces "should" have spawned, had we not been limited to a few per type

        cappedNumPieces = Mathf.Min( Mathf.CeilToInt( real ), (int)max ); //number of pieces spawned gets capped
        // The result is clamped to 0 to 50 so one piece's value stays bounded.
        realmul = Mathf.Clamp( simpleMul * cappedNumPieces / real, 0f, 50f ); //now calculate how much each piece is actually worth once we know how many pieces were spawned
    }

    /// <summary>
    /// The body has no yield before its end. StartCoroutine therefore runs it to completion within
    /// the calling frame.
    /// </summary>
    IEnumerator spawnCollector ( eResourceType resourceType, GameObject source, float resourceAmount, bool fromScreenSpace, bool staticEmit=false )
    {
        //initialize and calculate a variety of stuff
        if ( ResourceHUDScreenController.instance )
        {
            // The delayed amount is added before the source check. The failure branch below must
            // undo it with clearDelayedAmount, or the HUD would keep a pending amount that never
            // arrives.
            ResourceHUDScreenController.instance.increaseDelayedAmount( resourceType, resourceAmount );
        }

        //initialize the new collector
        GameObject target = null;

        switch (resourceType)
        {
            case eResourceType.Iridium:
                target = iridiumIcon;
                break;
            case eResourceType.Carbon:
                target = carbonIcon;
                break;
            case eResourceType.Uranium:
                target = uraniumIcon;
                break;
            case eResourceType.Quanta:
                target = quantaIcon;
                break;
            case eResourceType.XP:
                target = xpIcon;
                // Re-stores the current static xpIcon in slot 4, so an icon assigned after Awake
                // is still used as the XP target.
                ResourceEmitter.targetObjects[4] = xpIcon;
                break;
        }

        if (source == null)
        {
            Debug.LogError("CollectResourceSpawner.spawnCollector(): source gameobject is null, cancelling iteration.");
            if ( ResourceHUDScreenController.instance )
            {
                ResourceHUDScreenController.instance.clearDelayedAmount( resourceType );
            }
            yield break;
        }

        /*
         * Creates resource collector emitter
         */
        ResourceEmitter.add_resource( source, resourceType, resourceAmount, fromScreenSpace, staticEmit );
    }

    public static void destroyAllParticles()
    {
        // Does nothing when there is no spawner or no holder. Calling this before Awake or after
        // teardown is harmless.
        if ( CollectResourceSpawner.instance == null || CollectResourceSpawner.instance.spawnedCollectorsHolder == null)
        {
            return;
        }

        // Only active CollectResource components under the holder are found, because inactive ones
        // are excluded by default. Each one found is told to finish early instead of being
        // destroyed here.
        CollectResource[] flyups = CollectResourceSpawner.instance.spawnedCollectorsHolder.GetComponentsInChildren<CollectResource>();
        foreach ( CollectResource flyup in flyups )
        {
            if ( flyup != null && flyup.gameObject != null )
            {
                flyup.earlyFinish();
            }
        }
    }
}
