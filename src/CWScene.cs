/*
 * Base for scene components that publish the most recently awoken instance through a static
 * property and switch their own GameObject on and off, with a flag that guards show and hide.
 */
using UnityEngine;

public abstract class CWScene<TObject> : MonoBehaviour where TObject : MonoBehaviour
{
    public static TObject instance
    {
        get { return m_instance; }
    }

    protected static TObject m_instance;
    protected bool m_isShown;
    protected Transform m_rootNode;

    public bool isShown
    {
        get { return m_isShown; }
    }

    public Transform rootNode
    {
        get { return m_rootNode; }
    }

    public virtual void Awake()
    {
        // m_instance is static per closed generic type, so with several objects of one TObject
        // only the last one awoken is reachable.
        m_instance = this.GetComponent<TObject>();
        m_rootNode = transform;
    }

    public virtual void show()
    {
        if (m_isShown)
            return;

        m_isShown = true;
        m_rootNode.gameObject.SetActive(true);
    }

    public virtual void hide()
    {
        if (!m_isShown && !m_rootNode.gameObject.activeSelf)
            return;

        m_isShown = false;
        m_rootNode.gameObject.SetActive(false);
    }
}
