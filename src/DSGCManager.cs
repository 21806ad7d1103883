/*
 * Reference-counts instances of sound group creator prefabs, keyed by the creator's name. The
 * first spawn instantiates the prefab under this manager's transform and later spawns only raise
 * the count. A despawn lowers it, and at zero the sounds of every DynamicSoundGroup in the
 * instance fade out. A flush, run m_flushDelay seconds after the latest despawn, destroys
 * instances whose count is zero or less.
 */
using UnityEngine;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using System.Linq;

public class DSGCManager : Singleton<DSGCManager>
{
    class DSGCElement
    {
        GameObject m_prefab;
        GameObject m_instance;
        int m_usageCount;

        public DSGCElement(GameObject prefab)
        {
            m_prefab = prefab;
        }

        /// <summary>
        /// Instantiates only when nothing is live and the count is zero; a spawn before the flush
        /// reuses the instance still present.
        /// </summary>
        public void spawn(Transform parent)
        {
            if (m_instance == null && m_prefab != null && m_usageCount == 0)
            {
                m_instance = GameObject.Instantiate(m_prefab, parent, false);
            }
            m_usageCount++;
        }

        public void despawn()
        {
            // At zero the instance is kept and only faded out over 0.1 seconds; destroying it
            // waits for doFlush.
            m_usageCount--;
            if (m_usageCount == 0 && m_instance != null)
            {
                DynamicSoundGroup[] dsgs = m_instance.GetComponentsInChildren<DynamicSoundGroup>(true);
                for (int i = 0; i < dsgs.Length; ++i)
                {
                    MasterAudio.FadeOutAllOfSound(dsgs[i].name, 0.1f);
                }
            }
        }

        public bool shouldDestroy()
        {
            return m_usageCount <= 0 && m_instance != null;
        }

        public void destroyInstanceIfNotUsed()
        {
            if (shouldDestroy())
            {
                GameObject.Destroy(m_instance);
                m_instance = null;
                m_usageCount = 0;
            }
        }
    }

    Dictionary<string, DSGCElement> m_dsgcs = new Dictionary<string, DSGCElement>();

    [SerializeField] const float m_flushDelay = 5.0f;

    public void spawnDsgc(DynamicSoundGroupCreator dsgc)
    {
        if (dsgc == null)
            return;
        
        // Creators with the same name share one entry and count, and entries are never removed.
        if (!m_dsgcs.ContainsKey(dsgc.name))
        {
            m_dsgcs[dsgc.name] = new DSGCElement(dsgc.gameObject);
        }
        m_dsgcs[dsgc.name].spawn(transform);
    }

    public void despawnDsgc(DynamicSoundGroupCreator dsgc)
    {
        if (dsgc == null || !m_dsgcs.ContainsKey(dsgc.name))
            return;
        m_dsgcs[dsgc.name].despawn();

        scheduleFlush();
    }

    void scheduleFlush()
    {
        // CancelInvoke with no arguments drops any pending flush, so each despawn restarts the
        // delay.
        CancelInvoke();
        Invoke("doFlush", m_flushDelay);
    }

    void doFlush()
    {
        var toDestroy = m_dsgcs.Where(x => x.Value.shouldDestroy()).ToList();
        foreach(var kvp in m_dsgcs)
        {
            m_dsgcs[kvp.Key].destroyInstanceIfNotUsed();
        }
    }
}
