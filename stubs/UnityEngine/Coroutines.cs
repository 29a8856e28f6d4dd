// Stand-in for the Unity engine's coroutine types and their scheduler (engine not available here).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction {
        internal MonoBehaviour _owner;
        internal IEnumerator _root;
        internal string _method;
        internal Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal object _wait;
        internal int _yieldFrame;
        internal float _resumeTime;
        internal bool _done;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction {
        internal float _seconds;
        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>
    /// The scheduler's Ready check gives WaitForFixedUpdate no case of its own. In this stub it
    /// therefore resumes like a plain yield null, in the next frame's update pass, unlike Unity,
    /// which resumes it after the next FixedUpdate.
    /// </summary>
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public class AsyncOperation : YieldInstruction {
        internal bool _isDone;
        public bool isDone { get { return _isDone; } }
        /// <summary>
        /// Progress is only ever 0 or 1 in this stub, unlike Unity, which reports values in between
        /// while the operation runs.
        /// </summary>
        public float progress { get { return _isDone ? 1f : 0f; } }
        public int priority { get; set; }
        /// <summary>
        /// Neither priority nor allowSceneActivation has any effect in this stub, and a queued load
        /// finishes and activates regardless. In Unity, setting allowSceneActivation to false holds
        /// the loaded scene back from activating.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;
    }

    internal static class Scheduler {
        static List<Coroutine> _routines = new List<Coroutine>();
        class Invocation { public MonoBehaviour owner; public string method; public float due; public float rate; }
        static List<Invocation> _invokes = new List<Invocation>();

        internal static void Reset() { _routines.Clear(); _invokes.Clear(); }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string method) {
            Coroutine c = new Coroutine { _owner = owner, _root = routine, _method = method };
            if (routine == null) { c._done = true; return c; }
            if (Object.IsNull(owner) || !owner.gameObject.activeInHierarchy) {
                Debug.LogError("Coroutine couldn't be started because the the game object '" +
                    (Object.IsNull(owner) ? "null" : owner.name) + "' is inactive!");
                c._done = true;
                return c;
            }
            c._stack.Push(routine);
            _routines.Add(c);
            Step(c);
            return c;
        }

        // Runs the coroutine until its next yield; a yielded IEnumerator runs nested in place.
        static void Step(Coroutine c) {
            while (!c._done) {
                IEnumerator top = c._stack.Peek();
                bool moved;
                try {
                    moved = top.MoveNext();
                } catch (Exception e) {
                    Debug.LogException(e);
                    Finish(c);
                    return;
                }
                if (c._done) return;
                if (!moved) {
                    c._stack.Pop();
                    if (c._stack.Count == 0) { Finish(c); ResumeWaiters(c); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator) { c._stack.Push((IEnumerator)y); continue; }
                c._wait = y;
                c._yieldFrame = Time.frameCount;
                if (y is WaitForSeconds) c._resumeTime = Time.time + ((WaitForSeconds)y)._seconds;
                return;
            }
        }

        // Like Unity, a coroutine waiting on another one goes on as soon as that one ends.
        static void ResumeWaiters(Coroutine done) {
            foreach (Coroutine w in _routines.ToArray()) {
                if (!w._done && ReferenceEquals(w._wait, done) && !Object.IsNull(w._owner) && w._owner.gameObject.activeInHierarchy) Step(w);
            }
        }

        static void Finish(Coroutine c) {
            c._done = true;
            c._stack.Clear();
            _routines.Remove(c);
        }

        static bool Ready(Coroutine c, bool endOfFrame) {
            object w = c._wait;
            if (w is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (w is Coroutine) return ((Coroutine)w)._done;
            if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
            if (w is WWW) return ((WWW)w).isDone;
            if (c._yieldFrame >= Time.frameCount) return false;
            if (w is WaitForSeconds) return Time.time >= c._resumeTime;
            return true;
        }

        internal static void RunPhase(bool endOfFrame) {
            foreach (Coroutine c in _routines.ToArray()) {
                if (c._done) continue;
                if (Object.IsNull(c._owner) || !c._owner.gameObject.activeInHierarchy) { Finish(c); continue; }
                if (Ready(c, endOfFrame)) Step(c);
            }
        }

        internal static void Stop(MonoBehaviour owner, string method) {
            foreach (Coroutine c in _routines.ToArray()) {
                if (ReferenceEquals(c._owner, owner) && c._method == method) Finish(c);
            }
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine) {
            foreach (Coroutine c in _routines.ToArray()) {
                if (ReferenceEquals(c._owner, owner) && (c._root == routine || c._stack.Contains(routine))) Finish(c);
            }
        }

        internal static void Stop(Coroutine c) { if (c != null) Finish(c); }

        internal static void StopAll(MonoBehaviour owner) {
            foreach (Coroutine c in _routines.ToArray()) {
                if (ReferenceEquals(c._owner, owner)) Finish(c);
            }
        }

        internal static int Count { get { return _routines.Count; } }

        // Invoke / InvokeRepeating --------------------------------------------------------------

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float rate) {
            _invokes.Add(new Invocation { owner = owner, method = method, due = Time.time + time, rate = rate });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method) {
            _invokes.RemoveAll(i => ReferenceEquals(i.owner, owner) && (method == null || i.method == method));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method) {
            return _invokes.Exists(i => ReferenceEquals(i.owner, owner) && (method == null || i.method == method));
        }

        internal static void RunInvokes() {
            foreach (Invocation i in _invokes.ToArray()) {
                if (!_invokes.Contains(i)) continue;
                if (Object.IsNull(i.owner)) { _invokes.Remove(i); continue; }
                if (Time.time < i.due) continue;
                if (i.rate > 0f) i.due += i.rate; else _invokes.Remove(i);
                if (!i.owner.gameObject.activeInHierarchy) continue;
                Engine.CallMethod(i.owner, i.method, null, true);
            }
        }
    }
}
