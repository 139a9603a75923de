namespace BRITENEX.Utils
{
    /// <summary>
    /// The kind of network the device is on.
    /// </summary>
    public enum DeviceConnectivityType
    {
        NONE,
        MOBILE_EDGE,
        MOBILE_3G,
        MOBILE_4G,
        WIFI
    }
}
