// Stand-in for the engine's scripting: MonoBehaviour with messages called by name, coroutines and their yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _Seconds;
        public WaitForSeconds(float seconds) { _Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    // A running coroutine: a stack of enumerators (nested ones on top) and what it waits for.
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour _Owner;
        internal IEnumerator _Routine;
        internal string _MethodName;
        internal readonly Stack<IEnumerator> _Stack = new Stack<IEnumerator>();
        internal bool _Done, _EndOfFrame;
        internal int _ResumeFrame;
        internal double _ResumeTime;
        internal Coroutine _Awaited;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool _Awoken, _Live, _Started;

        // Awake the first time the object is active, then OnEnable while enabled.
        internal override void _Activate()
        {
            if (_Destroyed || !gameObject.activeInHierarchy) return;
            if (!_Awoken)
            {
                _Awoken = true;
                Messages.Call(this, "Awake");
                if (_Destroyed || !gameObject.activeInHierarchy) return;
            }
            if (enabled && !_Live) { _Live = true; Messages.Call(this, "OnEnable"); }
        }
        internal override void _Deactivate()
        {
            if (!_Live) return;
            _Live = false;
            Messages.Call(this, "OnDisable");
        }
        internal override void _OnDestroy()
        {
            _Deactivate();
            StopAllCoroutines();
            if (_Awoken) Messages.Call(this, "OnDestroy");
        }

        public Coroutine StartCoroutine(IEnumerator routine) { return Host._StartCoroutine(this, routine, null); }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        // The named IEnumerator method (private ones too), given the value as its one argument.
        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo method = Messages.FindCoroutine(GetType(), methodName, value != null);
            if (method == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            if (!gameObject.activeInHierarchy) return Host._StartCoroutine(this, null, methodName);
            object[] arguments = method.GetParameters().Length == 1 ? new[] { value } : null;
            return Host._StartCoroutine(this, (IEnumerator)method.Invoke(this, arguments), methodName);
        }
        public void StopCoroutine(string methodName) { Host._StopCoroutines(this, c => c._MethodName == methodName); }
        public void StopCoroutine(IEnumerator routine) { Host._StopCoroutines(this, c => c._Routine == routine); }
        public void StopCoroutine(Coroutine routine) { Host._StopCoroutines(this, c => c == routine); }
        public void StopAllCoroutines() { Host._StopCoroutines(this, c => true); }
    }

    // Finds and calls methods by name as the engine does: private or public, declared in the class or a base class.
    static class Messages
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<(Type, string, int), MethodInfo> _Methods = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo Find(Type type, string name, int parameterCount)
        {
            var key = (type, name, parameterCount);
            MethodInfo found;
            if (_Methods.TryGetValue(key, out found)) return found;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                found = t.GetMethods(Declared).FirstOrDefault(m => m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == parameterCount);
            return _Methods[key] = found;
        }

        internal static MethodInfo FindCoroutine(Type type, string name, bool withValue)
        {
            MethodInfo one = Find(type, name, 1), none = Find(type, name, 0);
            MethodInfo method = withValue ? one ?? none : none ?? one;
            return method != null && typeof(IEnumerator).IsAssignableFrom(method.ReturnType) ? method : null;
        }

        internal static void Call(MonoBehaviour target, string name)
        {
            MethodInfo method = Find(target.GetType(), name, 0);
            if (method != null) Invoke(target, method, null);
        }

        internal static void Invoke(object target, MethodInfo method, object[] arguments)
        {
            try { method.Invoke(target, arguments); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (ArgumentException e) { Debug.LogException(e); }
        }

        // SendMessage: every behaviour on the object that has the method; true if one had it.
        internal static bool Send(GameObject go, string name, object value)
        {
            bool received = false;
            foreach (Component component in go._Components.ToArray())
            {
                MonoBehaviour target = component as MonoBehaviour;
                if (target == null || target._Destroyed) continue;
                Type type = target.GetType();
                MethodInfo method = value != null ? Find(type, name, 1) ?? Find(type, name, 0) : Find(type, name, 0) ?? Find(type, name, 1);
                if (method == null) continue;
                received = true;
                Invoke(target, method, method.GetParameters().Length == 1 ? new[] { value } : null);
            }
            return received;
        }
    }
}
