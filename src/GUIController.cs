using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The screen manager of the UI scene. Screens are found among its children or loaded on first use
/// from the view "screens/&lt;ScreenType&gt;" and parented under it, hidden until shown. Floating
/// modal dialogs form a stack: the dialog on top is in the foreground, the ones below it wait in the
/// background, and the back button closes the top one.
/// </summary>
public class GUIController : MonoBehaviour
{
	public static GUIController instance = null;

	/// <summary>
	/// Camera given to hidden screen canvases, which are switched to camera mode instead of being
	/// deactivated.
	/// </summary>
	public Camera m_nonRenderingCamera;

	/// <summary>
	/// Folder of the screen views inside the resources; the view name is the ScreenType name.
	/// </summary>
	public string m_screenViewFolder = "screens/";

	/// <summary>
	/// Screens hideAllScreens leaves alone: overlays that live above the scene changes.
	/// </summary>
	public List<ScreenType> m_keepOnHideAll = new List<ScreenType> { ScreenType.systemMessages, ScreenType.chat, ScreenType.story, ScreenType.networkError };

	/// <summary>
	/// Screens that are up from the start and stay, like the system messages.
	/// </summary>
	public List<ScreenType> m_screensShownOnStart = new List<ScreenType>();

	// Android's back button arrives as the Escape key.
	private const KeyCode c_backKey = (KeyCode)27;

	private Dictionary<ScreenType, CWScreen> m_screens = new Dictionary<ScreenType, CWScreen>();

	private List<CWScreen> m_stack = new List<CWScreen>();

	/// <summary>
	/// Stacked dialogs whose hide was asked for while another dialog covered them; they close when
	/// they come back on top.
	/// </summary>
	private HashSet<CWScreen> m_pendingHides = new HashSet<CWScreen>();

	private Transform m_loadingHolder;

	void Awake()
	{
		if (instance != null && instance != this)
		{
			Debug.LogWarning("A second GUIController woke up on " + name + "; the first one stays the instance.");
			return;
		}
		instance = this;

		foreach (CWScreen screen in GetComponentsInChildren<CWScreen>(true))
		{
			if (screen.m_sceenType != ScreenType.INVALID && !m_screens.ContainsKey(screen.m_sceenType))
			{
				m_screens[screen.m_sceenType] = screen;
			}
		}
	}

	void Start()
	{
		if (instance != this)
		{
			return;
		}
		foreach (ScreenType type in m_screensShownOnStart)
		{
			showScreen(type);
		}
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	void Update()
	{
		if (instance == this && Input.GetKeyDown(c_backKey))
		{
			onBackButton();
		}
	}

	//---------------------------------------------------------------------------
	// SCREENS
	//---------------------------------------------------------------------------

	public bool isScreenLoaded(ScreenType type)
	{
		CWScreen screen;
		return m_screens.TryGetValue(type, out screen) && screen != null;
	}

	public bool isActive(ScreenType type)
	{
		CWScreen screen;
		return m_screens.TryGetValue(type, out screen) && screen != null && screen.isVisible();
	}

	/// <summary>
	/// Hands the screen to the callback, loading it first if needed; the callback runs before this
	/// returns. Without a view for the type nothing is called.
	/// </summary>
	public void getScreenByType(ScreenType type, Action<CWScreen> callback = null)
	{
		CWScreen screen = loadScreen(type);
		if (screen != null && callback != null)
		{
			callback(screen);
		}
	}

	/// <summary>
	/// Shows the screen, then hands it to the callback. A stacked dialog that waits under others is
	/// brought back on top.
	/// </summary>
	public void showScreen(ScreenType type, Action<CWScreen> callback = null)
	{
		CWScreen screen = loadScreen(type);
		if (screen == null)
		{
			return;
		}
		if (!clearStackShowOrHide(type, true))
		{
			screen.show();
		}
		if (callback != null)
		{
			callback(screen);
		}
	}

	public void showScreenOnly(ScreenType type)
	{
		hideAllScreens();
		showScreen(type);
	}

	public void hideScreen(ScreenType type)
	{
		CWScreen screen;
		if (m_screens.TryGetValue(type, out screen) && screen != null)
		{
			screen.hide();
		}
	}

	public void hideAllScreens()
	{
		pruneStack();
		for (int i = m_stack.Count - 1; i >= 0; i--)
		{
			CWScreen stacked = m_stack[i];
			if (!m_keepOnHideAll.Contains(stacked.m_sceenType))
			{
				m_stack.RemoveAt(i);
				m_pendingHides.Remove(stacked);
				stacked.hide();
			}
		}
		if (topOfStack() != null)
		{
			topOfStack().toForeground();
		}
		foreach (CWScreen screen in loadedScreens())
		{
			if (screen.isVisible() && !m_keepOnHideAll.Contains(screen.m_sceenType))
			{
				screen.hide();
			}
		}
	}

	public void killScreen(ScreenType type)
	{
		CWScreen screen;
		if (!m_screens.TryGetValue(type, out screen))
		{
			return;
		}
		m_screens.Remove(type);
		if (screen != null)
		{
			m_stack.Remove(screen);
			m_pendingHides.Remove(screen);
			Destroy(screen.gameObject);
		}
	}

	/// <summary>
	/// Frees hidden screens whose memory policy lets them go when leaving the home base; with
	/// secondLine set, the second line of such screens goes as well.
	/// </summary>
	public void killSomeScreens(bool secondLine)
	{
		foreach (CWScreen screen in loadedScreens())
		{
			if (screen.isVisible())
			{
				continue;
			}
			CWScreen.MemoryFreePolicy policy = screen.getActiveMemoryFreePolicy();
			if (policy == CWScreen.MemoryFreePolicy.KillOnBattle || policy == CWScreen.MemoryFreePolicy.KillOnEveryClose ||
				(secondLine && policy == CWScreen.MemoryFreePolicy.KillOnBattleSecondLine))
			{
				killScreen(screen.m_sceenType);
			}
		}
	}

	public void cleanUp()
	{
		foreach (CWScreen screen in loadedScreens())
		{
			screen.onCleanUp();
		}
	}

	public void onRestartGame()
	{
		m_stack.Clear();
		m_pendingHides.Clear();
		foreach (CWScreen screen in loadedScreens())
		{
			screen.onRestartGame();
		}
	}

	/// <summary>
	/// A popup over the screens opened (true) or closed (false): the visible screens lock or free
	/// their scroll views.
	/// </summary>
	public void OnPopupActivity(bool opened)
	{
		foreach (CWScreen screen in loadedScreens())
		{
			if (screen.isVisible())
			{
				screen.enableDisableScrollRects(opened);
			}
		}
	}

	public static void scrollToTop(Transform root)
	{
		if (root == null)
		{
			return;
		}
		foreach (ScrollRect scrollRect in root.GetComponentsInChildren<ScrollRect>(true))
		{
			scrollRect.StopMovement();
			scrollRect.verticalNormalizedPosition = 1f;
		}
	}

	private List<CWScreen> loadedScreens()
	{
		List<CWScreen> list = new List<CWScreen>();
		foreach (CWScreen screen in m_screens.Values)
		{
			if (screen != null)
			{
				list.Add(screen);
			}
		}
		return list;
	}

	private CWScreen loadScreen(ScreenType type)
	{
		CWScreen screen;
		if (m_screens.TryGetValue(type, out screen) && screen != null)
		{
			return screen;
		}
		m_screens.Remove(type);
		if (type == ScreenType.INVALID)
		{
			return null;
		}

		GameObject template = Resources.Load<GameObject>(m_screenViewFolder + type);
		if (template == null)
		{
			Debug.LogError("GUIController: no view " + m_screenViewFolder + type + " for screen " + type);
			return null;
		}

		// Built under an inactive holder so nothing on the screen wakes up before its first show.
		if (m_loadingHolder == null)
		{
			GameObject holder = new GameObject("ScreenLoading");
			holder.SetActive(false);
			holder.transform.SetParent(transform, false);
			m_loadingHolder = holder.transform;
		}
		GameObject go = (GameObject)Instantiate(template, m_loadingHolder, false);
		go.name = template.name;
		go.SetActive(false);
		go.transform.SetParent(transform, false);

		screen = go.GetComponent<CWScreen>();
		if (screen == null)
		{
			Debug.LogError("GUIController: view " + m_screenViewFolder + type + " has no CWScreen on its root");
			Destroy(go);
			return null;
		}
		screen.m_sceenType = type;
		m_screens[type] = screen;
		screen.onSpawn();
		return screen;
	}

	//---------------------------------------------------------------------------
	// MODAL STACK
	//---------------------------------------------------------------------------

	public void pushToStack(CWScreen screen)
	{
		if (screen == null)
		{
			return;
		}
		pruneStack();
		m_pendingHides.Remove(screen);
		CWScreen top = topOfStack();
		if (top == screen)
		{
			return;
		}
		m_stack.Remove(screen);
		if (top != null)
		{
			top.toBackground();
		}
		m_stack.Add(screen);
		screen.toForeground();
	}

	/// <summary>
	/// Lets the stack take over a show or hide of a stacked dialog. Showing one that waits under
	/// others brings it back on top; hiding one that others still cover is put off until it is on
	/// top again. Returns true when the stack took the request over, false when the caller goes on.
	/// Hiding the top dialog takes it off the stack and brings the next one forward.
	/// </summary>
	public bool clearStackShowOrHide(ScreenType type, bool show)
	{
		pruneStack();
		int index = m_stack.FindIndex(x => x.m_sceenType == type);
		if (index < 0)
		{
			return false;
		}
		CWScreen screen = m_stack[index];
		bool onTop = (index == m_stack.Count - 1);

		if (show)
		{
			if (!screen.isVisible())
			{
				return false;
			}
			pushToStack(screen);
			return true;
		}

		if (!onTop)
		{
			m_pendingHides.Add(screen);
			return true;
		}

		m_stack.RemoveAt(index);
		m_pendingHides.Remove(screen);
		CWScreen next = topOfStack();
		if (next != null)
		{
			if (m_pendingHides.Contains(next))
			{
				next.hide();
			}
			else
			{
				next.toForeground();
			}
		}
		return false;
	}

	/// <summary>
	/// Empties the stack; with hideScreens set, every stacked dialog is closed, top first.
	/// </summary>
	public void clearStack(bool hideScreens)
	{
		pruneStack();
		List<CWScreen> stacked = new List<CWScreen>(m_stack);
		m_stack.Clear();
		m_pendingHides.Clear();
		if (!hideScreens)
		{
			return;
		}
		for (int i = stacked.Count - 1; i >= 0; i--)
		{
			stacked[i].hide();
		}
	}

	private CWScreen topOfStack()
	{
		return m_stack.Count > 0 ? m_stack[m_stack.Count - 1] : null;
	}

	private void pruneStack()
	{
		m_stack.RemoveAll(x => x == null || !x.isVisible());
	}

	/// <summary>
	/// The top dialog closes unless it handles the button itself; with no dialog open the exit
	/// dialog opens, or closes when it is already up.
	/// </summary>
	public void onBackButton()
	{
		pruneStack();
		CWScreen top = topOfStack();
		if (top != null)
		{
			if (!top.m_handlesExitButton)
			{
				top.hide();
			}
			return;
		}
		foreach (CWScreen screen in loadedScreens())
		{
			if (screen.isVisible() && screen.m_handlesExitButton)
			{
				return;
			}
		}
		if (isActive(ScreenType.exitGameDialog))
		{
			hideScreen(ScreenType.exitGameDialog);
		}
		else
		{
			showScreen(ScreenType.exitGameDialog);
		}
	}
}
