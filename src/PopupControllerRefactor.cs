/*
 * Decides which buttons and indicators a building popup shows, and scales the popup with the
 * camera's field of view. The PopupButtonVisible attribute marks fields that hold controls,
 * together with the base types where each control may appear. Awake uses reflection to read those
 * fields from every component on the object and maps each control's GameObject to its allowed
 * types. setShowType works out the current base type from the playfield mode and stores it, along
 * with static show flags, for all popups. The showButton and showIndicator helpers then combine a
 * caller's condition with that mapping and, during the tutorial, with StoryController.
 */
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using System.Collections.Generic;
using System;
using System.Reflection;
using System.Linq;

/// <summary>
/// Put this on a field that holds a component or GameObject; the listed base types are the only
/// ones where that object may be shown.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class PopupButtonVisible : System.Attribute
{
    public readonly PopupController.BaseType[] m_visibleTypes;

    public PopupButtonVisible(params PopupController.BaseType[] visibleTypes)
    {
        m_visibleTypes = visibleTypes;
    }
}

public class PopupController : MonoBehaviour
{
    /// <summary>
    /// Holds the allowed base types for one marked element. The static m_currentBaseType is shared
    /// by all popups and decides which elements are visible.
    /// </summary>
    private class ElementVisibility
    {
        private HashSet<BaseType> m_visibleOnBaseTypes = new HashSet<BaseType>();
        /// <summary>
        /// LAST is the starting value. Until setShowType assigns a real type, every marked element
        /// is hidden unless its attribute lists LAST.
        /// </summary>
        public static OncePerFrameProperty<BaseType> m_currentBaseType = BaseType.LAST;

        public ElementVisibility(HashSet<BaseType> visibleOnBaseTypes)
        {
            m_visibleOnBaseTypes = visibleOnBaseTypes;
        }

        public bool isVisible()
        {
            return (m_visibleOnBaseTypes.Contains(m_currentBaseType.value));
        }

        public bool isVisibleAtSpecific(BaseType theoreticalBaseType)
        {
            return (m_visibleOnBaseTypes.Contains(theoreticalBaseType));
        }
    }
    /// <summary>
    /// Static, so one setShowType call sets these flags for every popup.
    /// </summary>
    protected static bool m_showPopup = true;
    protected static bool m_showButtons = false;
    public Miner m_miner;

    public Building m_building;
    public Canvas[] m_canvases;
    public Transform m_buttonsHolder;
	UnityEngine.UI.LayoutElement m_layoutElement;

    private Dictionary<GameObject, ElementVisibility> m_elementVisibilities = new Dictionary<GameObject, ElementVisibility>();

    public enum BaseType
    {
        HomeBase = 0,
        OwnResourceBase,        // any resource base including scavengers owned by me
        Scout,
        Combat,
        Replay,
        TutorialAlways,
        LAST
    }

    [Header("Camera distance")]
    [Range(-10, 10)]
    public float m_camDistanceToZoomMultiplier;
    [Range(-100, 100)]
    public float m_camDistanceToZoomOffset = 1;
    [Header("Camera distance for Upgrade Available")]
    [Range(-10, 10)]
    public float m_upgAvailableCamDistanceToZoomMultiplier;
    [Range(-100, 100)]
    public float m_upgAvailableCamDistanceToZoomOffset = 1;

    public RectTransform m_buildingRect;
    [Header("Building Rect")]
    public float m_buildingRectToDecalMultiplier = 100;
    public float m_buildingRectNearHeight = 260f;
    public float m_buildingRectFarHeight = 470f;

    public Animator m_animator;
    /// <summary>
    /// These cached capacity checks are static, so all popups share one result per resource type.
    /// </summary>
    private static OncePerFrameProperty<bool> m_hasPlayerMoreIridiumCapacity;
    private static OncePerFrameProperty<bool> m_hasPlayerMoreCarbonCapacity;
    private static OncePerFrameProperty<bool> m_hasPlayerMoreUraniumCapacity;

    /// <summary>
    /// The normalized field of view is shared by all popups, and setZoomLevel computes it.
    /// </summary>
    protected static OncePerFrameProperty<float> m_fovValue;

    List<UnityEngine.UI.LayoutElement> m_childLayouts = new List<LayoutElement>();
    List<UnityEngine.UI.LayoutElement> m_activeChildLayouts = new List<LayoutElement>();

    private void Awake()
    {
        //Find all elements with attribute.
        var mapped = gameObject.GetComponents<MonoBehaviour>().SelectMany(b => (b as object).GetType().GetFields(), (b, fls) => new { b, fls }).Where(a => (a.fls as MemberInfo).GetCustomAttributes(typeof(PopupButtonVisible), false).Count(atr =>  atr.GetType() == typeof(PopupButtonVisible)) > 0).Select(a=>new ExposedProp(a.b,a.fls as System.Reflection.FieldInfo));
        List<ExposedProp> fieldsOfInterest = new List<ExposedProp>();
        fieldsOfInterest = mapped.ToList();
        foreach (var f in fieldsOfInterest)
        {
            if(f.Key == null)
            {
                // Entries with a null component are skipped, because they have no instance to read
                // the field from.
                continue;
            }
            PopupButtonVisible attr = Attribute.GetCustomAttribute(f.Value, typeof(PopupButtonVisible)) as PopupButtonVisible;
            MonoBehaviour value =  f.Value.GetValue(f.Key) as MonoBehaviour;
            // A field can hold a component, which gives its gameObject, or a GameObject directly.
            // Any other value becomes null and is skipped.
            GameObject btGo = value == null? f.Value.GetValue(f.Key) as GameObject : value.gameObject;
            if (btGo == null)
            {
                continue;
            }
            var visibleOn = new HashSet<BaseType>(attr.m_visibleTypes);
            // If two fields point to the same GameObject, the one read later replaces the earlier
            // mapping.
            m_elementVisibilities[btGo] = new ElementVisibility(visibleOn);
        }
        m_animator = GetComponent<Animator>(); 

        // grab children of the button holder
        if (m_buttonsHolder)
        {
            m_layoutElement = m_buttonsHolder.GetComponent<UnityEngine.UI.LayoutElement>();
            // Enumerating a Transform visits only its direct children, and children without a
            // LayoutElement take no part in placeButtonsInArc.
            foreach (Transform t in m_buttonsHolder)
            {
                UnityEngine.UI.LayoutElement le = t.GetComponent<UnityEngine.UI.LayoutElement>();
                if(le != null)
                {
                    m_childLayouts.Add(le);
                }
            }
        }
    }

    // Use this for initialization
    public virtual void Start()
    {
        // initialize world camera
        foreach (var canvas in m_canvases)
        {
            // Null canvas entries are skipped; each remaining canvas gets the playfield camera.
            if (canvas)
            {
                canvas.worldCamera = PlayfieldCameraController.instance.getCamera();
            }
        }
    }

    protected bool upgradeAvailable(bool currenciesAlso)
    {
        // Nature and Mine buildings are never offered an upgrade, and neither is a building that
        // is already upgrading. Only then is currenciesAlso passed to the building's own check.
        return !m_building.isUpgrading() &&
                    m_building.m_specialBuildingType != Building.eSpecialBuildingType.Nature &&  // nature special buildings can never upgrade
                    m_building.m_specialBuildingType != Building.eSpecialBuildingType.Mine && // mine cannot be upgraded
                    m_building.upgradeAvailable(currenciesAlso);
    }

    protected bool hasMoreLevels()
    {
        return (m_building.m_specialBuildingType != Building.eSpecialBuildingType.Nature) &&  // nature special buildings can never upgrade
             (m_building.hasMoreLevels());
    }

    protected bool isInfoButtonCapable()
    {
        return ((m_building.m_specialBuildingType != Building.eSpecialBuildingType.Nature));
    }

    protected bool showIndicator(Behaviour indicator, bool show)
    {
        if (indicator == null)
        {
            return false;
        }

        // The caller's condition can only be narrowed here: the indicator shows only if
        // shouldBeVisible also agrees.
        show = show && shouldBeVisible(indicator.gameObject);
        // SetActive is called only when the state really changes.
        if (indicator.gameObject.activeSelf != show)
        {
            indicator.gameObject.SetActive(show);
        }

        return show;    // to be able to determine whether we should show the button too
    }

    protected bool showButton(Button button, bool show)
    {
        if (button == null)
        {
            return false;
        }

        show = show && shouldBeVisible(button.gameObject);
        if (button.gameObject.activeSelf != show)
        {
            button.gameObject.SetActive(show);
            // StoryController is asked to recheck buttons only when a button's active state
            // changes. Indicators do not trigger this.
            Singleton<StoryController>.instance.m_checkButtonsOnNextUpdate = true;
        }

        return show;    // to be able to determine whether we should show the button too
    }

    /// <summary>
    /// Returns the shared popup flag. While the base type is still fresh it returns at once;
    /// otherwise it maps the playfield mode to a base type and show flags. In Editor mode, a planet
    /// that is neither the home base nor a resource base keeps the previous base type. Replay mode
    /// changes the base type but not the show flags.
    /// </summary>
    protected bool setShowType()
    {
        // there can be transition periods - base type changed, but popups not updated yet. 
        if (ElementVisibility.m_currentBaseType.isFresh)
        {
            return m_showPopup;         // an umbrella "show" reflecting the mode popups can be shown when base types are as they should be
        }

        // first try to determine any transition modes		
        PlayfieldPlayerController.Mode curMode = BasicSingleton<PlayfieldPlayerController>.instance.mode;
        if (curMode == PlayfieldPlayerController.Mode.Editor)
        {
            if (Singleton<GameController>.instance.isAtHomeBase())
            {
                ElementVisibility.m_currentBaseType = BaseType.HomeBase;
            }
            else
            {
                Planet p = Singleton<GameController>.instance.activePlanet;
                // An owned resource base gets its own type; a resource base owned by anyone else
                // is treated as Scout.
                if (p.isResourceBase())
                {
                    if (p.GetPlanetOwnerType() == ePlanetOwnerType.MyPlanet)
                    {
                        ElementVisibility.m_currentBaseType = BaseType.OwnResourceBase;
                    }
                    else
                    {
                        ElementVisibility.m_currentBaseType = BaseType.Scout;
                    }
                }
            }
        }
        else if (curMode == PlayfieldPlayerController.Mode.Replay)
        {
            ElementVisibility.m_currentBaseType = BaseType.Replay;
        }
        else if (curMode == PlayfieldPlayerController.Mode.Scout)
        {
            ElementVisibility.m_currentBaseType = BaseType.Scout;
        }
        else if (curMode == PlayfieldPlayerController.Mode.Combat)
        {
            ElementVisibility.m_currentBaseType = BaseType.Combat;
        }

        if (curMode == PlayfieldPlayerController.Mode.Scout)		// don't relate on the way things are now...
        {
            m_showPopup = true;
            m_showButtons = true;
        }
        else if (curMode == PlayfieldPlayerController.Mode.Editor)
        {
            m_showPopup = true;
            m_showButtons = true;
        }
        else if (curMode == PlayfieldPlayerController.Mode.Combat)
        {
            m_showPopup = false;
            m_showButtons = false;
        }

        return m_showPopup;
    }

    /// <summary>
    /// A null target, or one without the attribute, counts as visible. A marked target needs the
    /// current base type in its set. During the tutorial, StoryController.checkButtonEnable can
    /// also hide a visible element unless its set includes TutorialAlways. For example, an element
    /// marked (HomeBase, TutorialAlways) at the home base skips that tutorial check.
    /// </summary>
    protected bool shouldBeVisible(GameObject target)
    {
        if (target == null)
        {
            return true;
        }

        ElementVisibility ev = null;
        m_elementVisibilities.TryGetValue(target, out ev);
        bool show = (ev == null) || ev.isVisible();

        if (show && Singleton<StoryController>.isCreated() && !Singleton<StoryController>.m_appQuit && Singleton<StoryController>.instance.isInTutorialMode() && (ev != null) && !ev.isVisibleAtSpecific(BaseType.TutorialAlways))
        {
            show = Singleton<StoryController>.instance.checkButtonEnable(target);
        }

        return show;
    }

    /// <summary>
    /// Returns true when the player's stored amount of the miner's resource is below its maximum
    /// storage. It returns false with no miner or another resource type. Each result is cached in a
    /// shared property and recomputed only when that property is no longer fresh.
    /// </summary>
    protected bool hasPlayerMoreCapacity()
    {
        if (m_miner == null)
        {
            return false;
        }

        switch (m_miner.m_miningType)
        {
            case eResourceType.Carbon:
                if (!m_hasPlayerMoreCarbonCapacity.isFresh)
                {
                    m_hasPlayerMoreCarbonCapacity.value = PrefabSingleton<CWPlayer>.instance.m_playerProfile.carbon < PrefabSingleton<CWPlayer>.instance.m_carbonMaxStorage;
                }
                return m_hasPlayerMoreCarbonCapacity.value;

            case eResourceType.Iridium:
                if (!m_hasPlayerMoreIridiumCapacity.isFresh)
                {
                    m_hasPlayerMoreIridiumCapacity.value = PrefabSingleton<CWPlayer>.instance.m_playerProfile.iridium < PrefabSingleton<CWPlayer>.instance.m_iridiumMaxStorage;
                }
                return m_hasPlayerMoreIridiumCapacity.value;

            case eResourceType.Uranium:
                if (!m_hasPlayerMoreUraniumCapacity.isFresh)
                {
                    m_hasPlayerMoreUraniumCapacity.value = PrefabSingleton<CWPlayer>.instance.m_playerProfile.uranium < PrefabSingleton<CWPlayer>.instance.m_uraniumMaxStorage;
                }
                return m_hasPlayerMoreUraniumCapacity.value;
        }

        return false;
    }

    protected bool hasEnoughHarvestedToShowInnerButton()
    {
        return (m_miner != null && m_miner.hasEnoughHarvestedToShowInnerButton());
    }

    protected bool hasEnoughHarvestedToShowUpButton()
    {
        return (m_miner != null && m_miner.hasEnoughHarvestedToShowUpButton());
    }

    protected void showResourceEffect(int resource, eResourceType resourceType)
    {
        CollectResourceSpawner.spawnCollectResource(resourceType, gameObject, resource, false, false);
    }

    /// <summary>
    /// Normalizes the current FOV into 0..1 between the min and max FOV; InverseLerp clamps values
    /// outside that range. If no camera controller exists, it caches 1 and returns at once, without
    /// scaling. Note that it returns the normalized FOV, not the scale it applies.
    /// </summary>
    public virtual float setZoomLevel()
    {
        if (!m_fovValue.isFresh)	// get fov value
        {
            if (!BasicSingleton<PlayfieldCameraController>.isCreated())
            {
                return m_fovValue.value = 1;			// problem
            }
            else
            {
                m_fovValue = Mathf.InverseLerp(BasicSingleton<PlayfieldCameraController>.instance.m_minFOV, BasicSingleton<PlayfieldCameraController>.instance.m_maxFOV, BasicSingleton<PlayfieldCameraController>.instance.m_curFOV);
            }
        }

        // Example: a normalized FOV of 0.5, a multiplier of 2 and an offset of 1 give 2.
        float camDistance = m_fovValue.value * m_camDistanceToZoomMultiplier + m_camDistanceToZoomOffset;	// zoom

        // Resetting localScale first makes lossyScale equal to the parents' combined scale, so
        // dividing by it gives a world scale of camDistance. With a parent scale of 0.5, the local
        // scale becomes 4 and the world scale 2.
        transform.localScale = Vector3.one;
        Vector3 compensation = transform.lossyScale;

        Vector3 s = transform.localScale;
        s.x = (compensation.x == 0) ? 0.000001f : camDistance / compensation.x;
        s.y = (compensation.x == 0) ? 0.000001f : camDistance / compensation.y;
        s.z = (compensation.x == 0) ? 0.000001f : camDistance / compensation.z;

        transform.localScale = s;

        // set building rect
        if (m_buildingRect && camDistance != 0 && m_building)
        {
            Vector3 buildingSize = m_building.getPopupRectOffsetAndHeight();
            // The decal size shrinks as the popup grows, to offset its scale. For example, z = 3,
            // a multiplier of 100 and camDistance 2 give a 150 by 150 rect, placed at the
            // building's x and y offset.
            buildingSize.z = m_buildingRectToDecalMultiplier * buildingSize.z / camDistance;
            m_buildingRect.sizeDelta = new Vector2(buildingSize.z, buildingSize.z);
            m_buildingRect.localPosition = new Vector3(buildingSize.x, buildingSize.y, 0);
        }

        return m_fovValue.value;
    }

    public void onClickResourceButton()
    {
        if (m_miner != null)
        {
            // Collecting works only at the home base. A zero or negative result gives no effect,
            // no HUD refresh and no fly-up number.
            if (Singleton<GameController>.instance.isAtHomeBase())
            {
                MasterAudio.PlaySoundAndForget("GUI/Homebase/Resource tap");

                int earned = m_miner.collectResource();
                if (earned > 0)
                {
                    showResourceEffect(earned, m_miner.m_miningType);

                    if (ResourceHUDScreenController.instance)
                    {
                        ResourceHUDScreenController.instance.setRefresh();
                    }

                    flyUpAmount(earned, m_miner.m_miningType);
                }
            }
        }
    }

    public void flyUpAmount(int amount, eResourceType resourceType)     // created in higher class tho to pass on
    {
        // Amounts of zero or less create no flyer.
        if(amount <= 0)
            return;

        FlyerCargoAmountDisplay.create(transform, resourceType, amount, false, true);
    }

    public virtual void onBuildingSelected()	// to be overloaded if needed
    {
        // Only BasicBuildingPopup instances are attached to EnhancedBuildingPopup; other popups do
        // nothing here.
        if (this is BasicBuildingPopup)
        {
            EnhancedBuildingPopup.instance.attach(m_building, this as BasicBuildingPopup);
        }
    }

	protected void placeButtonsInArc()
	{
		// Without a LayoutElement on the buttons holder, the buttons are never arranged.
		if(m_layoutElement == null)
			return;

		List<LayoutElement> lastRound = m_activeChildLayouts;

		m_activeChildLayouts = m_childLayouts.Where(x => x.gameObject.activeSelf).ToList();

		// if lists are the same no need to recalc
		if( (lastRound.Count == m_activeChildLayouts.Count) && (Enumerable.SequenceEqual(lastRound, m_activeChildLayouts)))
		{
			return;
		}
			
		var parentHeight = m_layoutElement.preferredHeight;

		// A single active button simply takes the holder's full height.
		if(m_activeChildLayouts.Count == 1)
		{
			m_activeChildLayouts[0].preferredHeight = parentHeight;
			return;
		}

		for (int i = 0; i < m_activeChildLayouts.Count; ++i)
		{
			float orig = m_activeChildLayouts[i].preferredWidth;
			// goal is 1 at both ends and 0 in the middle. With three buttons the goals are 1, 0,
			// 1, so the outer two get the holder's height and the middle one gets its own
			// preferred width. This is what shapes the arc.
			float goal = Mathf.Abs(Mathf.Lerp(-1f, 1f, (float)i / ((float)m_activeChildLayouts.Count - 1)));
			m_activeChildLayouts[i].preferredHeight = Mathf.Lerp(orig, parentHeight, goal);
		}
	}
}
