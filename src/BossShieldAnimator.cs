using UnityEngine;
using System.Collections.Generic;

public class BossShieldAnimator : MonoBehaviour
{
	#region properties
	public AnimationClip _AppearClip;
	public AnimationClip _DeflectClip;
	public AnimationClip _HideClip;
	public AnimationClip _DestroyClip;
	public Material _Material;
	public SpriteSheetMesh _SpriteSheetMesh;
	public List<string> _shieldTextureNames;
	public ParticleSystem _DeflectParticles;
	public ParticleSystem _ExplosionParticles;
	public GameObject _ShieldVisuals;
	public bool WasDestroyedVisually { get; private set; }

	private Texture2D _replacementTexture;

	private bool HasReplacementTexture {
		get {
			return _replacementTexture != null;
		}
	}

	private int _lives;

	private SoundManager.SoundType[] _impactSounds;
	private SoundManager.SoundType[] _appearSounds;
	#endregion

	#region MonoBehaviour
	public void Awake()
	{
		_impactSounds = new [] { 
			SoundManager.SoundType.BOOST_SHIELD_IMPACT1,
			SoundManager.SoundType.BOOST_SHIELD_IMPACT2,
			SoundManager.SoundType.BOOST_SHIELD_IMPACT3,
		};
		
		_appearSounds = new [] { 
			SoundManager.SoundType.BOOST_SHIELD_APPEAR1,
			SoundManager.SoundType.BOOST_SHIELD_APPEAR2,
			SoundManager.SoundType.BOOST_SHIELD_APPEAR3,
		};
	}
	#endregion

	#region private methods
	/// <summary>
	//  Set up the shield for the given number of lives.
	//  Load the textures for the current and the next state.
	/// </summary>
	/// <param name="lives"> The number of lives of the shield </param>
	/// <param name="boardView"> The transform to attach the shield to </param>
	public void Init( int lives, Transform boardView)
	{
		_lives = lives;
		Texture2D shieldTexture = GetTextureForLives (_lives);
		_Material.mainTexture = shieldTexture;
		
		if (lives > 0) {
			_replacementTexture = GetTextureForLives(_lives - 1);
		}
		else {
			WasDestroyedVisually = true;
		}
		transform.SetParentMaintainingTransform (boardView);
		_SpriteSheetMesh.Setup (_Material);
	}

	private Texture2D GetTextureForLives(int lives)
	{
		// Lives above the last index use the last texture. For example, with 3 names, 5 lives maps
		// to index 2. Negative lives are not clamped.
		int index = _shieldTextureNames.Count - 1;

		string fileName = lives > index ? _shieldTextureNames[index] : _shieldTextureNames[lives];
		
		return SelfInstantiatingSingletonBehaviour<AssetBundleManager>.Instance.LoadAsset<Texture2D>(
			string.Format("{0}:{1}",
				"GameAssets", 
				string.Format("Textures/BoostCharacters/{0}", fileName)));
	}

	/// <summary>
	//  Play the appear animation.
	/// <summary>
	public void Show()
	{
		// The same clamping applies: more lives than sounds plays the last sound.
		int index = _appearSounds.Length - 1;
		SingletonBehaviour<SoundManager>.Instance.PlaySound ( 
			_lives > index ? _appearSounds [index] : _appearSounds [_lives] );
		animation.Play (_AppearClip.name);
	}
	
	/// <summary>
	//  Play the deflect animation.
	//  Update current texture state.
	/// </summary>
	public void Deflect()
	{
		
		int index = _impactSounds.Length - 1;
		SingletonBehaviour<SoundManager>.Instance.PlaySound ( 
			_lives > index ? _impactSounds [index] : _impactSounds [_lives] );			
		((PersistentInGameBoostButton)SingletonBehaviour<InGameBoostHolder>.Instance._ShieldButton).SetTurnsLeftWithBoost(_lives);
		if (HasReplacementTexture)
		{
			_Material.mainTexture = _replacementTexture;
			animation.Play(_DeflectClip.name);
		}
		else
		{
			animation.Play(_DestroyClip.name);
		}
	}

	/// <summary>
	//  Play the hide animation.
	//  Then, destroy the GameObject.
	/// <summary>
	public void HideAndThenDestroy()
	{
		SingletonBehaviour<SoundManager>.Instance.PlaySound (SoundManager.SoundType.BOOST_SHIELD_DISAPPEAR);
		animation.Play (_HideClip.name);
	}
	
	/// <summary>
	//  Destroy the GameObject.
	/// <summary>
	public void DestroyGameObject()
	{
		Destroy (this.gameObject);
	}

	/// <summary>
	//  Play the particle for the deflect animation.
	/// </summary>
	public void ShowDeflectParticles()
	{
		_DeflectParticles.Play ();
	}

	/// <summary>
	//  Play the particle for the remove shield animation.
	/// </summary>
	public void ShowExplosionParticles()
	{
		// The visuals are removed before the particles play, so only the explosion remains on
		// screen. OneShotParticleSystem takes over cleaning up the particle object.
		Destroy (_ShieldVisuals);
		_SpriteSheetMesh.gameObject.SetActive (false);
		_ExplosionParticles.Play ();
		_ExplosionParticles.gameObject.AddComponent<OneShotParticleSystem>();
	}
	#endregion
}
