using UnityEngine;

/// <summary>
/// Nature obstacle.
/// Specifies the type of the obstacle.
/// </summary>
public class NatureObstacle : MonoBehaviour 
{
	private DarkTonic.MasterAudio.EventSounds es;
	
	/// <summary>
	/// bush has no case in FireSound, so clearing a bush plays nothing.
	/// </summary>
	public enum ObstacleType { ice, metal, rock, wood, bush }
	public ObstacleType m_obstacleType;
	private Building m_building;

	/// <summary>
	/// Awake this instance.
	/// </summary>
	private void Awake ()
	{
		m_building = GetComponentInParent<Building> ();
		if (m_building != null)
		{
			// Subscribed when a parent building exists; OnDestroy removes it so the building holds
			// no dead handler.
			m_building.BuildingIsRemoved += FireSound;
		}		

	}

	/// <summary>
	/// Raises the destroy event.
	/// </summary>
	private void OnDestroy ()
	{
		if (m_building != null)
		{
			m_building.BuildingIsRemoved -= FireSound;
		}			
	}	
	
	/// <summary>
	/// Fires the sound.
	/// </summary>
	public void FireSound ()
	{
		switch (m_obstacleType) 
		{
		case ObstacleType.ice:
			DarkTonic.MasterAudio.MasterAudio.FireCustomEvent ("Ice", transform.position, true);
			break;
		case ObstacleType.metal:
			DarkTonic.MasterAudio.MasterAudio.FireCustomEvent ("Metal", transform.position, true);
			break;
		case ObstacleType.rock:
			DarkTonic.MasterAudio.MasterAudio.FireCustomEvent ("Rock", transform.position, true);
			break;
		case ObstacleType.wood:
			DarkTonic.MasterAudio.MasterAudio.FireCustomEvent ("Wood", transform.position, true);
			break;
		}
	}	
	
}
