/*
 * Drives the look of one board piece: a mesh whose UVs are cropped to an atlas sprite or reset for
 * a whole moshling texture, legacy Animation clips for idle loops and one-shot actions, and a
 * JellyFX companion for effects. Callers run Setup (or ChangeGemInfo), then SetSprite, then Enable
 * or PlayActionAnimation. Animation events call the Animation__ methods, which forward to the
 * public Action hooks. A single action-type field decides whether the piece counts as in an action
 * or idle, and FX started in each state are queued so stopping that state also stops them. The
 * completion callback is one-shot and can be deferred until the next UpdateExternal call.
 */
using Match3;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Animation))]
public class Jelly : MonoBehaviour
{
	/// <summary>
	/// Each value except NONE maps to a clip in PlayActionAnimation. NONE doubles as the "idle"
	/// state marker.
	/// </summary>
	public enum ActionAnimationType
	{
		NONE = 0,
		FALL_END = 1,
		EXPLODE = 2,
		TOUCH_DOWN = 3,
		TOUCH_UP = 4,
		CLEAR_LINE = 5,
		BUBBLE_EXPLODE = 6,
		SWAP_UP = 7,
		SWAP_DOWN = 8,
		SWAP_LEFT = 9,
		SWAP_RIGHT = 10,
		SPECIAL_GEM_FORM = 11,
		FIREWORKS = 12,
		ATTENTION_SHINE = 13,
		SHAKE = 14,
		TREASURE = 15
	}

	public enum AdditiveFX
	{
		SHINE = 0
	}

	public enum BlendAnimType
	{
		FALL_END = 0,
		EXPLODE_SWELL = 1,
		TOUCH_DOWN = 2,
		TOUCH_UP = 3,
		CLEAR_LINE = 4,
		SWAP_UP = 5,
		SWAP_DOWN = 6,
		SWAP_LEFT = 7,
		SWAP_RIGHT = 8,
		IDLE = 9
	}

	public enum IdleAnimationType
	{
		NONE = 0,
		STANDARD = 1
	}

	/// <summary>
	/// Only consulted for SPECIAL_GEM_FORM, to choose between the unsludge and unglump clips for
	/// HOME_TARGET gems.
	/// </summary>
	public enum PlayActionExtraReason
	{
		IGNORE = 0,
		DESLUDGE = 1,
		DEGLUMP = 2
	}

	/// <summary>
	/// COUNT is not a usable type; SetMaterialForType throws on it.
	/// </summary>
	public enum SpriteAtlasType
	{
		JELLY = 0,
		JELLYNOCLIP = 1,
		MOSHLING = 2,
		MOSHLINGNOCLIP = 3,
		COUNT = 4
	}

	public JellyFX _jellyFX;

	public UIAtlas _JellyAtlas;

	public GameObject _Renderer;

	/// <summary>
	/// Reused while a request names the same texture. Being non-null also makes OnDestroy clear the
	/// shared material's main texture.
	/// </summary>
	private Texture _LoadedMoshlingTexture;

	public Texture _LoadedBubbleTexture;

	public Texture _LoadedBubbleBackTexture;

	/// <summary>
	/// Applied to the whole object only for a CREEP gem on a tile carrying either clearable-lives
	/// flag; every other case gets Vector3.one.
	/// </summary>
	public Vector3 _SludgeOverGoopScale = new Vector3(0.8f, 0.8f, 0.8f);

	/// <summary>
	/// Starts as COUNT, so until a sprite or material is set, SetNoClipVariant and SetClipVariant
	/// do nothing and SetDesaturationAmount skips the material.
	/// </summary>
	private SpriteAtlasType _spriteAtlasType = SpriteAtlasType.COUNT;

	private MeshFilter _meshFilter;

	private MeshRenderer _meshRenderer;

	/// <summary>
	/// Untouched UVs captured in Awake. SetSprite maps them into an atlas rectangle and SetMoshling
	/// restores them unchanged.
	/// </summary>
	private Vector2[] _uvs;

	private Animation _mainAnimation;

	private UIAtlas _spriteAtlas;

	private GemInfo _gemInfo;

	private IdleAnimationType _idleAnimationType;

	/// <summary>
	/// NONE means the piece is treated as idle, whether or not an idle clip is actually running.
	/// </summary>
	private ActionAnimationType _actionAnimationType;

	/// <summary>
	/// One-shot: InvokeAnimationCompleteCallback swaps in an empty delegate before calling it.
	/// </summary>
	private Action _animationVisualCompleteDelegate = delegate
	{
	};

	/// <summary>
	/// Set when an action is stopped without its clip finishing, so UpdateExternal fires the
	/// pending callback on its next call.
	/// </summary>
	private bool _callbackCompleteNextFrame;

	private float _playBackSpeed = 1f;

	public Action<JellyFX.FXType> JellyPlayedFX = delegate
	{
	};

	public Action JellyReadyToDestroy = delegate
	{
	};

	public Action ReplacedGemCanBeRemoved = delegate
	{
	};

	public Action<string> ChangeSprite = delegate
	{
	};

	public Action HideGemComponents = delegate
	{
	};

	/// <summary>
	/// FX started while idle, without duplicates, so StopIdleAnimation can stop each one.
	/// </summary>
	private Queue<JellyFX.FXType> _idleFXPlaying = new Queue<JellyFX.FXType>();

	private Queue<JellyFX.FXType> _actionFXPlaying = new Queue<JellyFX.FXType>();

	protected void Awake()
	{
		_spriteAtlas = _JellyAtlas;
		if (_Renderer != null)
		{
			_meshFilter = _Renderer.GetComponent<MeshFilter>();
			_meshRenderer = _Renderer.GetComponent<MeshRenderer>();
			// Reading MeshFilter.mesh gives this object its own mesh instance, so later UV writes
			// leave the shared asset alone; OnDestroy destroys that instance.
			_uvs = _meshFilter.mesh.uv;
		}
		_mainAnimation = GetComponent<Animation>();
	}

	private void OnDestroy()
	{
		UnityEngine.Object.Destroy(_meshFilter.mesh);
		// The material is shared across pieces, so only the texture reference is cleared, not the
		// material.
		if (_LoadedMoshlingTexture != null && _meshRenderer.sharedMaterial != null)
		{
			_meshRenderer.sharedMaterial.mainTexture = null;
		}
		_LoadedBubbleTexture = null;
		_LoadedBubbleBackTexture = null;
	}

	public void SetClippingMask(RenderTexture clippingMask)
	{
		// Written to the shared material, so every piece using it sees the same mask.
		_meshRenderer.sharedMaterial.SetTexture("_ClipMask", clippingMask);
		_jellyFX.SetClippingMask(clippingMask);
	}

	/// <summary>
	/// Must be called each frame by the owner; it is what delivers callbacks deferred by
	/// SetIdleType and Disable.
	/// </summary>
	public void UpdateExternal()
	{
		if (_callbackCompleteNextFrame)
		{
			_callbackCompleteNextFrame = false;
			InvokeAnimationCompleteCallback();
		}
	}

	public float PlayBackSpeed
	{
		get
		{
			return _playBackSpeed;
		}
		set
		{
			_playBackSpeed = value;
			_jellyFX.PlayBackSpeed = _playBackSpeed;
			// Applies to every clip state on the Animation, not only the one playing, so clips
			// started later keep the speed.
			foreach (AnimationState item in _mainAnimation)
			{
				item.speed = _playBackSpeed;
			}
		}
	}

	public void ChangeGemInfo(GemInfo gemInfo, TileType tileType)
	{
		_gemInfo = gemInfo;
		AdjustScaleForSpecialCases(gemInfo, tileType);
		if (_jellyFX != null)
		{
			_jellyFX.ChangeGemInfo(gemInfo);
		}
	}

	public void Setup(GemInfo gemInfo, TileType tileType)
	{
		_gemInfo = gemInfo;
		AdjustScaleForSpecialCases(gemInfo, tileType);
		SetupFX(_gemInfo);
	}

	private void AdjustScaleForSpecialCases(GemInfo gemInfo, TileType tileType)
	{
		// Bitwise tests: either flag alone is enough to use the reduced scale.
		bool overGoop = gemInfo.Type == GemType.CREEP && ((tileType & TileType.CLEARABLE_WITH_ONE_LIFE) != 0 || (tileType & TileType.CLEARABLE_WITH_TWO_LIVES) != 0);
		base.transform.localScale = ((!overGoop) ? Vector3.one : _SludgeOverGoopScale);
	}

	/// <summary>
	/// Only these three delegates are cleared; JellyPlayedFX, ChangeSprite and HideGemComponents
	/// keep their subscribers.
	/// </summary>
	public void Reset()
	{
		Animation__ShowJelly();
		ReplacedGemCanBeRemoved = delegate
		{
		};
		JellyReadyToDestroy = delegate
		{
		};
		_animationVisualCompleteDelegate = delegate
		{
		};
		if (_mainAnimation != null)
		{
			_mainAnimation.Stop();
		}
		if (_jellyFX != null)
		{
			// Reads _gemInfo, so Setup or ChangeGemInfo must already have run.
			_jellyFX.Reset(_gemInfo.Type == GemType.NUKE);
		}
		_idleAnimationType = IdleAnimationType.NONE;
		_actionAnimationType = ActionAnimationType.NONE;
		_idleFXPlaying.Clear();
		_actionFXPlaying.Clear();
		ResetRendererTransform();
	}

	private void SetupFX(GemInfo gemInfo)
	{
		_jellyFX.Setup(gemInfo);
	}

	public void SetMaterialForType(SpriteAtlasType spriteAtlasType)
	{
		_spriteAtlasType = spriteAtlasType;
		// Swaps to one of four materials held by BoardViewSetup; COUNT falls to the default and
		// throws.
		switch (_spriteAtlasType)
		{
		case SpriteAtlasType.JELLY:
			_meshRenderer.sharedMaterial = SingletonBehaviour<BoardViewSetup>.Instance.SharedJellyMaterial;
			break;
		case SpriteAtlasType.MOSHLING:
			_meshRenderer.sharedMaterial = SingletonBehaviour<BoardViewSetup>.Instance.SharedMoshlingMaterial;
			break;
		case SpriteAtlasType.JELLYNOCLIP:
			_meshRenderer.sharedMaterial = SingletonBehaviour<BoardViewSetup>.Instance.SharedJellyNoClipMaterial;
			break;
		case SpriteAtlasType.MOSHLINGNOCLIP:
			_meshRenderer.sharedMaterial = SingletonBehaviour<BoardViewSetup>.Instance.SharedMoshlingNoClipMaterial;
			break;
		default:
			throw new Exception("Error, this type is invalid : " + _spriteAtlasType);
		}
	}

	public void SetDesaturationAmount(float desaturationAmount)
	{
		// The static value is stored for every type, but the material is only updated for the
		// clipped jelly type.
		AnimatedBoardView._desaturation = desaturationAmount;
		if (_spriteAtlasType == SpriteAtlasType.JELLY)
		{
			_Renderer.renderer.sharedMaterial.SetFloat("_DesaturateAmount", desaturationAmount);
		}
	}

	public void SetNoClipVariant()
	{
		// Types that are already no-clip, and COUNT, fall through unchanged.
		switch (_spriteAtlasType)
		{
		case SpriteAtlasType.JELLY:
			SetMaterialForType(SpriteAtlasType.JELLYNOCLIP);
			break;
		case SpriteAtlasType.MOSHLING:
			SetMaterialForType(SpriteAtlasType.MOSHLINGNOCLIP);
			break;
		}
	}

	public void SetClipVariant()
	{
		// After the first branch sets JELLY, the second test cannot match, so at most one switch
		// happens.
		if (_spriteAtlasType == SpriteAtlasType.JELLYNOCLIP)
		{
			SetMaterialForType(SpriteAtlasType.JELLY);
		}
		if (_spriteAtlasType == SpriteAtlasType.MOSHLINGNOCLIP)
		{
			SetMaterialForType(SpriteAtlasType.MOSHLING);
		}
	}

	private void SetMoshling(string moshlingName, RenderTexture clippingMask, SpriteAtlasType spriteAtlasType = SpriteAtlasType.JELLY)
	{
		// A different name drops the cache; the texture is then loaded from the "bundle:path" key
		// built below.
		if (_LoadedMoshlingTexture != null && _LoadedMoshlingTexture.name != moshlingName)
		{
			_LoadedMoshlingTexture = null;
		}
		if (_LoadedMoshlingTexture == null)
		{
			string path = string.Format("Textures/Moshlings/{0}", moshlingName);
			string assetBundleName = string.Format("Moshling_{0}", moshlingName);
			_LoadedMoshlingTexture = SelfInstantiatingSingletonBehaviour<AssetBundleManager>.Instance.LoadAsset<Texture>(string.Format("{0}:{1}", assetBundleName, path));
		}
		// The material is chosen before the mask is set, because the mask goes on whichever
		// material is now active.
		SetMaterialForType(spriteAtlasType);
		_meshRenderer.sharedMaterial.SetTexture("_ClipMask", clippingMask);
		if (_LoadedBubbleTexture == null)
		{
			_LoadedBubbleTexture = SelfInstantiatingSingletonBehaviour<AssetBundleManager>.Instance.LoadAsset<Texture>(string.Format("{0}:{1}", "MoshlingBits", "Textures/Bubbles/bubble"));
		}
		// Overlay and underlay go on both moshling materials so switching clip variants keeps the
		// bubble layers.
		SingletonBehaviour<BoardViewSetup>.Instance.SharedMoshlingMaterial.SetTexture("_OverlayTex", _LoadedBubbleTexture);
		SingletonBehaviour<BoardViewSetup>.Instance.SharedMoshlingNoClipMaterial.SetTexture("_OverlayTex", _LoadedBubbleTexture);
		if (_LoadedBubbleBackTexture == null)
		{
			_LoadedBubbleBackTexture = SelfInstantiatingSingletonBehaviour<AssetBundleManager>.Instance.LoadAsset<Texture>(string.Format("{0}:{1}", "MoshlingBits", "Textures/Bubbles/bubble_back"));
		}
		SingletonBehaviour<BoardViewSetup>.Instance.SharedMoshlingMaterial.SetTexture("_UnderlayTex", _LoadedBubbleBackTexture);
		SingletonBehaviour<BoardViewSetup>.Instance.SharedMoshlingNoClipMaterial.SetTexture("_UnderlayTex", _LoadedBubbleBackTexture);
		SingletonBehaviour<BoardViewSetup>.Instance.SharedMoshlingMaterial.mainTexture = _LoadedMoshlingTexture;
		SingletonBehaviour<BoardViewSetup>.Instance.SharedMoshlingNoClipMaterial.mainTexture = _LoadedMoshlingTexture;
		// Moshling textures are used whole, so any cropping left from an earlier SetSprite is
		// undone.
		_meshFilter.mesh.uv = _uvs;
		_meshRenderer.enabled = true;
	}

	public void SetSprite(string spriteName, RenderTexture clippingMask, SpriteAtlasType spriteAtlasType, float desaturation, Vector2 uvScale)
	{
		if (spriteAtlasType == SpriteAtlasType.MOSHLING || spriteAtlasType == SpriteAtlasType.MOSHLINGNOCLIP)
		{
			SetMoshling(spriteName, clippingMask, spriteAtlasType);
			return;
		}
		_spriteAtlas = _JellyAtlas;
		UIAtlas.Sprite sprite = _spriteAtlas.GetSprite(spriteName);
		SetMaterialForType(spriteAtlasType);
		_meshRenderer.sharedMaterial.SetTexture("_ClipMask", clippingMask);
		// The atlas texture is assigned only while the material has no main texture.
		if (_meshRenderer.sharedMaterial.mainTexture == null)
		{
			_meshRenderer.sharedMaterial.mainTexture = _spriteAtlas.texture;
		}
		SetDesaturationAmount(desaturation);
		if (sprite != null)
		{
			Vector2[] croppedUvs = new Vector2[_uvs.Length];
			// Converts the sprite's pixel rectangle to 0..1 texture coordinates of the material's
			// texture.
			Rect rect = NGUIMath.ConvertToTexCoords(sprite.outer, _meshRenderer.sharedMaterial.mainTexture.width, _meshRenderer.sharedMaterial.mainTexture.height);
			int index = 0;
			// Keeps a centred uvScale fraction of the sprite. Example: rect xMin 0.25, width 0.25,
			// uvScale.x 0.5 gives size 0.125 and offset 0.0625, so uv.x 0 maps to 0.3125 and uv.x
			// 1 to 0.4375.
			Vector2 croppedSize = new Vector2(uvScale.x * rect.width, uvScale.y * rect.height);
			Vector2 cropOffset = new Vector2((rect.width - croppedSize.x) * 0.5f, (rect.height - croppedSize.y) * 0.5f);
			foreach (Vector2 uv in _uvs)
			{
				croppedUvs[index] = new Vector2(uv.x * croppedSize.x + rect.xMin + cropOffset.x, uv.y * croppedSize.y + rect.yMin + cropOffset.y);
				index++;
			}
			_meshFilter.mesh.uv = croppedUvs;
			_meshRenderer.enabled = true;
		}
		else
		{
			// An unknown sprite name hides the mesh rather than showing stale UVs.
			_meshRenderer.enabled = false;
		}
	}

	/// <summary>
	/// Gem types allowed to start an idle loop once SetIdleType decides a restart is needed.
	/// </summary>
	private bool ShouldPlayIdleAnimation()
	{
		switch (_gemInfo.Type)
		{
		case GemType.NORMAL:
		case GemType.NUKE:
		case GemType.AREA:
		case GemType.HORIZONTAL_CLEARER:
		case GemType.DIG_TARGET:
		case GemType.VERTICAL_CLEARER:
			return true;
		default:
			return false;
		}
	}

	public void SetIdleType(IdleAnimationType idleAnimationType)
	{
		// An uninterruptible action keeps the current clip and idle type untouched.
		if (!CanInterruptPlayingAnimation())
		{
			return;
		}
		bool playIdle = false;
		// Leaving an action: the clip was cut short, so its completion callback is deferred to
		// UpdateExternal.
		if (IsActionAnimationPlaying())
		{
			StopActionAnimation();
			_callbackCompleteNextFrame = true;
			playIdle = true;
		}
		else if (IsIdleAnimationPlaying() && idleAnimationType != _idleAnimationType)
		{
			// Already idle with the same idle type: nothing restarts. A different type stops the
			// old loop and its FX.
			StopIdleAnimation();
			playIdle = true;
		}
		if (playIdle)
		{
			// The gem type can still veto the loop after the old animation was stopped; the stored
			// idle type then stays as it was.
			playIdle = ShouldPlayIdleAnimation();
		}
		if (playIdle)
		{
			_idleAnimationType = idleAnimationType;
			switch (_idleAnimationType)
			{
			case IdleAnimationType.STANDARD:
				switch (_gemInfo.Type)
				{
				case GemType.AREA:
					_mainAnimation.Play("jelly_bubble_idle");
					break;
				case GemType.HORIZONTAL_CLEARER:
					_mainAnimation.Play("jelly_clearline_idle_hori");
					break;
				case GemType.VERTICAL_CLEARER:
					_mainAnimation.Play("jelly_clearline_idle_vert");
					break;
				case GemType.NUKE:
					_mainAnimation.Play("jelly_rainbow_idle");
					break;
				case GemType.HOME_TARGET:
					_mainAnimation.Play("jelly_activate_idle");
					break;
				case GemType.DIG_TARGET:
					_mainAnimation.Play("jellypino_idle");
					break;
				default:
					_mainAnimation.Play("jelly_pulse_idle");
					break;
				}
				break;
			}
		}
	}

	/// <summary>
	/// Action state is the only tracked flag; idle is simply its negation below.
	/// </summary>
	private bool IsActionAnimationPlaying()
	{
		return _actionAnimationType != ActionAnimationType.NONE;
	}

	private bool IsIdleAnimationPlaying()
	{
		return !IsActionAnimationPlaying();
	}

	private void StopIdleAnimation()
	{
		_mainAnimation.Stop();
		if (_jellyFX != null)
		{
			while (_idleFXPlaying.Count > 0)
			{
				_jellyFX.StopFX(_idleFXPlaying.Dequeue());
			}
		}
		ResetRendererTransform();
	}

	private void StopActionAnimation()
	{
		// A special-gem formation cut short still releases the replaced gem.
		if (_actionAnimationType == ActionAnimationType.SPECIAL_GEM_FORM)
		{
			ReplacedGemCanBeRemoved();
		}
		_actionAnimationType = ActionAnimationType.NONE;
		_mainAnimation.Stop();
		if (_jellyFX != null)
		{
			while (_actionFXPlaying.Count > 0)
			{
				_jellyFX.StopFX(_actionFXPlaying.Dequeue());
			}
		}
		ResetRendererTransform();
	}

	public bool CanInterruptPlayingAnimation()
	{
		// These four block both SetIdleType and PlayActionAnimation; within this class only Reset
		// and Disable clear them.
		switch (_actionAnimationType)
		{
		case ActionAnimationType.EXPLODE:
		case ActionAnimationType.CLEAR_LINE:
		case ActionAnimationType.BUBBLE_EXPLODE:
		case ActionAnimationType.FIREWORKS:
			return false;
		default:
			return true;
		}
	}

	public void PlayActionAnimation(ActionAnimationType actionAnimation, Action animationVisuallyComplete = null, PlayActionExtraReason extraReason = PlayActionExtraReason.IGNORE)
	{
		// The attention shine never replaces any running action.
		if (!CanInterruptPlayingAnimation() || (actionAnimation == ActionAnimationType.ATTENTION_SHINE && _actionAnimationType != ActionAnimationType.NONE))
		{
			return;
		}
		// The renderer pose is reset even when no clip ends up playing.
		ResetRendererTransform();
		string clipName = string.Empty;
		switch (actionAnimation)
		{
		case ActionAnimationType.NONE:
			break;
		case ActionAnimationType.FALL_END:
			clipName = "jelly_fallend";
			break;
		case ActionAnimationType.SHAKE:
			clipName = "jelly_shake";
			break;
		case ActionAnimationType.TREASURE:
			clipName = "jelly_treasure";
			break;
		case ActionAnimationType.EXPLODE:
			clipName = "jelly_explode";
			break;
		case ActionAnimationType.TOUCH_DOWN:
			clipName = "jelly_touch_down";
			break;
		case ActionAnimationType.TOUCH_UP:
			clipName = "jelly_touch_up";
			break;
		case ActionAnimationType.CLEAR_LINE:
			clipName = "jelly_clearline";
			break;
		case ActionAnimationType.SWAP_DOWN:
			clipName = "jelly_swap_down";
			break;
		case ActionAnimationType.SWAP_UP:
			clipName = "jelly_swap_up";
			break;
		case ActionAnimationType.SWAP_LEFT:
			clipName = "jelly_swap_left";
			break;
		case ActionAnimationType.SWAP_RIGHT:
			clipName = "jelly_swap_right";
			break;
		case ActionAnimationType.SPECIAL_GEM_FORM:
			if (_gemInfo.Type == GemType.CREEP)
			{
				clipName = "jelly_creep_form";
			}
			else if (_gemInfo.Type == GemType.LARGEST_SUPER_MERGE)
			{
				clipName = "jelly_chest_open";
			}
			else if ((extraReason == PlayActionExtraReason.DESLUDGE && _gemInfo.Type == GemType.HOME_TARGET) || _gemInfo.Type == GemType.DIG_VICTORY)
			{
				clipName = "jelly_unsludge";
			}
			else if ((extraReason == PlayActionExtraReason.DEGLUMP && _gemInfo.Type == GemType.HOME_TARGET) || _gemInfo.Type == GemType.DIG_VICTORY)
			{
				clipName = "jelly_unglump";
			}
			else
			{
				clipName = "jelly_special_gem_form";
			}
			break;
		case ActionAnimationType.BUBBLE_EXPLODE:
			clipName = "jelly_bubble_activate";
			break;
		case ActionAnimationType.FIREWORKS:
			clipName = "banana_effect";
			break;
		case ActionAnimationType.ATTENTION_SHINE:
			if (GemTypeCanShineForAttention(_gemInfo.Type))
			{
				clipName = "jelly_attention";
			}
			break;
		}
		// An empty name (NONE, or a shine on an ineligible gem) leaves the current clip running.
		if (clipName != string.Empty)
		{
			if (IsActionAnimationPlaying())
			{
				// The previous action's callback fires before it is stopped and replaced; stopping
				// SPECIAL_GEM_FORM also releases the replaced gem.
				InvokeAnimationCompleteCallback();
				StopActionAnimation();
			}
			else if (IsIdleAnimationPlaying())
			{
				StopIdleAnimation();
			}
			_actionAnimationType = actionAnimation;
			_mainAnimation.Play(clipName);
		}
		// The callback is replaced even when no clip started, so a pending one is then dropped
		// without firing.
		if (animationVisuallyComplete == null)
		{
			_animationVisualCompleteDelegate = delegate
			{
			};
		}
		else
		{
			_animationVisualCompleteDelegate = animationVisuallyComplete;
		}
	}

	private bool GemTypeCanShineForAttention(GemType gemType)
	{
		switch (gemType)
		{
		case GemType.NORMAL:
		case GemType.NUKE:
		case GemType.HORIZONTAL_CLEARER:
		case GemType.VERTICAL_CLEARER:
			return true;
		default:
			return false;
		}
	}

	/// <summary>
	/// Returns null for IDLE unless the gem is AREA.
	/// </summary>
	private string GetBlendAnimNameForBlendAnim(BlendAnimType blendAnim)
	{
		switch (blendAnim)
		{
		case BlendAnimType.FALL_END:
			return "drop";
		case BlendAnimType.EXPLODE_SWELL:
			return "explode";
		case BlendAnimType.TOUCH_DOWN:
			return "touchon";
		case BlendAnimType.TOUCH_UP:
			return "touchoff";
		case BlendAnimType.CLEAR_LINE:
			return "clearline";
		case BlendAnimType.SWAP_UP:
			return "swapup";
		case BlendAnimType.SWAP_DOWN:
			return "swapdown";
		case BlendAnimType.SWAP_LEFT:
			return "swapleft";
		case BlendAnimType.SWAP_RIGHT:
			return "swapright";
		case BlendAnimType.IDLE:
			if (_gemInfo.Type == GemType.AREA)
			{
				return "bubbleidle";
			}
			break;
		}
		return null;
	}

	public void Animation__AnimationVisuallyComplete()
	{
		InvokeAnimationCompleteCallback();
	}

	public void Animation__ActionAnimationComplete()
	{
		// In an action state this stops the action, defers its callback and restarts the idle
		// loop; an uninterruptible action makes it a no-op.
		SetIdleType(_idleAnimationType);
	}

	public void Animation__JellyReadyToDestroy()
	{
		JellyReadyToDestroy();
	}

	public void Animation__ActivateFX(JellyFX.FXType fxType)
	{
		AnimationPlayFX(fxType, false);
	}

	public void Animation__PulseFX(JellyFX.FXType fxType)
	{
		AnimationPlayFX(fxType, true);
	}

	private void AnimationPlayFX(JellyFX.FXType fxType, bool pulse)
	{
		if (_jellyFX != null)
		{
			// Creep idle FX start after a random delay of up to 3 seconds so creep pieces do not
			// pulse together.
			if (_gemInfo.Type == GemType.CREEP && fxType == JellyFX.FXType.IDLE)
			{
				StartCoroutine(PlayDelayedJellyFX(fxType, pulse, UnityEngine.Random.value * 3f));
			}
			else
			{
				_jellyFX.PlayFX(fxType, pulse);
			}
		}
		// The FX is filed under the current state so stopping that state stops it; Contains keeps
		// each type queued once.
		if (IsActionAnimationPlaying())
		{
			if (!_actionFXPlaying.Contains(fxType))
			{
				_actionFXPlaying.Enqueue(fxType);
			}
		}
		else if (IsIdleAnimationPlaying() && !_idleFXPlaying.Contains(fxType))
		{
			_idleFXPlaying.Enqueue(fxType);
		}
		// Listeners are told even when there is no JellyFX to play it.
		JellyPlayedFX(fxType);
	}

	/// <summary>
	/// The coroutine is not tracked, so stopping an animation does not cancel a pending delayed FX.
	/// </summary>
	private IEnumerator PlayDelayedJellyFX(JellyFX.FXType fxType, bool pulse, float delay)
	{
		yield return new WaitForSeconds(delay);
		_jellyFX.PlayFX(fxType, pulse);
	}

	public void Animation__RemoveReplacedGem()
	{
		ReplacedGemCanBeRemoved();
	}

	public void Animation__HideJelly()
	{
		// Hides only the renderer child; Animation__ShowJelly and Reset turn it back on.
		_Renderer.SetActive(false);
		HideGemComponents();
	}

	public void Animation__ChangeSprite(string spriteName)
	{
		ChangeSprite(spriteName);
	}

	public void Animation__ShowJelly()
	{
		_Renderer.SetActive(true);
	}

	public void Enable()
	{
		if (!base.gameObject.activeSelf)
		{
			base.gameObject.SetActive(true);
		}
		// Always asks for the standard idle; it only starts if SetIdleType decides a restart is
		// needed.
		SetIdleType(IdleAnimationType.STANDARD);
	}

	public void Disable()
	{
		if (base.gameObject.activeSelf)
		{
			base.gameObject.SetActive(false);
			// The action is stopped and its callback deferred; idle type NONE makes the next
			// Enable restart the idle loop.
			StopActionAnimation();
			_callbackCompleteNextFrame = true;
			_idleAnimationType = IdleAnimationType.NONE;
		}
	}

	/// <summary>
	/// Undoes scale or offset left on the renderer child when a clip is cut short.
	/// </summary>
	private void ResetRendererTransform()
	{
		_Renderer.transform.localScale = Vector3.one;
		_Renderer.transform.localPosition = Vector3.zero;
	}

	private void InvokeAnimationCompleteCallback()
	{
		if (_animationVisualCompleteDelegate != null)
		{
			// The stored delegate is swapped out before the call, so it cannot run twice and a new
			// callback it installs is not overwritten.
			Action animationVisualCompleteDelegate = _animationVisualCompleteDelegate;
			_animationVisualCompleteDelegate = delegate
			{
			};
			animationVisualCompleteDelegate();
		}
	}
}
