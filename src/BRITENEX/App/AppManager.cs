using System;
using System.Collections;
using System.Globalization;
using BRITENEX.App.Networking;
using BRITENEX.Controls;
using BRITENEX.App.Managers;
using BRITENEX.DataModel;
using BRITENEX.Utils;
using BRITENEX.UI;

using System.Runtime.InteropServices;
using BRITENEX.App.SceneryManagement;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Assertions;
using UnityEngine.XR;
using Debug = UnityEngine.Debug;

namespace BRITENEX.App
{
    public sealed class AppManager : Singleton<AppManager>
    {
        private const string SCENE_UI_NAME = "UI";
        private const string SCENE_INTRO_NAME = "Intro";
        private const string SCENE_CAMERA_GEAR_NAME = "Gear";
        private const string SCENE_CAMERA_MOBILE_NAME = "Mobile";
        private const string SCENE_CAMERA_VIVE_NAME = "Vive";
        private const string SCENE_CAMERA_OCULUS_NAME = "Oculus";
        private const string SCENE_CAMERA_DAYDREAM_NAME = "Daydream";

        private const int SHADERLOD_MOBILE = 250;
        private const int SHADERLOD_DESKTOP = 500;

        [SerializeField] private SceneryManagement.Scenery _firstLoadedScenery;

        [SerializeField]
        private VRPlatform _debugVrPlatform;

        public static VRPlatform VrPlatform { get; internal set; }
        public System.Globalization.CultureInfo CultureInfo { get; internal set; }


        #region INIT

        private void Awake()
        {
            base.Awake();

            CultureInfo = new CultureInfo("fr-FR");

            CustomDebug.EchoToFile = true;
            Assert.raiseExceptions = true;
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }

        private IEnumerator Start()
        {
            // Load camera scene according to the detected platform.
            VrPlatform = DetectVrPlatform();

            Shader.globalMaximumLOD = IsMobilePlatform() ? SHADERLOD_MOBILE : SHADERLOD_DESKTOP;

            LoadCameraScene();

            yield return null;

            if (VrPlatform == VRPlatform.GEAR_VR ||
                 VrPlatform == VRPlatform.STEAMVR)
            {
                StartCoroutine(CheckOvrHeadsetRemoval());
            }

            // Bypass the intro if on desktop or mobile
            if (VrPlatform == VRPlatform.NONE || VrPlatform == VRPlatform.MOBILE ||
                VrPlatform == VRPlatform.ANDROID_CARDBOARD || VrPlatform == VRPlatform.DAYDREAM)
            {
                OnIntroEnded();
            }
            else
            {
                LoadIntroScene();
            }

            
            yield return null;
        }

        #endregion INIT


        #region OVR EVENTS

#if UNITY_ANDROID

        [DllImport("OVRPlugin")]
        public static extern bool ovrp_GetUserPresent();
#endif

        public void OnApplicationPause(bool paused)
        {
            if (paused)
            {
                MoviePlayerManager.Instance.Pause();
                NetworkManager.Instance.PauseNetworking();
            }
            else
            {
                MoviePlayerManager.Instance.Play();
                NetworkManager.Instance.ResumeNetworking();
            }
        }

        public void OnApplicationQuit()
        {
            NetworkManager.Instance.DisconnectNeworking();
        }

        #endregion OVR EVENTS


        #region PERMISSIONS REQUEST

        private const string ANDROID_EXTERNAL_STORAGE_PERMISSION = "android.permission.READ_EXTERNAL_STORAGE";
        private const string ANDROID_AUDIO_RECORD_PERMISSION = "android.permission.RECORD_AUDIO";
        private const string ANDROID_BLUETOOTH_PERMISSION = "android.permission.READ_EXTERNAL_STORAGE";

        public static bool CheckExternalStoragePermission()
        {
            if (VrPlatform == VRPlatform.DAYDREAM)
            {
                return CheckGVRPermission(new[] { ANDROID_EXTERNAL_STORAGE_PERMISSION });
            }

            return true;
        }

        public static bool CheckAudioRecordPermission()
        {
            if (VrPlatform == VRPlatform.DAYDREAM)
            {
                return CheckGVRPermission(new[] { ANDROID_AUDIO_RECORD_PERMISSION });
            }

            return Application.HasUserAuthorization(UserAuthorization.Microphone);
        }

        public static bool CheckBlueToothPermission()
        {
            if (VrPlatform == VRPlatform.DAYDREAM)
            {
                return CheckGVRPermission(new[] { ANDROID_BLUETOOTH_PERMISSION });
            }

            return true;
        }

        public static void RequestExternalStoragePermission(System.Action<bool> callbackAction)
        {
            if (VrPlatform == VRPlatform.DAYDREAM)
            {
                RequestGVRPermission(ANDROID_EXTERNAL_STORAGE_PERMISSION, callbackAction);
            }
            else
            {
                if (callbackAction != null)
                    callbackAction(true);
            }
        }

        public static void RequestAudioRecordPermission(System.Action<bool> callbackAction)
        {
            if (VrPlatform == VRPlatform.DAYDREAM)
            {
                RequestGVRPermission(ANDROID_AUDIO_RECORD_PERMISSION, callbackAction);
            }
            else
            {
                if (callbackAction != null)
                    callbackAction(Application.HasUserAuthorization(UserAuthorization.Microphone));
            }
        }

        public static void RequestBlueToothPermission(System.Action<bool> callbackAction)
        {
            if (VrPlatform == VRPlatform.DAYDREAM)
            {
                RequestGVRPermission(ANDROID_BLUETOOTH_PERMISSION, callbackAction);
            }
            else
            {
                if (callbackAction != null)
                    callbackAction(true);
            }
        }

        // GVR SPECIFIC ---------------------------------------------------------
        private static readonly string[] ANDROID_ALL_PERMISSIONS = {
        ANDROID_EXTERNAL_STORAGE_PERMISSION,
        ANDROID_AUDIO_RECORD_PERMISSION,
        ANDROID_BLUETOOTH_PERMISSION
    };

        private void InitGVRPermissions()
        {
            GvrPermissionsRequester gvrPermissionsRequester = GvrPermissionsRequester.Instance;
            if (gvrPermissionsRequester == null)
            {
                Debug.LogError("[AppManager] Error: Permission requester unreachable !");
                return;
            }

            bool[] permissionsGranted = gvrPermissionsRequester.HasPermissionsGranted(ANDROID_ALL_PERMISSIONS);

            var permissionsToRequest = new System.Collections.Generic.List<string>();
            for (int n = 0; n < permissionsGranted.Length; n++)
            {
                if (!permissionsGranted[n])
                    permissionsToRequest.Add(ANDROID_ALL_PERMISSIONS[n]);
            }

            gvrPermissionsRequester.RequestPermissions(permissionsToRequest.ToArray(), null);
        }

        private static bool CheckGVRPermission(string[] permissionName)
        {
            GvrPermissionsRequester gvrPermissionsRequester = GvrPermissionsRequester.Instance;
            if (gvrPermissionsRequester == null)
            {
                return true;
            }

            return gvrPermissionsRequester.IsPermissionGranted(permissionName[0]);
        }

        private static void RequestGVRPermission(string permissionName, System.Action<bool> callbackAction)
        {
            GvrPermissionsRequester gvrPermissionsRequester = GvrPermissionsRequester.Instance;
            if (gvrPermissionsRequester == null)
            {
                Debug.LogError("[AppManager] Error: Permission requester unreachable !");
                return;
            }

            gvrPermissionsRequester.RequestPermissions(new[] { permissionName }, status =>
            {
                if (callbackAction != null)
                    callbackAction(status[0].Granted);
            });
        }
        // ----------------------------------------------------------------------

        #endregion PERMISSIONS REQUEST


        #region SCENE LOADING

        #region Editor

        public class EditorPlatformUtil
        {
            /// <summary>
            /// Dirty hack to debug Android-dependent code in Editor Mode
            /// <para>As it's a Unity define, it is non-overridable</para>
            /// </summary>
            public static RuntimePlatform platform
            {
                get { return Application.isEditor ? RuntimePlatform.Android : Application.platform; }
            }
        }

        #endregion Editor

        private static bool IsMobilePlatform()
        {
            return Application.platform == RuntimePlatform.Android ||
                   Application.platform == RuntimePlatform.IPhonePlayer ||
                   EditorPlatformUtil.platform == RuntimePlatform.Android ||
                   EditorPlatformUtil.platform == RuntimePlatform.IPhonePlayer;
        }

        private static void LoadCameraScene()
        {
            switch (VrPlatform)
            {
                case VRPlatform.MOBILE:
                case VRPlatform.ANDROID_CARDBOARD:
                case VRPlatform.NONE:
                    SceneManager.LoadScene(SCENE_CAMERA_MOBILE_NAME, LoadSceneMode.Additive);
                    break;

                case VRPlatform.DAYDREAM:
                    SceneManager.LoadScene(SCENE_CAMERA_DAYDREAM_NAME, LoadSceneMode.Additive);
                    break;

                case VRPlatform.GEAR_VR:
                    SceneManager.LoadScene(SCENE_CAMERA_GEAR_NAME, LoadSceneMode.Additive);
                    break;

                case VRPlatform.OCULUS_RIFT:
                    SceneManager.LoadScene(SCENE_CAMERA_OCULUS_NAME, LoadSceneMode.Additive);
                    break;

                case VRPlatform.HTC_VIVE:
                    SceneManager.LoadScene(SCENE_CAMERA_VIVE_NAME, LoadSceneMode.Additive);
                    break;
            }
        }

        private VRPlatform DetectVrPlatform()
        {
            RuntimePlatform platform = Application.platform;

            string sDevice = XRSettings.loadedDeviceName.ToLower();
            if (String.IsNullOrEmpty(sDevice))
            {
                // Pure mobile.
                return VRPlatform.NONE;
            }

            switch (platform)
            {
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.LinuxEditor:
                    Debug.Log("[AppManager] In editor mode, the vr selected platform correspond to the debug vr platform . _debugVRPlatform");
                    return _debugVrPlatform;


                case RuntimePlatform.WindowsPlayer:

                    if (sDevice.Contains("oculus"))
                        return VRPlatform.OCULUS_RIFT;

                    if (sDevice.Contains("openvr"))
                    {
                        if (XRDevice.model.ToLower().Contains("oculus"))
                            return VRPlatform.OCULUS_RIFT;
                        if (XRDevice.model.ToLower().Contains("vive"))
                            return VRPlatform.HTC_VIVE;
                    }
                    break;

                case RuntimePlatform.IPhonePlayer:
                    return VRPlatform.MOBILE;

                case RuntimePlatform.Android:
                    if (sDevice.Contains("oculus"))
                        return VRPlatform.GEAR_VR;
                    if (sDevice.Contains("daydream"))
                        return VRPlatform.DAYDREAM;

                    return VRPlatform.MOBILE;

                default:
                    return VRPlatform.NONE;
            }

            return VRPlatform.NONE;
        }

        private static void LoadUiScene()
        {
            SceneManager.LoadScene(SCENE_UI_NAME, LoadSceneMode.Additive);
        }

        private static void LoadIntroScene()
        {
            SceneManager.LoadScene(SCENE_INTRO_NAME, LoadSceneMode.Additive);
        }

        private void LoadMainScene()
        {
            SceneryManager.Instance.LoadScenery(_firstLoadedScenery, null);
        }

        public void OnIntroEnded()
        {
            SceneryManager.Instance.OnFinishedChangingScenery.AddListener(OnFinishedChangingScenery);

            CameraManager.Instance.CameraFader.OnFadeFinished.AddListener(() =>
            {
                Scene sceneIntro = SceneManager.GetSceneByName(SCENE_INTRO_NAME);
                if (sceneIntro.isLoaded)
                    SceneManager.UnloadSceneAsync(sceneIntro);

                LoadUiScene();
                LoadMainScene();
            });

            CameraManager.Instance.CameraFader.IsVisible = true;
        }

        private void OnFinishedChangingScenery()
        {
            MoviePlayerManager moviePlayerManager = MoviePlayerManager.Instance;
            VideoFormat videoFormat = VideoFormat.NONE;
            if (moviePlayerManager != null && moviePlayerManager.GetCurrentMovie() != null)
            {
                videoFormat = moviePlayerManager.GetCurrentMovie().CurrentVideo.VideoFormat;
            }

            if (SceneryManager.Instance.CurrentSceneryType == SceneryType.SCENERY_STEREO
                || Video.VideoHasFlag(videoFormat, VideoFormat.FRR_SPHERICAL_TOP_DOWN)
                || Video.VideoHasFlag(videoFormat, VideoFormat.FRR_SPHERICAL_SBS))
                CameraManager.Instance.State = RenderState.Stereo;
            else
                CameraManager.Instance.State = RenderState.OneEye;
        }

        #endregion SCENE LOADING


        #region OVR FUNCTIONS

        private bool HeadsetRemoved()
        {
            bool hmdPresent = true;
#if UNITY_ANDROID
            if (Application.platform == RuntimePlatform.Android)
            {
                hmdPresent = ovrp_GetUserPresent();
            }
#endif
            return !hmdPresent;
        }

        private bool _wasRemoved;

        /// <summary>
        /// Coroutine to pause playback if Oculus Proximity Sensor detects headset removal.
        /// </summary>
        private IEnumerator CheckOvrHeadsetRemoval()
        {
            WaitForSeconds wait = new WaitForSeconds(1);
            while (true)
            {
                if (HeadsetRemoved())
                {
                    MoviePlayerManager.Instance.Pause();
                    NetworkManager.Instance.PauseNetworking();
                    _wasRemoved = true;
                }
                if (_wasRemoved && !HeadsetRemoved())
                {
                    MoviePlayerManager.Instance.Play();
                    NetworkManager.Instance.ResumeNetworking();
                    _wasRemoved = false;
                }
                yield return wait;
            }
        }

        #endregion OVR FUNCTIONS
    }
}
