// Stand-in for the Unity engine's GameObject (engine not available here).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {

    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object {
        internal List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool _dontDestroyOnLoad;
        internal bool _limbo;       // prefab (or copy being built): not in the scene, no life cycle
        internal bool _placeholder; // root of a placeholder prefab made by Resources.Load
        internal bool _blank;       // blank object standing in for one a prefab would have wired (see Placeholders)
        Transform _transform;
        string _tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false) { }

        public GameObject(string name, params Type[] components) : this(name, false) {
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, bool limbo) {
            this.name = name;
            _limbo = limbo;
            _transform = new Transform();
            _transform._gameObject = this;
            _components.Add(_transform);
            if (!limbo) Engine.Register(this);
        }

        public Transform transform { get { return _transform; } }
        public GameObject gameObject { get { return this; } }

        public int layer { get; set; }

        public string tag {
            get { return _tag; }
            // Any string is accepted as a tag here, and null or empty becomes Untagged; Unity
            // instead throws when the tag is not defined in its tag manager.
            set { _tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        }

        public bool CompareTag(string t) { return _tag == t; }

        public bool activeSelf { get { return _activeSelf; } }

        public bool activeInHierarchy {
            get {
                if (_destroyed || _limbo) return false;
                for (Transform t = _transform; t != null; t = t._parent) {
                    if (!t._gameObject._activeSelf) return false;
                }
                return true;
            }
        }

        [Obsolete] public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

        public bool isStatic { get; set; }

        public void SetActive(bool value) {
            if (_activeSelf == value || _destroyed) return;
            bool before = activeInHierarchy;
            _activeSelf = value;
            bool after = activeInHierarchy;
            if (before != after) Engine.HierarchyActiveChanged(this, after);
        }

        [Obsolete] public void SetActiveRecursively(bool state) {
            foreach (Transform t in _transform.SelfAndDescendants()) t._gameObject.SetActive(state);
        }

        // Components ------------------------------------------------------------------------------

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(string className) {
            Type t = Engine.FindType(className, typeof(Component));
            if (t == null) {
                Debug.LogError("AddComponent: no component type named '" + className + "'");
                return null;
            }
            return AddComponent(t);
        }

        public Component AddComponent(Type componentType) {
            if (_destroyed) return null;
            if (componentType == typeof(Transform)) return _transform;
            if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType)) {
                Debug.LogError("AddComponent: cannot add " + componentType.Name);
                return null;
            }
            foreach (object a in componentType.GetCustomAttributes(typeof(RequireComponent), true)) {
                RequireComponent rc = (RequireComponent)a;
                foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 }) {
                    if (req != null && GetComponent(req) == null && !req.IsAbstract) AddComponent(req);
                }
            }
            Component c = Engine.CreateComponent(componentType, this);
            // A renderer of the placeholder art draws with a blank material, as the art's would with its own.
            if (_blank && c is Renderer && ((Renderer)c)._sharedMaterials.Length == 0) ((Renderer)c)._sharedMaterials = new[] { new Material() };
            _components.Add(c);
            Engine.ComponentAdded(c);
            return c;
        }

        public Component GetComponent(Type type) {
            foreach (Component c in _components) {
                if (!IsNull(c) && type.IsInstanceOfType(c)) return c;
            }
            // A blank stand-in for a wired object carries the script, or the mesh parts and box collider of the art, the code asks it for (added on first ask).
            if (_blank && !_destroyed && (type == typeof(MeshFilter) || type == typeof(MeshRenderer) || type == typeof(Animation) || type == typeof(ParticleSystem) || type == typeof(BoxCollider) || type == typeof(Collider)
                    || typeof(MonoBehaviour).IsAssignableFrom(type) && !type.IsAbstract && !(type.Namespace ?? "").StartsWith("UnityEngine"))) {
                // Its fields are wired before Awake, as a prefab's are.
                Component added = Engine.CreateComponent(type == typeof(Collider) ? typeof(BoxCollider) : type, this);
                _components.Add(added);
                Placeholders.Fill(added);
                Engine.ComponentAdded(added);
                return added;
            }
            return null;
        }

        public T GetComponent<T>() {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(string type) {
            foreach (Component c in _components) {
                if (!IsNull(c) && c.GetType().Name == type) return c;
            }
            return null;
        }

        public Component[] GetComponents(Type type) {
            List<Component> list = new List<Component>();
            CollectComponents(type, list, false, true);
            return list.ToArray();
        }

        public T[] GetComponents<T>() { return Cast<T>(GetComponents(typeof(T))); }

        internal void CollectComponents(Type type, List<Component> list, bool recurse, bool includeInactive) {
            if (!includeInactive && !activeInHierarchy) {
                if (!recurse) return;
            } else {
                foreach (Component c in _components) {
                    if (!IsNull(c) && type.IsInstanceOfType(c)) list.Add(c);
                }
            }
            if (!recurse) return;
            foreach (Transform child in _transform._children.ToArray()) {
                child._gameObject.CollectComponents(type, list, true, includeInactive);
            }
        }

        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }

        public Component GetComponentInChildren(Type type, bool includeInactive) {
            List<Component> list = new List<Component>();
            CollectComponents(type, list, true, includeInactive);
            return list.Count > 0 ? list[0] : null;
        }

        public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T), false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }

        public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive) {
            List<Component> list = new List<Component>();
            CollectComponents(type, list, true, includeInactive);
            return list.ToArray();
        }

        public T[] GetComponentsInChildren<T>() { return Cast<T>(GetComponentsInChildren(typeof(T), false)); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return Cast<T>(GetComponentsInChildren(typeof(T), includeInactive)); }

        public Component GetComponentInParent(Type type) {
            for (Transform t = _transform; t != null; t = t._parent) {
                if (!t._gameObject.activeInHierarchy) continue;
                Component c = t._gameObject.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }

        public Component[] GetComponentsInParent(Type type, bool includeInactive = false) {
            List<Component> list = new List<Component>();
            for (Transform t = _transform; t != null; t = t._parent) {
                t._gameObject.CollectComponents(type, list, false, includeInactive);
            }
            return list.ToArray();
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false) { return Cast<T>(GetComponentsInParent(typeof(T), includeInactive)); }

        internal static T[] Cast<T>(Component[] cs) {
            T[] r = new T[cs.Length];
            for (int i = 0; i < cs.Length; i++) r[i] = (T)(object)cs[i];
            return r;
        }

        // Unity 4 shortcut properties.
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }

        // Messages ------------------------------------------------------------------------------

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        public void SendMessage(string methodName, object value, SendMessageOptions options) {
            bool received = Engine.Send(this, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver) {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
            bool received = false;
            for (Transform t = _transform; t != null; t = t._parent) received |= Engine.Send(t._gameObject, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) {
            bool received = false;
            foreach (Transform t in _transform.SelfAndDescendants()) {
                if (t._gameObject.activeInHierarchy) received |= Engine.Send(t._gameObject, methodName, parameter);
            }
            if (!received && options == SendMessageOptions.RequireReceiver) Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }

        // Finding ------------------------------------------------------------------------------

        public static GameObject Find(string name) {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.IndexOf('/') >= 0) {
                bool rooted = name[0] == '/';
                string path = name.TrimStart('/');
                string first = path.Split('/')[0];
                string rest = path.Length > first.Length ? path.Substring(first.Length + 1) : null;
                foreach (GameObject go in Engine.SceneObjects()) {
                    if (go.name != first || !go.activeInHierarchy) continue;
                    if (rooted && go._transform._parent != null) continue;
                    if (rest == null) return go;
                    Transform t = go._transform.Find(rest);
                    if (t != null && t._gameObject.activeInHierarchy) return t._gameObject;
                }
                return null;
            }
            foreach (GameObject go in Engine.SceneObjects()) {
                if (go.name == name && go.activeInHierarchy) return go;
            }
            return null;
        }

        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }

        public static GameObject FindGameObjectWithTag(string tag) {
            GameObject[] all = FindGameObjectsWithTag(tag);
            return all.Length > 0 ? all[0] : null;
        }

        /// <summary>
        /// A tag that no object carries gives an empty array here, null included, since no tag is
        /// ever null; Unity throws for a tag that is not defined. The first match that
        /// FindGameObjectWithTag returns follows the order of Engine.SceneObjects.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject go in Engine.SceneObjects()) {
                if (go._tag == tag && go.activeInHierarchy) list.Add(go);
            }
            return list.ToArray();
        }
    }
}
