/*
 * Drives one moshling's slot in the collection screen. SetupForMoshling only stores the moshling
 * and raises a flag, and the next Update fills in the name label, label background, texture and
 * gold particles depending on whether a level containing that moshling has been completed. Presses
 * are forwarded to Touched, and a click opens the inspector only for an earned moshling, in normal
 * or tutorial mode, with no inspector already open and no cancelled touch. Awake also starts a
 * single randomised animation.
 */
using UnityEngine;
using Match3;

public class MoshlingCollectionMoshling : MonoBehaviour
{
	public UITexture _MoshlingTexture;
	public UILabel _MoshlingNameLabel;
	public UISprite _LabelBGSprite;
	public GameObject _TextureRoot;
	public GameObject _LabelRoot;

	// Animation control
	public Animation _animation;
	public AnimationClip[] _animationClips;
	public GameObject _GoldMoshlingParticleSystem;
	
	private Moshling _moshling;
	private bool _needsSetup;
	/// <summary>
	/// Set by CancelTouch and cleared on each new press; while true, the click that ends the press
	/// is ignored.
	/// </summary>
	private bool _movedSinceTouch;
	private Vector2 _position;
	private Vector2 _moshlingOffset = Vector2.zero;
	
	public float yOffsetForMoshlingBottom = -100;
	
	private float _screenScale = 1.0f;
	
	/// <summary>
	/// Starts as an empty lambda so the press handler can call it without a null check; receives
	/// this item and the press state.
	/// </summary>
	public System.Action<MoshlingCollectionMoshling, bool> Touched =  (a,b) => {};
	
	void Awake()
	{
		UIEventListener.Get(gameObject).onPress = delegate(GameObject go, bool state)
		{
			this.Touched(this, state);
			if(state == true)
			{
				this._movedSinceTouch = false;
			}
		};
		StartCoroutine(ShowRandomAnimation());
		UIEventListener.Get(gameObject).onClick = delegate(GameObject go)
		{
			ClickMoshling();
		};
		_GoldMoshlingParticleSystem.SetActive(false);
		
		_screenScale = (float)Screen.height / (float)Defines.CAMERA_HEIGHT;
	}
	
	public Moshling GetMoshling()
	{ 
		return _moshling;
	}
	
	public void SetupForMoshling(Moshling moshling)
	{
		this._moshling = moshling;
		this._needsSetup = true;
	}

	public void CancelTouch()
	{
		this._movedSinceTouch = true;
	}

	public Moshling Moshling
	{
		get
		{
			return _moshling;
		}
	}

	private void ClickMoshling()
	{
		// Clicks do nothing in any treehouse mode other than NORMAL or TUTORIAL, such as the
		// end-of-game collection animation.
		if(SingletonBehaviour<MoshlingCollectionRoot>.Instance._MoshlingTreehouseUI.MoshlingTreehouseUIMode !=  MoshlingTreehouseUI.Mode.NORMAL &&
		   SingletonBehaviour<MoshlingCollectionRoot>.Instance._MoshlingTreehouseUI.MoshlingTreehouseUIMode !=  MoshlingTreehouseUI.Mode.TUTORIAL)
		{
			return;
		}
		
		if(this._movedSinceTouch == true)
		{
			return;
		}
		
		if(MoshlingInspectorUI.Instance != null && MoshlingInspectorUI.Instance.IsOpen())
		{
			return;
		}
		
		// Only moshlings from a completed level can be inspected; Update uses the same check to
		// decide whether the texture is shown.
		bool completedALevelWithThisMoshling = SingletonBehaviour<MapProgressController>.Instance.HasCompletedLevelContainingMoshling(_moshling.AssetName);
		
		if(!completedALevelWithThisMoshling)
		{
			return;
		}
		
		ButtonAnalyticsSender.SendAnalyticsEvent(string.Format("MoshlingCollection/ShowMoshlingInspector/{0}", _moshling.AssetName));
		
		Vector2 offsetVector = new Vector2(0, 0);
		MoshlingInspectorUI.SetupAndOpen(_moshling, 1, Color.white, offsetVector, () => {});
	}

	public Vector2 MoshlingOffsetPosition
	{
		get
		{
			return this._moshlingOffset;
		}
	}
	
	public void SetMoshlingOffsetPosition(float xOffset, float yOffset)
	{
		_moshlingOffset.x = xOffset;
		_moshlingOffset.y = yOffset;
		// Reapplies the current local position so the texture moves to the new offset.
		this.SetPosition(this.transform.localPosition.x, this.transform.localPosition.y);
    }
	
	public void SetLabelOffsetPosition(float xOffset, float yOffset)
	{
		// Adds to the label's current position rather than replacing it, so repeated calls
		// accumulate.
		_LabelRoot.transform.localPosition = new Vector3(_LabelRoot.transform.localPosition.x + xOffset, _LabelRoot.transform.localPosition.y + yOffset, _LabelRoot.transform.localPosition.z);
	}
	
	public void SetPosition(float localX, float localY)
	{
		this.transform.localPosition = new Vector3(localX, localY, this.transform.localPosition.z);
		_position = new Vector2(localX + _moshlingOffset.x, localY + _moshlingOffset.y + this.yOffsetForMoshlingBottom);
		_position.Scale(new Vector2(_screenScale, _screenScale));
		if(_MoshlingTexture.enabled)
		{
			_MoshlingTexture.transform.localPosition = new Vector3(_moshlingOffset.x, _moshlingOffset.y, _MoshlingTexture.transform.localPosition.z);
        }
	}
	
	void Update()
	{
		if(_needsSetup)
		{
			// Cleared first so the setup runs once per SetupForMoshling call, on the next frame.
			_needsSetup = false;
			
			var boxCollider = GetComponent<BoxCollider>();
			if(boxCollider != null)
			{
				boxCollider.size = Defines.MOSHLING_COLLIDER_SIZE;
			}
			
			_MoshlingNameLabel.FormatFromLocaKey(_moshling.DisplayName);
			string moshlingAssetName = _moshling.AssetName;
			
			bool completedALevelWithThisMoshling = SingletonBehaviour<MapProgressController>.Instance.HasCompletedLevelContainingMoshling(moshlingAssetName);
			
			if(completedALevelWithThisMoshling)
			{
				_LabelBGSprite.spriteName = "ZooNameLabel_Common";
			}
			else
			{
				_LabelBGSprite.spriteName = "ZooNameLabel_Disabled";
			}
			
			string path = string.Format("Textures/Moshlings/{0}", moshlingAssetName);
			// The asset is loaded by a "bundle:path" key, e.g. asset name X gives
			// Moshling_X:Textures/Moshlings/X.
			string bundleName = string.Format("Moshling_{0}", moshlingAssetName);
			
			_MoshlingTexture.mainTexture = AssetBundleManager.Instance.LoadAsset<Texture>(string.Format("{0}:{1}",bundleName, path));
			_MoshlingTexture.enabled = completedALevelWithThisMoshling;

			// Particles appear only for earned moshlings whose asset name ends in Gold.
			_GoldMoshlingParticleSystem.SetActive(completedALevelWithThisMoshling && moshlingAssetName.EndsWith("Gold"));
		}
	}

	private System.Collections.IEnumerator ShowRandomAnimation()
	{
		// A random delay of up to one second, a random clip and a speed between 0.8 and 1.5 keep
		// moshlings created together from animating in step.
		yield return new WaitForSeconds(UnityEngine.Random.Range(0f, 1f));
		
		int index =  UnityEngine.Random.Range(0, _animationClips.Length);
		string animationName = _animationClips[index].name;
		this._animation.Play(animationName);
		this._animation[ animationName ].speed = UnityEngine.Random.Range(0.8f, 1.5f);
	}
}
