// Stand-in for the Unity engine's run-time core: object registry, life cycle, frame loop, scene loading (engine not available here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine {

    internal static class Engine {
        static List<GameObject> _objects = new List<GameObject>();
        static List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        static List<MonoBehaviour> _pendingStart = new List<MonoBehaviour>();
        class PendingDestroy { public Object obj; public float due; }
        static List<PendingDestroy> _destroyQueue = new List<PendingDestroy>();
        class PendingLoad { public string name; public bool additive; public AsyncOperation op; }
        static List<PendingLoad> _pendingLoads = new List<PendingLoad>();
        static List<GameObject> _buildingRoots;

        const BindingFlags AllInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static void Reset() {
            // Every object goes the way Unity's quit takes it (OnDisable, OnDestroy), so the game's singletons let go of it.
            foreach (GameObject go in _objects.ToArray()) {
                if (!go._destroyed && go.transform._parent == null) DestroyNow(go);
            }
            _objects.Clear();
            _behaviours.Clear();
            _pendingStart.Clear();
            _destroyQueue.Clear();
            _pendingLoads.Clear();
            _buildingRoots = null;
            Scheduler.Reset();
        }

        // Registry ----------------------------------------------------------------------------

        internal static void Register(GameObject go) { _objects.Add(go); }

        internal static GameObject[] SceneObjects() {
            return _objects.Where(g => !g._destroyed && !g._limbo).ToArray();
        }

        internal static GameObject[] Roots() {
            return _objects.Where(g => !g._destroyed && !g._limbo && g.transform._parent == null).ToArray();
        }

        static Dictionary<string, Type> _typeCache = new Dictionary<string, Type>();

        // The non-abstract, non-generic classes deriving from baseType in the loaded code (not the framework's).
        static IEnumerable<Type> ConcreteTypes(Type baseType) {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
                string an = a.GetName().Name;
                if (a.IsDynamic || an.StartsWith("System") || an.StartsWith("Microsoft") || an == "netstandard" || an == "mscorlib") continue;
                Type[] types;
                try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type t in types) {
                    if (!t.IsAbstract && !t.IsGenericTypeDefinition && baseType.IsAssignableFrom(t)) yield return t;
                }
            }
        }

        /// <summary>The only non-abstract class deriving from baseType in the loaded code, or null.</summary>
        internal static Type SoleConcreteType(Type baseType) {
            string key = baseType.FullName + ":concrete";
            Type found;
            if (_typeCache.TryGetValue(key, out found)) return found;
            List<Type> candidates = ConcreteTypes(baseType).ToList();
            found = candidates.Count == 1 ? candidates[0] : null;
            _typeCache[key] = found;
            return found;
        }

        // Finds a type by class name among the loaded assemblies (exact case first, then ignoring case).
        internal static Type FindType(string name, Type baseType) {
            string key = baseType.FullName + ":" + name;
            Type found;
            if (_typeCache.TryGetValue(key, out found)) return found;
            List<Type> candidates = ConcreteTypes(baseType).Where(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase) || t.FullName == name).ToList();
            found = candidates.FirstOrDefault(t => t.Name == name || t.FullName == name) ?? candidates.FirstOrDefault();
            if (found != null) _typeCache[key] = found;
            return found;
        }

        internal static Component CreateComponent(Type type, GameObject go) {
            Component c = (Component)RuntimeHelpers.GetUninitializedObject(type);
            c._gameObject = go;
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            try {
                if (ctor != null) ctor.Invoke(c, null);
            } catch (TargetInvocationException e) {
                Debug.LogException(e.InnerException ?? e);
            }
            c._gameObject = go;
            return c;
        }

        // Life cycle -----------------------------------------------------------------------------

        static Dictionary<(Type, string, int), MethodInfo> _methods = new Dictionary<(Type, string, int), MethodInfo>();

        // The most derived method of that name (any visibility) taking argCount parameters, or null.
        internal static MethodInfo FindMethod(Type type, string name, int argCount) {
            (Type, string, int) key = (type, name, argCount);
            MethodInfo m;
            if (_methods.TryGetValue(key, out m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType) {
                foreach (MethodInfo mi in t.GetMethods(AllInstance)) {
                    if (mi.Name == name && !mi.IsGenericMethodDefinition && (argCount < 0 || mi.GetParameters().Length == argCount)) { m = mi; break; }
                }
                if (m != null) break;
            }
            _methods[key] = m;
            return m;
        }

        static object Invoke(MethodInfo m, object target, object[] args) {
            try {
                return m.Invoke(target, args);
            } catch (TargetInvocationException e) {
                Debug.LogException(e.InnerException ?? e);
            } catch (ArgumentException e) {
                Debug.LogException(e);
            }
            return null;
        }

        // Calls a life-cycle message if the behaviour declares it; an IEnumerator result runs as a coroutine.
        internal static void Message(MonoBehaviour mb, string name, params object[] args) {
            MethodInfo m = FindMethod(mb.GetType(), name, args.Length);
            if (m == null) return;
            object r = Invoke(m, mb, args.Length == 0 ? null : args);
            IEnumerator e = r as IEnumerator;
            if (e != null && !Object.IsNull(mb) && mb.gameObject.activeInHierarchy) mb.StartCoroutine(e);
        }

        internal static void MessageAsset(Object asset, string name) {
            MethodInfo m = FindMethod(asset.GetType(), name, 0);
            if (m != null) Invoke(m, asset, null);
        }

        // SendMessage: the method with that name on every MonoBehaviour of the object (0 or 1 argument).
        internal static bool Send(GameObject go, string method, object value) {
            bool received = false;
            foreach (Component c in go._components.ToArray()) {
                MonoBehaviour mb = c as MonoBehaviour;
                if (Object.IsNull(mb)) continue;
                MethodInfo m = FindMethod(mb.GetType(), method, 1);
                object[] args = new object[] { value };
                if (m == null || (value != null && !m.GetParameters()[0].ParameterType.IsInstanceOfType(value))) {
                    m = FindMethod(mb.GetType(), method, 0);
                    args = null;
                }
                if (m == null) continue;
                received = true;
                object r = Invoke(m, mb, args);
                if (r is IEnumerator && mb.gameObject.activeInHierarchy) mb.StartCoroutine((IEnumerator)r);
            }
            return received;
        }

        internal static void CallMethod(MonoBehaviour mb, string method, object value, bool logMissing) {
            MethodInfo m = value != null ? FindMethod(mb.GetType(), method, 1) : FindMethod(mb.GetType(), method, 0);
            if (m == null) {
                if (logMissing) Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + method + " couldn't be called.");
                return;
            }
            Invoke(m, mb, value != null ? new[] { value } : null);
        }

        internal static IEnumerator InvokeForEnumerator(MonoBehaviour mb, string method, object value) {
            MethodInfo m = value != null ? FindMethod(mb.GetType(), method, 1) : (FindMethod(mb.GetType(), method, 0) ?? FindMethod(mb.GetType(), method, 1));
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType)) return null;
            object[] args = m.GetParameters().Length == 1 ? new[] { value } : null;
            return Invoke(m, mb, args) as IEnumerator;
        }

        static void Awake(MonoBehaviour mb) {
            if (mb._awoken) return;
            mb._awoken = true;
            _behaviours.Add(mb);
            Message(mb, "Awake");
        }

        static void Enable(MonoBehaviour mb) {
            Message(mb, "OnEnable");
            if (!mb._started && !mb._startQueued) { mb._startQueued = true; _pendingStart.Add(mb); }
        }

        internal static void ComponentAdded(Component c) {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null || !c.gameObject.activeInHierarchy) return;
            Awake(mb);
            if (!Object.IsNull(mb) && mb._enabled && mb.gameObject.activeInHierarchy) Enable(mb);
        }

        internal static void HierarchyActiveChanged(GameObject root, bool nowActive) {
            if (root._limbo) return;
            foreach (Transform t in root.transform.SelfAndDescendants().ToArray()) {
                GameObject go = t.gameObject;
                if (go._destroyed || go.activeInHierarchy != nowActive) continue;
                foreach (Component c in go._components.ToArray()) {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (Object.IsNull(mb)) continue;
                    if (nowActive) {
                        if (!go.activeInHierarchy) break;
                        Awake(mb);
                        if (!Object.IsNull(mb) && mb._enabled && go.activeInHierarchy) Enable(mb);
                    } else {
                        Scheduler.StopAll(mb);
                        if (mb._awoken && mb._enabled) Message(mb, "OnDisable");
                    }
                }
            }
        }

        internal static void EnabledChanged(Behaviour b) {
            MonoBehaviour mb = b as MonoBehaviour;
            if (mb == null || !mb._awoken || mb._destroyed || !mb.gameObject.activeInHierarchy) return;
            if (mb._enabled) Enable(mb); else Message(mb, "OnDisable");
        }

        static void RunStarts() {
            while (_pendingStart.Count > 0) {
                MonoBehaviour[] batch = _pendingStart.ToArray();
                _pendingStart.Clear();
                foreach (MonoBehaviour mb in batch) {
                    mb._startQueued = false;
                    if (mb._started || Object.IsNull(mb)) continue;
                    if (!mb._enabled || !mb.gameObject.activeInHierarchy || DestroyedThisFrame(mb)) continue;
                    mb._started = true;
                    Message(mb, "Start");
                }
            }
        }

        static void RunMessage(string name) {
            foreach (MonoBehaviour mb in _behaviours.ToArray()) {
                if (Object.IsNull(mb) || !mb._started || !mb._enabled || !mb.gameObject.activeInHierarchy) continue;
                MethodInfo m = FindMethod(mb.GetType(), name, 0);
                if (m != null) Invoke(m, mb, null);
            }
        }

        internal static void SendToAll(string name, params object[] args) {
            foreach (MonoBehaviour mb in _behaviours.ToArray()) {
                if (Object.IsNull(mb) || !mb.gameObject.activeInHierarchy) continue;
                Message(mb, name, args);
            }
        }

        // Destroy -----------------------------------------------------------------------------

        // A behaviour destroyed before its first frame (e.g. a duplicate singleton in Awake) never starts.
        static bool DestroyedThisFrame(MonoBehaviour mb) {
            foreach (PendingDestroy p in _destroyQueue) {
                if (p.due == float.MinValue && (ReferenceEquals(p.obj, mb) || ReferenceEquals(p.obj, mb.gameObject))) return true;
            }
            return false;
        }

        internal static void QueueDestroy(Object obj, float t) {
            _destroyQueue.Add(new PendingDestroy { obj = obj, due = t > 0f ? Time.time + t : float.MinValue });
        }

        static void RunDestroyQueue() {
            foreach (PendingDestroy p in _destroyQueue.ToArray()) {
                if (p.due > Time.time) continue;
                _destroyQueue.Remove(p);
                DestroyNow(p.obj);
            }
        }

        internal static void DestroyNow(Object obj) {
            if (Object.IsNull(obj)) return;
            GameObject go = obj as GameObject;
            if (go != null) { DestroyGameObject(go); return; }
            Component c = obj as Component;
            if (c is Transform) {
                Debug.LogError("Destroying the transform component is not allowed.");
                return;
            }
            if (c != null) {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null) {
                    Scheduler.StopAll(mb);
                    Scheduler.CancelInvoke(mb, null);
                    if (mb._awoken && mb._enabled && mb.gameObject.activeInHierarchy) Message(mb, "OnDisable");
                    if (mb._awoken) Message(mb, "OnDestroy");
                    _behaviours.Remove(mb);
                }
                c._destroyed = true;
                if (c.gameObject != null) c.gameObject._components.Remove(c);
                return;
            }
            obj._destroyed = true;
        }

        static void DestroyGameObject(GameObject root) {
            Transform[] all = root.transform.SelfAndDescendants().ToArray();
            List<MonoBehaviour> mbs = new List<MonoBehaviour>();
            foreach (Transform t in all) {
                foreach (Component c in t.gameObject._components) if (c is MonoBehaviour && !c._destroyed) mbs.Add((MonoBehaviour)c);
            }
            foreach (MonoBehaviour mb in mbs) {
                Scheduler.StopAll(mb);
                Scheduler.CancelInvoke(mb, null);
                if (mb._awoken && mb._enabled && mb.gameObject.activeInHierarchy) Message(mb, "OnDisable");
            }
            foreach (MonoBehaviour mb in mbs) {
                if (mb._awoken) Message(mb, "OnDestroy");
                _behaviours.Remove(mb);
            }
            if (root.transform._parent != null) root.transform._parent._children.Remove(root.transform);
            foreach (Transform t in all) {
                foreach (Component c in t.gameObject._components) c._destroyed = true;
                t.gameObject._destroyed = true;
                _objects.Remove(t.gameObject);
            }
        }

        // Scenes -------------------------------------------------------------------------------

        internal static string LoadedLevelName = "";
        internal static int LoadedLevel = -1;

        internal static AsyncOperation QueueLoad(string name, bool additive) {
            AsyncOperation op = new AsyncOperation();
            _pendingLoads.Add(new PendingLoad { name = name, additive = additive, op = op });
            return op;
        }

        internal static bool IsBuildingScene { get { return _buildingRoots != null; } }

        internal static void AddBuildingRoot(GameObject go) { if (_buildingRoots != null) _buildingRoots.Add(go); }

        /// <summary>
        /// Here every queued load runs to completion in one go, one after another, at the start of
        /// the next frame, and each operation is marked done at once. Unity instead loads in the
        /// background over later frames.
        /// </summary>
        static void RunPendingLoads() {
            while (_pendingLoads.Count > 0) {
                PendingLoad p = _pendingLoads[0];
                _pendingLoads.RemoveAt(0);
                LoadScene(p.name, p.additive);
                p.op._isDone = true;
            }
        }

        internal static void LoadScene(string name, bool additive) {
            int index = PlayerHost.SceneIndex(name);
            if (PlayerHost.SceneLoader == null || index < 0) {
                Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            if (!additive) {
                foreach (GameObject go in Roots()) {
                    if (!go._dontDestroyOnLoad) DestroyNow(go);
                }
                foreach (PendingDestroy p in _destroyQueue.ToArray()) {
                    if (Object.IsNull(p.obj)) _destroyQueue.Remove(p);
                }
                LoadedLevelName = name;
                LoadedLevel = index;
                Time._levelLoadTime = Time.time;
            }
            Debug.Log("[Player] loading scene " + name + (additive ? " (additive)" : ""));
            List<GameObject> roots = new List<GameObject>();
            _buildingRoots = roots;
            try {
                if (!PlayerHost.SceneLoader(name)) Debug.LogError("Level '" + name + "' couldn't be loaded: the player has no such scene.");
            } catch (Exception e) {
                Debug.LogException(e);
            } finally {
                _buildingRoots = null;
            }
            foreach (GameObject go in roots) {
                if (!go._destroyed) go.SetActive(true);
            }
            SendToAll("OnLevelWasLoaded", index);
        }

        // Frame ----------------------------------------------------------------------------------

        internal static void RunFrame() {
            Handheld.EndMovie();
            Time.Advance();
            Input.BeginFrame();
            RunPendingLoads();
            RunStarts();
            // This loop never sends FixedUpdate, unlike Unity, which calls it at the fixed physics
            // step. OnGUI also runs just once per frame here, while Unity may call it several
            // times a frame, once for each GUI event.
            RunMessage("Update");
            AnimationEvents.Tick();
            Scheduler.RunPhase(false);
            Scheduler.RunInvokes();
            RunMessage("LateUpdate");
            RunMessage("OnGUI");
            Scheduler.RunPhase(true);
            RunDestroyQueue();
            Input.EndFrame();
        }

        internal static int BehaviourCount { get { return _behaviours.Count; } }
    }
}
