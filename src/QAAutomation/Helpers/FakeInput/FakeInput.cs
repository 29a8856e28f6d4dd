using System;
using UnityEngine;

namespace QAAutomation.Helpers.FakeInput
{
	public static class FakeInput
	{
		private const string unsupportedMessage = "We don't support this in automation mode";

		public static IMECompositionMode imeCompositionMode
		{
			get { return UnityEngine.Input.imeCompositionMode; }
			set { UnityEngine.Input.imeCompositionMode = value; }
		}

		public static Vector2 compositionCursorPos
		{
			get { return UnityEngine.Input.compositionCursorPos; }
			set { UnityEngine.Input.compositionCursorPos = value; }
		}

		/// <summary>
		/// False until UseFakeEvents is called, so all members read real input by default.
		/// </summary>
		private static bool _useFakeInput;
		private static AutomatedTouchEvents _fakeEvents = null;

		public static AutomatedTouchEvents fakeEvents {
			get{ return _fakeEvents; }
			private set{ _fakeEvents = value;}
		}

		public static bool useFakeInput {
			get {
				return _useFakeInput;
			}
			private set {
				_useFakeInput = value;
			}
		}

		/// <summary>
		/// A call without a GameObject changes only the mode; the fake touch members still need a
		/// component attached by an earlier call that passed one.
		/// </summary>
		public static void UseFakeEvents(bool shouldUseFake = true, GameObject go = null)
		{
			if(go != null)
			{
			    // An enabled component is reused; if the component is missing or disabled, a new
			    // one is added, and any disabled one stays on its object.
			    if(fakeEvents == null || fakeEvents.enabled == false)
				{
					fakeEvents = go.AddComponent<AutomatedTouchEvents>();
				}
			}

			// Set whether or not a component was attached.
			useFakeInput = shouldUseFake;

		}

		static AutomatedMouse mouseEvent{get{ return AutomatedMouseEvents.MouseEvent;}}

		static InvalidOperationException unsupportedException
		{
			get{
				// Builds a new exception each time it is read, so every throw gets its own
				// instance.
				return new InvalidOperationException(unsupportedMessage);
			}
		}

		public static Gyroscope gyro
		{
			get { return UnityEngine.Input.gyro; }
		}

		public static Vector3 mousePosition
		{
			get
			{
				// In fake mode the position comes from the scripted mouse, not the device.
				if (useFakeInput) { return (AutomatedMouseEvents.MouseEvent).mousePosition; }
				return UnityEngine.Input.mousePosition;
			}
		}

		public static bool mousePresent
		{
			get { return UnityEngine.Input.mousePresent; }
		}

		public static bool simulateMouseWithTouches
		{
			get { return UnityEngine.Input.simulateMouseWithTouches; } 
			set { UnityEngine.Input.simulateMouseWithTouches = value; }
		}

		public static bool anyKey
		{
			get
			{
				if (useFakeInput) { throw unsupportedException; }
				return UnityEngine.Input.anyKey;
			}
		}

		public static bool anyKeyDown
		{
			get
			{
				if (useFakeInput) { throw unsupportedException; }
				return UnityEngine.Input.anyKeyDown;
			}
		}

		public static string inputString
		{
			get { return UnityEngine.Input.inputString; }
		}

		public static Vector3 acceleration
		{
			get
			{
				if (useFakeInput) { throw unsupportedException; }
				return UnityEngine.Input.acceleration;
			}
		}

		public static int accelerationEventCount
		{
			get
			{
				if (useFakeInput) { throw unsupportedException; }
				return UnityEngine.Input.accelerationEventCount;
			}
		}

		public static AccelerationEvent[] accelerationEvents
		{
			get
			{
				if (useFakeInput) { throw unsupportedException; }
				return UnityEngine.Input.accelerationEvents;
			}
		}

		public static AutomatedTouch[] touches
		{
			get
			{
				if (useFakeInput) {
					// List.ToArray copies, so later changes to the scripted list do not alter an
					// array a caller already holds.
					return fakeEvents.touchList.ToArray ();
				}
				else
				{
					// In real mode each Unity Touch is copied field by field into an
					// AutomatedTouch.
					Touch[] unityTouches = UnityEngine.Input.touches;
				
					System.Collections.Generic.List<AutomatedTouch> automatedTouches =  new System.Collections.Generic.List<AutomatedTouch>();
					for(int i = 0; i < unityTouches.Length; i ++)
					{
						Touch unityTouch = unityTouches[i];
						AutomatedTouch automatedTouch = new AutomatedTouch(unityTouch.fingerId, 
				                                                   unityTouch.deltaPosition, 
				                                                   unityTouch.deltaTime, 
				                                                   unityTouch.phase, 
				                                                   unityTouch.position, 
				                                                   unityTouch.tapCount);
						automatedTouches.Add(automatedTouch);
					}
					return automatedTouches.ToArray();
				}
			}
		}

		public static int touchCount
		{
			get
			{
				// A null scripted list counts as zero touches.
				if (useFakeInput) { return fakeEvents.touchList == null ? 0 : fakeEvents.touchList.Count; }
				return UnityEngine.Input.touchCount;
			}
		}

		public static bool multiTouchEnabled
		{
			get{ return UnityEngine.Input.multiTouchEnabled;}
			set{ UnityEngine.Input.multiTouchEnabled = value;}
		}

		public static DeviceOrientation deviceOrientation
		{
			get { return UnityEngine.Input.deviceOrientation; }
		}

		public static string compositionString
		{
			get
			{
				if (useFakeInput) { throw unsupportedException; }
				return UnityEngine.Input.compositionString;
			}
		}

		public static bool imeIsSelected
		{
			get
			{
				if (useFakeInput) { throw unsupportedException; }
				return UnityEngine.Input.imeIsSelected;
			}
		}

		public static float GetAxis(string axisName)
		{
			// Reads the real axis in both modes.
			return UnityEngine.Input.GetAxis(axisName);
		}

		public static float GetAxisRaw(string axisName)
		{
			if (useFakeInput) { throw unsupportedException; }
			return UnityEngine.Input.GetAxisRaw(axisName);
		}

		public static bool GetButton(string buttonName)
		{
			if (useFakeInput) { throw unsupportedException; }
			return UnityEngine.Input.GetButton(buttonName);
		}

		public static bool GetButtonDown(string buttonName)
		{
			if (useFakeInput) { throw unsupportedException; }
			return UnityEngine.Input.GetButtonDown(buttonName);
		}

		public static bool GetButtonUp(string buttonName)
		{
			if (useFakeInput) { throw unsupportedException; }
			return UnityEngine.Input.GetButtonUp(buttonName);
		}

		public static bool GetKey(string name)
		{
			// All key queries read real input in both modes.
			return UnityEngine.Input.GetKey(name);
		}

		public static bool GetKey(KeyCode key)
		{
			return UnityEngine.Input.GetKey(key);
		}

		public static bool GetKeyDown(string name)
		{
			return UnityEngine.Input.GetKeyDown(name);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return UnityEngine.Input.GetKeyDown(key);
		}

		public static bool GetKeyUp(string name)
		{
			return UnityEngine.Input.GetKeyUp(name);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return UnityEngine.Input.GetKeyUp(key);
		}

		public static string[] GetJoystickNames()
		{
			if (useFakeInput) { throw unsupportedException; }
			return UnityEngine.Input.GetJoystickNames();
		}

		public static bool GetMouseButton(int button)
		{
			// Held means the button is in the scripted heldButtons set. Pressed and released below
			// check the separate pressedButtons and unpressedButtons sets.
			if (useFakeInput) { return (AutomatedMouseEvents.MouseEvent).heldButtons.Contains(button); }
			return UnityEngine.Input.GetMouseButton(button);
		}

		public static bool GetMouseButtonDown(int button)
		{
			if (useFakeInput) { return (AutomatedMouseEvents.MouseEvent).pressedButtons.Contains(button); }
			return UnityEngine.Input.GetMouseButtonDown(button);
		}

		public static bool GetMouseButtonUp(int button)
		{
			if (useFakeInput) { return (AutomatedMouseEvents.MouseEvent).unpressedButtons.Contains(button); }
			return UnityEngine.Input.GetMouseButtonUp(button);
		}

		public static void ResetInputAxes()
		{
			if (useFakeInput) { throw unsupportedException; }
			UnityEngine.Input.ResetInputAxes();
		}

		public static AccelerationEvent GetAccelerationEvent(int index)
		{
			if (useFakeInput) { throw unsupportedException; }
			return UnityEngine.Input.GetAccelerationEvent(index);
		}

		public static AutomatedTouch GetTouch(int index)
		{
			// Builds the whole touches array on each call, then indexes it; an index of touchCount
			// or more throws IndexOutOfRangeException.
			return touches[index];
		}
	}
}
