using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// A singleton whose prefab is loaded on demand. Load first loads every [Dependency] and waits for
/// them, then instantiates the prefab named after the class ("Name:prefabs/Name" through the
/// AssetBundleManager, which falls back to Resources). The singleton is ready once its own Awake
/// calls Ready; queued Load and WhenReady callbacks run then, once each. A singleton loaded this
/// way outlives scene changes unless it is marked [ScenePrefab].
/// </summary>
public abstract class DependableSingleton<T> : SingletonBehaviour<T> where T : Component
{
    protected static bool _loading;

    private static bool _ready;
    private static bool _referenced;
    private static readonly List<Action> _readyActions = new List<Action>();

    public static bool IsReady
    {
        get { return _ready && Instance != null; }
    }

    /// <summary>
    /// Loads the singleton if it is not there yet; onComplete runs once it is ready (at once when
    /// it already is).
    /// </summary>
    public static void Load(Action onComplete = null)
    {
        if (IsReady)
        {
            if (onComplete != null)
            {
                onComplete();
            }
            return;
        }

        if (onComplete != null)
        {
            _readyActions.Add(onComplete);
        }

        // Already loading, or already in the scene and not ready yet: Ready will run the callback.
        if (_loading || Instance != null)
        {
            return;
        }

        _loading = true;
        Type[] dependencies = DependableSingleton.DependenciesOf(typeof(T));
        int waiting = dependencies.Length + 1;
        Action dependencyReady = () =>
        {
            if (--waiting == 0)
            {
                InstantiatePrefab();
            }
        };
        foreach (Type dependency in dependencies)
        {
            DependableSingleton.Load(dependency, dependencyReady);
        }
        dependencyReady();
    }

    /// <summary>
    /// Runs the action once the singleton is ready (at once when it already is). Does not load it.
    /// </summary>
    public static new void WhenReady(Action onReady)
    {
        if (IsReady)
        {
            onReady();
            return;
        }
        _readyActions.Add(onReady);
    }

    private static void InstantiatePrefab()
    {
        if (Instance != null)
        {
            return;
        }

        string name = typeof(T).Name;
        GameObject prefab = SelfInstantiatingSingletonBehaviour<AssetBundleManager>.Instance.LoadAsset<GameObject>(name + ":prefabs/" + name);
        if (prefab == null)
        {
            Debug.LogError("DependableSingleton: no prefab for " + name + "; it cannot be loaded.");
            _loading = false;
            return;
        }

        SelfInstantiatingSingletonBehaviour<AssetBundleManager>.Instance.DependableSingletonReferenced(name);
        _referenced = true;

        GameObject go = (GameObject)Instantiate(prefab);
        go.name = name;
        if (!DependableSingleton.IsScenePrefab(typeof(T)))
        {
            DontDestroyOnLoad(go);
        }
        if (Instance == null)
        {
            Debug.LogError("DependableSingleton: the prefab for " + name + " carries no " + name + " component.");
            _loading = false;
        }
    }

    /// <summary>
    /// Marks the singleton ready and runs the queued callbacks. It does not need the object to be
    /// active.
    /// </summary>
    protected void Ready()
    {
        if ((object)Instance != this)
        {
            return;
        }
        _loading = false;
        if (_ready)
        {
            return;
        }
        _ready = true;

        Action[] actions = _readyActions.ToArray();
        _readyActions.Clear();
        foreach (Action action in actions)
        {
            action();
        }
    }

    protected override void OnDestroy()
    {
        bool wasInstance = (object)Instance == this;
        base.OnDestroy();
        if (!wasInstance)
        {
            return;
        }

        // A later Load creates the singleton again.
        _ready = false;
        _loading = false;
        if (_referenced)
        {
            _referenced = false;
            AssetBundleManager manager = SelfInstantiatingSingletonBehaviour<AssetBundleManager>.Instance;
            if (manager != null)
            {
                manager.DependableSingletonUnreferenced(typeof(T).Name);
            }
        }
        DependableSingleton.Destroyed(typeof(T));
    }
}

/// <summary>
/// Helpers that reach a DependableSingleton by its Type.
/// </summary>
public static class DependableSingleton
{
    private static readonly Dictionary<Type, List<Action>> _destroyActions = new Dictionary<Type, List<Action>>();

    /// <summary>
    /// Destroys the singleton of that type; onDestroyed runs once it is gone (at once when there is
    /// none).
    /// </summary>
    public static void Destroy(Type singletonType, Action onDestroyed)
    {
        Component instance = InstanceOf(singletonType);
        if (instance == null)
        {
            if (onDestroyed != null)
            {
                onDestroyed();
            }
            return;
        }

        List<Action> actions;
        if (!_destroyActions.TryGetValue(singletonType, out actions))
        {
            actions = new List<Action>();
            _destroyActions[singletonType] = actions;
        }
        if (onDestroyed != null)
        {
            actions.Add(onDestroyed);
        }
        UnityEngine.Object.Destroy(instance.gameObject);
    }

    internal static void Destroyed(Type singletonType)
    {
        List<Action> actions;
        if (!_destroyActions.TryGetValue(singletonType, out actions))
        {
            return;
        }
        _destroyActions.Remove(singletonType);
        foreach (Action action in actions)
        {
            action();
        }
    }

    /// <summary>
    /// The distinct [Dependency] types of a class, its base classes' included.
    /// </summary>
    internal static Type[] DependenciesOf(Type type)
    {
        return type.GetCustomAttributes(typeof(DependencyAttribute), true)
            .Cast<DependencyAttribute>()
            .Select(attribute => attribute.Dependency)
            .Where(dependency => dependency != null && dependency != type)
            .Distinct()
            .ToArray();
    }

    internal static bool IsScenePrefab(Type type)
    {
        return type.GetCustomAttributes(typeof(ScenePrefabAttribute), true).Length > 0;
    }

    /// <summary>
    /// The closed DependableSingleton&lt;X&gt; base of a type, or null when it is not one.
    /// </summary>
    internal static Type SingletonBaseOf(Type type)
    {
        for (Type t = type; t != null; t = t.BaseType)
        {
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(DependableSingleton<>))
            {
                return t;
            }
        }
        return null;
    }

    /// <summary>
    /// DependableSingleton&lt;X&gt;.Load(onReady) for the singleton type X.
    /// </summary>
    internal static void Load(Type singletonType, Action onReady)
    {
        Type singletonBase = SingletonBaseOf(singletonType);
        if (singletonBase == null)
        {
            Debug.LogError(singletonType.Name + " is named as a dependency but is not a DependableSingleton.");
            onReady();
            return;
        }
        MethodInfo load = singletonBase.GetMethod("Load", BindingFlags.Public | BindingFlags.Static);
        ((Action<Action>)Delegate.CreateDelegate(typeof(Action<Action>), load))(onReady);
    }

    private static Component InstanceOf(Type type)
    {
        for (Type t = type; t != null; t = t.BaseType)
        {
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(SingletonBehaviour<>))
            {
                Component instance = (Component)t.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static).GetValue(null);
                return instance != null ? instance : null;
            }
        }
        return null;
    }
}
