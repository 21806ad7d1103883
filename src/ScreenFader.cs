using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A full-screen black cover over everything: setFade(0) is clear, setFade(1) is opaque. playFade
/// animates it, in (to clear) or out (to black), over the given seconds. Without a view it builds
/// its own overlay canvas.
/// </summary>
[Prefab("managers/ScreenFader", true)]
public class ScreenFader : PrefabSingleton<ScreenFader>
{
	public Canvas m_canvas;
	public Image m_image;
	public int m_sortingOrder = 1000;

	private float m_fade = 0f;
	private float m_fadeFrom;
	private float m_fadeTo;
	private float m_fadeTime;
	private float m_fadeElapsed;
	private bool m_isFading = false;
	private Action m_onFinished;
	private bool m_renderEnabled = true;

	void Awake()
	{
		if (m_canvas == null)
		{
			m_canvas = GetComponent<Canvas>();
			if (m_canvas == null)
			{
				m_canvas = gameObject.AddComponent<Canvas>();
			}
			m_canvas.renderMode = RenderMode.ScreenSpaceOverlay;
			m_canvas.sortingOrder = m_sortingOrder;
		}
		if (m_image == null)
		{
			GameObject go = new GameObject("Fade", typeof(RectTransform));
			go.transform.SetParent(transform, false);
			RectTransform rt = (RectTransform)go.transform;
			rt.anchorMin = Vector2.zero;
			rt.anchorMax = Vector2.one;
			rt.sizeDelta = Vector2.zero;
			m_image = go.AddComponent<Image>();
			m_image.color = Color.black;
			m_image.raycastTarget = false;
		}
		apply();
	}

	/// <summary>
	/// Jumps to the given cover (0 clear, 1 opaque) and stops a running fade without calling its
	/// callback.
	/// </summary>
	public void setFade(float fade)
	{
		m_isFading = false;
		m_onFinished = null;
		m_fade = Mathf.Clamp01(fade);
		apply();
	}

	/// <summary>
	/// fadeIn clears the screen from black, otherwise it goes to black; onFinished runs at the end.
	/// </summary>
	public void playFade(bool fadeIn, float seconds, Action onFinished = null)
	{
		m_fadeFrom = fadeIn ? 1f : 0f;
		m_fadeTo = fadeIn ? 0f : 1f;
		m_fadeTime = Mathf.Max(seconds, 0f);
		m_fadeElapsed = 0f;
		m_onFinished = onFinished;
		m_isFading = true;
		m_fade = m_fadeFrom;
		if (m_fadeTime <= 0f)
		{
			finishFade();
		}
		apply();
	}

	public void enableRender(bool enable)
	{
		m_renderEnabled = enable;
		apply();
	}

	void Update()
	{
		if (!m_isFading)
		{
			return;
		}
		m_fadeElapsed += Time.unscaledDeltaTime;
		if (m_fadeElapsed >= m_fadeTime)
		{
			finishFade();
		}
		else
		{
			m_fade = Mathf.Lerp(m_fadeFrom, m_fadeTo, m_fadeElapsed / m_fadeTime);
		}
		apply();
	}

	private void finishFade()
	{
		m_fade = m_fadeTo;
		m_isFading = false;
		Action callback = m_onFinished;
		m_onFinished = null;
		if (callback != null)
		{
			callback();
		}
	}

	private void apply()
	{
		if (m_image == null)
		{
			return;
		}
		Color c = m_image.color;
		c.a = m_fade;
		m_image.color = c;
		// A clear cover is switched off so it neither draws nor blocks input.
		m_image.enabled = m_renderEnabled && m_fade > 0f;
	}
}
