// Stand-in for the Unity engine: Animator, ParticleSystem, playables and animation jobs (jobs really run each frame).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo { }
    /// <summary>Its hooks are never raised: no animator controller is evaluated.</summary>
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    /// <summary>Takes parameters and states and plays nothing: no animator controller is evaluated.</summary>
    public class Animator : Behaviour
    {
        public bool fireEvents { get; set; }
        public void SetFloat(string name, float value) { }
        public void SetBool(string name, bool value) { }
        public void SetInteger(string name, int value) { }
        public void SetTrigger(string name) { }
        public void Play(string stateName, int layer, float normalizedTime) { }
    }

    /// <summary>Nothing is simulated.</summary>
    public class ParticleSystem : Component
    {
        public void Play() { }
        public void Pause() { }
        public void Stop() { }
    }
}

namespace UnityEngine.Playables
{
    public enum DirectorUpdateMode { GameTime }
    public interface IPlayable { PlayableHandle GetHandle(); }
    public struct PlayableHandle { internal object Job; }

    /// <summary>While a graph plays, each of its animation jobs runs once a frame, after Update, if its animator is live and enabled.</summary>
    public struct PlayableGraph
    {
        internal sealed class Jobs : List<(Animator animator, Experimental.Animations.IAnimationJob job)> { public bool playing, destroyed; }
        internal Jobs _jobs;
        static readonly List<Jobs> Playing = new List<Jobs>();
        public static PlayableGraph Create(string name) => new PlayableGraph { _jobs = new Jobs() };
        public void SetTimeUpdateMode(DirectorUpdateMode mode) { }
        public void Play() { if (_jobs == null || _jobs.destroyed || _jobs.playing) return; _jobs.playing = true; Playing.Add(_jobs); }
        public void Destroy() { if (_jobs == null) return; _jobs.playing = false; _jobs.destroyed = true; Playing.Remove(_jobs); }
        internal static void Tick()
        {
            // Each job gets a default, empty AnimationStream, unlike Unity, which passes the
            // stream of the animator's evaluated pose; the stream handles below ignore it and
            // touch the transforms directly.
            foreach (var jobs in Playing.ToArray())
                foreach (var (animator, job) in jobs.ToArray())
                    if (animator != null && animator.isActiveAndEnabled)
                        try { job.ProcessRootMotion(default(Experimental.Animations.AnimationStream)); job.ProcessAnimation(default(Experimental.Animations.AnimationStream)); }
                        catch (Exception e) { Debug.LogException(e, animator); }
        }
    }
}

namespace UnityEngine.Animations
{
    using UnityEngine.Playables;
    public struct AnimationPlayableOutput
    {
        PlayableGraph _graph; Animator _animator;
        public static AnimationPlayableOutput Create(PlayableGraph graph, string name, Animator target) => new AnimationPlayableOutput { _graph = graph, _animator = target };
        /// <summary>The animator's job becomes the playable's (one job per animator).</summary>
        public void SetSourcePlayable<T>(T playable) where T : struct, IPlayable
        {
            var animator = _animator;
            _graph._jobs.RemoveAll(j => j.animator == (object)animator);
            if (playable.GetHandle().Job is Experimental.Animations.IAnimationJob job) _graph._jobs.Add((animator, job));
        }
    }
}

namespace UnityEngine.Experimental.Animations
{
    using UnityEngine.Playables;
    public struct AnimationStream { }
    public interface IAnimationJob { void ProcessAnimation(AnimationStream stream); void ProcessRootMotion(AnimationStream stream); }
    /// <summary>Reads and writes the bound transform directly.</summary>
    public struct TransformStreamHandle
    {
        internal Transform _transform;
        public Vector3 GetPosition(AnimationStream stream) => _transform.position;
        public Quaternion GetRotation(AnimationStream stream) => _transform.rotation;
        public void SetRotation(AnimationStream stream, Quaternion rotation) => _transform.rotation = rotation;
    }
    public struct TransformSceneHandle
    {
        internal Transform _transform;
        public Vector3 GetPosition(AnimationStream stream) => _transform.position;
    }
    public static class AnimatorJobExtensions
    {
        public static TransformStreamHandle BindStreamTransform(this Animator animator, Transform transform) => new TransformStreamHandle { _transform = transform };
        public static TransformSceneHandle BindSceneTransform(this Animator animator, Transform transform) => new TransformSceneHandle { _transform = transform };
    }
    public struct AnimationScriptPlayable : IPlayable
    {
        PlayableHandle _handle;
        public PlayableHandle GetHandle() => _handle;
        /// <summary>
        /// The graph and inputCount are ignored and the job struct is boxed into the handle; it
        /// joins a graph only through AnimationPlayableOutput.SetSourcePlayable, whereas Unity
        /// creates the playable inside the given graph.
        /// </summary>
        public static AnimationScriptPlayable Create<T>(PlayableGraph graph, T jobData, int inputCount = 0) where T : struct, IAnimationJob
            => new AnimationScriptPlayable { _handle = new PlayableHandle { Job = jobData } };
    }
}
