/*
 * Shows friends four per page with arrow buttons and animates page changes by sliding between two
 * clones of an entry template. On a page change, the hidden clone gets the new page, starts one
 * panel height away, and tweens to zero while the visible clone tweens off the other side. The two
 * references then swap. Enabled and disabled arrow versions follow the view model's first and last
 * page flags, and arrows act only while _active is set.
 */
using UnityEngine;

public class InviteFriendsPaginated : MultiFriendSelectorFriendList {

	public GameObject _ArrowRightEnabledButton;
	public GameObject _ArrowLeftEnabledButton;

	public GameObject _ArrowRightDisabledButton;
	public GameObject _ArrowLeftDisabledButton;

	public GameObject _FriendEntryTemplate;

	public Transform _FriendsPositionCenter;
	public Transform _FriendsPositionBottom;

	private static float PAGE_TRANSITION_TIME = 0.3f;
	private static int ENTRIES_TO_SHOW = 4;

	private GameObject _activeEntries;
	private GameObject _inactiveEntries;

	private PaginatedViewModel _viewModel;

	private void Awake() {
		UIEventListener.Get(_ArrowLeftEnabledButton).onClick += OnLeftArrowSelected;
		UIEventListener.Get(_ArrowRightEnabledButton).onClick += OnRightArrowSelected;

		// The template itself stays hidden. Only the two clones are ever shown.
		_FriendEntryTemplate.SetActive(false);

		_activeEntries = (GameObject)Instantiate(_FriendEntryTemplate);
		// Clones sit beside the template under its parent, keeping their world transform.
		_activeEntries.transform.SetParentMaintainingTransform(_FriendEntryTemplate.transform.parent);
		_activeEntries.SetActive(false);

		_inactiveEntries = (GameObject)Instantiate(_FriendEntryTemplate);
		_inactiveEntries.transform.SetParentMaintainingTransform(_FriendEntryTemplate.transform.parent);
		_inactiveEntries.SetActive(false);
	}

	public override void Initialise(IMultiFriendSelectorFriendModel multiFriendSelectorModel)
	{
		base.Initialise(multiFriendSelectorModel);
		_viewModel = new PaginatedViewModel(multiFriendSelectorModel, ENTRIES_TO_SHOW);

		_viewModel.FriendListChangedAction += OnFriendListUpdated;
		_viewModel.LoadingStateChanged += OnLoadingStateChanged;
		// The first fill is INSTANT, putting the first page on the active clone without animation.
		OnFriendListUpdated(PaginatedViewModel.PageShowMethod.INSTANT);
	}

	public override void Setup(MultiFriendSelector.Config config) {
		// Only moves the parent to the centre anchor. The config is not read.
		transform.parent.position = _FriendsPositionCenter.position;
	}

	protected override void OnLoadingStateChanged (LoadingState loadingState)
	{
		base.OnLoadingStateChanged (loadingState);
		ToggleArrows ();
	}

	private void OnFriendListUpdated(PaginatedViewModel.PageShowMethod pageShowMethod) {
		OnFriendListChanged();

		// The slide distance is the parent panel's clip height (clipRange.w), so the incoming page
		// starts just outside the clipped area.
		var myTransitionDistance = _activeEntries.transform.parent.GetComponent<UIPanel>().clipRange.w;

		Vector3 movementUp = new Vector3 (0f, myTransitionDistance, 0);
		Vector3 movementDown = new Vector3 (0f, -myTransitionDistance, 0);

		if (pageShowMethod == PaginatedViewModel.PageShowMethod.INSTANT) {
			_activeEntries.SetActive(true);
			_activeEntries.GetComponent<InviteFriendsPaginatedEntries>().PopulateEntries(_viewModel.Friends);
		}

		// For PREVIOUS, with a clip height of 400, the new page enters from y=400 while the old
		// page leaves to y=-400. NEXT mirrors this.
		if (pageShowMethod == PaginatedViewModel.PageShowMethod.PREVIOUS) {
			_inactiveEntries.SetActive(true);
			_inactiveEntries.GetComponent<InviteFriendsPaginatedEntries>().PopulateEntries(_viewModel.Friends);
			_inactiveEntries.transform.localPosition = movementUp;
			TweenPosition.Begin(_inactiveEntries, PAGE_TRANSITION_TIME, Vector3.zero);
			// The swap waits for the outgoing tween to finish, so the next change refills the
			// clone that has left view.
			TweenPosition.Begin (_activeEntries, PAGE_TRANSITION_TIME, movementDown).onFinished += SwapInactiveToInactive;
		}

		if (pageShowMethod == PaginatedViewModel.PageShowMethod.NEXT) {
			_inactiveEntries.SetActive(true);
			_inactiveEntries.GetComponent<InviteFriendsPaginatedEntries>().PopulateEntries(_viewModel.Friends);
			_inactiveEntries.transform.localPosition = movementDown;
			TweenPosition.Begin(_inactiveEntries, PAGE_TRANSITION_TIME, Vector3.zero);
			TweenPosition.Begin (_activeEntries, PAGE_TRANSITION_TIME, movementUp).onFinished += SwapInactiveToInactive;
		}

		ToggleArrows ();
	}

	private void SwapInactiveToInactive(UITweener tween) {
		var temp = _inactiveEntries;
		_inactiveEntries = _activeEntries;
		_activeEntries = temp;
		ToggleArrows ();
	}

	private void ToggleArrows() {
		// Both the collider and the active flag are switched, so a hidden enabled arrow cannot
		// take clicks.
		_ArrowRightEnabledButton.collider.enabled = !_viewModel.IsLastPage;
		_ArrowLeftEnabledButton.collider.enabled = !_viewModel.IsFirstPage;

		_ArrowRightEnabledButton.SetActive(!_viewModel.IsLastPage);
		_ArrowLeftEnabledButton.SetActive(!_viewModel.IsFirstPage);

		_ArrowRightDisabledButton.SetActive(_viewModel.IsLastPage);
		_ArrowLeftDisabledButton.SetActive(_viewModel.IsFirstPage);

	}


	private void OnLeftArrowSelected(GameObject go) {
		if (_active) {
			SingletonBehaviour<SoundManager>.Instance.PlaySound (SoundManager.SoundType.UI_SCROLL);
			_viewModel.PreviousPage();
		}
	}

	private void OnRightArrowSelected(GameObject go) {
		if (_active) {
			SingletonBehaviour<SoundManager>.Instance.PlaySound (SoundManager.SoundType.UI_SCROLL);
			_viewModel.NextPage();
		}
	}
	
	
	
}
