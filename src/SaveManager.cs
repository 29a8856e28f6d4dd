using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Saving;
using UnityEngine;

/// <summary>
/// Owns the player's save. On waking it picks the platform's save (WebSave on the web player, the
/// device's own save elsewhere), calls RegisterSaveSlots on every IRegistersSaveSlots type so the
/// static slots exist, then loads; WaitForFirstLoad callbacks run once that first load is done.
/// Commit writes every slot. The first access creates it when no scene or prefab did.
/// </summary>
public class SaveManager : SingletonBehaviour<SaveManager>
{
	private readonly List<Action> _waitingForFirstLoad = new List<Action>();

	public Save Save { get; private set; }

	public bool HasLoaded { get; private set; }

	public static new SaveManager Instance
	{
		get
		{
			if (SingletonBehaviour<SaveManager>.Instance == null)
			{
				GameObject go = new GameObject("SaveManager");
				DontDestroyOnLoad(go);
				go.AddComponent<SaveManager>();
			}
			return SingletonBehaviour<SaveManager>.Instance;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		if (SingletonBehaviour<SaveManager>.Instance != this)
		{
			return;
		}

		Save = CreatePlatformSave();
		RegisterAllSaveSlots();
		Save.Load(FirstLoadFinished);
	}

	private static Save CreatePlatformSave()
	{
		if (Application.platform == RuntimePlatform.OSXWebPlayer || Application.platform == RuntimePlatform.WindowsWebPlayer)
		{
			return new WebSave();
		}
		return new DeviceSave();
	}

	/// <summary>
	/// Calls the static RegisterSaveSlots() of every type in the game that implements
	/// IRegistersSaveSlots, in name order.
	/// </summary>
	private static void RegisterAllSaveSlots()
	{
		IEnumerable<Type> registrars = typeof(SaveManager).Assembly.GetTypes()
			.Where(type => typeof(IRegistersSaveSlots).IsAssignableFrom(type) && !type.IsInterface && !type.ContainsGenericParameters)
			.OrderBy(type => type.FullName, StringComparer.Ordinal);

		foreach (Type type in registrars)
		{
			MethodInfo register = type.GetMethod("RegisterSaveSlots", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, Type.EmptyTypes, null);
			if (register == null)
			{
				UnityEngine.Debug.LogError(type.Name + " implements IRegistersSaveSlots but has no static RegisterSaveSlots()");
				continue;
			}
			try
			{
				register.Invoke(null, null);
			}
			catch (TargetInvocationException e)
			{
				UnityEngine.Debug.LogError(string.Format("{0}.RegisterSaveSlots failed: {1}", type.Name, e.InnerException));
			}
		}
	}

	private void FirstLoadFinished()
	{
		if (HasLoaded)
		{
			return;
		}
		HasLoaded = true;
		Action[] waiting = _waitingForFirstLoad.ToArray();
		_waitingForFirstLoad.Clear();
		foreach (Action action in waiting)
		{
			action();
		}
	}

	/// <summary>
	/// Runs the action now when the first load has finished, otherwise once it has.
	/// </summary>
	public void WaitForFirstLoad(Action action)
	{
		if (action == null)
		{
			return;
		}
		if (HasLoaded)
		{
			action();
		}
		else
		{
			_waitingForFirstLoad.Add(action);
		}
	}

	public void Commit()
	{
		if (Save != null)
		{
			Save.Commit();
		}
	}

	private void OnApplicationPause(bool paused)
	{
		if (paused && HasLoaded)
		{
			Commit();
		}
	}

	private void OnApplicationQuit()
	{
		if (HasLoaded)
		{
			Commit();
		}
	}
}
