// Stand-in for Master Audio's DynamicSoundGroupCreator and DynamicSoundGroup (DarkTonic.MasterAudio): a creator
// adds one Master Audio sound group per DynamicSoundGroup below it when it wakes and removes them when destroyed.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class DynamicSoundGroup : MonoBehaviour
    {
        public string busName;
        public int variationCount = 1;
        public bool loop;
    }

    public class DynamicSoundGroupCreator : MonoBehaviour
    {
        readonly List<string> m_created = new List<string>();

        void Awake()
        {
            foreach (DynamicSoundGroup g in GetComponentsInChildren<DynamicSoundGroup>(true))
            {
                if (MasterAudio.CreateGroup(g.name, g.busName, g.variationCount, g.loop) != null)
                    m_created.Add(g.name);
            }
        }

        void OnDestroy()
        {
            foreach (string groupName in m_created)
                MasterAudio.DeleteGroup(groupName);
            m_created.Clear();
        }
    }

    // Stand-in for Master Audio's EventSounds component (sounds bound to object events): headless, binds nothing.
    public class EventSounds : MonoBehaviour
    {
    }
}
