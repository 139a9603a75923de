// Stand-in for the Unity engine: AudioSource, AudioListener, Microphone and UnityEngine.Audio (mixers keep their values).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
    /// <summary>Plays nothing: keeps what plays and for how long the clip lasts.</summary>
    public sealed class AudioSource : Behaviour
    {
        float _start; bool _playing;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool isPlaying => _playing && clip != null && (loop || Time.time - _start < clip.length);
        public void Play() { _playing = true; _start = Time.time; }
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public void Stop() => _playing = false;
        public void GetOutputData(float[] samples, int channel) => Array.Clear(samples, 0, samples.Length);
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    /// <summary>No microphone is connected unless the host lists devices.</summary>
    public static class Microphone
    {
        public static string[] devices { get; set; } = new string[0];
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { public AudioMixer audioMixer { get; internal set; } }
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> _values = new Dictionary<string, float>();
        readonly List<AudioMixerGroup> _groups = new List<AudioMixerGroup>();
        public AudioMixer() { _groups.Add(new AudioMixerGroup { name = "Master", audioMixer = this }); }
        public bool SetFloat(string name, float value) { _values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => _values.TryGetValue(name, out value);
        /// <summary>Groups whose path contains subPath; a group the blank mixer lacks is made on first request (the asset's placeholder).</summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            var found = _groups.Where(g => string.IsNullOrEmpty(subPath) || ("Master/" + g.name).Contains(subPath)).ToArray();
            if (found.Length > 0) return found;
            var ng = new AudioMixerGroup { name = subPath.Split('/').Last(), audioMixer = this }; _groups.Add(ng);
            return new[] { ng };
        }
    }
}
