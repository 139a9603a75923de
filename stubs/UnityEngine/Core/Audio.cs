// Stand-in for the Unity engine: AudioSource, AudioListener and UnityEngine.Audio (mixers keep their values).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
    /// <summary>Plays nothing and hears silence; no clip is assigned (scene data would give one).</summary>
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip => null;
        public float volume { get; set; } = 1f;
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public void Play() { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public void GetOutputData(float[] samples, int channel) => Array.Clear(samples, 0, samples.Length);
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> _values = new Dictionary<string, float>();
        readonly List<AudioMixerGroup> _groups = new List<AudioMixerGroup> { new AudioMixerGroup { name = "Master" } };
        public bool SetFloat(string name, float value) { _values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => _values.TryGetValue(name, out value);
        /// <summary>Groups whose path ("Master/...") contains subPath; a group the blank mixer lacks is made on first request (the asset's placeholder).</summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            var found = _groups.Where(g => string.IsNullOrEmpty(subPath) || ("Master/" + g.name).Contains(subPath)).ToArray();
            if (found.Length > 0) return found;
            var added = new AudioMixerGroup { name = subPath.Split('/').Last() }; _groups.Add(added);
            return new[] { added };
        }
    }
}
