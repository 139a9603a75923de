// Stand-in for Oculus Utilities and Avatar SDK components (OVRManager, OVRHaptics, OVRHapticsClip, OvrAvatar): no headset, so haptics go nowhere.
using UnityEngine;

public class OVRManager : MonoBehaviour
{
    public bool usePositionTracking = true;
}

public class OVRHapticsClip
{
    public byte[] Samples;
    public OVRHapticsClip(int capacity) { Samples = new byte[capacity]; }
    public OVRHapticsClip(byte[] samples, int count) { Samples = (byte[])samples.Clone(); }
}

public static class OVRHaptics
{
    public class Channel
    {
        public void Preempt(OVRHapticsClip clip) { }
    }

    public static readonly Channel LeftChannel = new Channel(), RightChannel = new Channel();
}

public class OvrAvatarTouchController : MonoBehaviour { }

public class OvrAvatar : MonoBehaviour
{
    public OvrAvatarTouchController ControllerLeft, ControllerRight;
}
