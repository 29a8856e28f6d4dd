/*
 * Base for stages that point at a single UI element whose screen position comes from a camera
 * chosen by the subclass. The constructor finds the element, maps it into TutorialView space and
 * passes it to the SetupViewForObjectAtPosition hook, and it may also queue the finger. SetupBG
 * cuts the hole around the element with the stored offset and padding.
 */
using UnityEngine;

public abstract class PointAtUITutorialView : TextTutorialView
{
	private GameObject _objectToPointAt;
	private Vector2 _padding;
	private Vector2 _offset;
	/// <summary>
	/// Read during construction, so an override must not depend on fields that its own constructor
	/// sets.
	/// </summary>
	protected abstract Camera TargetObjectCamera
	{
		get;
	}

	public PointAtUITutorialView(TutorialStageData tutorialStage) : base(tutorialStage)
	{
		_padding = new Vector2(tutorialStage.HighlightPaddingX, tutorialStage.HighlightPaddingY);
		_offset = new Vector2(tutorialStage.HighlightOffsetX, tutorialStage.HighlightOffsetY);
		// With zero or several elements nothing is pointed at, and _objectToPointAt stays null.
		if (tutorialStage.HighlitUIElements.Count == 1)
		{
			_objectToPointAt = TutorialStageView.FindUIElement(tutorialStage.HighlitUIElements[0]);
			Vector3 outPos = GetGameUIBoundsInThisSpace(_objectToPointAt, SingletonBehaviour<TutorialView>.Instance.transform, TargetObjectCamera);

			SetupViewForObjectAtPosition(_objectToPointAt, outPos);
			if(!tutorialStage.HideHandPrompt)
			{
				if(tutorialStage.StageEndTrigger == TutorialStageData.TutorialStageEndTrigger.UI_ELEMENT_PRESSED  || 
				                 tutorialStage.StageEndTrigger == TutorialStageData.TutorialStageEndTrigger.SWAP ||
				   tutorialStage.StageEndTrigger == TutorialStageData.TutorialStageEndTrigger.BOOST_USED)
				{
					SingletonBehaviour<TutorialView>.Instance.ShowPromptFingerAfterDelay(GetUIBoundsInThisSpace(_objectToPointAt, SingletonBehaviour<TutorialView>.Instance.transform), 1.5f);
				}
			}
		}
	}

	/// <summary>
	/// Empty by default, so overrides add setup for their screen. It runs from the base
	/// constructor.
	/// </summary>
	protected virtual void SetupViewForObjectAtPosition(GameObject targetObject, Vector3 objectPos)
	{

	}

	public override void SetupBG(TutorialBG tutorialBG)
	{
		Rect? holeRect = GetGameUIRectInThisSpace(_objectToPointAt, SingletonBehaviour<TutorialView>.Instance.transform, TargetObjectCamera, _offset, _padding);

		tutorialBG.Setup(holeRect, MeshUtils.HoleEdgeType.GRADIENT);
	}

	public override void Activate()
	{
		base.Activate();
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
