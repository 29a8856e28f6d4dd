////////// READ ME //////////
///
///	DO NOT ADD ANYTHING TO THIS LIST UNLESS IT IS A GROUP ON THE AUDIO_MASTER.PREFAB!
///
/////////////////////////////

using System.Collections.Generic;

using UnityEngine;

using Fabric;

public class AUDIO_Master : DependableSingleton<AUDIO_Master>
{
	public GroupComponent _MusicGroup;
	public List<GroupComponent> _SoundFXGroups;
	public GroupComponent _AmbienceGroup;
	
	/// <summary>
	/// The setter changes only the music group's volume, while the getter reads the saved setting
	/// from SoundManager, so the two can differ.
	/// </summary>
	public float MusicVolume
	{
		private get { return SingletonBehaviour<SoundManager>.Instance.GetMusicVolume(); }
		set { _MusicGroup.SetVolume(value); }
	}
	
	public float SFXVolume
	{
		private get { return SingletonBehaviour<SoundManager>.Instance.GetSoundVolume(); }
		set 
		{
			_AmbienceGroup.SetVolume(value);
			// The same value goes to every group in the list, so all sound effects share one level
			// with the ambience group.
			_SoundFXGroups.ForEach (delegate(GroupComponent element) {
				element.SetVolume(value);
			});
		}
	}
	
	protected override void Awake() 
	{
		// The callback is registered before base.Awake and Ready run.
		SingletonBehaviour<SceneDependencies>.Instance.WhenDependenciesReady(WhenDependenciesAreReady);
		base.Awake();
		Ready();
		
		// Audio starts muted here, and the real levels are restored by InitSoundVolume once
		// dependencies are ready.
		MusicVolume = 0;
		SFXVolume = 0;
	}

	void WhenDependenciesAreReady()
	{
		// Fabric's timing now follows Time.realtimeSinceStartup, which Time.timeScale does not
		// affect.
		FabricTimer.customTimer = new CustomTimer();
		
		GetDynamicMixer.Instance().AddPreset("Default");
		// Invoke finds the method by its name string, so renaming InitSoundVolume stops the volume
		// restore without a compile error.
		Invoke("InitSoundVolume", 0.5f);	
	}
	void InitSoundVolume()
	{
		MusicVolume = SingletonBehaviour<SoundManager>.Instance.GetMusicVolume();
		SFXVolume = SingletonBehaviour<SoundManager>.Instance.GetSoundVolume();
	}
}

public class CustomTimer : ICustomTimer
{
	public float Get() { return Time.realtimeSinceStartup; }
}	
