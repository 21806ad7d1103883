// Stand-in for Unity's scene and prefab files: reads "views", plain text files resources/<path>.view (format in
// README.md, "Views"), into GameObject trees. A prefab view is built once into a template taken out of the
// scenes (EngineLoop.MakeAsset: Unity's prefab asset, copied by Instantiate, never awoken); a scene view is built into
// the active scene. Every field of the whole view is set before anything in it wakes (EngineLoop.BeginLoad/EndLoad).
#pragma warning disable SYSLIB0050 // the Serializable / NonSerialized flags are what the engine reads
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class ViewReader
    {
        const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly Dictionary<string, (GameObject go, DateTime stamp)> s_templates = new Dictionary<string, (GameObject, DateTime)>();
        static readonly HashSet<string> s_building = new HashSet<string>();
        static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();
        static bool s_triedGameAssembly;

        // ---- entry points ----

        // A new instance of a prefab view in the active scene; null if there is no such view.
        public static GameObject Instantiate(string resourcePath)
        {
            var t = LoadTemplate(resourcePath);
            return t == null ? null : Object.Instantiate(t);
        }

        // Builds resources/scenes/<name>.view's root objects into the active scene; false if there is no such view.
        public static bool LoadSceneInto(string sceneName)
        {
            string file = Resources.FindFile("scenes/" + sceneName, ".view");
            if (file == null) return false;
            EngineLoop.BeginLoad();
            try { new Build(file).Run(null); }
            finally { EngineLoop.EndLoad(); }
            return true;
        }

        // The dormant template of a prefab view (what Resources.Load returns), built on first use; null if none.
        public static GameObject LoadTemplate(string resourcePath)
        {
            string file = Resources.FindFile(resourcePath.Replace('\\', '/').Trim('/'), ".view");
            if (file == null) return null;
            DateTime stamp = File.GetLastWriteTimeUtc(file);
            if (s_templates.TryGetValue(file, out var t) && t.go != null)
            {
                if (t.stamp == stamp) return t.go;
                Object.DestroyImmediate(t.go);       // the file changed: build it again
            }
            if (s_building.Contains(file)) { Debug.LogError("view " + file + " contains an instance of itself"); return null; }
            s_building.Add(file);
            EngineLoop.BeginLoad();
            try
            {
                var b = new Build(file) { OnFirstRoot = go => s_templates[file] = (go, stamp) };
                var roots = b.Run(null);
                if (roots.Count > 1) Debug.LogWarning("view " + file + ": a prefab view has one root; the others are ignored");
                foreach (var r in roots) EngineLoop.MakeAsset(r);
                return roots.FirstOrDefault();
            }
            finally { s_building.Remove(file); EngineLoop.EndLoad(); }
        }

        // ---- model ----

        enum K { Word, Str, Null, Tuple, List, Obj, Ref, Asset }

        sealed class Val
        {
            public K Kind;
            public string Text, Type;          // Ref: path and ":Type" part; Asset: path, Type = "view" or "res"
            public bool Quoted;
            public List<Val> Items;            // Tuple, List; Ref: call arguments (null = no parentheses)
            public List<Assign> Pairs;         // Obj
        }

        sealed class Assign { public string Member; public bool Append; public Val Value; public int Line; }

        sealed class CompNode { public string TypeName; public int Line; public List<Assign> Sets = new List<Assign>(); public Component C; }

        sealed class Node
        {
            public string Name, Tag, Layer, View;
            public bool? Active;
            public bool Static;
            public int Line;
            public List<Assign> Attrs = new List<Assign>();
            public List<CompNode> Comps = new List<CompNode>();
            public List<Node> Children = new List<Node>();
            public GameObject Go;
        }

        // ---- one view file being built ----

        sealed class Build
        {
            readonly string m_file;
            readonly List<Node> m_roots = new List<Node>();
            readonly HashSet<Object> m_claimed = new HashSet<Object>();
            readonly List<(Component c, HashSet<string> set)> m_made = new List<(Component, HashSet<string>)>();
            GameObject m_current;
            int m_line;

            public Action<GameObject> OnFirstRoot;   // called once the objects exist, before any value is set

            public Build(string file) { m_file = file; }

            void Error(string msg) => Debug.LogError("view " + m_file + ":" + m_line + ": " + msg);

            // Parses, creates the objects as roots of the active scene, then sets every value (the caller holds a load).
            public List<GameObject> Run(Transform parent)
            {
                Parse();
                foreach (var n in m_roots) Create(n, parent, true);
                if (m_roots.Count > 0) OnFirstRoot?.Invoke(m_roots[0].Go);
                foreach (var n in m_roots) Apply(n);
                foreach (var (c, set) in m_made) Fill(c, c.gameObject, set, 0);
                return m_roots.Select(n => n.Go).ToList();
            }

            // -- text --

            void Parse()
            {
                var lines = File.ReadAllLines(m_file);
                var stack = new List<(int indent, object item)>();
                for (int i = 0; i < lines.Length; i++)
                {
                    string text = Uncomment(lines[i]).Trim();
                    if (text.Length == 0 || text[0] == '#') continue;
                    int indent = 0;
                    foreach (char ch in lines[i]) { if (ch == ' ') indent++; else if (ch == '\t') indent += 4; else break; }
                    m_line = i + 1;
                    while (Depth(text) > 0 && i + 1 < lines.Length) text += "\n" + Uncomment(lines[++i]).Trim();
                    while (stack.Count > 0 && stack[stack.Count - 1].indent >= indent) stack.RemoveAt(stack.Count - 1);
                    object parent = stack.Count > 0 ? stack[stack.Count - 1].item : null;
                    try
                    {
                        var p = new Parser(text, m_line);
                        if (parent is CompNode comp) comp.Sets.AddRange(p.Pairs(false));
                        else if (text[0] == ':')
                        {
                            if (!(parent is Node owner)) { Error("a component line needs an object above it"); continue; }
                            p.Pos++;
                            var c = new CompNode { TypeName = p.Bare(), Line = m_line };
                            c.Sets.AddRange(p.Pairs(false));
                            owner.Comps.Add(c);
                            stack.Add((indent, c));
                        }
                        else
                        {
                            var n = new Node { Name = p.Name(), Line = m_line };
                            foreach (var a in p.Pairs(true))
                            {
                                string v = a.Value?.Text;
                                switch (a.Member)
                                {
                                    case "inactive": n.Active = false; break;
                                    case "active": n.Active = a.Value == null || v == "true"; break;
                                    case "static": n.Static = true; break;
                                    case "tag": n.Tag = v; break;
                                    case "layer": n.Layer = v; break;
                                    case "view": n.View = v; break;
                                    default:
                                        if (a.Value == null) Error("unknown flag " + a.Member); else n.Attrs.Add(a);
                                        break;
                                }
                            }
                            ((parent as Node)?.Children ?? m_roots).Add(n);
                            stack.Add((indent, n));
                        }
                    }
                    catch (FormatException e) { Error(e.Message); }
                }
            }

            // A "#" standing alone as a word starts a comment to the end of the line (a colour is "#RRGGBB").
            static string Uncomment(string s)
            {
                bool q = false;
                for (int i = 0; i < s.Length; i++)
                {
                    char c = s[i];
                    if (q) { if (c == '\\') i++; else if (c == '"') q = false; }
                    else if (c == '"') q = true;
                    else if (c == '#' && (i == 0 || char.IsWhiteSpace(s[i - 1])) && (i + 1 == s.Length || char.IsWhiteSpace(s[i + 1])))
                        return s.Substring(0, i);
                }
                return s;
            }

            static int Depth(string s)
            {
                int d = 0; bool q = false;
                for (int i = 0; i < s.Length; i++)
                {
                    char c = s[i];
                    if (q) { if (c == '\\') i++; else if (c == '"') q = false; }
                    else if (c == '"') q = true;
                    else if (c == '(' || c == '[' || c == '{') d++;
                    else if (c == ')' || c == ']' || c == '}') d--;
                }
                return d;
            }

            // -- objects --

            // A child line names an existing child (of a view instance) it overrides, else a new object.
            void Create(Node n, Transform parent, bool root)
            {
                m_line = n.Line;
                Transform existing = null;
                if (!root)
                    foreach (Transform ch in parent)
                        if (ch.name == n.Name && !m_claimed.Contains(ch.gameObject)) { existing = ch; break; }
                GameObject go;
                if (existing != null) go = existing.gameObject;
                else if (n.View != null)
                {
                    var tmpl = LoadTemplate(n.View);
                    if (tmpl == null) { Error("no view " + n.View); go = Plain(n, parent); }
                    else { go = (GameObject)Object.Instantiate(tmpl, parent, false); go.name = n.Name; }
                }
                else go = Plain(n, parent);
                m_claimed.Add(go);
                n.Go = go;
                if (n.Active.HasValue) go.SetActive(n.Active.Value);
                if (n.Tag != null) go.tag = n.Tag;
                if (n.Layer != null) go.layer = int.TryParse(n.Layer, out var l) ? l : LayerMask.NameToLayer(n.Layer);
                if (n.Static) go.isStatic = true;
                foreach (var c in n.Comps)
                {
                    m_line = c.Line;
                    var t = FindType(c.TypeName, typeof(Component));
                    if (t == null) { Error("no component type " + c.TypeName); continue; }
                    if (t == typeof(Transform) || t == typeof(RectTransform)) { c.C = t == typeof(Transform) ? go.transform : go.AddComponent(t); continue; }
                    c.C = go.GetComponents(t).FirstOrDefault(x => x.GetType() == t && !m_claimed.Contains(x));
                    if (c.C == null)
                    {
                        if (t.IsAbstract) { Error("abstract component type " + c.TypeName); continue; }
                        c.C = go.AddComponent(t);
                        if (t.Assembly != typeof(Object).Assembly) m_made.Add((c.C, new HashSet<string>()));
                    }
                    m_claimed.Add(c.C);
                }
                foreach (var ch in n.Children) Create(ch, go.transform, false);
            }

            static readonly string[] s_rectOnly = { "anchorMin", "anchorMax", "pivot", "sizeDelta", "anchoredPosition", "offsetMin", "offsetMax", "anchoredPosition3D" };

            static GameObject Plain(Node n, Transform parent)
            {
                bool rect = n.Comps.Any(c => c.TypeName == "RectTransform" || c.TypeName == "UnityEngine.RectTransform")
                            || n.Attrs.Any(a => s_rectOnly.Contains(a.Member));
                var go = new GameObject(n.Name, false, rect);
                if (parent != null) go.transform.SetParent(parent, false);
                go.SetActive(true);
                return go;
            }

            void Apply(Node n)
            {
                m_current = n.Go;
                // RectTransform values depend on each other: anchors and pivot before size, size before position.
                foreach (var a in n.Attrs.OrderBy(a => Array.IndexOf(s_rectOnly, a.Member) is int i && i >= 0 ? i : 99))
                    Set(n.Go.transform, a, null);
                foreach (var c in n.Comps)
                {
                    if (c.C == null) continue;
                    var set = m_made.FirstOrDefault(m => m.c == c.C).set;
                    foreach (var a in c.C is RectTransform ? c.Sets.OrderBy(a => Array.IndexOf(s_rectOnly, a.Member) is int i && i >= 0 ? i : 99).ToList() : c.Sets)
                        Set(c.C, a, set);
                }
                foreach (var ch in n.Children) Apply(ch);
            }

            // -- members --

            static readonly Dictionary<string, string> s_alias = new Dictionary<string, string>
                { ["pos"] = "localPosition", ["rot"] = "localEulerAngles", ["scale"] = "localScale" };

            void Set(object target, Assign a, HashSet<string> assigned)
            {
                m_line = a.Line;
                try
                {
                    string[] parts = a.Member.Split('.');
                    if (target is Transform && parts.Length == 1 && s_alias.TryGetValue(parts[0], out var real)) parts[0] = real;
                    SetPath(target, parts, 0, a);
                    assigned?.Add(parts[0]);
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidCastException || e is OverflowException || e is TargetInvocationException)
                {
                    Error(a.Member + ": " + (e is TargetInvocationException ? e.InnerException?.Message : e.Message));
                }
            }

            object SetPath(object obj, string[] parts, int k, Assign a)
            {
                // Unity's loader writes serialized fields directly; here a name may also match a
                // property, whose setter then runs with any events it raises (Slider.value invokes
                // onValueChanged), or a private field without SerializeField that Unity would not
                // serialize.
                var m = FindMember(obj.GetType(), parts[k]) ?? throw new FormatException("no member " + parts[k] + " in " + obj.GetType().Name);
                Type mt = m is FieldInfo f ? f.FieldType : ((PropertyInfo)m).PropertyType;
                if (k < parts.Length - 1)
                {
                    var sub = Get(m, obj) ?? Activator.CreateInstance(mt, true);
                    Put(m, obj, SetPath(sub, parts, k + 1, a));
                }
                else if (a.Append)
                {
                    var cur = Get(m, obj);
                    if (typeof(UnityEventBase).IsAssignableFrom(mt))
                    {
                        if (cur == null) Put(m, obj, cur = Activator.CreateInstance(mt, true));
                        AddCall((UnityEventBase)cur, a.Value);
                    }
                    else if (mt.IsArray)
                    {
                        var old = (Array)cur ?? Array.CreateInstance(mt.GetElementType(), 0);
                        var arr = Array.CreateInstance(mt.GetElementType(), old.Length + 1);
                        old.CopyTo(arr, 0);
                        arr.SetValue(Convert(a.Value, mt.GetElementType()), old.Length);
                        Put(m, obj, arr);
                    }
                    else if (typeof(IList).IsAssignableFrom(mt))
                    {
                        if (cur == null) Put(m, obj, cur = Activator.CreateInstance(mt, true));
                        ((IList)cur).Add(Convert(a.Value, ElementType(mt)));
                    }
                    else throw new FormatException("+= needs a list or an event");
                }
                else Put(m, obj, Convert(a.Value, mt));
                return obj;
            }

            static MemberInfo FindMember(Type t, string name)
            {
                for (var x = t; x != null; x = x.BaseType)
                {
                    var f = x.GetField(name, Inst | BindingFlags.DeclaredOnly);
                    if (f != null && !f.IsInitOnly && !f.IsLiteral) return f;
                    var p = x.GetProperties(Inst | BindingFlags.DeclaredOnly).FirstOrDefault(q => q.Name == name && q.GetIndexParameters().Length == 0);
                    if (p != null && p.CanRead) return p;
                }
                return null;
            }
            static object Get(MemberInfo m, object o) => m is FieldInfo f ? f.GetValue(o) : ((PropertyInfo)m).GetValue(o);
            static void Put(MemberInfo m, object o, object v)
            {
                if (m is FieldInfo f) f.SetValue(o, v);
                else if (((PropertyInfo)m).CanWrite) ((PropertyInfo)m).SetValue(o, v);
                else throw new FormatException(m.Name + " is read-only");
            }
            static Type ElementType(Type t) => t.IsArray ? t.GetElementType()
                : t.GetInterfaces().Concat(new[] { t }).FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>))?.GetGenericArguments()[0] ?? typeof(object);

            void AddCall(UnityEventBase ev, Val v)
            {
                if (v.Kind != K.Ref) throw new FormatException("an event listener is @path:Type.method");
                string typePart = v.Type ?? "";
                int dot = typePart.LastIndexOf('.');
                string path = v.Text;
                if (v.Type == null)                          // "@Obj.method": the method is on the GameObject
                {
                    int d = path.LastIndexOf('.');
                    if (d <= 0 || path.EndsWith(".")) throw new FormatException("an event listener needs .method");
                    typePart = "GameObject" + path.Substring(d); dot = "GameObject".Length; path = path.Substring(0, d);
                }
                if (dot < 0) throw new FormatException("an event listener needs .method");
                string method = typePart.Substring(dot + 1);
                Object target = Resolve(new Val { Kind = K.Ref, Text = path, Type = typePart.Substring(0, dot) }, typeof(Object));
                if (target == null) throw new FormatException("no listener target " + path);
                if (v.Items == null) { ev.AddPersistentCall(target, method); return; }
                if (v.Items.Count == 0) { ev.AddPersistentCall(target, method, PersistentListenerMode.Void); return; }
                var mi = target.GetType().GetMethods(Inst).FirstOrDefault(x => x.Name == method && x.GetParameters().Length == 1)
                         ?? throw new FormatException("no method " + method + "(one argument) in " + target.GetType().Name);
                Type pt = mi.GetParameters()[0].ParameterType;
                object arg = Convert(v.Items[0], pt);
                var mode = pt == typeof(int) || pt.IsEnum ? PersistentListenerMode.Int : pt == typeof(float) ? PersistentListenerMode.Float
                    : pt == typeof(string) ? PersistentListenerMode.String : pt == typeof(bool) ? PersistentListenerMode.Bool : PersistentListenerMode.Object;
                ev.AddPersistentCall(target, method, mode, arg);
            }

            // -- values --

            object Convert(Val v, Type t)
            {
                if (v.Kind == K.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
                if (v.Kind == K.Ref) return Resolve(v, t);
                if (v.Kind == K.Asset)
                {
                    var at = typeof(Object).IsAssignableFrom(t) && t != typeof(Object) ? t : v.Type == "view" ? typeof(GameObject) : typeof(Object);
                    var o = v.Type == "view" ? (Object)LoadTemplate(v.Text) : Resources.Load(v.Text, at);
                    if (o is GameObject g && typeof(Component).IsAssignableFrom(t)) o = g.GetComponent(t);
                    if (o == null) Error("no " + v.Type + " " + v.Text + " as " + t.Name);
                    return o;
                }
                Type u = Nullable.GetUnderlyingType(t) ?? t;
                if (v.Kind == K.List)
                {
                    Type et = ElementType(u);
                    var items = v.Items.Select(i => Convert(i, et)).ToList();
                    if (u.IsArray) { var arr = Array.CreateInstance(et, items.Count); for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i); return arr; }
                    var list = (IList)Activator.CreateInstance(u, true);
                    foreach (var i in items) list.Add(i);
                    return list;
                }
                if (v.Kind == K.Obj)
                {
                    object o = Activator.CreateInstance(u, true);
                    foreach (var a in v.Pairs) o = SetPath(o, a.Member.Split('.'), 0, a);
                    return o;
                }
                if (v.Kind == K.Tuple)
                {
                    var n = v.Items.Count;
                    if (u == typeof(Quaternion) && n == 3) return Quaternion.Euler(F(v.Items[0]), F(v.Items[1]), F(v.Items[2]));
                    var ctors = u.GetConstructors().Where(c => c.GetParameters().Length == n).ToList();
                    var ctor = ctors.FirstOrDefault(c => c.GetParameters().Select((p, i) => p.ParameterType.IsPrimitive == (v.Items[i].Kind == K.Word)).All(b => b))
                               ?? ctors.FirstOrDefault() ?? throw new FormatException(u.Name + " has no constructor of " + n + " values");
                    var ps = ctor.GetParameters();
                    return ctor.Invoke(v.Items.Select((x, i) => Convert(x, ps[i].ParameterType)).ToArray());
                }
                string s = v.Text;
                if (u == typeof(string) || u == typeof(object) && v.Kind == K.Str) return s;
                if (u == typeof(char)) return s.Length == 1 ? s[0] : throw new FormatException("one character expected");
                if (u == typeof(bool)) return s == "true" || s == "1" ? true : s == "false" || s == "0" ? false : throw new FormatException("true or false expected");
                if (u.IsEnum) return Enum.Parse(u, s.Replace('|', ','), true);
                if (u == typeof(float) || u == typeof(double))
                    return System.Convert.ChangeType(double.Parse(s.TrimEnd('f', 'F'), NumberStyles.Float, Inv), u, Inv);
                if (u.IsPrimitive || u == typeof(decimal))
                    return System.Convert.ChangeType(decimal.Parse(s, NumberStyles.Float, Inv), u, Inv);
                if (u == typeof(object))
                    return s == "true" || s == "false" ? s == "true" : double.TryParse(s, NumberStyles.Float, Inv, out var d) ? (object)(float)d : s;
                if ((u == typeof(Color) || u == typeof(Color32)) && s.StartsWith("#"))
                {
                    string h = s.Substring(1);
                    if (h.Length != 6 && h.Length != 8) throw new FormatException("colour #RRGGBB or #RRGGBBAA expected");
                    byte B(int i) => byte.Parse(h.Substring(i, 2), NumberStyles.HexNumber);
                    var c32 = new Color32(B(0), B(2), B(4), h.Length == 8 ? B(6) : (byte)255);
                    return u == typeof(Color) ? (object)(Color)c32 : c32;
                }
                // A named constant of the type (Vector3.zero, Color.white ...), or a conversion from a number or text.
                const BindingFlags st = BindingFlags.Static | BindingFlags.Public | BindingFlags.IgnoreCase;
                var sp = u.GetProperty(s, st);
                if (sp != null && sp.PropertyType == u) return sp.GetValue(null);
                var sf = u.GetField(s, st);
                if (sf != null && sf.FieldType == u) return sf.GetValue(null);
                foreach (var from in new[] { typeof(int), typeof(float), typeof(string) })
                {
                    var op = u.GetMethod("op_Implicit", BindingFlags.Static | BindingFlags.Public, null, new[] { from }, null);
                    if (op != null && op.ReturnType == u)
                        try { return op.Invoke(null, new[] { from == typeof(string) ? s : System.Convert.ChangeType(double.Parse(s, Inv), from, Inv) }); }
                        catch (FormatException) { }
                }
                throw new FormatException("cannot read '" + s + "' as " + u.Name);
            }

            float F(Val v) => (float)Convert(v, typeof(float));

            // "@Root/Child:Type": an object of this view by path (first part a root of the view; "." and ".." are
            // relative to the object being set), as the GameObject or the component the target type asks for.
            Object Resolve(Val v, Type t)
            {
                string path = v.Text;
                Transform tr = null;
                var parts = path.Split('/');
                int k = 0;
                if (parts[0] == "." || parts[0] == "..") tr = m_current.transform;
                else
                {
                    var root = m_roots.FirstOrDefault(r => r.Name == parts[0]);
                    if (root == null) throw new FormatException("no object " + path);
                    tr = root.Go.transform; k = 1;
                }
                for (; k < parts.Length && tr != null; k++)
                    tr = parts[k] == "." || parts[k] == "" ? tr : parts[k] == ".." ? tr.parent : tr.Find(parts[k]);
                if (tr == null) throw new FormatException("no object " + path);
                Type want = v.Type != null ? FindType(v.Type, typeof(Object)) ?? throw new FormatException("no type " + v.Type) : t;
                Object o = want == typeof(GameObject) || !typeof(Component).IsAssignableFrom(want) && !want.IsInterface ? tr.gameObject : tr.GetComponent(want);
                if (o == null) throw new FormatException(path + " has no " + want.Name);
                if (!t.IsInstanceOfType(o)) throw new FormatException(path + " is no " + t.Name);
                return o;
            }

            // -- Unity's rules for serialized fields the view leaves unset (game components only) --
            // Text, lists and [Serializable] classes are never null; an engine object field gets a blank stand-in
            // (an inactive child holding the component, or a placeholder asset); a field of a game type stays null.
            void Fill(object obj, GameObject owner, HashSet<string> assigned, int depth)
            {
                for (var t = obj.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                    foreach (var f in t.GetFields(Inst | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))) continue;
                        Type ft = f.FieldType;
                        object v = f.GetValue(obj);
                        if (assigned != null && assigned.Contains(f.Name) && (v == null || !IsPlainSerializable(ft))) continue;
                        if (typeof(Object).IsAssignableFrom(ft))
                        {
                            if ((v as Object) == null && ft.Assembly == typeof(Object).Assembly)
                            {
                                var ph = Stand(ft, f.Name, owner);
                                if (ph != null) f.SetValue(obj, ph);
                            }
                        }
                        else if (v != null) { if (depth < 7 && IsPlainSerializable(ft)) Fill(v, owner, null, depth + 1); }
                        else if (ft == typeof(string)) f.SetValue(obj, "");
                        else if (ft.IsArray) f.SetValue(obj, Array.CreateInstance(ft.GetElementType(), 0));
                        else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(obj, Activator.CreateInstance(ft));
                        else if (depth < 7 && IsPlainSerializable(ft) && ft.GetConstructor(Inst, null, Type.EmptyTypes, null) != null)
                        {
                            var inst = Activator.CreateInstance(ft, true);
                            Fill(inst, owner, null, depth + 1);
                            f.SetValue(obj, inst);
                        }
                    }
            }

            static bool IsPlainSerializable(Type t) => t.IsClass && !t.IsAbstract && (t.Attributes & TypeAttributes.Serializable) != 0 && !typeof(Delegate).IsAssignableFrom(t)
                && !typeof(Object).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly && !t.Assembly.GetName().Name.StartsWith("System");

            static Object Stand(Type ft, string name, GameObject owner)
            {
                if (ft != typeof(GameObject) && !typeof(Component).IsAssignableFrom(ft)) return Resources.IsArt(ft) ? Resources.Placeholder(ft, name) : null;
                if (ft.IsAbstract) return null;
                var go = new GameObject(name, false, ft == typeof(RectTransform) || owner.transform is RectTransform);
                go.transform.SetParent(owner.transform, false);
                if (ft == typeof(GameObject)) return go;
                if (ft == typeof(Transform) || ft == typeof(RectTransform)) return go.transform;
                return go.AddComponent(ft);
            }
        }

        // ---- tokens ----

        sealed class Parser
        {
            readonly string m_s;
            readonly int m_line;
            public int Pos;
            public Parser(string s, int line) { m_s = s; m_line = line; }

            bool End { get { Skip(); return Pos >= m_s.Length; } }
            void Skip() { while (Pos < m_s.Length && char.IsWhiteSpace(m_s[Pos])) Pos++; }
            char Peek => Pos < m_s.Length ? m_s[Pos] : '\0';
            FormatException Fail(string msg) => new FormatException(msg + " at column " + (Pos + 1));

            static bool Stop(char c) => char.IsWhiteSpace(c) || c == ',' || c == '(' || c == ')' || c == '[' || c == ']' || c == '{' || c == '}' || c == '=' || c == '"';

            public string Bare()
            {
                Skip();
                int s = Pos;
                while (Pos < m_s.Length && !Stop(m_s[Pos])) Pos++;
                if (s == Pos) throw Fail("a name is missing");
                return m_s.Substring(s, Pos - s);
            }

            string Quoted()
            {
                var sb = new StringBuilder();
                for (Pos++; Pos < m_s.Length && m_s[Pos] != '"'; Pos++)
                {
                    char c = m_s[Pos];
                    if (c == '\\' && Pos + 1 < m_s.Length)
                    {
                        c = m_s[++Pos];
                        c = c == 'n' ? '\n' : c == 't' ? '\t' : c == 'r' ? '\r' : c;
                    }
                    sb.Append(c);
                }
                if (Pos >= m_s.Length) throw Fail("unclosed quote");
                Pos++;
                return sb.ToString();
            }

            public string Name() { Skip(); return Peek == '"' ? Quoted() : Bare(); }

            // `member = value`, `member += value` or (flags allowed) a bare `flag`, separated by spaces or commas.
            public List<Assign> Pairs(bool flags)
            {
                var list = new List<Assign>();
                while (!End)
                {
                    if (Peek == ',') { Pos++; continue; }
                    string name = Bare();
                    Skip();
                    bool append = Peek == '+' && Pos + 1 < m_s.Length && m_s[Pos + 1] == '=';
                    if (append) Pos += 2;
                    else if (Peek == '=') Pos++;
                    else if (flags) { list.Add(new Assign { Member = name, Line = m_line }); continue; }
                    else throw Fail("'=' expected after " + name);
                    list.Add(new Assign { Member = name, Append = append, Value = Value(), Line = m_line });
                }
                return list;
            }

            Val Value()
            {
                Skip();
                char c = Peek;
                if (c == '"') return new Val { Kind = K.Str, Text = Quoted(), Quoted = true };
                if (c == '(' || c == '[') return new Val { Kind = c == '(' ? K.Tuple : K.List, Items = Items(c == '(' ? ')' : ']') };
                if (c == '{')
                {
                    int close = Match(Pos);
                    var inner = new Parser(m_s.Substring(Pos + 1, close - Pos - 1), m_line);
                    Pos = close + 1;
                    return new Val { Kind = K.Obj, Pairs = inner.Pairs(false) };
                }
                if (c == '@')
                {
                    Pos++;
                    var v = new Val { Kind = K.Ref };
                    if (Peek == '"') { v.Text = Quoted(); if (Peek == ':') { Pos++; v.Type = Bare(); } else if (Peek == '.') v.Text += Bare(); }
                    else
                    {
                        string r = Pos < m_s.Length && !Stop(Peek) ? Bare() : "";
                        int colon = r.IndexOf(':');
                        v.Text = colon < 0 ? r : r.Substring(0, colon);
                        v.Type = colon < 0 ? null : r.Substring(colon + 1);
                    }
                    if (Peek == '(') v.Items = Items(')');
                    return v;
                }
                if (c == '\0') throw Fail("a value is missing");
                string w = Bare();
                foreach (var pre in new[] { "view:", "res:" })
                    if (w.StartsWith(pre))
                    {
                        string path = w.Length == pre.Length && Peek == '"' ? Quoted() : w.Substring(pre.Length);
                        return new Val { Kind = K.Asset, Text = path, Type = pre.TrimEnd(':') };
                    }
                return w == "null" ? new Val { Kind = K.Null } : new Val { Kind = K.Word, Text = w };
            }

            List<Val> Items(char close)
            {
                Pos++;
                var items = new List<Val>();
                while (true)
                {
                    Skip();
                    if (Peek == close) { Pos++; return items; }
                    if (Peek == ',') { Pos++; continue; }
                    if (Peek == '\0') throw Fail("'" + close + "' expected");
                    items.Add(Value());
                }
            }

            int Match(int open)
            {
                int d = 0; bool q = false;
                for (int i = open; i < m_s.Length; i++)
                {
                    char c = m_s[i];
                    if (q) { if (c == '\\') i++; else if (c == '"') q = false; }
                    else if (c == '"') q = true;
                    else if (c == '(' || c == '[' || c == '{') d++;
                    else if ((c == ')' || c == ']' || c == '}') && --d == 0) return i;
                }
                throw Fail("unclosed bracket");
            }
        }

        // ---- types ----

        // A type by full name, or by short name: the game's global namespace first, then UnityEngine.*, then others.
        internal static Type FindType(string name, Type baseType)
        {
            lock (s_types)
            {
                string key = baseType.FullName + "|" + name;
                if (s_types.TryGetValue(key, out var t)) return t;
                t = Search(name, baseType);
                if (t == null && !s_triedGameAssembly)
                {
                    s_triedGameAssembly = true;
                    try { Assembly.Load(new AssemblyName("Game")); } catch (Exception) { }
                    t = Search(name, baseType);
                }
                return s_types[key] = t;
            }
        }

        static Type Search(string name, Type baseType)
        {
            string dotted = name.Replace('+', '.');
            var all = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a =>
            {
                try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); }
            }).Where(x => baseType.IsAssignableFrom(x) || x.IsInterface && baseType == typeof(Object));
            return all.Where(x => x.FullName != null && x.FullName.Replace('+', '.') == dotted).FirstOrDefault()
                ?? all.Where(x => x.Name == name || x.FullName != null && x.FullName.Replace('+', '.').EndsWith("." + dotted))
                      .OrderBy(x => x.Namespace == null ? 0 : x.Namespace.StartsWith("UnityEngine") ? 1 : 2).FirstOrDefault();
        }
    }
}
