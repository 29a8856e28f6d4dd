using System;

/// <summary>
/// [Dependency(typeof(X))] on a DependableSingleton: X is loaded, and must have called Ready, before
/// this singleton's prefab is instantiated (or, for a singleton placed in a scene, before the
/// scene's dependencies count as ready). Inherited, and several may be given.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
public sealed class DependencyAttribute : Attribute
{
    public DependencyAttribute(Type dependency)
    {
        Dependency = dependency;
    }

    public Type Dependency { get; private set; }
}
