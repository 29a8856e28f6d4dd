/*
 * Base class for boost animations; both callbacks start as no-op delegates, so they can be raised
 * without a null check.
 */
using System;
using UnityEngine;

public abstract class BoostVisual : MonoBehaviour
{
	public Action<BoostVisual> ActionComplete = delegate(BoostVisual a) { };
	public Action<BoostVisual> ReadyForDestroying = delegate(BoostVisual a) { };

	protected BoostVisual()
	{ }

	public virtual void StopAndCleanup()
	{ }
}
