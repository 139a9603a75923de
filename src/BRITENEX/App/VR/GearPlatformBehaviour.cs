/*
 * Registers the Gear headset and Gear remote input module types when the base Awake calls
 * RegisterInputModules.
 */
using BRITENEX.App.Controls.Modules;
using BRITENEX.Controls;
using BRITENEX.Controls.Modules;

namespace BRITENEX.App.VR
{
    public class GearPlatformBehaviour : VRPlatformBehaviour
    {
        #region private
        protected override void RegisterInputModules()
        {
            VRInputManager.RegisterVRInputModuleType(typeof(GearInputModule));
            VRInputManager.RegisterVRInputModuleType(typeof(GearRemoteInputModule));
        }

        #endregion
    }
}
