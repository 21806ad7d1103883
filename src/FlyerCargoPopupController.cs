/*
 * Drives the resource button above a collector ship. It points its canvas at the playfield camera,
 * retrying every frame until one exists. It greys the button when the player's storage for that
 * resource is full. Each frame it shows the button only when showResourceButton has asked for it
 * and no building deploy is pending. A click plays a sound and forwards to the ship.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;

public class FlyerCargoPopupController : MonoBehaviour
{
    public Button                           m_buttonResource = null;

    [SerializeField]
    private Image                           m_resourceImage = null;

    [SerializeField]
    private EnabledDisabledGraphic          m_enableDisableButtonBackground = null;

	/// <summary>
	/// Becomes true once the canvas has been given a camera. Until then Update keeps calling
	/// setCamera.
	/// </summary>
	private bool 							m_cameraSet = false;

	/// <summary>
	/// Last request from showResourceButton. Update combines it each frame with the playfield's
	/// deploy state.
	/// </summary>
	private bool							m_shouldShow = false;
  
    public ResourceCollectorShip m_resourceCollectorShip = null;

	private void Start()
	{
		setCamera();
	}
    
	public void Update ()
	{
	    if (!m_cameraSet)
	    {
	        setCamera();
	    }
	    // The button is enabled while stored carbon, iridium or uranium is below its maximum, and
	    // always for Quanta. Any other resource type leaves it disabled.
	    if ((m_enableDisableButtonBackground != null) && (m_resourceCollectorShip))
	    {
	        bool enabled = false;
	        switch(m_resourceCollectorShip.m_resourceType)
	        {
	            case (eResourceType.Carbon):
	            {
                    enabled = PrefabSingleton<CWPlayer>.instance.m_playerProfile.carbon < PrefabSingleton<CWPlayer>.instance.m_carbonMaxStorage;
                    break;
	            }
                case (eResourceType.Iridium):
                {
                    enabled = PrefabSingleton<CWPlayer>.instance.m_playerProfile.iridium < PrefabSingleton<CWPlayer>.instance.m_iridiumMaxStorage;
                    break;
	            }
                case (eResourceType.Uranium):
                {
                    enabled = PrefabSingleton<CWPlayer>.instance.m_playerProfile.uranium < PrefabSingleton<CWPlayer>.instance.m_uraniumMaxStorage;
                    break;
	            }
                case (eResourceType.Quanta):
                {
                    enabled = true;
                    break;
	            }
	        } 
	    
	        m_enableDisableButtonBackground.changeGraphic(enabled);
	    }
	    // SetActive is called only when the wanted state differs from the current one.
	    bool shouldShow = m_shouldShow && Playfield.instance.isNoBuildingDeployPending(); 
        if(m_buttonResource.gameObject.activeSelf != shouldShow)
        {
            m_buttonResource.gameObject.SetActive(shouldShow);
        }
   
    }
    
    private void setCamera()
	{
		Canvas canvas = GetComponentInChildren<Canvas>();
		// When there is no camera controller or no camera yet, the flag stays false so the next
		// frame tries again.
		if (!PlayfieldCameraController.isCreated())
		{
		    m_cameraSet = false;
			return;
		}
		Camera camera = PlayfieldCameraController.instance.getCamera();
		if (camera != null)
		{
			canvas.worldCamera = camera;
            m_cameraSet = true;
		}
        else
        {
            m_cameraSet = false;
        }
        
    }
    public void onClickResourceButton()
    {
        // The sound plays even when no ship is assigned.
        MasterAudio.PlaySoundAndForget("GUI/Homebase/Resource tap");

        if(m_resourceCollectorShip)
        {
            m_resourceCollectorShip.onResourceButtonClicked();
        }
    }
    public void showResourceButton(bool show)
    {
        // Without a button or a ship, the request is ignored and m_shouldShow keeps its old value.
        if(m_buttonResource == null)
        {
            return;
        }
        if (m_resourceCollectorShip == null)
        {
            return;
        }

        m_shouldShow = show;

        if (m_shouldShow)
        {
            // The sprite is looked up by the resource type's name in lower case, for example
            // "carbon".
            GameData.instance.setSpriteIfDifferent(m_resourceImage, m_resourceCollectorShip.m_resourceType.ToString().ToLower());
        }

        m_buttonResource.gameObject.SetActive(m_shouldShow && Playfield.instance.isNoBuildingDeployPending());
    }
}
