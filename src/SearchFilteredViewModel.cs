/*
 * Filters a source model by the search box text. The result is rebuilt whenever the source list
 * changes or a new pattern is assigned. Loading-state events are passed straight through. Until
 * either event fires, the visible list is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class SearchFilteredViewModel : IMultiFriendSelectorFriendModel
{
	private IMultiFriendSelectorFriendModel _model;
	private SearchBoxModel _searchBoxModel;
	private List<MultiFriendSelectorFriendModel> _visibleFriends = new List<MultiFriendSelectorFriendModel>();

	public event Action FriendListChangedAction = delegate {};
	public event Action<LoadingState> LoadingStateChanged = delegate {};

	public SearchFilteredViewModel(IMultiFriendSelectorFriendModel model, SearchBoxModel searchBoxModel)
	{
		_model = model;
		_model.FriendListChangedAction += UpdatedFriends;
		_model.LoadingStateChanged += state => LoadingStateChanged(state);

		_searchBoxModel = searchBoxModel;
		_searchBoxModel.SearchPatternChanged += UpdatedFriends;
	}

	private void UpdatedFriends()
	{
		_visibleFriends = _model.Friends
			.Where(friend => string.IsNullOrEmpty(_searchBoxModel.SearchPattern) || friend.Name.IndexOf(_searchBoxModel.SearchPattern, StringComparison.CurrentCultureIgnoreCase) >= 0)
			.ToList();
		FriendListChangedAction();
	}

	public IList<MultiFriendSelectorFriendModel> Friends
	{
		get { return _visibleFriends.AsReadOnly(); }
	}
}
