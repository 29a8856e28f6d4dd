/*
 * Shows the reward for a dig level. That is a moshling texture when a moshling is given, otherwise
 * a "dig_victory" award sprite, and it stays hidden while jellybenos remain.
 * UpdateWithDigLevelInfo switches between these states, and the door methods replace the reward
 * with a door sprite.
 */
using Match3;
using UnityEngine;

public class DigUI : MonoBehaviour
{
    public UITexture _MoshlingTexture;
    public UISprite _JellybenoSprite;
    public UISprite _AwardSprite;

    public Material _MoshlingMaterial;

    /// <summary>
    /// Set in Setup and used by UpdateWithDigLevelInfo to choose between the moshling texture and
    /// the award sprite.
    /// </summary>
    private bool _hasMoshling;

    public void Setup(Moshling moshling, DigLevelModeInfo digLevelModeInfo)
    {
        _hasMoshling = moshling != null;

		if(moshling != null)
		{
            _AwardSprite.enabled = false;

			string assetPath = string.Format("Textures/Moshlings/{0}", moshling.AssetName);
            string assetName = string.Format("Moshling_{0}", moshling.AssetName);
			// The asset key has the form "Moshling_<name>:Textures/Moshlings/<name>".
			Texture moshlingTexture = SelfInstantiatingSingletonBehaviour<AssetBundleManager>.Instance.LoadAsset<Texture>(
				string.Format("{0}:{1}", assetName, assetPath));
            
            if(_MoshlingMaterial != null)
            {
                // A new copy of the template material is made on each Setup, so this texture gets
                // its own material.
                Material moshlingMaterial = new Material(_MoshlingMaterial);
                moshlingMaterial.mainTexture = moshlingTexture;
                _MoshlingTexture.material = moshlingMaterial;
            }
            else
            {
                _MoshlingTexture.mainTexture = moshlingTexture;
            }
		}
        else
        {
            _AwardSprite.gameObject.SetActive(true);
            _AwardSprite.enabled = true;
            _AwardSprite.spriteName = "dig_victory";
        }

        UpdateWithDigLevelInfo(digLevelModeInfo);
    }

    public void UpdateWithDigLevelInfo(DigLevelModeInfo digLevelModeInfo)
    {
        // With 3 remaining, the jellybeno sprite shows and both reward visuals are hidden. At 0 or
        // below, the sprite hides and either the moshling texture or the award sprite is shown.
        _JellybenoSprite.enabled = (digLevelModeInfo.JellybenosRemaining > 0);
        
        if(digLevelModeInfo.JellybenosRemaining <= 0)
        {
            _MoshlingTexture.enabled = _hasMoshling;
            _AwardSprite.enabled = !_hasMoshling;
        }
        else
        {
            _MoshlingTexture.enabled = false;
            _AwardSprite.enabled = false;
        }
    }

    /// <summary>
    /// Both door methods hide the moshling texture and reuse the award sprite to show the door.
    /// </summary>
    public void ChangeToDoor()
    {
        _MoshlingTexture.enabled = false;
        _AwardSprite.spriteName = "door";
        _AwardSprite.enabled = true;
    }

    public void ChangeToOpenDoor()
    {
        _MoshlingTexture.enabled = false;
        _AwardSprite.spriteName = "doorOpen";
        _AwardSprite.enabled = true;
    }
}
