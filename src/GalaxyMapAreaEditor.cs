using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the galaxy map's areas, indexed by their ID (area[0] is the home area): finds the area a
/// ray points at, highlights the selected one and places the areas' discover popups, which are
/// put under this object.
/// </summary>
public class GalaxyMapAreaEditor : BasicSingleton<GalaxyMapAreaEditor>
{
    public List<GalaxyMapArea> area = new List<GalaxyMapArea>();

    public GalaxyMapArea getArea(int index)
    {
        if (index < 0 || index >= area.Count)
            return null;
        return area[index];
    }

    /// <summary>
    /// The nearest area whose collider the ray enters; null when it misses them all.
    /// </summary>
    public GalaxyMapArea getAreaByRay(Ray ray)
    {
        GalaxyMapArea nearest = null;
        float nearestDistance = float.PositiveInfinity;
        foreach (GalaxyMapArea a in area)
        {
            if (a == null || a.areaCollider == null)
                continue;
            RaycastHit hit;
            if (a.areaCollider.Raycast(ray, out hit, float.PositiveInfinity) && hit.distance < nearestDistance)
            {
                nearest = a;
                nearestDistance = hit.distance;
            }
        }
        return nearest;
    }

    /// <summary>
    /// Selects a (null clears the selection); only the selected area shows its highlight.
    /// </summary>
    public void selectArea(GalaxyMapArea a)
    {
        foreach (GalaxyMapArea each in area)
        {
            if (each != null)
                each.setSelected(each == a);
        }
    }

    public Vector3 getPopupIconPosition(GalaxyMapArea a)
    {
        if (a == null)
            return transform.position;
        if (a.m_popupIconPosition != null)
            return a.m_popupIconPosition.position;
        if (a.areaCollider != null)
            return a.areaCollider.bounds.center;
        return a.transform.position;
    }

    /// <summary>
    /// After an area is discovered every area's fog and planets are brought up to date.
    /// </summary>
    public void area_discovered()
    {
        foreach (GalaxyMapArea a in area)
        {
            if (a != null)
                a.refreshPlanets();
        }
    }
}
