using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The quanta store: one QuantaStoreElement per store offer. A screen that sends the player here
/// for missing quanta names itself with setScreenNameToReShow, and is shown again once the store
/// closes, so the purchase can be retried; the name is used once.
/// </summary>
public class QuantaStoreScreen : CWInstanceScreen<QuantaStoreScreen>
{
	public GameObject m_elementPrefab;
	public Transform m_elementHolder;

	private static ScreenType? s_screenToReShow = null;

	private List<QuantaStoreElement> m_elements = new List<QuantaStoreElement>();

	public override void OnCWScreenEnable()
	{
		populate();
		EnableButtons(true);
	}

	public override void onRestartGame()
	{
		base.onRestartGame();
		s_screenToReShow = null;
	}

	/// <summary>
	/// Null (or no argument) clears the screen to return to.
	/// </summary>
	public static void setScreenNameToReShow(ScreenType? screenType = null)
	{
		s_screenToReShow = screenType;
	}

	/// <summary>
	/// Locks or frees the buy buttons while a purchase runs.
	/// </summary>
	public static void EnableButtons(bool enable)
	{
		if (instance == null)
		{
			return;
		}
		Transform root = instance.m_elementHolder != null ? instance.m_elementHolder : instance.transform;
		foreach (Button button in root.GetComponentsInChildren<Button>(true))
		{
			button.interactable = enable;
		}
	}

	public override void hide()
	{
		bool wasVisible = isVisible();
		base.hide();
		if (wasVisible && !isVisible() && s_screenToReShow.HasValue)
		{
			ScreenType screenType = s_screenToReShow.Value;
			s_screenToReShow = null;
			if (screenType != ScreenType.quantaStore)
			{
				GUIController.instance.showScreen(screenType);
			}
		}
	}

	public void onCloseButton()
	{
		hide();
	}

	/// <summary>
	/// Lists what OfferController puts in the store, in its order.
	/// </summary>
	private void populate()
	{
		if (m_elementPrefab == null || m_elementHolder == null)
		{
			return;
		}
		foreach (QuantaStoreElement element in m_elements)
		{
			if (element != null)
			{
				element.transform.SetParent(null, false);
				Destroy(element.gameObject);
			}
		}
		m_elements.Clear();

		if (!OfferController.isCreated())
		{
			return;
		}
		foreach (OfferBundle bundle in Singleton<OfferController>.instance.getStoreBundles())
		{
			QuantaStoreElement element = addRow<QuantaStoreElement>(m_elementPrefab, m_elementHolder);
			if (element == null)
			{
				continue;
			}
			element.createOfferBundle(bundle);
			m_elements.Add(element);
		}
	}
}
