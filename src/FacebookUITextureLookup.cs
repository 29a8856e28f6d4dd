using UnityEngine;

/// <summary>
/// This is a helper class for managing Facebook profile images loaded directly into a UITexture component.
/// </summary>
[RequireComponent(typeof(UITexture))]
public class FacebookUITextureLookup : MonoBehaviour
{
    [SerializeField] private Texture _defaultTexture;

    public void Start()
    {
        ShowDefaultTexture();
    }

    private UITexture _facebookTexture;
    private string _userID;
    /// <summary>
    /// Starts as a no-op so it is never null before SetData.
    /// </summary>
    private event System.Action OnProfilePictureLoaded = () => {};

    private event System.Action<Texture2D> _loadCacheImageComplete;
    private void OnDestroy()
    {
        OnProfilePictureLoaded = () => {};
        _facebookTexture = null;
        if(SingletonBehaviour<LoginManager>.Instance.FacebookImageCache != null)
        {
            // Unregisters the callback so the cache never calls SetTexture on a destroyed
            // component.
            SingletonBehaviour<LoginManager>.Instance.FacebookImageCache.StopCaringAboutImage(_userID, _loadCacheImageComplete);
        }
    }

    /// <summary>
    /// Sets the data for this FacebookUITextureLookup. When the profile picture is loaded, the completed callback will be invoked.
    /// </summary>
    /// <param name="userID">The user ID of whom we want a profile image of.</param>
    /// <param name="completedCallback"> A callback that will be invoked after the image has loaded.</param>
    public void SetData(string userID, System.Action completedCallback = null)
    {
        if (SingletonBehaviour<LoginManager>.Instance.FacebookImageCache != null)
        {
            // The old user's callback is unregistered before a new one is made, so a late image
            // for the previous user cannot replace this one.
            SingletonBehaviour<LoginManager>.Instance.FacebookImageCache.StopCaringAboutImage(_userID, _loadCacheImageComplete);
        }

        // A null completedCallback is allowed; SetTexture checks for it before invoking.
        OnProfilePictureLoaded = completedCallback;
        _loadCacheImageComplete = SetTexture;

        if (_facebookTexture == null)
        {
            _facebookTexture = GetComponent<UITexture>();
        }

        // The default shows only when the user changes, so the same user keeps the current picture
        // while it reloads.
        if (_userID != userID)
        {
            ShowDefaultTexture();
        }

        _userID = userID;

        if (SingletonBehaviour<LoginManager>.Instance.FacebookImageCache != null)
        {
            SingletonBehaviour<LoginManager>.Instance.FacebookImageCache.LoadUserProfilePicture(userID, _loadCacheImageComplete);
        }
    }

    private void SetTexture(Texture2D texture)
    {
        // this == null uses Unity's destroyed-object check; a null texture from a failed load
        // keeps the default.
        if (this == null ||_facebookTexture == null || texture == null)
        {
            return;
        }
        _facebookTexture.mainTexture = texture;

        if (OnProfilePictureLoaded != null)
        {
            OnProfilePictureLoaded();
        }
    }

    public void ShowDefaultTexture()
    {
        if (_facebookTexture == null)
        {
            _facebookTexture = GetComponent<UITexture>();
        }

        if (_facebookTexture != null)
        {
            _facebookTexture.mainTexture = _defaultTexture;
            // A copy of the material is made on each call so changes do not affect the shared
            // material.
            _facebookTexture.material = new Material(_facebookTexture.material);
            _facebookTexture.hideFlags = HideFlags.DontSave;
        }
    }
}
