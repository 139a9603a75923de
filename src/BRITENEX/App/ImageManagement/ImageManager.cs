/*
 * Downloads images by URL and turns them into Unity textures for callers. LoadImageResource wraps
 * the resource and its callbacks in an ImageResourceRequest, starts a byte[] GET through
 * HttpManager and records the request in a lock-guarded pending list. On success the bytes are
 * copied into the resource's RawData, and UnwrapImage is queued on the main thread. UnwrapImage
 * decodes the bytes, resizes the result except on Android, and calls the success callback. Both
 * the HTTP error path and UnwrapImage remove the request from the pending list before calling any
 * callback.
 */
using System;
using System.Collections.Generic;
using BRITENEX.Utils;
using BRITENEX.App.HTTP;
using BRITENEX.App.Model;
using UnityEngine;
using VacuumShaders.TextureExtensions;

namespace BRITENEX.App.ImageManagement
{
    public class ImageManager : Singleton<ImageManager>
    {
        /// <summary>
        /// Every access to this list in the code here is made while holding a lock on
        /// _lockWaitingQueueObject.
        /// </summary>
        private List<ImageResourceRequest> _qWaitingForUnwrap = new List<ImageResourceRequest>();
        private readonly object _lockWaitingQueueObject = new object();

        public ImageManager()
        {
        }

        public static Texture2D LoadTextureFromBytes(byte[] data, string url)
        {
            if (data == null)
            {
                Debug.Log("LoadTextureFromBytes(): no bytes found to load into texture");
                return null;
            }

            // The 2x2 size is only a placeholder, because LoadImage replaces it with the decoded
            // image's size. This texture is returned even when LoadImage fails, so only null data
            // produces a null result.
            var tex = new Texture2D(2, 2, TextureFormat.ARGB32, false);
            if (!tex.LoadImage(data))
                Debug.LogError("[ImageManager] LoadTextureFromBytes(): error loading image into texture");

            return tex;
        }

        public static void ResizeTexture(ref Texture2D texture, int expectedWidth, int expectedHeight)
        {
            // Sizes of zero or below are clamped to 1, so the target ratio below stays finite.
            if (expectedWidth <= 0)
                expectedWidth = 1;
            if (expectedHeight <= 0)
                expectedHeight = 1;

            // The early exit compares the requested size, not the aspect-corrected one. For
            // example, a 400x200 texture with a 200x200 target passes this check, is computed as
            // 400x200 below, and is still handed to ResizePro.
            if (expectedWidth == texture.width && expectedHeight == texture.height)
            {
                Debug.Log("[ImageManager] ResizeTexture - expected width/height matches texture. Nothing to do.");
                return;
            }

            if (expectedWidth == 1 || expectedHeight == 1)
            {
                Debug.LogWarning(
                    "[ImageManager] ResizeTexture - expected width/height == 1. Image may not look good");
            }

            #region Aspect Ratio Correction

            var endWidth = 0f;
            var endHeight = 0f;
            var textureWidth = Convert.ToSingle(texture.width);
            var textureHeight = Convert.ToSingle(texture.height);
            var targetWidth = Convert.ToSingle(expectedWidth);
            var targetHeight = Convert.ToSingle(expectedHeight);
            var textureAspectRatio = textureWidth / textureHeight;
            var targetAspectRatio = targetWidth / targetHeight;

            // The result keeps the texture's aspect ratio and covers the target box. Example: a
            // 200x400 texture (ratio 0.5) into 100x100 (ratio 1): 1 > 0.5, so the width is 100 and
            // the height is 400*100/200 = 200. A 400x200 texture into 100x100 takes the else
            // branch: the width is 400*100/200 = 200 and the height is 100.
            if (targetAspectRatio > textureAspectRatio)
            {
                endWidth = targetWidth;
                endHeight = textureHeight * targetWidth / textureWidth;
            }
            else
            {
                endWidth = textureWidth * targetHeight / textureHeight;
                endHeight = targetHeight;
            }

            #endregion

            // Convert.ToInt32 rounds the float sizes to the nearest integer rather than cutting
            // them off. The ref variable itself is never reassigned in this method.
            TextureResizePro.ResizePro(texture, Convert.ToInt32(endWidth), Convert.ToInt32(endHeight), false);
        }

        public void LoadImageResource(ImageResource imageResource, Action<Texture2D> successCallback = null,
            Action errorCallback = null)
        {
            // A null or empty URL fails at once on the calling thread, before a request is created
            // or added to the pending list; a null imageResource throws here instead.
            if (string.IsNullOrEmpty(imageResource.URL))
            {
                Debug.LogWarning("[ImageManager] LoadImageResource - image resource url is null or empty !");
                if (errorCallback != null)
                    errorCallback();
                return;
            }

            var request = new ImageResourceRequest
            {
                ImageResource = imageResource,
                SuccessCallback = successCallback,
                FailedCallback = errorCallback
            };

            RetrieveFromURL(request);

            // SendRequest only queues the send, so the request is added here without waiting for
            // the download. A later Remove of an entry that is not in the list does nothing.
            lock (_lockWaitingQueueObject)
            {
                _qWaitingForUnwrap.Add(request);
            }
        }

        #region PRIVATE

        private void RetrieveFromURL(ImageResourceRequest request)
        {
            Action<byte[]> SuccessCallback = rawImageData =>
            {
                if (rawImageData != null)
                {
                    // The bytes are copied into a new array owned by the resource, so RawData does
                    // not share storage with the array that HttpManager delivered.
                    request.ImageResource.RawData = new byte[rawImageData.Length];
                    Buffer.BlockCopy(rawImageData, 0, request.ImageResource.RawData, 0,
                        rawImageData.Length);
                }
                else
                {
                    Debug.LogError("[ImageManager] RetrieveFromURL(): Raw image data is NULL");
                }

                // Decoding is queued as its own main-thread action, and it is queued even after
                // the null-data log; UnwrapImage then reports the failure if RawData is null or
                // empty.
                Singleton<ThreadActionDispatcher>.Instance.EnqueueAction(ThreadActionDispatcher.QueueType.MainThread, () => { UnwrapImage(request); });
            };

            Singleton<HttpManager>.Instance.SendRequest<byte[]>(BestHTTP.HTTPMethods.Get, request.ImageResource.URL, null, null,
                SuccessCallback,
                message =>
                {
                    Debug.LogError("[ImageManager] RetrieveFromURL(): Failed to retrieve Image : " +
                                   request.ImageResource.URL);
                    // Download failures never reach UnwrapImage, so the request is removed from
                    // the pending list here, before the failure callback.
                    lock (_lockWaitingQueueObject)
                    {
                        _qWaitingForUnwrap.Remove(request);
                    }
                    if (request.FailedCallback != null)
                        request.FailedCallback();
                });
        }

        private void UnwrapImage(ImageResourceRequest request)
        {
            lock (_lockWaitingQueueObject)
            {
                // Removal comes first so that the request leaves the pending list whatever the
                // outcome below.
                _qWaitingForUnwrap.Remove(request);
            }

            if (request.ImageResource.RawData == null || request.ImageResource.RawData.Length == 0)
            {
                Debug.LogError("[ImageManager] UnwrapImage - Raw image data is null or empty !");
                if (request.FailedCallback != null)
                    request.FailedCallback();
                return;
            }

            try
            {
                var texture = LoadTextureFromBytes(request.ImageResource.RawData, request.ImageResource.URL);
                // Unity's bool conversion is false for a null or destroyed texture; throwing sends
                // this case through the catch block's single failure route.
                if (!texture)
                    throw new Exception("LoadTextureFromBytes failed to load data into a texture");

                if (Application.platform != RuntimePlatform.Android)
                    ResizeTexture(ref texture, request.ImageResource.ExpectedWidth,
                        request.ImageResource.ExpectedHeight);
                if (request.SuccessCallback != null)
                    request.SuccessCallback(texture);
            }
            catch (Exception e)
            {
                // Any exception from decoding, resizing or the success callback itself ends here,
                // so a success callback that throws is followed by the failure callback.
                Debug.LogError("[ImageManager] UnwrapImage(): Exception while loading texture: " + e.Message);
                if (request.FailedCallback != null)
                    request.FailedCallback();
            }
        }

        /// <summary>
        /// Bundles a resource with its callbacks so that the HTTP callbacks and UnwrapImage can
        /// reach them; the same instance is used to add the request to the pending list and to
        /// remove it.
        /// </summary>
        internal class ImageResourceRequest
        {
            public ImageResource ImageResource { get; set; }
            public Action<Texture2D> SuccessCallback { get; set; }
            public Action FailedCallback { get; set; }
        }

        #endregion
    }
}
