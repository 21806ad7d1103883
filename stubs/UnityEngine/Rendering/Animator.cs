// Stand-in for Unity's Animator (Mecanim): headless; keeps parameters (triggers stay set until reset) and the state last played; runs no state machine.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }

    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name { get; set; } = "";
        public AnimatorControllerParameterType type { get; set; } = AnimatorControllerParameterType.Trigger;
        public int nameHash => Animator.StringToHash(name);
    }

    public class RuntimeAnimatorController : Object
    {
        // Headless a controller only declares its clips, parameters and layer count (a view fills them in).
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
        public AnimatorControllerParameter[] parameters { get; set; } = new AnimatorControllerParameter[0];
        public int layerCount { get; set; } = 1;
    }

    public struct AnimatorStateInfo
    {
        internal string m_name;
        public float normalizedTime { get; internal set; }
        public float length => 1f;
        public float speed => 1f;
        public int shortNameHash => Animator.StringToHash(m_name ?? "");
        public bool IsName(string name) => m_name != null && (name == m_name || name == "Base Layer." + m_name);
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
        public float weight { get; internal set; }
    }

    public class Animator : Behaviour
    {
        // Replaced, never edited in place, so a memberwise copy shares no later change.
        Dictionary<int, object> m_params = new Dictionary<int, object>();
        string[] m_states = new string[0];
        float[] m_stateTimes = new float[0];

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public float speed { get; set; } = 1f;
        public bool isInitialized => isActiveAndEnabled;
        public AnimatorControllerParameter[] parameters => runtimeAnimatorController != null ? (AnimatorControllerParameter[])runtimeAnimatorController.parameters.Clone() : new AnimatorControllerParameter[0];
        public int parameterCount => parameters.Length;
        public int layerCount => runtimeAnimatorController != null ? runtimeAnimatorController.layerCount : 0;

        // FNV-1a: stable across runs and platforms.
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name ?? "") { h ^= c; h *= 16777619; }
                return (int)h;
            }
        }

        void Put(int id, object v) { var d = new Dictionary<int, object>(m_params); d[id] = v; m_params = d; }
        T Get<T>(int id) => m_params.TryGetValue(id, out var v) && v is T t ? t : default;

        public void SetTrigger(string name) => Put(StringToHash(name), true);
        public void SetTrigger(int id) => Put(id, true);
        public void ResetTrigger(string name) => Put(StringToHash(name), false);
        public void ResetTrigger(int id) => Put(id, false);
        public void SetBool(string name, bool v) => Put(StringToHash(name), v);
        public void SetBool(int id, bool v) => Put(id, v);
        public bool GetBool(string name) => Get<bool>(StringToHash(name));
        public bool GetBool(int id) => Get<bool>(id);
        public void SetFloat(string name, float v) => Put(StringToHash(name), v);
        public void SetFloat(int id, float v) => Put(id, v);
        public float GetFloat(string name) => Get<float>(StringToHash(name));
        public float GetFloat(int id) => Get<float>(id);
        public void SetInteger(string name, int v) => Put(StringToHash(name), v);
        public void SetInteger(int id, int v) => Put(id, v);
        public int GetInteger(string name) => Get<int>(StringToHash(name));
        public int GetInteger(int id) => Get<int>(id);

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            int l = Mathf.Max(0, layer);
            var s = new string[Mathf.Max(m_states.Length, l + 1)]; m_states.CopyTo(s, 0);
            var t = new float[s.Length]; m_stateTimes.CopyTo(t, 0);
            s[l] = stateName; t[l] = normalizedTime;
            m_states = s; m_stateTimes = t;
        }

        public void CrossFade(string stateName, float transitionDuration, int layer = -1, float normalizedTime = 0f) => Play(stateName, layer, normalizedTime);

        public bool IsInTransition(int layerIndex) => false;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            layerIndex < m_states.Length ? new AnimatorStateInfo { m_name = m_states[layerIndex], normalizedTime = m_stateTimes[layerIndex] } : new AnimatorStateInfo();

        // The clip of the state last played, when the controller has a clip of that name.
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            string state = layerIndex < m_states.Length ? m_states[layerIndex] : null;
            if (state != null && runtimeAnimatorController != null)
                foreach (var c in runtimeAnimatorController.animationClips)
                    if (c != null && c.name == state) return new[] { new AnimatorClipInfo { clip = c, weight = 1f } };
            return new AnimatorClipInfo[0];
        }
    }
}
