// Stand-in for the device and the developer at the Unity player: the stdin commands (wait, click, touch, drag, key, dump, quit, console lines).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace Player {

    sealed class Commands {
        // A command that spans frames: each MoveNext prepares the next frame; false when done.
        IEnumerator<bool> _action;

        public bool Busy { get { return _action != null; } }

        public void BeforeFrame() {
            if (_action != null && !_action.MoveNext()) _action = null;
        }

        public void Execute(string line) {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return;
            Console.WriteLine("> " + line);
            string[] p = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            string rest = line.Substring(p[0].Length).Trim();
            try {
                switch (p[0]) {
                    case "wait": Start(Wait(F(p[1]))); return;
                    case "click": Start(Click(rest)); return;
                    case "touch": Start(Touch(F(p[1]), F(p[2]))); return;
                    case "drag": Start(Drag(F(p[1]), F(p[2]), F(p[3]), F(p[4]))); return;
                    case "key": Start(Key((KeyCode)Enum.Parse(typeof(KeyCode), p[1], true))); return;
                    case "dump": Dump(); return;
                    case "quit": PlayerHost.QuitRequested = true; return;
                }
            } catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException) {
                Console.WriteLine("[Player] bad command '" + line + "': " + e.Message);
                return;
            }
            DebugConsole(line);
        }

        static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

        void Start(IEnumerator<bool> action) {
            _action = action;
            if (!_action.MoveNext()) _action = null;
        }

        // Runs frames for that long of frame time (unscaled, so a paused game, timeScale 0, still moves on); at least one frame.
        static IEnumerator<bool> Wait(float seconds) {
            int frames = Math.Max(1, (int)Math.Round(seconds / PlayerHost.FrameStep));
            for (int i = 0; i < frames; i++) yield return true;
        }

        // What NGUI's camera sends to the widget under a finger: OnPress(true), then OnPress(false) and OnClick.
        static IEnumerator<bool> Click(string target) {
            GameObject go = PlayerHost.FindObject(target);
            if (go == null) {
                Console.WriteLine("[Player] click: no object '" + target + "'");
                yield break;
            }
            if (!go.activeInHierarchy) Console.WriteLine("[Player] click: '" + target + "' is not active");
            go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
            yield return true;
            if (go == null) yield break;
            go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
            go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
            yield return true;
        }

        static IEnumerator<bool> Touch(float x, float y) {
            PlayerHost.TouchDown(0, x, y);
            yield return true;
            PlayerHost.TouchUp(0, x, y);
            yield return true;
        }

        static IEnumerator<bool> Drag(float x1, float y1, float x2, float y2) {
            const int steps = 10;
            PlayerHost.TouchDown(0, x1, y1);
            yield return true;
            for (int i = 1; i <= steps; i++) {
                float t = i / (float)steps;
                PlayerHost.TouchMove(0, x1 + (x2 - x1) * t, y1 + (y2 - y1) * t);
                yield return true;
            }
            PlayerHost.TouchUp(0, x2, y2);
            yield return true;
        }

        static IEnumerator<bool> Key(KeyCode key) {
            PlayerHost.KeyDown(key);
            yield return true;
            PlayerHost.KeyUp(key);
            yield return true;
        }

        // The active objects with their components, and the text of enabled components that have one (labels).
        static void Dump() {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("[dump] frame " + Time.frameCount + ", scene " + Application.loadedLevelName);
            foreach (GameObject root in PlayerHost.RootObjects()) DumpObject(root, 0, sb);
            sb.Append("[dump] end");
            Console.WriteLine(sb.ToString());
        }

        static void DumpObject(GameObject go, int depth, StringBuilder sb) {
            if (!go.activeInHierarchy) return;
            Component[] comps = go.GetComponents<Component>().Where(c => !(c is Transform)).ToArray();
            sb.Append(' ', depth * 2).Append(PlayerHost.PathOf(go));
            sb.Append("  [").Append(string.Join(", ", comps.Select(c => c.GetType().Name))).Append(']');
            foreach (Component c in comps) {
                string text = TextOf(c);
                if (text != null) sb.Append("  ").Append(c.GetType().Name).Append(".text=\"").Append(text.Replace("\n", "\\n")).Append('"');
            }
            sb.AppendLine();
            foreach (Transform child in go.transform) DumpObject(child.gameObject, depth + 1, sb);
        }

        static string TextOf(Component c) {
            Behaviour b = c as Behaviour;
            if (b != null && !b.enabled) return null;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            try {
                PropertyInfo p = c.GetType().GetProperty("text", flags, null, typeof(string), Type.EmptyTypes, null);
                if (p != null && p.CanRead) return (string)p.GetValue(c);
                FieldInfo f = c.GetType().GetField("text", flags);
                if (f != null && f.FieldType == typeof(string)) return (string)f.GetValue(c);
            } catch (Exception) {
            }
            return null;
        }

        // Any other line goes to the game's debug console (Opencoding.Console.DebugConsole.ExecuteCommand), if present.
        static void DebugConsole(string line) {
            MethodInfo exec = null;
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
                Type t = a.GetType("Opencoding.Console.DebugConsole", false);
                if (t == null) continue;
                exec = t.GetMethod("ExecuteCommand", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(string) }, null);
                if (exec != null) break;
            }
            if (exec == null) {
                Console.WriteLine("[Player] unknown command: " + line);
                return;
            }
            try {
                // The console writes its answer to the log itself.
                exec.Invoke(null, new object[] { line });
            } catch (TargetInvocationException e) {
                UnityEngine.Debug.LogException(e.InnerException ?? e);
            }
        }
    }
}
