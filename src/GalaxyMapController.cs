/*
 * Drives the galaxy map screen: it turns finger taps and drags into planet and area selection,
 * shows the planet popup, and starts attacks, scouting, travel and area discovery. Each tap
 * raycasts the planets layer and asks the area editor for the area under the ray, then stores the
 * choice in m_selectedPlanet and m_activeArea, which the popup, attack and buy handlers read
 * later. Area popups are created, kept or destroyed by updateAreaPopups, with m_areaPopups and
 * each area's m_hasPopup kept in step. Start runs prepare once; each later OnEnable runs prepare
 * again and subscribes to finger input and economy changes, and OnDisable undoes those
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scene-level singleton for the map. Callers reach it through BasicSingleton, and popups call back
/// into its public button handlers.
/// </summary>
public class GalaxyMapController : BasicSingleton<GalaxyMapController>
{
    /// <summary>
    /// Set from the map camera controller in Start.
    /// </summary>
    private Camera m_camera = null;

    /// <summary>
    /// Planet chosen by the last tap, icon click or journal event; null means nothing is selected.
    /// Most popup and attack paths read it.
    /// </summary>
    public Planet m_selectedPlanet = null;
    /// <summary>
    /// Area under the last tap, or the area of the tapped planet. Area ID 0 is always stored as
    /// null here.
    /// </summary>
    private GalaxyMapArea m_activeArea = null;
    //when active popup is beeing moved we block new area clicks
    private bool m_blockAreaClick = false;

    /// <summary>
    /// Found among the map screen's children in Start. It stays null until the screen lookup
    /// callback runs.
    /// </summary>
    private PlanetPopup m_planetPopup = null;

    /// <summary>
    /// Popup of the area picked in areaClicked; onAreaBuyButton needs it to be non-null.
    /// </summary>
    private GalaxyMapAreaPopup m_activeAreaPopup = null;
    /// <summary>
    /// Single popup that lives in the map screen. areaClicked points it at the clicked area to show
    /// that area's discover button; revertAllSpecialPopups detaches it again.
    /// </summary>
    private GalaxyMapAreaPopup m_staticAreaPopup = null;
    private GameObject m_planetScanEffectPrefab = null;
    private PlanetOverlay m_planetScanEffect = null;
    public GameObject m_alterianHomePlanet; 
    public GameObject m_terranHomePlanet;

    /// <summary>
    /// One instantiated popup per area that currently shows one. An area's m_hasPopup must be true
    /// exactly when the area is a key here, and updateAreaPopups and clearAllPopups keep the two in
    /// step.
    /// </summary>
    private Dictionary<GalaxyMapArea, GalaxyMapAreaPopup> m_areaPopups = new Dictionary<GalaxyMapArea, GalaxyMapAreaPopup>();

    /// <summary>
    /// Drags whose scaled total delta is at or below this value are ignored by onFingerDrag, so
    /// small finger movements do not close popups.
    /// </summary>
    [Range(0, 50)]
    public float m_dragMagnitude = 5f;

    private bool m_started = false;

    private float cameraTravrelSpeed = 1f;
    /// <summary>
    /// Zoom level used by panCameraToPlanet, both for the transition and for turning screen offsets
    /// into world offsets.
    /// </summary>
    public float m_panCameraToPlanetZoomIn = 16f;

    /// <summary>
    /// Static, so it outlives this instance. attackPlanet and Attack set it, and onHomeBaseButton
    /// clears it.
    /// </summary>
    private static Planet m_attackedPlanet = null;

    public override void Awake()
    {
        base.Awake();

        // The listener is removed in OnDestroy, which keeps the dispatcher from calling a
        // destroyed object.
        MessageDispatcher.addListener("OfflineUpgradeFinished", onOfflineUpgradeFinished);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        MessageDispatcher.removeListener("OfflineUpgradeFinished", onOfflineUpgradeFinished);

        if (m_planetPopup)
        {
            // Called whenever a planet popup was found, so the popup can reset itself when the map
            // controller goes away.
            m_planetPopup.onRestartGame();
        }
    }

    public void onOfflineUpgradeFinished(IMessage msg)
    {
        // Existing popups switch to animated transitions before the refresh, so state changes
        // after an offline upgrade are visible.
        setAreaPopupInstant(false);
        updateAreaPopups();
    }

    /// <summary>
    /// Runs once, after the first OnEnable. m_started stays false until the end, so that first
    /// OnEnable skips prepare and the economy subscription, and this method calls prepare itself.
    /// </summary>
    public void Start()
    {
        m_camera = BasicSingleton<GalaxymapCameraController>.instance.camera;
        if (transform.parent != null)
        {
            // Keeps the whole map hierarchy alive across scene loads, so popups and overlays
            // created under it persist.
            DontDestroyOnLoad(transform.parent.gameObject);
        }

        // Removes popups left from an earlier run before prepare builds new ones.
        clearAllPopups();

        // The popup references are filled inside this callback. Until it runs, m_planetPopup and
        // m_staticAreaPopup stay null, and the code below checks them for null.
        GUIController.instance.getScreenByType(ScreenType.map, delegate(CWScreen mapScreen)
        {
            m_planetPopup = mapScreen.GetComponentInChildren<PlanetPopup>();
            m_staticAreaPopup = mapScreen.GetComponentInChildren<GalaxyMapAreaPopup>();
            if (m_staticAreaPopup)
            {
                m_staticAreaPopup.m_instantTransition = false;
                m_staticAreaPopup.hideDiscoverButton();
            }
        });

        prepare();

        m_started = true;
    }

    /// <summary>
    /// Resets the selection, rebuilds area popups with instant transitions so they appear without
    /// animating, rebuilds planet overlays, lets areas refresh their planets, and gives camera
    /// control back to the user.
    /// </summary>
    private void prepare()
    {
        m_activeArea = null;
        m_selectedPlanet = null;
        m_activeAreaPopup = null;

        setAreaPopupInstant(true);
        updateAreaPopups();

        generatePlanetOverlays();
        refreshAreas();

        BasicSingleton<GalaxymapCameraController>.instance.userControlEnabled = true;
    }

    /// <summary>
    /// The input manager reset runs right after subscribing, so the handlers start from fresh input
    /// state.
    /// </summary>
    private void subscribeFingerEvents()
    {
        InputManager.m_onFingerTapCB += onFingerTap;
        InputManager.m_onFingerDragCB += onFingerDrag;
        BasicSingleton<InputManager>.instance.reset();
    }

    private void unsubscribeFingerEvents()
    {
        InputManager.m_onFingerTapCB -= onFingerTap;
        InputManager.m_onFingerDragCB -= onFingerDrag;
    }

    /// <summary>
    /// The map is re-prepared only after Start has run once; the very first enable leaves that work
    /// to Start. Home planet visibility and finger input are handled on every enable.
    /// </summary>
    void OnEnable()
    {
        if (m_started)
        {
            prepare();
            Singleton<EconomyController>.instance.OnEconomyChanged += updateAreaPopups;
        }

        enableHomePlanet();

        subscribeFingerEvents();
    }

    /// <summary>
    /// Shows the home planet of the player's race and hides the other one. Any race other than
    /// Alterian gets the Terran planet, and either object may be null.
    /// </summary>
    void enableHomePlanet()
    {
        if (PrefabSingleton<CWPlayer>.instance.m_playerProfile.race == PlayerRace.Alterian)
        {
            if (m_alterianHomePlanet != null)
                m_alterianHomePlanet.SetActive(true);

            if (m_terranHomePlanet != null)
                m_terranHomePlanet.SetActive(false);
        }
        else
        {
            if (m_alterianHomePlanet != null)
                m_alterianHomePlanet.SetActive(false);

            if (m_terranHomePlanet != null)
                m_terranHomePlanet.SetActive(true);
        }
    }

    /// <summary>
    /// Null entries in the editor's area list are skipped.
    /// </summary>
    void refreshAreas()
    {
        foreach (GalaxyMapArea area in BasicSingleton<GalaxyMapAreaEditor>.instance.area)
        {
            if (area != null)
                area.refreshPlanets();
        }
    }

    void OnDisable()
    {
        if (m_planetScanEffect)
        {
            // Walks every PlanetOverlay under the scan effect's parent. The scan effect itself is
            // destroyed and every other overlay is made visible again.
            PlanetOverlay[] planetOverlays = m_planetScanEffect.transform.parent.GetComponentsInChildren<PlanetOverlay>();
            foreach (PlanetOverlay planetOverlay in planetOverlays)
            {
                if (planetOverlay == m_planetScanEffect)
                {
                    Destroy(m_planetScanEffect.gameObject);
                }
                else
                {
                    planetOverlay.setVisible(true);
                }
            }
        }

        unsubscribeFingerEvents();

        // The unsubscribe is skipped while the app is quitting or before the economy singleton
        // exists, so reaching instance here cannot create a new one during shutdown.
        if (!Singleton<EconomyController>.m_appQuit && Singleton<EconomyController>.isCreated())
            Singleton<EconomyController>.instance.OnEconomyChanged -= updateAreaPopups;
    }

    /// <summary>
    /// A tap clears the area highlight and sets planet and area from the ray. A named planet in a
    /// discovered area opens the planet popup; taps elsewhere hide it. The close sound plays only
    /// if something was selected before the tap.
    /// </summary>
    public void onFingerTap(FingerInput finger)
    {
        // Taps are ignored while the map is inactive or when the finger is over GUI.
        if (!gameObject.activeInHierarchy)
            return;

        if (finger.IsOverGui)
            return;

        //unselect area
        BasicSingleton<GalaxyMapAreaEditor>.instance.selectArea(null);

        //sound play mode: only play it if we have clicked on something
        bool playSound = m_activeArea != null || m_selectedPlanet != null;

        //see if we teched planet or area
        Ray fingerRay = BasicSingleton<GalaxymapCameraController>.instance.camera.ScreenPointToRay(finger.m_screenPosition);
        Transform clickedPlanet = null;

        // Every planet collider on the ray is collected, not only the nearest, so overlapping
        // planets can be told apart below.
        RaycastHit[] allHits = Physics.RaycastAll(fingerRay, float.PositiveInfinity, LayerMask.GetMask("planets"));
        RaycastHit hit = new RaycastHit();

        // Picks the hit whose point lies closest, in XY, to the centre of the hit object, not the
        // hit closest to the camera. For example, with a hit 3 units from its centre followed by
        // one 1 unit from its centre, the second wins. A value of 0 counts as no candidate yet, so
        // the next hit replaces it.
        float shortestD = 0f;
        for (int i = 0; i < allHits.Length; ++i)
        {
            if (0 != shortestD)
            {   
                float d = Math.Abs(Vector2.Distance(new Vector2(allHits[i].point.x, allHits[i].point.y), new Vector2(allHits[i].transform.position.x, allHits[i].transform.position.y)));
                if (d < shortestD)
                {
                    clickedPlanet = allHits[i].transform;
                    shortestD = d;
                }
            }
            else
            {
                clickedPlanet = allHits[i].transform;
                shortestD = Math.Abs(Vector2.Distance(new Vector2(allHits[i].point.x, allHits[i].point.y), new Vector2(allHits[i].transform.position.x, allHits[i].transform.position.y)));
            }
        }

        //check if planet was clicked
        m_selectedPlanet = null;
        if (clickedPlanet != null)
        {
            // The collider may sit on a child of the planet, so the parent is checked when the hit
            // object has no Planet.
            m_selectedPlanet = clickedPlanet.transform.GetComponent<Planet>();
            if (m_selectedPlanet == null)
            {
                Transform planetTransform = clickedPlanet.transform.parent;
                if (planetTransform != null)
                    m_selectedPlanet = planetTransform.transform.GetComponent<Planet>();
            }
        }

        //check if area was clicked
        m_activeArea = BasicSingleton<GalaxyMapAreaEditor>.instance.getAreaByRay(fingerRay);
        // Area ID 0 is treated as no area at all.
        if (m_activeArea != null && m_activeArea.ID == 0)
        {
            m_activeArea = null;
        }

        m_activeAreaPopup = null;

        //planets are always in areas
        if (m_selectedPlanet != null && m_selectedPlanet.areaIndex != -1)
        {
            m_activeArea = BasicSingleton<GalaxyMapAreaEditor>.instance.area[m_selectedPlanet.areaIndex];
        }

        //discoverd or unlockable area?
        bool isAreaDiscovered = ((m_activeArea != null) && (m_activeArea.discovered == GalaxyMapArea.eDiscoverState.discovered));

        //if selected planet has name it's real planet
        if (m_selectedPlanet != null && !String.IsNullOrEmpty(m_selectedPlanet.planetName) && isAreaDiscovered)
        {
            planetClicked();
            playSound = false;
        }
        else if (!isAreaDiscovered)
        {
            playSound = false;
        }

        //never show popup for fake planet
        if (m_planetPopup != null && m_selectedPlanet == null)
        {
            m_planetPopup.hide();
        }

        // A tap that only closes the journal stays silent.
        if (hideJournal())
        {
            playSound = false;
        }

        if (playSound)
            CWUtil.playSoundGroup("GUI/GalaxyMap/Close popup");
    }

    /// <summary>
    /// Same selection rules as a tap, without raycasting: the area comes from the planet's index,
    /// area 0 becomes null, and the planet popup opens only for a named planet in a discovered
    /// area. The journal is always hidden.
    /// </summary>
    public void onPlanetIconClicked(Planet planet)
    {
        m_selectedPlanet = planet;
        m_activeArea = planet == null ? null : BasicSingleton<GalaxyMapAreaEditor>.instance.getArea(planet.areaIndex);
        if (m_activeArea != null && m_activeArea.ID == 0)
            m_activeArea = null;
        m_activeAreaPopup = null;
        bool isAreaDiscovered = (m_activeArea != null) && m_activeArea.discovered == GalaxyMapArea.eDiscoverState.discovered;
        //if selected planet has name it's real planet
        if (m_selectedPlanet != null && !String.IsNullOrEmpty(m_selectedPlanet.planetName) && isAreaDiscovered)
            planetClicked();
        hideJournal();
    }

    public void onFingerDrag(FingerInput finger)
    {
        if (!gameObject.activeInHierarchy)
            return;

        // Drags at or below m_dragMagnitude, or over GUI, leave popups and selection unchanged.
        if (finger.scaledTotalDeltaMagnitude <= m_dragMagnitude || finger.IsOverGui)
            return;

        //unselect area
        BasicSingleton<GalaxyMapAreaEditor>.instance.selectArea(null);

        revertAllSpecialPopups();
    }

    /// <summary>
    /// Hides the planet popup, hides the discover button on the static area popup, and hides it on
    /// that area's own popup too. The static popup is detached from its area only if that area's
    /// popup still exists.
    /// </summary>
    private void revertAllSpecialPopups()
    {
        if (m_planetPopup != null)
            m_planetPopup.hide();

        if (m_staticAreaPopup != null)
        {
            m_staticAreaPopup.m_instantTransition = false;
            m_staticAreaPopup.hideDiscoverButton();
            if (m_staticAreaPopup.m_area != null && m_areaPopups.ContainsKey(m_staticAreaPopup.m_area))
            {
                GalaxyMapAreaPopup popup = m_areaPopups[m_staticAreaPopup.m_area];
                if (popup)
                {
                    popup.hideDiscoverButton();
                    m_staticAreaPopup.m_area = null;
                }
            }
        }
    }

    /// <summary>
    /// In tutorial mode an allowed click attacks right away with an empty EconomyData instead of
    /// opening the popup. The planet's UIElementModifier is tried first; without one, the popup's
    /// attack button is re-tagged with this planet's id and checked instead. If both lookups fail,
    /// the normal popup path below runs.
    /// </summary>
    public void planetClicked()
    {
        if (m_selectedPlanet == null)
            return;

        CWUtil.playSoundGroup("GUI/GalaxyMap/Planet select");

        if (Singleton<StoryController>.instance.isInTutorialMode())
        {
            UIElementModifier ume = m_selectedPlanet.GetComponentInChildren<UIElementModifier>();
            if (ume != null)
            {
                // When the story does not enable this button, the click is swallowed: the method
                // returns without opening the popup.
                if (Singleton<StoryController>.instance.checkButtonEnable(ume.gameObject))
                {
                    attackPlanet(m_selectedPlanet, new EconomyData());
                }
                return;
            }
            else
            {
                Debug.LogError("Planet clicked in tutorial: First method failed.");

                if (m_planetPopup && m_planetPopup.m_attackButton)
                {
                    UIElementModifier pumc = m_planetPopup.m_attackButton.GetComponent<UIElementModifier>();
                    if (pumc)
                    {
                        pumc.id = "AttackPlanet_" + m_selectedPlanet.planetid;
                    }
                    if (Singleton<StoryController>.instance.checkButtonEnable(m_planetPopup.m_attackButton.gameObject))
                    {
                        attackPlanet(m_selectedPlanet, new EconomyData());
                    }
                    return;
                }
                else
                {
                    Debug.LogError("Planet clicked in tutorial: Second method failed.");
                }
            }
        }

        spawnPlanetPopupIfNeeded();
        if (m_planetPopup != null)
            m_planetPopup.populate();
    }

    /// <summary>
    /// Points the planet popup at the selected planet and tags its attack button with an id built
    /// from the planet id. With show false the popup is only prepared, which the journal paths use.
    /// </summary>
    void spawnPlanetPopupIfNeeded(bool show = true)
    {
        if (m_selectedPlanet == null || m_planetPopup == null)
            return;

        m_planetPopup.m_parentPlanet = m_selectedPlanet;

        // m_attackButton is used here without a null check.
        UIElementModifier ume = m_planetPopup.m_attackButton.GetComponent<UIElementModifier>();
        if (ume)
        {
            ume.id = "AttackPlanet_" + m_selectedPlanet.planetid;
        }
        if (show)
        {
            m_planetPopup.show();
        }
    }

    /// <summary>
    /// m_planetPopup is used without a null check, so this needs the map screen lookup in Start to
    /// have found the popup.
    /// </summary>
    public void showPlanetPopup(bool followPlanetTransform = true)
    {
        if (followPlanetTransform)
        {
            m_planetPopup.followPlanetTransform();
        }

        m_planetPopup.show();
    }


    /// <summary>
    /// Hides the shared popup and attacks with the planet and economy taken from the popup that
    /// sent the click.
    /// </summary>
    public void onPlanetAttackButton(PlanetPopup planetPopup)
    {
        if (planetPopup == null)
            return;

        if (m_planetPopup)
        {
            m_planetPopup.hide();
        }

        attackPlanet(planetPopup.m_parentPlanet, planetPopup.m_attackEconomy);
    }

    /// <summary>
    /// The attack operation is queued before any check, so it is pending even when the troop check
    /// below returns early. Outside the tutorial, zero available troops stops the attack with an
    /// error. When the opponent has a non-zero id, the server user state is checked first and the
    /// attack goes ahead only if the callback reports true; otherwise the player-online error is
    /// shown.
    /// </summary>
    public void attackPlanet(Planet planet, EconomyData attackEconomy)
    {
        m_attackedPlanet = planet;

        PendingEconomyOperation pendingOperation = new PendingEconomyOperation();
        pendingOperation.m_operationType = PendingEconomyOperation.eOperationType.AttackPlanet;
        pendingOperation.m_targetPlanet = planet;
        pendingOperation.m_economyData = attackEconomy;
        Singleton<EconomyController>.instance.queueOperation(pendingOperation);

        // Loads the battle troops first so that the nAvailableTroops count below is current.
        PrefabSingleton<CWPlayer>.instance.getBattleTroopsAndWeaponries();
        if (PrefabSingleton<CWPlayer>.instance.nAvailableTroops() == 0 && (!Singleton<StoryController>.instance.isInTutorialMode()))
        {
            SystemMessages.showErrorMessageAt("Map/No attacking units", SystemMessages.Location.EvenInBattle);
            return;
        }

        GalaxyData.Opponent opponent = planet.GetOpponent();
        if (opponent != null && opponent.opponentId != 0)
        {
            CWPlayer.checkSetUserState(opponent.opponentId, CWPlayer.eUserStateFlag.USER_WANTS_TO_ATTACK, delegate (bool b)
            {
                if (b)
                {
                    if (m_planetPopup)
                    {
                        m_planetPopup.hide();
                    }

                    Attack(planet, pendingOperation);
                }
                else
                {
                    SystemMessages.showErrorMessageAt("Map/Player is online", SystemMessages.Location.EvenInBattle);
                    return;
                }
            });
        }
        else
        {
            if (m_planetPopup)
            {
                m_planetPopup.hide();
            }

            Attack(planet, pendingOperation);
        }
    }
    /// <summary>
    /// Fires the queued operation after a short fade when the attack cost is covered, or always in
    /// tutorial mode. Otherwise the store screen is marked to reopen and a confirm dialog offers to
    /// buy what is missing; the operation is not fired.
    /// </summary>
    static void Attack(Planet planet, PendingEconomyOperation pendingOperation)
    {
        m_attackedPlanet = planet;
        if (pendingOperation.m_economyData.isFulfilled() || Singleton<StoryController>.instance.isInTutorialMode())
        {
            PrefabSingleton<ScreenFader>.instance.playFade(false, 0.2f);
            Singleton<EconomyController>.instance.firePendingOperation();
        }
        else
        {
            // Format arguments are current iridium, needed iridium and planet name, in that order,
            // though the message text places them as {0}, {2} and {1}.
            Debug.LogWarningFormat("You don't have enough Iridium ({0}) to attack '{2}' planet ({1} needed)!", PrefabSingleton<CWPlayer>.instance.m_playerProfile.iridium, pendingOperation.m_economyData.m_iridium, planet.planetName);
            QuantaStoreScreen.setScreenNameToReShow();
            GUIController.instance.showScreen(ScreenType.confirmDialog, delegate (CWScreen screen)
            {
                SmallCommonConfirmDialog confirmDialog = screen as SmallCommonConfirmDialog;
                if (confirmDialog != null)
                    confirmDialog.createBuyMissing();
            });
        }
    }


    public void onPlanetScoutButton(PlanetPopup planetPopup)
    {
        if (m_planetPopup)
        {
            m_planetPopup.hide();
        }

        GUIController.instance.hideScreen(ScreenType.chat);
        // The planet comes from the shared m_planetPopup, not from the planetPopup argument.
        Singleton<GameController>.instance.scoutPlanet(m_planetPopup.m_parentPlanet, GameController.ScoutFrom.GalaxyMap);
    }

    void invokableScoutPlanet()
    {
        if (m_planetPopup)
        {
            Singleton<GameController>.instance.scoutPlanet(m_planetPopup.m_parentPlanet, GameController.ScoutFrom.GalaxyMap);
        }
    }

    /// <summary>
    /// Finger input is dropped before leaving the map, so taps do not reach the map while the
    /// planet view loads. The chat screen stays open only when travelling to the home base.
    /// </summary>
    public void onPlanetGoHereButton(PlanetPopup planetPopup)
    {
        if (planetPopup == null)
            return;

        if (m_planetPopup)
        {
            m_planetPopup.hide();
        }

        //Deactivating the GalaxyMap
        unsubscribeFingerEvents();

        if (!planetPopup.m_parentPlanet.isHomeBase())
        {
            GUIController.instance.hideScreen(ScreenType.chat);
        }
        Singleton<GameController>.instance.goToPlanet(planetPopup.m_parentPlanet);

        //Showing the basescreen including resources
        GUIController.instance.showScreen(ScreenType.resources);
    }

    public void onFindNewOpponentButton(PlanetPopup planetPopup)
    {
        if (planetPopup == null)
            return;

        // The planet is cached so the callback can tell whether the popup still shows the same
        // planet once the new opponent arrives. Only then is it repopulated; overlays are
        // regenerated and the profile saved in every case.
        Planet cachedPlanet = planetPopup.m_parentPlanet;
        PrefabSingleton<CWPlayer>.instance.findNewOpponent(cachedPlanet, plid =>
        {
            if (planetPopup && (planetPopup.m_parentPlanet == cachedPlanet))
            {
                planetPopup.populate();
            }
            generatePlanetOverlays();
            Singleton<GameController>.instance.SavePlayerData(GameController.SaveFlags.Profile, System.Reflection.MethodBase.GetCurrentMethod().Name);
        });
    }

    /// <summary>
    /// Destroys every instantiated area popup, empties the map, and clears m_hasPopup on every area
    /// so the next updateAreaPopups creates popups from scratch.
    /// </summary>
    void clearAllPopups()
    {
        foreach (KeyValuePair<GalaxyMapArea, GalaxyMapAreaPopup> item in m_areaPopups)
        {
            if (item.Value != null)
            {
                if (item.Value.gameObject)
                {
                    Destroy(item.Value.gameObject);
                }
            }
        }
        m_areaPopups.Clear();
        foreach (GalaxyMapArea area in BasicSingleton<GalaxyMapAreaEditor>.instance.area)
        {
            area.m_hasPopup = false;
        }
    }

    /// <summary>
    /// true makes popups jump to their new state; false lets them animate. prepare uses true, later
    /// refreshes use false.
    /// </summary>
    void setAreaPopupInstant(bool instant)
    {
        foreach (GalaxyMapAreaPopup item in m_areaPopups.Values)
        {
            if (item != null)
            {
                item.m_instantTransition = instant;
            }
        }
    }

    /// <summary>
    /// Brings the area popups in line with each area's shouldShowAreaPopup result, then repopulates
    /// every popup. Nothing happens if the prefab cannot be loaded.
    /// </summary>
    public void updateAreaPopups()
    {
        GameObject prefab = Resources.Load<GameObject>("Prefabs/GUI/AreaPopup");
        if (prefab == null)
            return;

        foreach (GalaxyMapArea area in BasicSingleton<GalaxyMapAreaEditor>.instance.area)
        {
            // The unlock cost is built lazily, once per area, from ScanCoins as iridium and
            // ScanLevel as radar level, then converted to quanta.
            if (area.m_unlockEconomy == null)
            {
                area.m_unlockEconomy = new EconomyData();
                area.m_unlockEconomy.m_iridium = area.ScanCoins;
                area.m_unlockEconomy.m_radarLevel = area.ScanLevel;
                area.m_unlockEconomy.calculateResourcesAndTimeToQuanta();
            }

            bool show = area.shouldShowAreaPopup();

            if (area.m_hasPopup)
            {
                // An area flagged m_hasPopup but missing from the map is left untouched.
                if (m_areaPopups.ContainsKey(area))
                {
                    if (!show)
                    {
                        // Destroying and removing the entry together keeps m_hasPopup and the map
                        // in step.
                        Destroy(m_areaPopups[area].gameObject);
                        m_areaPopups.Remove(area);
                        area.m_hasPopup = false;
                    }
                    else if (!m_areaPopups[area].gameObject.activeSelf)
                    {
                        m_areaPopups[area].gameObject.SetActive(true);
                    }
                }
            }
            else
            {
                if (show)
                {
                    GalaxyMapAreaPopup popup = Instantiate<GameObject>(prefab).GetComponent<GalaxyMapAreaPopup>();
                    // Returning here stops the whole update: later areas are not checked and the
                    // repopulate loop below does not run.
                    if (popup == null)
                        return;

                    // Parented under the area editor with world position kept.
                    popup.transform.SetParent(BasicSingleton<GalaxyMapAreaEditor>.instance.transform, true);
                    popup.name = area.name + " popup";
                    popup.m_area = area;
                    // New popups start in instant mode so they appear without a transition.
                    popup.m_instantTransition = true;
                    popup.populate(true);

                    m_areaPopups[area] = popup;
                    area.m_hasPopup = true;
                }
            }
        }

        foreach (KeyValuePair<GalaxyMapArea, GalaxyMapAreaPopup> item in m_areaPopups)
        {
            if (item.Value != null)
            {
                item.Value.populate(true);
            }
        }
    }

    public void areaPopupClicked(GalaxyMapArea newArea)
    {
        m_activeArea = newArea;
        areaClicked();
    }

    /// <summary>
    /// Only areas that are not discovered react, and nothing happens while a discovery is in
    /// progress. With a static popup present, it takes over the area and shows the discover button,
    /// and the area is highlighted. Without one, the area's own popup shows the button. Popups not
    /// in Happy mode also hide their unlockable price.
    /// </summary>
    void areaClicked()
    {
        if (((m_activeArea == null) || (m_activeArea.discovered == GalaxyMapArea.eDiscoverState.discovered)) || m_blockAreaClick)
            return;

        m_activeAreaPopup = null;
        // m_activeAreaPopup stays null when the area has no popup, which ends the click.
        m_areaPopups.TryGetValue(m_activeArea, out m_activeAreaPopup);
        if (m_activeAreaPopup == null)
            return;

        if (m_staticAreaPopup)
        {
            m_staticAreaPopup.m_area = m_activeAreaPopup.m_area;
            m_staticAreaPopup.populate(false);
            m_staticAreaPopup.m_instantTransition = false;
            m_staticAreaPopup.showDiscoverButton();
            BasicSingleton<GalaxyMapAreaEditor>.instance.selectArea(m_activeArea);
        }
        else
        {
            m_activeAreaPopup.showDiscoverButton();
        }

        if (m_activeAreaPopup.mode != GalaxyMapAreaPopup.Mode.Happy)
        {
            m_activeAreaPopup.m_instantTransition = false;
            m_activeAreaPopup.hideUnlockablePrice();
        }

        CWUtil.playSoundGroup("GUI/GalaxyMap/Area select");
    }

    /// <summary>
    /// Queues a discover operation priced at the area's unlock cost. It fires at once when
    /// affordable; otherwise the buy-missing dialog opens. In both cases the special popups are
    /// reset and the selection cleared.
    /// </summary>
    public void onAreaBuyButton()
    {
        if (m_activeArea == null || m_activeAreaPopup == null || m_blockAreaClick)
            return;

        PendingEconomyOperation pendingOperation = new PendingEconomyOperation();
        pendingOperation.m_operationType = PendingEconomyOperation.eOperationType.DiscoverGalaxyMapArea;
        pendingOperation.m_targetGalaxyMapArea = m_activeArea;
        pendingOperation.m_economyData = m_activeAreaPopup.m_area.m_unlockEconomy;
        Singleton<EconomyController>.instance.queueOperation(pendingOperation);
        if (pendingOperation.m_economyData.isFulfilled())
        {
            Singleton<EconomyController>.instance.firePendingOperation();
        }
        else
        {
            Debug.LogWarningFormat("You don't have enough Iridium ({0}) to scan '{2}' area ({1} needed)!", PrefabSingleton<CWPlayer>.instance.m_playerProfile.iridium, pendingOperation.m_economyData.m_iridium, m_activeArea.name);
            QuantaStoreScreen.setScreenNameToReShow();
            GUIController.instance.showScreen(ScreenType.confirmDialog, delegate (CWScreen screen)
            {
                SmallCommonConfirmDialog confirmDialog = screen as SmallCommonConfirmDialog;
                if (confirmDialog != null)
                    confirmDialog.createBuyMissing();
            });
        }
        revertAllSpecialPopups();
        m_activeArea = null;
        m_activeAreaPopup = null;
    }

    /// <summary>
    /// Already discovered areas are ignored. Otherwise the area is marked in progress, its popup
    /// hidden and further area clicks blocked, and planets are requested for the area.
    /// discoverAreaContinue runs when they arrive.
    /// </summary>
    public void discoverArea(GalaxyMapArea thisArea)
    {
        BasicSingleton<GalaxyMapAreaEditor>.instance.selectArea(null);
        if (!PrefabSingleton<CWPlayer>.instance.IsAreaDiscovered(thisArea.ID))
        {
            PSLog.Log(PSLog.FileFlag.Game, PSLog.Level.Normal, "Discovering area {0}", thisArea.ID);

            //start discover
            thisArea.discovered = GalaxyMapArea.eDiscoverState.discover_in_progress;

            if (m_areaPopups.ContainsKey(thisArea))
            {
                m_areaPopups[thisArea].gameObject.SetActive(false);
            }

            // m_blockAreaClick stays true until discoverAreaContinue runs, so areaClicked and
            // onAreaBuyButton do nothing during the wait.
            m_blockAreaClick = true;
            LoadingAnimation.showAnimationDelayed("discoverarea");
            PrefabSingleton<CWPlayer>.instance.populatePlanets(thisArea.ID, delegate ()
            {
                discoverAreaContinue(thisArea);
            });
        }
    }

    /// <summary>
    /// Finishes a discovery: hides the loading animation, marks the area discovered locally and on
    /// the player, counts the achievement, refreshes popups and overlays, and clears the click
    /// block.
    /// </summary>
    public void discoverAreaContinue(GalaxyMapArea thisArea)
    {
        LoadingAnimation.hideAnimation("discoverarea");

        PSLog.Log(PSLog.FileFlag.Game, PSLog.Level.Normal, "  discovering area finished {0}", thisArea.ID);

        thisArea.discovered = GalaxyMapArea.eDiscoverState.discovered;
        PrefabSingleton<CWPlayer>.instance.SetAreaDiscovered(thisArea.ID, true);

        PrefabSingleton<AchievementController>.instance.GetAchievement(eAchievements.Stargazer).Increment(1);

        // The unlock sound is skipped in tutorial mode.
        if (!Singleton<StoryController>.instance.isInTutorialMode())
        {
            CWUtil.playSoundGroup("GUI/GalaxyMap/Area unlocked");
        }

        // Runs before the click block is cleared and before the editor is told about the
        // discovered area.
        updateOverlays();

        m_blockAreaClick = false;

        BasicSingleton<GalaxyMapAreaEditor>.instance.area_discovered();
    }

    public void updateOverlays()
    {
        setAreaPopupInstant(false);
        updateAreaPopups();
        generatePlanetOverlays();
    }

    public void onHomeBaseButton()
    {
        m_attackedPlanet = null;
        Singleton<GameController>.instance.goToHomeBase();
    }

    /// <summary>
    /// Creates or reuses one PlanetOverlay under each planet with an area index above 0. The
    /// overlay is active only when the planet's area index is within the editor's list and that
    /// area is discovered.
    /// </summary>
    void generatePlanetOverlays()
    {
        List<Planet> planets = Singleton<PlanetController>.instance.Planets.ToList();

        for (int i = 0; i < planets.Count; ++i)
        {
            Planet planet = planets[i];
            if (planet.areaIndex <= 0)
                continue; //no overlay for homebase

            bool active = (planet.areaIndex > 0) && (planet.areaIndex < BasicSingleton<GalaxyMapAreaEditor>.instance.area.Count) && (BasicSingleton<GalaxyMapAreaEditor>.instance.area[planet.areaIndex].discovered == GalaxyMapArea.eDiscoverState.discovered);
            // In the tutorial galaxy, planet 1 is shown only while m_guiMode is below 32, and
            // planet 2 only while it is strictly between 35 and 57.
            if (Singleton<StoryController>.instance.isInTutorialGalaxy())
            {
                if (planet.planetid == 1)
                {
                    active = active && Singleton<StoryController>.instance.m_guiMode < 32;
                }
                else if (planet.planetid == 2)
                {
                    active = active && Singleton<StoryController>.instance.m_guiMode > 35 && Singleton<StoryController>.instance.m_guiMode < 57;
                }
            }

            PlanetOverlay planetOverlay = null;
            // The first direct child with a PlanetOverlay is reused, so repeated calls do not
            // stack overlays.
            foreach (Transform child in planet.transform)
            {
                planetOverlay = child.GetComponent<PlanetOverlay>();

                if (planetOverlay != null)
                    break;
            }

            if (planetOverlay == null)
            {
                GameObject prefab = Resources.Load<GameObject>("Prefabs/GUI/PlanetOverlay");
                // A missing prefab ends the whole pass, so later planets keep their current
                // overlay state.
                if (prefab == null)
                    return;
                prefab = Instantiate<GameObject>(prefab);

                prefab.transform.SetParent(planet.transform, false);
                planetOverlay = prefab.GetComponent<PlanetOverlay>();
            }

            planetOverlay.gameObject.SetActive(active);
            if (active)
                planetOverlay.populate();
        }
    }

    /// <summary>
    /// Hides the journal screen and reports whether it was visible. wasOpen changes only inside the
    /// callback, so the result is true only if that callback has run before the return.
    /// </summary>
    public bool hideJournal()
    {
        bool wasOpen = false;
        GUIController.instance.getScreenByType(ScreenType.journal, delegate (CWScreen screen)
        {
            wasOpen = screen.isVisible();
            screen.hide();
        });
        return wasOpen;
    }

    /// <summary>
    /// Selects the planet named by an offline event and fills the planet popup for it. Home base
    /// attacks use the home base; resource base attacks and lost colonies use the event's planet
    /// id. Any other type, or a planet that cannot be found, leaves the popup alone.
    /// </summary>
    public void setPlanetPopupToEvent(JournalElement journalElement, EventBase eventBase, bool show = true)
    {
        if (eventBase == null || eventBase.offlineEventType == eOfflineEventTypes.None)
            return;

        short plid = -1;

        switch (eventBase.offlineEventType)
        {
            case eOfflineEventTypes.HomebaseAttacked:
                plid = Singleton<PlanetController>.instance.Homebase.planetid;
                break;
            case eOfflineEventTypes.ResourcebaseAttacked:
                plid = ((ResourceBaseAttacked)eventBase).planetID;
                break;
            case eOfflineEventTypes.ColonyLost:
                plid = ((ColonyLost)eventBase).planetID;
                break;
            default:
                return;
        }

        m_selectedPlanet = Singleton<PlanetController>.instance.getPlanet(plid);
        if (m_selectedPlanet == null)
            return;
        spawnPlanetPopupIfNeeded(show);
        if (m_planetPopup != null)
            m_planetPopup.populate(journalElement, eventBase);
    }

    /// <summary>
    /// Daily summaries always target the home base.
    /// </summary>
    public void setPlanetPopupToDailySummary(JournalScreenController.DayStats dayStats, bool show = true)
    {
        if (dayStats == null)
            return;

        m_selectedPlanet = Singleton<PlanetController>.instance.Homebase;
        if (m_selectedPlanet == null)
            return;
        spawnPlanetPopupIfNeeded(show);
        if (m_planetPopup != null)
            m_planetPopup.populateDailySummary(dayStats);
    }

    /// <summary>
    /// With a null planet the current selection is used. A non-zero screen offset shifts the camera
    /// target by the world-space difference between screen centre and that offset, both measured at
    /// the pan zoom level, so the planet lands away from the centre by about that offset. For
    /// example, on a 1920 by 1080 screen an offset of (1200, 540) moves the target by the world
    /// distance between x 960 and x 1200.
    /// </summary>
    public void panCameraToPlanet(Planet planet, Vector3 screenSpaceOffset, Action onFinished = null)
    {
        if (planet == null)
            planet = m_selectedPlanet;

        if (planet == null)
            return;

        Vector3 newCamPos = planet.transform.position;

        if (screenSpaceOffset != Vector3.zero)
        {
            screenSpaceOffset.z = 0;
            // The Vector2 converts to a Vector3 with z 0, matching the offset, whose z was also
            // zeroed.
            Vector3 center = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
            Vector3 centerToCustomOffset = BasicSingleton<GalaxymapCameraController>.instance.getWorldPoint(center, m_panCameraToPlanetZoomIn)
                                         - BasicSingleton<GalaxymapCameraController>.instance.getWorldPoint(screenSpaceOffset, m_panCameraToPlanetZoomIn);
            centerToCustomOffset.z = 0;
            newCamPos += centerToCustomOffset;
        }

        BasicSingleton<GalaxymapCameraController>.instance.playTransition(newCamPos, m_panCameraToPlanetZoomIn, 0.2f, false, true, onFinished);
    }

    /// <summary>
    /// Returns 0 when no planet popup was found.
    /// </summary>
    public float getPlanetPopupHeight()
    {
        if (m_planetPopup == null)
            return 0f;

        return m_planetPopup.getHeight();
    }

    public bool isPopupStatic(GalaxyMapAreaPopup popup)
    {
        return popup == m_staticAreaPopup;
    }
}
