/*
 * Spawns floating resource-amount labels from a prefab, either on the system-messages screen or in
 * world space. create fills the text, sets the colour and postfix for the resource type, and
 * registers the instance in a shared static list. Each instance leaves the list through
 * onAnimationEnd, or when destroyAllInstances clears every instance at once.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class FlyerCargoAmountDisplay : MonoBehaviour
{
    [SerializeField]
    private Text m_worldSpaceText = null;
    [SerializeField]
    private Text m_worldSpaceAddendumText = null;
    [SerializeField]
    private Text m_screenSpaceText = null;
    [SerializeField]
    private Text m_screenSpaceAddendumText = null;
    [SerializeField]
    private Animator m_animator = null;

    [SerializeField]
    private GameObject m_worldSpaceObject = null;
    [SerializeField]
    private GameObject m_screenSpaceObject = null;

    [SerializeField]
    private GameObject m_worldSpaceQuantaPostfix = null;
    [SerializeField]
    private GameObject m_screenSpaceQuantaPostfix = null;

    [SerializeField]
    private GameObject m_worldSpaceXPPostfix = null;
    [SerializeField]
    private GameObject m_screenSpaceXPPostfix = null;

    [SerializeField]
    private Transform m_worldSpaceCanvasTransform = null;

    [SerializeField]
    private Color    m_noneColor = Color.white;
    [SerializeField]
    private Color    m_iridiumColor = Color.gray;
    [SerializeField]
    private Color    m_carbonColor = Color.black;
    [SerializeField]
    private Color    m_uraniumColor = Color.green;
    [SerializeField]
    private Color    m_quantaColor = Color.magenta;
    [SerializeField]
    private Color    m_xpColor = Color.yellow;

    /// <summary>
    /// Shared by all instances. Each entry stays here until onAnimationEnd or destroyAllInstances
    /// removes it.
    /// </summary>
    private static List<FlyerCargoAmountDisplay> m_entities = new List<FlyerCargoAmountDisplay>();

    /// <summary>
    /// Does nothing when the prefab cannot be loaded. scale applies only in world space, and
    /// addendumAmount, when given, is shown as "+ n" in a second text.
    /// </summary>
    public static void create (Transform origin, eResourceType resourceType, int amount, bool screenSpace, bool showPostfix, float? scale = null, int? addendumAmount = null)
    {
        GameObject prefab = Resources.Load<GameObject>("Prefabs/Gui/Flyer Cargo Amount Display");
        if (prefab == null)
        {
            return;
        }

        if (screenSpace)
        {
            // In screen space the copy is made inside the callback, parented to the screen without
            // keeping world position, then moved to origin's world position with unit scale and no
            // rotation.
            GUIController.instance.getScreenByType(ScreenType.systemMessages,
            (CWScreen screen)=>
            {
                prefab = Instantiate(prefab, screen.transform, false);
                prefab.transform.position = origin.position;
                prefab.transform.localScale = Vector3.one;
                prefab.transform.rotation = Quaternion.identity;
            }
            );
        }
        else
        {
            prefab = Instantiate(prefab, origin.position, Quaternion.identity);
        }
       
        FlyerCargoAmountDisplay entity = prefab.GetComponent<FlyerCargoAmountDisplay>();
        // A prefab without this component is destroyed and nothing is registered.
        if (entity == null)
        {
            Destroy(prefab);
            return;
        }

        // The prefab carries a world-space and a screen-space set of texts, and only the set
        // matching the mode is filled.
        Text text = screenSpace ? entity.m_screenSpaceText : entity.m_worldSpaceText;
        Text addendumText = screenSpace ? entity.m_screenSpaceAddendumText : entity.m_worldSpaceAddendumText;
        if (text)
        {
            text.text = amount.ToString();
            // Resource types not listed here keep the colour the prefab gives the text.
            switch(resourceType)
            {
                case eResourceType.None:
                    {
                        text.color = entity.m_noneColor;
                        break;
                    }
                case eResourceType.Iridium:
                    {
                        text.color = entity.m_iridiumColor;
                        break;
                    }
                case eResourceType.Carbon:
                    {
                        text.color = entity.m_carbonColor;
                        break;
                    }
                case eResourceType.Uranium:
                    {
                        text.color = entity.m_uraniumColor;
                        break;
                    }
                case eResourceType.Quanta:
                    {
                        text.color = entity.m_quantaColor;
                        break;
                    }
                case eResourceType.XP:
                    {
                        text.color = entity.m_xpColor;
                        break;
                    }
            }
        }
        if (addendumText)
        {
            if (addendumAmount.HasValue)
            {
                addendumText.gameObject.SetActive(true);
                addendumText.text = "+ " + addendumAmount.Value.ToString();
            }
            else
            {
                addendumText.gameObject.SetActive(false);
            }
        }
        // Shows the half of the prefab that matches the mode and hides the other.
        if (entity.m_worldSpaceObject)
        {
            entity.m_worldSpaceObject.SetActive(!screenSpace);
        }
        if (entity.m_screenSpaceObject)
        {
            entity.m_screenSpaceObject.SetActive(screenSpace);
        }
        // A postfix appears only for Quanta or XP, and only when showPostfix is true. The postfix
        // objects of the chosen mode are used without a null check.
        if (screenSpace)
        {
            entity.m_screenSpaceQuantaPostfix.SetActive(resourceType == eResourceType.Quanta && showPostfix);
            entity.m_screenSpaceXPPostfix.SetActive(resourceType == eResourceType.XP && showPostfix);
        }
        else
        {
            entity.m_worldSpaceQuantaPostfix.SetActive(resourceType == eResourceType.Quanta && showPostfix);
            entity.m_worldSpaceXPPostfix.SetActive(resourceType == eResourceType.XP && showPostfix);
            // The scale is applied uniformly on all three axes, and only to the world-space
            // canvas.
            if ((scale.HasValue) && (entity.m_worldSpaceCanvasTransform))
            {
                entity.m_worldSpaceCanvasTransform.localScale = new Vector3(scale.Value, scale.Value, scale.Value);
            }
        }

        m_entities.Add(entity);
    }

    /// <summary>
    /// Removes this instance from the shared list and destroys its object.
    /// </summary>
    public void onAnimationEnd()
    {
        m_entities.Remove(this);
        Destroy(gameObject);
    }

    public static void destroyAllInstances()
    {
        // Entries whose objects were already destroyed are skipped. The list is then emptied, so
        // later onAnimationEnd calls find nothing to remove.
        foreach(FlyerCargoAmountDisplay entity in m_entities)
        {
            if (entity != null)
            {
                if (entity.gameObject != null)
                {
                    Destroy(entity.gameObject);
                }
            }
        }
        m_entities.Clear();
    }
}
