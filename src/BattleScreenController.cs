/*
 * Builds and drives the battle HUD. newBattle clears the unit and ability containers and fills
 * them with buttons, one for each BattleController troop and one for each CWPlayer weaponry, then
 * restores the playfield's troop selection. reset must run first, because it finds the containers
 * and text fields by child path before calling newBattle. The static selectedButton,
 * requestGuiRefresh and flashNewlyActivatedButtons are shared with other code: setting
 * requestGuiRefresh makes Update call updateStates on the next frame, and updateStates clears the
 * flag and refreshes every button, the selection and the energy text. updateTimer and
 * updateActionPoints are pushed values from outside.
 */
using UnityEngine;
using System;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;

public class BattleScreenController : CWScreen
{
	/// <summary>
	/// Set in Awake; OnDestroy clears it only if it still points at this object, so a newer
	/// screen's reference is not wiped.
	/// </summary>
	public static BattleScreenController instance = null;

	[Header("Prefabs")]
	public GameObject unitPrefab;
	public GameObject abilityPrefab;
	Transform unitsContainer;
	Transform abilitiesContainer;

	[Header("Fly up energy")]
	public GameObject energyIcon;
	public GameObject energyCollector;
	public Transform spawnedEnergyCollectorHolder;

	[Header("Members")]
	public Text energyText;
	public Text timeText;
	public Image minutesBar;
	[Range(0f, 1f)] public float minutesMinFill;
	[Range(0f, 1f)] public float minutesMaxFill = 1f;
    /// <summary>
    /// The minutes bar spans four minutes; times of four minutes or more show it full.
    /// </summary>
    const float numMinuteSlices = 4f;
	public Image secondsBar;
	[Range(0f, 1f)] public float secondsMinFill;
	[Range(0f, 1f)] public float secondsMaxFill = 1f;
	public PlayerPanel m_playerPanel;
	public BattleEndButton battleEndButton;
	public Animator m_battleTimerAnimator;

	public static bool requestGuiRefresh = false;
	public static bool flashNewlyActivatedButtons = false;
	/// <summary>
	/// Shared across instances; it survives newBattle unless replaced, and onRestartGame nulls it.
	/// </summary>
	public static BattleUnitButton selectedButton = null;

	public void newBattle()
	{
		flashNewlyActivatedButtons = false;

		if (m_playerPanel!=null && Singleton<GameController>.instance.activePlanet!=null)
			m_playerPanel.setPlanet(Singleton<GameController>.instance.activePlanet);

		// Destroy is deferred to the end of the frame, so each child is detached first; otherwise
		// childCount would never drop and this loop would not end.
		if (unitsContainer) {
			while (unitsContainer.transform.childCount != 0) {
				Transform child = unitsContainer.GetChild(0);
				child.SetParent(null);
				Destroy(child.gameObject);
			}
		}
		if (abilitiesContainer) {
			while (abilitiesContainer.transform.childCount != 0) {
				Transform child = abilitiesContainer.GetChild(0);
				child.SetParent(null);
				Destroy(child.gameObject);
			}
		}
		if (battleEndButton)
			battleEndButton.setState(BattleEndButton.State.Enabled);
			
		Transform heroTransform = null;
		// Stops at the first null troop, so later troops get no button.
		for (int i = 0; i < PrefabSingleton<BattleController>.instance.nTroops(); i++) {

			BattleTroop troop = PrefabSingleton<BattleController>.instance.getTroop(i);
			if (troop == null)
				break;

			GameObject go = Instantiate (unitPrefab) as GameObject;
			go.transform.SetParent (unitsContainer, false);
			go.transform.SetSiblingIndex(i);
			// The name carries the index and first unit name; it becomes the tutorial element id
			// and is what selectButtonByName looks up.
			go.name = "Unit Button "+i.ToString()+" "+troop.m_units[0].name;

			if (Singleton<StoryController>.instance.isInTutorialMode()) {
				UIElementModifier uiElement = go.GetComponentInChildren<UIElementModifier> ();
				if (uiElement != null)
					uiElement.id = go.name;
			}

			BattleUnitButton battleButton = go.GetComponent<BattleUnitButton>();
			battleButton.troop = troop;

			Singleton<GameData>.instance.setSpriteIfDifferent(battleButton.unitImage, troop.m_unitTypeName, 1, eSpriteSize.Big);
			
			battleButton.buttonIndexForBattleController = i;

			// If several troops are heroes, the last one found is the one moved to the fixed slot.
			if (troop.m_units[0].m_buildCategory == eBuildCategory.Hero)
				heroTransform = go.transform;
		}

		setButtonFixedSieblingIndex (heroTransform, unitsContainer, 4, PrefabSingleton<BattleController>.instance.nTroops ());

		heroTransform = null;
		for (int i=0; i<PrefabSingleton<CWPlayer>.instance.nAvailableWeaponries()  ; ++i)
		{
			Weaponry weaponry = PrefabSingleton<CWPlayer>.instance.getAvailableWeaponryPrefab(i);
			if (weaponry == null)
				break;

			GameObject go = Instantiate (abilityPrefab) as GameObject;
			BattleUnitButton battleButton = go.GetComponent<BattleUnitButton>(); 
			go.transform.SetParent(abilitiesContainer, false);
			go.transform.SetSiblingIndex(i);
			go.name = "Ability Button "+i.ToString()+" "+weaponry.name;

			if (Singleton<StoryController>.instance.isInTutorialMode()) {
				UIElementModifier uiElement = go.GetComponentInChildren<UIElementModifier> ();
				if (uiElement != null)
					uiElement.id = go.name;
			}

			battleButton.weaponry = weaponry;

			Singleton<GameData>.instance.setSpriteIfDifferent(battleButton.unitImage, weaponry.name, 1, eSpriteSize.Big);
			
			battleButton.buttonIndexForBattleController = i;
			
			if (weaponry.m_isHeroWeaponry) {
				heroTransform = go.transform;
				battleButton.setHeroWeaponrySprites ();
			}
		}

		// The hero weaponry button is placed at the same fixed slot, index 4, as the hero unit.
		setButtonFixedSieblingIndex (heroTransform, abilitiesContainer, 4, PrefabSingleton<CWPlayer>.instance.nAvailableWeaponries ());

		switchMode (true);

		// select the active unit from the playfield troop section
		int unitIndex = BasicSingleton<PlayfieldPlayerController>.instance.getSelectedTroopIndex();
		if (unitIndex >= 0) {
			// Matches by battle-controller index, not sibling index, since the hero button and
			// dummies may have shifted sibling order.
			BattleUnitButton found = unitsContainer.transform.GetComponentsInChildren<BattleUnitButton>().FirstOrDefault(x => x!= null && x.buttonIndexForBattleController == unitIndex);
			if (found)
			{
				selectedButton = found;
			}
		}

		// Rebuilt after the buttons so the dynamic animator list holds only Animators of the new
		// buttons.
		clearDynamicAnimatorsList ();
		addDynamicAnimators (getActiveElementAnimators (unitsContainer), false);
		addDynamicAnimators (getActiveElementAnimators (abilitiesContainer), false);

		requestGuiRefresh = true;
	}

	/// <summary>
	/// Pads the container with invisible, non-raycast dummy Text objects so that index ordinal
	/// exists, then moves the hero there. With 2 elements and ordinal 4, fillUp runs 0 to 2, giving
	/// dummies at 2, 3 and 4, and the hero moves to 4. With 5 elements the loop does not run and
	/// the hero moves to 4 directly.
	/// </summary>
	void setButtonFixedSieblingIndex (Transform heroButton, Transform container, int ordinal, int numElements) {
		if (heroButton == null || container == null || numElements == 0)
			return;
		
		for (int fillUp = 0; fillUp <= ordinal-numElements; fillUp++) {
			GameObject go = new GameObject ();
			Text text = go.AddComponent<Text> ();
			text.raycastTarget = false;
			go.name = "dummy";
			go.transform.SetParent (container, false);
			go.transform.SetSiblingIndex (fillUp+numElements);
		}
		heroButton.SetSiblingIndex (ordinal);
	}

	/// <summary>
	/// First pass refreshes each unit button and remembers the sibling position of the selected one
	/// in idx, which is where the search for a replacement begins.
	/// </summary>
	public void updateStates()
	{
		requestGuiRefresh = false;
		int counter = 0;
		int idx = 0;
		while (counter < unitsContainer.childCount)
		{
			Transform child = unitsContainer.GetChild(counter++);
			BattleUnitButton button = child.GetComponent<BattleUnitButton>();
			if (button)
			{
				if (button == selectedButton)
				{
					idx = counter - 1;
					button.refresh(/*state:*/true, false);
				}
				else
				{
					button.refresh(false, false);
				}
			}
		}
		// de-select current button, if it cannot be deployed
		if (selectedButton && selectedButton.troop != null) {
			// A deployed troop, or one costing more than the current action points, cannot stay
			// selected.
			if (selectedButton.troop.m_deployed || selectedButton.troop.getDeployCost() > PrefabSingleton<BattleController>.instance.m_calculatedActionPoints) {
				counter = 0;
				while (counter < unitsContainer.childCount) {
					// Wraps around from the old selection; with 5 children and idx 3 it checks 3,
					// 4, 0, 1, 2.
					int index = (counter+idx) % unitsContainer.childCount;
					Transform child = unitsContainer.GetChild (index);
					BattleUnitButton button = child.GetComponent<BattleUnitButton> ();
					if (button != null && button.state == BattleUnitButton.BattleButtonState.EnabledNormal) {
						// make this button selected
						selectedButton.state = BattleUnitButton.BattleButtonState.DisabledNormal;
						selectedButton = button;
						selectedButton.state = BattleUnitButton.BattleButtonState.EnabledSelected;
						// The playfield controller is told of the new selection so both sides
						// agree.
						BasicSingleton<PlayfieldPlayerController>.instance.onTroopSelected (button.buttonIndexForBattleController, true);
						break;
					}
					++counter;
					// no other selectable unit is available
					if (counter == unitsContainer.childCount && selectedButton != null && selectedButton.troop != null) {
						selectedButton.state = BattleUnitButton.BattleButtonState.DisabledNormal;
						selectedButton.refresh(false, false);
						selectedButton = null;
					}
				}
			}
		}
		counter = 0;
		while (counter < abilitiesContainer.childCount)
		{
			Transform child = abilitiesContainer.GetChild(counter++);
			BattleUnitButton button = child.GetComponent<BattleUnitButton>();
			if (button) {
				// Ability buttons can flash only during the refresh where the flag is set; it is
				// cleared below.
				button.refresh (/*state:*/button==selectedButton, /*flash:*/flashNewlyActivatedButtons);
			}
		}

		if (energyText)
			energyText.text = PrefabSingleton<BattleController>.instance.m_calculatedActionPoints.ToString ();

		flashNewlyActivatedButtons = false;
	}

	public void updateTimer(int secondsLeft)
	{
		// For 125 seconds the text reads "2:05"; the minutes bar gets 2 of 4 slices, that is 0.5
		// between min and max fill, and the seconds bar gets 5/60.
		timeText.text = string.Format("{0:0}:{1:00}", Mathf.FloorToInt(secondsLeft / 60), secondsLeft % 60);
		minutesBar.fillAmount = Mathf.Lerp(minutesMinFill, minutesMaxFill, Mathf.Clamp(Mathf.FloorToInt(secondsLeft / 60f), 0f, numMinuteSlices) / numMinuteSlices);
		secondsBar.fillAmount = Mathf.Lerp(secondsMinFill, secondsMaxFill, Mathf.Repeat(secondsLeft, 60f) / 60f);
	}

	/// <summary>
	/// Searches all descendants, inactive ones too, and toggles the start and end texts by object
	/// name.
	/// </summary>
	public void switchMode(bool beforeBattle) {
		Transform[] components = GetComponentsInChildren<Transform> (true);
		foreach (Transform t in components) {
			if (t.name == "Battle Starts Text") {
				t.gameObject.SetActive (beforeBattle);
			}
			if (t.name == "Battle Ends Text") {
				t.gameObject.SetActive (!beforeBattle);
			}
		}
		// activate start text and deactivate end text
		if (beforeBattle && m_battleTimerAnimator != null && m_battleTimerAnimator.isInitialized) {
			m_battleTimerAnimator.SetTrigger ("Move in");
			if (m_battleTimerAnimator.transform.childCount >= 2) {
				GameObject go = null;
				go = m_battleTimerAnimator.transform.GetChild (0).gameObject;
				if (go!=null) {
					go.SetActive (beforeBattle);
				}
				go = m_battleTimerAnimator.transform.GetChild (1).gameObject;
				if (go!=null) {
					go.SetActive (!beforeBattle);
				}
			}
		}
		// reset victory objects stack in unit button (in case it will be moved to the screen top)
		VictoryRewardController vrcInstance = GetComponentInChildren<VictoryRewardController> (true);
		if (vrcInstance) {
			vrcInstance.gameObject.SetActive (false);
		}
		// reset chance to get objects (in case it will be moved to the screen top)
		ChanceToGetController ctgiInstance = GetComponentInChildren<ChanceToGetController> (true);
		if (ctgiInstance) {
			ctgiInstance.gameObject.SetActive (false);
		}
	}

	public void updateActionPoints(int amount)
	{
		energyText.text = amount.ToString();
	}

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		if (this == instance)
			instance = null;
	}

	/// <summary>
	/// Each container and text is looked up only while still null, so assigned references are kept
	/// across repeated resets.
	/// </summary>
	public void reset()
	{
		if (unitsContainer == null)
			unitsContainer = transform.Find ("Ship Units Layout Group");
		if (abilitiesContainer == null)
			abilitiesContainer = transform.Find ("Abilities Layout Group");
		if (timeText == null) {
			Transform t = transform.Find ("Countdown/Remaining Time");
			if (t) {
				timeText = t.GetComponent<Text> ();
			}
		}
		if (energyText == null) {
			Transform t = transform.Find ("Energy Amount/Text");
			if (t) {
				energyText = t.GetComponent<Text> ();
			}
		}

		newBattle ();
	}

	/// <summary>
	/// Clears the shared statics so that no refresh, flash or stale button reference carries into
	/// the restarted game.
	/// </summary>
	public override void onRestartGame()
	{
		base.onRestartGame ();
		requestGuiRefresh = false;
		flashNewlyActivatedButtons = false;
		selectedButton = null;
	}
	
	void Update()
	{
		if (requestGuiRefresh)
		{
			updateStates();
		}
	}

	public void cheatAddActionPoints()
	{

	}
							 
	/// <summary>
	/// Does nothing for buildings with zero action points or when any needed reference is missing;
	/// otherwise it spawns a collector at the building and lets CollectResource fly the energy
	/// icon.
	/// </summary>
	public void showEnergyCollectingEffect(Building building)
	{
		if (building == null || energyCollector == null || energyIcon == null || spawnedEnergyCollectorHolder == null || building.m_actionPoints == 0)
			return;

		GameObject instance = GameObject.Instantiate(energyCollector);
		instance.transform.SetParent(spawnedEnergyCollectorHolder);
		instance.transform.position = building.transform.position;
		CollectResource cr = instance.GetComponent<CollectResource>();
		if (cr)
			cr.create(building.gameObject, energyIcon, eResourceType.None, 0, /*FlyToTarget:*/true, false);
	}

	/// <summary>
	/// Looks up a direct child by name, first among units and then among abilities. On a match it
	/// makes that button the selection, queues a GUI refresh and reports the button's container
	/// index to the playfield controller.
	/// </summary>
	public bool selectButtonByName(string buttonName)
	{
		Transform child = unitsContainer.Find(buttonName);
		if (child == null) {
			child = abilitiesContainer.Find (buttonName);
		}
		if (child == null)
			return false;
		BattleUnitButton button = child.GetComponent<BattleUnitButton>();
		if (button == null)
			return false;
		selectedButton = button;
		requestGuiRefresh = true;
		BasicSingleton<PlayfieldPlayerController>.instance.onTroopSelected (button.buttonIndexForBattleController, true);

		return true;
	}

	/// <summary>
	/// Looks at direct children only, active or not; the dummy padding objects have no Animator and
	/// are left out.
	/// </summary>
	public List<Animator> getActiveElementAnimators (Transform holder) {
		List<Animator> list = new List<Animator> ();
		for (int i = 0; i < holder.childCount; i++) {
			Transform go = holder.GetChild (i);
			if (go == null || go.gameObject == null)
				continue;
			Animator an = go.GetComponent<Animator> ();
			if (an != null) {
				list.Add (an);
			}
		}
		return list;
	}
}
