/*
 * Names three DRM schemes, PlayReady, Marlin and Widevine, plus NONE.
 */
namespace BRITENEX.DataModel
{
    public enum DrmType
    {
        NONE,
        PLAYREADY,
        MARLIN,
        WIDEVINE
    }
}
