/*
 * Switches game objects on or off by tag: each helper stays active only if its list contains the
 * given tag. The static helpers apply one tag to many helpers, including inactive children.
 */
using System.Collections.Generic;
using UnityEngine;

public class VisibilityHelper : MonoBehaviour
{
    [SerializeField]
    private List<string> m_visibleOnTags = new List<string>();

    public void setVisible(string tag)
    {
        if (m_visibleOnTags != null)
        {
            // A null list leaves the object as it is.
            gameObject.SetActive(m_visibleOnTags.Contains(tag));
        }
    }

    public static void setAllTransformsVisibility(IEnumerable<VisibilityHelper> visibilities, string tag)
    {
        foreach (VisibilityHelper vis in visibilities)
        {
            if (vis)
            {
                vis.setVisible(tag);
            }
        }
    }

    public static void setAllChildrenVisibility(Transform transformToCheck, string tag)
    {
        setAllTransformsVisibility(transformToCheck.GetComponentsInChildren<VisibilityHelper>(true), tag);
    }
}
