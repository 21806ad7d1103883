/*
 * Scene singleton that owns the current PlayfieldData and links it to the live Playfield. A fresh
 * PlayfieldData is swapped in on start in freestyle mode and on every clear, load fills it from a
 * named resource or hands it to Playfield.initialize, and save rebuilds its building list from the
 * Playfield. The remaining members forward names, selection, grid visibility and the terrain
 * prefab to PlayfieldData or Playfield.
 */
using UnityEngine;
using System.Collections.Generic;


public class PlayfieldDataController : Singleton<PlayfieldDataController> {

    private PlayfieldData m_playfieldData = new PlayfieldData();
    /// <summary>
    /// Returns the current instance; clear and load replace it, so a reference held across those
    /// calls still points at the old data.
    /// </summary>
    public PlayfieldData playfieldData
    {
        get
        {
            return m_playfieldData;
        }
    }
        
    public System.Action m_onPlayfieldDataCreated;

	// Use this for initialization
	void Awake()
	{

	}

    void Start()
    {
        init();
    }

	// Update is called once per frame
	void Update()
	{
	}


    public void init() 
    {
        if(GameController.instance.isFreestyle())
            freestyleInit();
    }

    public void freestyleInit()
    {
        m_playfieldData = new PlayfieldData();
    }


    public void clear() {
        m_playfieldData = new PlayfieldData();
    }

    public void load()
    {
        // The playfield is torn down before the data is reset; the second flag is true whenever
        // the game is not at the home base.
        Playfield.instance.cleanUp(false, !GameController.instance.isAtHomeBase());
        clear();


        if (m_playfieldData.load())
        {   
            // The data was just cleared and the parameterless PlayfieldData.load changes nothing,
            // so the Playfield is initialized from freshly constructed save data.
            Playfield.instance.initialize(m_playfieldData.m_playfieldSaveLoadData, true);
        }
        else
        {
            Debug.Log ("!!! PlayfieldDataController.load(): load error !!!");
        }
    }


    public bool load(string fileName, bool show = true)
    {
        bool isLoaded = false;

        //if we have not found the save state -> load or create new here
        if (!isLoaded) { 
            // The surrounding check always passes because isLoaded starts false, so the data is
            // reset before every load attempt.
            clear ();
            if (m_playfieldData.load(fileName))
            {
                isLoaded = true;
            }
            else
            {
                // On failure the data is cleared again, so later calls such as save, setName or
                // getName work on empty data until another load succeeds.
                clear();
                Debug.Log ("!!! PlayfieldDataController.load( string fileName): load error !!!");
            }
        }
        return isLoaded;
    }

    public void save()
    {
        // Cleared first because addBuildings only appends; without this each save would duplicate
        // the previous records.
        m_playfieldData.m_playfieldSaveLoadData.m_buildingData.Clear();

        // The selected building is dropped before the building list is collected from the
        // Playfield.
        PlayfieldPlayerController.instance.dropSelectedBuilding(false);
        List<Building> buildings = Playfield.instance.getBuildings();

        if (buildings != null)
        {
            m_playfieldData.addBuildings(buildings);
        }
            
        m_playfieldData.save();
    }


    public void saveAmazon()
    {
    }

    public void loadAmazon()
    {
    }

    public string getSelectedName()
    {
		// Only this accessor guards against a missing Playfield; the other forwarding methods use
		// it directly.
		if (Playfield.instance == null)
			return string.Empty;
		
        return Playfield.instance.getSelectedName();
    }

    public void deleteSelected()
    {
        Playfield.instance.removeSelectedBuilding();
    }

    public void setName(string name) {
        m_playfieldData.setName(name);
    }

    public string getName() {
        return m_playfieldData.getName();
    }

    public string getFileName() {
        return m_playfieldData.getFileName();
    }

	public void switchGrid(bool onoff)
	{
		Playfield.instance.setGridVisible(onoff);
	}

    public void setTerrainPrefab(string prefabName)
    {
        m_playfieldData.addTerrainPrefab(prefabName);
    }
}
