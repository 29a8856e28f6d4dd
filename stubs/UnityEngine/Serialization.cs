// Stand-in for the Unity engine's serialization rules: Instantiate's deep copy and the blank values of placeholder prefabs (engine not available here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;

namespace UnityEngine {

    internal static class Serialized {
        static Dictionary<Type, FieldInfo[]> _cache = new Dictionary<Type, FieldInfo[]>();

        // Fields Unity would serialize: public or [SerializeField], not static/const/readonly/[NonSerialized];
        // declared below the engine's Object/Component/Behaviour/MonoBehaviour/ScriptableObject bases.
        internal static FieldInfo[] Fields(Type type) {
            FieldInfo[] fs;
            if (_cache.TryGetValue(type, out fs)) return fs;
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour)
                    && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType) {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (f.IsInitOnly || f.IsLiteral || (f.Attributes & FieldAttributes.NotSerialized) != 0) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    if (!SerializableType(f.FieldType)) continue;
                    list.Add(f);
                }
            }
            fs = list.ToArray();
            _cache[type] = fs;
            return fs;
        }

        internal static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        internal static bool SerializableType(Type t) {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && SerializableType(t.GetElementType());
            if (IsList(t)) return SerializableType(t.GetGenericArguments()[0]);
            if (t.IsValueType) return !t.IsGenericType || t.Namespace == "UnityEngine";
            if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t) || t == typeof(object)) return false;
            return (t.Attributes & TypeAttributes.Serializable) != 0 && !t.IsGenericType;
        }

        internal static object New(Type t) {
            object o = RuntimeHelpers.GetUninitializedObject(t);
            ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor != null) {
                try { ctor.Invoke(o, null); } catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
            return o;
        }
    }

    // Object.Instantiate: copies the object tree, then the serialized fields of each component; references
    // into the copied tree point at the copies, other references are kept.
    internal static class Cloner {

        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation) {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcRoot = original as GameObject;
            if (srcRoot == null && original is Component) srcRoot = ((Component)original).gameObject;
            if (srcRoot == null) return CloneAsset(original);

            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CopyTree(srcRoot, null, map, pairs);
            root.name = srcRoot.name + "(Clone)";
            foreach (KeyValuePair<Component, Component> p in pairs) CopyFields(p.Key, p.Value, map);

            if (position.HasValue) root.transform.localPosition = position.Value;
            if (rotation.HasValue) root.transform.localRotation = rotation.Value;
            if (!position.HasValue && !ReferenceEquals(srcRoot.transform._parent, null)) {
                root.transform.localPosition = srcRoot.transform.position;
                root.transform.localRotation = srcRoot.transform.rotation;
            }
            if (srcRoot._placeholder) {
                foreach (KeyValuePair<Component, Component> p in pairs) Placeholders.Fill(p.Value);
            }
            foreach (Transform t in root.transform.SelfAndDescendants()) {
                t.gameObject._limbo = false;
                Engine.Register(t.gameObject);
            }
            if (root.activeSelf) Engine.HierarchyActiveChanged(root, true);
            return (Object)map[original];
        }

        static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs) {
            GameObject go = new GameObject(src.name, true);
            map[src] = go;
            map[src.transform] = go.transform;
            go._activeSelf = src._activeSelf;
            go.layer = src.layer;
            go.tag = src.tag;
            go.hideFlags = src.hideFlags;
            go._blank = src._blank;
            Transform t = go.transform;
            t._parent = parent;
            if (parent != null) parent._children.Add(t);
            t.localPosition = src.transform.localPosition;
            t.localRotation = src.transform.localRotation;
            t.localScale = src.transform.localScale;
            foreach (Component c in src._components) {
                if (c is Transform || Object.IsNull(c)) continue;
                Component copy = Engine.CreateComponent(c.GetType(), go);
                if (c is Behaviour) ((Behaviour)copy)._enabled = ((Behaviour)c)._enabled;
                go._components.Add(copy);
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in src.transform._children) CopyTree(child.gameObject, t, map, pairs);
            return go;
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map) {
            foreach (FieldInfo f in Serialized.Fields(src.GetType())) {
                f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
            }
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth) {
            if (v == null) return null;
            Object uo = v as Object;
            if (!ReferenceEquals(uo, null)) {
                object mapped;
                return map.TryGetValue(uo, out mapped) ? mapped : v;
            }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType) return v;
            if (depth > 10) return null;
            if (t.IsArray) {
                Array a = (Array)v;
                Array r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return r;
            }
            if (Serialized.IsList(t)) {
                IList l = (IList)v;
                IList r = (IList)Activator.CreateInstance(t);
                foreach (object e in l) r.Add(CopyValue(e, map, depth + 1));
                return r;
            }
            if (!Serialized.SerializableType(t)) return v;
            object copy = Serialized.New(t);
            foreach (FieldInfo f in Serialized.Fields(t)) f.SetValue(copy, CopyValue(f.GetValue(v), map, depth + 1));
            return copy;
        }

        // Assets (materials, textures, scriptable objects...): a new object with the same serialized fields.
        static Object CloneAsset(Object original) {
            Object copy = (Object)Serialized.New(original.GetType());
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            map[original] = copy;
            CopyFields(original, copy, map);
            copy.name = original.name + "(Clone)";
            return copy;
        }
    }

    // Blank values for the serialized fields a prefab or scene would have wired (placeholder prefabs, scene roots).
    internal static class Placeholders {
        const int MaxDepth = 3;

        internal static void Fill(Component c) { Fill(c, 0, new HashSet<Type>()); }

        // A scriptable object's blank fields (no owner object: component references stay null).
        internal static void FillAsset(ScriptableObject so) { FillFields(so, null, MaxDepth, new HashSet<Type>(), 0); }

        static void Fill(Component c, int depth, HashSet<Type> chain) {
            if (Object.IsNull(c) || c is Transform) return;
            chain.Add(c.GetType());
            FillFields(c, c.gameObject, depth, chain, 0);
            chain.Remove(c.GetType());
        }

        static void FillFields(object target, GameObject owner, int depth, HashSet<Type> chain, int classDepth) {
            foreach (FieldInfo f in Serialized.Fields(target.GetType())) {
                object v = f.GetValue(target);
                if (v is Object ? !Object.IsNull((Object)v) : v != null && !(v is ICollection && ((ICollection)v).Count == 0)) {
                    continue;
                }
                // What the prefab wires to this field, when the game ships it as Assets/Resources/<class>/<field>.*:
                // the text asset itself, or for other fields its JSON (see Wired).
                TextAsset text = HasWiring(target.GetType()) ? Resources.Load(target.GetType().Name + "/" + f.Name, typeof(TextAsset)) as TextAsset : null;
                object blank = Object.IsNull(text) ? Blank(f.FieldType, f.Name, owner, depth, chain, classDepth)
                    : f.FieldType == typeof(TextAsset) ? text : Wired(JToken.Parse(text.text), f.FieldType, f.Name, owner, depth, chain);
                if (blank != null) f.SetValue(target, blank);
            }
        }

        static Dictionary<Type, bool> _hasWiring = new Dictionary<Type, bool>();

        // Whether the game ships a folder of prefab wiring for this class (looked up once per class).
        static bool HasWiring(Type type) {
            bool has;
            if (!_hasWiring.TryGetValue(type, out has)) _hasWiring[type] = has = System.IO.Directory.Exists(System.IO.Path.Combine(PlayerHost.ResourcesPath, type.Name));
            return has;
        }

        static object Blank(Type t, string fieldName, GameObject owner, int depth, HashSet<Type> chain, int classDepth) {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (Serialized.IsList(t)) return Activator.CreateInstance(t);
            if (t.IsValueType) return null;
            if (t == typeof(GameObject)) {
                if (depth >= MaxDepth || owner == null) return null;
                return NewChild(owner, fieldName);
            }
            if (typeof(Component).IsAssignableFrom(t)) {
                // An abstract field type holds the one concrete class the loaded code has for it, if only one.
                if (t.IsAbstract) t = Engine.SoleConcreteType(t) ?? t;
                if (t.IsAbstract || depth >= MaxDepth || chain.Contains(t) || owner == null) return null;
                GameObject child = NewChild(owner, fieldName);
                if (t == typeof(Transform)) return child.transform;
                Component c = child.AddComponent(t);
                if (c != null) Fill(c, depth + 1, chain);
                return c;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(t)) {
                if (t.IsAbstract || classDepth >= 1) return null;
                ScriptableObject so = (ScriptableObject)Serialized.New(t);
                so.name = fieldName;
                FillFields(so, owner, depth, chain, classDepth + 1);
                Engine.MessageAsset(so, "Awake");
                Engine.MessageAsset(so, "OnEnable");
                return so;
            }
            if (typeof(Object).IsAssignableFrom(t)) return Resources.BlankAsset(t, fieldName);
            if (!Serialized.SerializableType(t) || classDepth >= MaxDepth) return null;
            object o = Serialized.New(t);
            FillFields(o, owner, depth, chain, classDepth + 1);
            return o;
        }

        // A JSON object is a child (named "name", else after the field) carrying the class named by "script"
        // (else the field's type) with those serialized field values, the rest blank (for a scriptable object
        // type: a blank asset with those values); an array has one
        // element per item; a string for an asset is the asset of that name, "." for a component the
        // object's own one; a property named after another component class sets that component's fields;
        // other values (vectors, curves) are read as they are, and a null property stays empty.
        static object Wired(JToken j, Type t, string name, GameObject owner, int depth, HashSet<Type> chain) {
            if (j is JArray) {
                Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                IList items = t.IsArray ? (IList)Array.CreateInstance(et, ((JArray)j).Count) : (IList)Activator.CreateInstance(t);
                for (int i = 0; i < ((JArray)j).Count; i++) {
                    object item = Wired(j[i], et, name + i, owner, depth, chain);
                    if (t.IsArray) items[i] = item; else items.Add(item);
                }
                return items;
            }
            if (j.Type == JTokenType.String && (string)j == "." && typeof(Component).IsAssignableFrom(t) && owner != null) {
                return owner.GetComponent(t) ?? owner.AddComponent(t); // a component on the object itself
            }
            if (j.Type == JTokenType.String && t == typeof(AnimationClip)) return AnimationEvents.LoadClip((string)j); // a clip with its shipped length and events
            if (j.Type == JTokenType.String && typeof(Object).IsAssignableFrom(t)) return Resources.BlankAsset(t, (string)j); // an asset by name
            if (j is JObject && typeof(ScriptableObject).IsAssignableFrom(t)) { // an asset: blank, then the values given
                object so = Blank(t, name, owner, depth, chain, 0);
                Wire(so, owner, (JObject)j, depth, chain);
                return so;
            }
            if (!(j is JObject) || owner == null || !typeof(Object).IsAssignableFrom(t)) return j.ToObject(t); // values (vectors, curves) as they are
            GameObject child = NewChild(owner, j["name"] != null ? (string)j["name"] : name);
            Type type = j["script"] != null ? Engine.FindType((string)j["script"], t == typeof(GameObject) ? typeof(Component) : t) : t;
            if (type == typeof(GameObject)) return child;
            Component c = type == typeof(Transform) ? child.transform : child.AddComponent(type);
            Wire(c, child, (JObject)j, depth, chain);
            Fill(c, depth + 1, chain);
            Wire(c, child, new JObject(((JObject)j).Properties().Where(p => p.Value.Type == JTokenType.Null)), depth, chain); // null stays empty
            return t == typeof(GameObject) ? child : (object)c;
        }

        // The target's fields (auto-properties included) from the object's properties; a property named
        // after another component class wires that component of the object go.
        static void Wire(object target, GameObject go, JObject values, int depth, HashSet<Type> chain) {
            foreach (JProperty p in values.Properties()) {
                FieldInfo f = Serialized.Fields(target.GetType()).FirstOrDefault(x => x.Name == p.Name || x.Name == "<" + p.Name + ">k__BackingField");
                Type other = f == null && p.Value is JObject ? Engine.FindType(p.Name, typeof(Component)) : null;
                if (f != null) f.SetValue(target, Wired(p.Value, f.FieldType, p.Name, go, depth + 1, chain));
                else if (other != null) Wire(go.GetComponent(other) ?? go.AddComponent(other), go, (JObject)p.Value, depth, chain);
            }
        }

        static GameObject NewChild(GameObject owner, string name) {
            GameObject go = new GameObject(name, owner._limbo);
            go._blank = true;
            if (!owner._limbo) {
                // Created under its (possibly still inactive) owner before any life cycle runs.
                go._activeSelf = true;
            }
            go.transform.SetParent(owner.transform, false);
            go.layer = owner.layer;
            return go;
        }
    }
}
