/*
 * Chooses and installs the VR input module on the scene's EventSystem. Module types go into a
 * static list through RegisterVRInputModuleType, so registration must happen before
 * DetectInputModule or SetInputModule; the list, the active module and the activation event are
 * shared by all instances. DetectInputModule probes each type in registration order and attaches
 * the first that reports it can run, while SetInputModule swaps in a specific registered type,
 * detaching the old one first. Each attach raises OnInputModuleActivated.
 */
using System;
using System.Collections.Generic;
using BRITENEX.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.XR;
using UnityEngine.Events;

namespace BRITENEX.Controls {

    public class VRInputManager : MonoBehaviour
    {
        private  UnityEngine.EventSystems.EventSystem _eventSystem;
        private static BaseVRInputModule _inputModule = null;
        private static List<Type> _availableInputModules = new List<Type>();
        public static UnityEvent OnInputModuleActivated = new UnityEvent();
        /// <summary>
        /// Registers VR input module type
        /// </summary>
        /// <param name="vrInputModuleType"></param>
        public static void RegisterVRInputModuleType(Type vrInputModuleType)
        {
            // Order of registration is the order of probing, and no duplicate check is done.
            _availableInputModules.Add(vrInputModuleType);
        }

        /// <summary>
        /// Gets currently attached VR input module.
        /// </summary>
        public static BaseVRInputModule CurrentInputModule
        {
            get { return _inputModule; }
        }

        void Awake()
        {
          // Cached so attaching and swapping need not search again; those methods still search
          // when this is null.
          _eventSystem = FindObjectOfType<UnityEngine.EventSystems.EventSystem>();   
        }

        protected void OnEnable()
        {
            // Before any module is attached there is nothing to refresh; afterwards each enable
            // re-runs the scene-wide raycaster swap of the current module.
            if (_inputModule == null)
                return;

            _inputModule.UpdateAllRaycasters();
        }

        public Type GetDefaultSelectedType()
        {
            CustomDebug.Trace("GetDefaultSelectedType", CustomDebug.DebugFormat.LOG);
            Type selectedModuleType = null;

            CustomDebug.Trace("[VRInputManager] Platform: " + GetRuntimePlatformString(), CustomDebug.DebugFormat.LOG);
            CustomDebug.Trace("[VRInputManager] VRDevice name: " + XRDevice.model, CustomDebug.DebugFormat.LOG);
            CustomDebug.Trace("[VRInputManager] VRDevice is present: " + XRDevice.isPresent.ToString(), CustomDebug.DebugFormat.LOG);
            CustomDebug.Trace("[VRInputManager] Loaded vr device name: " + XRSettings.loadedDeviceName, CustomDebug.DebugFormat.LOG);

            // Attempt to instantiate each type, and ask which should be used
            foreach (var moduleType in _availableInputModules)
            {
                // Each candidate is added to the current EventSystem only long enough to ask
                // CanEnableModule, then destroyed immediately, so probing leaves no component
                // behind; once one accepts, later candidates are not tried. Example: with types A
                // and B registered and only B accepting, A is added and removed, then B, and B's
                // type is returned.
                var inputModule = EventSystem.current.gameObject.AddComponent(moduleType) as BaseVRInputModule;

                CustomDebug.Trace("[VRInputManager] Testing module " + moduleType, CustomDebug.DebugFormat.LOG);
                CustomDebug.Trace("[VRInputManager] Instantiated object = " + inputModule, CustomDebug.DebugFormat.LOG);

                bool canEnable = inputModule.CanEnableModule();

                DestroyImmediate(inputModule);

                if (canEnable)
                {
                    // The module is a match. Remember it and exit.
                    selectedModuleType = moduleType;
                    break;
                }
            }

            // Null reaches DetectInputModule, which then attaches nothing.
            if (selectedModuleType == null)
            {
                CustomDebug.Trace("[VRInputManager] No input module available.", CustomDebug.DebugFormat.ERROR);

                return null;
            }
           
            CustomDebug.Trace("TYPE " + selectedModuleType, CustomDebug.DebugFormat.LOG);
            // Return
            return selectedModuleType;
        }

        public void DetectInputModule()
        {
            var inputModuleType = GetDefaultSelectedType();

            if (inputModuleType == null)
            {
                return;
            }

            AttachInputModule(inputModuleType);
        }

        private string GetRuntimePlatformString()
        {
            // Used only in the trace above; platforms not listed below report Unknown.
            var platform = "Unknown";

            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    platform = "Android";
                    break;

                case RuntimePlatform.IPhonePlayer:
                    platform = "iOS";
                    break;

                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                    platform = "macOS";
                    break;

                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WSAPlayerX64:
                    platform = "Windows";
                    break;

                case RuntimePlatform.PS4:
                    platform = "PlayStation 4";
                    break;

                case RuntimePlatform.XboxOne:
                    platform = "Xbox One";
                    break;
            }

            return platform;
        }

        /// <summary>
        /// Sets the input module.
        /// </summary>
        /// <param name="t">Type T.</param>
        public void SetInputModule(Type t)
        {
            if (_eventSystem == null)
            {
                _eventSystem = FindObjectOfType<UnityEngine.EventSystems.EventSystem>();
            }
            
            // Make sure the type is valid
            var valid = false;
            // Only types passed earlier to RegisterVRInputModuleType are accepted; anything else
            // is logged and leaves the current module in place.
            foreach (var type in _availableInputModules)
            {
                if (type == t)
                {
                    valid = true;
                    break;
                }
            }

            if (valid == false)
            {
                CustomDebug.Trace("[VRInputManager] Incorrect input module type.", CustomDebug.DebugFormat.ERROR);

                return;
            }

            // Remove the current input module
            DetachInputModule();

            // Attach new module
            AttachInputModule(t);

            CustomDebug.Trace("[VRInputManager] add " + t.ToString(), CustomDebug.DebugFormat.LOG);
        }

        /// <summary>
        /// Attachs the input module.
        /// </summary>
        /// <param name="t">Type T.</param>
        private void AttachInputModule(Type t)
        {
            if (_eventSystem == null)
            {
                _eventSystem = FindObjectOfType<UnityEngine.EventSystems.EventSystem>();
            }

            // The new module goes onto the EventSystem's own GameObject and becomes
            // CurrentInputModule before listeners are notified, so handlers of
            // OnInputModuleActivated can read it.
            _inputModule = _eventSystem.gameObject.AddComponent(t) as BaseVRInputModule;
            // Trigger delegate
            if(OnInputModuleActivated!=null)
                OnInputModuleActivated.Invoke();
        }

        /// <summary>
        /// Detaches the input module.
        /// </summary>
        private void DetachInputModule()
        {
            // With no module attached, nothing is deactivated or destroyed.
            if (_inputModule == null)
                return;

            // Deactivate the module
            _inputModule.DeactivateModule();

            // Destroy the old module
            DestroyImmediate(_eventSystem.gameObject.GetComponent<BaseVRInputModule>());
            // Clearing the static field keeps OnEnable from refreshing a destroyed module.
            _inputModule = null;
        }
    }
}
