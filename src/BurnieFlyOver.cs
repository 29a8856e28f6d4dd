/*
 * Overlay window that hosts the fly-over animation. The static entry stores the completion action,
 * opens the window and starts the animator from the open callback. When the animator reports done,
 * hide closes and destroys the window and then calls the stored action.
 */
using System;
using UnityEngine;
using Match3;

[ScenePrefab]
public class BurnieFlyOver : UIWindow<BurnieFlyOver>
{
	public BurnieFlyOverAnimator _BurnieFlyOverAnimator;
	/// <summary>
	/// True only between AppearAndShootAtInternal and hide.
	/// </summary>
	public static bool IsVisible { get { return Instance != null && Instance.InstanceIsVisible; } }

	private bool InstanceIsVisible { get; set; }

	/// <summary>
	/// Static and set before the window opens; a second call before completion overwrites the first
	/// action.
	/// </summary>
	private static System.Action _flyOverComplete;

	public static void FlyOverAndShootAt(CommonTypes.Vector2Int position, int lockCount, LockTileEvent.Spawner spawner, System.Action animCompleteAction)
	{
		_flyOverComplete = animCompleteAction;
		OpenUIWindow(
			SingletonBehaviour<WindowStackController>.Instance.OverlayWindowStack,
			a => { return; },				
			obj => { Instance.AppearAndShootAtInternal(position, lockCount, spawner); },
			() => { return; });
	}

	private void AppearAndShootAtInternal(CommonTypes.Vector2Int gemPosition, int lockCount, LockTileEvent.Spawner spawner)
	{
		InstanceIsVisible = true;
		_BurnieFlyOverAnimator.PlayAction(gemPosition, lockCount, spawner, hide);
	}

	private void hide(BurnieFlyOverAnimator burnieFlyOverAnimator)
	{
		CloseUIWindow();
		Destroy(gameObject);
		InstanceIsVisible = false;
		// Called last, after the window is closed and the visibility flag is cleared.
		_flyOverComplete();
	}

	public override bool IgnoresBackButton
	{
		get
		{
			return true;
		}
	}
}
