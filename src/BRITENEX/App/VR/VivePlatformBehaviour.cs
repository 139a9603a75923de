/*
 * Registers the Vive controller input module as the single module type for this platform.
 */
using BRITENEX.Controls;
using UnityEngine;
using BRITENEX.App.Controls.Modules;

namespace BRITENEX.App.VR
{
    public class VivePlatformBehaviour : VRPlatformBehaviour
    {
        protected override void RegisterInputModules()
        {
            VRInputManager.RegisterVRInputModuleType(typeof(ViveInputModule));
        }
    }
}
