// Stand-in for the Unity engine: Animator, ParticleSystem, playables and animation jobs (jobs really run each frame).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal int _hash; internal float _start, _time;
        public bool IsName(string name) => Animator.StringToHash(name) == _hash;
        public int shortNameHash => _hash;
        public float normalizedTime => _start + _time;
    }
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    /// <summary>Keeps parameters and the state last played; no controller asset is evaluated.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<int, object> _params = new Dictionary<int, object>();
        (int hash, float start, float at) _state;
        public static int StringToHash(string name) { unchecked { int h = 17; foreach (var ch in name ?? "") h = h * 31 + ch; return h; } }
        public bool fireEvents { get; set; } = true;
        public float speed { get; set; } = 1f;
        public bool hasBoundPlayables { get; internal set; }
        T Get<T>(string name) => _params.TryGetValue(StringToHash(name), out var v) && v is T t ? t : default(T);
        public void SetFloat(string name, float v) => _params[StringToHash(name)] = v;
        public float GetFloat(string name) => Get<float>(name);
        public void SetBool(string name, bool v) => _params[StringToHash(name)] = v;
        public bool GetBool(string name) => Get<bool>(name);
        public void SetInteger(string name, int v) => _params[StringToHash(name)] = v;
        public int GetInteger(string name) => Get<int>(name);
        public void SetTrigger(string name) => _params[StringToHash(name)] = true;
        public void ResetTrigger(string name) => _params[StringToHash(name)] = false;
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => _state = (StringToHash(stateName), float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime, Time.time);
        /// <summary>The state last played; its time runs as if the clip lasted one second.</summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => new AnimatorStateInfo { _hash = _state.hash, _start = _state.start, _time = (Time.time - _state.at) * speed };
    }

    /// <summary>Particle system: play state only, nothing is simulated.</summary>
    public class ParticleSystem : Component
    {
        bool _playing, _paused;
        public bool isPlaying => _playing && !_paused;
        public bool isPaused => _paused;
        public bool isStopped => !_playing;
        public void Play(bool withChildren = true) { _playing = true; _paused = false; }
        public void Pause(bool withChildren = true) { if (_playing) _paused = true; }
        public void Stop(bool withChildren = true) { _playing = false; _paused = false; }
    }
}

namespace UnityEngine.Playables
{
    public enum DirectorUpdateMode { DSPClock, GameTime, UnscaledGameTime, Manual }
    public interface IPlayable { PlayableHandle GetHandle(); }
    public struct PlayableHandle { internal object _data; public bool IsValid() => _data != null; }
    public struct PlayableGraph
    {
        internal class Data { public string name; public bool playing, destroyed; public DirectorUpdateMode mode; public readonly List<(Animator animator, object job)> outputs = new List<(Animator, object)>(); }
        internal Data _d;
        internal static readonly List<Data> Playing = new List<Data>();
        public static PlayableGraph Create(string name) => new PlayableGraph { _d = new Data { name = name } };
        public bool IsValid() => _d != null && !_d.destroyed;
        public bool IsPlaying() => IsValid() && _d.playing;
        public void SetTimeUpdateMode(DirectorUpdateMode mode) => _d.mode = mode;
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
        public void SetSourcePlayable<T>(T playable) where T : struct, IPlayable
        {
            var data = playable.GetHandle()._data;
            var target = _animator; _g._d.outputs.RemoveAll(o => o.animator == (object)target);
            _g._d.outputs.Add((_animator, data));
            if (_animator != null) _animator.hasBoundPlayables = true;
        }
    }
}

namespace UnityEngine.Experimental.Animations
{
    using UnityEngine.Playables;
    public struct AnimationStream { }
    public interface IAnimationJob { void ProcessAnimation(AnimationStream stream); void ProcessRootMotion(AnimationStream stream); }
    public struct TransformStreamHandle
    {
        internal Transform _t;
        public Vector3 GetPosition(AnimationStream s) => _t.position;
        public void SetPosition(AnimationStream s, Vector3 p) => _t.position = p;
        public Quaternion GetRotation(AnimationStream s) => _t.rotation;
        public void SetRotation(AnimationStream s, Quaternion r) => _t.rotation = r;
    }
    public struct TransformSceneHandle
    {
        internal Transform _t;
        public Vector3 GetPosition(AnimationStream s) => _t.position;
        public Quaternion GetRotation(AnimationStream s) => _t.rotation;
    }
    public static class AnimatorJobExtensions
    {
        public static TransformStreamHandle BindStreamTransform(this Animator animator, Transform transform) => new TransformStreamHandle { _t = transform };
        public static TransformSceneHandle BindSceneTransform(this Animator animator, Transform transform) => new TransformSceneHandle { _t = transform };
    }
    public struct AnimationScriptPlayable : IPlayable
    {
        PlayableHandle _h;
        public PlayableHandle GetHandle() => _h;
        public static AnimationScriptPlayable Create<T>(PlayableGraph graph, T jobData, int inputCount = 0) where T : struct, IAnimationJob
            => new AnimationScriptPlayable { _h = new PlayableHandle { _data = jobData } };
        public bool IsValid() => _h.IsValid();
    }
}
