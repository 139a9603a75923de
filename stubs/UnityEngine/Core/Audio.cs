// Stand-in for the Unity engine: AudioSource, AudioListener, Microphone and UnityEngine.Audio (mixers keep their values).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }
    public enum AudioVelocityUpdateMode { Auto, Fixed, Dynamic }
    public enum FFTWindow { Rectangular, Triangle, Hamming, Hanning, Blackman, BlackmanHarris }
    public enum AudioSpeakerMode { Raw = 0, Mono = 1, Stereo = 2, Quad = 3, Surround = 4, Mode5point1 = 5, Mode7point1 = 6, Prologic = 7 }

    public sealed class AudioSource : Behaviour
    {
        float _start; bool _playing, _paused; float _pausedAt;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public bool spatialize { get; set; }
        public bool spatializePostEffects { get; set; }
        public int priority { get; set; } = 128;
        public float panStereo { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public float spread { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float reverbZoneMix { get; set; } = 1f;
        public AudioRolloffMode rolloffMode { get; set; }
        public bool bypassEffects { get; set; }
        public bool bypassListenerEffects { get; set; }
        public bool bypassReverbZones { get; set; }
        public bool ignoreListenerVolume { get; set; }
        public bool ignoreListenerPause { get; set; }
        public AudioVelocityUpdateMode velocityUpdateMode { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public AudioClip LastOneShot { get; private set; }
        float Elapsed => (_paused ? _pausedAt : Time.time - _start) * pitch;
        public bool isPlaying => _playing && !_paused && clip != null && (loop || Elapsed < clip.length);
        public float time { get => clip == null || clip.length <= 0 ? 0 : loop ? Elapsed % clip.length : Mathf.Min(Elapsed, clip.length); set => _start = Time.time - value / Mathf.Max(pitch, 1e-6f); }
        public int timeSamples { get => clip == null ? 0 : (int)(time * clip.frequency); set => time = clip == null ? 0 : (float)value / clip.frequency; }
        public void Play() { _playing = true; _paused = false; _start = Time.time; }
        public void Play(ulong delay) => Play();
        public void PlayDelayed(float delay) { Play(); _start += delay; }
        public void PlayScheduled(double time) => Play();
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale) => LastOneShot = clip;
        public void Stop() { _playing = false; _paused = false; }
        public void Pause() { if (_playing && !_paused) { _pausedAt = Time.time - _start; _paused = true; } }
        public void UnPause() { if (_paused) { _start = Time.time - _pausedAt; _paused = false; } }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f) { }
        public void GetOutputData(float[] samples, int channel) => Array.Clear(samples, 0, samples.Length);
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window) => Array.Clear(samples, 0, samples.Length);
        public bool SetSpatializerFloat(int index, float value) => true;
        public bool GetSpatializerFloat(int index, out float value) { value = 0; return true; }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
        public AudioVelocityUpdateMode velocityUpdateMode { get; set; }
        public static void GetOutputData(float[] samples, int channel) => Array.Clear(samples, 0, samples.Length);
        public static void GetSpectrumData(float[] samples, int channel, FFTWindow window) => Array.Clear(samples, 0, samples.Length);
    }
    public sealed class AudioReverbZone : Behaviour { }
    public sealed class AudioLowPassFilter : Behaviour { public float cutoffFrequency { get; set; } = 5000f; }

    public static class AudioSettings
    {
        public static int outputSampleRate { get; set; } = 48000;
        public static AudioSpeakerMode speakerMode { get; set; } = AudioSpeakerMode.Stereo;
        public static AudioSpeakerMode driverCapabilities => AudioSpeakerMode.Stereo;
        public static double dspTime => Time.unscaledTime;
        public static event Action<bool> OnAudioConfigurationChanged;
        public static void GetDSPBufferSize(out int bufferLength, out int numBuffers) { bufferLength = 1024; numBuffers = 4; }
        public static string GetSpatializerPluginName() => "";
    }

    /// <summary>No microphone is connected unless the host lists devices (Microphone.devices is settable here).</summary>
    public static class Microphone
    {
        static readonly Dictionary<string, (AudioClip clip, float start)> _rec = new Dictionary<string, (AudioClip, float)>();
        public static string[] devices { get; set; } = new string[0];
        static string Dev(string d) => string.IsNullOrEmpty(d) ? devices.FirstOrDefault() : d;
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            var d = Dev(deviceName);
            if (d == null || !devices.Contains(d)) { Debug.LogError("Starting microphone failed: no microphone device"); return null; }
            var clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
            _rec[d] = (clip, Time.unscaledTime); return clip;
        }
        public static void End(string deviceName) { var d = Dev(deviceName); if (d != null) _rec.Remove(d); }
        public static bool IsRecording(string deviceName) { var d = Dev(deviceName); return d != null && _rec.ContainsKey(d); }
        public static int GetPosition(string deviceName)
        {
            var d = Dev(deviceName); if (d == null || !_rec.TryGetValue(d, out var r)) return 0;
            return (int)((Time.unscaledTime - r.start) * r.clip.frequency) % Math.Max(1, r.clip.samples);
        }
        public static void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq) { minFreq = 0; maxFreq = 0; }
    }
}

namespace UnityEngine.Audio
{
    public enum AudioMixerUpdateMode { Normal, UnscaledTime }
    public class AudioMixerGroup : Object { public AudioMixer audioMixer { get; internal set; } }
    public class AudioMixerSnapshot : Object { public AudioMixer audioMixer { get; internal set; } public void TransitionTo(float timeToReach) { } }
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> _values = new Dictionary<string, float>();
        readonly List<AudioMixerGroup> _groups = new List<AudioMixerGroup>();
        public AudioMixer() { _groups.Add(new AudioMixerGroup { name = "Master", audioMixer = this }); }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public AudioMixerUpdateMode updateMode { get; set; }
        public bool SetFloat(string name, float value) { _values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => _values.TryGetValue(name, out value);
        public bool ClearFloat(string name) => _values.Remove(name);
        /// <summary>Groups whose path contains subPath; a group the blank mixer lacks is made on first request (the asset's placeholder).</summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            var found = _groups.Where(g => string.IsNullOrEmpty(subPath) || ("Master/" + g.name).Contains(subPath)).ToArray();
            if (found.Length > 0) return found;
            var ng = new AudioMixerGroup { name = subPath.Split('/').Last(), audioMixer = this }; _groups.Add(ng);
            return new[] { ng };
        }
        public AudioMixerSnapshot FindSnapshot(string name) => new AudioMixerSnapshot { name = name, audioMixer = this };
        public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach) { }
    }
}
