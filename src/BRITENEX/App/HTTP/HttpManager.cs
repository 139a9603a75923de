/*
 * Wraps the BestHTTP client so callers can send a request with form fields and headers and get
 * back either a typed result or an error string. SendRequest queues the building of the request on
 * the ThreadActionDispatcher's MainThread queue. BestHTTP's completion lambda hands the request to
 * OnRequestFinished, which sorts it by request state and status code. Successful replies go on to
 * AsyncHandleOnRequestFinishedCallback, which converts the body into the type chosen by T. Each
 * user callback is passed to the dispatcher again rather than called directly, and Awake runs
 * BestHTTP's HTTPManager.Setup.
 */
using System;
using System.Collections.Generic;
using System.Net;
using BestHTTP;
using BRITENEX.Utils;
using SimpleJSON;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BRITENEX.App.HTTP
{
    internal class HttpManager : Singleton<HttpManager>
    {
        #region Singleton

        public HttpManager()
        {
        }

        #endregion

        private void Awake()
        {
            Debug.Log("[HttpManager] Awake - HTTP Init...");
            // HTTPManager here is BestHTTP's static manager, a different class from this
            // HttpManager.
            HTTPManager.Setup();
        }

        /// <summary>
        /// Builds and sends the request on the MainThread dispatcher queue, not on the calling
        /// thread, so this returns before the request exists. Callbacks always arrive on the main
        /// thread. T picks how the reply is read: JSONNode, JSONArray, byte[], Texture2D or Uri.
        /// Any other type gets the error callback.
        /// </summary>
        public void SendRequest<T>(HTTPMethods method, string url,
            Dictionary<string, string> parameters = null,
            Dictionary<string, string> headers = null,
            Action<T> successCallback = null, Action<string> errorCallback = null)
        {
            Singleton<ThreadActionDispatcher>.Instance.EnqueueAction(ThreadActionDispatcher.QueueType.MainThread, () =>
            {
                // new Uri(url) throws for a null or malformed url; because this runs inside the
                // queued action, the exception surfaces in the dispatcher rather than in the
                // caller, and neither callback runs.
                var request = new HTTPRequest(new Uri(url), method, (req, res) =>
                {
                    // T and both callbacks are captured here so that the completion handler can
                    // later pick how to read the reply.
                    OnRequestFinished<T>(req, res, successCallback, errorCallback);
                });

                // Null dictionaries are allowed and add nothing; each entry becomes one form field
                // through AddField.
                if (parameters != null)
                    foreach (var param in parameters)
                        request.AddField(param.Key, param.Value);

                if (headers != null)
                    foreach (var header in headers)
                        request.AddHeader(header.Key, header.Value);

                request.Send();
            });
        }

        public void CancelRequest(HTTPRequest request)
        {
            // Only Finished and Aborted skip the removal; Error and time-out states are not
            // checked here and still go on to RemoveFromQueue.
            if (request.State == HTTPRequestStates.Finished || request.State == HTTPRequestStates.Aborted) //already done, do nothing
                return;

            // When BestHTTP reports that the request was not in its queue, the only effect is this
            // log line.
            if (!HTTPManager.RemoveFromQueue(request))
                Debug.Log("[HttpManager] Request was not found in queue");
        }

        private void OnRequestFinished<T>(HTTPRequest req, HTTPResponse res, Action<T> successCallback,
            Action<string> errorCallback)
        {
            // Aborted requests run neither callback. On Error or a time-out only a fixed message
            // reaches the caller; the exception itself only reaches the log.
            switch (req.State)
            {
                case HTTPRequestStates.Finished:
                    // A completed transfer can still carry an HTTP failure: a null response or a
                    // status of 400 or above goes to the error callback, and the body is never
                    // parsed.
                    if (HandleStatusCodeError(res))
                    {
                        Singleton<ThreadActionDispatcher>.Instance.EnqueueAction(ThreadActionDispatcher.QueueType.MainThread, () =>
                        {
                            if (errorCallback != null)
                                errorCallback("Failed to retreive data from server !");
                        });
                        return;
                    }

                    AsyncHandleOnRequestFinishedCallback<T>(req, res, successCallback, errorCallback);
                    break;
                case HTTPRequestStates.Aborted:
                    Debug.Log("[HttpManager] This request was aborted by the user.");
                    break;
                // Error, TimedOut and ConnectionTimedOut share one path; any state not named in
                // this switch produces no log and no callback.
                case HTTPRequestStates.Error:
                case HTTPRequestStates.TimedOut:
                case HTTPRequestStates.ConnectionTimedOut:
                    Debug.Log("[HttpManager] the request returned an error : " + req.Exception);
                    Singleton<ThreadActionDispatcher>.Instance.EnqueueAction(ThreadActionDispatcher.QueueType.MainThread, () =>
                    {
                        if (errorCallback != null)
                            errorCallback("Failed to retreive data from server !");
                    });
                    break;
            }
        }

        private void AsyncHandleOnRequestFinishedCallback<T>(HTTPRequest request, HTTPResponse response,
            Action<T> successCallback, Action<string> errorCallback)
        {
            // Parsing happens on the MainThread queue, and every result is queued there again.
            Singleton<ThreadActionDispatcher>.Instance.EnqueueAction(ThreadActionDispatcher.QueueType.MainThread, () =>
            {
                // T is compared by exact type, so any type other than the five listed here falls
                // through to the last else; for example, T = object gets the unsupported-type
                // message.
                if (typeof(T) == typeof(JSONNode))
                {
                    var responseNode = JSON.Parse(response.DataAsText);
                    // Both outcomes are queued as separate actions. The error action fires only
                    // when parsing gave null and the success action only when it did not, so at
                    // most one callback runs for a reply.
                    if (responseNode == null)
                        Singleton<ThreadActionDispatcher>.Instance.EnqueueAction(ThreadActionDispatcher.QueueType.MainThread, () =>
                        {
                            if (errorCallback != null)
                                errorCallback("Failed to parse response !");
                        });
                    Singleton<ThreadActionDispatcher>.Instance.EnqueueAction(ThreadActionDispatcher.QueueType.MainThread, () =>
                    {
                        if (successCallback != null && responseNode != null)
                            successCallback((T)(object)responseNode);
                    });
                }
                else if (typeof(T) == typeof(JSONArray))
                {
                    // The cast yields null when the text parses to a JSON value that is not an
                    // array, such as an object, so that reply is reported the same way as text
                    // that fails to parse.
                    var responseNode = JSON.Parse(response.DataAsText) as JSONArray;
                    if (responseNode == null)
                        Singleton<ThreadActionDispatcher>.Instance.EnqueueAction(ThreadActionDispatcher.QueueType.MainThread, () =>
                        {
                            if (errorCallback != null)
                                errorCallback("Failed to parse response !");
                        });
                    Singleton<ThreadActionDispatcher>.Instance.EnqueueAction(ThreadActionDispatcher.QueueType.MainThread, () =>
                    {
                        if (successCallback != null && responseNode != null)
                            successCallback((T)(object)responseNode);
                    });
                }
                else if (typeof(T) == typeof(byte[]))
                {
                    // The body is passed through without parsing; only a null Data counts as a
                    // failure, so a zero-length array still reaches the success callback.
                    var responseData = response.Data;
                    if (responseData == null)
                        Singleton<ThreadActionDispatcher>.Instance.EnqueueAction(ThreadActionDispatcher.QueueType.MainThread, () =>
                        {
                            if (errorCallback != null)
                                errorCallback("Failed to parse response !");
                        });
                    Singleton<ThreadActionDispatcher>.Instance.EnqueueAction(ThreadActionDispatcher.QueueType.MainThread, () =>
                    {
                        if (successCallback != null && responseData != null)
                            successCallback((T)(object)responseData);
                    });
                }
                else if (typeof(T) == typeof(Texture2D))
                {
                    // Creating a Texture2D is a Unity call, which must run on the main thread.
                    Singleton<ThreadActionDispatcher>.Instance.EnqueueAction(ThreadActionDispatcher.QueueType.MainThread, () =>
                    {
                        var texture = response.DataAsTexture2D;
                        // A null texture takes the same parse-failure route as the other branches.
                        if (texture == null)
                            Singleton<ThreadActionDispatcher>.Instance.EnqueueAction(ThreadActionDispatcher.QueueType.MainThread, () =>
                            {
                                if (errorCallback != null)
                                    errorCallback("Failed to parse response !");
                            });
                        Singleton<ThreadActionDispatcher>.Instance.EnqueueAction(ThreadActionDispatcher.QueueType.MainThread, () =>
                        {
                            if (successCallback != null && texture != null)
                                successCallback((T)(object)texture);
                        });
                    });
                }
                else if (typeof(T) == typeof(Uri))
                {
                    // No body is read for Uri: the caller receives request.CurrentUri, and this
                    // branch has no failure case, so the error callback is never used here.
                    Singleton<ThreadActionDispatcher>.Instance.EnqueueAction(ThreadActionDispatcher.QueueType.MainThread, () =>
                    {
                        if (successCallback != null)
                            successCallback((T)(object)request.CurrentUri);
                    });
                }
                else
                {
                    // This message is only reached after a successful HTTP exchange; the request
                    // has already been sent, and its reply is dropped.
                    Singleton<ThreadActionDispatcher>.Instance.EnqueueAction(ThreadActionDispatcher.QueueType.MainThread, () =>
                    {
                        if (errorCallback != null)
                            errorCallback(
                                "[HttpManager] HandleOnRequestFinishedCallback - Expected Type is not supported by HTTP Best ");
                    });
                }
            });
        }

        /// <summary>
        /// Returns true when the response must be treated as failed. For example, 404 is at least
        /// 400, so it is logged and rejected, while 200 or 304 return false and go on to parsing.
        /// </summary>
        private bool HandleStatusCodeError(HTTPResponse response)
        {
            // A Finished request without a response object counts as a failure without any log
            // line.
            if (response == null)
                return true;
            if (response.StatusCode >= (int)HttpStatusCode.BadRequest)
            {
                Debug.LogError($"[HttpManager] Error : ({response.StatusCode}) - {response.Message}");
                return true;
            }

            return false;
        }
    }
}
