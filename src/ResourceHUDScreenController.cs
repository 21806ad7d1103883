/*
 * Drives the resource bar HUD. It finds each resource's widgets under its own hierarchy by object
 * name, then animates the displayed amounts toward the player's profile values minus any amounts
 * still held back as delayed. Callers request a redraw through setRefresh, and Update then runs
 * refreshHUD each visible frame, lerping every descriptor and keeping the refresh flag set until
 * the displayed values settle. Delayed amounts keep part of a gain off the display until
 * decreaseDelayedAmount reports it arrived, which also fires a flash trigger.
 */
using UnityEngine;
using System.Collections.Generic;

public class ResourceHUDScreenController : CWScreen, IOnCWScreenEnable
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy only while it still points at this object, so a newer
	/// controller's registration survives.
	/// </summary>
	public static ResourceHUDScreenController		instance = null;
	private Dictionary<eResourceType, ResourceHUDDescriptor> m_descriptors = new Dictionary<eResourceType, ResourceHUDDescriptor>();
	private bool _refresh;
	private bool _instant;
	public float _lerpFactor = 2f;

	//**********************************************//
	//               MAIN IMPLEMENTATION
	//**********************************************//

	void Awake()
	{
		// These four are the only keys, so the delayed-amount methods return early for any other
		// resource type.
		m_descriptors[eResourceType.Iridium] = new ResourceHUDDescriptor();
		m_descriptors[eResourceType.Uranium] = new ResourceHUDDescriptor();
		m_descriptors[eResourceType.Carbon] = new ResourceHUDDescriptor();
		m_descriptors[eResourceType.Quanta] = new ResourceHUDDescriptor();

		instance = this;
		// Passing true includes inactive children, so bars hidden by setVisible are still found
		// and wired.
		Transform[] children = GetComponentsInChildren<Transform>(true);
		
		ResourceHUDDescriptor workingDesc = null;

		foreach (Transform t in children)
		{	
			// Reset on each pass so an unmatched child hits the continue below instead of rewiring
			// the previous descriptor.
			workingDesc = null;

			if (t.name == "Iridium Bar")
			{
				workingDesc = m_descriptors[eResourceType.Iridium];
			}
			if (t.name == "Uranium Bar")
			{
				workingDesc = m_descriptors[eResourceType.Uranium];
			}
			if (t.name == "Carbon Bar")
			{
				workingDesc = m_descriptors[eResourceType.Carbon];
			}
			if (t.name == "Quanta Amount")
			{
				workingDesc = m_descriptors[eResourceType.Quanta];
			}

			if (workingDesc == null) continue;

			
			// A widget that isn't found stays null, and updateGraphics skips it.
			workingDesc.m_text = t.GetComponentInChildren<UnityEngine.UI.Text>();
			workingDesc.m_circle = t.GetComponentInChildren<ResourceCircle>();
			workingDesc.m_slider = t.GetComponentInChildren<UnityEngine.UI.Slider>();
			workingDesc.m_flashAnimator = t.GetComponentInChildren<Animator>();
				
			// The grandparent is what setVisible toggles; without two ancestors the holder stays
			// null and setVisible does nothing.
			if (t.parent && t.parent.parent && t.parent.parent.gameObject) {
				workingDesc.m_holderToShowHide = t.parent.parent.gameObject;
			}
			
			if (workingDesc.m_slider) {
				workingDesc.m_slider.minValue = 0f;
			}
		}
	}

	void Start()
	{
		onRestartGame();
	}

	void OnDestroy()
	{
		if (instance == this) {
			instance = null;
		}
	}

	/// <summary>
	/// Drops all pending delayed amounts and counts, then requests an instant refresh so the bars
	/// jump to the profile values instead of animating from the previous game's state.
	/// </summary>
	public override void onRestartGame()
	{
		base.onRestartGame();

		m_descriptors[eResourceType.Iridium].clearDelayedAmount();
		m_descriptors[eResourceType.Carbon].clearDelayedAmount();
		m_descriptors[eResourceType.Uranium].clearDelayedAmount();
		m_descriptors[eResourceType.Quanta].clearDelayedAmount();

		setRefresh(true);
	}

	void Update()
	{
		// While hidden, a pending refresh waits, because _refresh stays set until a visible frame
		// runs it.
		if (!m_visible)
			return;

		if (_refresh) {
			refreshHUD();
		}
	}

	//----------- Interface to IOnCWScreenEnable -----------
	void OnEnable() {
		OnCWScreenEnable();
	}

	/// <summary>
	/// Requests an instant snap and draws it at once, so the bars are correct on the first enabled
	/// frame.
	/// </summary>
	public void OnCWScreenEnable()
	{
		setRefresh(true);
		
		refreshHUD();
	}
	//----------- END Interface to IOnCWScreenEnable -----------

	public void setRefresh(bool instant = false, bool notifyListeners = true)
	{
		// The flags only mark work for the next refreshHUD. Visibility of the three
		// storage-limited bars is applied now, and any bar whose max storage is 0 is hidden;
		// Quanta is never hidden here.
		_refresh = true;
		_instant = instant;

		m_descriptors[eResourceType.Carbon].setVisible( PrefabSingleton<CWPlayer>.instance.m_carbonMaxStorage > 0 );
		m_descriptors[eResourceType.Iridium].setVisible( PrefabSingleton<CWPlayer>.instance.m_iridiumMaxStorage > 0);
		m_descriptors[eResourceType.Uranium].setVisible( PrefabSingleton<CWPlayer>.instance.m_uraniumMaxStorage > 0);

		// Calls inside this class pass false. The event is raised only when the economy controller
		// exists and the app isn't quitting.
		if (notifyListeners && !EconomyController.m_appQuit && EconomyController.isCreated() && EconomyController.instance.OnEconomyChanged != null)
			EconomyController.instance.OnEconomyChanged();	
	}

	private void refreshHUD()
	{
		// Returns without clearing _refresh, so the refresh is retried on the next visible frame.
		if (CWPlayer.m_appQuit || !CWPlayer.isCreated() || PrefabSingleton<CWPlayer>.instance.m_playerProfile == null) {
			return;
		}

		// Cleared first; the lerp branch sets it again while any value is unsettled, which keeps
		// Update animating on later frames.
		_refresh = false;

		CWPlayer instance = PrefabSingleton<CWPlayer>.instance;
		PlayerProfileData pData = instance.m_playerProfile;
		
		m_descriptors[eResourceType.Iridium].m_realAmount = pData.iridium;
		m_descriptors[eResourceType.Uranium].m_realAmount = pData.uranium;
		m_descriptors[eResourceType.Carbon].m_realAmount = pData.carbon;
		m_descriptors[eResourceType.Quanta].m_realAmount = pData.quanta;

		m_descriptors[eResourceType.Iridium].m_realMaxStorage = instance.m_iridiumMaxStorage;
		m_descriptors[eResourceType.Uranium].m_realMaxStorage = instance.m_uraniumMaxStorage;
		m_descriptors[eResourceType.Carbon].m_realMaxStorage = instance.m_carbonMaxStorage;

		// Instant mode snaps every descriptor to its target and is used up here, so the next
		// refresh animates again.
		if (_instant) {
			foreach (KeyValuePair<eResourceType, ResourceHUDDescriptor> kv in m_descriptors)
				kv.Value.setInstant();

			_instant = false;
		} else {
			// Tested before this frame's lerp, so one more frame runs after the values converge.
			// Quanta passes false because it has no max storage and its m_realMaxStorage stays 0.
			if (m_descriptors[eResourceType.Iridium].needsRefresh(true) || m_descriptors[eResourceType.Uranium].needsRefresh(true) || m_descriptors[eResourceType.Carbon].needsRefresh(true) || m_descriptors[eResourceType.Quanta].needsRefresh(false)) {
				_refresh = true;
			}

			foreach (KeyValuePair<eResourceType, ResourceHUDDescriptor> kv in m_descriptors)
				kv.Value.doLerp(_lerpFactor);
		}

		foreach (KeyValuePair<eResourceType, ResourceHUDDescriptor> kv in m_descriptors)
			kv.Value.updateGraphics();
    }

	/// <summary>
	/// Adds half of the chosen resource's max storage, rounded: a max of 1000 adds 500. Type 0 is
	/// iridium, 1 is carbon and 2 is uranium; any other value leaves every amount at its default.
	/// </summary>
	public void addCheatResource(int type)
	{
		TransactionParams parm = new TransactionParams();

		switch (type) {
		case 0:
			parm.iridiumAmount = Mathf.RoundToInt(PrefabSingleton<CWPlayer>.instance.m_iridiumMaxStorage * .5f);
			break;
		case 1:
			parm.carbonAmount = Mathf.RoundToInt(PrefabSingleton<CWPlayer>.instance.m_carbonMaxStorage * .5f);
			break;
		case 2:
			parm.uraniumAmount = Mathf.RoundToInt(PrefabSingleton<CWPlayer>.instance.m_uraniumMaxStorage * .5f);
			break;
		}

		PrefabSingleton<CWPlayer>.instance.AddResource(parm, CWPlayer.Resource_Origination.Unknown);
		setRefresh(false, false);
	}

	public void openQuantaStoreOnDemand() {
		QuantaStoreScreen.setScreenNameToReShow(null);
		GUIController.instance.showScreen(ScreenType.quantaStore);
	}

	public void increaseDelayedAmount(eResourceType resourceType, float amountToDelay)
	{
		// XP goes to PlayerPanel; it has no descriptor here, so the ContainsKey check below
		// returns for it.
		if (resourceType == eResourceType.XP) {
			PlayerPanel.increaseDelayedAmount(amountToDelay);
		}

		if (!m_descriptors.ContainsKey(resourceType)) {return;}

		m_descriptors[resourceType].increaseDelayedAmount(amountToDelay);
		setRefresh (false, false);
	}

	public void increaseDelayedCount(eResourceType resourceType)
	{
		if (resourceType == eResourceType.XP) {
			PlayerPanel.increaseDelayedCount();
		}
		
		if (!m_descriptors.ContainsKey(resourceType)) {return;}

		// No setRefresh here, since the count alone doesn't change the displayed target.
		m_descriptors[resourceType].increaseDelayedCount();
	}

	public void increaseDelayedCount(eResourceType resourceType, int amount)
	{
		// This overload's XP path calls PlayerPanel's parameterless increaseDelayedCount.
		if (resourceType == eResourceType.XP) {
			PlayerPanel.increaseDelayedCount();
		}
		
		if (!m_descriptors.ContainsKey(resourceType)) {return;}
		
		m_descriptors[resourceType].increaseDelayedCount(amount);
	}

	public void decreaseDelayedAmount(eResourceType resourceType, float amountArrived)
	{
		if (resourceType == eResourceType.XP) {
			PlayerPanel.decreaseDelayedAmount(amountArrived);
		}

		if (!m_descriptors.ContainsKey(resourceType)) {return;}
		
		m_descriptors[resourceType].decreaseDelayedAmount(amountArrived);
		setRefresh (false, false);
	}

	public void clearDelayedAmount(eResourceType resourceType)
	{
		if (!m_descriptors.ContainsKey(resourceType)) {return;}
		
		m_descriptors[resourceType].clearDelayedAmount();
		setRefresh (false, false);
	}

	public void onSkipTutorialButton()
	{
		GUIController.instance.showScreen(ScreenType.skipTutorialDialog);
	}

	private class ResourceHUDDescriptor{

		public GameObject 			m_holderToShowHide;
		protected int m_delayedCount;
		protected float 			m_delayedAmount;
		protected float 			m_currentAmount;
		public UnityEngine.UI.Text 			m_text;
		public UnityEngine.UI.Slider 		m_slider;
		protected float				m_circleSpeed;
		public ResourceCircle 		m_circle;
		public int 					m_realAmount;
		public int 					m_realMaxStorage;
		/// <summary>
		/// The slider uses this large starting range until an instant refresh or the lerp replaces
		/// it with m_realMaxStorage.
		/// </summary>
		protected float 			m_currentMaxAmount = 100000000f;
		public Animator 			m_flashAnimator;
		
		// Properties
		protected float m_targetAmount {
			get{
				// The delayed amount is held back from display: with a real amount of 500 and 120
				// delayed, the target is 380 until the 120 is reported arrived.
				return m_realAmount - m_delayedAmount;
			}
		}
		
		// With this method the whole graphic entity will be visible or not. This produce to
		// hide or show the text the slider and the circle.
		public void setVisible(bool condition){
			if (m_holderToShowHide) {
				m_holderToShowHide.SetActive(condition);
			}
		}

		public bool needsRefresh(bool checkRealMaxStorage){
			// Compares the rounded displayed amount, so the lerp's ever-shrinking approach counts
			// as done once the rounded value matches.
			return Mathf.RoundToInt(m_currentAmount) != m_targetAmount || (checkRealMaxStorage && !(Mathf.RoundToInt(m_currentMaxAmount) == m_realMaxStorage) );
		}
		
		public void setInstant(){
			m_currentAmount = m_realAmount - m_delayedAmount;
			m_currentMaxAmount = m_realMaxStorage;
		}
		
		public void doLerp(float lerpFactor){
			// The Lerp fraction is lerpFactor times deltaTime, clamped to 1. With a factor of 2 at
			// 60 fps it is about 0.033, closing roughly 3.3% of the gap each frame; max storage
			// moves four times as fast.
			m_currentAmount = Mathf.Lerp (m_currentAmount, m_targetAmount, lerpFactor * GameController.deltaTime);
			// The spin speed is proportional to the remaining gap, so it slows as the amount
			// settles, reaches 0 at the target, and is negative while decreasing.
			m_circleSpeed = (m_targetAmount - m_currentAmount) * lerpFactor;
			m_currentMaxAmount = Mathf.Lerp (m_currentMaxAmount, m_realMaxStorage, lerpFactor * GameController.deltaTime * 4f);
		}
		
		public void updateGraphics(){
			if (m_text) {
				m_text.text = Mathf.RoundToInt (m_currentAmount).ToString ();	
			}
			if (m_slider) {
				// maxValue is set before value so the Slider doesn't clamp the new value against
				// the old maximum.
				m_slider.maxValue = m_currentMaxAmount;
				m_slider.value = m_currentAmount;
			}
			if (m_circle) {
				m_circle.rotate (m_circleSpeed);
			}
		}

		public void decreaseDelayedAmount(float amountArrived)
		{
			// Clamped at 0 so arrivals larger than what was delayed can't push the target above
			// the real amount.
			m_delayedAmount = Mathf.Max(0, m_delayedAmount - amountArrived);

			if (m_flashAnimator && amountArrived > 0f) {
				m_flashAnimator.SetTrigger("Flash");
			}

			// Each arrival uses one count. When the last count is used, leftover delay is dropped;
			// if the amount runs out first, the remaining counts are discarded. With count 2 and
			// 100 delayed, an arrival of 60 leaves 40 and count 1, and then 40 leaves 0 and count
			// 0.
			m_delayedCount = Mathf.Max(0, m_delayedCount -= 1);
			if (m_delayedCount == 0) {
				m_delayedAmount = 0;
			} else if (m_delayedAmount == 0 && m_delayedCount != 0) {
				m_delayedCount = 0;
			}
		}
		
		public void increaseDelayedAmount(float amountToDelay)
		{
			m_delayedAmount = m_delayedAmount + amountToDelay;
		}
		
		public void increaseDelayedCount()
		{
			m_delayedCount = m_delayedCount + 1;
		}

		public void increaseDelayedCount(int amount)
		{
			m_delayedCount += amount;
		}

		/// <summary>
		/// After this the next refresh targets the full real amount.
		/// </summary>
		public void clearDelayedAmount()
		{
			m_delayedAmount = 0;
			m_delayedCount = 0;
		}
	}
}
