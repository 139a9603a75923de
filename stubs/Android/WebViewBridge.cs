// Stand-in for the phone's browser, the Java class com/jalsavex/vr/webview/WebViewBridge that AndroidWebView creates through the Java
// bridge: it loads pages through the WebView stand-in (stubs/native: GET through the loopback servers, redirects followed) and tells its
// listener what the phone's browser would. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;

namespace com.jalsavex.vr.webview
{
    public class WebViewBridge
    {
        // The WebView stand-in's events.
        enum Native { PageLoading, PageLoaded, PageError }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void NativeCallback(int evt, int code, string msg);

        [DllImport("WebView")] static extern void WebView_SetCallback(IntPtr fp);
        [DllImport("WebView")] static extern int WebView_LoadURL([MarshalAs(UnmanagedType.LPWStr)] string url);
        [DllImport("WebView")] static extern int WebView_GetCurrentURL(StringBuilder buffer, int bufferSize);
        [DllImport("WebView")] static extern int WebView_GetRawCookies(StringBuilder buffer, int bufferSize);

        readonly AndroidJavaProxy _listener;

        // The phone's web view is made at once and said to be loaded.
        public WebViewBridge(object activity, AndroidJavaProxy listener)
        {
            _listener = listener;
            _listener.Call("onWebViewLoaded");
        }

        // The page's events reach the listener once the load has returned.
        public void loadUrl(string url)
        {
            var events = new List<(Native Event, string Message)>();
            NativeCallback callback = (evt, code, msg) => events.Add(((Native)evt, msg));
            WebView_SetCallback(Marshal.GetFunctionPointerForDelegate(callback));
            WebView_LoadURL(url);
            WebView_SetCallback(IntPtr.Zero);
            GC.KeepAlive(callback);
            foreach (var e in events)
            {
                if (e.Event == Native.PageLoading) _listener.Call("onPageLoading");
                else if (e.Event == Native.PageLoaded) _listener.Call("onPageLoaded");
                else _listener.Call("onPageError", e.Message);
            }
        }

        public string getCurrentUrl() => Read(WebView_GetCurrentURL);
        public string getRawCookies() => Read(WebView_GetRawCookies);

        static string Read(Func<StringBuilder, int, int> read)
        {
            var text = new StringBuilder(8192);
            return read(text, text.Capacity) == 0 ? text.ToString() : "";
        }
    }
}
