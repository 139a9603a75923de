// Stand-in for the Unity engine: UnityEngine.XR (no headset unless BRITENEX_XR_DEVICE names one).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum VRTextureUsage { None, OneEye, TwoEyes }
    public struct RenderTextureDescriptor
    {
        public int width { get; set; }
        public int height { get; set; }
        public VRTextureUsage vrUsage { get; set; }
        public RenderTextureDescriptor(int width, int height) : this() { this.width = width; this.height = height; }
    }
}

namespace UnityEngine.XR
{
    public enum XRNode { LeftEye, RightEye, CenterEye, Head, LeftHand, RightHand, GameController, TrackingReference, HardwareTracker }

    public static class XRSettings
    {
        static string _loaded, _pending; static int _pendingFrame; static bool? _enabled;
        public static string loadedDeviceName
        {
            get
            {
                if (_pending != null && Time.frameCount > _pendingFrame) { _loaded = _pending; _pending = null; _enabled = null; }
                return _loaded ?? Environment.GetEnvironmentVariable("BRITENEX_XR_DEVICE") ?? "";
            }
        }
        /// <summary>Loads the named device at the start of the next frame, as the engine does; "" or "None" unloads.</summary>
        internal static void Reset() { _loaded = _pending = null; _enabled = null; }
        public static void LoadDeviceByName(string deviceName) { _pending = deviceName == "None" ? "" : deviceName ?? ""; _pendingFrame = Time.frameCount; }
        public static bool enabled { get => _enabled ?? loadedDeviceName != ""; set => _enabled = value && loadedDeviceName != ""; }
        public static int eyeTextureWidth => enabled ? 1440 : 0;
        public static int eyeTextureHeight => enabled ? 1600 : 0;
        public static RenderTextureDescriptor eyeTextureDesc => new RenderTextureDescriptor(eyeTextureWidth, eyeTextureHeight) { vrUsage = enabled ? VRTextureUsage.TwoEyes : VRTextureUsage.None };
    }

    public static class XRDevice
    {
        public static bool isPresent => XRSettings.loadedDeviceName != "";
        public static string model => isPresent ? Environment.GetEnvironmentVariable("BRITENEX_XR_MODEL") ?? XRSettings.loadedDeviceName : "";
    }

    /// <summary>Tracked poses: identity unless the host or a test sets them with SetLocalPose.</summary>
    public static class InputTracking
    {
        static readonly Dictionary<XRNode, (Vector3, Quaternion)> _poses = new Dictionary<XRNode, (Vector3, Quaternion)>();
        public static bool disablePositionalTracking { get; set; }
        public static void SetLocalPose(XRNode node, Vector3 position, Quaternion rotation) => _poses[node] = (position, rotation);
        public static Vector3 GetLocalPosition(XRNode node) => _poses.TryGetValue(node, out var p) ? p.Item1 : Vector3.zero;
        public static Quaternion GetLocalRotation(XRNode node) => _poses.TryGetValue(node, out var p) ? p.Item2 : Quaternion.identity;
        public static void Recenter() { }
    }
}
