/*
 * Spawns the assigned sound group creator through the DSGC manager on Awake, and despawns it on
 * destroy unless the application is quitting.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using Debug = DebugEx;

public class DsgcSpawner : MonoBehaviour
{
    public DynamicSoundGroupCreator _soundGroupCreatorPrefab;

    void Awake()
    {
        Singleton<DSGCManager>.instance.spawnDsgc(_soundGroupCreatorPrefab);
        m_didSpawn = true;
    }

    void OnDestroy()
    {
        if(!Singleton<DSGCManager>.m_appQuit && m_didSpawn)
            Singleton<DSGCManager>.instance.despawnDsgc(_soundGroupCreatorPrefab);
    }

    bool m_didSpawn = false;
}
