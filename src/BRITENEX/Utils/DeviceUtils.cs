using UnityEngine;

namespace BRITENEX.Utils
{
    /// <summary>
    /// Battery, network and audio output state of the device. Android asks its system services
    /// what the engine does not report.
    /// </summary>
    public class DeviceUtils
    {
        // android.telephony.TelephonyManager network types
        private const int NETWORK_TYPE_GPRS = 1;
        private const int NETWORK_TYPE_EDGE = 2;
        private const int NETWORK_TYPE_LTE = 13;

        // Wi-Fi signal levels 0..4 over the RSSI range that Android uses for its own bars.
        private const int WIFI_MIN_RSSI = -100;
        private const int WIFI_MAX_RSSI = -55;
        private const int WIFI_MAX_LEVEL = 4;

        private static DeviceUtils _instance;
        private AndroidJavaObject _activity;

        private DeviceUtils() {}

        public static DeviceUtils Instance => _instance ?? (_instance = new DeviceUtils());

        private static bool IsAndroid
        {
            get { return Application.platform == RuntimePlatform.Android; }
        }

        /// <summary>
        /// 0..1; 0 when the device reports no battery.
        /// </summary>
        public float GetBatteryLevel()
        {
            return Mathf.Clamp01(SystemInfo.batteryLevel);
        }

        public bool IsBatteryCharging()
        {
            return SystemInfo.batteryStatus == BatteryStatus.Charging || SystemInfo.batteryStatus == BatteryStatus.Full;
        }

        public DeviceConnectivityType GetConnnectivityType()
        {
            switch (Application.internetReachability)
            {
                case NetworkReachability.ReachableViaLocalAreaNetwork:
                    return DeviceConnectivityType.WIFI;
                case NetworkReachability.ReachableViaCarrierDataNetwork:
                    return GetMobileNetworkType();
                default:
                    return DeviceConnectivityType.NONE;
            }
        }

        /// <summary>
        /// Signal level 0..4 of the Wi-Fi network; full where the platform cannot tell.
        /// </summary>
        public int GetWifiStrength()
        {
            if (GetConnnectivityType() != DeviceConnectivityType.WIFI)
                return 0;
            if (!IsAndroid)
                return WIFI_MAX_LEVEL;

            int rssi = GetSystemService("wifi").Call<AndroidJavaObject>("getConnectionInfo").Call<int>("getRssi");
            if (rssi <= WIFI_MIN_RSSI)
                return 0;
            if (rssi >= WIFI_MAX_RSSI)
                return WIFI_MAX_LEVEL;
            return (rssi - WIFI_MIN_RSSI) * WIFI_MAX_LEVEL / (WIFI_MAX_RSSI - WIFI_MIN_RSSI);
        }

        /// <summary>
        /// Whether sound goes to a wired headset rather than the speaker. Desktop headsets have
        /// their own wired audio; an iPhone cannot be asked and counts as on its speaker.
        /// </summary>
        public bool IsWiredHeadsetOn()
        {
            if (IsAndroid)
                return GetSystemService("audio").Call<bool>("isWiredHeadsetOn");
            return Application.platform != RuntimePlatform.IPhonePlayer;
        }

        private DeviceConnectivityType GetMobileNetworkType()
        {
            if (!IsAndroid)
                return DeviceConnectivityType.MOBILE_4G;

            switch (GetSystemService("phone").Call<int>("getNetworkType"))
            {
                case NETWORK_TYPE_GPRS:
                case NETWORK_TYPE_EDGE:
                    return DeviceConnectivityType.MOBILE_EDGE;
                case NETWORK_TYPE_LTE:
                    return DeviceConnectivityType.MOBILE_4G;
                default:
                    return DeviceConnectivityType.MOBILE_3G;
            }
        }

        private AndroidJavaObject GetSystemService(string name)
        {
            if (_activity == null)
                _activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
            return _activity.Call<AndroidJavaObject>("getSystemService", name);
        }
    }
}
