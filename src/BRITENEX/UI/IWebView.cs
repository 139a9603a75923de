/*
 * Declares the calls a browser backend takes: loading URLs with extra headers, running JavaScript,
 * scrolling and sizing content, and reading the URL and cookies. It also covers forwarding
 * touches, clicks, keys and characters, going back, opening and closing, and exchanging native
 * texture pointers.
 */
using System;
using UnityEngine;

namespace BRITENEX.UI
{
    /// <summary>
    /// A platform's native browser engine, driven by WebView.
    /// </summary>
    public interface IWebView
    {
        bool IsReady();

        /// <summary>
        /// Hands the script's result back to the caller as a string.
        /// </summary>
        string ExecuteJS(string jsString);

        Vector2 GetContentOffset();

        void SetContentOffset(Vector2 offset, bool animated);

        Vector2 GetContentSize();

        string GetCurrentUrl();

        string GetRawCookies();

        void ClearCookies();

        IntPtr GetNativeTexturePtr();

        void SetTexture(IntPtr texturePtr);

        void SetTexture(IntPtr texturePtr, int width, int height);

        void LoadURL(string url);

        void SetHeader(string header, string value);

        void Render();

        void TouchDown(Vector2 point);

        void TouchUp(Vector2 point);

        void Click(Vector2 point);

        void SendKeyCode(int keyCode);

        void SendChar(string c);

        void GoBack();

        void OpenWebView();

        void CloseWebView();

        void SetTitle(string title);
    }
}
