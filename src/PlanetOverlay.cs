/*
 * Drives the UI overlay shown over a planet on the galaxy map. populate reads the Planet component
 * on the parent object, sizes parts of the overlay to the planet's sphere collider, and picks the
 * type icon, level label and race logo from the owner type, the opponent data and tutorial
 * overrides. If there is no parent Planet, it returns without changing anything. Each frame,
 * Update cancels the parents' scaling and applies the camera controller's overlay scale. While the
 * overlay is enabled, it listens to the camera controller's threshold delegate, which fades the
 * planet name in or out.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PlanetOverlay : MonoBehaviour
{
	#region Variables
	public Image m_alertIcon;    // Intended for a banner which indicates opponent found, scout planet etc
	public Image m_planetTypeIcon;
	/// <summary>
	/// Multiplies the collider's world bounds width (x) and depth (z) to give the rect's width and
	/// height.
	/// </summary>
	public Vector2 m_colliderToRectMultiplier = Vector2.one;
	public Text m_ownerLevelPc;
	public Text m_ownerLevelNpc;
	public Image m_ownerRaceIcon;
	public Text m_planetNameText;
    public CanvasGroup m_planetNameCanvasGroup;


	[Header("Collider radius to recttransform width, height")]
	public RectTransform m_rectToFitToSphere;
	[Header("Collider Radius to transform scale")]
	[SerializeField] private Transform m_transformToScaleWithCollider;
	/// <summary>
	/// Multiplies the larger of the two rect sizes to give the uniform scale of
	/// m_transformToScaleWithCollider.
	/// </summary>
	[SerializeField] private float m_colliderToScaleMultiplier;
	[Header("Scale according to galaxy map camera value")]
	public Transform[] m_transformsToScaleWithCamera;


	// own components
	private SphereCollider m_collider;
	/// <summary>
	/// Set by populate from the parent object. While it is null, onIconClick does nothing.
	/// </summary>
	public Planet m_planet;
	public PlayerProfileTable m_enemyProfileTable;

	/// <summary>
	/// Switched on or off together by setVisible. Null entries are skipped.
	/// </summary>
	[SerializeField]
	private GameObject[] m_hideWhenScouting;
	#endregion

	#region Lifecycle
	/// <summary>
	/// Paired with the removal in OnDisable, so the camera controller only calls back overlays that
	/// are enabled.
	/// </summary>
	void OnEnable()
	{
		GalaxymapCameraController.instance.m_planetOverlayTresholdExceedDelegates += animateAlphaCB;
	}

	void OnDisable()
	{
		GalaxymapCameraController.instance.m_planetOverlayTresholdExceedDelegates -= animateAlphaCB;
	}

	/// <summary>
	/// Stopping running coroutines first keeps two fades from fighting over the alpha. The new fade
	/// starts from full 1 or 0, not from the current alpha.
	/// </summary>
	void animateAlphaCB(bool fadeOut)
	{
		StopAllCoroutines();
		StartCoroutine(fadePlanetNameCanvasGroup(fadeOut,GalaxymapCameraController.instance.m_planetOverlayFadeOutTime));
	}
	/// <summary>
	/// Reapplied every frame so the overlay follows changes to the camera controller's scale value.
	/// </summary>
	void Update()
	{
		setScale(GalaxymapCameraController.instance.m_planetOverlayScale);
	}
	#endregion

	#region Populate UI
	public void populate()
	{
		m_planet = this.transform.parent == null ? null : this.transform.parent.GetComponent<Planet>();
		if (m_planet == null)
			return;
			
		bool inTutorial = Singleton<StoryController>.instance.isInTutorialGalaxy();

		UIElementModifier planetOverlayMod = GetComponent<UIElementModifier>();

		if (planetOverlayMod != null)
		{
			// Ties the modifier to this planet, for example planet id 7 gives "PlanetOverlay_7".
			planetOverlayMod.id = "PlanetOverlay_" + m_planet.planetid;
		}

		// Planet name
		if(m_planetNameText != null) {
			bool showPlanetName = true;	// Default case

			// Scavenger-owned colonies show no name. Every other planet shows its friendly name.
			if(m_planet.GetPlanetOwnerType() == ePlanetOwnerType.Scavenger && m_planet.isColony()) {
				showPlanetName = false;	// Colony
			}

			m_planetNameText.gameObject.SetActive(showPlanetName);
			if(showPlanetName) {
				m_planetNameText.text = m_planet.getFriendlyName();
				CWUtil.changeCaseIfNeeded(m_planetNameText);
			}
		}

		m_collider = GetComponentInChildren<SphereCollider>();
		if (m_collider == null)
			m_collider = GetComponentInParent<SphereCollider>();

		if (m_collider != null)
		{
			// Example: bounds of 4 by 4 with a multiplier of (0.5, 0.5) give a rect of (2, 2) and
			// a collider transform scale of 2 times m_colliderToScaleMultiplier.
			Vector2 rectDim = new Vector2(m_collider.bounds.size.x, m_collider.bounds.size.z);
			rectDim.Scale(m_colliderToRectMultiplier);
			if (m_rectToFitToSphere)
			{
				m_rectToFitToSphere.sizeDelta = rectDim;
			}

			if (m_transformToScaleWithCollider)
			{
				m_transformToScaleWithCollider.localScale = Vector3.one * Mathf.Max(rectDim.x, rectDim.y) * m_colliderToScaleMultiplier;
			}
		}

		// get camera dependent scale value from galaxyMapCameraController
		setScale(GalaxymapCameraController.instance.m_planetOverlayScale);

		ePlanetOwnerType ownerType = m_planet.GetPlanetOwnerType();

        // Hide planet type icon (used for "no player planet bonus") over colonies
        if(m_planetTypeIcon != null) {
            // For scavenger colonies this early return also skips the level labels, the alert icon
            // and the race logo, which keep their previous state.
            if(m_planet.isColony() && m_planet.GetPlanetOwnerType() == ePlanetOwnerType.Scavenger) {
                m_planetTypeIcon.gameObject.SetActive(false);
                return;   // Nothing else to do
            } else {
                m_planetTypeIcon.gameObject.SetActive(true);
            }
        }


		// -1000 is a sentinel. If no branch below sets a level, the "level >= -1" checks hide the
		// level label.
		int level = -1000;
		int race = -1;
		string planetTypeIconSpriteName = "map_empty";
		GalaxyData.Opponent opponent = m_planet.GetOpponent();
		switch (ownerType)
		{
			case ePlanetOwnerType.Me:
				race = PrefabSingleton<CWPlayer>.instance.m_playerProfile.race;
				planetTypeIconSpriteName = "map_player";
				break;
			case ePlanetOwnerType.OtherPlayer:
				if (opponent != null)
				{
					race = opponent.cached_opponentRace;
				}
				planetTypeIconSpriteName = "map_enemy";
				break;
			case ePlanetOwnerType.Scavenger:
				race = -1;
				// Resource bases use the enemy marker, except in the tutorial galaxy.
				planetTypeIconSpriteName = m_planet.isResourceBase() && !inTutorial ? "map_enemy" : "map_empty";
				break;
		}

		if (m_planet.isResourceBase())
		{
			level = GalaxyDataUtility.getPlanetLevel(m_planet);
		}
		else if (opponent != null)
		{
			// Opponent id 0 with a known scavenger layout uses that layout's rating. Otherwise a
			// positive cached XP level is used, and it also overrides the race.
			if (opponent.opponentId == 0 && Singleton<GameData>.instance.m_LevelInfos.ContainsKey((int)(opponent.scavengerLayoutId)))
			{
				GameData.LevelInfo npcInfo = Singleton<GameData>.instance.m_LevelInfos[(int)(opponent.scavengerLayoutId)];
				level = npcInfo.Rating;
			}
			else if (opponent.cached_opponentXPLevel > 0)
			{
				level = opponent.cached_opponentXPLevel;
				race = opponent.cached_opponentRace;
			}
		}
		else
		{
			// With neither a resource base nor an opponent, the label shows the local player's own
			// XP level.
			level = PrefabSingleton<CWPlayer>.instance.m_xpLevel;
		}

		// TUTORIAL CASE: Try to match some fake level information
		if(inTutorial) {
			if(m_planet.planetid == 1) {
				level = 3;
			} else if(m_planet.planetid == 2) {
				level = 5;
			}
		}

		// Alert Icon
		if(m_alertIcon != null) {
			bool showAlertStar = false;
			GalaxyData.Opponent planetOpponent = m_planet.GetOpponent();
			// The alert is shown only when the planet can find a new opponent.
			showAlertStar = m_planet.canFindNewOpponent();
            
            m_alertIcon.gameObject.SetActive(showAlertStar);
        }

        // Planet Type Icon
        if(m_planetTypeIcon != null) {
			// Add resource type marker
			if(m_planet.resourceType != eResourceType.None) {
				// The resource type's lowercase enum name is appended, for example "map_player"
				// becomes "map_player_" plus that name.
				planetTypeIconSpriteName += "_" + m_planet.resourceType.ToString().ToLower();
			}

            Singleton<GameData>.instance.setSpriteIfDifferent(m_planetTypeIcon, planetTypeIconSpriteName);
        }


		// Level: NPC bases (note that we're not using isResourceBase() since enemy amd portal bases use the same layouts for NPCs)
		if(ownerType == ePlanetOwnerType.Scavenger && !m_planet.isResourceBase()) {
			if(m_ownerLevelNpc != null) {
				m_ownerLevelNpc.gameObject.SetActive(level >= -1);	// -1 means "NPC found, but no XP level" - See OfferConditionGetOpponentRace: it sets default opponent with xpLevel = -1, race = 0
                // A level of -1 shows "?". A level of 12 shows "12".
                m_ownerLevelNpc.text = level > -1 ? level.ToString() : "?";
			}

			if(m_ownerLevelPc != null) {
				m_ownerLevelPc.gameObject.SetActive(false);
			}
		}
		// Level: Others
		else {
			if(m_ownerLevelPc != null) {
				m_ownerLevelPc.gameObject.SetActive(level >= -1); // -1 means "player found, but no XP level" - See OfferConditionGetOpponentRace: it sets default opponent with xpLevel = -1, race = 0
                m_ownerLevelPc.text = level > -1 ? level.ToString() : "?";
			}

			if(m_ownerLevelNpc != null) {
				m_ownerLevelNpc.gameObject.SetActive(false);
			}
		}


		// Race icon
		if(m_ownerRaceIcon != null) {
			bool showRaceIcon = true;

			// TUTORIAL CASE: Special init
			if(inTutorial) {
				if(m_planet.isHomeBase()) {
					showRaceIcon = false;	// Special icon for this case
				}

				if(m_planet.planetid == 1) {
					race = -1;	// NPC
				} else if(m_planet.planetid == 2) {
					race = 0;	// Vorox
				}
			}

			// Race -1 means scavenger. Any other race uses "racelogo_" plus the lowercase race
			// name.
			string raceIconSpriteName = (race == -1) ? "racelogo_scavenger" : "racelogo_" + CWUtil.getRaceName(race).ToLower();
			m_ownerRaceIcon.sprite = Singleton<GameData>.instance.getSprite(raceIconSpriteName);
			// The sprite is assigned even when the logo is then hidden.
			m_ownerRaceIcon.gameObject.SetActive(showRaceIcon);
        }
	}

	public void setScale(float scale)
	{
		// Resetting to one makes lossyScale equal the parents' combined scale, and its inverse
		// cancels that scale. For example, a parent scale of 2 gives a local scale of 0.5 and a
		// world scale of 1.
		transform.localScale = Vector3.one;
		Vector3 lossyScale = transform.lossyScale;
		Vector3 localScale = transform.localScale;
        localScale.x = lossyScale.x == 0 ? 0.000001f : 1 / lossyScale.x;
        localScale.y = lossyScale.x == 0 ? 0.000001f : 1 / lossyScale.y;
        localScale.z = lossyScale.x == 0 ? 0.000001f : 1 / lossyScale.z;
        transform.localScale = localScale;
		// The camera scale is applied uniformly on all three axes to each listed transform. Null
		// entries are skipped.
		foreach (Transform transformToScale in m_transformsToScaleWithCamera)
		{
			if (transformToScale)
				transformToScale.localScale = new Vector3(scale, scale, scale);
		}

	}

    IEnumerator fadePlanetNameCanvasGroup(bool fadeOut, float time)
    {
        // t grows by deltaTime/time each frame. For example, time 0.5 at 0.1 s per frame gives
        // about 5 frames. The line after the loop sets the exact end alpha, because the loop stops
        // before t reaches 1.
        for (float t = 0f; t < 1; t += Time.deltaTime/time)
        {
            m_planetNameCanvasGroup.alpha = (fadeOut?1f-t:t);
            yield return null;
        }
        m_planetNameCanvasGroup.alpha = (float)(fadeOut ? 0 : 1);
    }
	#endregion

	public void setVisible(bool visible)
	{
		foreach(GameObject goToFade in m_hideWhenScouting) 
		{
			if (goToFade)
			{
				goToFade.SetActive(visible);
			}
		}
	}

	public void onIconClick()
	{
		if (m_planet)
        {
            // The click is forwarded with the planet set by populate, so the map controller
            // handles the selection.
            BasicSingleton<GalaxyMapController>.instance.onPlanetIconClicked(m_planet);
        }
	}
}
