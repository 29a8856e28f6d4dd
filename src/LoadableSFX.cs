/*
 * Base for singletons that load one Fabric sound-effect group while they exist. Awake registers
 * WhenDependenciesAreReady with SceneDependencies. That callback loads the assigned group's
 * GameObject under a tag built from this object's name. OnDestroy unloads the group by that tag.
 */
using UnityEngine;

using Fabric;

[
Dependency( typeof( AUDIO_Master ) )
]
public abstract class LoadableSFX<T> : DependableSingleton<T> where T : UnityEngine.Component
{
	const string DEFAULT_PRESET = "Default";
	
	public GroupComponent _SoundFXGroupToDynamicallyLoad;
	
	/// <summary>
	/// This stays null until a load has been issued, and OnDestroy uses it to decide whether
	/// anything needs unloading.
	/// </summary>
	string _loadedTag;
	
	protected LoadableSFX() : base() { }
	
	protected override void Awake()
	{
		base.Awake();
		SingletonBehaviour<SceneDependencies>.Instance.WhenDependenciesReady(WhenDependenciesAreReady);
		Ready();
	}
	
	protected override void OnDestroy()
	{
		if (_loadedTag != null)
		{
			GetFabricManager.Instance().UnloadAsset(_loadedTag);
			_loadedTag = null;
		}
		base.OnDestroy();
	}
	
	void WhenDependenciesAreReady()
	{
		// An object named "Map" yields the tag "AUDIO_Master_SFX Map", so two loaders with the
		// same object name share a tag.
		string loadingTag = "AUDIO_Master_SFX " + name;
		if (_SoundFXGroupToDynamicallyLoad != null)
		{
			GetFabricManager.Instance().LoadAsset(_SoundFXGroupToDynamicallyLoad.gameObject, loadingTag);
			_loadedTag = loadingTag;
		}
	}
}
