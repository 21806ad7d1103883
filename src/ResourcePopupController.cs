/*
 * Shows resource, XP, XP-boost and rank info popups, and keeps a popup's panels and arrows placed
 * around a target point on screen. showPopup toggles the canvas animator, gathers numbers from
 * game singletons into format arguments for each text, and shows or hides sibling rows. The follow
 * methods write the target point into m_rectTransformToFollow's anchors as 0..1 screen fractions.
 * followScreenSpaceTransform then lays out the size-aware panels and the arrows around that point,
 * using checkScreenBounds to move their pivots or mirror them when they cross the screen edges.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

[ExecuteInEditMode]
public class ResourcePopupController : MonoBehaviour
{
	[Header("Common")]
	[SerializeField] private RectTransform popupCanvas;
	[SerializeField] private Animator m_canvasAnimator;

	[Header("Resource")]
	[SerializeField] private PopupType m_popupType = PopupType.None;

	[Header("Smart Popups")]
	[SerializeField] private UnityEngine.UI.Text[] m_textsToFill;

	[Header("Self-placed popups")]
	[SerializeField] private bool m_followConstantly = false;
	[SerializeField] private RectTransform m_rectTransformToFollow = null;
	/// <summary>
	/// Clamp range in normalized screen units, read as (min x, max x, min y, max y) by
	/// m_centeredArrowsWithoutUpsideDown; the default keeps x within 0.05..0.95 and y within
	/// 0..0.95.
	/// </summary>
	[SerializeField] private Vector4 m_arrowMargin = new Vector4(.05f, .95f, .0f, .95f);
	[SerializeField] private RectTransform[] m_followTransformSizeAware;
	[SerializeField] private RectTransform[] m_centeredArrows;
	[SerializeField] private RectTransform[] m_corneredArrows;
	[SerializeField] private RectTransform[] m_centeredArrowsWithoutUpsideDown;
	/// <summary>
	/// Race override for the rank name; showPopup uses it once and then sets it back to null.
	/// </summary>
	public CWPlayer.eRaceType? m_customRace = null;
	/// <summary>
	/// Rank override; any negative value means the player's current rank is used. Unlike
	/// m_customRace, showPopup does not reset it.
	/// </summary>
	[HideInInspector] public int m_customRank = -1;

    public enum PopupType { None, Iridium, Carbon, Uranium, PlayerXP, Rank, XPBoost };

	public void showPopup()
	{
		// Falls back to the Animator on popupCanvas when none is assigned; with neither, the
		// method returns without doing anything.
		if(!m_canvasAnimator && popupCanvas)
		{
			m_canvasAnimator = popupCanvas.GetComponent<Animator>();
		}

		if(!m_canvasAnimator)
		{
			return;
		}

		BasicSingleton<ScreenGuiPopupController>.instance.hideAllPopups(true);

		// Works as a toggle: a popup already in the "Popup Visible" state only gets the Hide
		// trigger and no data refresh. Otherwise Show is set and any pending Hide trigger is
		// cleared so the two don't both fire.
		if(m_canvasAnimator.GetCurrentAnimatorStateInfo(0).IsName("Popup Visible"))
		{
			//Popup is visible, hide it
			m_canvasAnimator.SetTrigger("Hide");
			return;
		}
		else
		{
			//Popup is hidden, show it
			m_canvasAnimator.SetTrigger("Show");
			m_canvasAnimator.ResetTrigger("Hide");
		}

		//Data
		//==========================================
		float mining = 0f;
		int numPlanets = 0;
		float mined = 0f;
		float warehousePercent = 0f;
		float miningCapacity = 0f;
		int maxStorage = 0;
		float storedResource = 0f;

		List<object[]> msgTexts = new List<object[]>();
		
		// Only built, non-Nature warehouses with a nonzero protection percent count. Their
		// percents are summed, so two warehouses at 0.1 each give 0.2.
		List<Warehouse> warehouses = BasicSingleton<Playfield>.instance.buildings.Where(x => x.m_warehouse != null && x.m_level != 0 && x.m_specialBuildingType != Building.eSpecialBuildingType.Nature)
																				 .Where(x => x.m_warehouse.m_protectPercent != 0f)
																				 .Select(x => x.m_warehouse).ToList();
		warehousePercent = warehouses.Sum(x => x.m_protectPercent);

		//Visible or not
		bool[] textsVisibilities = new bool[] { };

            // Each msgTexts entry is the format-argument array for the text at the same index in
            // m_textsToFill. textsVisibilities stays empty for XPBoost, PlayerXP and None, so no
            // rows change visibility for those types.
            switch (m_popupType)
            {
                //Special popups
                //------------------------------------------
                case PopupType.XPBoost:
                    {
                        msgTexts.Add(new object[] { Singleton<OfferController>.instance.getXPBoostPercent(System.DateTime.UtcNow) });
                    }
                    break;
                case PopupType.PlayerXP:
                    {
                        msgTexts.Add(new object[] { PrefabSingleton<CWPlayer>.instance.m_xpLevel });
                        msgTexts.Add(new object[] {
                    PrefabSingleton<CWPlayer>.instance.m_playerProfile.xp,
                    Singleton<GameData>.instance.getXpRequiredForNextLevel(PrefabSingleton<CWPlayer>.instance.m_playerProfile.xp) });
                    }
                    break;
                case PopupType.Rank:
                    {
                        // The player's rank is clamped to the last table entry. With 5 rankings
                        // and a current rank of 7, rank becomes 4.
                        int rank = m_customRank < 0 ? Mathf.Min((int)PrefabSingleton<CWPlayer>.instance.m_playerProfile.currentRank, Singleton<GameData>.instance.m_Rankings.Length - 1) : m_customRank;
                        GameData.RankingInfo nextRank = Singleton<GameData>.instance.m_Rankings[rank];

                        msgTexts.Add(new object[] { CWUtil.getRankingName(rank, m_customRace).ToUpper() });
                        m_customRace = null;
                        // With 5 rankings, rank 2 gives nextRankIndex 3 and nextRankReached true.
                        // Rank 4 clamps to 4, so nextRankReached is false and only the
                        // current-title row stays visible.
                        int nextRankIndex = Mathf.Min(rank + 1, Singleton<GameData>.instance.m_Rankings.Length - 1);
                        bool nextRankReached = rank != nextRankIndex;
                        nextRank = Singleton<GameData>.instance.m_Rankings[nextRankIndex];

                        textsVisibilities = new bool[] {
                    true, // Current rank title
                    nextRankReached, // Next rank header title
                    nextRankReached, // Next rank group
                    nextRankReached, // Next rank medals amount
                    nextRankReached, // Next rank player level
                    nextRankReached, // Next rank reward
                    };

                        // When a next rank exists, four more texts follow the title. The reward
                        // row (index 5) stays visible only if that rank is above the player's
                        // highest rank and has a nonzero reward.
                        if (nextRankReached)
                        {
                            msgTexts.Add(new object[] { CWUtil.getRankingName(nextRankIndex).ToUpper() });
                            msgTexts.Add(new object[] { nextRank.Medals });
                            msgTexts.Add(new object[] { nextRank.PlayerLevel });
                            msgTexts.Add(new object[] { nextRank.Reward });

                            //Highlight rewards if not recieved yet
                            textsVisibilities[5] &= nextRankIndex > PrefabSingleton<CWPlayer>.instance.m_playerProfile.highestRank && nextRank.Reward != 0;
                        }
                    }
                    break;
                //Resource popups
                //------------------------------------------
                case PopupType.Iridium:
                    {
                        // Iridium counts owned colonies, while Carbon and Uranium count owned
                        // planets whose resource type matches.
                        numPlanets = Singleton<PlanetController>.instance.Planets.Count(x => x.isColony() && x.GetPlanetOwnerType() == ePlanetOwnerType.Me);
                        maxStorage = PrefabSingleton<CWPlayer>.instance.m_iridiumMaxStorage;

                        storedResource = PrefabSingleton<CWPlayer>.instance.m_playerProfile.iridium;
                        // miningCapacity here is the total warehouse capacity for this resource,
                        // later used as the protected amount.
                        miningCapacity = warehouses.Sum(x => x.m_iridiumCapacity);
                    }
                    break;

                case PopupType.Carbon:
                    {
                        numPlanets = Singleton<PlanetController>.instance.Planets.Count(x => x.resourceType == popupToResource(m_popupType) && x.GetPlanetOwnerType() == ePlanetOwnerType.Me);
                        maxStorage = PrefabSingleton<CWPlayer>.instance.m_carbonMaxStorage;

                        storedResource = PrefabSingleton<CWPlayer>.instance.m_playerProfile.carbon;
                        miningCapacity = warehouses.Sum(x => x.m_carbonCapacity);
                    }
                    break;

                case PopupType.Uranium:
                    {
                        numPlanets = Singleton<PlanetController>.instance.Planets.Count(x => x.resourceType == popupToResource(m_popupType) && x.GetPlanetOwnerType() == ePlanetOwnerType.Me);
                        maxStorage = PrefabSingleton<CWPlayer>.instance.m_uraniumMaxStorage;

                        storedResource = PrefabSingleton<CWPlayer>.instance.m_playerProfile.uranium;
                        miningCapacity = warehouses.Sum(x => x.m_uraniumCapacity);
                    }
                    break;
            }

            switch (m_popupType)
            {
                case PopupType.Iridium:
                case PopupType.Carbon:
                case PopupType.Uranium:
                    {
                        // mining is the hourly rate from the player. mined sums m_miningAmount
                        // over built miner buildings of this resource type.
                        mining = PrefabSingleton<CWPlayer>.instance.GetResourcePerHour(popupToResource(m_popupType));
                        mined = BasicSingleton<Playfield>.instance.buildings.Sum(x => x.m_miner != null && x.m_level != 0 && x.m_miner.m_miningType == popupToResource(m_popupType) ? x.m_miner.m_miningAmount : 0f);

                        // Text order: total, mined, planet count with hourly rate, max storage,
                        // protected stock.
                        msgTexts.Add(new object[] { Mathf.RoundToInt(mined + mining) });
                        msgTexts.Add(new object[] { Mathf.RoundToInt(mined) });
                        msgTexts.Add(new object[] { numPlanets, Mathf.RoundToInt(mining) });
                        msgTexts.Add(new object[] { maxStorage });
                        // Protected stock is capacity plus the protect percent of the excess,
                        // capped at what is stored. For capacity 1000, stored 3000 and percent
                        // 0.1: 2000*0.1+1000 = 1200. For stored 500: max(1000, 950) = 1000, then
                        // min with 500 gives 500.
                        msgTexts.Add(new object[] { Mathf.Min(storedResource, Mathf.FloorToInt(Mathf.Max(miningCapacity, (storedResource - miningCapacity) * warehousePercent + miningCapacity))) });

                        // Rows 2 and 3 hide when no planets are owned, and row 5 hides when no
                        // warehouse protects anything.
                        textsVisibilities = new bool[]
                        {
                            true, // Income header title
                            true, // Income section
                            numPlanets != 0, // Income planets number
                            numPlanets != 0, // Income planets prefix
                            true,
                            warehousePercent != 0,
                        };
                        break;
                    }
            }

		// Only as many texts are filled as both lists allow; extra texts keep their previous
		// content.
		for(int i = 0; i < Mathf.Min(m_textsToFill.Length, msgTexts.Count); ++i)
		{
			CWUtil.localizeTranslationFormat(m_textsToFill[i], msgTexts[i]);
		}

		// Visibility is applied by sibling index under the first text's parent. This counts every
		// child there, including ones not in m_textsToFill.
		Transform textsParent = m_textsToFill.Length > 0 && m_textsToFill[0] ? m_textsToFill[0].transform.parent : null;

		if(textsParent)
		{
			for(int i = 0; i < textsParent.childCount && i < textsVisibilities.Length; ++i)
			{
				Transform child = textsParent.GetChild(i);
				
				if(child && child.gameObject)
				{
					child.gameObject.SetActive(textsVisibilities[i]);
				}
			}
		}
	}

	public bool isOpen()
	{
		if(!m_canvasAnimator)
		{
			return false;
		}

		// Open is judged from the animated canvas scale: all three axes must exceed 0.1.
		Vector3 scale = m_canvasAnimator.transform.localScale;
		return scale.x > .1f && scale.y > .1f && scale.z > .1f;
	}

	/// <summary>
	/// Any type other than the three resources maps to eResourceType.None.
	/// </summary>
	private eResourceType popupToResource(PopupType type)
	{
		switch(type)
		{
            case PopupType.Carbon: return eResourceType.Carbon;
            case PopupType.Iridium: return eResourceType.Iridium;
            case PopupType.Uranium: return eResourceType.Uranium;
            default: return eResourceType.None;
		}
	}

	public void followNew3DTransform(Transform new3DTarget, Camera camera, bool forceScreenBounds, bool updateOnlyIfNonvisible)
	{
		if(new3DTarget == null || m_rectTransformToFollow == null || camera == null)
		{
			return;
		}

		followNew3DTransform(new3DTarget.position, camera, forceScreenBounds, updateOnlyIfNonvisible);
	}

	public void followNew3DTransform(Vector3 new3DTarget, Camera camera, bool forceScreenBounds, bool updateOnlyIfNonvisible)
	{
		if(m_rectTransformToFollow == null || camera == null)
		{
			return;
		}
		
		// Viewport coordinates are 0..1 on screen and go outside that range when the target is off
		// screen.
		Vector3 viewportPosition = camera.WorldToViewportPoint(new3DTarget);
		
		if(forceScreenBounds)
		{
			viewportPosition.x = Mathf.Clamp01(viewportPosition.x);
			viewportPosition.y = Mathf.Clamp01(viewportPosition.y);
		}
		
		// Both anchors are set to the same point, which collapses the followed rect onto the
		// target.
		m_rectTransformToFollow.anchorMin = m_rectTransformToFollow.anchorMax = new Vector2(viewportPosition.x, viewportPosition.y);

		// With forceScreenBounds, an off-screen target clamps to 0 or 1. isFollowedVisible then
		// fails, so the layout runs; an on-screen target skips it when updateOnlyIfNonvisible is
		// set.
		if(updateOnlyIfNonvisible && isFollowedVisible())
		{
			return;
		}

		followScreenSpaceTransform();
	}

	public void followNewGuiTransform(RectTransform newGuiTarget, bool forceScreenBounds)
	{
		if(m_rectTransformToFollow == null || newGuiTarget == null)
		{
			return;
		}
		
		// The rect's world position is divided by the screen size, treating it as pixels. Only the
		// anchors are updated here; layout happens later through Update when m_followConstantly is
		// set.
		Vector3 screenPosition = newGuiTarget.position;
		screenPosition.x /= Screen.width;
		screenPosition.y /= Screen.height;
		
		if(forceScreenBounds)
		{
			screenPosition.x = Mathf.Clamp01(screenPosition.x);
			screenPosition.y = Mathf.Clamp01(screenPosition.y);
		}
		
		m_rectTransformToFollow.anchorMin = m_rectTransformToFollow.anchorMax = new Vector2(screenPosition.x, screenPosition.y);
	}

	void Update()
	{
		// The class is marked ExecuteInEditMode, so this relayout also runs in the editor.
		if(m_followConstantly)
		{
			followScreenSpaceTransform();
		}
	}

	void followScreenSpaceTransform()
	{
		if(m_rectTransformToFollow == null)
		{
			return;
		}

		bool upsideDown = false;
		// The root scale is set to one during measurement so that world corners don't depend on
		// the show/hide scale animation. It is restored at the end.
		RectTransform rootTransform = transform as RectTransform;
		Vector3 oldScale = rootTransform.localScale;
		rootTransform.localScale = Vector3.one;

		foreach(RectTransform tr in m_followTransformSizeAware)
		{
			if(tr == null || !tr.gameObject.activeSelf)
			{
				continue;
			}

			// Panels start with a bottom-center pivot, placed above the target at the absolute
			// value of their y offset.
			Vector2 pivotCenter = new Vector2(.5f, .0f);
			tr.pivot = pivotCenter;
			Vector2 aboveScreenPosition = new Vector2(tr.anchoredPosition.x, Mathf.Abs(tr.anchoredPosition.y));
			Vector2 belowScreenPosition = aboveScreenPosition;
			belowScreenPosition.y *= -1;
			tr.anchoredPosition = aboveScreenPosition;

			//Standard position
			checkScreenBounds(tr,
				true,
				false,
				false,
				false,
				false,
				false);
			// This first pass adjusts only x; its anchors, pivot and scale are kept as the
			// fallback layout.
			Vector2 anchorMin = tr.anchorMin;
			Vector2 anchorMax = tr.anchorMax;
			Vector2 pivot = tr.pivot;
			Vector3 scale = tr.localScale;

			//Upright position
			tr.pivot = pivotCenter;
			tr.anchoredPosition = aboveScreenPosition;
			// This second pass also moves the y pivot and returns true when the panel sticks out
			// past the top of the screen.
			upsideDown = checkScreenBounds(tr,
				true,
				false,
				true,
				false,
				false,
				false);

			Vector2 anchorMinUpright = tr.anchorMin;
			Vector2 anchorMaxUpright = tr.anchorMax;
			Vector2 pivotUpright = tr.pivot;
			Vector3 scaleUpright = tr.localScale;

			if(upsideDown)
			{
				//Upside-down position
				tr.anchoredPosition = belowScreenPosition;
				tr.pivot = new Vector2(pivotCenter.x, pivotUpright.y);
				upsideDown = checkScreenBounds(tr,
					true,
					false,
					true,
					false,
					false,
					upsideDown);

				//If upside still down, go back to initial position as there's no other option
				if(!upsideDown)
				{
					tr.anchoredPosition = aboveScreenPosition;
					tr.anchorMin = anchorMin;
					tr.anchorMax = anchorMax;
					tr.pivot = pivot;
					tr.localScale = scale;
				}
				else
				{
					// Below the target fits, so the upright-pass anchors, pivot and scale are kept
					// with the below position.
					tr.anchorMin = anchorMinUpright;
					tr.anchorMax = anchorMaxUpright;
					tr.pivot = pivotUpright;
					tr.localScale = scaleUpright;
				}
			}
		}

		// upsideDown carries the result of the last active size-aware panel, or false if none ran.
		// That value decides the arrow flips below.
		foreach(RectTransform tr in m_centeredArrows)
		{
			if(tr == null || !tr.gameObject.activeSelf)
			{
				continue;
			}
			
			tr.pivot = new Vector2(.5f, 1f);
			checkScreenBounds(tr,
  				true,
				false,
  				false,
  				false,
  				false,
  				false);
			
			Vector3 scale = tr.localScale;
			// checkScreenBounds reset the scale to one, so y ends up 1 when the panel is below the
			// target and -1 when it is above.
			scale.y = upsideDown ? scale.y : -scale.y;
			tr.localScale = scale;
		}

		foreach(RectTransform tr in m_centeredArrowsWithoutUpsideDown)
		{
			if(tr == null || !tr.gameObject.activeSelf)
			{
				continue;
			}

			Vector2 anchoredPosition = m_rectTransformToFollow.anchorMin;
			// With the default margin, a followed anchor of (0.99, 0.5) becomes (0.95, 0.5).
			anchoredPosition.x = Mathf.Clamp(anchoredPosition.x, m_arrowMargin.x, m_arrowMargin.y);
			anchoredPosition.y = Mathf.Clamp(anchoredPosition.y, m_arrowMargin.z, m_arrowMargin.w);
			tr.anchorMin = tr.anchorMax = anchoredPosition;

			tr.pivot = new Vector2(.5f, .0f);
		}

		foreach(RectTransform tr in m_corneredArrows)
		{
			if(tr == null || !tr.gameObject.activeSelf)
			{
				continue;
			}
			
			tr.pivot = new Vector2(.5f, .0f);
			// Cornered arrows keep the point anchors but mirror x when they overflow the right
			// edge, then flip y when the panel is upside down.
			checkScreenBounds(tr,
  				false,
				false,
  				false,
  				true,
  				false,
  				false);
			
			Vector3 scale = tr.localScale;
			scale.y = upsideDown ? -scale.y : scale.y;
			tr.localScale = scale;
		}

		rootTransform.localScale = oldScale;
	}

	/// <summary>
	/// Check the screen bounds overflow and correct them accordingly, whether with the rect itself (through anchors) or with its pivot (for scale mirroring).
	/// </summary>
	/// <returns><c>true</c> if upside down, <c>false</c> otherwise.</returns>
	/// <param name="tr">Tr.</param>
	/// <param name="setXAnchorMaxOnOverflow">If set to <c>true</c> set x anchor max whenever the rect overflows.</param>
	/// <param name="setYAnchorMaxOnOverflow">If set to <c>true</c> set y anchor max whenever the rect overflows.</param>
	/// <param name="setYPivotOnlyMaxOnOverflow">If set to <c>true</c> set y pivot only.</param>
	/// <param name="mirrorXOnOverflow">If set to <c>true</c> mirror x on overflow.</param>
	/// <param name="mirrorYOnOverflow">If set to <c>true</c> mirror y on overflow.</param>
	/// <param name="upsideDown">If set to <c>true</c> upside down.</param>
	bool checkScreenBounds(RectTransform tr,
		bool setXAnchorMaxOnOverflow,
		bool setYAnchorMaxOnOverflow,
		bool setYPivotOnlyMaxOnOverflow,
		bool mirrorXOnOverflow,
		bool mirrorYOnOverflow,
		bool upsideDown)
	{
		Vector2 anchorMin, anchorMax, pivot, center;

		// Each check first resets tr's anchors to the followed point and moves the root's pivot to
		// that point, discarding earlier adjustments.
		anchorMin = tr.anchorMin = m_rectTransformToFollow.anchorMin;
		anchorMax = tr.anchorMax = m_rectTransformToFollow.anchorMax;
		pivot = tr.pivot;
		center = (transform as RectTransform).pivot = Vector2.Lerp(anchorMin, anchorMax, .5f);
		
		// Forces layout so that GetWorldCorners reflects the anchors and pivots just set.
		Canvas.ForceUpdateCanvases();
		
		Vector3[] corners = new Vector3[4];
		tr.GetWorldCorners(corners);

		// Corners are compared with 0..Screen.width and 0..Screen.height in world units, allowing
		// a 0.001 tolerance.
		bool xUnderflow = corners.Any(corner => corner.x < -.001f);
		bool xOverflow = corners.Any(corner => corner.x > Screen.width + 0.001f);
		bool yUnderflow = corners.Any(corner => corner.y < -.001f);
		bool yOverflow = corners.Any(corner => corner.y > Screen.height + 0.001f);
		
		// X Max
		if(setXAnchorMaxOnOverflow)
		{
			// Underflow is checked before overflow. The x anchors span the full parent width, and
			// the pivot goes to the crossed side: 0 for left, 1 for right.
			if(xUnderflow)
			{
				anchorMin.x = .0f;
				anchorMax.x = 1.0f;
				pivot.x = .0f;
			}
			else if(xOverflow)
			{
				anchorMin.x = .0f;
				anchorMax.x = 1.0f;
				pivot.x = 1.0f;
			}
		}
		
		// Y Max + various corners
		if(setYAnchorMaxOnOverflow || setYPivotOnlyMaxOnOverflow)
		{
			// Below the bottom sets pivot y to 0 and clears upsideDown; above the top sets it to 1
			// and sets upsideDown. If neither edge is crossed, the caller's value is returned
			// unchanged.
			if(yUnderflow)
			{
				if(setYAnchorMaxOnOverflow)
				{
					anchorMin.y = .0f;
					anchorMax.y = 1.0f;
				}
				
				pivot.y = .0f;
				upsideDown = false;
			}
			else if(yOverflow)
			{
				if(setYAnchorMaxOnOverflow)
				{
					anchorMin.y = .0f;
					anchorMax.y = 1.0f;
				}
				
				pivot.y = 1.0f;
				upsideDown = true;
			}
		}
		
		//Set anchors/pivot
		tr.anchorMin = anchorMin;
		tr.anchorMax = anchorMax;
		tr.pivot = pivot;
		
		//Invert scale - style mirroring
		Vector3 scaleMirror = Vector3.one;
		
		//X invert
		if(mirrorXOnOverflow && xOverflow)
		{
			scaleMirror.x = -scaleMirror.x;
		}
		
		//Y invert
		if(mirrorYOnOverflow && yOverflow)
		{
			scaleMirror.y = -scaleMirror.y;
		}

		// The scale is always rewritten, to one or to -1 on mirrored axes, so any earlier flip on
		// tr is lost.
		tr.localScale = scaleMirror;

		return upsideDown;
    }

    public bool isFollowedVisible()
    {
        // Visible means the followed anchor lies strictly inside 0.001..0.999 on both axes;
        // clamped edge values count as off screen.
        return
            m_rectTransformToFollow.anchorMax.x > 0.001f && m_rectTransformToFollow.anchorMax.x < 0.999f &&
            m_rectTransformToFollow.anchorMax.y > 0.001f && m_rectTransformToFollow.anchorMax.y < 0.999f;
    }

    public List<Vector3> getWorldCorners(bool forceUpdateCanvases)
    {
        List<Vector3> corners = new List<Vector3>();
        List<RectTransform> relevantTransforms = new List<RectTransform>();

        if (forceUpdateCanvases)
        {
            Canvas.ForceUpdateCanvases();
        }

        relevantTransforms.AddRange(m_followTransformSizeAware);
        relevantTransforms.AddRange(m_centeredArrows);
        relevantTransforms.AddRange(m_corneredArrows);
        relevantTransforms.AddRange(m_centeredArrowsWithoutUpsideDown);
        // Null, inactive and zero-size transforms are dropped, so the result holds four corners
        // for each remaining one.
        relevantTransforms = relevantTransforms.Where(x => x != null && x.gameObject.activeSelf && x.sizeDelta.x != 0 && x.sizeDelta.y != 0).ToList();
        
		Vector3[] cornersTemp = new Vector3[4];
        foreach (RectTransform tr in relevantTransforms)
        {
            tr.GetWorldCorners(cornersTemp);
            // AddRange copies the Vector3 values, so reusing cornersTemp on each iteration keeps
            // earlier corners intact.
            corners.AddRange(cornersTemp);
        }

        return corners;
    }
}
