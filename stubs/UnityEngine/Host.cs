// Stand-in for the engine's player loop: frames on simulated time, scene loading with placeholders, object creation, copying and destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class Host
    {
        public static float FrameTime = 1f / 30f;
        public static Assembly GameAssembly;
        public static readonly Dictionary<string, string> SceneBehaviours = new Dictionary<string, string>();
        /// The concrete component type (by name) the scene would wire into a field of abstract type, keyed by
        /// "Scene:Class.Field" or "Class.Field". A field the scene's own behaviour fits gets that behaviour.
        public static readonly Dictionary<string, string> FieldTypes = new Dictionary<string, string>();
        /// Where the scene puts a field's part, keyed "Class.Field": "under:Other" (a child of field Other's object),
        /// "on:Other" (on field Other's object; "Other.Part": field Part of that part), "scene:Other" (on the object of the scene behaviour's field Other),
        /// "self" (on the component's own object), "with:Name:Type,Type" (the part gets a child Name with those
        /// components) or "has:Type,Type" (the part holds them).
        public static readonly Dictionary<string, string> FieldPlaces = new Dictionary<string, string>();
        /// How many blank entries the scene puts in a field's array or list, keyed "Scene:Class.Field" or "Class.Field".
        public static readonly Dictionary<string, int> FieldCounts = new Dictionary<string, int>();
        /// Parts the scene holds inactive until the code shows them, keyed "Class.Field" or "Scene:Class.Field".
        public static readonly HashSet<string> InactiveFields = new HashSet<string>();
        /// Parts that stand for prefabs, keyed "Class.Field" or "Scene:Class.Field": kept out of the scene (inactive, never
        /// woken), while their copies come out active.
        public static readonly HashSet<string> PrefabFields = new HashSet<string>();
        /// The animation a part plays each time it is shown, keyed "Class.Field": "SECONDS:Method", the clip's length
        /// and the animation event at its end, which calls Method on the scene's behaviour.
        public static readonly Dictionary<string, string> FieldAnimations = new Dictionary<string, string>();
        /// Behaviours a scene holds beside its own (keyed by scene), each on an object of its name under the scene's root.
        public static readonly Dictionary<string, string[]> SceneParts = new Dictionary<string, string[]>();
        static Component _SceneBehaviour;
        public static event Action<string> SceneLoaded;
        public static string ResourcesPath = AppContext.BaseDirectory + "Resources";

        const int PlaceholderDepth = 4;
        internal static readonly List<GameObject> _Objects = new List<GameObject>();
        static readonly List<MonoBehaviour> _Behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> _Coroutines = new List<Coroutine>();
        static readonly List<Object> _PendingDestroy = new List<Object>();
        internal static string _PendingScene;
        static bool _BackPressed, _InEndOfFrame;
        static int _Suspended;

        // ---- The loop ----

        public static void Start(string sceneName)
        {
            _LoadScene(sceneName);
            Frame();
        }

        // Start of new behaviours, FixedUpdate, Update, coroutines, LateUpdate, end-of-frame coroutines,
        // deferred Destroys, then a pending scene load; then time advances.
        public static void Frame()
        {
            Time.frameCount++;
            Input._BackDown = _BackPressed;
            _BackPressed = false;
            foreach (MonoBehaviour behaviour in _Behaviours.ToArray()) _EnsureStarted(behaviour);
            // FixedUpdate runs exactly once per frame here. The engine runs it on its own fixed
            // timestep, zero or more times in a frame.
            _Pass("FixedUpdate");
            _Pass("Update");
            _StepCoroutines(false);
            _Pass("LateUpdate");
            _StepCoroutines(true);
            while (_PendingDestroy.Count > 0)
            {
                Object[] doomed = _PendingDestroy.ToArray();
                _PendingDestroy.Clear();
                foreach (Object obj in doomed) _DestroyNow(obj);
            }
            if (_PendingScene != null) _LoadScene(_PendingScene);
            Input._BackDown = false;
            // Time moves by the fixed FrameTime each frame, not by real elapsed time as in the
            // engine. Only the scaled clock is multiplied by timeScale; the unscaled clock always
            // gains FrameTime.
            Time._Time += FrameTime * Time.timeScale;
            Time._Unscaled += FrameTime;
            _Objects.RemoveAll(go => go._Destroyed);
            _Behaviours.RemoveAll(behaviour => behaviour._Destroyed);
        }

        public static void Run(float seconds)
        {
            double end = Time._Unscaled + seconds;
            while (Time._Unscaled < end - 1e-6) Frame();
        }

        public static void PressBack() { _BackPressed = true; }

        /// Tilts the phone sideways: Input.acceleration.x reads x until the next tilt.
        public static void Tilt(float x) { Input._TiltX = x; }

        public static IEnumerable<GameObject> Roots { get { return _Objects.Where(go => !go._Destroyed && go.transform._Parent == null).ToList(); } }

        public static GameObject FindActive(string name)
        {
            foreach (GameObject root in Roots)
                foreach (GameObject go in root._Subtree(false))
                    if (go.name == name) return go;
            return null;
        }

        public static void Reset()
        {
            foreach (GameObject root in Roots) _DestroyGameObject(root);
            _Objects.Clear(); _Behaviours.Clear(); _Coroutines.Clear(); _PendingDestroy.Clear();
            _PendingScene = null; _BackPressed = false; Input._BackDown = false; Input._TiltX = 0;
            PlayerPrefs.DeleteAll();
            Time._Time = Time._Unscaled = 0; Time.frameCount = 0; Time.timeScale = 1f;
            Random.Reset();
            Resources._Loaded.Clear();
            Application.loadedLevelName = "";
        }

        static void _EnsureStarted(MonoBehaviour behaviour)
        {
            if (!behaviour._Live || behaviour._Started || behaviour._Destroyed) return;
            behaviour._Started = true;
            Messages.Call(behaviour, "Start");
        }

        static void _Pass(string message)
        {
            foreach (MonoBehaviour behaviour in _Behaviours.ToArray())
            {
                _EnsureStarted(behaviour);
                if (behaviour._Live && !behaviour._Destroyed) Messages.Call(behaviour, message);
            }
        }

        // ---- Scenes ----

        // Ends the scene's objects (not those kept on load), names the level, then builds its root and behaviour.
        internal static void _LoadScene(string scene)
        {
            _PendingScene = null;
            foreach (GameObject old in Roots) if (!old._KeepOnLoad) _DestroyGameObject(old);
            _PendingDestroy.RemoveAll(obj => obj._Destroyed);
            Application.loadedLevelName = scene;
            string typeName;
            if (!SceneBehaviours.TryGetValue(scene, out typeName))
                typeName = (scene.EndsWith("Scene") ? scene.Substring(0, scene.Length - 5) : scene) + "Behaviour";
            Type type = _FindBehaviourType(typeName);
            GameObject root;
            _Suspended++;
            try
            {
                root = new GameObject(scene);
                GameObject camera = _PlaceholderObject(root, "Camera", 1);
                camera.tag = "MainCamera";
                _Attach(camera, typeof(Camera), false);
                if (type == null) Debug.LogError("Scene " + scene + ": no behaviour " + typeName);
                else _Fill(_SceneBehaviour = _Attach(root, type, true), 0);
                string[] parts;
                if (SceneParts.TryGetValue(scene, out parts))
                    foreach (string part in parts) _Fill(_Attach(_PlaceholderObject(root, part, 1), _FindBehaviourType(part), true), 1);
            }
            finally { _Suspended--; }
            // The placeholders (the screen's parts) wake and start before the scene's behaviour that drives them.
            foreach (Component component in root._Components)
                if (component is MonoBehaviour) { _Behaviours.Remove((MonoBehaviour)component); _Behaviours.Add((MonoBehaviour)component); }
            _ActivateTree(root, true);
            if (SceneLoaded != null) SceneLoaded(scene);
        }

        static Type _FindBehaviourType(string name)
        {
            IEnumerable<Assembly> assemblies = GameAssembly != null ? new[] { GameAssembly } : AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly assembly in assemblies)
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                Type found = types.FirstOrDefault(t => (t.Name == name || t.FullName == name) && typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract);
                if (found != null) return found;
            }
            return null;
        }

        // ---- Placeholders: what the scene would have wired ----

        internal static GameObject _PlaceholderObject(GameObject owner, string name, int depth)
        {
            GameObject go = new GameObject(name) { _Placeholder = true, _PlaceholderDepth = depth };
            go.transform._Parent = owner.transform;
            owner.transform._Children.Add(go.transform);
            return go;
        }

        // Each public or [SerializeField] field still null gets a blank placeholder.
        static void _Fill(Component component, int depth)
        {
            if (depth >= PlaceholderDepth) return;
            for (Type t = component.GetType(); t != null && t != typeof(MonoBehaviour) && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    _FillField(component, t, field, depth);
        }

        static void _FillField(Component component, Type t, FieldInfo field, int depth)
        {
            if (!(field.IsPublic || field.IsDefined(typeof(SerializeField))) || field.IsInitOnly || _NotSerialized(field)
                || field.IsDefined(typeof(HideInInspector)) || field.GetValue(component) != null) return;
            string place;
            if (FieldPlaces.TryGetValue(t.Name + "." + field.Name, out place) && !place.StartsWith("with:") && !place.StartsWith("has:"))
            {
                string[] parts = place.Split(':');
                Component owner = parts[0] == "scene" ? _SceneBehaviour : component;
                string[] path = parts.Length > 1 ? parts[1].Split('.') : new string[0];
                FieldInfo other = path.Length > 0 ? owner.GetType().GetField(path[0], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) : null;
                if (other != null) _FillField(owner, other.DeclaringType, other, owner == component ? depth : 0);
                GameObject target = place == "self" ? component.gameObject : other == null ? null : _ObjectOf(_PartOf(other.GetValue(owner), path));
                if (target != null)
                {
                    object part = parts[0] != "under" ? (field.FieldType == typeof(GameObject) ? target : (object)(target._Find(field.FieldType) ?? _Attach(target, field.FieldType, true)))
                        : _Placeholder(target, field.Name, field.FieldType, depth + 1);
                    if (part is Component && parts[0] != "under") _Fill((Component)part, depth + 1);
                    field.SetValue(component, part);
                    return;
                }
            }
            Type fieldType = field.FieldType;
            if (fieldType.IsAbstract && fieldType.IsInstanceOfType(_SceneBehaviour)) { field.SetValue(component, _SceneBehaviour); return; }
            string concrete;
            if (fieldType.IsAbstract && (FieldTypes.TryGetValue(Application.loadedLevelName + ":" + t.Name + "." + field.Name, out concrete)
                || FieldTypes.TryGetValue(t.Name + "." + field.Name, out concrete)))
                fieldType = _FindBehaviourType(concrete) ?? fieldType;
            object value = _Placeholder(component.gameObject, field.Name, fieldType, depth + 1);
            int count;
            if (value is IList && (FieldCounts.TryGetValue(Application.loadedLevelName + ":" + t.Name + "." + field.Name, out count) || FieldCounts.TryGetValue(t.Name + "." + field.Name, out count)))
            {
                Type element = fieldType.IsArray ? fieldType.GetElementType() : fieldType.GetGenericArguments()[0];
                IList items = fieldType.IsArray ? Array.CreateInstance(element, count) : (IList)value;
                for (int i = 0; i < count; i++)
                {
                    object item = _Placeholder(component.gameObject, field.Name + i, element, depth + 1);
                    if (fieldType.IsArray) items[i] = item; else items.Add(item);
                }
                value = items;
            }
            if (value != null) field.SetValue(component, value);
            string clip;
            if (_ObjectOf(value) != null && (InactiveFields.Contains(t.Name + "." + field.Name) || InactiveFields.Contains(Application.loadedLevelName + ":" + t.Name + "." + field.Name)))
                _ObjectOf(value)._ActiveSelf = false;
            if (_ObjectOf(value) != null && (PrefabFields.Contains(t.Name + "." + field.Name) || PrefabFields.Contains(Application.loadedLevelName + ":" + t.Name + "." + field.Name)))
            {
                _ObjectOf(value)._ActiveSelf = false;
                _ObjectOf(value)._Prefab = true;
            }
            if (_ObjectOf(value) != null && FieldAnimations.TryGetValue(t.Name + "." + field.Name, out clip))
            {
                SceneAnimation animation = (SceneAnimation)_Attach(_ObjectOf(value), typeof(SceneAnimation), false);
                animation._Seconds = float.Parse(clip.Split(':')[0], System.Globalization.CultureInfo.InvariantCulture);
                animation._Event = clip.Split(':')[1];
                animation._Receiver = _SceneBehaviour;
            }
            if (place != null && place.StartsWith("has:") && _ObjectOf(value) != null)
                foreach (string typeName in place.Substring(4).Split(',')) _Fill(_Attach(_ObjectOf(value), _FindComponentType(typeName), true), depth + 1);
            if (place != null && place.StartsWith("with:") && _ObjectOf(value) != null)
            {
                string[] parts = place.Split(':');
                GameObject child = _PlaceholderObject(_ObjectOf(value), parts[1], depth + 1);
                foreach (string typeName in parts[2].Split(',')) _Fill(_Attach(child, _FindComponentType(typeName), true), depth + 1);
            }
        }

        // "Other.Part": the part in field Part of field Other's part.
        static object _PartOf(object part, string[] path)
        {
            for (int i = 1; i < path.Length && part != null; i++)
            {
                FieldInfo field = part.GetType().GetField(path[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                part = field == null ? null : field.GetValue(part);
            }
            return part;
        }

        static GameObject _ObjectOf(object part)
        {
            return part is GameObject ? (GameObject)part : part is Component ? ((Component)part).gameObject : null;
        }

        static Type _FindComponentType(string name)
        {
            foreach (Assembly assembly in new[] { GameAssembly, typeof(Object).Assembly })
                if (assembly != null)
                    foreach (Type type in assembly.GetTypes())
                        if (type.Name == name && typeof(Component).IsAssignableFrom(type)) return type;
            throw new ArgumentException("no component type " + name);
        }

        static object _Placeholder(GameObject owner, string name, Type type, int depth)
        {
            if (type == typeof(string)) return "";
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
            if (type.IsAbstract || type.IsInterface || type.IsValueType) return null;
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                GameObject go = _PlaceholderObject(owner, name, depth);
                if (type == typeof(GameObject)) return go;
                if (type == typeof(Transform)) return go.transform;
                Component component = _Attach(go, type, true);
                _Fill(component, depth);
                return component;
            }
            bool creatable = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
            if (typeof(Object).IsAssignableFrom(type) && creatable) { Object asset = (Object)Activator.CreateInstance(type, true); asset.name = name; return asset; }
            if (_SerializableType(type) && !typeof(Delegate).IsAssignableFrom(type) && creatable && type.Assembly != typeof(object).Assembly) return Activator.CreateInstance(type, true);
            return null;
        }

        // On a placeholder (or a copy of one), a missing concrete component is added, as the prefab would hold it.
        internal static Component _PlaceholderPart(GameObject go, Type type)
        {
            if (!go._Placeholder || go._Destroyed || type.IsAbstract || type.IsInterface || !typeof(Component).IsAssignableFrom(type) || type == typeof(Transform)) return null;
            Component component;
            _Suspended++;
            try { component = _Attach(go, type, true); _Fill(component, go._PlaceholderDepth); }
            finally { _Suspended--; }
            if (go.activeInHierarchy) _ActivateTree(go);
            return component;
        }

        // ---- Components and activity ----

        static Component _Attach(GameObject go, Type type, bool withRequired)
        {
            if (withRequired)
                foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
                    foreach (Type needed in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                        if (needed != null && !needed.IsAbstract && go._Find(needed) == null) _Attach(go, needed, true);
            Component component = (Component)Activator.CreateInstance(type, true);
            component._GameObject = go;
            go._Components.Add(component);
            if (component is MonoBehaviour) _Behaviours.Add((MonoBehaviour)component);
            return component;
        }

        internal static Component _AddComponent(GameObject go, Type type, bool activate)
        {
            if (type == typeof(Transform)) return go.transform;
            // As the engine: an object holds one renderer; adding another logs an error and gives null.
            if (typeof(Renderer).IsAssignableFrom(type) && go._Find(typeof(Renderer)) != null)
            {
                Debug.LogError("Can't add component '" + type.Name + "' to " + go.name + " because such a component is already added to the game object!");
                return null;
            }
            int before = go._Components.Count;
            Component component = _Attach(go, type, true);
            if (activate && _Suspended == 0 && go.activeInHierarchy)
                foreach (Component added in go._Components.Skip(before).ToArray()) added._Activate();
            return component;
        }

        internal static void _ActivityChanged(GameObject go, bool was)
        {
            if (_Suspended > 0 || was == go.activeInHierarchy) return;
            if (was) _DeactivateTree(go); else _ActivateTree(go);
        }

        static void _ActivateTree(GameObject go, bool childrenFirst = false)
        {
            if (childrenFirst) _ActivateChildren(go, true);
            foreach (Component component in go._Components.ToArray())
            {
                if (!go.activeInHierarchy) return;
                if (!component._Destroyed) component._Activate();
            }
            if (!childrenFirst) _ActivateChildren(go, false);
        }

        static void _ActivateChildren(GameObject go, bool childrenFirst)
        {
            foreach (Transform child in go.transform._Children.ToArray())
                if (go.activeInHierarchy && child._Parent == go.transform && child.gameObject._ActiveSelf) _ActivateTree(child.gameObject, childrenFirst);
        }

        static void _DeactivateTree(GameObject go)
        {
            foreach (Component component in go._Components.ToArray())
            {
                component._Deactivate();
                if (component is MonoBehaviour) ((MonoBehaviour)component).StopAllCoroutines();
            }
            foreach (Transform child in go.transform._Children.ToArray())
                if (child.gameObject._ActiveSelf) _DeactivateTree(child.gameObject);
        }

        // ---- Destruction ----

        internal static void _Destroy(Object obj)
        {
            if (!obj || obj._DestroyPending) return;
            obj._DestroyPending = true;
            _PendingDestroy.Add(obj);
        }

        internal static void _DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject) _DestroyGameObject((GameObject)obj);
            else if (obj is Transform) Debug.LogError("Destroying the transform component is not allowed.");
            else if (obj is Component)
            {
                Component component = (Component)obj;
                component._OnDestroy();
                component._Destroyed = true;
                component.gameObject._Components.Remove(component);
            }
            else obj._Destroyed = true;
        }

        static void _DestroyGameObject(GameObject go)
        {
            if (go._Destroyed) return;
            foreach (Component component in go._Components.ToArray()) component._OnDestroy();
            foreach (Transform child in go.transform._Children.ToArray()) _DestroyGameObject(child.gameObject);
            foreach (Component component in go._Components) component._Destroyed = true;
            if (go.transform._Parent != null) go.transform._Parent._Children.Remove(go.transform);
            go._Destroyed = true;
        }

        // ---- Copies ----

        // Copies the object's hierarchy and components; references into the copied hierarchy point at the copies.
        internal static Object _Instantiate(Object original)
        {
            if ((object)original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original is Component ? ((Component)original).gameObject : original as GameObject;
            if (source == null) { Object asset = original._CloneAsset(); asset.name = original.name + "(Clone)"; return asset; }
            var map = new Dictionary<Object, Object>();
            GameObject clone;
            _Suspended++;
            try
            {
                clone = _CopyTree(source, null, map);
                if (source._Prefab) clone._ActiveSelf = !(clone._Prefab = false);
                clone.name = source.name + "(Clone)";
                foreach (KeyValuePair<Object, Object> pair in map.ToArray())
                    if (pair.Key is Component && !(pair.Key is Transform)) _CopyFields(pair.Key, pair.Value, map);
            }
            finally { _Suspended--; }
            if (clone.activeInHierarchy) _ActivateTree(clone);
            return original is Component ? map[original] : clone;
        }

        static GameObject _CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name)
            {
                layer = source.layer, tag = source.tag, _ActiveSelf = source._ActiveSelf,
                _Placeholder = source._Placeholder, _PlaceholderDepth = source._PlaceholderDepth, _Prefab = source._Prefab
            };
            Transform from = source.transform, to = copy.transform;
            to.localPosition = from.localPosition; to.localRotation = from.localRotation; to.localScale = from.localScale;
            if (parent != null) { to._Parent = parent; parent._Children.Add(to); }
            map[source] = copy;
            map[from] = to;
            foreach (Component component in source._Components.ToArray())
                if (!(component is Transform) && !component._Destroyed) map[component] = _Attach(copy, component.GetType(), false);
            foreach (Transform child in from._Children.ToArray()) _CopyTree(child.gameObject, to, map);
            return copy;
        }

        static readonly object Skip = new object();
        static bool _NotSerialized(FieldInfo field) { return field.IsDefined(typeof(NonSerializedAttribute), false); }
        static bool _SerializableType(Type type) { return type.IsDefined(typeof(SerializableAttribute), false); }

        // The fields the engine serializes: public or [SerializeField] (and the engine's own state).
        static bool _Serialized(FieldInfo field)
        {
            return !field.IsInitOnly && !_NotSerialized(field)
                && (field.IsPublic || field.IsDefined(typeof(SerializeField)) || field.DeclaringType.Assembly == typeof(Object).Assembly);
        }

        static void _CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!_Serialized(field)) continue;
                    bool engine = field.DeclaringType.Assembly == typeof(Object).Assembly;
                    object value = _CopyValue(field.GetValue(from), field.FieldType, map, depth, engine);
                    if (value != Skip) field.SetValue(to, value);
                }
        }

        static object _CopyValue(object value, Type type, Dictionary<Object, Object> map, int depth, bool engine)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                Object mapped;
                return value != null && map.TryGetValue((Object)value, out mapped) ? mapped : value;
            }
            if (type.IsValueType || type == typeof(string)) return value;
            if (depth > 7) return Skip;
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                // A null array or list stays null in the copy. The engine's serializer would give
                // an empty one instead.
                if (value == null) return null;
                var items = new List<object>();
                foreach (object item in (IEnumerable)value)
                {
                    object copied = _CopyValue(item, element, map, depth + 1, engine);
                    if (copied == Skip) return Skip;
                    items.Add(copied);
                }
                if (type.IsArray) { Array array = Array.CreateInstance(element, items.Count); for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i); return array; }
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in items) list.Add(item);
                return list;
            }
            if (engine) return value;
            if (!_SerializableType(type) || typeof(Delegate).IsAssignableFrom(type) || type.IsInterface || type.Assembly == typeof(object).Assembly) return Skip;
            // A null field of a serializable class stays null in the copy. The engine's serializer
            // would give a new default instance instead.
            if (value == null) return null;
            // The copy takes the value's runtime type. The engine serializes plain fields by their
            // declared type, so a derived instance would be cut back to the base type there.
            Type actual = value.GetType();
            object copy = actual.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(actual, true) : RuntimeHelpers.GetUninitializedObject(actual);
            _CopyFields(value, copy, map, depth + 1);
            return copy;
        }

        // A part's animation: it plays whenever the part is shown and, at its end, sends its event to the scene's behaviour.
        sealed class SceneAnimation : MonoBehaviour
        {
            internal float _Seconds;
            internal string _Event;
            internal Component _Receiver;

            void OnEnable() { StartCoroutine(Play()); }

            IEnumerator Play()
            {
                yield return new WaitForSeconds(_Seconds);
                if (_Receiver) _Receiver.SendMessage(_Event);
            }
        }

        // ---- Coroutines ----

        internal static Coroutine _StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            if (routine == null) { Debug.LogError("Coroutine couldn't be started: no routine"); return null; }
            Coroutine coroutine = new Coroutine { _Owner = owner, _Routine = routine, _MethodName = methodName };
            coroutine._Stack.Push(routine);
            _Coroutines.Add(coroutine);
            _Step(coroutine);
            return coroutine;
        }

        internal static void _StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine coroutine in _Coroutines)
                if (coroutine._Owner == (object)owner && which(coroutine)) coroutine._Done = true;
        }

        static void _StepCoroutines(bool endOfFrame)
        {
            _InEndOfFrame = endOfFrame;
            foreach (Coroutine coroutine in _Coroutines.ToArray())
            {
                if (coroutine._Done) continue;
                if (!coroutine._Owner) { coroutine._Done = true; continue; }
                if (coroutine._EndOfFrame != endOfFrame || Time.frameCount < coroutine._ResumeFrame
                    || (coroutine._Awaited != null && !coroutine._Awaited._Done) || Time._Time + 1e-6 < coroutine._ResumeTime) continue;
                _Step(coroutine);
            }
            _InEndOfFrame = false;
            _Coroutines.RemoveAll(coroutine => coroutine._Done);
        }

        // Runs the coroutine to its next yield: nested enumerators run at once, the rest say when to resume.
        static void _Step(Coroutine coroutine)
        {
            coroutine._Awaited = null;
            coroutine._ResumeTime = 0;
            coroutine._EndOfFrame = false;
            while (!coroutine._Done)
            {
                IEnumerator top = coroutine._Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); coroutine._Done = true; return; }
                if (coroutine._Done) return;
                if (!moved)
                {
                    coroutine._Stack.Pop();
                    if (coroutine._Stack.Count == 0) coroutine._Done = true;
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator) { coroutine._Stack.Push((IEnumerator)yielded); continue; }
                if (yielded is Coroutine)
                {
                    if (((Coroutine)yielded)._Done) continue;
                    coroutine._Awaited = (Coroutine)yielded;
                    coroutine._ResumeFrame = 0;
                    return;
                }
                coroutine._ResumeFrame = Time.frameCount + 1;
                if (yielded is WaitForSeconds) coroutine._ResumeTime = Time._Time + ((WaitForSeconds)yielded)._Seconds;
                else if (yielded is WaitForEndOfFrame) { coroutine._EndOfFrame = true; coroutine._ResumeFrame = _InEndOfFrame ? Time.frameCount + 1 : Time.frameCount; }
                return;
            }
        }
    }
}
