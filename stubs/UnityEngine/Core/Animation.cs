// Stand-in for the Unity engine: Animator, Animation, ParticleSystem, playables and animation jobs (jobs really run each frame).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }
    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }
    public enum PlayMode { StopSameLayer, StopAll = 4 }
    public enum HumanBodyBones { Hips, LeftUpperLeg, RightUpperLeg, LeftLowerLeg, RightLowerLeg, LeftFoot, RightFoot, Spine, Chest, Neck, Head, LeftShoulder, RightShoulder, LeftUpperArm, RightUpperArm, LeftLowerArm, RightLowerArm, LeftHand, RightHand }

    public class RuntimeAnimatorController : Object { public AnimationClip[] animationClips { get; set; } = new AnimationClip[0]; }
    public class AnimatorOverrideController : RuntimeAnimatorController { public RuntimeAnimatorController runtimeAnimatorController { get; set; } }
    public class Avatar : Object { public bool isValid => true; public bool isHuman => false; }
    public class AnimationClip : Object { public float length { get; set; } = 1f; public float frameRate { get; set; } = 30f; public WrapMode wrapMode { get; set; } public bool legacy { get; set; } public void SampleAnimation(GameObject go, float time) { } }
    public struct AnimatorStateInfo
    {
        internal int _hash; internal float _start, _time;
        public bool IsName(string name) => Animator.StringToHash(name) == _hash;
        public int fullPathHash => _hash;
        public int shortNameHash => _hash;
        public int nameHash => _hash;
        public float normalizedTime => _start + _time / Mathf.Max(length, 1e-6f);
        public float length => 1f;
        public float speed => 1f;
        public bool loop => true;
        public int tagHash => 0;
        public bool IsTag(string tag) => false;
    }
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    /// <summary>Keeps parameters and the state last played; no controller asset is evaluated.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<int, object> _params = new Dictionary<int, object>();
        readonly Dictionary<int, float> _weights = new Dictionary<int, float>();
        readonly Dictionary<int, (int hash, float start, float at)> _state = new Dictionary<int, (int, float, float)>();
        public static int StringToHash(string name) { unchecked { int h = 17; foreach (var ch in name ?? "") h = h * 31 + ch; return h; } }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public Avatar avatar { get; set; }
        public bool applyRootMotion { get; set; }
        public bool fireEvents { get; set; } = true;
        public float speed { get; set; } = 1f;
        public bool isHuman => false;
        public bool isInitialized => true;
        public bool hasBoundPlayables { get; internal set; }
        public bool keepAnimatorControllerStateOnDisable { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public AnimatorUpdateMode updateMode { get; set; }
        public int layerCount => 1;
        public int parameterCount => _params.Count;
        T Get<T>(int id) => _params.TryGetValue(id, out var v) && v is T t ? t : default(T);
        public void SetFloat(string name, float v) => _params[StringToHash(name)] = v;
        public void SetFloat(int id, float v) => _params[id] = v;
        public void SetFloat(string name, float v, float dampTime, float deltaTime) => SetFloat(name, v);
        public float GetFloat(string name) => Get<float>(StringToHash(name));
        public float GetFloat(int id) => Get<float>(id);
        public void SetBool(string name, bool v) => _params[StringToHash(name)] = v;
        public void SetBool(int id, bool v) => _params[id] = v;
        public bool GetBool(string name) => Get<bool>(StringToHash(name));
        public bool GetBool(int id) => Get<bool>(id);
        public void SetInteger(string name, int v) => _params[StringToHash(name)] = v;
        public void SetInteger(int id, int v) => _params[id] = v;
        public int GetInteger(string name) => Get<int>(StringToHash(name));
        public int GetInteger(int id) => Get<int>(id);
        public void SetTrigger(string name) => _params[StringToHash(name)] = true;
        public void SetTrigger(int id) => _params[id] = true;
        public void ResetTrigger(string name) => _params[StringToHash(name)] = false;
        public void ResetTrigger(int id) => _params[id] = false;
        public void SetLayerWeight(int layer, float w) => _weights[layer] = w;
        public float GetLayerWeight(int layer) => _weights.TryGetValue(layer, out var w) ? w : layer == 0 ? 1f : 0f;
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(StringToHash(stateName), layer, normalizedTime);
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) => _state[Math.Max(layer, 0)] = (stateNameHash, float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime, Time.time);
        public void PlayInFixedTime(string stateName, int layer = -1, float fixedTime = float.NegativeInfinity) => Play(stateName, layer, fixedTime);
        public void CrossFade(string stateName, float duration, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(stateName, layer, normalizedTime);
        public void CrossFadeInFixedTime(string stateName, float duration, int layer = -1, float fixedTime = 0f) => Play(stateName, layer, fixedTime);
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => _state.TryGetValue(layer, out var s) ? new AnimatorStateInfo { _hash = s.hash, _start = s.start, _time = (Time.time - s.at) * speed } : default(AnimatorStateInfo);
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layer) => default(AnimatorStateInfo);
        public bool IsInTransition(int layer) => false;
        public Transform GetBoneTransform(HumanBodyBones id) => null;
        public T GetBehaviour<T>() where T : StateMachineBehaviour => null;
        public void Rebind() { _params.Clear(); _state.Clear(); }
        public void Update(float deltaTime) { }
        public void StopPlayback() { }
        public void StartPlayback() { }
    }

    public class AnimationState { public string name { get; set; } public float time { get; set; } public float normalizedTime { get; set; } public float speed { get; set; } = 1f; public float weight { get; set; } = 1f; public bool enabled { get; set; } public WrapMode wrapMode { get; set; } public AnimationClip clip { get; set; } public float length => clip?.length ?? 0f; }
    /// <summary>Legacy animation: remembers what plays and for how long its clip lasts.</summary>
    public class Animation : Behaviour, System.Collections.IEnumerable
    {
        readonly Dictionary<string, AnimationState> _states = new Dictionary<string, AnimationState>();
        string _playing; float _started;
        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }
        public AnimationState this[string name] => _states.TryGetValue(name, out var s) ? s : null;
        public void AddClip(AnimationClip c, string name) => _states[name] = new AnimationState { name = name, clip = c };
        public void RemoveClip(string name) => _states.Remove(name);
        public int GetClipCount() => _states.Count;
        public bool Play() => Play(clip?.name ?? _states.Keys.FirstOrDefault());
        public bool Play(string animation) { if (animation == null) return false; _playing = animation; _started = Time.time; return true; }
        public bool Play(string animation, PlayMode mode) => Play(animation);
        public void CrossFade(string animation, float fadeLength = 0.3f) => Play(animation);
        public void Stop() => _playing = null;
        public void Stop(string name) { if (_playing == name) _playing = null; }
        public void Rewind() => _started = Time.time;
        public void Sample() { }
        float Length(string n) => this[n]?.clip?.length ?? (clip != null && clip.name == n ? clip.length : 1f);
        public bool isPlaying => _playing != null && (wrapMode == WrapMode.Loop || Time.time - _started < Length(_playing));
        public bool IsPlaying(string name) => _playing == name && isPlaying;
        public System.Collections.IEnumerator GetEnumerator() => _states.Values.GetEnumerator();
    }

    /// <summary>Particle system: play state only, nothing is simulated.</summary>
    public class ParticleSystem : Component
    {
        public struct MinMaxCurve { public float constant, constantMin, constantMax; public MinMaxCurve(float c) { constant = constantMin = constantMax = c; } public static implicit operator MinMaxCurve(float c) => new MinMaxCurve(c); }
        public struct MinMaxGradient { public Color color; public MinMaxGradient(Color c) { color = c; } public static implicit operator MinMaxGradient(Color c) => new MinMaxGradient(c); }
        public class MainModule { public float duration { get; set; } = 5f; public bool loop { get; set; } = true; public bool playOnAwake { get; set; } = true; public MinMaxCurve startLifetime { get; set; } = 5f; public MinMaxCurve startSpeed { get; set; } = 5f; public MinMaxCurve startSize { get; set; } = 1f; public MinMaxGradient startColor { get; set; } = Color.white; public float simulationSpeed { get; set; } = 1f; public int maxParticles { get; set; } = 1000; }
        public class EmissionModule { public bool enabled { get; set; } = true; public MinMaxCurve rateOverTime { get; set; } = 10f; }
        bool _playing, _paused; int _count;
        public MainModule main { get; } = new MainModule();
        public EmissionModule emission { get; } = new EmissionModule();
        public bool isPlaying => _playing && !_paused;
        public bool isPaused => _paused;
        public bool isStopped => !_playing;
        public bool isEmitting => isPlaying && emission.enabled;
        public int particleCount => _count;
        public float time { get; set; }
        public void Play(bool withChildren = true) { _playing = true; _paused = false; }
        public void Pause(bool withChildren = true) { if (_playing) _paused = true; }
        public void Stop(bool withChildren = true) { _playing = false; _paused = false; }
        public void Clear(bool withChildren = true) => _count = 0;
        public void Emit(int count) => _count += count;
        public void Simulate(float t, bool withChildren = true, bool restart = true) => time = t;
        public bool IsAlive(bool withChildren = true) => _playing || _count > 0;
    }
    public class ParticleSystemRenderer : Renderer { }
}

namespace UnityEngine.Playables
{
    public enum DirectorUpdateMode { DSPClock, GameTime, UnscaledGameTime, Manual }
    public enum PlayState { Paused, Playing }
    public interface IPlayable { PlayableHandle GetHandle(); }
    public struct PlayableHandle { internal object _data; public bool IsValid() => _data != null; }
    public struct Playable : IPlayable { internal PlayableHandle _h; public PlayableHandle GetHandle() => _h; public static Playable Null => default(Playable); public bool IsValid() => _h.IsValid(); }
    public struct PlayableGraph
    {
        internal class Data { public string name; public bool playing, destroyed; public DirectorUpdateMode mode; public readonly List<(Animator animator, object job)> outputs = new List<(Animator, object)>(); }
        internal Data _d;
        internal static readonly List<Data> Playing = new List<Data>();
        public static PlayableGraph Create() => Create("PlayableGraph");
        public static PlayableGraph Create(string name) => new PlayableGraph { _d = new Data { name = name } };
        public bool IsValid() => _d != null && !_d.destroyed;
        public bool IsPlaying() => IsValid() && _d.playing;
        public void SetTimeUpdateMode(DirectorUpdateMode mode) => _d.mode = mode;
        public DirectorUpdateMode GetTimeUpdateMode() => _d.mode;
        public string GetEditorName() => _d.name;
        public int GetOutputCount() => _d.outputs.Count;
        public void Play() { if (!IsValid() || _d.playing) return; _d.playing = true; Playing.Add(_d); }
        public void Stop() { if (_d == null) return; _d.playing = false; Playing.Remove(_d); }
        public void Destroy() { Stop(); if (_d != null) _d.destroyed = true; }
        public void Evaluate(float deltaTime = 0f) => Run(_d);
        /// <summary>Runs the animation jobs of every playing graph on live, active animators (after Update, as the engine's animation step).</summary>
        internal static void Tick() { foreach (var d in Playing.ToArray()) if (d.mode != DirectorUpdateMode.Manual) Run(d); }
        static void Run(Data d)
        {
            foreach (var (animator, job) in d.outputs.ToArray())
                if (animator != null && animator.isActiveAndEnabled && job is Experimental.Animations.IAnimationJob j)
                    try { j.ProcessRootMotion(default(Experimental.Animations.AnimationStream)); j.ProcessAnimation(default(Experimental.Animations.AnimationStream)); }
                    catch (Exception e) { Debug.LogException(e, animator); }
        }
    }
}

namespace UnityEngine.Animations
{
    using UnityEngine.Playables;
    public struct AnimationPlayableOutput
    {
        PlayableGraph _g; Animator _animator;
        public static AnimationPlayableOutput Create(PlayableGraph graph, string name, Animator target) => new AnimationPlayableOutput { _g = graph, _animator = target };
        public Animator GetTarget() => _animator;
        public void SetTarget(Animator a) => _animator = a;
        public void SetSourcePlayable<T>(T playable) where T : struct, IPlayable
        {
            var data = playable.GetHandle()._data;
            var target = _animator; _g._d.outputs.RemoveAll(o => o.animator == (object)target);
            _g._d.outputs.Add((_animator, data is Experimental.Animations.AnimationScriptPlayable.Box b ? b.job : data));
            if (_animator != null) _animator.hasBoundPlayables = true;
        }
        public bool IsOutputValid() => _g.IsValid();
    }
}

namespace UnityEngine.Experimental.Animations
{
    using UnityEngine.Playables;
    public interface IAnimationJob { void ProcessAnimation(AnimationStream stream); void ProcessRootMotion(AnimationStream stream); }
    public struct AnimationStream { public bool isValid => true; public float deltaTime => Time.deltaTime; }
    public struct TransformStreamHandle
    {
        internal Transform _t;
        public bool IsValid(AnimationStream stream) => _t != null;
        public Vector3 GetPosition(AnimationStream s) => _t.position;
        public void SetPosition(AnimationStream s, Vector3 p) => _t.position = p;
        public Quaternion GetRotation(AnimationStream s) => _t.rotation;
        public void SetRotation(AnimationStream s, Quaternion r) => _t.rotation = r;
        public Vector3 GetLocalPosition(AnimationStream s) => _t.localPosition;
        public void SetLocalPosition(AnimationStream s, Vector3 p) => _t.localPosition = p;
        public Quaternion GetLocalRotation(AnimationStream s) => _t.localRotation;
        public void SetLocalRotation(AnimationStream s, Quaternion r) => _t.localRotation = r;
        public Vector3 GetLocalScale(AnimationStream s) => _t.localScale;
        public void SetLocalScale(AnimationStream s, Vector3 v) => _t.localScale = v;
    }
    public struct TransformSceneHandle
    {
        internal Transform _t;
        public bool IsValid(AnimationStream stream) => _t != null;
        public Vector3 GetPosition(AnimationStream s) => _t.position;
        public Quaternion GetRotation(AnimationStream s) => _t.rotation;
        public Vector3 GetLocalPosition(AnimationStream s) => _t.localPosition;
        public Quaternion GetLocalRotation(AnimationStream s) => _t.localRotation;
        public Vector3 GetLocalScale(AnimationStream s) => _t.localScale;
    }
    public static class AnimatorJobExtensions
    {
        public static TransformStreamHandle BindStreamTransform(this Animator animator, Transform transform) => new TransformStreamHandle { _t = transform };
        public static TransformSceneHandle BindSceneTransform(this Animator animator, Transform transform) => new TransformSceneHandle { _t = transform };
    }
    public struct AnimationScriptPlayable : IPlayable
    {
        internal class Box { public object job; }
        PlayableHandle _h;
        public PlayableHandle GetHandle() => _h;
        public static AnimationScriptPlayable Create<T>(PlayableGraph graph, T jobData, int inputCount = 0) where T : struct, IAnimationJob
            => new AnimationScriptPlayable { _h = new PlayableHandle { _data = new Box { job = jobData } } };
        public T GetJobData<T>() where T : struct, IAnimationJob => (T)((Box)_h._data).job;
        public void SetJobData<T>(T jobData) where T : struct, IAnimationJob => ((Box)_h._data).job = jobData;
        public bool IsValid() => _h.IsValid();
        public static implicit operator Playable(AnimationScriptPlayable p) => new Playable { _h = p._h };
    }
}
