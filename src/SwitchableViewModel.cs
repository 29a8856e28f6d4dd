/*
 * Gives listeners one stable model whose contents come from whichever view model was set last.
 * Loading-state events always come from the master friends model. List-change events come only
 * from the current view model, and SetModel moves that subscription to the new source. Friends is
 * null until SetModel is first called.
 */
using System;
using System.Collections.Generic;

public class SwitchableViewModel : IMultiFriendSelectorFriendModel
{
    private MultiFriendSelectorModel _multiFriendSelectorModel;
    private IMultiFriendSelectorFriendModel _viewModel;

    public event Action FriendListChangedAction = delegate { };
    public event Action<LoadingState> LoadingStateChanged = delegate { };

	public SwitchableViewModel(MultiFriendSelectorModel model)
	{
	    _multiFriendSelectorModel = model;
	    // Loading events are tied to the master model, so they keep flowing whatever view model is
	    // shown.
	    _multiFriendSelectorModel.LoadingStateChanged += LoadingStateChange;
	}

    private void LoadingStateChange(LoadingState loadingState)
    {
        LoadingStateChanged(loadingState);
    }

    private void FriendListChange()
    {
        FriendListChangedAction();
    }

    public void SetModel(IMultiFriendSelectorFriendModel model)
	{
	    if (_viewModel != null)
	    {
	        // Unsubscribes the forwarding handler, so listeners added at any time are reached.
	        _viewModel.FriendListChangedAction -= FriendListChange;
	    }

	    _viewModel = model;
	    _viewModel.FriendListChangedAction += FriendListChange;
	    // Raising the event right after the swap lets listeners re-read Friends from the new
	    // source without waiting for it to change.
	    FriendListChangedAction();
	}
    
    public IList<MultiFriendSelectorFriendModel> Friends
    {
        get { return _viewModel == null ? null : _viewModel.Friends; }
    }
}
