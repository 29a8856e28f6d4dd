/*
 * Wraps the boss animator in an overlay UI window and exposes static entry points that open the
 * window on first use. When the window isn't open, the shoot request is forwarded from the open
 * callback, which looks the instance up through the singleton; otherwise it runs straight away.
 * InstanceIsVisible stays true from a shoot call until Hide, and IsVisible reads it, returning
 * false when no instance exists.
 */
using System;
using UnityEngine;
using CommonTypes;
using Match3;

[ScenePrefab]
public class BigBadBillBossPopIn : UIWindow<BigBadBillBossPopIn>
{
	public BigBadBillBossAnimator _BigBadBillBossAnimator;

	private bool InstanceIsVisible { get; set; }


	public static bool IsVisible
	{
		get 
		{
			return SingletonBehaviour<BigBadBillBossPopIn>.Instance != null  &&	SingletonBehaviour<BigBadBillBossPopIn>.Instance.InstanceIsVisible;
		}
	}

	public static void AppearAndShootAtWithShieldDeflect(Vector2Int gemPosition, Action animCompleteAction, int shieldLivesRemaining)
	{
		if (!IsUIWindowOpen())
		{		
			// The request is forwarded from the second callback given to OpenUIWindow; the other
			// two are empty.
			OpenUIWindow(SingletonBehaviour<WindowStackController>.Instance.OverlayWindowStack, (a)=>{}, 
					(obj) => SingletonBehaviour<BigBadBillBossPopIn>.Instance.AppearAndShootAtWithShieldDeflectInternal(gemPosition,animCompleteAction,shieldLivesRemaining), () => {});
		}
		else
		{
			SingletonBehaviour<BigBadBillBossPopIn>.Instance.AppearAndShootAtWithShieldDeflectInternal(gemPosition,animCompleteAction, shieldLivesRemaining);
		}
	}

	public static void AppearAndShootAtWithoutShieldDeflect(Vector2Int gemPosition, Action animCompleteAction)
	{

		if (!IsUIWindowOpen())
		{		
				OpenUIWindow(SingletonBehaviour<WindowStackController>.Instance.OverlayWindowStack, (a)=>{}, 
					(obj) => SingletonBehaviour<BigBadBillBossPopIn>.Instance.AppearAndShootAtInternal(gemPosition,animCompleteAction), () => {});
		}
		else
		{
			SingletonBehaviour<BigBadBillBossPopIn>.Instance.AppearAndShootAtInternal(gemPosition,animCompleteAction);
		}
	}

	private void AppearAndShootAtWithShieldDeflectInternal(Vector2Int gemPosition, Action animCompleteAction, int shieldLivesRemaining)
	{
		// Set before the animator runs, so IsVisible is already true during the appear clip.
		InstanceIsVisible = true;
		_BigBadBillBossAnimator.AppearAndShootAtWithShieldDeflection(gemPosition,animCompleteAction, shieldLivesRemaining);
	}

	private void AppearAndShootAtInternal(Vector2Int gemPosition, Action animCompleteAction)
	{
		InstanceIsVisible = true;
		_BigBadBillBossAnimator.AppearAndShootAtWithoutShieldDeflection(gemPosition,animCompleteAction);
	}
	
	public void Hide(Action animationCompleteAction)
	{
		// The window closes before the exit clip starts, and IsVisible turns false right away
		// rather than when the clip ends.
		UIWindow<BigBadBillBossPopIn>.CloseUIWindow();
		_BigBadBillBossAnimator.Hide(animationCompleteAction);

		InstanceIsVisible = false;
	}

	public void ResetForRetry()
	{
		_BigBadBillBossAnimator.ResetForRetry();
	}

	public override bool IgnoresBackButton
	{
		get 
		{
			return true; 
		}
	}
}
