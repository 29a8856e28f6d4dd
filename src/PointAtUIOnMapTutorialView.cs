/*
 * Highlights a UI element on the map and, for stages that end on a press, ends the stage when the
 * first highlighted element is clicked. The first element is the button that is pointed at and
 * watched, while the last is the one the hole is drawn around, so the two may differ. Activate
 * hooks the click and moves the button's collider in front of the tutorial overlay in depth.
 * Cleanup puts the collider back and hides the finger.
 */
using UnityEngine;

public class PointAtUIOnMapTutorialView : TextTutorialView
{
	/// <summary>
	/// Fetched only for UI_ELEMENT_PRESSED stages, so it also gates the click hook in Activate.
	/// </summary>
	private BoxCollider _buttonBoxCollider;
	private GameObject _buttonGO;
	private Match3.BoostButton _boostButton;
	private Vector2 _padding;
	private Vector2 _offset;
	private GameObject _objectToHighlight;
	/// <summary>
	/// Saved in Activate so that Cleanup can restore the collider after it is moved.
	/// </summary>
	private Vector3 _previousColliderCenter = Vector3.zero;
	private TutorialStageData.UIElementType _elementType = TutorialStageData.UIElementType.INVALID_ELEMENT;

	public PointAtUIOnMapTutorialView(TutorialStageData tutorialStage) : base(tutorialStage)
	{
		if(tutorialStage.HighlitUIElements != null && tutorialStage.HighlitUIElements.Count > 0) // should never be 0 though
		{
			_elementType = tutorialStage.HighlitUIElements[0];
		}

		_padding = new Vector2(tutorialStage.HighlightPaddingX, tutorialStage.HighlightPaddingY);
		_offset = new Vector2(tutorialStage.HighlightOffsetX, tutorialStage.HighlightOffsetY);
		if (tutorialStage.HighlitUIElements.Count >= 1)
		{
			_buttonGO = TutorialStageView.FindUIElement(tutorialStage.HighlitUIElements[0]);
			// A missing button flags an initialisation error and leaves the collider, the boost
			// button and the highlight object unset.
			if(_buttonGO == null)
			{
				_errorInitialising = true;
				return;
			}
			if(!tutorialStage.HideHandPrompt)
			{
				if(tutorialStage.StageEndTrigger == TutorialStageData.TutorialStageEndTrigger.UI_ELEMENT_PRESSED  || 
				                 tutorialStage.StageEndTrigger == TutorialStageData.TutorialStageEndTrigger.SWAP ||
				   tutorialStage.StageEndTrigger == TutorialStageData.TutorialStageEndTrigger.BOOST_USED)
				{
					SingletonBehaviour<TutorialView>.Instance.ShowPromptFingerAfterDelay(GetUIBoundsInThisSpace(_buttonGO, SingletonBehaviour<TutorialView>.Instance.transform), 1.5f);
				}
			}
			if(tutorialStage.StageEndTrigger == TutorialStageData.TutorialStageEndTrigger.UI_ELEMENT_PRESSED)
			{
				_buttonBoxCollider = _buttonGO.GetComponent<BoxCollider>();
			}
			_boostButton = _buttonGO.GetComponent<Match3.BoostButton>();

			// With one element this is the same object as _buttonGO.
			_objectToHighlight = TutorialStageView.FindUIElement(tutorialStage.HighlitUIElements[tutorialStage.HighlitUIElements.Count-1]);
		}
	}

	public override void Activate()
	{
		base.Activate();
		if(_boostButton != null)
		{
			_boostButton.IsPartOfTutorial = true;
		}
		if (_buttonBoxCollider != null)
		{
			UIEventListener.Get(_buttonGO).onClick += BoostButtonPressed;
			_previousColliderCenter = _buttonBoxCollider.center;
			// Keeps x and y but sets z to one less than TutorialView's local z.
			_buttonBoxCollider.center = new Vector3(
				_previousColliderCenter.x, 
				_previousColliderCenter.y,
				SingletonBehaviour<TutorialView>.Instance.gameObject.transform.localPosition.z - 1f);
		}
	}

	private void BoostButtonPressed(GameObject go)
	{
		// Unhooked first so that repeat clicks cannot end the stage again.
		UIEventListener.Get(_buttonGO).onClick -= BoostButtonPressed;
		SingletonBehaviour<TutorialView>.Instance.StageEndTrigger(TutorialStageData.TutorialStageEndTrigger.UI_ELEMENT_PRESSED, true);
	}

	public override void Cleanup()
	{
		SingletonBehaviour<TutorialView>.Instance.CleanupSwapFinger();
		if (_buttonBoxCollider != null)
		{
			_buttonBoxCollider.center = _previousColliderCenter;
		}

		base.Cleanup();
	}

	public override void SetupBG(TutorialBG tutorialBG)
	{
		Camera camera = TutorialStageView.GetUICameraForElementType(_elementType);// need to get the correct camera here based on the element type

		// Uses the camera chosen for the first element's type, even when the hole is drawn around
		// the last element.
		Rect? holeRect = GetGameUIRectInThisSpace(_objectToHighlight, SingletonBehaviour<TutorialView>.Instance.transform, camera, _offset, _padding);

		tutorialBG.Setup(holeRect, MeshUtils.HoleEdgeType.GRADIENT);
	}
	
	/// <summary>
	/// The new values are used on the next SetupBG.
	/// </summary>
	public override void UpdateHighlightData(TutorialStageData tutorialStage)
	{
		_padding = new Vector2(tutorialStage.HighlightPaddingX, tutorialStage.HighlightPaddingY);
		_offset = new Vector2(tutorialStage.HighlightOffsetX, tutorialStage.HighlightOffsetY);
	}
}
