using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// One per scene. It loads what the scene needs: every [Dependency] of the behaviours placed in
/// the scene, plus the singleton classes named in _Dependencies, and runs the queued
/// WhenDependenciesReady actions once all of them are ready (at once for later callers). Scene
/// objects subscribe from their Awake; loading starts in Start, once the whole scene is awake.
/// Dispose releases the singleton references the scene took.
/// </summary>
public class SceneDependencies : SingletonBehaviour<SceneDependencies>, IDisposable
{
    [SerializeField]
    private List<string> _Dependencies = new List<string>();

    private readonly List<Action> _readyActions = new List<Action>();
    private readonly List<string> _references = new List<string>();
    private bool _started;
    private bool _ready;

    public void WhenDependenciesReady(Action onReady)
    {
        if (_ready)
        {
            onReady();
            return;
        }
        _readyActions.Add(onReady);
    }

    private void Start()
    {
        if (_started)
        {
            return;
        }
        _started = true;

        List<Type> dependencies = new List<Type>();
        foreach (string className in _Dependencies)
        {
            Type type = typeof(SceneDependencies).Assembly.GetType(className);
            if (type == null)
            {
                Debug.LogError("SceneDependencies: no class " + className + " to load.");
                continue;
            }
            dependencies.Add(type);
        }
        foreach (MonoBehaviour behaviour in FindObjectsOfType<MonoBehaviour>())
        {
            dependencies.AddRange(DependableSingleton.DependenciesOf(behaviour.GetType()));
        }
        dependencies = dependencies.Distinct().ToList();

        int waiting = dependencies.Count + 1;
        Action dependencyReady = () =>
        {
            if (--waiting == 0)
            {
                AllReady();
            }
        };
        AssetBundleManager manager = SelfInstantiatingSingletonBehaviour<AssetBundleManager>.Instance;
        foreach (Type dependency in dependencies)
        {
            manager.DependableSingletonReferenced(dependency.Name);
            _references.Add(dependency.Name);
            DependableSingleton.Load(dependency, dependencyReady);
        }
        dependencyReady();
    }

    private void AllReady()
    {
        if (this == null || _ready)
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

    /// <summary>
    /// Releases the references on the scene's singletons; safe to call more than once.
    /// </summary>
    public void Dispose()
    {
        if (_references.Count == 0)
        {
            return;
        }
        AssetBundleManager manager = SelfInstantiatingSingletonBehaviour<AssetBundleManager>.Instance;
        foreach (string name in _references)
        {
            if (manager != null)
            {
                manager.DependableSingletonUnreferenced(name);
            }
        }
        _references.Clear();
    }

    protected override void OnDestroy()
    {
        Dispose();
        base.OnDestroy();
    }
}
