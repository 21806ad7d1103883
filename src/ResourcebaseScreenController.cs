using UnityEngine;
public class ResourcebaseScreenController : CWScreen
{
	//Static instance for easy access
	public static ResourcebaseScreenController instance = null;

	// Use this for initialization
	void Awake ()
	{
		//Set static instance
		instance = this;
	}

	// Use this for initialization
	void Start ()
	{
	}

	// Update is called once per frame
	void Update ()
	{

	}

	/// <summary>
	/// Starts the galaxy map only after the screen's hide finishes.
	/// </summary>
	public void onMapButton()
	{
		hideWithCallback(delegate() {
			Singleton<GameController>.instance.goToGalaxyMap(true);
		});
	}
}
