/*
 * Shows a web page as a texture on a Unity UI Image and forwards pointer, keyboard and touchpad
 * input to an IWebView backend that Awake picks from Application.platform. Start assigns the
 * texture that Awake prepared to the Image's material, so it depends on Awake having run first.
 * Each frame, Update asks the backend to Render, and LateUpdate, except on desktop platforms,
 * follows any change in the backend's native texture pointer. The Trigger methods raise the public
 * events, and TriggerPageLoaded also rebuilds Cookies. On Windows, Show and Hide open and close
 * the backend's own view instead of toggling the canvas.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using BRITENEX;
using BRITENEX.App;
using BRITENEX.Controls;
using BRITENEX.App.UI;
using BRITENEX.Utils;

namespace BRITENEX.UI
{
    public class WebView : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ITouchPadHandler, IPointerClickHandler
    {
        private const float SCROLL_SENSITIVITY = 10f;
        private const string WEBVIEW_TITLE = "BRITENEX - Facebook connect";

        /// <summary>
        /// The texture the Image shows. On iOS it wraps the backend's own pointer; on Android and
        /// macOS it is created here and its pointer is passed to the backend. On Windows it is
        /// never created and stays null.
        /// </summary>
        private Texture2D _nativeTexture;
        private IntPtr _nativeTexPtr = IntPtr.Zero;
        /// <summary>
        /// Set at the end of Awake whichever branch ran, so IsReady also depends on whether a
        /// backend exists.
        /// </summary>
        private bool _isReady = false;
        /// <summary>
        /// Allows Escape to navigate back. Enter, down and up set it; only exit clears it.
        /// </summary>
        private bool _isHovering = false;
        /// <summary>
        /// Baseline for touchpad pan deltas. Begin and end of a pan reset it, and so does each
        /// touch pan step.
        /// </summary>
        private Vector3 _lastTouchPosition;

        public event Action PageLoading;
        public event Action PageLoaded;
        public event Action<string> PageError;
        public event Action ContentSizeChanged;
        public event Action ScrollChanged;
        public event Action TextInputFocus;
        public event Action TextInputBlur;

        /// <summary>
        /// Every entry is sent to the backend before each LoadURL, so entries added through Headers
        /// apply to every later load.
        /// </summary>
        private Dictionary<string, string> _headers = new Dictionary<string, string>();
        private Dictionary<string, string> _cookies = new Dictionary<string, string>();

        private Image _webViewImage;
        private Canvas _canvas;
        private RectTransform _rectTransform;
        /// <summary>
        /// Stays null when no platform branch matches, and on the Android VR platforms that only
        /// show the popup. Update, LateUpdate, LoadURL and IsReady check for null; the other
        /// members call it directly and need a backend.
        /// </summary>
        private IWebView _webViewImpl;

        public IWebView WebViewImpl
        {
            get{ return _webViewImpl; }
        }

        public bool IsReady
        {
            get
            {
                if (_webViewImpl == null)
                {
                    return false;
                }
                return _webViewImpl.IsReady() && _isReady;
            }
        }

        public Texture2D NativeTexture{get {return _nativeTexture;}}
        public Dictionary<string, string> Headers{get {return _headers;}}
        public Dictionary<string, string> Cookies {get {return _cookies;}}

        private void Awake ()
        {
            _webViewImage = GetComponent<Image> ();
            _canvas = GetComponentInParent<Canvas> ();

            // RGBA32 is the default. iOS switches to ARGB32 for its external texture, and Android
            // switches to RGB24.
            TextureFormat textureFormat = TextureFormat.RGBA32;

            _rectTransform = GetComponent<RectTransform>();
            Debug.Log ("[WebView] Webview size (" + _rectTransform.rect.width + ", " + _rectTransform.rect.height + ")");
            Debug.Log ("[WebView] Screen size (" + Screen.width + ", " + Screen.height + ")");

            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                textureFormat = TextureFormat.ARGB32;
            }
            if (Application.platform == RuntimePlatform.Android)
            {
                // These platforms create no backend and only ask the user to log in on the
                // computer, yet _isReady still becomes true.
                if (AppManager.VrPlatform == VRPlatform.PICO || AppManager.VrPlatform == VRPlatform.HTC_VIVE || AppManager.VrPlatform == VRPlatform.DAYDREAM)
                {
                    // For now, login from the computer in these platforms
                    PopupManager.Instance.ShowPopup(string.Empty, "Please remove your headset and login to Facebook from your computer screen.", null, "OK", null, string.Empty);
                }
                else if (AppManager.VrPlatform == VRPlatform.OCULUS_RIFT || AppManager.VrPlatform == VRPlatform.GEAR_VR)
                {
                    textureFormat = TextureFormat.RGB24;
                    // Sized to the full screen, which matches the scale that GetTouchPosition
                    // applies to touch points.
                    _nativeTexture = new Texture2D(Screen.width, Screen.height, textureFormat, false, true);
                    _nativeTexPtr = _nativeTexture.GetNativeTexturePtr();
                    // The backend is given this component and then the pointer and size of the
                    // texture created here.
                    _webViewImpl = new AndroidWebView(this);
                    _webViewImpl.SetTexture(_nativeTexPtr, _nativeTexture.width, _nativeTexture.height);
                    Debug.Log("[WebView] Native texture created with id : " + _nativeTexPtr);
                }
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                _webViewImpl = new iOSWebView();
                // Here the order is reversed. The backend gets a zero pointer and the screen size,
                // then supplies its own pointer, which CreateExternalTexture wraps.
                _webViewImpl.SetTexture(IntPtr.Zero, Screen.width, Screen.height);
                _nativeTexPtr = _webViewImpl.GetNativeTexturePtr();
                _nativeTexture = Texture2D.CreateExternalTexture(Screen.width, Screen.height, textureFormat, false, true, _nativeTexPtr);
                Debug.Log("[WebView] Native texture created with id : " + _nativeTexPtr);
            }
            else if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
            {
                // A fixed 1800×960 texture is used whatever the screen size.
                _nativeTexture = new Texture2D(1800, 960, textureFormat, false, true);
                _nativeTexPtr = _nativeTexture.GetNativeTexturePtr();
                _webViewImpl = new OSXWebView();
                _webViewImpl.SetTexture(_nativeTexPtr, _nativeTexture.width, _nativeTexture.height);
                Debug.Log("[WebView] Native texture created with id : " + _nativeTexPtr);
            }
            else if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
            {
                _webViewImpl = new WindowsWebView(this);
                _webViewImpl.SetTitle(WEBVIEW_TITLE);
                // No texture is made; the size is capped at 1280×1024. For example, a 1920×1080
                // screen gives 1280×1024, and a 1024×768 screen stays 1024×768.
                int width = Math.Min(1280, Screen.width);
                int height = Math.Min(1024, Screen.height);
                _webViewImpl.SetTexture(IntPtr.Zero, width, height);
                PopupManager.Instance.ShowPopup(string.Empty, "Please remove your headset and login to Facebook from your computer screen.", null, "OK", null, string.Empty);
            }

            _isReady = true;

        }

        private void Start()
        {
            // On Windows _nativeTexture is null, so the material's mainTexture is set to null.
            _webViewImage.material.mainTexture = _nativeTexture;
        }

        public void Update ()
        {
            if (_webViewImpl == null)
            {
                return;
            }
            _webViewImpl.Render();
            // Escape navigates back only while the pointer is over this view, as tracked by
            // _isHovering.
            if (Input.GetKeyDown(KeyCode.Escape) && _isHovering)
            {
                _webViewImpl.GoBack();
            }
        }

        public void LateUpdate()
        {
            // Skipped on macOS and Windows, whose pointers are fixed after Awake. Elsewhere the
            // backend may hand over a new native texture at any time.
            if (_webViewImpl != null && Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.OSXPlayer && Application.platform != RuntimePlatform.WindowsPlayer && Application.platform != RuntimePlatform.WindowsEditor)
            {
                IntPtr nativeTexPtr = _webViewImpl.GetNativeTexturePtr();
                // A zero pointer means nothing new is available yet, so the current texture is
                // kept.
                if (nativeTexPtr == IntPtr.Zero)
                {
                    return;
                }
                if (nativeTexPtr != _nativeTexPtr)
                {
                    _nativeTexPtr = nativeTexPtr;
                    // Points the existing Texture2D at the new native object, so the Image's
                    // material keeps the same texture reference.
                    _nativeTexture.UpdateExternalTexture(nativeTexPtr);
                }
            }   
        }

        public void Show()
        {
            // Each Show on Windows resends the title, opens the view and resends the capped size,
            // as Awake does.
            if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
            {
                _webViewImpl.SetTitle(WEBVIEW_TITLE);
                _webViewImpl.OpenWebView();
                int width = Math.Min(1280, Screen.width);
                int height = Math.Min(1024, Screen.height);
                _webViewImpl.SetTexture(IntPtr.Zero, width, height);
            }
            else
            {
                // Enables the nearest Canvas at or above this object, which also shows everything
                // else under that canvas.
                _canvas.enabled = true;
            }
        }

        public void Hide()
        {
            if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
            {
                _webViewImpl.CloseWebView();
            }
            else
            {
                _canvas.enabled = false;
            }
        }

        public void LoadURL(string url)
        {
            if (_webViewImpl == null)
            {
                return;
            }
            // Headers go out one by one in dictionary order, before the URL is loaded.
            foreach (string key in _headers.Keys)
            {
                _webViewImpl.SetHeader(key, _headers[key]);
            }
            _webViewImpl.LoadURL(url);
        }

        /// <summary>
        /// These pass-throughs, down to SetContentOffset, call the backend with no null check, so
        /// they must not be used when Awake created none.
        /// </summary>
        public string ExecuteJS(string jsString)
        {
            return _webViewImpl.ExecuteJS(jsString);
        }

        public void SetTexture(IntPtr texturePtr)
        {
            _webViewImpl.SetTexture(texturePtr);
        }

        public void SetTexture(IntPtr texturePtr, int width, int height)
        {
            _webViewImpl.SetTexture(texturePtr, width, height);
        }

        public Vector2 GetContentSize()
        {
            return _webViewImpl.GetContentSize();
        }

        public string GetCurrentUrl()
        {
            return _webViewImpl.GetCurrentUrl();
        }

        public void ClearCookies()
        {
            _webViewImpl.ClearCookies();
        }

        public Vector2 GetContentOffset()
        {
            return _webViewImpl.GetContentOffset();
        }

        public void SetContentOffset(Vector2 offset, bool animated)
        {
            _webViewImpl.SetContentOffset(offset, animated);
        }

        /// <summary>
        /// Converts the event's screen point into rect-local coordinates through Camera.main, then
        /// scales them to screen size. For example, with a 900-wide rect on an 1800-wide screen, a
        /// local x of 100 becomes 200. Local points are measured from the pivot, and Abs turns the
        /// y value into a positive distance.
        /// </summary>
        private Vector2 GetTouchPosition(PointerEventData eventData)
        {
            RectTransform rt = GetComponent<RectTransform> ();
            Vector2 touchPoint;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, eventData.position, Camera.main, out touchPoint);
            touchPoint.x = touchPoint.x * (Screen.width/rt.rect.width);
            touchPoint.y = touchPoint.y * (Screen.height / rt.rect.height);
            touchPoint.y = Mathf.Abs(touchPoint.y);
            return touchPoint;
        }

        public void OnPointerEnter (PointerEventData eventData)
        {
            _isHovering = true;
        }

        public void OnPointerExit (PointerEventData eventData)
        {
            _isHovering = false;
        }

        public void OnPointerDown (PointerEventData eventData)
        {
            // Down and up also set hovering, so devices that never raise an enter event can still
            // use Escape to go back.
            _isHovering = true;
            _webViewImpl.TouchDown(GetTouchPosition(eventData));
        }

        public void OnPointerUp (PointerEventData eventData)
        {
            _isHovering = true;
            _webViewImpl.TouchUp(GetTouchPosition(eventData));
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Unity raises the click after the pointer up, so the backend receives down, up and
            // then click for a single tap.
            _webViewImpl.Click(GetTouchPosition(eventData));
        }

        public void SendChar(string s)
        {
            _webViewImpl.SendChar(s);
        }

        public void SendKeyCode(int code)
        {
            _webViewImpl.SendKeyCode(code);
        }

        /// <summary>
        /// The Trigger methods raise their events only when there are subscribers, so calling them
        /// with none attached is harmless.
        /// </summary>
        public void TriggerPageLoading()
        {
            if (PageLoading != null) PageLoading();
        }

        /// <summary>
        /// Cookies is rebuilt from the engine's raw string before PageLoaded fires, so handlers see
        /// this page's cookies. "a=1;b" gives a→1 and b→empty, and only the text between the first
        /// and second '=' becomes the value. A repeated name keeps its last value.
        /// </summary>
        public void TriggerPageLoaded()
        {
            _cookies.Clear ();
            string rawCookies = _webViewImpl.GetRawCookies ();
            // Splitting on ';' keeps any space after it, so "a=1; b=2" stores the key " b". An
            // empty raw string yields one empty item, which stores the key "" with an empty value.
            string[] rawItemCookies = rawCookies.Split (';');
            foreach (string rawItemCookie in rawItemCookies)
            {
                string[] cookie = rawItemCookie.Split ('=');
                if (cookie.Length > 1)
                {
                    _cookies [cookie [0]] = cookie [1];
                }
                else
                {
                    _cookies [rawItemCookie] = string.Empty;
                }
            }
            if (PageLoaded != null) PageLoaded ();
        }

        public void TriggerTextInputFocus ()
        {
            if (TextInputFocus != null) TextInputFocus ();
        }

        public void TriggerTextInputBlur ()
        {
            if (TextInputBlur != null) TextInputBlur ();
        }

        public void TriggerContentSizeChanged()
        {
            if (ContentSizeChanged != null) ContentSizeChanged ();
        }

        public void TriggerScrollChanged()
        {
            if (ScrollChanged != null) ScrollChanged ();
        }

        public void TriggerPageError(string message)
        {
            if (PageError != null) PageError (message);
        }

        public void OnBeginTouchPad(TouchPadArgs args)
        {
            // Starts the pan from where the touch began, so the first pan step does not jump.
            _lastTouchPosition = args.currentPosition;
        }

        public void OnPanTouchPad(TouchPadArgs args)
        {
            // Only vertical movement scrolls, at half the touchpad delta measured from the
            // position saved at touch start, at the last touch pan or at pan end. For example, a
            // 20-unit move adds 10 to offset y.
            Vector3 movement = args.currentPosition - _lastTouchPosition;
            Vector2 currentOffset = _webViewImpl.GetContentOffset();
            currentOffset.y += movement.y * 0.5f;
            _webViewImpl.SetContentOffset(currentOffset, false);
            // A touch pan carries the finger's position, so the next one is measured from here. A
            // stick pan carries the stick's tilt, which scrolls again on every event.
            if (args.gestureType == TouchPadGestureType.PAN)
                _lastTouchPosition = args.currentPosition;
            TriggerScrollChanged();
        }

        public void OnEndPanTouchPad(TouchPadArgs args)
        {
            // Resets the baseline so a stick pan's last position does not carry over into the next
            // gesture.
            _lastTouchPosition = args.currentPosition;
        }

        /// <summary>
        /// Touch end, tap and long tap take no action in this view.
        /// </summary>
        public void OnEndTouchPad(TouchPadArgs args)
        {
        }

        public void OnTapTouch(TouchPadArgs args)
        {
        }

        public void OnLongTapTouchPad(TouchPadArgs args)
        {
        }
    }

}
