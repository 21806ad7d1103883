/*
 * Shows the active planet's loot each time this screen is enabled. An Iridium of -1 hides every
 * child. Otherwise each resource and medal panel is shown only for a non-zero amount, with its
 * text set to that amount.
 */
using UnityEngine;
using UnityEngine.UI;

public class VictoryRewardController : MonoBehaviour, IOnCWScreenEnable {

    public GameObject iridiumPanel;
    public Text iridiumAmount;
    public GameObject uraniumPanel;
    public Text uraniumAmount;
    public GameObject carbonPanel;
    public Text carbonAmount;

    public GameObject medalsPanel;
    public Text medalsAmount;
    
	void Awake()
	{
	}
	
    void OnEnable()
    {
        OnCWScreenEnable();
    }
    
    /// <summary>
    /// Without an active planet nothing is changed, so the panels keep their previous state.
    /// </summary>
    public void OnCWScreenEnable()
    {
        Planet actplanet = GameController.instance.activePlanet;

        if (actplanet != null)
        {
            Loot loot = actplanet.GetPlanetLoot();
            // An Iridium of -1 marks loot that hides the whole reward display.
            bool uiVisible = (loot.Iridium != -1);

            foreach (Transform child in transform)
            {
                if (child && child.gameObject)
                {
                    child.gameObject.SetActive(uiVisible);
                }
            }

            if (!uiVisible)
            {
                return;
            }

            int carbon = loot.Carbon;
            int uranium = loot.getUranium();
            int iridium = loot.Iridium;

            // Each panel is shown only for a non-zero amount.
            iridiumPanel.SetActive(iridium != 0);
            uraniumPanel.SetActive(uranium != 0);
            carbonPanel.SetActive(carbon != 0);

            medalsPanel.SetActive(loot.Medal != 0);
            medalsAmount.text = loot.Medal.ToString();

            iridiumAmount.text = iridium.ToString();
            uraniumAmount.text = uranium.ToString();
            carbonAmount.text = carbon.ToString();
        }
    }
}
