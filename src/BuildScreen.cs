using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The build and upgrade menu: one BuildElement per item the player can build, train or upgrade,
/// sorted with the available ones first. In Build mode with a troop it lists the units a landing
/// pad can load; in Build mode without one, the buildings; in Upgrade mode (the research center)
/// the mines, units and weaponry that level up. Categories a landing pad cannot carry are left
/// out.
/// </summary>
public class BuildScreen : CWScreen, IOnCWScreenEnable
{
	public enum buildScreenMode
	{
		Build,
		Upgrade,
		RemoveTerrain
	}

	[Header("BuildScreen")]
	public buildScreenMode m_buildMode = buildScreenMode.Build;

	public GameObject m_buildElementPrefab;
	public Transform m_elementHolder;

	/// <summary>
	/// The building list ends with the second builder offer.
	/// </summary>
	public bool m_offerSecondBuilder = false;

	[HideInInspector]
	public Troop m_troop = null;

	/// <summary>
	/// The element whose item is being built or upgraded right now, set by the elements while they
	/// recalculate.
	/// </summary>
	[HideInInspector]
	public BuildElement m_elementInProgress = null;

	private const string c_secondBuilderName = "SecondBuilder";

	private List<BuildElement> m_elements = new List<BuildElement>();
	private List<eBuildCategory> m_disabledCategories = new List<eBuildCategory>();
	private bool m_refresh = false;

	private static List<BuildScreen> s_screens = new List<BuildScreen>();

	void Awake()
	{
		s_screens.Add(this);
	}

	void OnDestroy()
	{
		s_screens.Remove(this);
	}

	void OnEnable()
	{
		OnCWScreenEnable();
	}

	public void OnCWScreenEnable()
	{
		createList();
	}

	void Update()
	{
		if (m_refresh && isVisible())
		{
			m_refresh = false;
			refreshList();
		}
	}

	public override void onRestartGame()
	{
		base.onRestartGame();
		m_troop = null;
		m_elementInProgress = null;
		m_disabledCategories.Clear();
		clearList();
	}

	/// <summary>
	/// EconomyController calls this whenever resources or levels change; open build screens
	/// recalculate their elements on their next update.
	/// </summary>
	public static void economyChanged()
	{
		foreach (BuildScreen screen in s_screens)
		{
			if (screen != null)
			{
				screen.m_refresh = true;
			}
		}
	}

	public void setDisabledCategories(List<eBuildCategory> categories)
	{
		m_disabledCategories = (categories != null) ? new List<eBuildCategory>(categories) : new List<eBuildCategory>();
		createList();
	}

	//---------------------------------------------------------------------------
	// LIST
	//---------------------------------------------------------------------------

	private void clearList()
	{
		foreach (BuildElement element in m_elements)
		{
			if (element != null)
			{
				Destroy(element.gameObject);
			}
		}
		m_elements.Clear();
		m_elementInProgress = null;
	}

	private void createList()
	{
		clearList();
		if (m_buildElementPrefab == null || m_elementHolder == null || !GameData.isCreated())
		{
			return;
		}

		foreach (string itemType in GameData.instance.m_unitsAndBuildings.Keys)
		{
			if (isListed(itemType))
			{
				addElement(itemType);
			}
		}
		if (m_buildMode == buildScreenMode.Build && m_troop == null && m_offerSecondBuilder)
		{
			addElement(c_secondBuilderName);
		}
		sortList();
		GUIController.scrollToTop(transform);
	}

	private bool isListed(string itemType)
	{
		if (string.IsNullOrEmpty(itemType) || !GameData.instance.isRaceCompatible(itemType))
		{
			return false;
		}
		bool isUnit = CWFactory.instance.isUnit(itemType);
		bool isWeaponry = CWFactory.instance.isWeaponry(itemType);
		bool isMine = CWFactory.instance.isMine(itemType);

		switch (m_buildMode)
		{
			case buildScreenMode.Build:
				if (m_troop != null)
				{
					return isUnit && !m_disabledCategories.Contains(getBuildCategory(itemType));
				}
				return !isUnit && !isWeaponry;
			case buildScreenMode.Upgrade:
				return (isMine || isUnit || isWeaponry) && !m_disabledCategories.Contains(getBuildCategory(itemType));
		}
		return false;
	}

	private static eBuildCategory getBuildCategory(string itemType)
	{
		GameObject prefab = CWFactory.instance.getPrefab(itemType);
		Killable killable = (prefab != null) ? prefab.GetComponent<Killable>() : null;
		return (killable != null) ? killable.m_buildCategory : eBuildCategory.None;
	}

	private void addElement(string itemType)
	{
		GameObject go = Instantiate(m_buildElementPrefab, m_elementHolder, false);
		go.name = itemType;
		BuildElement element = go.GetComponent<BuildElement>();
		if (element == null)
		{
			Destroy(go);
			return;
		}
		element.m_owner = this;
		if (!element.create(itemType) || !element.m_isValid)
		{
			// Destroy takes effect at the end of the frame; the element leaves the holder now so
			// the order below only sees listed ones.
			go.transform.SetParent(null, false);
			Destroy(go);
			return;
		}
		m_elements.Add(element);
	}

	private void refreshList()
	{
		m_elementInProgress = null;
		for (int i = m_elements.Count - 1; i >= 0; i--)
		{
			if (m_elements[i] == null)
			{
				m_elements.RemoveAt(i);
				continue;
			}
			m_elements[i].recalculate();
		}
		sortList();
	}

	private void sortList()
	{
		if (m_buildMode == buildScreenMode.Build && m_troop != null)
		{
			m_elements.Sort(BuildElement.troopCompare);
		}
		else
		{
			m_elements.Sort(BuildElement.compare);
		}
		for (int i = 0; i < m_elements.Count; i++)
		{
			m_elements[i].transform.SetSiblingIndex(i);
		}
	}

	//---------------------------------------------------------------------------
	// ELEMENT CALLBACKS
	//---------------------------------------------------------------------------

	/// <summary>
	/// Build mode loads the troop with the unit or places a building, Upgrade mode opens the
	/// upgrade dialog. A purchase the player cannot afford turns into the buy-missing dialog, and
	/// the store returns here afterwards.
	/// </summary>
	public void onElementClicked(BuildElement element, bool timedUpgrade)
	{
		// Compared as a plain reference: a refill passes an element made with new, which is no live
		// component.
		if ((object)element == null || string.IsNullOrEmpty(element.m_prefabTypeName))
		{
			return;
		}

		if (element.m_isSecondBuilder)
		{
			OfferBundle offerBundle = Singleton<OfferController>.instance.m_bundles.Find(x => x != null && x.nameId == "Second_Builder_Offer");
			if (offerBundle != null)
			{
				offerBundle.showOfferNow();
			}
			return;
		}

		if (m_buildMode == buildScreenMode.Upgrade)
		{
			UnitTypeDescriptor descriptor = element.m_unitTypeDescriptor;
			if (descriptor == null)
			{
				return;
			}
			QuantaStoreScreen.setScreenNameToReShow(m_sceenType);
			GUIController.instance.showScreen(ScreenType.buildingUpgrade, delegate(CWScreen screen)
			{
				BuildingUpgradeDialog dialog = screen as BuildingUpgradeDialog;
				if (dialog != null)
				{
					dialog.create(BuildingUpgradeDialog.Mode.UnitUpgradeAndBackButton, descriptor);
				}
			});
			return;
		}

		if (element.m_economyData == null)
		{
			return;
		}

		PendingEconomyOperation operation = new PendingEconomyOperation();
		operation.m_economyData = element.m_economyData;
		operation.m_prefabTypeName = element.m_prefabTypeName;
		operation.m_timedUpgrade = timedUpgrade;
		if (m_troop != null)
		{
			operation.m_operationType = PendingEconomyOperation.eOperationType.LoadUnit;
			operation.m_targetBuilding = (m_troop.m_landingPadComponent != null) ? m_troop.m_landingPadComponent.GetComponent<Building>() : null;
		}
		else
		{
			operation.m_operationType = element.m_isMine ? PendingEconomyOperation.eOperationType.DeployMine : PendingEconomyOperation.eOperationType.DeployBuilding;
		}
		Singleton<EconomyController>.instance.queueOperation(operation);

		if (element.m_economyData.isFulfilled(1) && operation.canUseBuildTeamIfRequired())
		{
			GUIController.instance.clearStack(true);
			hide();
			Singleton<EconomyController>.instance.firePendingOperation();
			return;
		}

		QuantaStoreScreen.setScreenNameToReShow(m_sceenType);
		GUIController.instance.showScreen(ScreenType.confirmDialog, delegate(CWScreen screen)
		{
			SmallCommonConfirmDialog confirmDialog = screen as SmallCommonConfirmDialog;
			if (confirmDialog != null)
			{
				confirmDialog.createBuyMissing();
			}
		});
	}

	/// <summary>
	/// Shows what the item does; in Upgrade mode the dialog also offers the upgrade.
	/// </summary>
	public void onUnitInfoClicked(BuildElement element)
	{
		if (element == null || string.IsNullOrEmpty(element.m_prefabTypeName) || element.m_isSecondBuilder)
		{
			return;
		}
		UnitTypeDescriptor descriptor = element.m_unitTypeDescriptor;
		if (descriptor == null)
		{
			descriptor = new UnitTypeDescriptor(element.m_prefabTypeName, Mathf.Max(element.m_currentLevel, 1));
		}
		BuildingUpgradeDialog.Mode mode = (m_buildMode == buildScreenMode.Upgrade && element.m_unitTypeDescriptor != null)
			? BuildingUpgradeDialog.Mode.UnitInfoAndUpgradeButton : BuildingUpgradeDialog.Mode.UnitInfo;
		GUIController.instance.showScreen(ScreenType.buildingUpgrade, delegate(CWScreen screen)
		{
			BuildingUpgradeDialog dialog = screen as BuildingUpgradeDialog;
			if (dialog != null)
			{
				dialog.create(mode, descriptor);
			}
		});
	}

	public void onCloseButton()
	{
		hide();
	}
}
