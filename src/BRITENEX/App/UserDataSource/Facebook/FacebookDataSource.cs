/*
 * Signs a user in with Facebook through an in-app web view. Authenticate loads the Webview scene,
 * pushes its state and opens the login dialog. OnWebPageLoaded watches for the redirect page,
 * reads the token from the URL fragment and exchanges it at LONG_TOKEN_URL for the token it stores
 * in PlayerPrefs. OnLoggedIn, or Refresh working from a stored token, then chains Graph API calls
 * for the profile, the picture and the friends, each OR-ing one bit into _loadState. Both
 * coroutines poll _loadState every frame until all bits are set or it becomes Error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using BRITENEX.App.HTTP;
using BRITENEX.App.ImageManagement;
using BRITENEX.App.Model;
using BRITENEX.App.States;
using BRITENEX.App.UI;
using BRITENEX.DataModel;
using BRITENEX.StateManager;
using BRITENEX.Utils;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.XR;
using Object = UnityEngine.Object;

namespace BRITENEX.App.UserDataSource.Facebook
{
    public sealed class FacebookDataSource : IUserDataSource
    {
        /// <summary>
        /// The success bits are combined with |=, and ProfileFullyLoaded is 7, all three bits set.
        /// Error is -1, which has every bit set, so a later |= leaves it at -1 and a late success
        /// cannot hide the error.
        /// </summary>
        [Flags]
        public enum FacebookState
        {
            NothingLoaded = 0,
            ProfileLoaded = 1,
            PictureLoaded = 2,
            FriendsLoaded = 4,
            ProfileFullyLoaded = ProfileLoaded | PictureLoaded | FriendsLoaded,
            Error = -1
        }

        internal static class Misc
        {
            internal const string ESC_QUOTE = "\"";
            internal const string ESC_BACKSLASH = "\\";
            internal const string SLASH = "/";
            internal const string EMPTY = "";
            internal const string QUERY = "?";
            internal const string AMPERSAND = "&";
        }

        private const string APP_ID = "YOUR_FACEBOOK_APP_ID";
        private const string PERMISSIONS = "public_profile,email,user_friends";

        private const string HOST_DESKTOP = "www.facebook.com";
        private const string HOST_MOBILE = "m.facebook.com";
        private const string HOST_GRAPH_API = "https://graph.facebook.com";

        private const string OPENGRAPH_VERSION = "2.10";
        private const string REDIRECT_URI = "/connect/login_success.html";

        private const string PARAM_ACCESS_TOKEN = "access_token";
        private const string PARAM_EXPIRES_IN = "expires_in";

        /// <summary>
        /// Written by HTTP and image callbacks and read by the polling loops; volatile makes every
        /// frame's read see the latest write.
        /// </summary>
        private volatile FacebookState _loadState;

        private Action<User> _authenticateCallback;
        private Action<UserDataError> _errorCallback;

        /// <summary>
        /// Static, so every instance shares it; the constructor resets it to false.
        /// </summary>
        private static bool isAuthenticating;

        private IInvitationDataSource _invitationSource;

        private const string LONG_TOKEN_URL = "https://api.theaterapp.example/token";
        /// <summary>
        /// The PlayerPrefs key for the stored token. It is written by the token exchange and read
        /// by OnLoggedIn and Refresh.
        /// </summary>
        public static string PLAYER_PREF_FB_ACCESS_TOKEN = "BRITENEX.FBAccessToken";

        public FacebookDataSource()
        {
            isAuthenticating = false;
            User = new User();
            // Subscribes to every page load in the web view, so that OnWebPageLoaded can catch the
            // login redirect.
            WebViewState.OnWebPageLoaded.AddListener(OnWebPageLoaded);
        }

        public User User { get; private set; }

        private void GetUserInfo()
        {
            var url = string.Format("{0}/me?fields=id,first_name,last_name&access_token={1}",
                HOST_GRAPH_API, User.AccessToken);

            // The picture and friends requests start only here, after User.ID is known, because
            // both URLs embed it.
            Action<JSONNode> callback = jsonEntry =>
            {
                try
                {
                    // ToString keeps the JSON quotes;
                    // CleanString strips them and any backslashes.
                    User.ID = CleanString(jsonEntry["id"].ToString());
                    User.FirstName = CleanString(jsonEntry["first_name"].ToString());
                    User.LastName = CleanString(jsonEntry["last_name"].ToString());

                    _loadState |= FacebookState.ProfileLoaded;

                    // Both follow-up requests start together. Their callbacks set the two
                    // remaining bits independently and in either order.
                    GetProfilePicture();
                    GetFriends();
                }
                catch (KeyNotFoundException e)
                {
                    Debug.LogError(e.Message);

                    if (_errorCallback != null)
                    {
                        var error = UserDataError.Create("Facebook error", "Unable to extract profile info");
                        _errorCallback(error);
                    }

                    // Replaces all bits with Error, which ends whichever polling loop is waiting.
                    _loadState = FacebookState.Error;
                }
            };

            HttpManager.Instance.SendRequest(HTTPMethods.Get, url, null, null, callback,
                message =>
                {
                    // Only the part before '?' is logged, which keeps the access token out of the
                    // log.
                    Debug.LogError("[FacebookDataSource] GetUserInfo(): unable to get user information: " +
                                   url.Split('?')[0] + " \n with message : " + message);

                    if (_errorCallback != null)
                    {
                        var error = UserDataError.Create("Facebook error", "Unable to retrieve profile info");
                        _errorCallback(error);
                    }

                    _loadState = FacebookState.Error;
                });
        }

        private void GetProfilePicture()
        {
            // Queued to the main thread, where Unity objects such as the Sprite created below must
            // be made.
            ThreadActionDispatcher.Instance.EnqueueAction(ThreadActionDispatcher.QueueType.MainThread, () =>
            {
                var pictureUrl = String.Format("{0}/{1}/picture?type=small&access_token={2}",
                    HOST_GRAPH_API, User.ID, User.AccessToken);

                var urlPictureResource = new ImageResource
                {
                    URL = pictureUrl,
                    ExpectedWidth = 100,
                    ExpectedHeight = 100
                };

                ImageManager.Instance.LoadImageResource(urlPictureResource,
                    texture =>
                    {
                        if (texture != null)
                        {
                            var rect = new Rect(0, 0, texture.width, texture.height);
                            User.Picture = Sprite.Create(texture, rect, new Vector2(.5f, .5f));
                        }
                        else
                        {
                            // A null texture still sets PictureLoaded, so sign-in completes with
                            // no picture instead of failing.
                            Debug.LogWarning("[FacebookDataSource] GetProfilePicture(). Retreived user picture is null.");
                            User.Picture = null;
                        }

                        _loadState |= FacebookState.PictureLoaded;
                    },
                    () =>
                    {
                        Debug.LogError("[FacebookDataSource] GetProfilePicture(). Error retrieving picture data");
                        User.Picture = null;

                        if (_errorCallback != null)
                        {
                            var error = UserDataError.Create("Facebook error", "Unable to get user picture");
                            _errorCallback(error);
                        }

                        // A failed download, unlike a null texture, ends the whole sign-in with
                        // Error.
                        _loadState = FacebookState.Error;
                    }
                );
            });
        }

        private void GetFriends()
        {
            var url = string.Format("{0}/{1}/friends?fields=id,first_name,last_name,picture&access_token={2}",
                HOST_GRAPH_API, User.ID, User.AccessToken);

            Action<JSONNode> callback = jsonEntry =>
            {
                try
                {
                    // A missing "data" key throws KeyNotFoundException and takes the catch branch
                    // below.
                    var jArray = jsonEntry["data"].AsArray;

                    // An empty friends list still sets FriendsLoaded. The list of an earlier
                    // sign-in is replaced.
                    User.Friends.Clear();
                    if (jArray.Count > 0)
                    {
                        foreach (JSONNode friendNode in jArray)
                        {
                            var friend = new Friend
                            {
                                ID = CleanString(friendNode["id"].ToString()),
                                LastName = CleanString(friendNode["last_name"].ToString()),
                                FirstName = CleanString(friendNode["first_name"].ToString()),
                            };

                            // Only the URL is stored here; LoadFriendPicture fetches the image
                            // later, when it is asked for.
                            friend.PictureURL = string.Format("{0}/{1}/picture?type=large&access_token={2}",
                                HOST_GRAPH_API, friend.ID, User.AccessToken);

                            User.Friends.Add(friend);
                        }
                    }

                    _loadState |= FacebookState.FriendsLoaded;
                }
                catch (KeyNotFoundException e)
                {
                    Debug.LogError(e.Message);
                    if (_errorCallback != null)
                    {
                        var error = UserDataError.Create("Facebook error", "Unable to parse user info: " + e.Message);
                        _errorCallback(error);
                    }

                    _loadState = FacebookState.Error;
                }
            };

            HttpManager.Instance.SendRequest(HTTPMethods.Get, url, null, null, callback,
                message =>
                {
                    Debug.LogError("[FaceBookDataSource] RetreiveFromURL - Failed to retreive User Friends : " +
                                   url.Split('?')[0] + " \n with message : " + message);

                    if (_errorCallback != null)
                    {
                        _errorCallback(UserDataError.Create("Facebook error", "Unable to retrieve user info: " +
                                                                               message));
                    }

                    _loadState = FacebookState.Error;
                });
        }

        /// <summary>
        /// Posts the short token as the access_token parameter. A null response, or one without
        /// access_token, returns without calling successCallback or changing _loadState.
        /// </summary>
        private void ConvertToLongAccessToken(string shortAccessToken, Action successCallback)
        {
            var convertParameters = new Dictionary<string, string> {{PARAM_ACCESS_TOKEN, shortAccessToken}};

            Action<JSONNode> callback = node =>
            {
                if (node == null)
                    return;

                if (node[PARAM_ACCESS_TOKEN] == null)
                    return;

                // The token is saved before successCallback runs, because OnLoggedIn reads it back
                // from PlayerPrefs.
                ThreadActionDispatcher.Instance.EnqueueAction(ThreadActionDispatcher.QueueType.MainThread,
                    () =>
                    {
                        PlayerPrefs.SetString(PLAYER_PREF_FB_ACCESS_TOKEN, node[PARAM_ACCESS_TOKEN].Value);
                        PlayerPrefs.Save();
                    
                        successCallback?.Invoke();
                    });
            };

            Action<string> callbackError = message =>
            {
                Debug.LogError("[FaceBookDataSource] ConvertToLongAccessToken() failed with error '" + message + "'");

                ThreadActionDispatcher.Instance.EnqueueAction(ThreadActionDispatcher.QueueType.MainThread,
                    () =>
                    {
                        // On failure the stored token is deleted, so Refresh cannot reuse an
                        // earlier one. This path also sets Error and clears the authenticating
                        // flag.
                        PlayerPrefs.DeleteKey(PLAYER_PREF_FB_ACCESS_TOKEN);
                        PlayerPrefs.Save();

                        if (_errorCallback != null)
                        {
                            var error = UserDataError.Create("Facebook error", "Unable to convert access token: " +
                                                                                message);
                            _errorCallback(error);
                        }

                        _loadState = FacebookState.Error;
                        isAuthenticating = false;
                    });
            };

            HttpManager.Instance.SendRequest(HTTPMethods.Post, LONG_TOKEN_URL,
                convertParameters, null, callback, callbackError);
        }

        ~FacebookDataSource()
        {
            // Removes the listener only while a WebViewState instance still exists.
            if (WebViewState.Instance)
                WebViewState.OnWebPageLoaded.RemoveListener(OnWebPageLoaded);
        }

        #region INTERFACE IMPLEMENTATION

        public bool IsAuthenticating()
        {
            return isAuthenticating;
        }

        public void Cancel()
        {
            isAuthenticating = false;
        }

        public IEnumerator Authenticate(Action<User> successCallback, Action<UserDataError> errorCallback)
        {
            // && binds tighter than ||, so the XR device checks apply only on Android. On the
            // Linux player, and on Android when the device name contains neither "oculus" nor
            // "daydream", a popup is shown and the coroutine ends without calling either callback.
            if (Application.platform == RuntimePlatform.LinuxPlayer
                || Application.platform == RuntimePlatform.Android
                && !XRSettings.loadedDeviceName.ToLower().Contains("oculus")
                && !XRSettings.loadedDeviceName.ToLower().Contains("daydream"))
            {
                PopupManager.Instance.ShowPopup(
                    string.Empty,
                    "Please connect with Facebook from the home screen.",
                    null,
                    "Back",
                    CameraManager.Instance.GVRQuitActivity,
                    "Go to home");

                yield break;
            }

            // Kept only until this coroutine ends, so callbacks that fire later find it null.
            _errorCallback = errorCallback;

            isAuthenticating = true;

            var webViewScene = SceneManager.GetSceneByName("Webview");
            if (webViewScene.isLoaded == false)
            {
                // Yielding a bool only waits one frame; it is WaitForLoaded that does the actual
                // waiting.
                var asyncOp = SceneManager.LoadSceneAsync("Webview", LoadSceneMode.Additive);
                asyncOp.allowSceneActivation = true;
                yield return asyncOp.isDone;
            }

            // Must finish before WebViewState.Instance is used below.
            yield return WebViewState.WaitForLoaded();

            StateManager.StateManager.Instance.PushState(WebViewState.Instance);

            // response_type=token makes the redirect carry the token in the URL fragment, which
            // OnWebPageLoaded parses. The redirect host is the same desktop or mobile host as the
            // dialog.
            var fbAuthUrl = string.Format(
                "https://{0}/v{1}/dialog/oauth?client_id={2}&response_type=token&scope={3}&redirect_uri=https://{0}{4}",
                IsDesktopPlatform() ? HOST_DESKTOP : HOST_MOBILE, OPENGRAPH_VERSION, APP_ID, PERMISSIONS, REDIRECT_URI
            );

            // Reset before the page loads, so bits left by an earlier attempt cannot satisfy the
            // loop below.
            _loadState = FacebookState.NothingLoaded;
            WebViewState.Instance.LoadURL(fbAuthUrl);

            while (_loadState != FacebookState.ProfileFullyLoaded && _loadState != FacebookState.Error)
                yield return null;

            // On Error no callback is called here; errors were already reported through
            // _errorCallback.
            if (successCallback != null && _loadState == FacebookState.ProfileFullyLoaded)
                successCallback(User);

            _errorCallback = null;

            isAuthenticating = false;
        }

        /// <summary>
        /// Skips the web view and reuses the token saved in PlayerPrefs. Unlike Authenticate, it
        /// does not touch isAuthenticating.
        /// </summary>
        public IEnumerator Refresh(Action<User> successCallback, Action<UserDataError> errorCallback)
        {
            _errorCallback = errorCallback;

            _loadState = FacebookState.NothingLoaded;
            User.AccessToken = PlayerPrefs.GetString(PLAYER_PREF_FB_ACCESS_TOKEN);
            User.Type = User.AuthenticationType.Facebook;
            User.IsOnline = true;

            GetUserInfo();

            while (_loadState != FacebookState.ProfileFullyLoaded && _loadState != FacebookState.Error)
                yield return null;

            if (successCallback != null && _loadState == FacebookState.ProfileFullyLoaded)
                successCallback(User);

            _errorCallback = null;
        }

        public void LogOut()
        {
            PlayerPrefs.DeleteKey(PLAYER_PREF_FB_ACCESS_TOKEN);
            PlayerPrefs.Save();

            // The URL is formatted while User.AccessToken still holds the token, before the next
            // lines clear it.
            var logoutUrl = string.Format("https://{0}/logout.php?next=https://www.facebook.com&access_token={1}",
                IsDesktopPlatform() ? HOST_DESKTOP : HOST_MOBILE, User.AccessToken);

            User.IsOnline = false;
            User.AccessToken = null;
            User.ID = string.Empty;

            // Both outcomes clear the web view's cookies on the main thread, so its session is
            // dropped whether or not the logout request succeeds.
            HttpManager.Instance.SendRequest<Uri>(HTTPMethods.Get, logoutUrl, null, null,
                uri =>
                {
                    ThreadActionDispatcher.Instance.EnqueueAction(ThreadActionDispatcher.QueueType.MainThread, () =>
                    {
                        if (WebViewState.Instance != null)
                        {
                            Debug.Log("[FacebookDataSource] Call Clear cookie");
                            WebViewState.Instance.ClearCookies();
                        }
                    });
                },
                message =>
                {
                    Debug.LogError("[FacebookDataSource] LogOut(): error => " + logoutUrl.Split('?')[0] +
                                   " \n with message : " + message);

                    ThreadActionDispatcher.Instance.EnqueueAction(ThreadActionDispatcher.QueueType.MainThread, () =>
                    {
                        if (WebViewState.Instance != null)
                            WebViewState.Instance.ClearCookies();
                    });
                }
            );
        }

        /// <summary>
        /// Called for every page the web view loads, and does nothing except on the redirect page.
        /// Example: the fragment "#access_token=abc&amp;expires_in=60" loses its '#' and parses to
        /// access_token=abc and expires_in=60.
        /// </summary>
        private void OnWebPageLoaded(string currentUrl)
        {
            if (currentUrl.Length <= 0)
                return;

            Uri loginUri;

            try
            {
                loginUri = new Uri(currentUrl);
            }
            catch (UriFormatException)
            {
                Debug.Log("[FacebookDataSource] OnWebPageLoaded() invalid url : " + currentUrl);
                return;
            }

            // The check runs on the whole URL string, so REDIRECT_URI anywhere in it, even inside
            // the query, counts as a match.
            if (!currentUrl.Contains(REDIRECT_URI))
                return;

            var fragment = loginUri.Fragment;

            if (!string.IsNullOrEmpty(fragment) && fragment[0] == '#')
                fragment = fragment.Substring(1);

            isAuthenticating = false;

            var queryParams = ParseQueryString(fragment);

            // Having no token usually means login was cancelled or denied, which ends the sign-in
            // with an error. Cookies are cleared so the next attempt starts a fresh login.
            if (!queryParams.ContainsKey(PARAM_ACCESS_TOKEN) || !queryParams.ContainsKey(PARAM_EXPIRES_IN))
            {
                Debug.LogWarning("[FacebookDataSource] OnWebPageLoaded(): FB Access token not found");

                if (_errorCallback != null)
                    _errorCallback(UserDataError.Create("Facebook error", "Login was cancelled or denied"));

                _loadState = FacebookState.Error;
                WebViewState.Instance.ClearCookies();

                ThreadActionDispatcher.Instance.EnqueueAction(ThreadActionDispatcher.QueueType.MainThread, () =>
                {
                    // Pops only if the web view is still the current state, so a state pushed in
                    // the meantime is not removed.
                    if (StateManager.StateManager.Instance.CurrentState is WebViewState)
                        StateManager.StateManager.Instance.PopState();
                });

                return;
            }

            // The token exchange and the state pop run independently; OnLoggedIn starts the
            // profile chain only after the token has been stored.
            ConvertToLongAccessToken(queryParams[PARAM_ACCESS_TOKEN], OnLoggedIn);

            ThreadActionDispatcher.Instance.EnqueueAction(ThreadActionDispatcher.QueueType.MainThread, () =>
            {
                if (StateManager.StateManager.Instance.CurrentState is WebViewState)
                    StateManager.StateManager.Instance.PopState();
            });
        }

        private void OnLoggedIn()
        {
            // Reads back the token just saved by ConvertToLongAccessToken, then starts the same
            // chain that Refresh uses.
            User.AccessToken = PlayerPrefs.GetString(PLAYER_PREF_FB_ACCESS_TOKEN);
            User.Type = User.AuthenticationType.Facebook;
            User.IsOnline = true;

            GetUserInfo();
        }

        /// <summary>
        /// A failed load or a null texture leaves friend.Picture unchanged and reports no error.
        /// </summary>
        public void LoadFriendPicture(Friend friend)
        {
            var picResource = new ImageResource {URL = friend.PictureURL, ExpectedWidth = 200, ExpectedHeight = 200};
            ImageManager.Instance.LoadImageResource(picResource, texture =>
            {
                if (texture == null) return;

                var rect = new Rect(0, 0, texture.width, texture.height);
                friend.Picture = Sprite.Create(texture, rect, new Vector2(.5f, .5f));
            }, null);
        }

        #endregion

        #region UTILS

        /// <summary>
        /// Every platform not listed here, including the macOS editor, gets the mobile host.
        /// </summary>
        private static bool IsDesktopPlatform()
        {
            return Application.platform == RuntimePlatform.LinuxPlayer ||
                   Application.platform == RuntimePlatform.OSXPlayer ||
                   Application.platform == RuntimePlatform.WindowsPlayer ||
                   Application.platform == RuntimePlatform.WindowsEditor;
        }

        /// <summary>
        /// Splits on '&amp;' and then on '='. Example: "a=1&amp;b&amp;=x&amp;c=2=3" gives a=1 and b
        /// as an empty string. "=x" is skipped for its empty key, and "c=2=3" has three parts and
        /// is dropped. Values are not URL-decoded, and a repeated key makes Add throw.
        /// </summary>
        private static Dictionary<string, string> ParseQueryString(string queryString)
        {
            var prms = new Dictionary<string, string>();

            if (string.IsNullOrEmpty(queryString)) return prms;

            var parameters = queryString.Split('&');

            foreach (var param in parameters)
            {
                var pair = param.Split('=');
                if (pair.Length == 0 || pair[0].Length == 0) continue;

                if (pair.Length == 2)
                    prms.Add(pair[0], pair[1]);
                else if (pair.Length == 1)
                    prms.Add(pair[0], string.Empty);
            }

            return prms;
        }

        private static string CleanString(string value)
        {
            // Also removes quotes or backslashes inside the value itself, not only the surrounding
            // JSON quotes.
            return value.Replace("\"", string.Empty).Replace("\\", string.Empty);
        }

        #endregion
    }
}
