/*
 * Base MonoBehaviour for sceneries. Awake subscribes to the scene's ScreenManager click event,
 * Start plays media that is already loaded, and OnDestroy pauses it. A screen click toggles the
 * UI, but only while the app is in PlayerState. Subclasses override OnScreenClicked and OnDestroy
 * and call the base versions.
 */
namespace BRITENEX.App.SceneryManagement
{
    using BRITENEX.App.Managers;
    using BRITENEX.App.States;
    using BRITENEX.App.UI;
    using BRITENEX.StateManager;
    using System.Diagnostics;
    using UnityEngine;
    using UnityEngine.Events;

    public class SceneryBehaviour : MonoBehaviour
    {
        protected ScreenManager ScreenManager;

        protected void Awake()
        {
            ScreenManager = FindObjectOfType<ScreenManager>();
            // The listener is the virtual OnScreenClicked, so subclass overrides receive the
            // clicks.
            ScreenManager.OnScreenClickEvent.AddListener(OnScreenClicked);
        }

        protected void Start()
        {
            if (MoviePlayerManager.Instance.IsLoaded)
            {
                UnityEngine.Debug.Log("[SceneryBehaviour] Play media player...");
                
                MoviePlayerManager.Instance.Play();
            }
        }

        protected virtual void OnDestroy()
        {
            // Nothing is done when there is no player instance or no media is loaded.
            if (!MoviePlayerManager.Instance || !MoviePlayerManager.Instance.IsLoaded)
            {
                return;
            }

            UnityEngine.Debug.Log("[SceneryBehaviour] Pause media player...");
            MoviePlayerManager.Instance.Pause();
        }

        private void OnApplicationQuit()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                // quit app
                Process.GetCurrentProcess().Kill();
            }
        }

        protected virtual void OnScreenClicked()
        {
            // Clicks toggle the UI only while the current state is PlayerState.
            if (!(StateManager.Instance.CurrentState is PlayerState))
            {
                return;
            }

            UISceneManager.Instance.IsVisible = !UISceneManager.Instance.IsVisible;
        }
    }

    /// <summary>
    /// Non-generic subclass of UnityEvent&lt;float&gt;; its listeners receive one float value.
    /// </summary>
    public class LoadingProgressEvent : UnityEvent<float>
    {
    }
}
