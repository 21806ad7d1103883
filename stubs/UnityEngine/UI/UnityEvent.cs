// Stand-in for Unity's UnityEngine.Events: UnityEvent with runtime listeners and persistent (view-set) calls invoked by reflection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    // EventDefined passes the event's own arguments (or none when the method takes none); the others pass `argument`.
    public enum PersistentListenerMode { EventDefined, Void, Object, Int, Float, String, Bool }

    /// <summary>
    /// Unity's persistent calls also carry a call state (Off, EditorAndRuntime, RuntimeOnly); here
    /// every call with a target and a method name runs.
    /// </summary>
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public PersistentListenerMode mode;
        public object argument;
        MethodInfo m_Method; Type m_MethodOwner;

        internal void Invoke(object[] eventArgs)
        {
            if (target == null || string.IsNullOrEmpty(methodName)) return;
            var type = target.GetType();
            if (m_Method == null || m_MethodOwner != type) { m_Method = Find(type, eventArgs); m_MethodOwner = type; }
            if (m_Method == null) { Debug.LogWarning("UnityEvent: no method " + type.Name + "." + methodName); return; }
            var ps = m_Method.GetParameters();
            object[] args = ps.Length == 0 ? Array.Empty<object>()
                : mode == PersistentListenerMode.EventDefined ? eventArgs
                : new[] { Convert(argument, ps[0].ParameterType) };
            try { m_Method.Invoke(target, args); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }

        MethodInfo Find(Type type, object[] eventArgs)
        {
            const BindingFlags f = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (var t = type; t != null; t = t.BaseType)
            {
                var cands = t.GetMethods(f | BindingFlags.DeclaredOnly).Where(m => m.Name == methodName).ToList();
                MethodInfo m0 = cands.FirstOrDefault(m => m.GetParameters().Length == 0);
                if (mode == PersistentListenerMode.Void) { if (m0 != null) return m0; continue; }
                if (mode == PersistentListenerMode.EventDefined)
                {
                    var m = cands.FirstOrDefault(c => Matches(c.GetParameters(), eventArgs));
                    if (m != null) return m;
                    // Unity binds an event-defined call only to a method taking the event's
                    // argument types; this also falls back to a method with no parameters.
                    if (m0 != null) return m0;
                    continue;
                }
                var one = cands.Where(c => c.GetParameters().Length == 1).ToList();
                var best = one.FirstOrDefault(c => argument == null ? !c.GetParameters()[0].ParameterType.IsValueType
                    : c.GetParameters()[0].ParameterType.IsInstanceOfType(argument)) ?? one.FirstOrDefault();
                if (best != null) return best;
            }
            return null;
        }

        static bool Matches(ParameterInfo[] ps, object[] args)
        {
            if (ps.Length != args.Length || ps.Length == 0) return false;
            for (int i = 0; i < ps.Length; i++)
                if (args[i] != null ? !ps[i].ParameterType.IsInstanceOfType(args[i]) : ps[i].ParameterType.IsValueType) return false;
            return true;
        }

        static object Convert(object v, Type to)
        {
            if (v == null) return to.IsValueType ? Activator.CreateInstance(to) : null;
            if (to.IsInstanceOfType(v)) return v;
            if (to.IsEnum) return v is string s ? Enum.Parse(to, s) : Enum.ToObject(to, v);
            return System.Convert.ChangeType(v, to, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        public int GetPersistentEventCount() => m_PersistentCalls.Count;
        public Object GetPersistentTarget(int index) => m_PersistentCalls[index].target;
        public string GetPersistentMethodName(int index) => m_PersistentCalls[index].methodName;

        // Host hook (not Unity API): the view reader adds the calls a view wires to this event.
        public void AddPersistentCall(Object target, string methodName, PersistentListenerMode mode = PersistentListenerMode.EventDefined, object argument = null)
            => m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName, mode = mode, argument = argument });

        protected void InvokePersistent(params object[] args)
        {
            foreach (var call in m_PersistentCalls.ToArray()) call.Invoke(args);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> m_Calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => m_Calls.Add(call);
        /// <summary>
        /// List.Remove drops only the first equal delegate, whereas Unity's RemoveListener removes
        /// every runtime call with that target and method.
        /// </summary>
        public void RemoveListener(UnityAction call) => m_Calls.Remove(call);
        public void RemoveAllListeners() => m_Calls.Clear();
        public void Invoke()
        {
            InvokePersistent();
            foreach (var c in m_Calls.ToArray()) c();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> m_Calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => m_Calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => m_Calls.Remove(call);
        public void RemoveAllListeners() => m_Calls.Clear();
        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
            foreach (var c in m_Calls.ToArray()) c(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        readonly List<UnityAction<T0, T1>> m_Calls = new List<UnityAction<T0, T1>>();
        public void AddListener(UnityAction<T0, T1> call) => m_Calls.Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => m_Calls.Remove(call);
        public void RemoveAllListeners() => m_Calls.Clear();
        public void Invoke(T0 arg0, T1 arg1)
        {
            InvokePersistent(arg0, arg1);
            foreach (var c in m_Calls.ToArray()) c(arg0, arg1);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        readonly List<UnityAction<T0, T1, T2>> m_Calls = new List<UnityAction<T0, T1, T2>>();
        public void AddListener(UnityAction<T0, T1, T2> call) => m_Calls.Add(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => m_Calls.Remove(call);
        public void RemoveAllListeners() => m_Calls.Clear();
        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            InvokePersistent(arg0, arg1, arg2);
            foreach (var c in m_Calls.ToArray()) c(arg0, arg1, arg2);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        readonly List<UnityAction<T0, T1, T2, T3>> m_Calls = new List<UnityAction<T0, T1, T2, T3>>();
        public void AddListener(UnityAction<T0, T1, T2, T3> call) => m_Calls.Add(call);
        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) => m_Calls.Remove(call);
        public void RemoveAllListeners() => m_Calls.Clear();
        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3)
        {
            InvokePersistent(arg0, arg1, arg2, arg3);
            foreach (var c in m_Calls.ToArray()) c(arg0, arg1, arg2, arg3);
        }
    }
}
