// Part of the stand-in for Unity's Object.Instantiate: copies an object tree with its components and their fields,
// pointing every reference into the copied tree at the copy, as the engine's serialized clone does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
#pragma warning disable SYSLIB0050 // the Serializable / NonSerialized flags are what the engine reads

namespace UnityEngine
{
    internal sealed class ObjectCopier
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        readonly Dictionary<Object, Object> m_map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
        readonly List<(Component src, Component dst)> m_components = new List<(Component, Component)>();
        public GameObject root;

        public Object Map(Object o) => !ReferenceEquals(o, null) && m_map.TryGetValue(o, out var c) ? c : o;

        public static ObjectCopier CopyTree(GameObject src, Transform parent, bool worldPositionStays, (Vector3 pos, Quaternion rot)? pose)
        {
            var cp = new ObjectCopier();
            EngineLoop.BeginLoad();
            try
            {
                cp.root = cp.CopyObject(src, null);
                cp.root.name = src.name + "(Clone)";
                foreach (var (s, d) in cp.m_components) cp.CopyFields(s, d, 0);
                var t = cp.root.transform;
                if (pose != null)
                {
                    if (parent != null) t.SetParent(parent, false);
                    t.position = pose.Value.pos;
                    t.rotation = pose.Value.rot;
                }
                else if (parent == null || worldPositionStays)
                {
                    t.position = src.transform.position;
                    t.rotation = src.transform.rotation;
                    if (parent != null) t.SetParent(parent, true);
                }
                else t.SetParent(parent, false);
                foreach (var (_, d) in cp.m_components) EngineLoop.Register(d);
            }
            finally { EngineLoop.EndLoad(); }
            return cp;
        }

        GameObject CopyObject(GameObject s, Transform parent)
        {
            var d = new GameObject(s.name, s.activeSelf, s.transform is RectTransform)
            {
                tag = s.tag, layer = s.layer, isStatic = s.isStatic, hideFlags = s.hideFlags
            };
            m_map[s] = d;
            m_map[s.transform] = d.transform;
            d.transform.CopyFrom(s.transform);
            if (parent != null) { d.transform.m_parent = parent; parent.m_children.Add(d.transform); }
            foreach (var c in s.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                var dc = Component.Create(c.GetType(), d);
                d.AddCopiedComponent(dc);
                m_map[c] = dc;
                m_components.Add((c, dc));
            }
            foreach (var child in s.transform.m_children.ToArray())
                if (!child.m_destroyed) CopyObject(child.m_gameObject, d.transform);
            return d;
        }

        static bool IsEngineType(Type t) => t.Assembly == typeof(Object).Assembly;
        static bool IsSerializableClass(Type t) =>
            (t.Attributes & TypeAttributes.Serializable) != 0 && t.Assembly != typeof(object).Assembly
            && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t);

        // Unity's rule for game scripts: public or [SerializeField], of a type the engine serializes. Stand-in
        // engine components keep all their state (their fields are the engine's native data) unless [NonSerialized].
        static bool ShouldCopy(FieldInfo f)
        {
            if (f.IsStatic || f.IsLiteral || f.IsNotSerialized) return false;
            if (IsEngineType(f.DeclaringType)) return true;
            if (f.IsInitOnly || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false))) return false;
            return IsSerializable(f.FieldType, true);
        }
        static bool IsSerializable(Type t, bool allowCollection)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || IsEngineType(t)) return true;
            if (t.IsArray) return allowCollection && t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), false);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return allowCollection && IsSerializable(t.GetGenericArguments()[0], false);
            return IsSerializableClass(t);
        }

        void CopyFields(object src, object dst, int depth)
        {
            for (var t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour)
                 && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Fields))
                    if (ShouldCopy(f)) f.SetValue(dst, CopyValue(f.GetValue(src), depth));
            if (src is Behaviour b) ((Behaviour)dst).m_enabled = b.m_enabled;
        }

        object CopyValue(object v, int depth)
        {
            // A null value stays null; Unity's serialized copy fills a null field of a
            // serializable class with a new instance and a null array or list with an empty one.
            if (v == null) return null;
            if (v is Object o) return Map(o);
            var t = v.GetType();
            // Past depth ten the value is returned as is and shared with the source; Unity's
            // serializer stops at depth ten and leaves deeper data out.
            if (t.IsPrimitive || t.IsEnum || v is string || depth > 10) return v;
            if (v is Array arr)
            {
                var copy = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), depth + 1), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) list.Add(CopyValue(e, depth + 1));
                return list;
            }
            if (IsEngineType(t) && t.IsValueType) return v;
            if (!IsSerializableClass(t)) return v;
            // The runtime type is kept, so a derived instance stays derived, whereas Unity's plain
            // serialization stores it as the field's declared type.
            object d = t.IsValueType || t.GetConstructor(Fields & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) == null
                ? RuntimeHelpers.GetUninitializedObject(t) : Activator.CreateInstance(t, true);
            CopyFields(v, d, depth + 1);
            return d;
        }

        // Instantiate of a non-scene object (material, mesh ...): a field-by-field copy whose arrays, lists and
        // dictionaries are its own.
        internal static Object CloneAsset(Object original)
        {
            // Every instance field is copied, serialized or not, and nested objects other than the
            // top-level collections stay shared; Unity's serialized copy resets non-serialized
            // fields and copies serializable nested objects.
            var c = original.RawClone();
            for (var t = c.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(Fields))
                {
                    if (f.IsStatic || f.IsLiteral) continue;
                    var v = f.GetValue(c);
                    if (v is Array a) f.SetValue(c, a.Clone());
                    else if (v is IList || v is IDictionary)
                    {
                        try { f.SetValue(c, Activator.CreateInstance(v.GetType(), v)); } catch (Exception) { }
                    }
                }
            return c;
        }
    }
}
