/*
 * Points at an element of the collection screen and ends the stage when it is pressed. Pointing
 * uses that screen's camera. A proxy collider is built on the NGUI layer over the pointed object
 * and forwards presses and clicks to it, and Cleanup removes the proxy.
 */
using UnityEngine;

public class PointAtUIMoshlingTreehouseTutorialView : PointAtUITutorialView
{
	/// <summary>
	/// Set only for stages that end on a UI press; when it is null, Activate flags an
	/// initialisation error.
	/// </summary>
	private GameObject _pressTarget;
	// The proxy collider made for this stage; Cleanup destroys it.
	private GameObject _fingerObject;

	public PointAtUIMoshlingTreehouseTutorialView(TutorialStageData tutorialStage) : base(tutorialStage)
	{
		if(tutorialStage.StageEndTrigger == TutorialStageData.TutorialStageEndTrigger.UI_ELEMENT_PRESSED)
		{
			_pressTarget = TutorialStageView.FindUIElement(tutorialStage.HighlitUIElements[0]);
		}
	}

	protected override Camera TargetObjectCamera
	{
		get
		{
			return SingletonBehaviour<MoshlingCollectionRoot>.Instance._Camera;
		}
	}

	public override void Activate()
	{
		base.Activate();
		SingletonBehaviour<TutorialView>.Instance._FullScreenTouchCollider.enabled = false;
		if(_pressTarget == null)
		{
			_errorInitialising = true;
			return;
		}
		UIEventListener.Get(_pressTarget).onClick += TargetPressed;
	}

	/// <summary>
	/// Called from the base constructor, so this runs before this class's own constructor body.
	/// </summary>
	protected override void SetupViewForObjectAtPosition(GameObject targetObject, Vector3 objectPos)
	{
		if(targetObject == null)
		{
			_errorInitialising = true;
			return;
		}

		base.SetupViewForObjectAtPosition(targetObject, objectPos);

		GameObject fingerObject = new GameObject("TutorialTrigger");
		_fingerObject = fingerObject;
		BoxCollider coll = fingerObject.AddComponent<BoxCollider>();
		// The target must carry a BoxCollider; a missing collider or a different kind makes this
		// throw.
		BoxCollider targetCollider = (BoxCollider)targetObject.collider;
		coll.size = targetCollider.size;
		Vector3 colliderCenter = targetCollider.center;
		colliderCenter.z = -10f; // setting this to -10 so it sits on top of the hand 
		coll.center = colliderCenter;
		fingerObject.transform.parent = SingletonBehaviour<TutorialView>.Instance.transform;
		Vector3 existingObjectPos = objectPos;
		// z is zeroed so that only the collider centre's -10 sets the proxy's depth.
		existingObjectPos.z = 0;
		fingerObject.transform.localPosition = existingObjectPos;
		fingerObject.transform.localScale = targetObject.transform.localScale;
		fingerObject.layer = LayerMask.NameToLayer("NGUI");

		UIForwardEvents forwardEvents = fingerObject.AddComponent<UIForwardEvents>();
		forwardEvents.target = targetObject;
		forwardEvents.onPress = true;
		forwardEvents.onClick = true;
			
		// Turned on here during construction, and Activate then turns it off again.
		SingletonBehaviour<TutorialView>.Instance._FullScreenTouchCollider.enabled = true;
	}

	public override void Cleanup()
	{
		Object.Destroy(_fingerObject);
		base.Cleanup();
	}

	/// <summary>
	/// Unhooks itself, ends the stage, then turns the full-screen collider back on.
	/// </summary>
	private void TargetPressed(GameObject go)
	{
		UIEventListener.Get(_pressTarget).onClick -= TargetPressed;

		SingletonBehaviour<TutorialView>.Instance.StageEndTrigger(TutorialStageData.TutorialStageEndTrigger.UI_ELEMENT_PRESSED, true);

		SingletonBehaviour<TutorialView>.Instance._FullScreenTouchCollider.enabled = true;
	}
}
