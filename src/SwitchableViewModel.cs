using System;
using System.Collections.Generic;

/// <summary>
/// Forwards whichever model is currently set, so views can swap tabs without resubscribing.
/// </summary>
public class SwitchableViewModel : IMultiFriendSelectorFriendModel
{
    private MultiFriendSelectorModel _multiFriendSelectorModel;
    private IMultiFriendSelectorFriendModel _viewModel;

    public event Action FriendListChangedAction = delegate { };
    public event Action<LoadingState> LoadingStateChanged = delegate { };

	public SwitchableViewModel(MultiFriendSelectorModel model)
	{
	    _multiFriendSelectorModel = model;
	    // Loading state always comes from the root model, whatever tab is shown.
	    _multiFriendSelectorModel.LoadingStateChanged += LoadingStateChange;
	}

    private void LoadingStateChange(LoadingState loadingState)
    {
        LoadingStateChanged(loadingState);
    }

    public void SetModel(IMultiFriendSelectorFriendModel model)
	{
	    if (_viewModel != null)
	    {
	        // Unsubscribes the current delegate value of the event; listeners added after it was
	        // subscribed may not match what was stored.
	        _viewModel.FriendListChangedAction -= FriendListChangedAction;
	    }

	    _viewModel = model;
	    _viewModel.FriendListChangedAction += FriendListChangedAction;
	    // Raised straight away so views redraw for the newly chosen source.
	    FriendListChangedAction();
	}
    
    public IList<MultiFriendSelectorFriendModel> Friends
    {
        // Null until SetModel is first called.
        get { return _viewModel == null ? null : _viewModel.Friends; }
    }
}
