using System;
using Match3;
using UnityEngine;

/// <summary>
/// Put on a glump's view when it moves onto the gem it swallows: the glump slides onto the cell,
/// the swallowed gem goes, and both board events complete. The component stays on the glump so
/// that, when the glump later gives the gem back, UnSplat plays the release.
/// </summary>
public class GlumpGemAnimation : MonoBehaviour
{
	public void start(BoardView.GlumpGemEventHolder eventHolder, AnimatedBoardView boardView)
	{
		GemMovedEvent movedEvent = eventHolder.MovedEvent;
		GemView glumpView = boardView.GetGemViewForGem(movedEvent.Gem);
		GemView swallowedView = boardView.GetGemViewForGem(eventHolder.RemovedEvent.RemovedGemInfo.GemRef);
		Vector2 targetPosition = boardView.GetTileViewForTile(movedEvent.DestinationTile).Position;

		boardView.GemStartedMoving(movedEvent);
		glumpView.MoveToPosition(targetPosition, delegate
		{
			boardView.GemStoppedMoving(movedEvent.Gem);
			if (swallowedView != null)
			{
				swallowedView.ReadyToDestroy = true;
			}
			eventHolder.RemovedCompleteAction();
			eventHolder.MovedCallbackAction();
		}, GoEaseType.Linear);
	}

	/// <summary>
	/// The glump lets go: the freed jelly plays its de-glump form animation, then this component
	/// goes.
	/// </summary>
	public void UnSplat(Jelly jelly, Action completeCallback)
	{
		jelly.PlayActionAnimation(Jelly.ActionAnimationType.SPECIAL_GEM_FORM, delegate
		{
			Destroy(this);
			if (completeCallback != null)
			{
				completeCallback();
			}
		}, Jelly.PlayActionExtraReason.DEGLUMP);
	}
}
