// Stand-in for the Unity engine's built-in components: renderers, particle systems, legacy animation, colliders, rigidbody, mesh filter (engine not available here). Nothing is drawn or simulated beyond the state callers read back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {

    public class Renderer : Component {
        [SerializeField] internal bool _enabled = true;
        [SerializeField] internal Material[] _sharedMaterials = new Material[0];
        bool _instanced;

        public bool enabled { get { return _enabled; } set { _enabled = value; } }
        [field: SerializeField] public bool castShadows { get; set; } = true;
        [field: SerializeField] public bool receiveShadows { get; set; } = true;
        [field: SerializeField] public int sortingOrder { get; set; }
        [field: SerializeField] public int sortingLayerID { get; set; }
        [field: SerializeField] public string sortingLayerName { get; set; } = "Default";
        [field: SerializeField] public int lightmapIndex { get; set; } = -1;
        /// <summary>
        /// True whenever the renderer is enabled and its object is active, whereas Unity reports
        /// true only while some camera actually renders it.
        /// </summary>
        public bool isVisible { get { return _enabled && gameObject.activeInHierarchy; } }

        public Material sharedMaterial {
            get { return _sharedMaterials.Length > 0 ? _sharedMaterials[0] : null; }
            set { if (_sharedMaterials.Length == 0) _sharedMaterials = new Material[1]; _sharedMaterials[0] = value; }
        }

        public Material[] sharedMaterials { get { return (Material[])_sharedMaterials.Clone(); } set { _sharedMaterials = value ?? new Material[0]; } }

        // Like Unity, the first access gives this renderer its own copies of the shared materials.
        public Material material {
            get {
                if (_sharedMaterials.Length == 0) _sharedMaterials = new[] { new Material() };
                MakeInstances();
                return _sharedMaterials[0];
            }
            set { sharedMaterial = value; _instanced = true; }
        }

        public Material[] materials { get { MakeInstances(); return (Material[])_sharedMaterials.Clone(); } set { sharedMaterials = value; _instanced = true; } }

        void MakeInstances() {
            if (_instanced) return;
            _instanced = true;
            for (int i = 0; i < _sharedMaterials.Length; i++) {
                if (_sharedMaterials[i] != null) _sharedMaterials[i] = new Material(_sharedMaterials[i]) { name = _sharedMaterials[i].name + " (Instance)" };
            }
        }

        /// <summary>
        /// The world box scales the mesh bounds by lossyScale but leaves rotation out, so a mesh
        /// turned 45 degrees keeps its unturned extents; Unity's bounds grow to enclose the turned
        /// mesh.
        /// </summary>
        public Bounds bounds {
            get {
                MeshFilter mf = GetComponent<MeshFilter>();
                if (mf != null && mf.sharedMesh != null) {
                    Bounds lb = mf.sharedMesh.bounds;
                    Vector3 s = transform.lossyScale;
                    return new Bounds(transform.TransformPoint(lb.center), new Vector3(Mathf.Abs(lb.size.x * s.x), Mathf.Abs(lb.size.y * s.y), Mathf.Abs(lb.size.z * s.z)));
                }
                return new Bounds(transform.position, Vector3.zero);
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer {
        [field: SerializeField] public Mesh sharedMesh { get; set; }
    }

    public class LineRenderer : Renderer {
        /// <summary>
        /// These setters discard their arguments; in Unity they shape the drawn line.
        /// </summary>
        public void SetVertexCount(int count) { }
        public void SetPosition(int index, Vector3 position) { }
        public void SetWidth(float start, float end) { }
        public void SetColors(Color start, Color end) { }
    }

    public class ParticleSystemRenderer : Renderer { }

    public sealed class MeshFilter : Component {
        [field: SerializeField] public Mesh sharedMesh { get; set; }

        /// <summary>
        /// Hands back the shared mesh itself, creating a blank one only when none is set; Unity
        /// instead gives the filter its own copy on first access, so edits made here reach every
        /// user of that mesh.
        /// </summary>
        public Mesh mesh {
            get { if (sharedMesh == null) sharedMesh = new Mesh(); return sharedMesh; }
            set { sharedMesh = value; }
        }
    }

    // A particle system that plays for duration + startLifetime seconds of game time (unless looping); no particles are simulated.
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component {
        [field: SerializeField] public float duration { get; set; } = 1f;
        [field: SerializeField] public bool loop { get; set; }
        [field: SerializeField] public bool playOnAwake { get; set; }
        [field: SerializeField] public float startDelay { get; set; }
        [field: SerializeField] public float startLifetime { get; set; } = 1f;
        [field: SerializeField] public float startSpeed { get; set; } = 5f;
        [field: SerializeField] public float startSize { get; set; } = 1f;
        [field: SerializeField] public float startRotation { get; set; }
        [field: SerializeField] public Color startColor { get; set; } = Color.white;
        [field: SerializeField] public float gravityModifier { get; set; }
        [field: SerializeField] public float playbackSpeed { get; set; } = 1f;
        [field: SerializeField] public float emissionRate { get; set; } = 10f;
        [field: SerializeField] public bool enableEmission { get; set; } = true;
        [field: SerializeField] public int maxParticles { get; set; } = 1000;
        [field: SerializeField] public int randomSeed { get; set; }
        bool _playing, _paused;
        float _startTime, _pausedAt;

        public bool isPlaying {
            get {
                if (!_playing || _paused) return false;
                if (loop) return true;
                if (Elapsed > startDelay + duration + startLifetime) _playing = false;
                return _playing;
            }
        }

        float Elapsed { get { return (Time.time - _startTime) * (playbackSpeed > 0f ? playbackSpeed : 1f); } }

        public bool isPaused { get { return _playing && _paused; } }
        public bool isStopped { get { return !isPlaying && !_paused; } }
        public float time { get { return _playing ? Elapsed : 0f; } set { _startTime = Time.time - value; } }
        /// <summary>
        /// Reports 1 while playing with emission on, else 0, not the count of live particles that
        /// Unity returns.
        /// </summary>
        public int particleCount { get { return isPlaying && enableEmission ? 1 : 0; } }

        IEnumerable<ParticleSystem> Systems(bool withChildren) {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }

        public void Play() { Play(true); }
        public void Play(bool withChildren) {
            foreach (ParticleSystem p in Systems(withChildren)) {
                if (p._paused) { p._paused = false; p._startTime += Time.time - p._pausedAt; }
                else if (!p.isPlaying) { p._playing = true; p._startTime = Time.time; }
            }
        }

        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { foreach (ParticleSystem p in Systems(withChildren)) { p._playing = false; p._paused = false; } }
        public void Pause() { Pause(true); }
        public void Pause(bool withChildren) { foreach (ParticleSystem p in Systems(withChildren)) if (p._playing && !p._paused) { p._paused = true; p._pausedAt = Time.time; } }
        /// <summary>
        /// Clear, Emit and Simulate do nothing here, whereas Unity removes, spawns or advances
        /// particles.
        /// </summary>
        public void Clear() { }
        public void Clear(bool withChildren) { }
        public void Emit(int count) { }
        public void Simulate(float t) { }
        public void Simulate(float t, bool withChildren) { }
        public void Simulate(float t, bool withChildren, bool restart) { }
        public bool IsAlive() { return isPlaying; }
        public bool IsAlive(bool withChildren) { return Systems(withChildren).Any(p => p.isPlaying); }

    }

    public sealed class AnimationClip : Object {
        public AnimationClip() { }
        [field: SerializeField] public float length { get; set; }
        [field: SerializeField] public float frameRate { get; set; } = 60f;
        [field: SerializeField] public WrapMode wrapMode { get; set; }
        [field: SerializeField] public bool legacy { get; set; } = true;
        public Bounds localBounds { get; set; }
        public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
        public void AddEvent(AnimationEvent evt) { events = events.Concat(new[] { evt }).OrderBy(e => e.time).ToArray(); }
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve) { }
        public void ClearCurves() { }
        public void EnsureQuaternionContinuity() { }
    }

    public sealed class AnimationState {
        internal Animation _owner;
        internal bool _playing;
        internal float _startTime;
        internal float _eventsDoneTo = -1f; // clip time up to which its events were sent
        float _speed = 1f;
        public AnimationClip clip { get; internal set; }
        public string name { get; set; }
        public bool enabled { get { return _playing; } set { if (value && !_playing) { _playing = true; _startTime = Time.time; } else if (!value) _playing = false; } }
        public float weight { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
        public int layer { get; set; }
        public AnimationBlendMode blendMode { get; set; }
        public float length { get { return clip != null ? clip.length : 0f; } }

        public float speed {
            get { return _speed; }
            set { float t = time; _speed = value; time = t; }
        }

        public float time {
            get { return _playing ? (Time.time - _startTime) * _speed : 0f; }
            set { _startTime = _speed != 0f ? Time.time - value / _speed : Time.time; }
        }

        public float normalizedTime {
            get { return length > 0f ? time / length : 1f; }
            set { time = value * length; }
        }

        internal bool Looping { get { WrapMode w = wrapMode != WrapMode.Default ? wrapMode : _owner != null ? _owner.wrapMode : WrapMode.Default; return w == WrapMode.Loop || w == WrapMode.PingPong || w == WrapMode.ClampForever; } }

        internal bool Playing {
            get {
                if (!_playing) return false;
                if (Looping || _speed == 0f) return true;
                float t = time;
                if (_speed > 0f ? t >= length : t <= 0f) _playing = false;
                return _playing;
            }
        }

        /// <summary>
        /// Mixing transforms are ignored, unlike Unity, where they limit the state to part of the
        /// hierarchy.
        /// </summary>
        public void AddMixingTransform(Transform mix) { }
        public void AddMixingTransform(Transform mix, bool recursive) { }
        public void RemoveMixingTransform(Transform mix) { }
    }

    // Legacy animation: clips play for their length in game time (nothing is animated); states made on demand for unknown names.
    public sealed class Animation : Behaviour, IEnumerable {
        [field: SerializeField] public AnimationClip clip { get; set; }
        [field: SerializeField] public bool playAutomatically { get; set; } = true;
        [field: SerializeField] public WrapMode wrapMode { get; set; }
        [field: SerializeField] public bool animatePhysics { get; set; }
        [SerializeField] List<AnimationClip> _clips = new List<AnimationClip>();
        Dictionary<string, AnimationState> _states;

        Dictionary<string, AnimationState> States {
            get {
                if (_states == null) {
                    _states = new Dictionary<string, AnimationState>();
                    foreach (AnimationClip c in _clips) if (c != null) AddState(c, c.name);
                    if (clip != null && !_states.ContainsKey(clip.name)) AddState(clip, clip.name);
                }
                return _states;
            }
        }

        AnimationState AddState(AnimationClip c, string n) {
            AnimationState s = new AnimationState { _owner = this, clip = c, name = n, wrapMode = c.wrapMode };
            _states[n] = s;
            return s;
        }

        AnimationState StateOrNew(string n) {
            AnimationState s;
            if (States.TryGetValue(n, out s)) return s;
            AnimationClip c = AnimationEvents.LoadClip(n);
            _clips.Add(c);
            return AddState(c, n);
        }

        public AnimationState this[string name] { get { return name == null ? null : StateOrNew(name); } }

        public bool isPlaying { get { return States.Values.Any(s => s.Playing); } }
        public bool IsPlaying(string name) { AnimationState s; return States.TryGetValue(name, out s) && s.Playing; }

        public bool Play() { return clip != null ? Play(clip.name) : false; }
        public bool Play(PlayMode mode) { return Play(); }
        public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }

        /// <summary>
        /// Returns true for any non-null name, building a state for one not yet known, where Unity
        /// returns false when there is no clip to play.
        /// </summary>
        public bool Play(string animation, PlayMode mode) {
            if (animation == null) return false;
            AnimationState target = StateOrNew(animation);
            foreach (AnimationState s in States.Values) if (s != target && (mode == PlayMode.StopAll || s.layer == target.layer)) s._playing = false;
            target._playing = true;
            target._startTime = Time.time;
            target._eventsDoneTo = -1f;
            AnimationEvents.Track(this);
            if (target._owner != null && target.speed < 0f) target.time = target.length;
            return true;
        }

        /// <summary>
        /// Cross-fades start the clip at once with no fade, and the Blend overloads below do
        /// nothing, while Unity fades weights over fadeLength.
        /// </summary>
        public void CrossFade(string animation) { Play(animation); }
        public void CrossFade(string animation, float fadeLength) { Play(animation); }
        public void CrossFade(string animation, float fadeLength, PlayMode mode) { Play(animation, mode); }
        public void Blend(string animation) { }
        public void Blend(string animation, float targetWeight) { }
        public void Blend(string animation, float targetWeight, float fadeLength) { }

        public AnimationState PlayQueued(string animation) { return PlayQueued(animation, QueueMode.CompleteOthers); }
        public AnimationState PlayQueued(string animation, QueueMode queue) { return PlayQueued(animation, queue, PlayMode.StopSameLayer); }

        public AnimationState PlayQueued(string animation, QueueMode queue, PlayMode mode) {
            if (queue == QueueMode.PlayNow || !isPlaying) { Play(animation, mode); return this[animation]; }
            float remaining = States.Values.Where(s => s.Playing && !s.Looping).Select(s => s.length - s.time).DefaultIfEmpty(0f).Max();
            AnimationState st = StateOrNew(animation);
            st._playing = true;
            st._startTime = Time.time + remaining;
            st._eventsDoneTo = -1f;
            AnimationEvents.Track(this);
            return st;
        }

        public AnimationState CrossFadeQueued(string animation) { return PlayQueued(animation); }
        public AnimationState CrossFadeQueued(string animation, float fadeLength) { return PlayQueued(animation); }

        public void Stop() { foreach (AnimationState s in States.Values) s._playing = false; }
        public void Stop(string name) { AnimationState s; if (States.TryGetValue(name, out s)) s._playing = false; }
        public void Rewind() { foreach (AnimationState s in States.Values) s.time = 0f; }
        public void Rewind(string name) { AnimationState s; if (States.TryGetValue(name, out s)) s.time = 0f; }
        /// <summary>
        /// Empty, unlike Unity, which applies the current animation state to the object.
        /// </summary>
        public void Sample() { }

        public void AddClip(AnimationClip clip, string newName) {
            if (clip == null) return;
            _clips.Add(clip);
            if (_states != null) AddState(clip, newName);
        }

        public void RemoveClip(string clipName) {
            AnimationState s;
            if (States.TryGetValue(clipName, out s)) { _states.Remove(clipName); _clips.Remove(s.clip); }
        }

        public void RemoveClip(AnimationClip clip) { foreach (string n in States.Where(kv => kv.Value.clip == clip).Select(kv => kv.Key).ToArray()) RemoveClip(n); }

        public AnimationClip GetClip(string name) {
            AnimationState s;
            if (States.TryGetValue(name, out s)) return s.clip;
            return name != null && AnimationEvents.Ships(name) ? StateOrNew(name).clip : null; // a clip whose timing the checkout ships is on every animation
        }
        public int GetClipCount() { return States.Count; }

        public IEnumerator GetEnumerator() { return States.Values.ToList().GetEnumerator(); }
        internal List<AnimationState> StatesNow() { return States.Values.ToList(); }
    }

    public class Collider : Component {
        [SerializeField] internal bool _enabled = true;
        public bool enabled { get { return _enabled; } set { _enabled = value; } }
        [field: SerializeField] public bool isTrigger { get; set; }
        [field: SerializeField] public PhysicMaterial material { get; set; }
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
        /// <summary>
        /// A zero-size box at the object's position; SphereCollider and MeshCollider keep this,
        /// while Unity returns their true world bounds.
        /// </summary>
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public sealed class PhysicMaterial : Object { }

    public sealed class BoxCollider : Collider {
        [field: SerializeField] public Vector3 center { get; set; }
        [field: SerializeField] public Vector3 size { get; set; } = Vector3.one;
        public Vector3 extents { get { return size * 0.5f; } set { size = value * 2f; } }

        /// <summary>
        /// As in Renderer.bounds, the size takes scale but not rotation.
        /// </summary>
        public override Bounds bounds {
            get {
                Vector3 s = transform.lossyScale;
                Vector3 ws = new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), Mathf.Abs(size.z * s.z));
                return new Bounds(transform.TransformPoint(center), ws);
            }
        }
    }

    public sealed class SphereCollider : Collider {
        [field: SerializeField] public Vector3 center { get; set; }
        [field: SerializeField] public float radius { get; set; } = 0.5f;
    }

    public sealed class MeshCollider : Collider {
        [field: SerializeField] public Mesh sharedMesh { get; set; }
    }

    public sealed class Rigidbody : Component {
        [field: SerializeField] public bool isKinematic { get; set; }
        [field: SerializeField] public bool useGravity { get; set; } = true;
        [field: SerializeField] public float mass { get; set; } = 1f;
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public void AddForce(Vector3 force) { }
        /// <summary>
        /// Moves the transform at once; Unity applies the move during the next physics step.
        /// </summary>
        public void MovePosition(Vector3 position) { transform.position = position; }
        public void MoveRotation(Quaternion rot) { transform.rotation = rot; }
        public void Sleep() { }
        public void WakeUp() { }
    }
}
