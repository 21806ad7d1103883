/*
 * Shows what a landing pad holds by placing inactive unit copies on the pad's numbered unit
 * markers, showing or hiding them by count, drawing the slot limit as two digits through texture
 * offsets, and freezing two animation clips at a fill level. It has two modes. attachToTroop binds
 * the pad to one of the player's troops, and alienInit fills the private ap values from another
 * player's profile. Both then call setPos and updateDisplay, which picks the troop or alien path
 * by whether m_troop is set. Either init method must run first, since it sets m_building and the
 * per-instance digit materials. Update redraws whenever the bound troop reports a finished unit
 * while it is loading.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class LandingPadComponent : MonoBehaviour
{
	/// <summary>
	/// Set only by attachToTroop. Its presence selects the troop display path, and OnDestroy clears
	/// its back-reference.
	/// </summary>
	public Troop m_troop;
    private LandingPadMarker landingPadMarker;
    /// <summary>
    /// Marker slot used by both modes. The display code acts only on indices 0 to 7 and returns
    /// early for anything else, including the default -1.
    /// </summary>
    public int m_markerIndex = -1;
    public Building m_building;
    public eBuildCategory[] m_disabledCategories;
    /// <summary>
    /// Last entry of currentKillables after a redraw. Its typeName is compared against the wanted
    /// unit type to tell whether the units must be rebuilt.
    /// </summary>
    private Killable m_killable;
    /// <summary>
    /// Killable children found under the marker, minus the pad's own Building, plus any copies
    /// spawned in the current redraw.
    /// </summary>
    private List<Killable> currentKillables = new List<Killable>();
    public Text m_amountText;
    private Animation m_animation;
    public AnimationClip m_stripeAnimation;
    public AnimationClip m_redYellowGreenAnimation;
    public MeshRenderer m_unitCountTen;
    public MeshRenderer m_unitCountOne;
    /// <summary>
    /// Keyed by unit type, and each create overwrites the entry, so it keeps only the last spawned
    /// copy per type.
    /// </summary>
    private Dictionary<string, GameObject> m_GameObjs = new Dictionary<string, GameObject>();

    /// <summary>
    /// Alien-mode counterpart of the troop fields. alienInit fills it, and updateDisplayAlienPlanet
    /// and clearUnits read it.
    /// </summary>
    private alienparams ap = new alienparams();
    private struct alienparams
    {
        public string unitType;
        public int landingPadLevel;
		public int slotCapacity;
		public bool isLandingPadUpgrading;
		public int maxUnitCount;
		public int maxSlotNeeded;
    }

    static private Color m_emptyColor = Color.red;
    static private Color m_partialColor = Color.yellow;
    static private Color m_fullColor = Color.green;

	void Update()
	{
        if(m_troop != null && m_troop.isLoading())
        {
            // Only polled while the troop is loading. When checkBuildCount returns true, the pad
            // redraws and plays the voice line on the first live, active Unit it shows.
            if( m_troop.checkBuildCount())
            {
                Debug.LogFormat("New permanent troop detected! Updating display!");
                updateDisplay();

                //Play a "ready to go" voice at a random speed
                Unit unit = currentKillables.FirstOrDefault(x => x != null && x.gameObject != null && x.gameObject.activeInHierarchy && x is Unit) as Unit;
                if (unit != null)
                {
                    PrefabSingleton<UnitVoiceManager>.instance.playVoice(unit, "/armingDone", UnityEngine.Random.Range(1f, 1.5f));
                }
            }
        }
	}

    public void attachToTroop()
    {
        // One-time setup, guarded by m_building being null. Because m_building is assigned at the
        // end, the materials are duplicated only once even if this runs again.
        if (m_building == null)
        {
            m_animation = GetComponent<Animation>();

            //Duplicate the material so that we can change its texture offset independently.
            //Can't perform this in the editor because the prefab would then forever overwrite its own material.
            if (m_unitCountTen)
            {
                m_unitCountTen.material = Object.Instantiate(m_unitCountTen.material);
            }

            if (m_unitCountOne)
            {
                m_unitCountOne.material = Object.Instantiate(m_unitCountOne.material);
            }

            m_building = GetComponent<Building>();
        }

        // A pad without a Building stops here, before setPos, which dereferences m_building.
        if (m_building == null)
        {
            return;
        }

        // Binds the troop in that slot and copies the pad's level, slot limit (the SlotsLimit
        // parameter at level, with a level of at least 1) and self-upgrade flag into it, so the
        // troop's counts follow this pad.
        if (m_markerIndex >= 0 && m_markerIndex < 8)
        {
            //grab the troop according to index.
            m_troop = PrefabSingleton<CWPlayer>.instance.getTroop(m_markerIndex);
            m_troop.m_landingPadComponent = this;
            m_troop.m_landingPadLevel = m_building.m_level;

            m_troop.m_slotCapacity = Singleton<GameData>.instance.getParamInt(m_building.typeName, "SlotsLimit", Mathf.Max(1, m_building.m_level), 5);
            m_troop.m_isLandingPadUpgrading = m_building.m_upgradeTypeInProgess == Building.eUpgradeProcessType.SelfUpgrade;
        }
        else if (Singleton<StoryController>.instance.isInTutorialMode() && PrefabSingleton<CWPlayer>.instance.nTroops() > 0)
        {
        }

        // Repositions the pad before drawing it, so the spawned units sit on the correct marker.
        setPos();
        updateDisplay();
	}

    /// <summary>
    /// Only refreshes the two digits from the Building's SlotsLimit, and needs both digit
    /// renderers. It does not touch the marker index.
    /// </summary>
    public void setLandingPadIndex()
    {
        if (m_unitCountTen && m_unitCountOne)
        {
            var building = GetComponent<Building>();
            if (building)
            {
                var sc = Singleton<GameData>.instance.getParamInt(building.typeName, "SlotsLimit", Mathf.Max(1, building.m_level), 5);

                // Each digit shifts the texture down by one sixteenth per unit. For example, a
                // limit of 12 gives the tens digit 1 (offset 1 - 1/16 = 0.9375) and the ones digit
                // 2 (offset 0.875). A limit of 125 would show 2 and 5.
                m_unitCountTen.material.SetTextureOffset("_MainTex", new Vector2(0, 1 - (sc/10 % 10)/16f));
                m_unitCountOne.material.SetTextureOffset("_MainTex", new Vector2(0, 1 - (sc%10)/16f));
            }
        }
    }    

    /// <summary>
    /// Sets up the same way as attachToTroop, but stores everything in ap instead of a troop, so
    /// updateDisplay takes the alien path.
    /// </summary>
    public void alienInit(PlayerProfileTable data)
    {
        if (m_building == null)
        {
            m_animation = GetComponent<Animation>();

            //Duplicate the material so that we can change its texture offset independently.
            if (m_unitCountTen)
            {
                m_unitCountTen.material = Object.Instantiate(m_unitCountTen.material);
            }

            if (m_unitCountOne)
            {
                m_unitCountOne.material = Object.Instantiate(m_unitCountOne.material);
            }

            m_building = GetComponent<Building>();
        }

        if (m_building == null)
        {
            return;
        }

        ap.slotCapacity = Singleton<GameData>.instance.getParamInt(m_building.typeName, "SlotsLimit", Mathf.Max(1, m_building.m_level), 5);        
        ap.isLandingPadUpgrading = m_building.m_upgradeTypeInProgess == Building.eUpgradeProcessType.SelfUpgrade;

        ap.landingPadLevel = m_building.m_level;

        // Default of 4 units applies when the profile has no units array or the slot entry is
        // null.
        ap.maxUnitCount = 4;
        if (data.units != null)
        {
            // The entry at this pad's marker index describes what the pad holds.
            UnitData o = data.units[m_markerIndex];
            if (o != null)
            {
                if (o.unitID != 0)
                {
                    var path = Singleton<CWFactory>.instance.getPrefabByMurMurHash(o.unitID);
                    // Reduces the prefab path to the text after its last '/' and then to its base
                    // class name, which becomes the unit type passed to the factory and the
                    // markers.
                    ap.unitType = CWUtil.getPrefabBaseClassName(path.Substring(path.LastIndexOf('/')+1));

                    // A type whose name contains Hero shows one unit that counts as filling every
                    // slot.
                    if (ap.unitType.Contains("Hero"))
                    {
                        ap.maxUnitCount = 1;
                        ap.maxSlotNeeded = ap.slotCapacity;
                    }
                    else
                    {
                        // Whole units that fit. For example, capacity 10 with 3 slots per unit
                        // gives 3 units and 9 slots used, so the stripe clip later sits at 90
                        // percent.
                        int maxSlotNeeded = Singleton<GameData>.instance.getUnitSlotsNeeded(ap.unitType, 1);
                        ap.maxUnitCount = ap.slotCapacity / maxSlotNeeded;
                        ap.maxSlotNeeded = ap.maxUnitCount * maxSlotNeeded;
                    }
                }
                else if (m_building.m_specialBuildingType == Building.eSpecialBuildingType.SpacePort)
                {
                    // An empty SpacePort slot gets a hero type built from the first character of
                    // this GameObject's name.
                    ap.unitType = name[0] + "_Hero";
                    ap.maxUnitCount = 1;
                    ap.maxSlotNeeded = ap.slotCapacity;
                }
            }
        }

		setPos();
		updateDisplay();
	}

    public void updateDisplay()
    {
        // Does nothing while the application is quitting, so no units are spawned or destroyed
        // then.
        if (Singleton<GameController>.m_appQuit)
        {
            return;
        }
        

        if (m_troop != null)
            updateDisplayTroop();
        else
            updateDisplayAlienPlanet();
    }

    /// <summary>
    /// Compares the units already under the marker with ap.unitType. It clears them on a type
    /// change and spawns a full set when there are none or after clearing. It then shows the first
    /// maxUnitCount copies and sets the digits and clips from ap.
    /// </summary>
    private void updateDisplayAlienPlanet()
    {
        if (m_markerIndex < 0 || m_markerIndex >= 8 || m_building == null)
        {
            return;
        }

        landingPadMarker = BasicSingleton<Playfield>.instance.GetLandingPadMarker(m_markerIndex);
        if (landingPadMarker == null)
        {
            return;
        }

        // Passing true includes inactive children, so hidden copies from earlier redraws are found
        // and not spawned twice.
        currentKillables = new List<Killable>(landingPadMarker.GetComponentsInChildren<Killable>(true));
        if (m_building != null)
        {
            currentKillables.Remove(m_building);
        }

        bool hasKillables = currentKillables.Count != 0;
		bool hadKillables = m_killable != null;
        // A rebuild is needed only when units exist and the last one is of another type than
        // ap.unitType.
        bool isChanging = hadKillables && hasKillables && ap.unitType != m_killable.typeName;

        //Clear existing units
        if (isChanging)
        {
            clearUnits();
        }
        
		//Create new units
        if (hasKillables && !isChanging)
        {
            //Do nothing, we've reached the desired result
        }
        else
        {
            //Case 1: incoming troop was not present, requires immediate creation
            //Case 2: incoming troop was present, but is about to change - requires clearing old type, and creating new units

            int markerIndex = 1;
            // Markers are numbered from 1 upward per unit type. The loop fills each one until
            // getUnitMarkerTransform returns null, so the marker layout, not maxUnitCount, decides
            // how many copies exist.
            while (true)
            {
                Transform unitMarkerTransform = landingPadMarker.getUnitMarkerTransform(ap.unitType, markerIndex);
                if (unitMarkerTransform == null)
                {
                    break;
                }

                GameObject unit = null;
                GameObject unitItem = Singleton<CWFactory>.instance.create(ap.unitType, -1, null, true);
                unitItem.SetActive(false);
                m_GameObjs[ap.unitType] = unitItem;
                unit = unitItem.gameObject;
                if (unit)
                {
                    unit.transform.SetParent(unitMarkerTransform, false);
                    unit.transform.localPosition = Vector3.zero;
                    currentKillables.Add(unit.GetComponent<Killable>());
                }                

                markerIndex++;
            }
        }

        // The last copy spawned or found becomes the reference type for the next type-change
        // check.
        m_killable = currentKillables == null || currentKillables.Count == 0 ? null : currentKillables.Last();

		//Adjust unit visibility
        if (currentKillables != null && currentKillables.Count > 0 && ap.maxUnitCount != 0)
        {
            // Only the first maxUnitCount entries stay active. For example, with 4 markers and 3
            // units, index 3 is hidden.
            for (int i = 0; i < currentKillables.Count; i++)
            {
                if (currentKillables[i] != null)
                    currentKillables[i].gameObject.SetActive(i < ap.maxUnitCount);
            }
        }
		
        // Both values come from ap.maxUnitCount, so in this mode the red-yellow-green clip is
        // always sampled at its end.
        int maxEnabled = ap.maxUnitCount;
        int maxVisible = ap.maxUnitCount;

        if (m_unitCountTen && m_unitCountOne)
        {
            m_unitCountTen.material.SetTextureOffset("_MainTex", new Vector2(0, 1 - (ap.slotCapacity / 10 % 10) / 16f));
            m_unitCountOne.material.SetTextureOffset("_MainTex", new Vector2(0, 1 - (ap.slotCapacity % 10) / 16f));
        }

        // Every clip state is first reset to disabled with zero weight, so only the two clips set
        // below add to the sampled pose.
        if (m_animation)
        {
            AnimationState anim = null;
            foreach (AnimationState state in m_animation)
            {
                state.enabled = false;
                state.weight = 0;
                state.layer = 0;
            }

            if (m_stripeAnimation)
            {
                anim = m_animation[m_stripeAnimation.name];
                if (anim != null)
                {
                    anim.blendMode = AnimationBlendMode.Blend;
                    anim.weight = 1.0f;
                    // Speed 0 with an explicit time and Sample() holds the stripe at the fraction
                    // of slots used, maxSlotNeeded / slotCapacity of the clip length.
                    anim.time = (float)ap.maxSlotNeeded / (float)ap.slotCapacity * anim.length;
                    anim.enabled = true;
                    anim.speed = 0.0f;
                    m_animation.Sample();
                }
            }

            if (m_redYellowGreenAnimation)
            {
                anim = m_animation[m_redYellowGreenAnimation.name];
                if (anim != null)
                {
                    anim.blendMode = AnimationBlendMode.Blend;
                    anim.weight = 1.0f;
                    float progress = (maxEnabled == maxVisible) ? 1.0f : 0.0f;
                    anim.time = progress * anim.length;
                    anim.enabled = true;
                    anim.speed = 0.0f;
                    m_animation.Sample();
                }
            }
        }
    }

    /// <summary>
    /// Reads the wanted state from the troop instead of ap. Here hasKillables means the troop
    /// should show units, and hadKillables means units already sit under the marker.
    /// </summary>
    private void updateDisplayTroop()
    {
        if (m_markerIndex < 0 || m_markerIndex >= 8 || m_building == null || m_troop == null)
        {
            return;
        }

        landingPadMarker = BasicSingleton<Playfield>.instance.GetLandingPadMarker(m_markerIndex);
        if (landingPadMarker == null)
        {
            return;
        }

        currentKillables = new List<Killable>(landingPadMarker.GetComponentsInChildren<Killable>(true));
        if (m_building != null)
        {
            currentKillables.Remove(m_building);
        }

        // A troop with no type or zero units should show nothing, which triggers clearUnits below.
        bool hasKillables = !m_troop.hasNoType() && m_troop.m_unitCount != 0;
        bool hadKillables = currentKillables.Count != 0;
        bool hadtKillable = m_killable != null;
        bool isChanging = hadtKillable && hadKillables && hasKillables && m_killable.typeName != m_troop.m_unitType;

        //Clear existing units
        if (!hasKillables || isChanging)
        {
            clearUnits();
        }

        // Spawns only when units are wanted and either none are present or the type just changed
        // and clearUnits emptied the list.
        if (hasKillables && (!hadKillables || isChanging))
        {
            //Case 1: incoming troop was not present, requires immediate creation
            //Case 2: incoming troop was present, but is about to change - requires clearing old type, and creating new units

            int markerIndex = 1;
            while (true)
            {
                Transform unitMarkerTransform = landingPadMarker.getUnitMarkerTransform(m_troop.m_unitType, markerIndex);
                if (unitMarkerTransform == null)
                {
                    break;
                }

                GameObject unit = null;
                GameObject unitItem = Singleton<CWFactory>.instance.create(m_troop.m_unitType, -1, null, true);
                // The display copies get their WeaponController disabled before they are hidden
                // and parented.
                WeaponController weaponController = unitItem.GetComponent<WeaponController>();
                if (weaponController != null)
                {
                    weaponController.enabled = false;
                }
                unitItem.SetActive(false);
                m_GameObjs[m_troop.m_unitType] = unitItem;
                unit = unitItem.gameObject;
                if (unit)
                {
                    unit.transform.SetParent(unitMarkerTransform, false);
                    unit.transform.localPosition = Vector3.zero;
                    currentKillables.Add(unit.GetComponent<Killable>());
                }

                markerIndex++;
            }
        }

        // A cleared troop leaves the list empty, so m_killable becomes null and the next redraw
        // cannot report a type change.
        m_killable = currentKillables == null || currentKillables.Count == 0 ? null : currentKillables.Last();
        
        //Adjust unit visibility
        if (hasKillables && currentKillables != null && currentKillables.Count > 0 && m_troop.m_unitTypeDescriptor.m_slotsNeeded != 0)
        {
            // Shows as many copies as the troop has units, in marker order.
            for (int i = 0; i < currentKillables.Count; i++)
            {
                if (currentKillables[i] != null && currentKillables[i].gameObject != null)
                    currentKillables[i].gameObject.SetActive(i < m_troop.m_unitCount);
            }
        }

        int maxEnabled;
        int numUnit;
        // A typed troop reports its unit count and its maximum. An empty troop reports 0 against
        // its slot capacity, so the traffic-light clip stays at its start.
        if (!m_troop.hasNoType() && m_troop.m_unitTypeDescriptor.m_slotsNeeded != 0)
        {
            numUnit = m_troop.m_unitCount;

            maxEnabled = m_troop.getMaxUnitCount();
        }
        else
        {
            numUnit = 0;

            maxEnabled = m_troop.m_slotCapacity;
        }

        if (m_unitCountTen && m_unitCountOne)
        {
            m_unitCountTen.material.SetTextureOffset("_MainTex", new Vector2(0, 1 - (m_troop.m_slotCapacity / 10 % 10) / 16f));
            m_unitCountOne.material.SetTextureOffset("_MainTex", new Vector2(0, 1 - (m_troop.m_slotCapacity % 10) / 16f));
        }

        if (m_animation)
        {
            AnimationState anim = null;
            foreach (AnimationState state in m_animation)
            {
                state.enabled = false;
                state.weight = 0;
                state.layer = 0;
            }

            if (m_stripeAnimation)
            {
                anim = m_animation[m_stripeAnimation.name];
                if (anim != null)
                {
                    if (m_troop.m_unitTypeDescriptor != null)
                    {
                        anim.blendMode = AnimationBlendMode.Blend;
                        anim.weight = 1.0f;
                        // While loading, the stripe shows the target fill, otherwise the current
                        // one. For example, 2 units of 3 slots in capacity 10 give 0.6 of the
                        // clip, and loading toward 3 units gives 0.9.
                        anim.time = (float)((m_troop.isLoading() ? maxEnabled : numUnit) * m_troop.m_unitTypeDescriptor.m_slotsNeeded) / (float)m_troop.m_slotCapacity * anim.length;
                        anim.enabled = true;
                        anim.speed = 0.0f;
                        m_animation.Sample();
                    }
                }
            }

            if (m_redYellowGreenAnimation)
            {
                anim = m_animation[m_redYellowGreenAnimation.name];
                if (anim != null)
                {
                    anim.blendMode = AnimationBlendMode.Blend;
                    anim.weight = 1.0f;
                    // Jumps to the clip's end only once the unit count reaches the maximum.
                    // Otherwise it holds at the start.
                    float progress = (numUnit >= maxEnabled) ? 1.0f : 0.0f;
                    anim.time = progress * anim.length;
                    anim.enabled = true;
                    anim.speed = 0.0f;
                    m_animation.Sample();
                }
            }
        }
    }

    /// <summary>
    /// Destroys the tracked copies and then empties every numbered marker of the current type. This
    /// removes copies that were never tracked in currentKillables. It needs landingPadMarker, which
    /// only the display methods set.
    /// </summary>
    private void clearUnits()
    {
        if (landingPadMarker == null || currentKillables == null)
        {
            return;
        }

        //If a killable was still there from the previous update, we blow it up!
        foreach (Killable k in currentKillables)
        {
            // DestroyImmediate removes the objects at once, so the spawn loop that follows in the
            // same redraw sees empty markers.
            if (k != null && k.gameObject != null)
            {
                Object.DestroyImmediate(k.gameObject);
            }
        }
        currentKillables.Clear();

        // Troop mode sweeps the troop's current unit type, which after a type change is the new
        // type. A troop with no type skips the sweep.
        if (m_troop != null)
        {
            if (m_troop.hasNoType())
            {
                return;
            }

            int markerIndex = 1;
            while (true)
            {
                Transform unitMarkerTransform = landingPadMarker.getUnitMarkerTransform(m_troop.m_unitType, markerIndex);
                if (unitMarkerTransform == null)
                {
                    break;
                }

                // Detaching each child first takes it out of childCount, so the inner loop always
                // advances to the next child.
                while (unitMarkerTransform.transform.childCount > 0)
                {
                    Transform t = unitMarkerTransform.transform.GetChild(0);
                    t.SetParent(null);
                    if (t.gameObject != null)
                    {
                        Object.DestroyImmediate(t.gameObject);
                    }
                }

                markerIndex++;
            }
        }
        else if (!string.IsNullOrEmpty(ap.unitType))
        {
            // Alien mode sweeps the markers of ap.unitType when one is set.
            int markerIndex = 1;
            while (true)
            {
                Transform unitMarkerTransform = landingPadMarker.getUnitMarkerTransform(ap.unitType, markerIndex);
                if (unitMarkerTransform == null)
                {
                    break;
                }

                while (unitMarkerTransform.transform.childCount > 0)
                {
                    Transform t = unitMarkerTransform.transform.GetChild(0);
                    t.SetParent(null);
                    if (t.gameObject != null)
                    {
                        Object.DestroyImmediate(t.gameObject);
                    }
                }

                markerIndex++;
            }
        }
    }

    /// <summary>
    /// Needs m_building, which both init methods check first. A SpacePort keeps its own position,
    /// and any other pad snaps to its marker.
    /// </summary>
    public void setPos()
    {
        if (m_building.m_specialBuildingType != Building.eSpecialBuildingType.SpacePort)
        {
            this.transform.position = BasicSingleton<Playfield>.instance.GetLandingPadMarker(m_markerIndex).transform.position;
        }
    }

    /// <summary>
    /// Clears the troop's link only if it still points here, so a pad bound to the same troop later
    /// keeps its link.
    /// </summary>
    void OnDestroy()
    {
        if (m_troop != null && m_troop.m_landingPadComponent == this)
        {
            m_troop.m_landingPadComponent = null;
        }
    }
}
