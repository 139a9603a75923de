/*
 * Wraps a native macOS web-view plugin behind IWebView and forwards each call as a P/Invoke into
 * the plugin, which owns the page, its texture and its cookies. Vector2 arguments are split into
 * float pairs. Results come back through ref parameters or through StringBuilder buffers that the
 * caller allocates. Drawing happens when Render hands the plugin's render function to Unity's
 * render thread, so the texture passed to SetTexture has to be set before Render can draw into it.
 * No native event callback is registered here, so page and input events are not reported back to
 * managed code.
 */
using System;
using UnityEngine;
using System.Runtime.InteropServices;
using System.Text;

namespace BRITENEX.UI
{
    public class OSXWebView : IWebView
    {

        /// <summary>
        /// Starts true because there is no setup step to wait for, and IsReady returns it unchanged
        /// for the object's whole life.
        /// </summary>
        private bool _isReady = true;

        [DllImport("CNMRWebViewOSX")]
        private static extern IntPtr WebView_OnRender();

        [DllImport("CNMRWebViewOSX")]
        private static extern void WebView_GetNativeTexture(ref IntPtr texturePtr);

        [DllImport("CNMRWebViewOSX")]
        private static extern void WebView_SetNativeTexture(IntPtr texturePtr);

        [DllImport("CNMRWebViewOSX")]
        private static extern void WebView_SetNativeTextureWithDimensions(IntPtr texturePtr, int width, int height);

        /// <summary>
        /// LPStr strings are marshalled as null-terminated ANSI copies that last only for the
        /// duration of the call.
        /// </summary>
        [DllImport("CNMRWebViewOSX")]
        private static extern void WebView_SetHeader([MarshalAs(UnmanagedType.LPStr)]string header, [MarshalAs(UnmanagedType.LPStr)]string value);

        [DllImport("CNMRWebViewOSX")]
        private static extern void WebView_LoadURL([MarshalAs(UnmanagedType.LPStr)]string url);

        [DllImport("CNMRWebViewOSX")]
        private static extern void WebView_GetContentSize(ref float width, ref float height);

        [DllImport("CNMRWebViewOSX")]
        private static extern void WebView_GetContentOffset(ref float x, ref float y);

        [DllImport("CNMRWebViewOSX")]
        private static extern void WebView_SetContentOffset(float x, float y, bool animated);

        /// <summary>
        /// The StringBuilder is passed as a writable character buffer; the plugin fills it and the
        /// marshaller copies the text back after the call returns.
        /// </summary>
        [DllImport("CNMRWebViewOSX")]
        private static extern void WebView_ExecuteJS([MarshalAs(UnmanagedType.LPStr)]string jsString, StringBuilder returnString);

        [DllImport("CNMRWebViewOSX")]
        private static extern void WebView_GoBack();

        [DllImport("CNMRWebViewOSX")]
        private static extern void WebView_TouchDown(float x, float y);

        [DllImport("CNMRWebViewOSX")]
        private static extern void WebView_TouchUp(float x, float y);

        [DllImport("CNMRWebViewOSX")]
        private static extern void WebView_SendKeyCode(int keyCode); 

        [DllImport("CNMRWebViewOSX")]
        private static extern void WebView_SendChar([MarshalAs(UnmanagedType.LPStr)]string c);

        [DllImport("CNMRWebViewOSX")]
        private static extern void WebView_GetRawCookies(StringBuilder cookieBuffer);

        public bool IsReady()
        {
            return _isReady;
        }

        public string ExecuteJS(string jsString)
        {
            // The capacity of 2048 characters sets the size of the buffer the plugin writes the
            // script's result into.
            StringBuilder retString = new StringBuilder(2048);
            WebView_ExecuteJS(jsString, retString);
            return retString.ToString();
        }

        public Vector2 GetContentOffset()
        {
            Vector2 offset = Vector2.zero;
            // Passing the Vector2 fields by ref lets the plugin write x and y straight into the
            // struct; anything it leaves untouched stays at zero.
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
            // Starts at IntPtr.Zero, so the caller gets a null pointer if the plugin writes
            // nothing back.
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
            // it to run on Unity's render thread with event id 1, where the plugin can draw into
            // the native texture.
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
            WebView_SendKeyCode(keyCode);
        }

        public void SendChar(string c)
        {
            WebView_SendChar(c);
        }

        public string GetRawCookies()
        {
            // The cookie text is copied into this 4096-character buffer and returned as one raw
            // string.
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
    }
}
