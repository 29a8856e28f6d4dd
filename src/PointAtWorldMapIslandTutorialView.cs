/*
 * Points at a fixed world map island and ends the stage when it is clicked. The constructor turns
 * off island 1's collider and targets island 2. The hole and the finger use hand-set coordinates
 * that depend on device orientation.
 */
using UnityEngine;

public class PointAtWorldMapIslandTutorialView : PointAtUITutorialView
{
	private GameObject _pressTarget;

	public PointAtWorldMapIslandTutorialView(TutorialStageData tutorialStage) : base(tutorialStage)
	{
		SingletonBehaviour<WorldMap>.Instance.GetIslandGO(1).collider.enabled = false;
		_pressTarget = SingletonBehaviour<WorldMap>.Instance.GetIslandGO(2);
	}

	protected override Camera TargetObjectCamera
	{
		get
		{
			return SingletonBehaviour<WindowStackController>.Instance._FocusedCamera;
		}
	}

	public override void SetupBG(TutorialBG tutorialBG)
	{
		// Fixed hole rectangles in TutorialView space, one per orientation, rather than bounds
		// taken from the target.
		Rect holeRect = SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation == DeviceManager.OrientationType.LANDSCAPE ? new Rect(-50f, -360f, 180f, 210f) : new Rect(80f, -400f, 180f, 210f);

		tutorialBG.Setup(holeRect, MeshUtils.HoleEdgeType.GRADIENT);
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

		Vector3 pos = _pressTarget.transform.position;
		// For example, an island at (100, 500) in landscape puts the finger at (140, 220).
		if(SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation == DeviceManager.OrientationType.LANDSCAPE)
		{
			pos.y -= 280f;
			pos.x += 40f;
		}
		else
		{
			pos.y -= 320f;
			pos.x += 170f;
		}

		SingletonBehaviour<TutorialView>.Instance.ShowPromptFingerAfterDelay(pos, 1.5f);


		UIEventListener.Get(_pressTarget).onClick += TargetPressed;

		// ClickCatcher's collider centre is shifted for this stage and reset to the origin in
		// TargetPressed.
		SingletonBehaviour<ClickCatcher>.Instance.GetComponent<BoxCollider>().center = new Vector3(0, .42f , 0);
	}

	private void TargetPressed(GameObject go)
	{
		SingletonBehaviour<ClickCatcher>.Instance.GetComponent<BoxCollider>().center = new Vector3(0,0,0);
		UIEventListener.Get(_pressTarget).onClick -= TargetPressed;

		// Passes false here, unlike the other press handlers.
		SingletonBehaviour<TutorialView>.Instance.StageEndTrigger(TutorialStageData.TutorialStageEndTrigger.UI_ELEMENT_PRESSED, false);
		SingletonBehaviour<TutorialView>.Instance.CleanupSwapFinger();

		SingletonBehaviour<TutorialView>.Instance._FullScreenTouchCollider.enabled = true;
	}
}
