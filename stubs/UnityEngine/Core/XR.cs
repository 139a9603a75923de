// Stand-in for the Unity engine: UnityEngine.XR (no headset unless BRITENEX_XR_DEVICE names one).
using System;

namespace UnityEngine
{
    public enum VRTextureUsage { None, TwoEyes }
    public struct RenderTextureDescriptor
    {
        public VRTextureUsage vrUsage { get; set; }
    }
}

namespace UnityEngine.XR
{
    public static class XRSettings
    {
        static string _loaded, _requested; static int _requestFrame; static bool? _enabled;
        /// <summary>The device last loaded, else BRITENEX_XR_DEVICE, else none ("").</summary>
        public static string loadedDeviceName
        {
            get
            {
                if (_requested != null && Time.frameCount > _requestFrame) { _loaded = _requested; _requested = null; _enabled = null; }
                return _loaded ?? Environment.GetEnvironmentVariable("BRITENEX_XR_DEVICE") ?? "";
            }
        }
        internal static void Reset() { _loaded = _requested = null; _enabled = null; }
        /// <summary>The named device is loaded from the next frame on; "" or "None" unloads.</summary>
        public static void LoadDeviceByName(string deviceName) { _requested = deviceName == "None" ? "" : deviceName ?? ""; _requestFrame = Time.frameCount; }
        /// <summary>On with a device loaded, unless turned off.</summary>
        public static bool enabled { get => _enabled ?? loadedDeviceName != ""; set => _enabled = value && loadedDeviceName != ""; }
        public static int eyeTextureWidth => enabled ? 1440 : 0;
        public static int eyeTextureHeight => enabled ? 1600 : 0;
        public static RenderTextureDescriptor eyeTextureDesc => new RenderTextureDescriptor { vrUsage = enabled ? VRTextureUsage.TwoEyes : VRTextureUsage.None };
    }

    public static class XRDevice
    {
        public static bool isPresent => XRSettings.loadedDeviceName != "";
        /// <summary>BRITENEX_XR_MODEL, else the device's name.</summary>
        public static string model => isPresent ? Environment.GetEnvironmentVariable("BRITENEX_XR_MODEL") ?? XRSettings.loadedDeviceName : "";
    }

    /// <summary>Head tracking: nothing is tracked.</summary>
    public static class InputTracking
    {
        public static bool disablePositionalTracking { get; set; }
        public static void Recenter() { }
    }
}
