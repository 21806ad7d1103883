/*
 * Shows an overlay callout above a building or a resource ship and handles taps on it. Start picks
 * one callout kind from what the parent object has: a landing pad gives Reinforce, a research
 * center gives Upgrade, and a Quanta-collecting ship gives DailyReward. It also sets the localized
 * label. Each frame, Update hides or shows the callout holder from that kind and the current game
 * state. A tap routes to the matching dialog or ship action.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class BuildingCallout : PopupController
{
	private enum eCallout
	{
		None,
		Upgrade,
		Reinforce,
		DailyReward
	}
	[Header("Overlay icons")]
	[PopupButtonVisible(BaseType.HomeBase)]
	public Image m_calloutHolder;
	/// <summary>
	/// Set once in Start and read by both Update and onClickCalloutButton; stays None for buildings
	/// that are neither landing pads nor research centers, so Update and clicks do nothing for
	/// them.
	/// </summary>
	private eCallout m_calloutType;
	private ResourceCollectorShip m_resourceCollectorShip;
	/// <summary>
	/// The enum name is appended to this prefix, so Reinforce looks up "Home Base/Building
	/// Upgrade/Callout/Reinforce" and an unmatched object looks up ".../None".
	/// </summary>
	const string m_calloutTermPrefix = "Home Base/Building Upgrade/Callout/";
	public Text m_calloutText;
	public override void Start()
	{
		base.Start();
		// A building parent takes priority; the resource ship is only searched for when no
		// Building is found.
		m_building = gameObject.GetComponentInParent<Building>();
		if(m_building != null)
		{
			if(m_building.m_landingPadComponent != null)
			{
				// Reinforce
				m_calloutType = eCallout.Reinforce;
				showIndicator(m_calloutHolder, false);
			}
			else if(m_building.m_specialBuildingType == Building.eSpecialBuildingType.ResearchCenter)
			{
				m_calloutType = eCallout.Upgrade;
				showIndicator(m_calloutHolder, Playfield.instance.isNoBuildingDeployPending());
			}
			// A building already selected when the callout starts gets the same handling as a
			// fresh selection.
			if(m_building.isSelected)
			{
				onBuildingSelected();
			}
		}
		else
		{
			m_resourceCollectorShip = gameObject.GetComponentInParent<ResourceCollectorShip>();
			if(m_resourceCollectorShip != null && m_resourceCollectorShip.m_resourceType == eResourceType.Quanta)
			{
				m_calloutType = eCallout.DailyReward;
				showIndicator(m_calloutHolder, false);
			}
		}
		if (m_calloutText)
		{
			m_calloutText.text = LocalizationManager.GetTermTranslation(m_calloutTermPrefix + m_calloutType.ToString());
		}
	}
	public void Update()
	{
		setZoomLevel();
		// When setShowType returns false, the visibility rules below are skipped for this frame.
		bool r = setShowType();
		if(r == false)
			return;
		
		if(m_building)
		{
			// Any building callout is hidden while its building is selected, not yet bought, or
			// upgrading, whatever its callout kind.
			if(m_building.isSelected || m_building.m_upgradeTypeInProgess == Building.eUpgradeProcessType.NotBoughtYet || m_building.isUpgrading())
			{
				showIndicator(m_calloutHolder, false);
				return;
			}
		}

		switch(m_calloutType)
		{
		case eCallout.Reinforce:
			if(m_building != null)
			{
				Troop troop = m_building.m_landingPadComponent.m_troop;
				// Shown only when no building deploy is pending and the pad holds a troop that
				// isPartial reports as partial.
				showIndicator(m_calloutHolder, Playfield.instance.isNoBuildingDeployPending() && troop != null && troop.isPartial());	
			}
			break;
		case eCallout.Upgrade:
			bool showUpgradeIndicator = Playfield.instance.isNoBuildingDeployPending();
			showIndicator(m_calloutHolder, showUpgradeIndicator);
			// Input is switched off on the callout's own controls, on the CanvasGroup if there is
			// one and otherwise on the first child Button.
			CanvasGroup group = GetComponentInChildren<CanvasGroup>();
			if (group)
			{
				group.interactable = false;
				group.blocksRaycasts = false;
			}else{
				Button but = GetComponentInChildren<Button>();
				if (but)
				{
					but.interactable = false;
				}
			}
			break;
		case eCallout.DailyReward:
			if (m_resourceCollectorShip)
			{
				showIndicator(m_calloutHolder, Playfield.instance.isNoBuildingDeployPending() && m_resourceCollectorShip.isIdle());	
			}
			break;
		}
	}

	public override float setZoomLevel()
	{
		float zoom = base.setZoomLevel();
		return zoom;
	}

	#region EVENT_HANDLERS
	public void onClickCalloutButton()
	{
		switch(m_calloutType)
		{
		case eCallout.Reinforce:
			if(m_building != null && m_building.m_landingPadComponent != null && m_building.m_landingPadComponent.m_troop != null)
			{
				GUIController.instance.showScreen(ScreenType.landingPadOccupied, (screen) => {
					LandingPadOccupiedDialog reinforceDialog = screen as LandingPadOccupiedDialog;
					reinforceDialog.createAndShow(m_building.m_landingPadComponent);
				});
			}
			break;
		case eCallout.Upgrade:
			// Done automatically by the button that this callout is a child of.
			break;
		case eCallout.DailyReward:
			if (m_resourceCollectorShip)
			{
				m_resourceCollectorShip.onResourceButtonClicked();
			}
			break;
		}
	}
	#endregion		
}
