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
        public int msaaSamples { get; set; }
        public int volumeDepth { get; set; }
        public int depthBufferBits { get; set; }
        public RenderTextureFormat colorFormat { get; set; }
        public Rendering.TextureDimension dimension { get; set; }
        public VRTextureUsage vrUsage { get; set; }
        public RenderTextureDescriptor(int width, int height) : this() { this.width = width; this.height = height; msaaSamples = 1; volumeDepth = 1; dimension = Rendering.TextureDimension.Tex2D; }
    }
}

namespace UnityEngine.XR
{
    public enum XRNode { LeftEye, RightEye, CenterEye, Head, LeftHand, RightHand, GameController, TrackingReference, HardwareTracker }
    public enum TrackingSpaceType { Stationary, RoomScale }
    public enum UserPresenceState { Unsupported = -1, NotPresent, Present, Unknown }
    public enum GameViewRenderMode { None, LeftEye, RightEye, BothEyes, OcclusionMesh }
    public enum StereoRenderingMode { MultiPass, SinglePass, SinglePassInstanced, SinglePassMultiview }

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
        public static string[] supportedDevices => new[] { "None", "Oculus", "OpenVR", "daydream", "cardboard", "WindowsMR" };
        /// <summary>Loads the named device at the start of the next frame, as the engine does; "" or "None" unloads.</summary>
        public static void LoadDeviceByName(string deviceName) { _pending = deviceName == "None" ? "" : deviceName ?? ""; _pendingFrame = Time.frameCount; }
        public static void LoadDeviceByName(string[] prioritizedDeviceNameList) => LoadDeviceByName(prioritizedDeviceNameList.Length > 0 ? prioritizedDeviceNameList[0] : "");
        public static bool enabled { get => _enabled ?? loadedDeviceName != ""; set => _enabled = value && loadedDeviceName != ""; }
        public static bool isDeviceActive => enabled;
        public static bool showDeviceView { get; set; } = true;
        public static float eyeTextureResolutionScale { get; set; } = 1f;
        public static float renderViewportScale { get; set; } = 1f;
        public static float occlusionMaskScale { get; set; } = 1f;
        public static bool useOcclusionMesh { get; set; } = true;
        public static GameViewRenderMode gameViewRenderMode { get; set; } = GameViewRenderMode.LeftEye;
        public static StereoRenderingMode stereoRenderingMode => StereoRenderingMode.MultiPass;
        public static int eyeTextureWidth => enabled ? (int)(1440 * eyeTextureResolutionScale) : 0;
        public static int eyeTextureHeight => enabled ? (int)(1600 * eyeTextureResolutionScale) : 0;
        public static RenderTextureDescriptor eyeTextureDesc => new RenderTextureDescriptor(eyeTextureWidth, eyeTextureHeight) { vrUsage = enabled ? VRTextureUsage.TwoEyes : VRTextureUsage.None };
    }

    public static class XRDevice
    {
        public static bool isPresent => XRSettings.loadedDeviceName != "";
        public static string model => isPresent ? Environment.GetEnvironmentVariable("BRITENEX_XR_MODEL") ?? XRSettings.loadedDeviceName : "";
        public static string family => XRSettings.loadedDeviceName;
        public static float refreshRate => isPresent ? 90f : 0f;
        public static float fovZoomFactor { get; set; } = 1f;
        public static UserPresenceState userPresence => isPresent ? UserPresenceState.Present : UserPresenceState.Unsupported;
        static TrackingSpaceType _space;
        public static bool SetTrackingSpaceType(TrackingSpaceType t) { _space = t; return isPresent; }
        public static TrackingSpaceType GetTrackingSpaceType() => _space;
        public static IntPtr GetNativePtr() => IntPtr.Zero;
        public static event Action<string> deviceLoaded;
        public static void DisableAutoXRCameraTracking(Camera camera, bool disabled) { }
    }

    public struct XRNodeState
    {
        public XRNode nodeType { get; set; }
        public ulong uniqueID { get; set; }
        public bool tracked { get; set; }
        public bool TryGetPosition(out Vector3 p) { p = InputTracking.GetLocalPosition(nodeType); return tracked; }
        public bool TryGetRotation(out Quaternion r) { r = InputTracking.GetLocalRotation(nodeType); return tracked; }
        public bool TryGetVelocity(out Vector3 v) { v = Vector3.zero; return false; }
    }

    /// <summary>Tracked poses: identity unless the host or a test sets them with SetLocalPose.</summary>
    public static class InputTracking
    {
        static readonly Dictionary<XRNode, (Vector3, Quaternion)> _poses = new Dictionary<XRNode, (Vector3, Quaternion)>();
        public static bool disablePositionalTracking { get; set; }
        public static event Action<XRNodeState> trackingAcquired, trackingLost, nodeAdded, nodeRemoved;
        public static void SetLocalPose(XRNode node, Vector3 position, Quaternion rotation) => _poses[node] = (position, rotation);
        public static Vector3 GetLocalPosition(XRNode node) => _poses.TryGetValue(node, out var p) ? p.Item1 : Vector3.zero;
        public static Quaternion GetLocalRotation(XRNode node) => _poses.TryGetValue(node, out var p) ? p.Item2 : Quaternion.identity;
        public static void Recenter() { }
        public static string GetNodeName(ulong uniqueID) => ((XRNode)uniqueID).ToString();
        public static void GetNodeStates(List<XRNodeState> states)
        {
            states.Clear();
            if (XRDevice.isPresent) foreach (XRNode n in Enum.GetValues(typeof(XRNode))) states.Add(new XRNodeState { nodeType = n, uniqueID = (ulong)n, tracked = n <= XRNode.Head || _poses.ContainsKey(n) });
        }
    }
}
