// Stand-in for the Unity engine's Input (engine not available here): touches, mouse and keys fed by the player.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public enum IMECompositionMode { Auto = 0, On = 1, Off = 2 }

    public enum DeviceOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, FaceUp = 5, FaceDown = 6 }

    public struct Touch {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 rawPosition { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public struct AccelerationEvent {
        public Vector3 acceleration { get { return Vector3.zero; } }
        public float deltaTime { get { return 0f; } }
    }

    public class Gyroscope {
        public bool enabled { get; set; }
        /// <summary>
        /// These readings are fixed (zero rates, gravity and acceleration, identity attitude)
        /// whatever enabled holds, whereas Unity's gyroscope reports sensor data once enabled.
        /// </summary>
        public Vector3 rotationRate { get { return Vector3.zero; } }
        public Vector3 rotationRateUnbiased { get { return Vector3.zero; } }
        public Vector3 gravity { get { return Vector3.zero; } }
        public Vector3 userAcceleration { get { return Vector3.zero; } }
        public Quaternion attitude { get { return Quaternion.identity; } }
        public float updateInterval { get; set; }
    }

    public static class Input {
        struct FedTouch { public int id; public TouchPhase phase; public Vector2 pos; }
        static List<FedTouch> _fedTouches = new List<FedTouch>();
        static List<KeyValuePair<KeyCode, bool>> _fedKeys = new List<KeyValuePair<KeyCode, bool>>();
        static List<Touch> _touches = new List<Touch>();
        static HashSet<KeyCode> _held = new HashSet<KeyCode>(), _down = new HashSet<KeyCode>(), _up = new HashSet<KeyCode>();
        static Vector3 _mouse;
        static Gyroscope _gyro = new Gyroscope();

        internal static void Feed(int fingerId, TouchPhase phase, Vector2 pos) {
            lock (_fedTouches) _fedTouches.Add(new FedTouch { id = fingerId, phase = phase, pos = pos });
        }

        internal static void FeedKey(KeyCode key, bool down) {
            lock (_fedKeys) _fedKeys.Add(new KeyValuePair<KeyCode, bool>(key, down));
        }

        internal static void Reset() {
            _fedTouches.Clear(); _fedKeys.Clear(); _touches.Clear();
            _held.Clear(); _down.Clear(); _up.Clear();
            _mouse = Vector3.zero;
        }

        // Applies at most one fed event per finger and per key for this frame; the rest wait for later frames.
        internal static void BeginFrame() {
            _down.Clear();
            _up.Clear();
            List<Touch> next = new List<Touch>();
            foreach (Touch t in _touches) {
                if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) continue;
                Touch s = t; s.phase = TouchPhase.Stationary; s.deltaPosition = Vector2.zero; s.deltaTime = Time.unscaledDeltaTime;
                next.Add(s);
            }
            lock (_fedTouches) {
                HashSet<int> seen = new HashSet<int>();
                for (int i = 0; i < _fedTouches.Count; i++) {
                    FedTouch f = _fedTouches[i];
                    if (!seen.Add(f.id)) continue;
                    _fedTouches.RemoveAt(i--);
                    int idx = next.FindIndex(t => t.fingerId == f.id);
                    if (f.phase == TouchPhase.Began || idx < 0) {
                        if (idx >= 0) next.RemoveAt(idx);
                        next.Add(new Touch { fingerId = f.id, position = f.pos, rawPosition = f.pos, phase = TouchPhase.Began, tapCount = 1, deltaTime = Time.unscaledDeltaTime });
                    } else {
                        Touch t = next[idx];
                        t.deltaPosition = f.pos - t.position;
                        t.position = f.pos;
                        t.phase = f.phase == TouchPhase.Moved && t.deltaPosition == Vector2.zero ? TouchPhase.Stationary : f.phase;
                        next[idx] = t;
                    }
                }
            }
            _touches = next;
            if (_touches.Count > 0) _mouse = new Vector3(_touches[0].position.x, _touches[0].position.y, 0f);
            lock (_fedKeys) {
                HashSet<KeyCode> seen = new HashSet<KeyCode>();
                for (int i = 0; i < _fedKeys.Count; i++) {
                    KeyValuePair<KeyCode, bool> k = _fedKeys[i];
                    if (!seen.Add(k.Key)) continue;
                    _fedKeys.RemoveAt(i--);
                    if (k.Value) { if (_held.Add(k.Key)) _down.Add(k.Key); } else { if (_held.Remove(k.Key)) _up.Add(k.Key); }
                }
            }
        }

        internal static void EndFrame() { }

        // Touches --------------------------------------------------------------------------------
        public static Touch[] touches { get { return _touches.ToArray(); } }
        public static int touchCount { get { return _touches.Count; } }
        public static Touch GetTouch(int index) { return _touches[index]; }
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool simulateMouseWithTouches { get; set; } = true;
        public static bool touchSupported { get { return true; } }

        // Mouse (follows the first touch) ----------------------------------------------------------
        public static Vector3 mousePosition { get { return _mouse; } }
        /// <summary>
        /// Always false here; Unity reports whether a mouse is connected.
        /// </summary>
        public static bool mousePresent { get { return false; } }
        /// <summary>
        /// Always zero here; Unity reports the scroll wheel's movement this frame.
        /// </summary>
        public static Vector2 mouseScrollDelta { get { return Vector2.zero; } }

        static bool FirstTouchIn(params TouchPhase[] phases) {
            return simulateMouseWithTouches && _touches.Count > 0 && phases.Contains(_touches[0].phase);
        }

        /// <summary>
        /// Only button 0 ever reads as pressed here, driven by the first touch; Unity also reports
        /// buttons 1 and 2.
        /// </summary>
        public static bool GetMouseButton(int button) {
            return button == 0 && FirstTouchIn(TouchPhase.Began, TouchPhase.Moved, TouchPhase.Stationary);
        }

        public static bool GetMouseButtonDown(int button) { return button == 0 && FirstTouchIn(TouchPhase.Began); }
        public static bool GetMouseButtonUp(int button) { return button == 0 && FirstTouchIn(TouchPhase.Ended, TouchPhase.Canceled); }

        // Keys ----------------------------------------------------------------------------------
        static KeyCode Parse(string name) {
            string n = (name ?? "").Replace(" ", "");
            if (n.Length == 1 && char.IsDigit(n[0])) n = "Alpha" + n;
            KeyCode k;
            if (n == "esc") return KeyCode.Escape;
            if (n == "enter") return KeyCode.Return;
            return Enum.TryParse(n, true, out k) ? k : KeyCode.None;
        }

        public static bool GetKey(KeyCode key) { return _held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return _down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return _up.Contains(key); }
        /// <summary>
        /// An unrecognised name becomes KeyCode.None and so reads false here, whereas Unity throws
        /// ArgumentException for an unknown key name.
        /// </summary>
        public static bool GetKey(string name) { return GetKey(Parse(name)); }
        public static bool GetKeyDown(string name) { return GetKeyDown(Parse(name)); }
        public static bool GetKeyUp(string name) { return GetKeyUp(Parse(name)); }
        public static bool anyKey { get { return _held.Count > 0 || _touches.Count > 0; } }
        public static bool anyKeyDown { get { return _down.Count > 0 || FirstTouchIn(TouchPhase.Began); } }
        /// <summary>
        /// Always empty here, even for fed keys; Unity returns the characters typed this frame.
        /// </summary>
        public static string inputString { get { return ""; } }

        // Axes and buttons (no joystick here) ------------------------------------------------------
        public static float GetAxis(string axisName) { return 0f; }
        public static float GetAxisRaw(string axisName) { return 0f; }
        public static bool GetButton(string buttonName) { return false; }
        public static bool GetButtonDown(string buttonName) { return false; }
        public static bool GetButtonUp(string buttonName) { return false; }
        public static string[] GetJoystickNames() { return new string[0]; }
        public static void ResetInputAxes() { _held.Clear(); _down.Clear(); _up.Clear(); }

        // Sensors (a device lying still) -----------------------------------------------------------
        public static Vector3 acceleration { get { return Vector3.zero; } }
        public static int accelerationEventCount { get { return 0; } }
        public static AccelerationEvent[] accelerationEvents { get { return new AccelerationEvent[0]; } }
        public static AccelerationEvent GetAccelerationEvent(int index) { throw new IndexOutOfRangeException("no acceleration events"); }
        public static Gyroscope gyro { get { return _gyro; } }
        public static DeviceOrientation deviceOrientation {
            // Only LandscapeLeft or Portrait, picked by comparing screen width with height; Unity
            // takes the orientation from the device's sensors.
            get { return Screen.width >= Screen.height ? DeviceOrientation.LandscapeLeft : DeviceOrientation.Portrait; }
        }
        public static bool compensateSensors { get; set; } = true;

        // IME ------------------------------------------------------------------------------------
        public static IMECompositionMode imeCompositionMode { get; set; }
        public static Vector2 compositionCursorPos { get; set; }
        public static string compositionString { get { return ""; } }
        public static bool imeIsSelected { get { return false; } }
    }
}
