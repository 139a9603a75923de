/*
 * Sets the static Instance in Awake, which ends WaitForLoaded loops once the scene is up.
 * Activating or reloading the state shows the WebView and raises OnWebViewShow, while moving to
 * another state in either direction hides it first. Page loads flow from the WebView's PageLoaded
 * event to the static OnWebPageLoaded.
 */
using System.Collections;
using BRITENEX.Controls;
using BRITENEX.StateManager;
using BRITENEX.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace BRITENEX.App.States
{
    /// <summary>
    /// The in-app browser screen, living in the additive "Webview" scene. It shows its WebView
    /// while it is the current state and passes on each loaded page's URL.
    /// </summary>
    public class WebViewState : UIState<UIBehaviour>
    {
        public class WebPageLoadedEvent : UnityEvent<string> { }

        public static UnityEvent OnWebViewShow = new UnityEvent();
        public static WebPageLoadedEvent OnWebPageLoaded = new WebPageLoadedEvent();

        [SerializeField]
        private WebView _webView;

        public static WebViewState Instance { get; private set; }

        /// <summary>
        /// Waits until the state of the web view scene exists.
        /// </summary>
        public static IEnumerator WaitForLoaded()
        {
            while (Instance == null)
                yield return null;
        }

        private void Awake()
        {
            Instance = this;
            EnsureUiManager();
            if (_webView == null)
                _webView = GetComponentInChildren<WebView>(true);
            _webView.PageLoaded += OnPageLoaded;
        }

        /// <summary>
        /// The base cleanup runs first. Instance is cleared only if it still points here, so a
        /// newer state stays registered.
        /// </summary>
        private new void OnDestroy()
        {
            base.OnDestroy();
            _webView.PageLoaded -= OnPageLoaded;
            if (Instance == this)
                Instance = null;
        }

        public void LoadURL(string url)
        {
            _webView.LoadURL(url);
        }

        public void ClearCookies()
        {
            _webView.ClearCookies();
        }

        public override void OnActivate()
        {
            // Without a current input module this step is skipped; otherwise its raycasters are
            // updated with this object before the base activation runs.
            if (VRInputManager.CurrentInputModule)
                VRInputManager.CurrentInputModule.UpdateAllRaycasters(gameObject);
            base.OnActivate();
            ShowWebView();
        }

        public override void OnReload()
        {
            base.OnReload();
            ShowWebView();
        }

        public override void OnMoveNext()
        {
            // Hidden before the base moves on, in both directions.
            _webView.Hide();
            base.OnMoveNext();
        }

        public override void OnMovePrevious()
        {
            _webView.Hide();
            base.OnMovePrevious();
        }

        private void ShowWebView()
        {
            _webView.Show();
            OnWebViewShow.Invoke();
        }

        private void OnPageLoaded()
        {
            OnWebPageLoaded.Invoke(_webView.GetCurrentUrl());
        }
    }
}
