// Stand-in for SteamVR (Valve.VR OpenVR API): the button ids and the seated-pose reset, with no headset behind them.
namespace Valve.VR
{
    public enum EVRButtonId
    {
        k_EButton_ApplicationMenu = 1,
        k_EButton_ProximitySensor = 31,
        k_EButton_Axis0 = 32,
        k_EButton_Axis1 = 33,
    }

    public class CVRSystem
    {
        public void ResetSeatedZeroPose() { }
    }

    public static class OpenVR
    {
        public static CVRSystem System { get; } = new CVRSystem();
    }
}
