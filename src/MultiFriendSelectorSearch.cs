/*
 * Pushes the search box text, lowercased, into SearchBoxModel each frame it changes. It also
 * clears the search on request and enables or disables the search controls as friend loading
 * finishes or fails.
 */
using UnityEngine;

public class MultiFriendSelectorSearch : MonoBehaviour 
{
	public GameObject _ClearTextSearchButton;
	public UIInput _SearchFieldTextInput;

	IMultiFriendSelectorFriendModel _multiFriendSelectorModel;
	SearchBoxModel _searchBoxModel;
	
	public void Awake() 
	{
		UIEventListener.Get(_ClearTextSearchButton).onClick += OnClearTextSearchSelected;
	}

	public void Update()
	{
		// The text is lowercased before comparing, and the model is only written when the result
		// differs, so typing one character updates the pattern once.
		string searchText = _SearchFieldTextInput.text.ToLower();

		if(searchText != _searchBoxModel.SearchPattern)
		{
			_searchBoxModel.SearchPattern = searchText;
		}
	}

	/// <summary>
	/// Update reads _searchBoxModel, so this must run before Update runs.
	/// </summary>
	public void Initialise( SearchBoxModel searchBoxModel, MultiFriendSelectorModel multiFriendSelectorModel ) 
	{
		_searchBoxModel = searchBoxModel;
		_multiFriendSelectorModel = multiFriendSelectorModel;
		_multiFriendSelectorModel.LoadingStateChanged += OnLoadingStateChanged;

		_SearchFieldTextInput.text = string.Empty;
    }

    private void OnClearTextSearchSelected(GameObject go)
    {
    	Reset();
    }

    public void Reset()
    {
    	_SearchFieldTextInput.text = string.Empty;
    	// Reset can run before Initialise has supplied the model. In that case only the visible
    	// text is cleared.
    	if(_searchBoxModel != null)
    	{
    		_searchBoxModel.SearchPattern = string.Empty;	
    	}
    }

	private void OnLoadingStateChanged(LoadingState loadingState) 
	{
		switch(loadingState)
		{
			case LoadingState.LOADING_COMPLETE:
				_ClearTextSearchButton.collider.enabled = true;
				_SearchFieldTextInput.enabled = true;
			break;
            // On a loading error both the clear button and the text field stop taking input until
            // a later completed load.
            case LoadingState.LOADING_ERROR:
				_ClearTextSearchButton.collider.enabled = false;
				_SearchFieldTextInput.enabled = false;
			break;
		}
	}

	public bool InputIsNullOrEmpty
	{
		get
		{
			// Checks the raw field text, not the lowercased pattern held in the model.
			return string.IsNullOrEmpty(_SearchFieldTextInput.text);
		}
	}
}
