/*
 * Base class for each headset's behaviour. On Awake it finds the scene's VRInputManager and
 * disables itself if there is none. Otherwise it lets the subclass register its module types,
 * subscribes to module activation and asks the manager to detect a module. Whenever a module
 * activates, its raycasters are refreshed.
 */
using BRITENEX.Controls;
using UnityEngine;

namespace BRITENEX.App.VR
{
    public abstract class VRPlatformBehaviour : MonoBehaviour
    {
        #region Protected

        protected VRInputManager VrInputManager;

        #endregion
        #region MonoBehaviour

        abstract protected void RegisterInputModules();

        protected void Awake()
        {
            VrInputManager = FindObjectOfType<VRInputManager>();
            if (!VrInputManager)
            {
                Debug.LogError("[VRPlatformBehaviour] No VR Input manager found !");
                enabled = false;
                return;
            }

            RegisterInputModules();

            VRInputManager.OnInputModuleActivated.AddListener(OnInputModuleActivated);
            VrInputManager.DetectInputModule();
        }

        protected virtual void OnInputModuleActivated()
        {
            if (VRInputManager.CurrentInputModule != null)
                VRInputManager.CurrentInputModule.UpdateAllRaycasters();
        }

        #endregion
    }
}
