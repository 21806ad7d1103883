/*
 * Drives a UI screen's show, hide and foreground/background cycle through Animator triggers.
 * show() activates the screen, applies tutorial visibilities and sets PrepareShow, then a
 * coroutine sets Show at the end of the frame. hide() sets Hide and defers deactivation, or
 * deactivates at once when no Hide animation can play. reallyHide then runs any queued hide
 * callbacks. Deactivation either kills the screen under the memory policy or keeps the GameObject
 * alive with its canvas moved to camera mode and its animators culled. A list of callable
 * animators keeps fixed entries at both ends, with dynamic entries inserted between them and
 * driven by index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class CWScreen : MonoBehaviour
{
	/// <summary>
	/// Shared by all screens and clamped to 0..3 in getActiveMemoryFreePolicy, where it indexes
	/// each screen's own policy list.
	/// </summary>
	public static int m_memoryProfile;

	private const int NUM_QUALITY_LEVELS = 3;

	/// <summary>
	/// Within this class only KillOnEveryClose changes behaviour; every other value keeps the
	/// screen alive on close.
	/// </summary>
	public enum MemoryFreePolicy
	{
		NeverKill,
		KillOnBattle,
		KillOnBattleSecondLine,
		KillOnEveryClose
	}

	/// <summary>
	/// Applies only while StoryController.m_guiMode lies in the inclusive range [min, max]; for
	/// example, with 2..5 a mode of 5 applies and 6 does nothing. Outside the range nothing is
	/// reverted.
	/// </summary>
	[Serializable]
	public class TutorialShowHideElements
	{
		public int m_minimumStoryId;

		public int m_maximumStoryId;

		public GameObject[] m_gameObjectsToShow;

		public GameObject[] m_gameObjectsToHide;

		public void applyVisibilities()
		{
			if (Singleton<StoryController>.instance.m_guiMode < m_minimumStoryId || Singleton<StoryController>.instance.m_guiMode > m_maximumStoryId)
			{
				return;
			}
			GameObject[] gameObjectsToShow = m_gameObjectsToShow;
			foreach (GameObject gameObject in gameObjectsToShow)
			{
				// The Unity bool conversion skips null and destroyed entries.
				if ((bool)gameObject)
				{
					gameObject.SetActive(true);
				}
			}
			GameObject[] gameObjectsToHide = m_gameObjectsToHide;
			foreach (GameObject gameObject2 in gameObjectsToHide)
			{
				if ((bool)gameObject2)
				{
					gameObject2.SetActive(false);
				}
			}
		}
	}

	[Header("CWScreen")]
	public ScreenType m_sceenType;

	public Animator m_screenAnimator;

	public TutorialShowHideElements[] m_tutorialVisibilities;

	/// <summary>
	/// Ordered: the first m_staticAnimatorsFromBegin and last m_staticAnimatorsFromEnd entries are
	/// fixed, and dynamic animators live between them.
	/// </summary>
	public Animator[] m_callableAnimators;

	public uint m_staticAnimatorsFromBegin;

	public uint m_staticAnimatorsFromEnd;

	public bool m_isFloatingModalDialog;

	[SerializeField]
	private List<MemoryFreePolicy> m_memoryFreePolicyForQuality;

	[SerializeField]
	private List<ScrollRect> m_scrollRectsToDisableWhenPopupIsActive;

	private bool m_inBackground;

	[HideInInspector]
	public bool m_handlesExitButton;

	[Header("CWScreen ends")]
	protected bool m_visible;

	/// <summary>
	/// Cursor for the *NextAnimator events; show, hide and both finish handlers reset it to 0.
	/// </summary>
	private int m_nextAnimator;

	/// <summary>
	/// Multicast, so callbacks accumulate until reallyHide invokes them once and clears them.
	/// </summary>
	private Action m_hideCallback;

	/// <summary>
	/// True from show() until the deferred Show trigger is handled; hide() clears it so that
	/// reallyShow skips the Show trigger.
	/// </summary>
	private bool m_isShowCoroutineRunning;

	/// <summary>
	/// Each trigger set below is paired with a clear set: the first names triggers to set, the
	/// second names triggers to reset.
	/// </summary>
	private static readonly string[] m_straOnlyShow = new string[1] { "Show" };

	private static readonly string[] m_straClearWhenShow = new string[3] { "Hide", "ToForeground", "ToBackground" };

	private static readonly string[] m_straOnlyHide = new string[1] { "Hide" };

	private static readonly string[] m_straClearWhenHide = new string[4] { "Show", "PrepareShow", "ToForeground", "ToBackground" };

	private static readonly string[] m_straOnlyPrepareShow = new string[1] { "PrepareShow" };

	private static readonly string[] m_straOnlyForeground = new string[1] { "ToForeground" };

	private static readonly string[] m_straOnlyBackground = new string[1] { "ToBackground" };

	private static readonly string[] m_straEmpty = new string[0];

	public List<GameObject> m_debugUIElements = new List<GameObject>();

	/// <summary>
	/// On an already visible screen this only brings it out of the background.
	/// </summary>
	public void show()
	{
		if (m_visible)
		{
			if (m_inBackground)
			{
				toForeground();
			}
			return;
		}
		m_visible = true;
		m_inBackground = false;
		m_nextAnimator = 0;
		if (m_tutorialVisibilities.Length != 0 && Singleton<StoryController>.instance.isInTutorialMode())
		{
			Singleton<StoryController>.instance.onTutorialChanged += checkTutorialPhase;
		}
		checkTutorialPhase();
		CWScreenSetActive(true);
		// When the call reports false, no prepare animation will run, so the button state is
		// rechecked on the next update.
		if (!CWUtil.setResetAnimationTriggersIfExist(m_screenAnimator, m_straOnlyPrepareShow, m_straClearWhenShow))
		{
			Singleton<StoryController>.instance.m_checkButtonsOnNextUpdate = true;
		}
		Animator[] callableAnimators = m_callableAnimators;
		foreach (Animator anim in callableAnimators)
		{
			CWUtil.setResetAnimationTriggersIfExist(anim, m_straOnlyPrepareShow, m_straEmpty);
		}
		if (m_isFloatingModalDialog)
		{
			GUIController.instance.pushToStack(this);
		}
		StopCoroutine(reallyShow());
		// The flag, not the StopCoroutine call, lets a hide() before the end of the frame cancel
		// the pending Show trigger.
		m_isShowCoroutineRunning = true;
		StartCoroutine(reallyShow());
	}

	/// <summary>
	/// Waiting until the end of the frame lets PrepareShow take effect before Show is set.
	/// </summary>
	private IEnumerator<WaitForEndOfFrame> reallyShow()
	{
		Singleton<StoryController>.instance.m_checkButtonsOnNextUpdate = true;
		yield return new WaitForEndOfFrame();
		if (m_isShowCoroutineRunning && !CWUtil.setResetAnimationTriggersIfExist(m_screenAnimator, m_straOnlyShow, m_straClearWhenShow))
		{
			Singleton<StoryController>.instance.m_checkButtonsOnNextUpdate = true;
		}
		m_isShowCoroutineRunning = false;
	}

	/// <summary>
	/// If the screen is not visible, hide() returns early and the callback stays queued until a
	/// later reallyHide.
	/// </summary>
	public void hideWithCallback(Action newCallback)
	{
		m_hideCallback += newCallback;
		hide();
	}

	public virtual void hide()
	{
		if (!m_visible)
		{
			return;
		}
		StopCoroutine(reallyShow());
		// When this returns true, hide stops here and the screen stays marked visible.
		if (GUIController.instance.clearStackShowOrHide(m_sceenType, false))
		{
			return;
		}
		m_visible = false;
		m_inBackground = false;
		m_nextAnimator = 0;
		if (m_tutorialVisibilities.Length != 0 && Singleton<StoryController>.instance.isInTutorialMode())
		{
			Singleton<StoryController>.instance.onTutorialChanged -= checkTutorialPhase;
		}
		// Deactivates immediately if Show has not fired yet or the animator reports no Hide
		// trigger; otherwise deactivation waits for hideAnimationFinished.
		if (m_isShowCoroutineRunning || !CWUtil.setResetAnimationTriggersIfExist(m_screenAnimator, m_straOnlyHide, m_straClearWhenHide))
		{
			reallyHide();
		}
		StopCoroutine(reallyShow());
		m_isShowCoroutineRunning = false;
	}

	public bool isVisible()
	{
		return m_visible;
	}

	public bool isInBackground()
	{
		return m_inBackground;
	}

	private void checkTutorialPhase()
	{
		TutorialShowHideElements[] tutorialVisibilities = m_tutorialVisibilities;
		foreach (TutorialShowHideElements tutorial in tutorialVisibilities)
		{
			tutorial.applyVisibilities();
		}
	}

	private void showAnimationFinished()
	{
		m_inBackground = false;
		m_nextAnimator = 0;
		Singleton<StoryController>.instance.m_checkButtonsOnNextUpdate = true;
	}

	private void hideAnimationFinished()
	{
		reallyHide();
		m_nextAnimator = 0;
	}

	private void reallyHide()
	{
		CWScreenSetActive(false);
		Singleton<StoryController>.instance.m_checkButtonsOnNextUpdate = true;
		if (m_hideCallback != null)
		{
			m_hideCallback();
		}
		m_hideCallback = null;
	}

	/// <summary>
	/// Activating revives a still-active, non-overlay, non-evaluate screen in place; any other case
	/// simply activates the GameObject. Deactivating kills, parks or disables the screen, depending
	/// on policy and type.
	/// </summary>
	private void CWScreenSetActive(bool visible)
	{
		bool isEvaluateMessage = m_sceenType == ScreenType.evaluate;
		Canvas component = GetComponent<Canvas>();
		if (visible)
		{
			if (base.gameObject.activeSelf && component.renderMode != RenderMode.ScreenSpaceOverlay && !isEvaluateMessage)
			{
				IEnumerable<Animator> source = base.transform.GetComponentsInChildren<Animator>(true).Where((Animator x) => x.enabled);
				foreach (Animator item in source)
				{
					RuntimeAnimatorController runtimeAnimatorController = item.runtimeAnimatorController;
					// Reassigning the controller makes the animator rebind and restart from its
					// default state.
					item.runtimeAnimatorController = null;
					item.runtimeAnimatorController = runtimeAnimatorController;
					item.cullingMode = AnimatorCullingMode.AlwaysAnimate;
				}
				IOnCWScreenEnable[] componentsInChildren = GetComponentsInChildren<IOnCWScreenEnable>(true);
				foreach (IOnCWScreenEnable iOnCWScreenEnable in componentsInChildren)
				{
					if (iOnCWScreenEnable != null)
					{
						// Equals(null) catches destroyed Unity objects that a plain null check
						// through the interface reference misses.
						if (!iOnCWScreenEnable.Equals(null))
						{
							iOnCWScreenEnable.OnCWScreenEnable();
						}
					}
				}
				if ((bool)component)
				{
					// sortingOrder is put back after the render mode switch, so the switch leaves
					// it unchanged.
					int sortingOrder = component.sortingOrder;
					component.sortingOrder = 95;
					if (component.worldCamera == null)
					{
						component.worldCamera = GUIController.instance.m_nonRenderingCamera;
					}
					component.renderMode = RenderMode.ScreenSpaceOverlay;
					component.sortingOrder = sortingOrder;
				}
			}
			else
			{
				base.gameObject.SetActive(true);
			}
			return;
		}
		// A screen that is only in the background is never killed. Asset unloading and GC run 0.1
		// s later, after the kill.
		if (getActiveMemoryFreePolicy() == MemoryFreePolicy.KillOnEveryClose && !isInBackground())
		{
			GUIController.instance.killScreen(m_sceenType);
			Singleton<Scheduler>.instance.DelayAction(delegate
			{
				Resources.UnloadUnusedAssets();
				GC.Collect();
				GC.WaitForPendingFinalizers();
			}, 0.1f);
		}
		else if (!isEvaluateMessage)
		{
			// The screen stays active but is parked: animators are fully culled, listeners are
			// notified and the canvas moves to camera mode.
			IEnumerable<Animator> source2 = base.transform.GetComponentsInChildren<Animator>(true).Where((Animator x) => x.enabled);
			foreach (Animator item2 in source2)
			{
				item2.cullingMode = AnimatorCullingMode.CullCompletely;
			}
			IOnCWScreenDisable[] componentsInChildren2 = GetComponentsInChildren<IOnCWScreenDisable>(true);
			foreach (IOnCWScreenDisable iOnCWScreenDisable in componentsInChildren2)
			{
				if (iOnCWScreenDisable != null)
				{
					if (!iOnCWScreenDisable.Equals(null))
					{
						iOnCWScreenDisable.OnCWScreenDisable();
					}
				}
			}
			if ((bool)component)
			{
				if (component.worldCamera == null)
				{
					component.worldCamera = GUIController.instance.m_nonRenderingCamera;
				}
				component.renderMode = RenderMode.ScreenSpaceCamera;
			}
		}
		else
		{
			// Evaluate screens are truly deactivated instead of parked.
			base.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// The index is clamped to 0..3, and a list too short for it yields NeverKill; for example,
	/// profile 5 becomes index 3, and a 3-entry list then returns NeverKill. A negative profile
	/// becomes index 0.
	/// </summary>
	public MemoryFreePolicy getActiveMemoryFreePolicy()
	{
		int index = Mathf.Clamp(m_memoryProfile, 0, 3);
		if (index >= m_memoryFreePolicyForQuality.Count)
		{
			return MemoryFreePolicy.NeverKill;
		}
		return m_memoryFreePolicyForQuality[index];
	}

	public void animEventShowAnimator(int index)
	{
		// Out-of-range indices are ignored silently.
		if (index < 0 || index >= m_callableAnimators.Length)
		{
			return;
		}
		CWUtil.setResetAnimationTriggersIfExist(m_callableAnimators[index], m_straOnlyShow, m_straClearWhenShow);
	}

	public void animEventHideAnimator(int index)
	{
		if (index < 0 || index >= m_callableAnimators.Length)
		{
			return;
		}
		CWUtil.setResetAnimationTriggersIfExist(m_callableAnimators[index], m_straOnlyHide, m_straClearWhenHide);
	}

	public void animEventShowNextAnimator()
	{
		// Post-increment uses the current cursor, then advances it even when the index was out of
		// range.
		animEventShowAnimator(m_nextAnimator++);
	}

	public void animEventHideNextAnimator()
	{
		animEventHideAnimator(m_nextAnimator++);
	}

	public void animEventHideAllAnimators()
	{
		Animator[] callableAnimators = m_callableAnimators;
		foreach (Animator anim in callableAnimators)
		{
			CWUtil.setResetAnimationTriggersIfExist(anim, m_straOnlyHide, m_straClearWhenHide);
		}
	}

	public void showAllPreparedAnimatorsAtOnce()
	{
		// Selects animators whose current layer-0 clip name contains "repare" and fires Show on
		// them while clearing PrepareShow.
		IEnumerable<Animator> source = from x in m_callableAnimators
			where x != null && x.layerCount > 0 && x.GetCurrentAnimatorClipInfo(0).Any((AnimatorClipInfo y) => y.clip.name.Contains("repare"))
			select x;
		foreach (Animator item in source)
		{
			if (!(item == null))
			{
				CWUtil.setResetAnimationTriggersIfExist(item, m_straOnlyShow, m_straOnlyPrepareShow);
			}
		}
	}

	public void toForeground()
	{
		if (m_visible && m_inBackground)
		{
			// The canvas is reactivated before the trigger swap so that the foreground animation
			// is visible.
			CWScreenSetActive(true);
			CWUtil.setResetAnimationTriggersIfExist(m_screenAnimator, m_straOnlyForeground, m_straOnlyBackground);
			m_inBackground = false;
		}
	}

	public void toBackground()
	{
		if (m_visible && !m_inBackground)
		{
			// Only the triggers change; the canvas stays active while in the background.
			CWUtil.setResetAnimationTriggersIfExist(m_screenAnimator, m_straOnlyBackground, m_straOnlyForeground);
			m_inBackground = true;
		}
	}

	/// <summary>
	/// Removes every entry between the fixed ends; for example, 7 animators with 2 fixed at the
	/// start and 1 at the end removes 4 from index 2, leaving 3. Nothing changes when no dynamic
	/// entries exist.
	/// </summary>
	public void clearDynamicAnimatorsList()
	{
		List<Animator> list = m_callableAnimators.ToList();
		int num = (int)m_staticAnimatorsFromBegin;
		int count = list.Count;
		int num2 = (int)m_staticAnimatorsFromEnd;
		int num3 = count - num2 - num;
		if (num3 > 0)
		{
			list.RemoveRange(num, num3);
			m_callableAnimators = list.ToArray();
		}
	}

	/// <summary>
	/// Inserts just before the fixed trailing entries; for example, with 5 entries and 2 fixed at
	/// the end it inserts at index 3. A null animator, or a trailing count larger than the list,
	/// adds nothing.
	/// </summary>
	public void addDynamicAnimator(Animator animatorToAdd)
	{
		if (!(animatorToAdd == null))
		{
			List<Animator> list = m_callableAnimators.ToList();
			int num = list.Count - (int)m_staticAnimatorsFromEnd;
			if (num >= 0)
			{
				list.Insert(num, animatorToAdd);
				m_callableAnimators = list.ToArray();
			}
		}
	}

	/// <summary>
	/// Same insertion point as addDynamicAnimator; PrepareShow is optionally set on the newly added
	/// animators only.
	/// </summary>
	public void addDynamicAnimators(List<Animator> animatorsToAdd, bool setPrepareShowTrigger)
	{
		if (animatorsToAdd == null || animatorsToAdd.Count == 0)
		{
			return;
		}
		List<Animator> list = m_callableAnimators.ToList();
		int num = m_callableAnimators.Length - (int)m_staticAnimatorsFromEnd;
		if (num >= 0)
		{
			list.InsertRange(num, animatorsToAdd);
			m_callableAnimators = list.ToArray();
			if (setPrepareShowTrigger)
			{
				foreach (Animator item in animatorsToAdd)
				{
					CWUtil.setResetAnimationTriggersIfExist(item, m_straOnlyPrepareShow, m_straEmpty);
				}
			}
		}
	}

	public virtual void onRestartGame()
	{
	}

	/// <summary>
	/// Scans direct children only and tests activeSelf rather than activeInHierarchy. It stops
	/// after collecting 10 animators, and a null holder yields an empty list.
	/// </summary>
	public static List<Animator> getActiveElementAnimators(Transform holder, bool onlyActiveInHierarchy)
	{
		List<Animator> list = new List<Animator>();
		if (holder == null)
		{
			return list;
		}
		for (int i = 0; i < holder.childCount; i++)
		{
			Transform child = holder.GetChild(i);
			if (!(child == null) && !(child.gameObject == null) && (!onlyActiveInHierarchy || child.gameObject.activeSelf))
			{
				Animator component = child.GetComponent<Animator>();
				if (component != null)
				{
					list.Add(component);
				}
				if (list.Count > 9)
				{
					break;
				}
			}
		}
		return list;
	}

	public virtual void onCleanUp()
	{
	}

	public virtual void onSpawn()
	{
	}

	/// <summary>
	/// Opening a popup disables each listed ScrollRect, and closing it re-enables them.
	/// </summary>
	public void enableDisableScrollRects(bool opened)
	{
		foreach (ScrollRect scrollRectsToDisableWhenPopupIsActive in m_scrollRectsToDisableWhenPopupIsActive)
		{
			scrollRectsToDisableWhenPopupIsActive.enabled = !opened;
		}
	}
}
