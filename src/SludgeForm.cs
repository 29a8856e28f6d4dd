/*
 * Plays the sludge move animation on a sprite sheet child and passes two moments of it, spawn
 * ready and complete, to caller-supplied callbacks.
 */
using UnityEngine;
using Match3;

public class SludgeForm : MonoBehaviour
{
	public Animation _Animation;
	
	System.Action _spawnReadyCallback;
	System.Action _completeCallback;
	
	public void PlayAnimation(System.Action spawnAction, System.Action completeAction)
	{
		Setup();
		
		_spawnReadyCallback = spawnAction;
		_completeCallback = completeAction;
		
		_Animation.Play("sludgeMove");
	}
	
	void Setup()
	{
		SpriteSheetMesh sheetMesh = GetComponentInChildren<SpriteSheetMesh>();
		sheetMesh.Setup (BoardViewSetup.Instance._BoardAtlas, "gloopForm", null);
		sheetMesh.Tint = Color.white;
	}
	
	/// <summary>
	/// Clearing the stored callback before calling it makes it run at most once per PlayAnimation,
	/// even if this method is called again.
	/// </summary>
	void Anim__SpawnAction()
	{
		if(_spawnReadyCallback != null)
		{
			System.Action spawnAction = _spawnReadyCallback;
			_spawnReadyCallback = null;
			spawnAction();
		}
	}
	
	void Anim__Complete()
	{
		if(_completeCallback != null)
		{
			System.Action completeAction = _completeCallback;
			_completeCallback = null;
			completeAction();
		}
	}
	
}
