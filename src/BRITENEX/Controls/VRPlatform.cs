namespace BRITENEX.Controls
{
    /// <summary>
    /// The headset family the program runs on, detected by AppManager at start.
    /// </summary>
    public enum VRPlatform
    {
        NONE,
        MOBILE,
        ANDROID_CARDBOARD,
        DAYDREAM,
        GEAR_VR,
        STEAMVR,
        OCULUS_RIFT,
        HTC_VIVE,
        PICO
    }

    public enum RenderState
    {
        Stereo,
        OneEye
    }
}
