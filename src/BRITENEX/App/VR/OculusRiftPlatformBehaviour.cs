/*
 * Registers three input module types for the Rift: Touch controllers, an Xbox One pad and the
 * Oculus remote. The base Awake registers them before it calls DetectInputModule.
 */
using BRITENEX.Controls;
using BRITENEX.App.Controls.Modules;

namespace BRITENEX.App.VR
{
    public class OculusRiftPlatformBehaviour : VRPlatformBehaviour
    {

        #region VRPlatformBehaviour

        protected override void RegisterInputModules()
        {
            VRInputManager.RegisterVRInputModuleType(typeof(OculusTouchInputModule));
            VRInputManager.RegisterVRInputModuleType(typeof(XBoxOneInputModule));
            VRInputManager.RegisterVRInputModuleType(typeof(OculusRemoteInputModule));
        }

        #endregion
    }
}
