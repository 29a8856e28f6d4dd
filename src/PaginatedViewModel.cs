/*
 * Shows one page of a friend model at a time. The page is a copied slice of the source, recomputed
 * on every page move. Whenever the source list changes, it goes back to the first page. Its own
 * FriendListChangedAction reports whether the new page came from the source changing or from
 * moving forward or back. Loading-state events are passed straight through from the source.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PaginatedViewModel
{
    private int _maxEntriesToShow;
    private List<MultiFriendSelectorFriendModel> _visibleFriends;
    private IMultiFriendSelectorFriendModel _model;
    private int _currentPageIndex;

    public enum PageShowMethod
    {
        INSTANT,
        PREVIOUS,
        NEXT
    }

    public event Action<PageShowMethod> FriendListChangedAction = delegate {};
    public event Action<LoadingState> LoadingStateChanged = delegate {};

    public PaginatedViewModel(IMultiFriendSelectorFriendModel model, int maxEntriesToShow)
    {
        _model = model;
        _maxEntriesToShow = maxEntriesToShow;
        _visibleFriends = new List<MultiFriendSelectorFriendModel>(_maxEntriesToShow);
        
        // With an empty source the visible page stays empty until the first change event.
        if (model.Friends.Count > 0)
        {
            UpdateVisibleFriends(PageShowMethod.INSTANT);
        }

        _model.FriendListChangedAction += UpdatedFriends;
        _model.LoadingStateChanged += state => LoadingStateChanged(state);
    }

    private void UpdatedFriends()
    {
        // Going back to page 0 first keeps the start index within the new list, however short it
        // has become.
        ResetPageIndex();
        UpdateVisibleFriends(PageShowMethod.INSTANT);
    }

    private void UpdateVisibleFriends(PageShowMethod showMethod)
    {
        int startingIndex = _currentPageIndex*_maxEntriesToShow;
        // Example with 25 friends and 10 per page: page 2 starts at 20 and takes Clamp(5, 0, 10) =
        // 5 entries.
        int totalToRetrieve = Mathf.Clamp(_model.Friends.Count - startingIndex, 0, _maxEntriesToShow);

        _visibleFriends = new List<MultiFriendSelectorFriendModel>(_model.Friends).GetRange(startingIndex, totalToRetrieve);
        FriendListChangedAction(showMethod);
    }

    public void NextPage()
    {
        // The index never goes past MaxPageIndex, so the last page is never empty unless the
        // source is empty.
        if (IsLastPage)
        {
            return;
        }

        _currentPageIndex++;
        UpdateVisibleFriends(PageShowMethod.NEXT);
    }

    public void PreviousPage()
    {
        if (IsFirstPage)
        {
            return;
        }

        _currentPageIndex--;
        UpdateVisibleFriends(PageShowMethod.PREVIOUS);
    }

    public void ResetPageIndex()
    {
        _currentPageIndex = 0;
    }

    public IList<MultiFriendSelectorFriendModel> Friends
    {
        get { return _visibleFriends.AsReadOnly(); }
    }

    public bool IsFirstPage
    {
        get { return _currentPageIndex == 0; }
    }

    public bool IsLastPage
    {
        get { return _currentPageIndex == MaxPageIndex; }
    }

    private int MaxPageIndex
    {
        // 25 friends at 10 per page gives Ceiling(2.5) - 1 = 2. For 0 friends, -1 is raised to 0,
        // so an empty list has a single page that is both first and last.
        get { return Math.Max(0, (int) Math.Ceiling((float)_model.Friends.Count/(float) _maxEntriesToShow) - 1); }
    }
}
