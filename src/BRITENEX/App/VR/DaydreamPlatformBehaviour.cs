/*
 * Registers the Daydream remote as the one input module type for this platform.
 */
using BRITENEX.Controls;
using BRITENEX.App.Controls.Modules;

namespace BRITENEX.App.VR
{
    class DaydreamPlatformBehaviour : VRPlatformBehaviour
    {
        #region private

        protected override void RegisterInputModules()
        {
            VRInputManager.RegisterVRInputModuleType(typeof(DaydreamRemoteInputModule));
        }

        #endregion
    }
}
