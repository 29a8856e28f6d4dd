/*
 * Runs a tutorial stage that highlights one in-game UI element, normally a boost button, and ends
 * the stage when the player presses it. The constructor finds the element, stores the hole padding
 * and offset, and may queue the pointing finger. SetupBG then cuts the highlight hole, and
 * Activate makes the button reachable above the tutorial overlay. In landscape the button itself
 * is pulled forward in depth and put back when pressed; in portrait a separate large collider is
 * placed over it and forwards the click. Activate turns off the full-screen touch collider, and
 * each press handler turns it back on before ending the stage.
 */
using UnityEngine;
using Match3;

public class InGameBoostTutorial : TextTutorialView
{
	/// <summary>
	/// Element found for the first highlighted type; SetupBG and Activate look it up again.
	/// </summary>
	private GameObject _buttonGO;
	private BoostButton _boostButton;
	/// <summary>
	/// World position before Activate moved the button forward; it is recorded only in landscape,
	/// and BoostButtonPressed puts it back.
	/// </summary>
	private Vector3 _originalButtonPosition;
	private Vector2 _padding;
	private Vector2 _offset;
	/// <summary>
	/// Portrait-only click proxy, created in Activate and destroyed by ColliderHelperClick.
	/// </summary>
	private GameObject _colliderHelper;
	private TutorialStageData _tutorialStage;
	/// <summary>
	/// Stays INVALID_ELEMENT when the stage lists no highlighted elements; it picks the UI camera
	/// in SetupBG and Activate.
	/// </summary>
	private TutorialStageData.UIElementType _elementType = TutorialStageData.UIElementType.INVALID_ELEMENT;

	public InGameBoostTutorial(TutorialStageData tutorialStage) : base(tutorialStage)
	{
		_tutorialStage = tutorialStage;
		
		if(tutorialStage.HighlitUIElements != null && tutorialStage.HighlitUIElements.Count > 0)
		{
			_elementType = tutorialStage.HighlitUIElements[0];
			_buttonGO = TutorialStageView.FindUIElement(_elementType);

		}
		_padding = new Vector2(tutorialStage.HighlightPaddingX, tutorialStage.HighlightPaddingY);
		_offset = new Vector2(tutorialStage.HighlightOffsetX, tutorialStage.HighlightOffsetY);
		// Turned on so touches are caught while the stage is shown; Activate turns it off again.
		SingletonBehaviour<TutorialView>.Instance._FullScreenTouchCollider.enabled = true;
		
		if(!tutorialStage.HideHandPrompt)
		{
			// The finger is queued, after a 1.5 second delay, only for stages that end on a UI
			// press, a swap or a boost use.
			if(tutorialStage.StageEndTrigger == TutorialStageData.TutorialStageEndTrigger.UI_ELEMENT_PRESSED  || 
                                                tutorialStage.StageEndTrigger == TutorialStageData.TutorialStageEndTrigger.SWAP ||
			   tutorialStage.StageEndTrigger == TutorialStageData.TutorialStageEndTrigger.BOOST_USED)
			{
				SingletonBehaviour<TutorialView>.Instance.ShowPromptFingerAfterDelay(GetUIBoundsInThisSpace(_buttonGO, SingletonBehaviour<TutorialView>.Instance.transform), 1.5f);
			}
		}
	}

	/// <summary>
	/// Portrait click path: the proxy gets the touch, so SimulateClick clicks the real button
	/// before the stage ends with UI_ELEMENT_PRESSED, and then the proxy is removed.
	/// </summary>
	private void ColliderHelperClick(GameObject go)
	{
		SingletonBehaviour<TutorialView>.Instance._FullScreenTouchCollider.enabled = true;
		BoostButton boostButton = _buttonGO.GetComponent<BoostButton>();
		boostButton.SimulateClick();
		SingletonBehaviour<TutorialView>.Instance.StageEndTrigger(TutorialStageData.TutorialStageEndTrigger.UI_ELEMENT_PRESSED, true);
		GameObject.Destroy(_colliderHelper);
	}

	/// <summary>
	/// Keeps x and y but takes the depth of the full-screen touch collider, so the button sits at
	/// the overlay's z before Activate pushes it 10 further in local space.
	/// </summary>
	private Vector3 CalculateNewPosition(Vector3 position)
	{
		return new Vector3(position.x, position.y, SingletonBehaviour<TutorialView>.Instance._FullScreenTouchCollider.transform.position.z);
	}
	
	private void BoostButtonPressed(GameObject go)
	{
		SingletonBehaviour<TutorialView>.Instance._FullScreenTouchCollider.enabled = true;
		
		// Unhooked first so that a second click cannot end the stage again.
		UIEventListener.Get(_buttonGO).onClick -= BoostButtonPressed;
		_buttonGO.transform.position = _originalButtonPosition;
		SingletonBehaviour<TutorialView>.Instance.StageEndTrigger(TutorialStageData.TutorialStageEndTrigger.UI_ELEMENT_PRESSED, true);
		SingletonBehaviour<TutorialView>.Instance.CleanupSwapFinger();
	}
	
	public override void SetupBG(TutorialBG tutorialBG)
	{
		if(_tutorialStage.HighlitUIElements.Count > 0)
		{
			_buttonGO = TutorialStageView.FindUIElement(_tutorialStage.HighlitUIElements[0]);

			Camera camera = TutorialStageView.GetUICameraForElementType(_elementType);// need to get the correct camera here based on the element type

			// The hole rect is worked out in TutorialView's space, shifted by _offset and grown by
			// _padding.
			Rect? holeRect = GetGameUIRectInThisSpace(_buttonGO, SingletonBehaviour<TutorialView>.Instance.transform, camera, _offset, _padding);
		
			tutorialBG.Setup(holeRect, MeshUtils.HoleEdgeType.GRADIENT);
		}
	}
	
	/// <summary>
	/// Only refreshes padding and offset; the new values take effect on the next SetupBG.
	/// </summary>
	public override void UpdateHighlightData(TutorialStageData tutorialStage)
	{
		_padding = new Vector2(tutorialStage.HighlightPaddingX, tutorialStage.HighlightPaddingY);
		_offset = new Vector2(tutorialStage.HighlightOffsetX, tutorialStage.HighlightOffsetY);
	}
	
	public override void Activate()
	{
		base.Activate();
		// Setup happens only when exactly one element is highlighted; otherwise only the
		// full-screen collider is turned off.
		if(_tutorialStage.HighlitUIElements.Count == 1)
		{
			_buttonGO = TutorialStageView.FindUIElement(_tutorialStage.HighlitUIElements[0]);
			BoxCollider boxCollider = _buttonGO.GetComponent<BoxCollider>();
			// A button without a BoxCollider skips both orientation paths but is still flagged as
			// part of the tutorial below.
			if(boxCollider != null)
			{
				if(SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation == DeviceManager.OrientationType.LANDSCAPE)
				{
					_originalButtonPosition = _buttonGO.transform.position;
					// World z moves to the overlay collider's z, then local z drops by 10, which
					// puts the button in front of that collider.
					_buttonGO.transform.position = CalculateNewPosition(_buttonGO.transform.position);
					Vector3 pos = _buttonGO.transform.localPosition;
					pos.z -= 10f;
					_buttonGO.transform.localPosition = pos;
					UIEventListener.Get(_buttonGO).onClick += BoostButtonPressed;
				}
				else
				{
					_colliderHelper = new GameObject("Portrait Collider Helper");
					_colliderHelper.transform.SetParentMaintainingTransform(SingletonBehaviour<TutorialView>.Instance.transform);
					_colliderHelper.SetLayerRecursively(SingletonBehaviour<TutorialView>.Instance.gameObject.layer);
					BoxCollider colliderHelper = _colliderHelper.AddComponent<BoxCollider>();
					// Centre shifted one unit toward negative z.
					colliderHelper.center = new Vector3(colliderHelper.center.x, colliderHelper.center.y, colliderHelper.center.z-1);
					
					UIEventListener.Get(_colliderHelper).onClick += ColliderHelperClick;

					Vector3 buttonGOPosition = _buttonGO.transform.position;

					Camera uiCam = TutorialStageView.GetUICameraForElementType(_elementType);
					// The button's screen point is found with its own UI camera, then mapped back
					// to world space through the focused camera, so the proxy lands over the
					// button as it is drawn.
					Vector3 screenPos = uiCam.WorldToScreenPoint(buttonGOPosition);
					Vector3 worldPos = SingletonBehaviour<WindowStackController>.Instance._FocusedCamera.ScreenToWorldPoint(screenPos);
					_colliderHelper.transform.position = worldPos;
					_colliderHelper.transform.localPosition = new Vector3(_colliderHelper.transform.localPosition.x, _colliderHelper.transform.localPosition.y, -10f);
					// A default BoxCollider is one unit square, so this scale makes the proxy 100
					// by 100 units in its parent's space.
					_colliderHelper.transform.localScale = new Vector3(100f, 100f, 1f);
				}
			}
			_boostButton = _buttonGO.GetComponent<BoostButton>();
			if(_boostButton != null)
			{
				// Set whenever the element has a BoostButton, in either orientation.
				_boostButton.IsPartOfTutorial = true;
			}
		}
		// Turned off last so that touches can reach the highlighted button or its proxy.
		SingletonBehaviour<TutorialView>.Instance._FullScreenTouchCollider.enabled = false;
	}
}
