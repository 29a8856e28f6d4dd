/*
 * One target slot that shows either a sprite icon with a "dropped/target" counter or a moshling
 * texture with its counter hidden.
 */
using UnityEngine;

public class DroppableTargetElement : MonoBehaviour
{
    public UILabel _TargetValue;
    public UISprite _IconSprite;
    public UIAtlas _NonMoshlingAtlas;
    
    public UITexture _IconTexture;
    
    public Material _MaterialTemplate;
    private bool _hasInstantiatedMaterial;

    public void Setup(int targetValue, string spriteName)
    {
        // Every target starts at zero dropped; for a target of 5 the label is formatted with
        // "0/5".
        UpdateValue(0, targetValue);
        _IconTexture.enabled = false;
        // When the sprite name is empty, the sprite's earlier state and atlas are left unchanged.
        if(spriteName != string.Empty)
        {
            _IconSprite.enabled = true;
            _IconSprite.atlas = _NonMoshlingAtlas;
            _IconSprite.spriteName = spriteName;
        }
        
        _TargetValue.gameObject.SetActive(true);
    }

    public void SetupForMoshling(int targetValue, string spriteName)
    {
        UpdateValue(0, targetValue);
        
        _IconSprite.enabled = false;
        _IconTexture.enabled = true;
        
        string assetPath = string.Format("Textures/Moshlings/{0}", spriteName);
        string assetName = string.Format("Moshling_{0}", spriteName);
        Texture moshlingTexture = SelfInstantiatingSingletonBehaviour<AssetBundleManager>.Instance.LoadAsset<Texture>(
            string.Format("{0}:{1}", assetName, assetPath));

        // The material this component made earlier is destroyed before a new copy replaces it. The
        // flag ensures that a material it did not create is never destroyed.
        if(_MaterialTemplate != null)
        {
            if (_IconTexture.material != null && _hasInstantiatedMaterial)
            {
                DestroyImmediate(_IconTexture.material);
            }

            _IconTexture.material = new Material(_MaterialTemplate);
            _hasInstantiatedMaterial = true;
        }
        _IconTexture.material.mainTexture = moshlingTexture;
        
        // A moshling target shows only its texture; the counter it was given is hidden.
        _TargetValue.gameObject.SetActive(false);
    }

    public void UpdateValue(int itemsDropped, int targetItems)
    {
        _TargetValue.FormatFromLocaKey(string.Format("{0}/{1}", itemsDropped, targetItems));
    }
}
