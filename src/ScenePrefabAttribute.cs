using System;

/// <summary>
/// Marks a prefab that belongs to a scene (built with the scene or its bundle) rather than to a
/// bundle of its own: such a singleton lives and dies with the scene, and its bundle is not
/// reference-counted as a singleton bundle.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = true)]
public sealed class ScenePrefabAttribute : Attribute
{
}
