/*
 * Shows a popup pointing at the collector ship for m_resourceType, mainly as an off-screen
 * indicator. Update finds the ship lazily, hides graphics while the ship is busy, and passes its
 * popup parent to ResourcePopupController with screen clamping. The canvas alpha then hides the
 * popup when the ship is on screen, if m_showIfOffscreenOnly is set.
 */
using UnityEngine;

public class ResourceShipFollower : MonoBehaviour
{
	[SerializeField] private eResourceType m_resourceType;
	[SerializeField] private GameObject m_graphicsHolder;
	[SerializeField] private CanvasGroup m_canvasGroup;

	private ResourceCollectorShip m_resourceCollectorShip;
	private Transform m_follow3dObject;
	private ResourcePopupController m_resourcePopupController;

    public bool m_showIfOffscreenOnly = true;

	void Awake()
	{
		m_resourcePopupController = GetComponent<ResourcePopupController>();
		m_graphicsHolder.SetActive(true);
		// Starts invisible through alpha rather than deactivation, so Update can fade it in once a
		// target exists.
		m_canvasGroup.alpha = 0;
	}

	void Update()
	{
		if(m_follow3dObject == null)
		{
			// The ship is looked up by the enum value of m_resourceType. Until it and its popup
			// parent exist, the popup stays hidden and the lookup retries every frame.
			m_resourceCollectorShip = PrefabSingleton<HomeBaseController>.instance.collectorships[(int)m_resourceType];
			if(m_resourceCollectorShip == null || m_resourceCollectorShip.m_popupParent == null)
			{
				//Just hide + don't just update popup - not yet initialized
				if(m_canvasGroup.alpha != 0)
				{
					m_canvasGroup.alpha = 0;
				}

				return;
			}

			m_follow3dObject = m_resourceCollectorShip.m_popupParent.transform;
		}

		if(!m_resourceCollectorShip.isIdle())
		{
			if(m_graphicsHolder.activeSelf)
			{
				m_graphicsHolder.SetActive(false);
			}

			return;
		}

		if(!m_graphicsHolder.activeSelf)
		{
			m_graphicsHolder.SetActive(true);
		}

		if(BasicSingleton<PlayfieldCameraController>.isCreated())
		{
			m_resourcePopupController.followNew3DTransform(m_follow3dObject,
				BasicSingleton<PlayfieldCameraController>.instance.m_camera,
				true,
				true);
		}

		// An on-screen ship gives alpha 0 when m_showIfOffscreenOnly is set; otherwise alpha is 1.
		float alpha = m_showIfOffscreenOnly && m_resourcePopupController.isFollowedVisible() ? 0 : 1;

		if(m_canvasGroup.alpha != alpha)
		{
			m_canvasGroup.alpha = alpha;
		}
	}
}
