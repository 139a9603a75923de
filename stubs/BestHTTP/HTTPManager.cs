// Replacement for BestHTTP: the manager that queues requests, maps hosts to the loopback servers and delivers callbacks on the main thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;

namespace BestHTTP
{
    public enum HTTPMethods { Get, Post, Put }

    public enum HTTPRequestStates { Queued, Processing, Finished, Error, Aborted, ConnectionTimedOut, TimedOut }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public static class HTTPManager
    {
        static readonly object Lock = new object();
        static readonly List<HTTPRequest> Queue = new List<HTTPRequest>();
        static readonly ConcurrentQueue<HTTPRequest> Finished = new ConcurrentQueue<HTTPRequest>();
        static HTTPUpdateDelegator _delegator;

        public static void Setup() => EnsureDelegator();

        // Takes a request that has not started yet out of the queue: it is never sent and gets no callback.
        public static bool RemoveFromQueue(HTTPRequest request)
        {
            lock (Lock)
            {
                if (!Queue.Remove(request)) return false;
                request.State = HTTPRequestStates.Aborted;
                return true;
            }
        }

        internal static void Enqueue(HTTPRequest request)
        {
            EnsureDelegator();
            lock (Lock)
            {
                request.State = HTTPRequestStates.Queued;
                Queue.Add(request);
            }
        }

        // Called by the worker before sending; false when the request was removed meanwhile.
        internal static bool Dequeue(HTTPRequest request)
        {
            lock (Lock)
            {
                if (!Queue.Remove(request)) return false;
                request.State = HTTPRequestStates.Processing;
                return true;
            }
        }

        internal static void Complete(HTTPRequest request) => Finished.Enqueue(request);

        internal static void DeliverFinished()
        {
            while (Finished.TryDequeue(out var request))
            {
                try { request.Callback?.Invoke(request, request.Response); }
                catch (Exception e) { Debug.LogError(e); }
            }
        }

        static void EnsureDelegator()
        {
            if (_delegator != null) return;
            var go = new GameObject("HTTP Update Delegator");
            _delegator = go.AddComponent<HTTPUpdateDelegator>();
            UnityEngine.Object.DontDestroyOnLoad(go);
        }

        // BRITENEX_HOSTS = "host=address:port,..." : requests for these hosts go over http to the address, keeping Host, path and query.
        internal static Uri MapHost(Uri uri)
        {
            var setting = Environment.GetEnvironmentVariable("BRITENEX_HOSTS");
            if (string.IsNullOrEmpty(setting)) return null;
            foreach (var pair in setting.Split(','))
            {
                var kv = pair.Split(new[] { '=' }, 2);
                if (kv.Length == 2 && string.Equals(kv[0].Trim(), uri.Host, StringComparison.OrdinalIgnoreCase))
                    return new Uri("http://" + kv[1].Trim() + uri.PathAndQuery);
            }
            return null;
        }
    }

    public class HTTPUpdateDelegator : MonoBehaviour
    {
        void Update() => HTTPManager.DeliverFinished();
    }
}
