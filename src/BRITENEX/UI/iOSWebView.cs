/*
 * Connects to a web-view plugin linked into the iOS app binary and exposes it through IWebView.
 * Calls are forwarded one to one: Vector2 values are split into float pairs, and text results are
 * read through StringBuilder buffers the caller allocates. The constructor registers a static
 * method that ahead-of-time compilation can call back into as the plugin's event callback. That
 * method only writes each event to the Unity log and passes nothing on to other objects. Render
 * queues the plugin's render function on Unity's render thread, the same way the other platform
 * wrappers do.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using System.Text;
using AOT;
using System;

namespace BRITENEX.UI
{
    public class iOSWebView : IWebView
    {
        /// <summary>
        /// Stays false until the constructor has registered the native callback.
        /// </summary>
        private bool _isReady = false;
        
        /// <summary>
        /// Only the function pointer is kept here; the plugin calls back through it.
        /// </summary>
        IntPtr _functPtrNativeCallbackDelegate;
        
        /// <summary>
        /// "__Internal" makes the runtime resolve these symbols in the app's own binary, because
        /// iOS plugins are statically linked rather than loaded as separate libraries.
        /// </summary>
        [DllImport("__Internal")]
        private static extern IntPtr WebView_OnRender();
        
        [DllImport("__Internal")]
        private static extern void WebView_GetNativeTexture(ref IntPtr texturePtr);

        [DllImport("__Internal")]
        private static extern void WebView_SetNativeTexture(IntPtr texturePtr);

        [DllImport("__Internal")]
        private static extern void WebView_SetNativeTextureWithDimensions(IntPtr texturePtr, int width, int height);

        [DllImport("__Internal")]
        private static extern void WebView_SetHeader([MarshalAs(UnmanagedType.LPStr)]string header, [MarshalAs(UnmanagedType.LPStr)]string value);

        [DllImport("__Internal")]
        private static extern void WebView_LoadURL([MarshalAs(UnmanagedType.LPStr)]string url);
        
        [DllImport("__Internal")]
        private static extern void WebView_GetContentSize(ref float width, ref float height);

        [DllImport("__Internal")]
        private static extern void WebView_GetContentOffset(ref float x, ref float y);

        [DllImport("__Internal")]
        private static extern void WebView_SetContentOffset(float x, float y, bool animated);
        
        [DllImport("__Internal")]
        private static extern void WebView_ExecuteJS([MarshalAs(UnmanagedType.LPStr)]string jsString, StringBuilder returnString);

        [DllImport("__Internal")]
        private static extern void WebView_GoBack();

        [DllImport("__Internal")]
        private static extern void WebView_TouchDown(float x, float y);

        [DllImport("__Internal")]
        private static extern void WebView_TouchUp(float x, float y);

        [DllImport("__Internal")]
        private static extern void WebView_SendKeyCode(int keyCode); 

        [DllImport("__Internal")]
        private static extern void WebView_SendChar([MarshalAs(UnmanagedType.LPStr)]string c); 

        [DllImport("__Internal")]
        private static extern void WebView_GetRawCookies(StringBuilder cookieBuffer);

        [DllImport("__Internal")]
        private static extern void WebView_SetNativeCallback(IntPtr callbackPtr);

        /// <summary>
        /// The plugin calls this signature with an event code, two integer parameters and a
        /// message, and CallbackNative has to match it.
        /// </summary>
        public delegate void NativeCallbackDelegate(int evt, int param1, int param2, string msg);
        
        /// <summary>
        /// The values follow declaration order, from PAGE_LOADING 0 to INPUT_BLUR 4, and must match
        /// the codes the plugin sends.
        /// </summary>
        enum WebViewEvents
        {
            PAGE_LOADING,
            PAGE_LOADED,
            PAGE_ERROR,
            INPUT_FOCUS,
            INPUT_BLUR,
        }

        public iOSWebView()
        {
            // The delegate wraps the static CallbackNative, so the plugin can call back without an
            // instance.
            NativeCallbackDelegate callback = new NativeCallbackDelegate(CallbackNative);
            _functPtrNativeCallbackDelegate = Marshal.GetFunctionPointerForDelegate(callback);

            // The callback is registered before _isReady is set, so IsReady turns true only after
            // the plugin has a callback.
            WebView_SetNativeCallback(_functPtrNativeCallbackDelegate);

            _isReady = true;
        }

        public bool IsReady()
        {
            return _isReady;
        }

        public string ExecuteJS(string jsString)
        {
            // The capacity of 2048 characters sets the size of the buffer the script's result is
            // written into.
            StringBuilder retString = new StringBuilder(2048);
            WebView_ExecuteJS(jsString, retString);
            return retString.ToString();
        }

        public Vector2 GetContentOffset()
        {
            Vector2 offset = Vector2.zero;
            // The fields are written by ref; any the plugin leaves untouched stay at zero.
            WebView_GetContentOffset(ref offset.x, ref offset.y);
            return offset;
        }

        public void SetContentOffset(Vector2 offset, bool animated)
        {
            WebView_SetContentOffset(offset.x, offset.y, animated);
        }

        public Vector2 GetContentSize()
        {
            Vector2 size = Vector2.zero;
            WebView_GetContentSize(ref size.x, ref size.y);

            return size;
            
        }

        public string GetCurrentUrl()
        {
            return string.Empty;
        }

        public IntPtr GetTexture()
        {
            return GetNativeTexturePtr();
        }

        public IntPtr GetNativeTexturePtr()
        {
            IntPtr texturePtr = IntPtr.Zero;
            WebView_GetNativeTexture(ref texturePtr);
            return texturePtr;
        }

        public void SetTexture(IntPtr texturePtr)
        {
            WebView_SetNativeTexture(texturePtr);
        }

        public void SetTexture(IntPtr texturePtr, int width, int height)
        {
            WebView_SetNativeTextureWithDimensions(texturePtr, width, height);
        }

        public void LoadURL(string url)
        {
            WebView_LoadURL(url);
        }

        public void SetHeader(string header, string value)
        {
            WebView_SetHeader(header, value);
        }

        public void Render()
        {
            // WebView_OnRender returns a native function pointer, and GL.IssuePluginEvent queues
            // it on Unity's render thread with event id 1.
            GL.IssuePluginEvent(WebView_OnRender(), 1);
        }

        public void TouchDown(Vector2 point)
        {
            WebView_TouchDown(point.x, point.y);
        }

        public void TouchUp(Vector2 point)
        {
            WebView_TouchUp(point.x, point.y);
        }

        public void Click(Vector2 point)
        {

        }

        public void SendKeyCode(int keyCode)
        {
            // The key code goes to the plugin as an int; it is not turned into a character the way
            // the Windows wrapper does.
            WebView_SendKeyCode( keyCode);
        }

        public void SendChar(string c)
        {
            WebView_SendChar(c);
        }

        public string GetRawCookies()
        {
            // The raw cookie text is copied into this 4096-character buffer.
            StringBuilder cookieBuffer = new StringBuilder(4096);
            WebView_GetRawCookies(cookieBuffer);
            return cookieBuffer.ToString();
        }

        public void ClearCookies()
        {
            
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

        public void GoBack()
        {
            WebView_GoBack();
        }

        /// <summary>
        /// MonoPInvokeCallback marks the method so that ahead-of-time compilation emits an entry
        /// point native code can call. Under AOT the callback has to be static, so it reads no
        /// instance state.
        /// </summary>
        [MonoPInvokeCallback(typeof(NativeCallbackDelegate))]
        public static void CallbackNative(int evt, int param1, int param2, string msg)
        {
            // A code outside 0–4 still casts without error but matches no case, so nothing is
            // logged for it.
            WebViewEvents evtType = (WebViewEvents)evt;

            switch (evtType)
            {
                case WebViewEvents.PAGE_LOADING: 
                    Debug.Log("[iOSWebView] PAGE_LOADING");
                    break;
                case WebViewEvents.PAGE_LOADED:
                    Debug.Log("[iOSWebView] PAGE_LOADED");
                    break;
                case WebViewEvents.PAGE_ERROR: 
                    // PAGE_ERROR is the only event whose log line includes msg.
                    Debug.Log("[iOSWebView] PAGE_ERROR = " + msg);
                    break;
                case WebViewEvents.INPUT_FOCUS: 
                    Debug.Log("[iOSWebView] INPUT_FOCUS");
                    break;
                case WebViewEvents.INPUT_BLUR: 
                    Debug.Log("[iOSWebView] INPUT_BLUR");
                    break;
            }
        }
        
    }
}
