// Stand-in for the engine's object model: Object, GameObject, Component and Transform, with a real hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    // A destroyed object compares equal to null and is false, as in the engine.
    public class Object
    {
        static int _NextId;
        [NonSerialized] int _Id = ++_NextId;
        [NonSerialized] internal bool _Destroyed, _DestroyPending;
        [NonSerialized] string _Name = "";

        public string name
        {
            get { Component component = this as Component; return component != null ? (component.gameObject != null ? component.gameObject.name : "") : _Name; }
            set { Component component = this as Component; if (component != null) { if (component.gameObject != null) component.gameObject.name = value; } else _Name = value ?? ""; }
        }
        public int GetInstanceID() { return _Id; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        public override int GetHashCode() { return _Id; }
        public override bool Equals(object other) { return other is Object ? this == (Object)other : other == null && !Alive(this); }

        static bool Alive(Object o) { return (object)o != null && !o._Destroyed; }
        public static implicit operator bool(Object o) { return Alive(o); }
        public static bool operator ==(Object a, Object b)
        {
            if ((object)a == null || (object)b == null) return !Alive(a) && !Alive(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }

        internal virtual Object _CloneAsset() { Object copy = (Object)MemberwiseClone(); copy._Id = ++_NextId; return copy; }

        // Removed at the end of the frame; until then it still answers.
        public static void Destroy(Object obj) { Host._Destroy(obj); }
        public static void DestroyImmediate(Object obj) { Host._DestroyNow(obj); }
        public static Object Instantiate(Object original) { return Host._Instantiate(original); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            Object copy = Host._Instantiate(original);
            Transform t = copy is GameObject ? ((GameObject)copy).transform : copy is Component ? ((Component)copy).transform : null;
            if (t != null) { t.position = position; t.rotation = rotation; }
            return copy;
        }
        public static T Instantiate<T>(T original) where T : Object { return (T)Host._Instantiate(original); }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component ? ((Component)target).gameObject : target as GameObject;
            if (go != null) go.transform.root.gameObject._KeepOnLoad = true;
        }
        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
        // Components (and objects) of active objects, in creation order.
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (GameObject go in Host._Objects.ToArray())
            {
                if (!go || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                found.AddRange(go._Components.Where(c => !c._Destroyed && type.IsInstanceOfType(c)));
            }
            return found.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _Components = new List<Component>();
        internal bool _ActiveSelf = true, _KeepOnLoad, _Placeholder, _Prefab;
        internal int _PlaceholderDepth;
        readonly Transform _Transform;
        /// <summary>
        /// A plain field that takes any int in this stub, whereas the engine's layer setter rejects
        /// values outside 0 to 31 with an error.
        /// </summary>
        public int layer;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            _Transform = new Transform();
            _Transform._GameObject = this;
            _Components.Add(_Transform);
            Host._Objects.Add(this);
        }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type type in components) AddComponent(type);
        }

        public Transform transform { get { return _Transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return _ActiveSelf; } }
        public bool activeInHierarchy { get { return _ActiveSelf && !_Destroyed && (_Transform._Parent == null || _Transform._Parent.gameObject.activeInHierarchy); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        /// <summary>
        /// Any string is compared as it stands, so an undefined tag just gives false here, whereas
        /// the engine reports an error for a tag that is not defined.
        /// </summary>
        public bool CompareTag(string tag) { return this.tag == tag; }

        // Activation runs Awake (first time) then OnEnable; deactivation runs OnDisable and stops coroutines.
        public void SetActive(bool value)
        {
            if (_ActiveSelf == value) return;
            bool was = activeInHierarchy;
            _ActiveSelf = value;
            Host._ActivityChanged(this, was);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type) { return Host._AddComponent(this, type, true); }

        internal Component _Find(Type type)
        {
            foreach (Component c in _Components) if (!c._Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) { return _Find(type) ?? Host._PlaceholderPart(this, type); }
        public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }
        public Component[] GetComponents(Type type) { return _Components.Where(c => !c._Destroyed && type.IsInstanceOfType(c)).ToArray(); }

        internal IEnumerable<GameObject> _Subtree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (Transform child in _Transform._Children.ToArray())
                foreach (GameObject go in child.gameObject._Subtree(includeInactive)) yield return go;
        }
        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            foreach (GameObject go in _Subtree(includeInactive)) { Component c = go._Find(type); if (c != null) return c; }
            return Host._PlaceholderPart(this, type);
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            return _Subtree(includeInactive).SelectMany(go => go.GetComponents(type)).ToArray();
        }
        public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
        public Component GetComponentInParent(Type type)
        {
            for (Transform t = _Transform; t != null; t = t._Parent)
                if (t.gameObject.activeInHierarchy) { Component c = t.gameObject._Find(type); if (c != null) return c; }
            return null;
        }
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            for (Transform t = _Transform; t != null; t = t._Parent)
                if (includeInactive || t.gameObject.activeInHierarchy) found.AddRange(t.gameObject.GetComponents<T>());
            return found.ToArray();
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Messages.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, object value) { BroadcastMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
        public void BroadcastMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (GameObject go in _Subtree(false).ToArray()) received |= Messages.Send(go, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver) Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject _GameObject;
        public GameObject gameObject { get { return _GameObject; } }
        public Transform transform { get { return _GameObject != null ? _GameObject.transform : null; } }
        public string tag { get { return _GameObject.tag; } set { _GameObject.tag = value; } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public bool CompareTag(string tag) { return _GameObject.tag == tag; }

        public T GetComponent<T>() { return _GameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return _GameObject.GetComponent(type); }
        public T[] GetComponents<T>() { return _GameObject.GetComponents<T>(); }
        public Component[] GetComponents(Type type) { return _GameObject.GetComponents(type); }
        public T GetComponentInChildren<T>() { return _GameObject.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return _GameObject.GetComponentInChildren<T>(includeInactive); }
        public Component GetComponentInChildren(Type type) { return _GameObject.GetComponentInChildren(type); }
        public T[] GetComponentsInChildren<T>() { return _GameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return _GameObject.GetComponentsInChildren<T>(includeInactive); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return _GameObject.GetComponentsInChildren(type, includeInactive); }
        public T GetComponentInParent<T>() { return _GameObject.GetComponentInParent<T>(); }
        public Component GetComponentInParent(Type type) { return _GameObject.GetComponentInParent(type); }
        public T[] GetComponentsInParent<T>(bool includeInactive = false) { return _GameObject.GetComponentsInParent<T>(includeInactive); }

        public void SendMessage(string methodName) { _GameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { _GameObject.SendMessage(methodName, value); }
        public void SendMessage(string methodName, SendMessageOptions options) { _GameObject.SendMessage(methodName, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { _GameObject.SendMessage(methodName, value, options); }
        public void BroadcastMessage(string methodName) { _GameObject.BroadcastMessage(methodName); }
        public void BroadcastMessage(string methodName, object value) { _GameObject.BroadcastMessage(methodName, value); }
        public void BroadcastMessage(string methodName, object value, SendMessageOptions options) { _GameObject.BroadcastMessage(methodName, value, options); }

        // Lifecycle hooks driven by the host; only MonoBehaviour has messages.
        internal virtual void _Activate() { }
        internal virtual void _Deactivate() { }
        internal virtual void _OnDestroy() { }
    }

    public class Behaviour : Component
    {
        bool _Enabled = true;
        public bool enabled
        {
            get { return _Enabled; }
            set { if (_Enabled == value) return; _Enabled = value; if (_GameObject != null && _GameObject.activeInHierarchy) { if (value) _Activate(); else _Deactivate(); } }
        }
        public bool isActiveAndEnabled { get { return _Enabled && _GameObject != null && _GameObject.activeInHierarchy; } }
    }

    // Local position, rotation and scale under a parent; enumerates its direct children.
    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform _Parent;
        [NonSerialized] internal readonly List<Transform> _Children = new List<Transform>();
        Vector3 _LocalPosition, _LocalScale = Vector3.one;
        Quaternion _LocalRotation = Quaternion.identity;

        internal Transform() { }

        public Vector3 localPosition { get { return _LocalPosition; } set { _LocalPosition = value; } }
        public Quaternion localRotation { get { return _LocalRotation; } set { _LocalRotation = value; } }
        public Vector3 localScale { get { return _LocalScale; } set { _LocalScale = value; } }
        public Vector3 localEulerAngles { get { return _LocalRotation.eulerAngles; } set { _LocalRotation = Quaternion.Euler(value); } }
        public Vector3 position
        {
            get { return _Parent == null ? _LocalPosition : _Parent.TransformPoint(_LocalPosition); }
            set { _LocalPosition = _Parent == null ? value : _Parent.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return _Parent == null ? _LocalRotation : _Parent.rotation * _LocalRotation; }
            set { _LocalRotation = _Parent == null ? value : Quaternion.Inverse(_Parent.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        /// <summary>
        /// The parents' local scales are multiplied component by component, so a parent's rotation
        /// never enters the result.
        /// </summary>
        public Vector3 lossyScale { get { return _Parent == null ? _LocalScale : Vector3.Scale(_Parent.lossyScale, _LocalScale); } }
        public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (p - position), s = lossyScale;
            return new Vector3(s.x != 0 ? local.x / s.x : 0, s.y != 0 ? local.y / s.y : 0, s.z != 0 ? local.z / s.z : 0);
        }

        public Transform parent { get { return _Parent; } set { SetParent(value, true); } }
        public void SetParent(Transform parent) { SetParent(parent, true); }
        // Reparenting keeps the world position by default, and runs OnEnable/OnDisable if activity changes.
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == _Parent) return;
            for (Transform t = parent; t != null; t = t._Parent) if (t == this) { Debug.LogError("Cannot parent " + name + " under itself"); return; }
            bool was = gameObject.activeInHierarchy;
            Vector3 worldPosition = position, worldScale = lossyScale;
            Quaternion worldRotation = rotation;
            if (_Parent != null) _Parent._Children.Remove(this);
            _Parent = parent;
            if (parent != null) parent._Children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition; rotation = worldRotation;
                Vector3 p = parent != null ? parent.lossyScale : Vector3.one;
                _LocalScale = new Vector3(p.x != 0 ? worldScale.x / p.x : 0, p.y != 0 ? worldScale.y / p.y : 0, p.z != 0 ? worldScale.z / p.z : 0);
            }
            Host._ActivityChanged(gameObject, was);
        }
        public Transform root { get { Transform t = this; while (t._Parent != null) t = t._Parent; return t; } }
        public int childCount { get { return _Children.Count; } }
        /// <summary>
        /// An out-of-range index throws the list's ArgumentOutOfRangeException here, whereas the
        /// engine throws its own exception for a child index out of bounds.
        /// </summary>
        public Transform GetChild(int index) { return _Children[index]; }

        // A slash path of child names, inactive children included.
        // Under a placeholder a missing child is added, as the prefab would hold it.
        public Transform Find(string name)
        {
            Transform t = this;
            foreach (string part in name.Split('/'))
            {
                Transform child = t._Children.FirstOrDefault(c => c.name == part);
                if (child == null && t.gameObject._Placeholder && !t.gameObject._Destroyed)
                    child = Host._PlaceholderObject(t.gameObject, part, t.gameObject._PlaceholderDepth + 1).transform;
                if (child == null) return null;
                t = child;
            }
            return t;
        }
        public Transform FindChild(string name) { return Find(name); }

        // Live like the engine's: it indexes the current children.
        public IEnumerator GetEnumerator() { for (int i = 0; i < _Children.Count; i++) yield return _Children[i]; }
    }
}
