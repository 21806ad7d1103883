/*
 * Drives the popup shown over one galaxy map area, deciding from the area's unlock economy whether
 * it shows a radar requirement, a discover price or nothing. populate and showDiscoverButton
 * refresh the cached flags through calculateDependencies, place the popup, fill the cost texts and
 * pick a Mode. Every visual change then goes through setAnimatorTrigger, which fires the Animator
 * trigger named after that Mode. Clicks and hide requests go either to the GalaxyMapController
 * singleton or back to the current mode's trigger.
 */
using System.Collections;

public class GalaxyMapAreaPopup : ScreenGuiPopup {
	/// <summary>
	/// Each value's name is also used as an Animator trigger name by setAnimatorTriggerInternal, so
	/// the controller needs a trigger parameter spelled the same for every value.
	/// </summary>
	public enum Mode {
		NotEnoughRadar = 0,
		Unlockable,
		ButtonVisible,
		Unlocked,
		Show,
		Hide,
		Happy,
	}

	public UnityEngine.UI.Text m_discoverCostOnOverlay;
	public UnityEngine.UI.Text m_discoverCostOnButton;
	public UnityEngine.UI.Text m_discoverableWeakRadarText;
	public UnityEngine.Color m_enabledCostColor = UnityEngine.Color.white;
	public UnityEngine.Color m_disabledCostColor = UnityEngine.Color.red;
	public bool m_instantTransition = true;

	public UnityEngine.GameObject m_popupContainer;
	public UnityEngine.Transform m_transformToScaleWithCamera;
	public GalaxyMapArea m_area;

	[UnityEngine.SerializeField]
	private UnityEngine.Animator m_animator;
	/// <summary>
	/// Only populate changes this, to NotEnoughRadar, Unlockable or Unlocked; it is the state that
	/// hideDiscoverButton returns to.
	/// </summary>
	private Mode m_mode = Mode.Unlocked;
	public Mode mode {
		get { return m_mode; }
	}

	/// <summary>
	/// Cached by calculateDependencies; makeVisible reads them without refreshing, so they hold
	/// whatever the last populate or showDiscoverButton computed.
	/// </summary>
	private bool m_discoverable;
	private bool m_hasEnoughRadarLevel;
	private bool m_hasEnoughResourcesToBuy;

	[UnityEngine.SerializeField]
	private ResourcePopupController m_resourcePopupController;

	void Update(){
		if (m_transformToScaleWithCamera && BasicSingleton<GalaxymapCameraController>.isCreated()) {
			m_transformToScaleWithCamera.localScale = BasicSingleton<GalaxymapCameraController>.instance.m_areaScale;
		}
	}

	public void populate(bool setMode = true) {
		if (m_area == null) return;
		calculateDependencies();

		// Position stuff.
		if (m_resourcePopupController) {
			// With a resource popup controller, the popup only follows the area's icon position
			// when a discover price will be shown.
			if (m_discoverable && m_hasEnoughRadarLevel) {
				m_resourcePopupController.followNew3DTransform(BasicSingleton<GalaxyMapAreaEditor>.instance.getPopupIconPosition(m_area), BasicSingleton<GalaxymapCameraController>.instance.camera, true, false);
			}
		} else {
			transform.position = BasicSingleton<GalaxyMapAreaEditor>.instance.getPopupIconPosition(m_area);
		}

		// Set Text stuff.
		if (m_hasEnoughRadarLevel && m_discoverCostOnButton) {
			m_discoverCostOnButton.text = m_area.m_unlockEconomy.m_iridium.ToString();
			m_discoverCostOnButton.color = (m_hasEnoughResourcesToBuy ? m_enabledCostColor : m_disabledCostColor);
		}

		if (!setMode) return;

		// The three checks cover every combination of the two flags, so m_mode is always set here;
		// for example, discoverable without enough radar gives NotEnoughRadar.
		if (m_discoverable && !m_hasEnoughRadarLevel) {
			m_mode = Mode.NotEnoughRadar;
		} 
		if (m_discoverable && m_hasEnoughRadarLevel) {
			m_mode = Mode.Unlockable;
		}
		if (!m_discoverable) {
			m_mode = Mode.Unlocked;
		}

		if (m_mode == Mode.NotEnoughRadar && m_discoverableWeakRadarText) {
			m_discoverableWeakRadarText.text = m_area.m_unlockEconomy.m_radarLevel.ToString();
		}
		if (m_mode == Mode.Unlockable && m_discoverCostOnOverlay) {
			m_discoverCostOnOverlay.text = m_area.m_unlockEconomy.m_iridium.ToString();
			m_discoverCostOnOverlay.color = (m_hasEnoughResourcesToBuy ? m_enabledCostColor : m_disabledCostColor);
		}

		// Set Button Visibility.
		setAnimatorTrigger(m_mode);
	}

	public void showDiscoverButton() {
		calculateDependencies();

		// Flags are refreshed before this guard so it sees the area's current state.
		if (m_area == null || !m_discoverable || !gameObject.activeInHierarchy || !gameObject.activeSelf)
			return;

		if (m_hasEnoughRadarLevel) {
			StopAllCoroutines(); // Needed for showing button again, if hideDiscoverButton() was also called.
			if (m_resourcePopupController) {
				m_resourcePopupController.showPopup();
			} else {
				setAnimatorTrigger(Mode.ButtonVisible);
			}
		} else {
			if (m_area.m_unlockEconomy != null) {
				SystemMessages.showMessage("Map/Radar Level Needed", null, m_area.m_unlockEconomy.m_radarLevel);
			}
		}
	}
	public void hideUnlockablePrice() {
		setAnimatorTrigger(Mode.Unlocked);
	}
	public void makeVisible() {
		if (m_area == null || !m_discoverable || !gameObject.activeInHierarchy || !gameObject.activeSelf)
			return;
		if (m_hasEnoughRadarLevel) {
			setAnimatorTrigger(Mode.ButtonVisible);
		} else {
			if (m_area.m_unlockEconomy != null) {
				setAnimatorTrigger(Mode.NotEnoughRadar);
			}
		}
	}
	/// <summary>
	/// Re-fires the current mode's trigger, replacing the ButtonVisible state set by
	/// showDiscoverButton or makeVisible.
	/// </summary>
	public void hideDiscoverButton() {
		setAnimatorTrigger(m_mode);
	}

	public void keepDiscoverButtonVisible() {
		BasicSingleton<GalaxyMapController>.instance.areaPopupClicked(m_area);
	}

	public override void hideScreenGuiPopup() {
		// Does nothing while the application is quitting; otherwise static popups hide through the
		// base class and the others fall back to their mode.
		if(Singleton<GameController>.m_appQuit) return;

		if (BasicSingleton<GalaxyMapController>.isCreated()) {
			if (BasicSingleton<GalaxyMapController>.instance.isPopupStatic(this)) {
				base.hideScreenGuiPopup();
			} else {
				hideDiscoverButton();
			}
		}
	}

	private void setAnimatorTrigger(Mode mode) { 
		// StartCoroutine cannot run on an inactive object, so inactive popups ignore the request.
		if (!gameObject.activeInHierarchy || !gameObject.activeSelf)
			return;

		// Cancels any delayed trigger still waiting, so only the latest requested mode is applied.
		StopAllCoroutines();

		// Trigger the transition after the animator is initialized.
		if (m_animator != null && m_animator.isInitialized) {
			setAnimatorTriggerInternal(mode);
		} else {
			StartCoroutine(setAnimatorTriggerDelayed(mode));
		}
	}
	private IEnumerator setAnimatorTriggerDelayed(Mode mode) { 
		// Yields once, so the trigger is applied on a later frame.
		yield return m_animator != null && m_animator.isInitialized;
		setAnimatorTriggerInternal(mode); 
	}
	private void setAnimatorTriggerInternal(Mode mode) {
		m_animator.SetBool("Instant", m_instantTransition);
		string triggerName = mode.ToString();
		// Resetting every other trigger keeps an earlier, unconsumed trigger from firing after
		// this one.
		foreach (string modeName in System.Enum.GetNames(typeof(Mode))) {
			if (modeName == triggerName) {
				m_animator.SetTrigger(modeName);
			} else {
				m_animator.ResetTrigger(modeName);
			}
		}
	}

	public void onButtonClicked(UnityEngine.UI.Button source) {
		// Show, Hide and Happy take no action.
		switch (m_mode) {
			case Mode.NotEnoughRadar:
			case Mode.Unlockable: {
					BasicSingleton<GalaxyMapController>.instance.areaPopupClicked(m_area);
				} break;
			case Mode.ButtonVisible:
			case Mode.Unlocked: {
					BasicSingleton<GalaxyMapController>.instance.onAreaBuyButton();
				} break;
		}
	}

	private void calculateDependencies() {
		// Without an area or unlock economy the flags keep their previous values, which are false
		// until first computed.
		if (m_area == null || m_area.m_unlockEconomy == null) return;

		m_discoverable = m_area.shouldShowAreaPopup();
		m_hasEnoughRadarLevel = m_area.m_unlockEconomy.isFulfilled(0);
		m_hasEnoughResourcesToBuy = m_area.m_unlockEconomy.isFulfilled(1);
	}
}
