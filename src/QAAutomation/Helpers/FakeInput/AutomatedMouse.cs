/*
 * Fake touch and mouse input for automated UI tests. Callers stage finger actions on
 * AutomatedTouchEvents, and its Refresh coroutine applies them once per frame, filling in deltas
 * and phases. It then rebuilds touchList and switches fake input through FakeInput.UseFakeEvents.
 * AutomatedMouseEvents.MouseEvent folds the touch list from FakeInput.fakeEvents into one
 * AutomatedMouse.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Collections;

namespace QAAutomation.Helpers.FakeInput {

    /// <summary>
    /// Mouse state for one frame as three button sets: pressedButtons went down this frame,
    /// heldButtons are down now, and unpressedButtons were released this frame.
    /// </summary>
    public class AutomatedMouse
    {

        public HashSet<int> pressedButtons;
        public HashSet<int> unpressedButtons;
        public Vector3 mousePosition;
        public HashSet<int> heldButtons;

        public AutomatedMouse(AutomatedTouch touch, int button = 0)
        {
            pressedButtons = new HashSet<int>();
            unpressedButtons = new HashSet<int>();
            heldButtons = new HashSet<int>();
            // Began counts as both pressed and held, Ended or Canceled only as released, and Moved
            // or Stationary only as held.
            if (touch.phase == TouchPhase.Began)
            {
                pressedButtons.Add(button);
                heldButtons.Add(button);
            }
            else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
            {
                unpressedButtons.Add(button);
            }
            else
            {
                heldButtons.Add(button);
            }
            mousePosition = new Vector3(touch.position.x, touch.position.y);
        }

        /// <summary>
        /// Each flag adds the button to its own set, independently of the other two.
        /// </summary>
        public AutomatedMouse(int button, bool mouseUp, bool mouseDown, bool mouseHeld, Vector2 position)
        {
            pressedButtons = new HashSet<int>();
            if (mouseDown)
            {
                pressedButtons.Add(button);
            }
            unpressedButtons = new HashSet<int>();
            if (mouseUp)
            {
                unpressedButtons.Add(button);
            }
            heldButtons = new HashSet<int>();
            if (mouseHeld)
            {
                heldButtons.Add(button);
            }
            mousePosition = new Vector3(position.x, position.y);
        }
        public AutomatedMouse()
        {
            pressedButtons = new HashSet<int>();
            unpressedButtons = new HashSet<int>();
            heldButtons = new HashSet<int>();
            // Starts from the real mouse position with no buttons, which is what MouseEvent
            // returns when fake input is off.
            mousePosition = Input.mousePosition;
        }
    }

    /// <summary>
    /// Data for one simulated finger, laid out like Unity's Touch: id, phase, screen position,
    /// movement since the last frame, frame time and tap count.
    /// </summary>
    public class AutomatedTouch
    {

        public int fingerId;
        public TouchPhase phase;

        public Vector2 position;
        public Vector2 deltaPosition;
        public float deltaTime;
        public int tapCount;

        public AutomatedTouch(int _fingerId, Vector2 _deltaPosition = default(Vector2), float _deltaTime = 0, TouchPhase _phase = TouchPhase.Began , Vector2 _position = default(Vector2), int _tapCount = 1)
        {
            fingerId = _fingerId;
            // A deltaTime of 0 means use the current frame's Time.deltaTime.
            deltaTime = _deltaTime == 0 ? Time.deltaTime : _deltaTime;
            phase = _phase;
            position = _position;
            tapCount = _tapCount;
            deltaPosition = _deltaPosition;
        }

        public AutomatedTouch Clone()
        {
            // Copies finger, phase, position and tap count with a zero deltaPosition and this
            // frame's deltaTime, so that the staged touch and the current touch are separate
            // objects.
            return new AutomatedTouch(fingerId, default(Vector2), Time.deltaTime, phase, new Vector2(position.x, position.y), tapCount);
        }

        public AutomatedTouch Clone(Vector2 oldPosition)
        {
            // For example, an old position of (100, 50) with this touch at (110, 50) gives a clone
            // whose deltaPosition is (10, 0).
            var clone = Clone();
            // The delta is new position minus old, the same sign as Unity's own touch delta.
            clone.deltaPosition = position - oldPosition;
            return clone;
        }

        public AutomatedTouch Clone(Vector3 oldPosition)
        {
            return Clone(new Vector2(oldPosition.x, oldPosition.y));
        }
    }

    public static class AutomatedMouseEvents
    {
        private static int buttonFromTouch(AutomatedTouch touch)
        {
            // Every touch maps to button 0.
            return 0;
        }
        public static AutomatedMouse MouseEvent
        {
            get
            {
                var combinedMouse = new AutomatedMouse();
                if (!FakeInput.useFakeInput || FakeInput.fakeEvents.touchList == null)
                {
                    return combinedMouse;
                }
                var buttonsFound = new HashSet<int>();
                foreach (var touch in FakeInput.fakeEvents.touchList)
                {
                    int button = buttonFromTouch(touch);
                    // Because every touch maps to button 0, a list holding two or more touches
                    // throws here.
                    if (buttonsFound.Contains(button))
                    {
                        throw new InvalidOperationException(string.Format("Button {0} already has active event", button));
                    }
                    var mouse = new AutomatedMouse(touch, button);
                    // The last touch in the list sets the position; the button sets are the union
                    // over all touches.
                    combinedMouse.mousePosition = mouse.mousePosition;
                    combinedMouse.heldButtons.UnionWith(mouse.heldButtons);
                    combinedMouse.pressedButtons.UnionWith(mouse.pressedButtons);
                    combinedMouse.unpressedButtons.UnionWith(mouse.unpressedButtons);
                }
                return combinedMouse;
            }
        }
    }

    /// <summary>
    /// Store of simulated touches indexed by fingerId, with one frame of staging: TouchDown,
    /// TouchMoved and TouchUp write to nextTouches and mark changed. Refresh then moves them into
    /// currentTouches, which the indexer and touchList expose.
    /// </summary>
    public class AutomatedTouchEvents : MonoBehaviour
    {

        /// <summary>
        /// Seconds between the last two Refresh passes; 1 until the first pass has run.
        /// </summary>
        double tickTime = 1;

        public double TickTime
        {
            get
            {
                return tickTime;
            }
        }

        AutomatedTouch[] currentTouches;
        AutomatedTouch[] nextTouches;
        bool[] changed;

        /// <summary>
        /// Ten finger slots; a fingerId outside 0 to 9 throws IndexOutOfRangeException in the Touch
        /// methods and in the indexer.
        /// </summary>
        public static int Count { get { return 10; } }
        public AutomatedTouch this[int index]
        {
            get
            {
                return currentTouches[index];
            }
        }

        protected void Awake()
        {
            // Keeps the component and its Refresh coroutine alive across the scene loads that the
            // tests perform.
            DontDestroyOnLoad(gameObject);
            tickTime = 1;
            touchList = new List<AutomatedTouch>();
            currentTouches = new AutomatedTouch[Count];
            nextTouches = new AutomatedTouch[Count];
            changed = new bool[Count];
            for (int i = 0; i < Count; i++)
            {
                currentTouches[i] = null;
                nextTouches[i] = null;
                changed[i] = false;
            }
            StartCoroutine(Refresh());
        }

        List<AutomatedTouch> touchList_;
        public List<AutomatedTouch> touchList
        {
            get
            {
                return touchList_;
            }
            private set
            {
                touchList_ = value;
            }
        }
        IEnumerator Refresh()
        {
            System.Diagnostics.Stopwatch timer = new System.Diagnostics.Stopwatch();
            timer.Start();
            while (true)
            {
                yield return new WaitForEndOfFrame();
                if (Opencoding.Console.DebugConsole.Instance != null && Opencoding.Console.DebugConsole.IsVisible)
                {
                    Opencoding.Console.DebugConsole.Instance.Settings.ShowOnException = false;
                }
                tickTime = timer.Elapsed.TotalSeconds;
                timer.Reset();
                timer.Start();
                for (int i = 0; i < Count; i++)
                {
                    AutomatedTouch nextTouch = nextTouches[i];
                    if (changed[i])
                    {
                        AutomatedTouch currentTouch = currentTouches[i];
                        // A touch that stays down gets a deltaPosition measured from the previous
                        // frame's position; a new touch or one just released is copied with a zero
                        // delta.
                        if (isDown(currentTouch) && isDown(nextTouch))
                        {
                            Vector2 oldPosition = currentTouches[i].position;
                            currentTouches[i] = nextTouch.Clone(oldPosition);
                        }
                        else
                        {
                            currentTouches[i] = nextTouch.Clone();
                        }
                    }
                    else
                    {
                        AutomatedTouch currentTouch = currentTouches[i];
                        // For an unchanged finger, an empty slot stays empty, a touch that ended
                        // on the last pass is cleared now, and any other touch turns Stationary.
                        if (currentTouch == null)
                        {
                            nextTouches[i] = null;
                        }
                        else if (currentTouch.phase == TouchPhase.Ended ||
                         currentTouch.phase == TouchPhase.Canceled)
                        {
                            // Ended or Canceled is therefore seen for exactly one pass, and only
                            // this branch frees the slot in nextTouches; TouchDown for that finger
                            // throws until this pass has run.
                            nextTouches[i] = currentTouches[i] = null;
                        }
                        else
                        {
                            currentTouch.phase = TouchPhase.Stationary;
                            nextTouches[i] = currentTouch.Clone();
                        }
                    }
                    changed[i] = false;
                }
                touchList.Clear();
                foreach (var touch in currentTouches)
                {
                    if (touch != null)
                    {
                        touchList.Add(touch);
                    }
                }
                // Fake input stays on only while at least one finger slot holds a touch.
                FakeInput.UseFakeEvents(touchList.Count > 0);
            }
        }

        /// <summary>
        /// Stages a new Began touch at the given position; throws if the finger already has a
        /// staged touch, including one that is held or has ended but not yet been cleared.
        /// </summary>
        public void TouchDown(int fingerId, Vector2 position)
        {
            if (nextTouches[fingerId] == null)
            {
               nextTouches[fingerId] = new AutomatedTouch(fingerId, default(Vector2), 0, TouchPhase.Began, position, 1);
                changed[fingerId] = true;
            }
            else
            {
                throw new InvalidOperationException(string.Format("Finger {0} was already down", fingerId));
            }
        }

        private bool isDown(AutomatedTouch touch)
        {
            return touch != null &&
                             touch.phase != TouchPhase.Ended &&
                             touch.phase != TouchPhase.Canceled;
        }

        private bool isDown(int fingerId)
        {
            return isDown(nextTouches[fingerId]);
        }

        public void TouchMoved(int fingerId, Vector2 position)
        {
            AutomatedTouch activeTouch = nextTouches[fingerId];
            if (!isDown(activeTouch))
            {
                throw new InvalidOperationException(string.Format("Finger {0} was not down", fingerId));
            }
            // Adds this move to any movement already staged this frame. For example, from (100, 0)
            // with delta 0, a move to (120, 0) gives 20 and a further move to (130, 0) gives 30.
            // Refresh replaces this value when the current touch is also down.
            activeTouch.deltaPosition = position + activeTouch.deltaPosition - activeTouch.position;
            activeTouch.position = position;
            // Calling this in the same frame as TouchDown overwrites the staged Began phase, so
            // the touch first appears as Moved.
            activeTouch.phase = TouchPhase.Moved;
            changed[fingerId] = true;
        }

        public void TouchUp(int fingerId, Vector2 position)
        {
            // Moves to the release position first, so the down check and the position update come
            // from TouchMoved; Refresh then copies the ended touch with a zero delta.
            TouchMoved(fingerId, position);
            nextTouches[fingerId].phase = TouchPhase.Ended;
        }
    }
}
