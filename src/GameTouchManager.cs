using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using QAAutomation.Helpers.FakeInput;

/// <summary>
/// Reads the device touches (or the mouse when there are none; FakeInput lets automation feed
/// them) and hands each finger to the registered single-touch targets while touch handling is on.
/// A finger is offered to the targets when it goes down, highest touchPriority first; the first
/// target that claims it gets its moves and its end. Stopping touch handling cancels the fingers
/// still held. While a touch-cancelling overlay is open no new finger is taken, unless
/// AlwaysTakeTouches is set (tutorials that let touches through their overlay).
/// </summary>
public class GameTouchManager : DependableSingleton<GameTouchManager>
{
	private const int MOUSE_FINGER_ID = -1;

	private readonly List<GameSingleTouchableInterface> _targets = new List<GameSingleTouchableInterface>();
	private readonly Dictionary<int, GameSingleTouchableInterface> _claimedFingers = new Dictionary<int, GameSingleTouchableInterface>();
	private bool _mouseDown;
	private Vector2 _lastMousePosition;

	public bool IsHandlingTouches { get; private set; }

	public bool AlwaysTakeTouches { get; set; }

	protected override void Awake()
	{
		base.Awake();
		Ready();
	}

	public void AddSingleTouchTarget(GameSingleTouchableInterface target)
	{
		if (target != null && !_targets.Contains(target))
		{
			_targets.Add(target);
		}
	}

	public void RemoveSingleTouchTarget(GameSingleTouchableInterface target)
	{
		_targets.Remove(target);
		foreach (int finger in _claimedFingers.Where(kvp => kvp.Value == target).Select(kvp => kvp.Key).ToList())
		{
			_claimedFingers.Remove(finger);
		}
	}

	public void StartHandlingTouches()
	{
		IsHandlingTouches = true;
	}

	public void StopHandlingTouches()
	{
		IsHandlingTouches = false;

		// Fingers still down are cancelled so their targets drop any half-made gesture.
		List<KeyValuePair<int, GameSingleTouchableInterface>> claimed = _claimedFingers.ToList();
		_claimedFingers.Clear();
		foreach (KeyValuePair<int, GameSingleTouchableInterface> kvp in claimed)
		{
			kvp.Value.HandleSingleTouchCanceled(new GameTouch { fingerId = kvp.Key, phase = TouchPhase.Canceled, screenPosition = _lastMousePosition, adjustedPosition = Adjust(_lastMousePosition) });
		}
	}

	private void Update()
	{
		foreach (GameTouch touch in ReadTouches())
		{
			Dispatch(touch);
		}
	}

	private List<GameTouch> ReadTouches()
	{
		List<GameTouch> touches = new List<GameTouch>();
		if (FakeInput.touchCount > 0)
		{
			foreach (AutomatedTouch t in FakeInput.touches)
			{
				touches.Add(new GameTouch { fingerId = t.fingerId, phase = t.phase, screenPosition = t.position, deltaPosition = t.deltaPosition, adjustedPosition = Adjust(t.position) });
			}
			return touches;
		}

		// No touches: the mouse stands in for one finger.
		Vector2 mousePosition = FakeInput.mousePosition;
		TouchPhase? phase = null;
		if (FakeInput.GetMouseButtonDown(0))
		{
			phase = TouchPhase.Began;
			_mouseDown = true;
		}
		else if (_mouseDown && FakeInput.GetMouseButtonUp(0))
		{
			phase = TouchPhase.Ended;
			_mouseDown = false;
		}
		else if (_mouseDown && FakeInput.GetMouseButton(0))
		{
			phase = mousePosition != _lastMousePosition ? TouchPhase.Moved : TouchPhase.Stationary;
		}
		else if (_mouseDown)
		{
			phase = TouchPhase.Ended;
			_mouseDown = false;
		}

		if (phase.HasValue)
		{
			Vector2 delta = phase.Value == TouchPhase.Began ? Vector2.zero : mousePosition - _lastMousePosition;
			touches.Add(new GameTouch { fingerId = MOUSE_FINGER_ID, phase = phase.Value, screenPosition = mousePosition, deltaPosition = delta, adjustedPosition = Adjust(mousePosition) });
		}
		_lastMousePosition = mousePosition;
		return touches;
	}

	private void Dispatch(GameTouch touch)
	{
		_lastMousePosition = touch.screenPosition;
		GameSingleTouchableInterface claimer;
		_claimedFingers.TryGetValue(touch.fingerId, out claimer);

		switch (touch.phase)
		{
		case TouchPhase.Began:
			if (claimer != null)
			{
				_claimedFingers.Remove(touch.fingerId);
				claimer.HandleSingleTouchCanceled(touch);
			}
			if (!IsHandlingTouches || IsBlockedByOverlay())
			{
				return;
			}
			foreach (GameSingleTouchableInterface target in _targets.OrderByDescending(t => t.touchPriority).ToList())
			{
				if (target.HandleSingleTouchBegan(touch))
				{
					_claimedFingers[touch.fingerId] = target;
					return;
				}
			}
			break;
		case TouchPhase.Moved:
			if (claimer != null)
			{
				claimer.HandleSingleTouchMoved(touch);
			}
			break;
		case TouchPhase.Ended:
			if (claimer != null)
			{
				_claimedFingers.Remove(touch.fingerId);
				claimer.HandleSingleTouchEnded(touch);
			}
			break;
		case TouchPhase.Canceled:
			if (claimer != null)
			{
				_claimedFingers.Remove(touch.fingerId);
				claimer.HandleSingleTouchCanceled(touch);
			}
			break;
		}
	}

	private bool IsBlockedByOverlay()
	{
		return !AlwaysTakeTouches && UIWindow<TouchCancelingOverlay>.IsUIWindowOpen();
	}

	private static Vector3 Adjust(Vector2 screenPosition)
	{
		DeviceManager deviceManager = SelfInstantiatingSingleton<DeviceManager>.Instance;
		float scale = deviceManager != null && deviceManager.ScaleToFixedDimension > 0f ? deviceManager.ScaleToFixedDimension : 1f;
		return new Vector3(screenPosition.x / scale, screenPosition.y / scale, 0f);
	}
}
