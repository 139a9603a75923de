using System;

namespace BRITENEX.DataModel
{
    /// <summary>
    /// How a video is laid out: a stereo layout bit (side by side or top-down) OR-ed with a projection
    /// bit (180 dome or 360 sphere). NONE is a flat mono video.
    /// </summary>
    [Flags]
    public enum VideoFormat : uint
    {
        NONE = 0,
        FRR_SPHERICAL_SBS = 1,
        FRR_SPHERICAL_TOP_DOWN = 2,
        FRR_SPHERICAL_180 = 4,
        FRR_SPHERICAL_360 = 8
    }
}
