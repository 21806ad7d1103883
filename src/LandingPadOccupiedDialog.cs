/*
 * Shows a dialog for a landing pad that already holds a troop, with its current unit count and,
 * when the troop is below its maximum, a refill offer with iridium cost and time. createAndShow
 * stores the pad and unit type, then calls prepareRefill to compute the build amount and economy
 * data before filling in the dialog. An empty pad that is not loading skips the dialog and goes
 * straight to the landing pad build screen. Both buttons pass the stored troop and disabled
 * categories to that BuildScreen, and onRestartGame clears all stored state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LandingPadOccupiedDialog : CWScreen
{
	public Image m_smallUnitImage;
	public Image m_hugeUnitImage;
	public Text m_currentAmountText;

	public GameObject m_refillPanel;
	
	public Text m_refillAmountText;
	public Image m_refillSmallUnitImage;
	public Text m_refillCostIridium;
	public Text m_refillTime;

	LandingPadComponent m_landingPadComponent = null;
	string m_prefabTypeName = null;
	
	EconomyData m_economyData = null;
	int	m_buildAmount = 0;
	
	void Awake()
	{

	}

	public override void onCleanUp()
	{
		base.onCleanUp();
		
		// Clears the huge sprite by passing a null type with level -1.
		Singleton<GameData>.instance.setSpriteIfDifferent(m_hugeUnitImage, null, -1, eSpriteSize.Huge);
	}
	
	public override void onRestartGame()
	{
		base.onRestartGame();
		
		m_landingPadComponent = null;
		m_prefabTypeName = null;
		
		m_economyData = null;
		m_buildAmount = 0;

	}

	public void createAndShow(LandingPadComponent newLandingPadComponent)
	{

		// A null pad or troop clears the stored pad and shows nothing.
		if( newLandingPadComponent == null || newLandingPadComponent.m_troop == null )
		{
			m_landingPadComponent = null;
			return;
		}
		
		m_landingPadComponent = newLandingPadComponent;
		
		Troop troop = m_landingPadComponent.m_troop;
		
		// A troop with no type counts as zero units and never needs a refill.
		int currentAmount = troop.hasNoType() ? 0 : troop.m_unitCount;
		bool needRefill = (currentAmount < troop.getMaxUnitCount()) && !troop.hasNoType();
		m_prefabTypeName = troop.m_unitType;
		
		// prepareRefill reads m_landingPadComponent and m_prefabTypeName, so it must run after
		// both are set.
		prepareRefill();

		bool isLoading = troop.isLoading();
		// An empty pad that is not loading opens the build screen instead of this dialog.
		if( !isLoading && currentAmount == 0 )
		{
			showLandingPadDialog();
			return;
		}

		Singleton<GameData>.instance.setSpriteIfDifferent(m_smallUnitImage, m_prefabTypeName, troop.m_level, eSpriteSize.Small);
		Singleton<GameData>.instance.setSpriteIfDifferent(m_hugeUnitImage, m_prefabTypeName, troop.m_level, eSpriteSize.Huge);
		
		m_currentAmountText.text = string.Format("{0}x", currentAmount);

		// While loading, the panel shows only if a nonzero refill amount remains; for example,
		// loading with m_buildAmount 0 hides it.
		bool needRefillPanel = needRefill && (!isLoading || m_buildAmount != 0);
		m_refillPanel.SetActive( needRefillPanel );
		
		if( needRefillPanel )
		{
			m_refillAmountText.text = string.Format( "{0}x", m_buildAmount);
			// Reuses the sprite set on m_smallUnitImage just above.
			m_refillSmallUnitImage.sprite = m_smallUnitImage.sprite;
			
			m_refillCostIridium.text = m_economyData.m_iridium.ToString();
			m_refillTime.text = HumanReadableTimer.formatTime(m_economyData.m_timeToFinish, true, 2, false);
		}
		
		QuantaStoreScreen.setScreenNameToReShow(m_sceenType);
		GUIController.instance.showScreen(ScreenType.landingPadOccupied, null);

	}
	
	public void prepareRefill()
	{

		m_buildAmount = 0;
		// The amount and economy data come back through out parameters, and this mode also counts
		// units currently in training.
		m_landingPadComponent.m_troop.getTheoreticalMultipliedCost(m_prefabTypeName, out m_buildAmount, out m_economyData, Troop.TheoreticalMode.RefillIfThereAreSome_IncludeCurrentlyTraningToo);

	}

	public void onChangeTroopsButtonClicked()
	{
		showLandingPadDialog();
	}

	public void onRefillButtonClicked()
	{
		BuildElement bulidElement = new BuildElement();
		bulidElement.m_economyData = m_economyData;
		bulidElement.m_prefabTypeName = m_prefabTypeName;

		// Opens the build screen and acts as if the refill element was clicked, with this dialog's
		// cost data and unit type.
		GUIController.instance.getScreenByType( ScreenType.landingPad,
		                                       delegate(CWScreen screen)
		{
			BuildScreen buildScreen = screen as BuildScreen;
			buildScreen.m_troop = m_landingPadComponent.m_troop;
			buildScreen.setDisabledCategories(new List<eBuildCategory>(m_landingPadComponent.m_disabledCategories));
			buildScreen.onElementClicked(bulidElement, true);
		});
	}
	
	void showLandingPadDialog()
	{
		GUIController.instance.getScreenByType( ScreenType.landingPad, 
		                                        delegate(CWScreen screen) 
		{
			// Hides this dialog before the build screen is set up and shown.
			hide();
			BuildScreen buildScreen = screen as BuildScreen;
			if( buildScreen )
			{
				buildScreen.m_troop = m_landingPadComponent.m_troop;
				buildScreen.setDisabledCategories(new List<eBuildCategory>(m_landingPadComponent.m_disabledCategories));
				
				QuantaStoreScreen.setScreenNameToReShow(ScreenType.landingPad);
				buildScreen.show();
			}
		} );
	}
}
