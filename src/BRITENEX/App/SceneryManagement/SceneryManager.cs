using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

using System.Collections;

using BRITENEX.Utils;
using BRITENEX.Controls;

namespace BRITENEX.App.SceneryManagement
{
    /// <summary>
    /// Manages Scenery Scenes.
    /// </summary>
    public sealed class SceneryManager : Singleton<SceneryManager>
    {
        #region Variables

        /// <summary>
        /// Name of Level Scene in Build.
        /// </summary>
        private const string THEATER_LEVEL_NAME = "Theater";
        /// <summary>
        /// Each name must match a scene in the build settings, since it is passed straight to the
        /// scene loader.
        /// </summary>
        private const string STADIUM_LEVEL_NAME = "Stadium";
        private const string BEACH_LEVEL_NAME = "Beach";
		private const string THREESIXTY_LEVEL_NAME = "360";
        private const string ONEEIGHTY_LEVEL_NAME = "180";
        private const string VOID_LEVEL_NAME = "Void";

        /// <summary>
        /// The current scenery
        /// </summary>
        public Scenery CurrentScenery { get; private set; }
        /// <summary>
        /// Only the beach is treated as stereo; every other scenery, including 360 and 180, reports
        /// 3D.
        /// </summary>
        public SceneryType CurrentSceneryType
        {
            get
            {
                switch (CurrentScenery)
                {
                    case Scenery.BEACH:
                        {
                            return SceneryType.SCENERY_STEREO;
                        }
                }
                return SceneryType.SCENERY_3D;
            }
        }

        /// <summary>
        /// Indicates whether a Scenery is loaded.
        /// </summary>
        private bool m_sceneryLoaded = false;

        /// <summary>
        /// The scene load started by the latest LoadScenery call.
        /// </summary>
        private AsyncOperation m_loadingOperation = null;

        /// <summary>
        /// Scenery changing events.
        /// </summary>
        [HideInInspector]
        public UnityEvent OnFinishedChangingScenery = new UnityEvent();
        [HideInInspector]
        public UnityEvent OnStartChangingScenery = new UnityEvent();
        [HideInInspector]
        public LoadingProgressEvent OnProgressLoadingScenery = new LoadingProgressEvent();

        private float m_progress = 0F;

        private static object m_progressObject = new object();

        #endregion

        #region Public Methods
        /// <summary>
        /// Loads a the specified Scenery
        /// </summary>
        /// <param name="scenery">The Scenery to load</param>
        public void LoadScenery(Scenery scenery, System.Action successCallback = null)
        {
            // Requesting the scenery that is already loaded only calls back and fires no events; the
            // same scenery is reloaded if its previous load has not finished.
            if (this.CurrentScenery == scenery && m_sceneryLoaded)
            {
                if (null != successCallback)
                    successCallback.Invoke();
                return;
            }

            if (null != OnStartChangingScenery)
                OnStartChangingScenery.Invoke();

            // The old scene is only unloaded once its load completed; if a load is still in
            // progress, that load unloads its scene itself when it completes.
            if (m_sceneryLoaded) SceneManager.UnloadSceneAsync(GetSceneryName(CurrentScenery));
            Debug.Log("[SceneryManager] Start Loading scenery ...");
            m_sceneryLoaded = false;

            // Set before the coroutine starts, so CurrentScenery already names the new scenery
            // while it is still loading.
            CurrentScenery = scenery;

            StartCoroutine(LoadSceneWithProgress(GetSceneryName(CurrentScenery), successCallback));
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Loads a scene with progress
        /// </summary>
        /// <param name="sceneName">The scene name</param>
        /// <returns>A IEnumerator</returns>
        private IEnumerator LoadSceneWithProgress(string sceneName, System.Action successCallback = null)
        {
            if (null != OnProgressLoadingScenery)
                OnProgressLoadingScenery.Invoke(0f);

            // Additive loading keeps the persistent scene (managers, camera, UI) alive beneath the
            // scenery.
            AsyncOperation op = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
            m_loadingOperation = op;
            // Holding activation lets progress be reported up to the point Unity stops at, about
            // 0.9, before the scene is switched on.
            op.allowSceneActivation = false;

            while (!op.isDone)
            {
                if (null != OnProgressLoadingScenery)
                    OnProgressLoadingScenery.Invoke(op.progress);

                // Scene has loaded as much as possible, the last 10% can't be multi-threaded
                if (0.9f - op.progress < 0.02f)
                {
                    op.allowSceneActivation = true;
                }

                yield return null;
            }
            if (null != OnProgressLoadingScenery)
                OnProgressLoadingScenery.Invoke(1f);

            // Set only after the scene is fully active, so a LoadScenery call during loading will
            // not unload a half-loaded scene. A load that a later call replaced unloads its scene.
            if (op == m_loadingOperation) m_sceneryLoaded = true;
            else SceneManager.UnloadSceneAsync(sceneName);

            if (null != OnFinishedChangingScenery)
                OnFinishedChangingScenery.Invoke();

            if (null != successCallback)
            {
                successCallback.Invoke();
            }
            yield return null;
        }

        /// <summary>
        /// Force to unload a scenery
        /// </summary>
        /// <param name="scenery">The scenery to unload</param>
        public void UnLoadScenery(Scenery scenery)
        {
            Debug.Log("[SceneryManager] Force to unload scenery : " + scenery);
            // Unloads regardless of m_sceneryLoaded and leaves CurrentScenery and that flag
            // unchanged.
            SceneManager.UnloadSceneAsync(GetSceneryName(scenery));
        }

        public static string GetSceneryName(Scenery scenery)
        {
            switch (scenery)
            {
                case Scenery.THEATER:
                    return THEATER_LEVEL_NAME;

                case Scenery.BEACH:
                    return BEACH_LEVEL_NAME;

                case Scenery.STADIUM:
                    return STADIUM_LEVEL_NAME;

                case Scenery.THREESIXTY:
                    return THREESIXTY_LEVEL_NAME;

                case Scenery.ONEEIGHTY:
                    return ONEEIGHTY_LEVEL_NAME;

                case Scenery.VOID:
                    return VOID_LEVEL_NAME;

                // An unknown value yields "None", which matches no scene name.
                default:
                    return "None";
            }
        }

        #endregion
    }
}
