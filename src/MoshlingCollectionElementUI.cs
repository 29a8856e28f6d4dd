/*
 * Shows one moshling in the collection grid. Init stores the moshling, sets its name and count
 * badge, and tints it white or black depending on whether a level containing it has been
 * completed. The OnScreen flag loads the portrait texture from an asset bundle only while the
 * element is visible, and drops it when the element leaves the screen. Init must therefore run
 * before OnScreen is first set to true. OnDestroy clears the texture reference.
 */
using UnityEngine;



//======================================================================================

// Represents a moshling element in the collection UI. 

//======================================================================================

public class MoshlingCollectionElementUI : MonoBehaviour
{

	private const string FALLBACK_MOSHLING_NAME = "IGGY";

	public UILabel 		_NameLabel;
	public UILabel 		_CountLabel;
	public UISprite 	_SignBGSprite;
	public GameObject 	_CountRoot;		
	public UITexture 	_Texture;

	private Moshling 	_moshling;
	/// <summary>
	/// Starts at -1, which no computed count equals, so the first MoshlingCountChanged call always
	/// refreshes the badge and sign sprite.
	/// </summary>
	private int 		_count = -1;
	
	private Texture 	_NewTexture;
	private bool 		_onScreen;
	
	//=====================================================================
	
	public bool OnScreen
	{
		get
		{
			return _onScreen;
		}
		set
		{
			bool wasOnScreen = _onScreen;	
			
			_onScreen = value;	
			
			// Only a real transition does any work, so setting the same value twice neither
			// reloads nor clears the texture.
			bool wasChanged = _onScreen != wasOnScreen;	
			
			if (wasChanged)
			{
				if (_NewTexture != null)
				{
					// turn off the texture:
					_NewTexture = null;
					_Texture.mainTexture = null;
				}
				
				if (_onScreen)
				{
					// For an AssetName of X, the request becomes
					// "Moshling_X:Textures/Moshlings/X", with the bundle name and the asset path
					// joined by a colon.
					var key = string.Format("Textures/Moshlings/{0}", _moshling.AssetName);
					var assetBundleKey = string.Format("Moshling_{0}", _moshling.AssetName);
					
					_NewTexture = SelfInstantiatingSingletonBehaviour<AssetBundleManager>.Instance.LoadAsset<Texture2D>(assetBundleKey + ":" + key);
				}
				
				_Texture.mainTexture = _NewTexture;
			}
		}
	}
	
	//=====================================================================
	
	public void MoshlingCountChanged()
	{
		// The count is 1 when a completed level contains this moshling and 0 otherwise.
		int count = SingletonBehaviour<MapProgressController>.Instance.HasCompletedLevelContainingMoshling(_moshling.AssetName) ? 1 : 0;
							
		if (_count != count)
		{
			_count = count;
			
			// set the new count:
			
			if (_count > 1)
			{
				_CountRoot.SetActive(true);
				_CountLabel.FormatFromLocaKey(_count);
			}
			else
			{
				_CountRoot.SetActive(false);
			}		
			_SignBGSprite.spriteName = "ZooNameLabel_Common";
		}
		
	}
	
	//=====================================================================
	
	public void Init(Moshling moshling)
	{
		_moshling = moshling;
		
		_NameLabel.FormatFromLocaKey(moshling.DisplayName);
		
		MoshlingCountChanged();
		
		// set the color
		var isUnlocked = SingletonBehaviour<MapProgressController>.Instance.HasCompletedLevelContainingMoshling(moshling.AssetName);
		if (isUnlocked){
			_Texture.color = Color.white;
		}else{
			_Texture.color = Color.black;
		}
	}

	//=====================================================================
	
	private void OnDestroy()
	{
		if (_NewTexture != null)
		{
			// turn off the texture:
			_NewTexture = null;
			_Texture.mainTexture = null;
		}
	}

}
