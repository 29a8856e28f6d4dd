/*
 * Plays the hammer animation over one board cell and reports back through two callbacks.
 * PlayAction stores the callbacks, records the gem and tile views at that cell and starts the
 * "HammerBoostAction" clip. The Anim__ methods are then called while the clip plays: they run the
 * landing effects, apply the hammer's effect and signal completion. StopAndCleanup sets a flag
 * that turns Update and every later Anim__ call into a no-op.
 */
using Match3;
using UnityEngine;
using System;
using CommonTypes;

[RequireComponent(typeof(Animation))]
public class HammerBoostVisual : BoostVisual
{
	public ParticleSystem _landParticleSystem;
	public Color _characterColor = Color.white;
	
	private TexturedPlane _texturedPlane;
	private GemView _gemUnderTheHammer;
	private TileView _tileUnderTheHammer;
	private bool _gemExplosionVisuallyComplete = false;
	private bool _hammerVisuallyComplete = false;
	private bool _stopping = false;

	private Color _lastColor = Color.white;

	public enum VisualType
	{
		DestroyGem,
		ChangeGemType,
		ChangeTileType
	}
	
	public VisualType Type
	{ get; set; }

	private void Awake()
	{
		_texturedPlane = GetComponentInChildren<TexturedPlane>();
	}

	public GemType NewGemType
	{ get; set; }

	public TileType NewTileType
	{ get; set; }

	public void Reset()
	{
		_landParticleSystem.Stop(true);
	}

	public override void StopAndCleanup()
	{
		_stopping = true;

		base.StopAndCleanup();
		animation.Stop();
	}

	private void Update()
	{
		if(_stopping)
			return;
		
		// The tint is pushed to the plane only when the public color differs from the last one
		// applied, so the plane is updated once per change rather than every frame.
		if (_characterColor != _lastColor)
		{
			_texturedPlane.Tint = _characterColor;
			_lastColor = _characterColor;
		}
	}

	public void PlayAction(Action<BoostVisual>actionComplete, Action<BoostVisual>readyForDestroyAction, BoardView boardView, Vector2Int position)
	{
		// Both callbacks are reset to no-ops first, so a null argument clears any callback left
		// over from an earlier play instead of keeping it.
		ActionComplete = delegate(BoostVisual a) { };
		ReadyForDestroying = delegate(BoostVisual a) { };

		if (actionComplete != null)
		{
			ActionComplete = actionComplete;
		}
		
		if (readyForDestroyAction != null)
		{
			ReadyForDestroying = readyForDestroyAction;
		}
		
		// Both flags are cleared so that a reused visual cannot complete early because of a
		// previous play.
		_hammerVisuallyComplete = false;
		_gemExplosionVisuallyComplete = false;
		
		transform.localPosition = boardView.GetPixelPositionForGridPosition(position);
		_gemUnderTheHammer = boardView.GetGemViewAtGridPosition(position);
		_tileUnderTheHammer = boardView.GetTileViewForPosition(position);
		
		animation.Play("HammerBoostAction");
	}

	public void Anim__PlayLandFX()
	{
		if(_stopping)
			return;
		
		_landParticleSystem.Play();
		GameVisuals.Instance.ShakeScreen();
		GameViewRoot.Instance.ShakeGameBoard();
	}
	
	public void Anim__ExplodeGem()
	{
		if(_stopping)
			return;
		
		if (Type == VisualType.DestroyGem)
		{
			if (_gemUnderTheHammer != null)
			{
				_gemUnderTheHammer.Explode(delegate()
				{
					_gemExplosionVisuallyComplete = true;
					_gemUnderTheHammer.ReadyToDestroy = true;
					CheckForComplete();
				});
			}
			else
			{
				_gemExplosionVisuallyComplete = true;
				CheckForComplete();
			}
		}
		else if (Type == VisualType.ChangeGemType)
		{
			// The gem keeps its current color and only its type changes.
			_gemUnderTheHammer.RefreshVisual(NewGemType, _gemUnderTheHammer.GemInfo.Color);
		}
		else if (Type == VisualType.ChangeTileType)
		{
			if(TileUtil.IsClearable(_tileUnderTheHammer.TileType))
				SoundManager.Instance.PlaySound(SoundManager.SoundType.CLEAR_GEL);
			
			_tileUnderTheHammer.SetTileType(NewTileType);
		}
	}

	public void Anim__ActionComplete()
	{
		if(_stopping)
			return;
		
		_hammerVisuallyComplete = true;
		CheckForComplete();
	}

	public void Anim__CanBeDestroyed()
	{
		if(_stopping)
			return;
		
		ReadyForDestroying(this);
	}

	private void CheckForComplete()
	{
		if(_stopping)
			return;

		// This fires only when the hammer clip has finished and, for DestroyGem, the explosion has
		// finished too. For example, if the explosion callback fires first, it sets its flag and
		// returns, and Anim__ActionComplete later raises ActionComplete.
		if (Type != VisualType.DestroyGem || _gemExplosionVisuallyComplete)
		{
			if (_hammerVisuallyComplete)
			{
				ActionComplete(this);
			}
		}
	}
}
