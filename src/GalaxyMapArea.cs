using System;
using UnityEngine;

/// <summary>
/// A region of the galaxy map that the player unlocks (discovers) by paying ScanCoins iridium with
/// a radar of at least ScanLevel. Its ID is its index in GalaxyMapAreaEditor.area and the number
/// stored in the player's explored areas; area 0 is the home area, always discovered and never
/// tapped. A collider on the area's object catches taps.
/// </summary>
public class GalaxyMapArea : MonoBehaviour
{
    public enum eDiscoverState
    {
        undiscovered,
        discover_in_progress,
        discovered,
    }

    public short ID;
    public int ScanCoins;
    public int ScanLevel;
    /// <summary>
    /// Where the area's discover popup sits; the middle of the area when unset.
    /// </summary>
    public Transform m_popupIconPosition;
    /// <summary>
    /// Shown over the area while it is undiscovered.
    /// </summary>
    public GameObject m_fog;
    /// <summary>
    /// Shown while the area is the selected one.
    /// </summary>
    public GameObject m_selection;

    [NonSerialized]
    public EconomyData m_unlockEconomy;
    [NonSerialized]
    public bool m_hasPopup;

    private eDiscoverState m_state = eDiscoverState.undiscovered;
    private Collider m_collider;

    /// <summary>
    /// A discovery in progress stands until it is set otherwise; else the player's explored areas
    /// tell.
    /// </summary>
    public eDiscoverState discovered
    {
        get
        {
            if (ID == 0)
                return eDiscoverState.discovered;
            if (m_state == eDiscoverState.undiscovered && PrefabSingleton<CWPlayer>.isCreated() && PrefabSingleton<CWPlayer>.instance.IsAreaDiscovered(ID))
                m_state = eDiscoverState.discovered;
            return m_state;
        }
        set
        {
            m_state = value;
            refreshPlanets();
        }
    }

    public Collider areaCollider
    {
        get
        {
            if (m_collider == null)
                m_collider = GetComponent<Collider>();
            return m_collider;
        }
    }

    /// <summary>
    /// Only undiscovered areas one can tap offer a discover popup.
    /// </summary>
    public bool shouldShowAreaPopup()
    {
        return ID != 0 && discovered == eDiscoverState.undiscovered;
    }

    /// <summary>
    /// Brings the fog and the area's planets in line with its discover state: planets of an
    /// undiscovered area can't be picked.
    /// </summary>
    public void refreshPlanets()
    {
        bool isDiscovered = discovered == eDiscoverState.discovered;
        if (m_fog != null)
            m_fog.SetActive(!isDiscovered);

        if (!Singleton<PlanetController>.isCreated())
            return;
        foreach (Planet planet in Singleton<PlanetController>.instance.Planets)
        {
            if (planet == null || planet.areaIndex != ID || planet.isHomeBase())
                continue;
            Collider c = planet.GetComponent<Collider>();
            if (c != null)
                c.enabled = isDiscovered;
        }
    }

    public void setSelected(bool selected)
    {
        if (m_selection != null)
            m_selection.SetActive(selected);
    }
}
