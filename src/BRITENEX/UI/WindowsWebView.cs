/*
 * Drives a native Windows web-view plugin behind IWebView and turns its notifications into calls
 * on the owning WebView. The constructor registers a managed callback with the plugin, and each
 * notification is added to a static, lock-guarded queue. Each Render call first takes at most one
 * event off that queue and dispatches it to WebView, then issues the plugin's render event. A
 * ClosedWindow event schedules a state pop on the main-thread dispatcher and discards the rest of
 * the queue; CloseWebView also empties the queue. Coordinates and sizes cross the boundary as
 * unsigned integers, so the casts truncate float values.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System;
using BRITENEX.Utils;
using BRITENEX.StateManager;
using BRITENEX.App.States;

namespace BRITENEX.UI
{
    public class WindowsWebView : IWebView
    {

        /// <summary>
        /// Receives the Trigger calls made from ProcessEvents.
        /// </summary>
        private WebView _webView;
        private bool _isReady = false;

        /// <summary>
        /// Keeps the callback delegate reachable, so the garbage collector cannot reclaim it while
        /// the plugin holds its function pointer.
        /// </summary>
        private GCHandle _handleNativeCallback;
        private IntPtr _ptrCallbackDelegate;

        /// <summary>
        /// The Cdecl convention has to match the way the plugin invokes the pointer; evt arrives as
        /// a plain int and is cast to WebViewEventType.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void NativeCallbackDelegate(int evt, int errorCode, string errorMsg);

        /// <summary>
        /// The numeric values follow declaration order, from PageLoading 0 through ClosedWindow 7,
        /// and must match the event codes the plugin sends.
        /// </summary>
        internal enum WebViewEventType
        {
            PageLoading,
            PageLoaded,
            PageError,
            ContentSizeChanged,
            ScrollChanged,
            TextInputFocus,
            TextInputBlur,
            ClosedWindow,
        }

        internal class WebViewEvent
        {
            public WebViewEventType Type;
            public int ErrorCode;
            public string ErrorMessage;
        }

        /// <summary>
        /// The queue is static, so every WindowsWebView instance shares it; all reads, writes and
        /// clears go through lock(_events).
        /// </summary>
        private static Queue<WebViewEvent> _events = new Queue<WebViewEvent>();

        [DllImport("WebView")]
        private static extern IntPtr WebView_Render();

        [DllImport("WebView")]
        private static extern void WebView_GetNativeTexture(ref IntPtr texturePtr);

        [DllImport("WebView")]
        private static extern void WebView_SetNativeTexture(IntPtr texturePtr, uint width, uint height);

        [DllImport("WebView")]
        private static extern int WebView_GoBack();

        /// <summary>
        /// Returns 0 on success; the callers treat any other value as failure and return an empty
        /// string.
        /// </summary>
        [DllImport("WebView", CallingConvention = CallingConvention.Cdecl)]
        private static extern int WebView_GetRawCookies(StringBuilder buffer, int bufferSize);

        [DllImport("WebView")]
        private static extern int WebView_LoadURL([MarshalAs(UnmanagedType.LPWStr)] string url);

        [DllImport("WebView", CallingConvention = CallingConvention.Cdecl)]
        private static extern int WebView_GetCurrentURL(StringBuilder buffer, int bufferSize);

        [DllImport("WebView")]
        private static extern void WebView_GetContentSize(ref uint width, ref uint height);
        
        [DllImport("WebView")]
        private static extern void WebView_GetContentOffset(ref uint x, ref uint y);

        [DllImport("WebView")]
        private static extern void WebView_SetContentOffset(uint x, uint y, bool animated);

        [DllImport("WebView")]
        public static extern void WebView_SetCallback(IntPtr fp);
        
        [DllImport("WebView")]
        private static extern void WebView_TouchDown(uint x, uint y);

        [DllImport("WebView")]
        private static extern void WebView_TouchUp(uint x, uint y);

        [DllImport("WebView")]
        private static extern void WebView_SendChar([MarshalAs(UnmanagedType.LPWStr)] string c);

        [DllImport("WebView")]
        private static extern void WebView_Clear();

        [DllImport("WebView")]
        private static extern void WebView_Open();

        [DllImport("WebView")]
        private static extern void WebView_Close();

        [DllImport("WebView")]
        private static extern void WebView_SetTitle([MarshalAs(UnmanagedType.LPWStr)] string title);
        
        public WindowsWebView(WebView webView)
        {
            _webView = webView;
            var callback = new NativeCallbackDelegate(OnNativeCallback);
            // The handle is taken before the function pointer is handed to the plugin, so the
            // delegate is already held when callbacks can start.
            _handleNativeCallback = GCHandle.Alloc(callback, GCHandleType.Normal);

            _ptrCallbackDelegate = Marshal.GetFunctionPointerForDelegate(callback);
            
            // From here on the plugin may invoke OnNativeCallback, which only touches the static
            // queue that already exists.
            WebView_SetCallback( _ptrCallbackDelegate); 
            
            _isReady = true;
        }
        
        public bool IsReady()
        {
            return _isReady;
        }

        public void OnNativeCallback(int eventType, int errorCode, string errorMsg)
        {
            // This lock is the same one ProcessEvents and CloseWebView take, so an enqueue cannot
            // interleave with a dequeue or a clear. An event code outside 0–7 still casts and is
            // queued, but no case in ProcessEvents handles it.
            lock (_events)
            {
                WebViewEvent evt = new WebViewEvent
                {
                    Type = (WebViewEventType)eventType,
                    ErrorCode = errorCode,
                    ErrorMessage = errorMsg
                };
                _events.Enqueue(evt);
            }
        }

        public string ExecuteJS(string jsString)
        {
            return string.Empty;
        }

        public Vector2 GetContentOffset()
        {
            uint x = 0, y = 0;
            WebView_GetContentOffset(ref x, ref y);
            return new Vector2(x, y);
        }
        
        public void SetContentOffset(Vector2 offset, bool animated)
        {
            // The casts drop fractions, so an offset of (10.9, 250.4) is sent as (10, 250).
            WebView_SetContentOffset((uint)offset.x, (uint)offset.y, animated);
        }

        public Vector2 GetContentSize()
        {
            uint width = 0, height = 0;
            WebView_GetContentSize(ref width, ref height);
            return new Vector2(width, height);
        }

        public string GetCurrentUrl()
        {
            StringBuilder strBuffer = new StringBuilder(4096);
            // The builder's capacity, 4096, is passed as the buffer size. A nonzero return gives
            // an empty string, so whatever is in the buffer is ignored.
            if (WebView_GetCurrentURL(strBuffer, strBuffer.Capacity) != 0)
            {
                return string.Empty;
            }
            return strBuffer.ToString();
        }

        public string GetRawCookies()
        {
            StringBuilder strBuffer = new StringBuilder(4096);
            if (WebView_GetRawCookies(strBuffer, strBuffer.Capacity) != 0)
            {
                return string.Empty;
            }
            return strBuffer.ToString();
        }

        public IntPtr GetTexture()
        {
            return GetNativeTexturePtr();
        }

        public void SetTexture(IntPtr texturePtr, int width, int height)
        {
            WebView_SetNativeTexture(texturePtr, (uint)width, (uint)height);
        }

        public void SetTexture(IntPtr texturePtr)
        {
            // Without explicit dimensions the texture is registered at the current screen size,
            // for example 1920 by 1080 in a full-HD window.
            WebView_SetNativeTexture(texturePtr, (uint)Screen.width, (uint)Screen.height);
        }

        public void LoadURL(string url)
        {
            WebView_LoadURL(url);
        }

        public void SetHeader(string header, string value)
        {
            
        }
        
        /// <summary>
        /// Handles at most one event per call, so events that queue up together are spread over
        /// successive calls: three waiting notifications take three Render calls. Only the dequeue
        /// is inside the lock; the Trigger call runs after the lock is released, so the plugin can
        /// keep enqueueing while a handler runs.
        /// </summary>
        private void ProcessEvents()
        {
            WebViewEvent evt;
            lock (_events)
            {
                if (_events.Count == 0)
                {
                    return;
                }
                evt = _events.Dequeue();
            }
            switch (evt.Type)
            {
                case WebViewEventType.PageLoading:
                    _webView.TriggerPageLoading();
                    break;
                case WebViewEventType.PageLoaded:
                    _webView.TriggerPageLoaded();
                    break;
                case WebViewEventType.PageError:
                    _webView.TriggerPageError(evt.ErrorMessage);
                    break;
                case WebViewEventType.ContentSizeChanged:
                    _webView.TriggerContentSizeChanged();
                    break;
                case WebViewEventType.ScrollChanged:
                    _webView.TriggerScrollChanged();
                    break;
                case WebViewEventType.TextInputFocus:
                    _webView.TriggerTextInputFocus();
                    break;
                case WebViewEventType.TextInputBlur:
                    _webView.TriggerTextInputBlur();
                    break;
                case WebViewEventType.ClosedWindow:
                    // The state pop is sent to the MainThread queue. It only happens if the browser state
                    // is still on top, so a close that arrives after the user has already left
                    // does nothing.
                    ThreadActionDispatcher.Instance.EnqueueAction(ThreadActionDispatcher.QueueType.MainThread, () =>
                    {
                        if(StateManager.StateManager.Instance.CurrentState is WebViewState)
                        {
                            StateManager.StateManager.Instance.PopState();
                        }
                    });
                    // Any events queued behind the close are discarded and never reach WebView.
                    lock (_events)
                    {
                        _events.Clear();
                    }
                    break;
            }
        }
        
        public void Render()
        {
            // ProcessEvents is private and is called only from here, so queued events reach
            // WebView only while Render is being called.
            ProcessEvents();
            // WebView_Render returns a native function pointer, and GL.IssuePluginEvent queues it
            // for Unity's render thread with event id 1.
            GL.IssuePluginEvent(WebView_Render(), 1);
        }

        public IntPtr GetNativeTexturePtr()
        {
            IntPtr texturePtr = IntPtr.Zero;
            WebView_GetNativeTexture(ref texturePtr);
            return texturePtr;
        }

        public void TouchDown(Vector2 point)
        {
            // Touch points are truncated the same way as offsets, so (100.6, 42.2) becomes (100,
            // 42).
            WebView_TouchDown((uint)point.x, (uint)point.y);
        }

        public void TouchUp(Vector2 point)
        {
            WebView_TouchUp((uint)point.x, (uint)point.y);
        }

        public void Click(Vector2 point)
        {

        }

        public void SendKeyCode(int keyCode)
        {
            // The key code becomes a one-character string through a cast to char, so 65 sends "A";
            // only the low 16 bits of keyCode survive the cast.
            WebView_SendChar(new System.String((char)keyCode, 1));
        }

        public void SendChar(string c)
        {
            WebView_SendChar(c);
        }

        public void ClearCookies()
        {
            WebView_Clear();
        }

        public void GoBack()
        {
            WebView_GoBack();
        }

        public void OpenWebView()
        {
            WebView_Open();
        }

        public void CloseWebView()
        {
            WebView_Close();
            // Clearing after the close drops any notifications still waiting, so a later Render
            // dispatches none of them.
            lock (_events)
            {
                _events.Clear();
            }
        }

        public void SetTitle(string title)
        {
            WebView_SetTitle(title);
        }
    }
}
