// Stand-in for Oculus Utilities and Avatar SDK components (OVRManager, OVRHaptics, OVRHapticsClip, OvrAvatar): no headset; haptics are recorded.
using UnityEngine;

public class OVRManager : MonoBehaviour
{
    public bool usePositionTracking = true;
}

public class OVRHapticsClip
{
    public byte[] Samples;
    public int Count;
    public OVRHapticsClip(int capacity) { Samples = new byte[capacity]; }
    public OVRHapticsClip(byte[] samples, int count) { Samples = (byte[])samples.Clone(); Count = count; }
}

public static class OVRHaptics
{
    public class Channel
    {
        public OVRHapticsClip LastClip; // test hook: the clip last played
        public void Preempt(OVRHapticsClip clip) => LastClip = clip;
    }

    public static readonly Channel LeftChannel = new Channel(), RightChannel = new Channel();
}

public class OvrAvatarTouchController : MonoBehaviour { }

public class OvrAvatar : MonoBehaviour
{
    public OvrAvatarTouchController ControllerLeft, ControllerRight;
}
