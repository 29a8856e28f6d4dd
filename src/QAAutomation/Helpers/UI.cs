/*
 * Automation helpers that drive the UI with scripted touches. Each public action packs its
 * arguments into an object array and hands a coroutine to the EnumeratorConsumer singleton through
 * DoNow, then returns what DoNow returns. A click finds the target's screen point through the
 * nearest camera on it or its ancestors, or Camera.main, and presses and releases fake touch 0
 * there. It also sends OnPress and OnClick, then can wait until no object with that name is found.
 * Touches go through FakeInput.fakeEvents, so UseFakeEvents must have attached that component
 * first.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Collections.Generic;
using QAAutomation.Helpers.FakeInput;
using QAAutomation.Helpers;
using UnityEngine;


namespace QAAutomation.Helpers
{
	public static class UI
	{

		static AutomatedTouchEvents touchEvents
		{
			get{return FakeInput.FakeInput.fakeEvents;}
		}

		/// <summary>
		/// Loads the singleton on first use if it is not already present.
		/// </summary>
		static EnumeratorConsumer consumer {
			get {
				if(SingletonBehaviour<EnumeratorConsumer>.Instance == null)
				{
					DependableSingleton<EnumeratorConsumer>.Load();
				}
				return SingletonBehaviour<EnumeratorConsumer>.Instance;
			}
		}

		static object DoNow(EnumeratorConsumable consumable, object[] parameters = null)
		{
			return consumer.DoNow(consumable, parameters);
		}

		static object DoNow (EnumeratorConsumable consumable, string str, double findTimeOut, bool waitToDisappear, double disappearTimeOut)
		{
			// Element order and types must match the casts in waitToClickOn: string, double, bool,
			// double.
			object[] parameters = new object[] {
				str,
				findTimeOut,
				waitToDisappear,
				disappearTimeOut,
			};

			return DoNow (consumable, parameters);
		}

		static object DoNow (EnumeratorConsumable consumable, GameObject obj, bool waitToDisappear, double timeOut)
		{
			// Element order must match the casts in _clickOn(object[]): GameObject, bool, double.
			object[] parameters = new object[] {
				obj,
				waitToDisappear,
				timeOut,
			};

			return DoNow (consumable, parameters);
		}

		static object DoNow (EnumeratorConsumable consumable, string str, bool waitToDisappear, double timeOut)
		{
			object[] parameters = new object[] {
				str,
				waitToDisappear,
				timeOut,
			};

			return DoNow (consumable, parameters);
		}


		static Camera GetGamera(GameObject  go)
		{
			// Walks from the object up through its parents; the first Camera found wins.
			for(Transform t = go.transform; t != null; t = t.parent)
			{
				Camera current = t.GetComponent<Camera>();

				if(current != null)
				{
					return current;
				}
			}

			// Camera.main can be null, which GetScreenPositionV3 turns into an exception.
			return Camera.main;
		}

		static Vector3 GetScreenPositionV3(GameObject button)
		{
			Vector3 position = button.transform.position;
			Camera camera = GetGamera(button);

			if(camera == null)
			{
				throw new  System.InvalidOperationException(string.Format("Could not find camera for {0}", button));
			}

			return camera.WorldToScreenPoint(position);
		}

		static Vector2 GetScreenPositionV2(GameObject button)
		{
			Vector3 position = GetScreenPositionV3(button);
			
			return new Vector2(position.x, position.y);

		}

		/// <summary>
		/// Gives the distance by which the object lies off screen horizontally, with 0 when it is
		/// on screen. With a width of 1080, x=1200 gives 120 and x=-30.7 gives -30, because the
		/// cast truncates toward zero.
		/// </summary>
		public static int ScreenOffsetX(GameObject button)
		{
			Vector2 screenPosition = GetScreenPositionV2(button);

			if(screenPosition.x < 0)
			{
				return (int)screenPosition.x;
			}
			else if(screenPosition.x > Screen.width)
			{
				return  (int)screenPosition.x - Screen.width;
			}
			return 0;
		}

		public static int ScreenOffsetY(GameObject button)
		{
			// Same rule as ScreenOffsetX, but on the y axis against Screen.height.
			Vector2 screenPosition = GetScreenPositionV2(button);
			
			if(screenPosition.y < 0)
			{
				return (int)screenPosition.y;
			}
			else if(screenPosition.y > Screen.height)
			{
				return  (int)screenPosition.y - Screen.height;
			}
			return 0;
		}

		public static int[] ScreenOffset(GameObject button)
		{
			return new int[]{ScreenOffsetX(button), ScreenOffsetY(button)};
		}

		static IEnumerator _clickOn(GameObject button, bool waitToDisappear = true, double timeOut = 1)
		{
			// The name is taken first because the button may be destroyed by the click, and the
			// later lookups use the name.
			string buttonName = button.name;
			Vector2 position = GetScreenPositionV2(button);
			touchEvents.TouchDown(0, position);
			// NGUI's camera is the player here: the button gets the messages it would send to the
			// widget under the finger.
			button.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
			// Down and up land in different frames, so input readers see a separate press and
			// release.
			yield return new WaitForEndOfFrame();
			touchEvents.TouchUp(0, position);
			// Unity's null check is also true for a destroyed object, which the press may have
			// caused.
			if (button != null)
			{
				button.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
				button.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
			}

			// The disappear timeout counts from the release, not from the press.
			Stopwatch watch = new Stopwatch();
			watch.Start();

			yield return new WaitForEndOfFrame ();
			
			if (waitToDisappear)
			{
				// Polls once per frame; with timeOut 1, the wait lasts about one second before the
				// check below.
				while (watch.Elapsed.TotalSeconds < timeOut && GameObject.Find(buttonName) != null)
				{
					yield return new WaitForEndOfFrame();
				}

				string exceptionMessage = String.Format("{0} has not disappeared", buttonName);
				// Checks once more after the loop, so an object still present when time runs out
				// raises TimeoutException.
				if(GameObject.Find(buttonName) != null)
				{
					throw new TimeoutException(exceptionMessage);
				}
			}
		}

		static IEnumerator _clickOn(object[] parameters)
		{
			// Unboxing needs the exact boxed types, so a timeout boxed as an int instead of a
			// double throws InvalidCastException.
			GameObject button = (GameObject)parameters[0];
			bool waitToDisappear = (bool)parameters[1];
			double timeOut = (double)parameters[2];

			return _clickOn(button, waitToDisappear, timeOut);
		}

		public static object ClickOn(GameObject  button, bool waitToDisappear = true, double timeOut = 1)
		{
			return DoNow(new EnumeratorConsumable(_clickOn), button, waitToDisappear, timeOut);
		}

		/// <summary>
		/// Looks the button up by name and passes it in the slot _clickOn(object[]) casts to GameObject.
		/// </summary>
		public static object ClickOn(string buttonName, bool waitToDisappear = true, double timeOut = 1)
		{
			return DoNow(new EnumeratorConsumable(_clickOn), GameObject.Find(buttonName), waitToDisappear, timeOut);
		}

		static IEnumerator waitToClickOn(object[] parameters)
		{
			string buttonName = (string)parameters[0];
			double findTimeOut = (double)parameters[1];
			bool waitToDisappear = (bool)parameters[2];
			double disappearTimeOut = (double)parameters[3];

			Stopwatch watch = new Stopwatch();
			watch.Start();
			// Looks once before any wait, so a button already present is clicked without losing a
			// frame.
			GameObject button = GameObject.Find(buttonName);
			while(button == null && watch.Elapsed.TotalSeconds < findTimeOut)
			{
				yield return new WaitForEndOfFrame();
				button = GameObject.Find(buttonName);
			}

			if(button == null)
			{
				string exceptionMessage = String.Format("{0} not found", buttonName);

				throw new TimeoutException(exceptionMessage);
			}

			// The coroutine yields the object that ClickOn returns.
			yield return ClickOn(button, waitToDisappear, disappearTimeOut);
		}

		public static object WaitToClickOn(string buttonName, double findTimeOut =  10, bool waitToDisappear = true, double disappearTimeOut = 1)
		{
			return DoNow(new EnumeratorConsumable(waitToClickOn)
			                        , buttonName
			                        , findTimeOut
			                        , waitToDisappear
			                        , disappearTimeOut);
		}


		static IEnumerator _scroll(object[] parameters)
		{
			// The amount must be boxed as a float for this cast to succeed.
			float scrollAmount  = (float)parameters[0];
			Vector2 startPosition  = (Vector2)parameters[1];
			Vector2 endPosition = (Vector2)parameters[1];
			// End y is start y minus the amount; from y=960 an amount of 200 ends at 760, lower on
			// screen because Unity screen y grows upward.
			endPosition.y -= scrollAmount;

			// One frame passes before each phase, so down, move and up each arrive in their own
			// frame.
			yield return new WaitForEndOfFrame();

			touchEvents.TouchDown(0, startPosition);
			yield return new WaitForEndOfFrame();
			touchEvents.TouchMoved(0, endPosition);
			yield return new WaitForEndOfFrame();
			touchEvents.TouchUp(0, endPosition);
			yield return new WaitForEndOfFrame();
		}

		public static object SwipeUp(float scrollAmount)
		{
			// Starts at the screen centre, for example (540, 960) on a 1080x1920 screen.
			float startX = Screen.width/2f;
			float startY = Screen.height/2f;
			return SwipeUp(scrollAmount, new Vector2(startX, startY));
		}

		public static object SwipeUp(float scrollAmount, Vector2 startPosition)
		{
			return DoNow(new EnumeratorConsumable(_scroll), new object[]{scrollAmount, startPosition});
		}

		public static object SwipeDown(float scrollAmount)
		{
			float startX = Screen.width/2f;
			float startY = Screen.height/2f;
			return SwipeDown(scrollAmount, new Vector2(startX, startY));
		}

		public static object SwipeDown(float scrollAmount, Vector2 startPosition)
		{
			// The amount is negated, so SwipeDown(200) from y=960 ends at 1160.
			return DoNow(new EnumeratorConsumable(_scroll), new object[]{scrollAmount*-1, startPosition});
		}


	}
}
