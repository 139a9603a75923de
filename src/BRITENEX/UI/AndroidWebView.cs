/*
 * Shows an Android web page inside the scene by pairing a Java WebViewBridge object with the
 * native WebViewSurface plugin. The constructor starts the plugin, creates the bridge with the
 * current activity and a WebViewListener proxy, and issues the Initialize render event. The
 * listener's onWebViewLoaded sets IsInitialized. SetTextureAsync waits for that flag, then builds
 * a surface on the given texture, hands the Surface and SurfaceTexture to Java and makes IsReady
 * true. Render sends Update events, and calls that act on the page are posted to the Android UI
 * thread.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;
using System.Collections;

namespace BRITENEX.UI
{
    public class AndroidWebView : IWebView, IDisposable
    {
        /// <summary>
        /// Values are offsets, because IssuePluginEvent adds eventBase to them. With the default
        /// base of 0, Update is sent as 2; with a base of 100, it is sent as 102.
        /// </summary>
        private enum WebViewSurfaceEventType
        {
            Initialize,
            Shutdown,
            Update,
            Max_eventType
        }

        #region Jalsavex Native plugin

        /// <summary>
        /// Entry points in the WebViewSurface native library, bound by name. A call fails at
        /// runtime if the library is not packaged for the device.
        /// </summary>
        [DllImport("WebViewSurface")]
        private static extern void CM_WebView_Surface_Init();

        [DllImport("WebViewSurface")]
        private static extern void CM_WebView_Surface_Shutdown();

        [DllImport("WebViewSurface")]
        private static extern IntPtr CM_WebView_Surface_GetObject();

        [DllImport("WebViewSurface")]
        private static extern void CM_WebView_Surface_SetTextureParams(int width, int height);

        [DllImport("WebViewSurface")]
        private static extern IntPtr CM_WebView_Surface_GetSurfaceTexture();
        [DllImport("WebViewSurface")]
        private static extern IntPtr CM_WebView_Surface_GetNativeTexture();
        [DllImport("WebViewSurface")]
        private static extern IntPtr CM_WebView_Surface(IntPtr surfaceTexId, int surfaceWidth, int surfaceHeight);
        [DllImport("WebViewSurface")]
        private static extern void CM_WebView_Surface_SetEventBase(int eventBase);

        #endregion

        private AndroidJavaObject _unityActivity;

	    private AndroidJavaObject _nativeWebView;

        /// <summary>
        /// Java Surface handle returned by CM_WebView_Surface and passed to setSurface. It stays
        /// zero until SetTextureAsync runs.
        /// </summary>
        IntPtr _mediaSurface = IntPtr.Zero;

        IntPtr _nativePtr = IntPtr.Zero;

        /// <summary>
        /// Reused buffers filled by GetContentSize and GetContentOffset. Vector2 is a struct, so
        /// callers get copies.
        /// </summary>
        Vector2 _contentSize;
        Vector2 _contentOffset;

        private readonly WebView _webViewControl;

        private WebViewListener _webViewListener;

        /// <summary>
        /// Implements the Java WebViewListener interface. Java calls these methods by name, so
        /// names and parameter types must match that interface, and each one forwards to the
        /// WebView control.
        /// </summary>
        internal class WebViewListener : AndroidJavaProxy {
            WebView _webView;
            private AndroidWebView _androidWebView;

            public WebViewListener(WebView webView, AndroidWebView androidWebView) : base ("com.jalsavex.vr.webview.WebViewListener") {
                _webView = webView;
                _androidWebView = androidWebView;
            }

            public void onPageLoading()
            {
                _webView.TriggerPageLoading();
            }

            public void onPageLoaded()
            {
                _webView.TriggerPageLoaded();
            }

            public void onPageError(string error) {
                _webView.TriggerPageError(error);
            }

            public void onTextInputFocus() {
                _webView.TriggerTextInputFocus();
            }

            public void onTextInputBlur() {
                _webView.TriggerTextInputBlur();
            }

            /// <summary>
            /// w and h are not forwarded; GetContentSize can read the new size from the bridge.
            /// </summary>
            public void onContentSizeChanged(int w, int h) {
                _webView.TriggerContentSizeChanged();
            }

            public void onWebViewLoaded()
            {
                _androidWebView.IsInitialized = true;
                Debug.Log("[WebViewListener] onWebViewLoaded");
            }
        }

        private bool _isReady = false;
        private bool _isInitialized = false;

        /// <summary>
        /// Initialization runs at once, so build this only in an Android player where the native
        /// library and the bridge class exist.
        /// </summary>
        public AndroidWebView(WebView webViewControl)
        {
            _webViewControl = webViewControl;
            Initialize();
        }

        public bool IsInitialized
        {
            get { return _isInitialized; }
            set { _isInitialized = value; }
        }

	    /// <summary>
	    /// True only once SetTextureAsync has passed the surface and surface texture to the bridge.
	    /// </summary>
	    public bool IsReady()
	    {
	        return _isReady;
	    }

        public void Dispose()
        {
            IssuePluginEvent(WebViewSurfaceEventType.Shutdown);
            CM_WebView_Surface_Shutdown();
        }

        private static int _eventBase = 0;
        /// <summary>
        /// The base is static and so shared by all instances. The setter also passes it to the
        /// plugin, so both sides map event IDs the same way.
        /// </summary>
        public static int eventBase
        {
            get { return _eventBase; }
            set
            {
                _eventBase = value;
                Debug.Log("[OVR Surface] Set event base");
                CM_WebView_Surface_SetEventBase(_eventBase);
            }
        }

        private void Initialize() {
            Debug.Log("[AndroidWebView] Initialize ...");

            Debug.Log("[AndroidWebView] InitOVR... ");
            CM_WebView_Surface_Init();

            Debug.Log("[AndroidWebView] Set the WebViewBridge... ");
            // The using block releases only the UnityPlayer class reference. The activity and the
            // bridge taken inside it stay in fields.
            using (AndroidJavaClass  playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                _unityActivity = playerClass.GetStatic<AndroidJavaObject>("currentActivity");
                _webViewListener = new WebViewListener(_webViewControl, this);
                _nativeWebView = new AndroidJavaObject("com/jalsavex/vr/webview/WebViewBridge", new object[] { _unityActivity, _webViewListener });
		        if (_nativeWebView == null)
		        {
			        Debug.LogError("[AndroidWebView] WebView is null !");
			        return;
		        }
	        }

            Debug.Log("[AndroidWebView] Init done... ");

            // Sent as a render event, so the plugin's setup runs on the render thread.
            IssuePluginEvent(WebViewSurfaceEventType.Initialize);
        }

        /// <summary>
        /// Not available on this platform; callers get NotSupportedException, as with GetTexture
        /// and the one-argument SetTexture.
        /// </summary>
        public string ExecuteJS(string jsString) {
            throw new NotSupportedException();
        }

        static void IssuePluginEvent(WebViewSurfaceEventType eventType) {
            GL.IssuePluginEvent((int)eventType + eventBase);
        }

		public Vector2 GetContentOffset() {
			// The offset is read from x and y fields and the size through getWidth and getHeight.
			// Both run on the calling thread, not the UI thread.
			AndroidJavaObject contentOffset = _nativeWebView.Call<AndroidJavaObject> ("getContentOffset");
			_contentOffset.x = contentOffset.Get<int> ("x");
			_contentOffset.y = contentOffset.Get<int> ("y");
			return _contentOffset;
		}

		public Vector2 GetContentSize() {
			AndroidJavaObject contentSize = _nativeWebView.Call<AndroidJavaObject> ("getContentSize");
			_contentSize.x = contentSize.Call<int>("getWidth");
			_contentSize.y = contentSize.Call<int>("getHeight");
			return _contentSize;
		}

        public string GetCurrentUrl()
        {
            return _nativeWebView.Call<string>("getCurrentUrl");
        }

        /// <summary>
        /// Convert.ToInt32 rounds ties to even, so 2.5 becomes 2 and 3.5 becomes 4.
        /// </summary>
        public void SetContentOffset(Vector2 offset, bool animated) {
	        _unityActivity.Call("runOnUiThread", new AndroidJavaRunnable(() => {
		        _nativeWebView.Call("setContentOffset", Convert.ToInt32(offset.x), Convert.ToInt32(offset.y));
	        }));
        }

        public void TouchDown(Vector2 point) {
        }
        
        public void TouchUp(Vector2 point) {
	    }

	    public void Click (Vector2 point)
	    {
			_unityActivity.Call("runOnUiThread", new AndroidJavaRunnable (() => {
				_nativeWebView.Call("Click", point.x, point.y);
			}));
	    }

	    public void SendKeyCode (int keyCode)
	    {
			_unityActivity.Call("runOnUiThread", new AndroidJavaRunnable (() => {
				_nativeWebView.Call("sendKeyCode", keyCode);
			}));
	    }

	    /// <summary>
	    /// Only the first character is sent, and an empty string throws. The char is compared as a
	    /// KeyCode, so a carriage return (13) becomes Android key 66 and a backspace (8) becomes
	    /// 67. Any other character goes to sendChar.
	    /// </summary>
	    public void SendChar (string s)
	    {
			char c = s[0];

			switch((KeyCode)c)
			{
			case KeyCode.Return: //Enter
				SendKeyCode(66);
				break;

			case KeyCode.Backspace: //Delete
				SendKeyCode(67);
				break;

			case KeyCode.Delete: //Forward Delete
				SendKeyCode(112);
				break;

			default:
				_unityActivity.Call("runOnUiThread", new AndroidJavaRunnable (() => {
					_nativeWebView.Call("sendChar", c);
				}));
				break;
			}
	    }

	    /// <summary>
	    /// Hands the email and password unchanged to the bridge on the UI thread.
	    /// </summary>
	    public void SendUserFaceBookLogin (string email, string pass)
	    {
		    
			_unityActivity.Call("runOnUiThread", new AndroidJavaRunnable (() => {
			    _nativeWebView.Call("sendFacebookUserLogin", email, pass);
			}));
	    }

        public void SubmitFacebookLogin()
        {
            _unityActivity.Call("runOnUiThread", new AndroidJavaRunnable(() => {
                _nativeWebView.Call("submitFacebookLogin");
            }));
        }

        public void OpenWebView()
        {

        }

        public void CloseWebView()
        {

        }

        public void SetTitle(string title)
        {

        }

        public void GoBack ()
        {
			_unityActivity.Call("runOnUiThread", new AndroidJavaRunnable (() => {
				_nativeWebView.Call("goBack");
			}));
        }

        public IntPtr GetTexture()
        {
            throw new NotSupportedException();
        }

        public void SetTexture(IntPtr texturePtr)
        {
            throw new NotSupportedException();
        }

		/// <summary>
		/// Runs as a coroutine on the WebView component, so it stops if that component's GameObject
		/// is disabled or destroyed.
		/// </summary>
		public void SetTexture(IntPtr texturePtr, int width, int height) {

            _webViewControl.StartCoroutine(SetTextureAsync(texturePtr, width, height));
		}

	    /// <summary>
	    /// Returns at once if the bridge is missing. Otherwise it waits frame by frame for
	    /// onWebViewLoaded, waits one more frame, then builds the native surface on the texture.
	    /// </summary>
	    public IEnumerator SetTextureAsync(IntPtr texturePtr, int width, int height)
	    {
            if (_nativeWebView == null)
                yield break;

            while(!_isInitialized)
            {
                yield return null;
            }

            Debug.Log("WebView End Init event");
            
            yield return null;

        _nativePtr = texturePtr;
            Debug.Log("[AndroidWebView] Init Surface texture with id : " + texturePtr + " w: " + width + " h: " + height);
            _mediaSurface = CM_WebView_Surface(_nativePtr, width, height);
            Debug.Log("[AndroidWebView] Initialized Surface with id : " + CM_WebView_Surface_GetNativeTexture());

		_unityActivity.Call("runOnUiThread", new AndroidJavaRunnable(() => {
            _nativeWebView.Call("setLayoutSize", width, height);
		// setSurface is looked up by its JNI signature and called with the raw Surface handle as
		// its one object argument.
		IntPtr setSurfaceMethodID = AndroidJNI.GetMethodID(_nativeWebView.GetRawClass(), "setSurface", "(Landroid/view/Surface;)V");
		jvalue[] setSurfaceParameters = new jvalue[1];
		setSurfaceParameters[0] = new jvalue { l = _mediaSurface };
		AndroidJNI.CallVoidMethod(_nativeWebView.GetRawObject(), setSurfaceMethodID, setSurfaceParameters);
		}));

		IntPtr surfaceTexture = CM_WebView_Surface_GetSurfaceTexture();

		// Both runnables are posted from outside the UI thread, so they queue in order and the
		// surface is set before the surface texture.
		_unityActivity.Call("runOnUiThread", new AndroidJavaRunnable(() => {
		    IntPtr setSurfaceTextureMethodID = AndroidJNI.GetMethodID(_nativeWebView.GetRawClass(), "setSurfaceTexture", "(Landroid/graphics/SurfaceTexture;)V");
		    jvalue[] setSurfaceTextureParameters = new jvalue[1];
		    setSurfaceTextureParameters[0] = new jvalue { l = surfaceTexture };
		    AndroidJNI.CallVoidMethod(_nativeWebView.GetRawObject(), setSurfaceTextureMethodID, setSurfaceTextureParameters);
		}));

		Debug.Log ("End Init Surface");

            Debug.Log("[AndroidWebView] Set _isReady to TRUE");
        _isReady = true;
        }

        public string GetRawCookies()
        {
            return _nativeWebView.Call<string>("getRawCookies");
        }

        public void ClearCookies()
        {
            Debug.Log("[AndroidWebView] ClearCookies");
            _nativeWebView.Call("clearCookies");
        }

        public void LoadURL (string url)
        {
			// Does nothing when the bridge was not created. The load call goes straight to Java
			// without going through runOnUiThread.
			if (_nativeWebView == null)
				return;
		
		    _nativeWebView.Call("loadUrl", url);
        }

	    public void SetHeader(string header, string value)
	    {
		    // Header name and value become new Java strings through NewStringUTF and are passed to
		    // setHttpHeader on the UI thread.
		    _unityActivity.Call("runOnUiThread", new AndroidJavaRunnable(() => {
				IntPtr setHttpHeaderMethodID = AndroidJNI.GetMethodID(_nativeWebView.GetRawClass(), "setHttpHeader", "(Ljava/lang/String;Ljava/lang/String;)V");
				jvalue[] setHttpHeaderParameters = new jvalue[2];
				setHttpHeaderParameters[0] = new jvalue { l = AndroidJNI.NewStringUTF(header) };
				setHttpHeaderParameters[1] = new jvalue { l = AndroidJNI.NewStringUTF(value) };
				AndroidJNI.CallVoidMethod(_nativeWebView.GetRawObject(), setHttpHeaderMethodID, setHttpHeaderParameters);
			}));
	    }

        public IntPtr GetNativeTexturePtr()
        {
            // Returns zero when there is no bridge; otherwise it returns the plugin's native
            // texture.
            if (_nativeWebView == null)
                return IntPtr.Zero;
            
            return CM_WebView_Surface_GetNativeTexture();
        }

	    public void Render()
	    {
            // Queues one Update render event per call and does nothing when the bridge is missing.
            if (_nativeWebView == null)
                return;
            
            IssuePluginEvent(WebViewSurfaceEventType.Update);
	    }

    }
}
