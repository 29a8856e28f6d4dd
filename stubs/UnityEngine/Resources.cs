// Stand-in for the Unity engine's Resources and AssetBundle (engine not available here): text assets from Assets/Resources, blank art, placeholder prefabs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine {

    public static class Resources {
        static Dictionary<string, Object> _cache = new Dictionary<string, Object>();

        internal static void Reset() { _cache.Clear(); }

        static readonly string[] TextExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml", ".fnt" };

        // The file under Assets/Resources for a path given without extension (text-like extensions first).
        static string FindFile(string path) {
            string root = PlayerHost.ResourcesPath;
            string full = Path.Combine(root, path.Replace('\\', '/'));
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            string stem = Path.GetFileName(full);
            string[] files = Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == stem && !f.EndsWith(".meta")).ToArray();
            return files.OrderBy(f => Array.IndexOf(TextExtensions, Path.GetExtension(f).ToLowerInvariant()) is int i && i >= 0 ? i : 99).FirstOrDefault();
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type systemTypeInstance) {
            if (path == null) return null;
            Type type = systemTypeInstance ?? typeof(Object);
            string key = path + "|" + type.FullName;
            Object cached;
            if (_cache.TryGetValue(key, out cached) && !Object.IsNull(cached)) return cached;
            Object o = LoadUncached(path, type);
            if (!Object.IsNull(o)) _cache[key] = o;
            return o;
        }

        static Object LoadUncached(string path, Type type) {
            string name = Path.GetFileName(path);
            string file = FindFile(path);
            if (type == typeof(TextAsset) || ((type == typeof(Object)) && file != null && IsTextFile(file))) {
                return file == null ? null : new TextAsset(name, File.ReadAllBytes(file));
            }
            // Without a matching file, Object and GameObject still get a placeholder prefab,
            // component types get one on such a prefab, and other types get a blank asset, unlike
            // Unity, where Load returns null when nothing exists at the path.
            if (type == typeof(Object) || type == typeof(GameObject)) return Prefab(path);
            if (typeof(Component).IsAssignableFrom(type)) {
                GameObject prefab = Prefab(path);
                Component c = prefab.GetComponent(type);
                if (c == null && !type.IsAbstract) {
                    c = prefab.AddComponent(type);
                    Placeholders.Fill(c);
                }
                return c;
            }
            return BlankAsset(type, name);
        }

        static bool IsTextFile(string file) {
            return Array.IndexOf(TextExtensions, Path.GetExtension(file).ToLowerInvariant()) >= 0;
        }

        // Blank art of the asked type (textures, materials, fonts, audio clips...); scriptable objects get their blank fields.
        internal static Object BlankAsset(Type type, string name) {
            if (type.IsAbstract) {
                if (type == typeof(Texture)) type = typeof(Texture2D);
                else return null;
            }
            if (!typeof(Object).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject)) return null;
            if (type == typeof(Object)) return null;
            Object o;
            if (typeof(ScriptableObject).IsAssignableFrom(type)) {
                ScriptableObject so = (ScriptableObject)Serialized.New(type);
                Placeholders.FillAsset(so);
                Engine.MessageAsset(so, "Awake");
                Engine.MessageAsset(so, "OnEnable");
                o = so;
            } else {
                o = (Object)Serialized.New(type);
            }
            o.name = name ?? "";
            return o;
        }

        // Placeholder prefab named like the file, with the game's MonoBehaviour of that class name (kept out of the scene).
        static GameObject Prefab(string path) {
            string key = path + "|prefab";
            Object cached;
            if (_cache.TryGetValue(key, out cached) && !Object.IsNull(cached)) return (GameObject)cached;
            string name = Path.GetFileName(path);
            GameObject go = new GameObject(name, true);
            go._placeholder = true;
            go._blank = true; // like a blank child, it carries the art's parts the code asks for
            string cls = name;
            foreach (string suffix in new[] { "_portrait", "_landscape", "_Portrait", "_Landscape" }) {
                if (cls.EndsWith(suffix)) { cls = cls.Substring(0, cls.Length - suffix.Length); break; }
            }
            Type t = Engine.FindType(cls, typeof(MonoBehaviour));
            if (t != null) {
                Component c = go.AddComponent(t);
                Placeholders.Fill(c);
            }
            _cache[key] = go;
            return go;
        }

        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }

        public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }

        public static Object[] LoadAll(string path, Type systemTypeInstance) {
            string dir = Path.Combine(PlayerHost.ResourcesPath, path ?? "");
            List<Object> list = new List<Object>();
            if (Directory.Exists(dir)) {
                foreach (string f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)) {
                    if (f.EndsWith(".meta")) continue;
                    string rel = Path.GetRelativePath(PlayerHost.ResourcesPath, f).Replace('\\', '/');
                    rel = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
                    Object o = Load(rel, systemTypeInstance);
                    if (!Object.IsNull(o) && systemTypeInstance.IsInstanceOfType(o)) list.Add(o);
                }
            }
            Array arr = Array.CreateInstance(systemTypeInstance, list.Count);
            for (int i = 0; i < list.Count; i++) arr.SetValue(list[i], i);
            return (Object[])arr;
        }

        /// <summary>
        /// Does nothing, unlike Unity, which frees the asset from memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }

        /// <summary>
        /// Returns an operation that is already done and unloads nothing, unlike Unity.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { _isDone = true }; }

        public static Object[] FindObjectsOfTypeAll(Type type) { return Object.FindObjectsOfType(type); }
    }

    public sealed class AssetBundle : Object {
        internal string _source;
        public AssetBundle() { }

        /// <summary>
        /// Always null, unlike Unity, which gives the bundle's main asset.
        /// </summary>
        public Object mainAsset { get { return null; } }

        // Assets of a bundle are looked up like Resources (the bundle's content is not available here).
        public Object Load(string name) { return Resources.Load(name); }
        public Object Load(string name, Type type) { return Resources.Load(name, type); }
        public T Load<T>(string name) where T : Object { return Resources.Load<T>(name); }
        public Object LoadAsset(string name) { return Load(name); }
        public Object LoadAsset(string name, Type type) { return Load(name, type); }
        public T LoadAsset<T>(string name) where T : Object { return Load<T>(name); }
        /// <summary>
        /// Always true, unlike Unity, which says whether the bundle holds an asset of that name.
        /// </summary>
        public bool Contains(string name) { return true; }
        public void Unload(bool unloadAllLoadedObjects) { _destroyed = true; }

        public static AssetBundle CreateFromFile(string path) { return File.Exists(path) ? new AssetBundle { _source = path } : null; }
        /// <summary>
        /// Any non-null byte array gives an empty bundle without reading the bytes, unlike Unity,
        /// which builds the bundle from them.
        /// </summary>
        public static AssetBundle CreateFromMemoryImmediate(byte[] binary) { return binary != null ? new AssetBundle() : null; }
    }
}
