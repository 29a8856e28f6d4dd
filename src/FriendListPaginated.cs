/*
 * Shows friends one page at a time and slides between pages. Awake makes two copies of the entry
 * template: one holds the visible page and the other is filled off screen. Initialise wraps the
 * given model in a PaginatedViewModel of eight entries per page. The arrow buttons call that view
 * model. It reports each page change back, naming how the new page should appear. The two copies
 * then tween past each other and swap roles when the outgoing tween finishes. After each change
 * the arrows are refreshed from the first and last page flags.
 */
using UnityEngine;

public class FriendListPaginated : MultiFriendSelectorFriendList 
{
	/// <summary>
	/// Seconds each slide tween takes. The same value is used for the incoming and the outgoing
	/// page.
	/// </summary>
	private static float PAGE_TRANSITION_TIME = 0.3f;
	/// <summary>
	/// Page size handed to the view model. It decides how many friends each page holds.
	/// </summary>
	private static int ENTRIES_TO_SHOW = 8;

	public GameObject _ArrowRightEnabledButton;
	public GameObject _ArrowLeftEnabledButton;
	public GameObject _ArrowRightDisabledButton;
	public GameObject _ArrowLeftDisabledButton;
	
	public GameObject _FriendEntryTemplate;

	public Transform _FriendsPositionCenter;
	public Transform _FriendsPositionBottom;

	private GameObject _activeEntries;
	private GameObject _inactiveEntries;

	private PaginatedViewModel _viewModel;

	private void Awake()
	{
		// Only the enabled arrows get click handlers. The disabled variants are purely visual.
		UIEventListener.Get(_ArrowLeftEnabledButton).onClick += OnLeftArrowSelected;
		UIEventListener.Get(_ArrowRightEnabledButton).onClick += OnRightArrowSelected;

		_FriendEntryTemplate.SetActive(false);

		//create a copy of the template with all the entries we want to show, then create a copy of that to cycle through during the transition
		_activeEntries = (GameObject)Instantiate(_FriendEntryTemplate);
		// Both copies share the template's parent. That parent's UIPanel clip range is read later
		// to size the slide distance.
		_activeEntries.transform.SetParentMaintainingTransform(_FriendEntryTemplate.transform.parent);
		_activeEntries.SetActive(false);
		
		_inactiveEntries = (GameObject)Instantiate(_FriendEntryTemplate);
		_inactiveEntries.transform.SetParentMaintainingTransform(_FriendEntryTemplate.transform.parent);
		_inactiveEntries.SetActive(false);
	}

	public override void Initialise( IMultiFriendSelectorFriendModel multiFriendSelectorModel )
	{
		base.Initialise(multiFriendSelectorModel);

		// The view model is created only here. Every handler that reads _viewModel depends on
		// Initialise having run first.
		_viewModel = new PaginatedViewModel(multiFriendSelectorModel, ENTRIES_TO_SHOW );
		_viewModel.FriendListChangedAction += OnFriendListChanged;
		_viewModel.LoadingStateChanged += OnLoadingStateChanged;
	}

	//to be called before the start of the screen setup
	public override void Setup( MultiFriendSelector.Config config )
	{
		// The config is ignored. Setup only recentres the list's parent on the centre marker.
		transform.parent.position = _FriendsPositionCenter.position;
	}

	protected override void OnLoadingStateChanged(LoadingState loadingState) 
	{
		base.OnLoadingStateChanged(loadingState);
		ToggleArrows();
    }

	private void OnFriendListChanged(PaginatedViewModel.PageShowMethod pageShowMethod)
	{
		base.OnFriendListChanged();
		
		// The z component of an NGUI clip range is the panel width. Pages slide by exactly one
		// panel width, so the off-screen page starts just outside the clipped area.
		float newFriendXPosition = _activeEntries.transform.parent.GetComponent<UIPanel>().clipRange.z;

		Vector3 entriesRightPosition = new Vector3(-newFriendXPosition, 0, 0);
		Vector3 entriesLeftPosition = new Vector3(newFriendXPosition, 0, 0);

		// INSTANT fills the visible copy in place, with no tween and no swap.
		if(pageShowMethod == PaginatedViewModel.PageShowMethod.INSTANT)
		{
			_activeEntries.SetActive(true);
			_activeEntries.GetComponent<FriendListPaginatedEntries>().PopulateEntries(_viewModel.Friends);
		}
		
		if(pageShowMethod == PaginatedViewModel.PageShowMethod.PREVIOUS)
		{
			_inactiveEntries.SetActive(true);
			_inactiveEntries.GetComponent<FriendListPaginatedEntries>().PopulateEntries(_viewModel.Friends);
			// PREVIOUS places the incoming page at x = -width and slides it to 0. The current page
			// moves to +width. With a width of 600, the new page enters from -600.
			_inactiveEntries.transform.localPosition = entriesRightPosition;

			TweenPosition.Begin(_inactiveEntries, PAGE_TRANSITION_TIME, Vector3.zero);
			// When the outgoing tween ends, the references swap. The copy just shown becomes
			// _activeEntries, ready for the next transition.
			TweenPosition.Begin(_activeEntries, PAGE_TRANSITION_TIME, entriesLeftPosition).onFinished += SwapInactiveToInactive;
		}

		if(pageShowMethod == PaginatedViewModel.PageShowMethod.NEXT)
		{
        	_inactiveEntries.SetActive(true);
			_inactiveEntries.GetComponent<FriendListPaginatedEntries>().PopulateEntries(_viewModel.Friends);
			// NEXT mirrors PREVIOUS. The incoming page starts at +width and the outgoing page
			// leaves towards -width.
			_inactiveEntries.transform.localPosition = entriesLeftPosition;
			
			TweenPosition.Begin(_inactiveEntries, PAGE_TRANSITION_TIME, Vector3.zero);
			TweenPosition.Begin(_activeEntries, PAGE_TRANSITION_TIME, entriesRightPosition).onFinished += SwapInactiveToInactive;
		}
		
		ToggleArrows();
	}

	/// <summary>
	/// Swaps which copy counts as active and which as off screen. It runs after the slide, so the
	/// next page change fills the copy that is now hidden.
	/// </summary>
	private void SwapInactiveToInactive(UITweener tween)
	{
		GameObject newInactive = _inactiveEntries;
		_inactiveEntries = _activeEntries;
		_activeEntries = newInactive;

		ToggleArrows();
    }

	private void ToggleArrows()
	{
		// At an edge, the enabled arrow loses its collider and is hidden, and its disabled
		// counterpart is shown instead. On a single-page list both arrows show as disabled.
		_ArrowRightEnabledButton.collider.enabled = !_viewModel.IsLastPage;
		_ArrowLeftEnabledButton.collider.enabled = !_viewModel.IsFirstPage;

		_ArrowRightEnabledButton.SetActive(!_viewModel.IsLastPage);
		_ArrowLeftEnabledButton.SetActive(!_viewModel.IsFirstPage);
		
		_ArrowRightDisabledButton.SetActive(_viewModel.IsLastPage);
		_ArrowLeftDisabledButton.SetActive(_viewModel.IsFirstPage);
	}

    private void OnLeftArrowSelected(GameObject go)
    {
        SoundManager.Instance.PlaySound(SoundManager.SoundType.UI_SCROLL);
        _viewModel.PreviousPage();
    }

    private void OnRightArrowSelected(GameObject go)
    {
        SoundManager.Instance.PlaySound(SoundManager.SoundType.UI_SCROLL);
        _viewModel.NextPage();
    }
}
