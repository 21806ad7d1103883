// Stand-in for Unity's Material: headless; keeps its shader, render queue, keywords and property values (by property id); draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        // Values are replaced, never changed in place, so a memberwise copy of a Material never shares later edits.
        Dictionary<(int, char), object> m_props = new Dictionary<(int, char), object>();
        HashSet<string> m_keywords = new HashSet<string>();
        int m_renderQueue = -1;

        public Material(Shader shader) { this.shader = shader; name = ""; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            m_props = new Dictionary<(int, char), object>(source.m_props);
            m_keywords = new HashSet<string>(source.m_keywords);
            m_renderQueue = source.m_renderQueue;
        }

        public Shader shader { get; set; }
        public int renderQueue
        {
            get => m_renderQueue >= 0 ? m_renderQueue : (shader != null ? shader.renderQueue : 2000);
            set => m_renderQueue = value;
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }

        void Put(int id, char kind, object v) { var d = new Dictionary<(int, char), object>(m_props); d[(id, kind)] = v; m_props = d; }
        T Take<T>(int id, char kind, T def) => m_props.TryGetValue((id, kind), out var v) ? (T)v : def;
        static int Id(string n) => Shader.PropertyToID(n);

        public void SetFloat(string n, float v) => SetFloat(Id(n), v);
        public void SetFloat(int id, float v) => Put(id, 'f', v);
        public float GetFloat(string n) => GetFloat(Id(n));
        public float GetFloat(int id) => Take(id, 'f', 0f);
        public void SetInt(string n, int v) => SetFloat(Id(n), v);
        public void SetInt(int id, int v) => SetFloat(id, v);
        public int GetInt(string n) => (int)GetFloat(Id(n));
        public int GetInt(int id) => (int)GetFloat(id);

        public void SetVector(string n, Vector4 v) => SetVector(Id(n), v);
        public void SetVector(int id, Vector4 v) => Put(id, 'v', v);
        public Vector4 GetVector(string n) => GetVector(Id(n));
        public Vector4 GetVector(int id) => Take(id, 'v', new Vector4(0, 0, 0, 0));
        public void SetColor(string n, Color c) => SetColor(Id(n), c);
        public void SetColor(int id, Color c) => Put(id, 'v', new Vector4(c.r, c.g, c.b, c.a));
        public Color GetColor(string n) => GetColor(Id(n));
        public Color GetColor(int id) { var v = GetVector(id); return new Color(v.x, v.y, v.z, v.w); }

        public void SetTexture(string n, Texture t) => SetTexture(Id(n), t);
        public void SetTexture(int id, Texture t) => Put(id, 't', t);
        public Texture GetTexture(string n) => GetTexture(Id(n));
        public Texture GetTexture(int id) => Take<Texture>(id, 't', null);
        public void SetTextureOffset(string n, Vector2 v) => SetTextureOffset(Id(n), v);
        public void SetTextureOffset(int id, Vector2 v) => Put(id, 'o', v);
        public Vector2 GetTextureOffset(string n) => GetTextureOffset(Id(n));
        public Vector2 GetTextureOffset(int id) => Take(id, 'o', new Vector2(0, 0));
        public void SetTextureScale(string n, Vector2 v) => SetTextureScale(Id(n), v);
        public void SetTextureScale(int id, Vector2 v) => Put(id, 's', v);
        public Vector2 GetTextureScale(string n) => GetTextureScale(Id(n));
        public Vector2 GetTextureScale(int id) => Take(id, 's', new Vector2(1, 1));

        // No shader source headless: a property counts as present once the material holds a value for it.
        public bool HasProperty(string n) => HasProperty(Id(n));
        public bool HasProperty(int id) { foreach (var k in m_props.Keys) if (k.Item1 == id) return true; return false; }

        public void EnableKeyword(string k) { var s = new HashSet<string>(m_keywords) { k }; m_keywords = s; }
        public void DisableKeyword(string k) { var s = new HashSet<string>(m_keywords); s.Remove(k); m_keywords = s; }
        public bool IsKeywordEnabled(string k) => m_keywords.Contains(k);
    }
}
