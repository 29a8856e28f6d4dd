/*
 * Turns the movement of one touch into at most one drag direction. The owner creates a detector at
 * touch-down, feeds it positions, and listens for dragOccurred.
 */
using System;
using UnityEngine;

public class TileDragDetector
{
	private enum DragState
	{
		IDLE,
		WAITING_FOR_DRAG,
		COMPLETE
	}
	
	private const float X_MOVEMENT_AMOUNT_FOR_MOVE = (30.0f);
	private const float Y_MOVEMENT_AMOUNT_FOR_MOVE = (30.0f);
	
	Vector2 _startTouchPosition = Vector2.zero;
	CommonTypes.Vector2Int _modelPositionTouchBeganOn = new CommonTypes.Vector2Int(0, 0);
	
	DragState _dragState = DragState.WAITING_FOR_DRAG;
	
	public TileDragDetector(Vector2 startTouchPosition, CommonTypes.Vector2Int modelPositionTouchBeganOn)
	{
		_startTouchPosition = startTouchPosition;
		_dragState = DragState.WAITING_FOR_DRAG;
		_modelPositionTouchBeganOn = modelPositionTouchBeganOn;
	}

	public CommonTypes.Vector2Int ModelPositionDragStartedOn { get { return _modelPositionTouchBeganOn; } }
	
	public void UpdatePosition(Vector2 updatedPosition)
	{
		// Once a direction has fired, the state stays COMPLETE, so a detector never reports a
		// second drag.
		if (_dragState != DragState.WAITING_FOR_DRAG)
		{
			return;
		}
		
		Vector2 change = updatedPosition - _startTouchPosition;
		
		bool moved = false;
		CommonTypes.Direction direction = CommonTypes.Direction.LEFT;
		
		// The horizontal axis is tested first. A change of (40, 50) passes both 30-unit thresholds
		// but reports RIGHT. A change of exactly 30 does not count.
		if (Mathf.Abs(change.x) > X_MOVEMENT_AMOUNT_FOR_MOVE)
		{
			moved = true;
            direction = change.x > 0 ? CommonTypes.Direction.RIGHT : CommonTypes.Direction.LEFT;
		}
		else if (Mathf.Abs(change.y) > Y_MOVEMENT_AMOUNT_FOR_MOVE)
		{
			moved = true;
            direction = change.y > 0 ? CommonTypes.Direction.UP : CommonTypes.Direction.DOWN;
		}
		
		if (moved)
		{
			_dragState = DragState.COMPLETE;
			dragOccurred(this, direction);
		}
	}

	public event Action<TileDragDetector, CommonTypes.Direction> dragOccurred = delegate {};
}
