/*
 * Base behaviour for a friend-list panel that follows a friend model's loading events. It shows a
 * spinner while loading and hides the no-friends notice during loading and on error. It records
 * whether the last load succeeded, and OnFriendListChanged uses that flag to decide whether the
 * notice should appear. Subclasses implement Setup and may override either handler.
 */
using System.Linq;
using UnityEngine;

public abstract class MultiFriendSelectorFriendList : MonoBehaviour
{
	public GameObject _NoFriendsAvailable;
	public SpinnerUI _Spinner;
	
	protected IMultiFriendSelectorFriendModel _model;
    protected bool _isOnline;
    protected bool _active;

    public abstract void Setup(MultiFriendSelector.Config config);

    public virtual void Initialise(IMultiFriendSelectorFriendModel model)
	{
		// The model is kept so the handlers and TotalSelectedFriends read from the same source;
		// loading events start arriving only after this subscription.
		_model = model;
		_model.LoadingStateChanged += OnLoadingStateChanged;
        _active = true;
	}

    protected virtual void OnLoadingStateChanged(LoadingState loadingState)
	{
		switch (loadingState)
		{
		case LoadingState.LOADING:
			_NoFriendsAvailable.SetActive(false);
			_Spinner.StartSpinning();
			break;
		case LoadingState.LOADING_COMPLETE:
			_Spinner.StopSpinning();
            _isOnline = true;
			break;
		case LoadingState.LOADING_ERROR:
            // Marking offline here makes OnFriendListChanged keep the no-friends notice hidden, so
            // an error is not shown as an empty friend list.
            _isOnline = false;
			_Spinner.StopSpinning();
			_NoFriendsAvailable.SetActive(false);
			break;
		}
	}

    protected virtual void OnFriendListChanged()
    {
        // The notice appears only when the last load completed and the list is empty; any friends,
        // or an offline or error state, keep it hidden.
        if (_model.Friends.Count > 0 || !_isOnline)
        {
            _NoFriendsAvailable.SetActive(false);
        }
        else
        {
            _NoFriendsAvailable.SetActive(true);
        }
    }

    public int TotalSelectedFriends
    {
        // Counts selected entries in whatever list the model currently exposes, which for a
        // filtered model is only its visible subset.
        get { return _model.Friends.Where(friend => friend.IsSelected).Count(); }
    }

    public void setActive(bool active)
    {
        _active = active;
    }
}
