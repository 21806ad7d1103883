/*
 * Keeps a single tutorial arrow instance and the transform it should attach to. The placement
 * methods record that holder, give it a UIElementModifier and set StoryController's flag so
 * buttons are rechecked on the next update. spawnArrow then loads the named prefab from Resources,
 * instantiates it and parents it under the holder. The holder field is shared between placement
 * and spawning, so spawnArrow does nothing until a holder has been set.
 */
using UnityEngine;
using System;

public class StoryArrowHandler
{
    /// <summary>
    /// The live arrow instance; destroyArrow destroys it and clears this field.
    /// </summary>
    GameObject m_currentArrowGo;
    Transform m_currentArrowHolder;
    
    public bool isArrowVisible() 
    {
        return m_currentArrowGo != null && m_currentArrowGo.activeInHierarchy;
    }

    public void setArrowTransform(Transform newTarget)
    {
        m_currentArrowHolder = newTarget;
    }

    public void placeArrowToBuilding(Building b)
    {
        if(!b)
            return;
        
        placeAndSpawnBuildingArrowToTransform(b.transform);
    }
    public void placeArrowToPos(string targetName, Vector2 p)
    {
        GameObject arrowHolderObj = new GameObject();
        arrowHolderObj.name = targetName;
        // The Vector2's y becomes world z, so the holder sits on the ground plane at height 0.
        arrowHolderObj.transform.Translate(new Vector3(p.x, 0, p.y));
        placeAndSpawnBuildingArrowToTransform(arrowHolderObj.transform);
    }

    public void placeAndSpawnBuildingArrowToTransform(Transform t)
    {
        m_currentArrowHolder = t;
        // Add UIElementModifier to arrow target so that when UI Panel creates it's buttons and positions, we create arrow instance.
        UIElementModifier uiModifier = t.GetComponent<UIElementModifier>();
        if (uiModifier == null)
        {
            uiModifier = t.gameObject.AddComponent<UIElementModifier>();
            // Drops the "(Clone)" suffix, so "Tower(Clone)" gets the id "Tower".
            uiModifier.id = t.name.Replace("(Clone)", string.Empty);
        }
        StoryController.instance.m_checkButtonsOnNextUpdate = true;
    }

    public void spawnArrow(string arrowPrefabName, bool setAngleAndScale)
    {
        if(string.IsNullOrEmpty(arrowPrefabName) || m_currentArrowHolder == null)
            return;

        // If the arrow is already parented to the current holder, it is kept and not spawned
        // again.
        if (m_currentArrowGo && m_currentArrowGo.transform.parent != null && m_currentArrowGo.transform.parent == m_currentArrowHolder)
            return;

        destroyArrow();

        // Until it is instantiated below, this field briefly holds the prefab asset itself and not
        // an instance.
        m_currentArrowGo = Resources.Load<GameObject>("Prefabs/GUI/Tutorial Arrows/" + arrowPrefabName);
        if (m_currentArrowGo == null)
            return;

        RectTransform rt = m_currentArrowGo.transform as RectTransform;
        // For UI arrows, the prefab's anchors, offsets and anchored position are copied onto the
        // new instance.
        if (rt)
        {
            m_currentArrowGo = GameObject.Instantiate(m_currentArrowGo);
            RectTransform rtNew = m_currentArrowGo.transform as RectTransform;
            rtNew.anchorMin = rt.anchorMin;
            rtNew.anchorMax = rt.anchorMax;
            rtNew.offsetMin = rt.offsetMin;
            rtNew.offsetMax = rt.offsetMax;
            rtNew.anchoredPosition = rt.anchoredPosition;
        }
        else
        {
            m_currentArrowGo = GameObject.Instantiate(m_currentArrowGo);
        }

        // Passing false keeps local values, so the arrow is placed relative to the holder.
        m_currentArrowGo.transform.SetParent(m_currentArrowHolder, false);
        if (setAngleAndScale)
        {
            m_currentArrowGo.transform.localEulerAngles = Vector3.zero;
            m_currentArrowGo.transform.localScale = Vector3.one;
        }
    }

    public bool destroyArrow()
    {
        if (m_currentArrowGo != null)
        {
            GameObject.Destroy(m_currentArrowGo);
            m_currentArrowGo = null;
            // The return value tells whether there was an arrow to destroy.
            return true;
        }

        return false;
    }
}
