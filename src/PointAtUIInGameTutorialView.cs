/*
 * Points at a UI element, locating it on screen with the game's in-front camera.
 */
using UnityEngine;

public class PointAtUIInGameTutorialView : PointAtUITutorialView
{
	public PointAtUIInGameTutorialView(TutorialStageData tutorialStage) : base(tutorialStage)
	{
	}

	protected override Camera TargetObjectCamera
	{
		get
		{
			return SingletonBehaviour<GameVisuals>.Instance._InFrontCamera;
		}
	}
}
