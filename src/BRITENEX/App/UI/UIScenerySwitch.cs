/*
 * Shows a panel of scenery toggles and starts a scenery change when a different scenery is picked.
 * Awake collects every UISceneryItem below it, inactive ones included, and switches the panel off.
 * Each enable syncs the toggles to the current scenery and subscribes to them; each disable drops
 * their listeners. Picking a new scenery hides the panel, fades the camera, and loads the scenery
 * once that fade finishes. FadeIn and FadeOut run a 0.25-second alpha fade for callers and then
 * call an optional callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BRITENEX.App.Managers;
using BRITENEX.App.SceneryManagement;
using UnityEngine;
using UnityEngine.UI;
using BRITENEX.Utils;

namespace BRITENEX.App.UI
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Canvas))]
    [RequireComponent(typeof(CanvasGroup))]
    public sealed class UIScenerySwitch : MonoBehaviour
    {
        private CanvasGroup _canvasGroup;
        private List<UISceneryItem> _sceneryItems = new List<UISceneryItem>();

        private void Awake()
        {
            _canvasGroup = GetComponent<CanvasGroup>();
            this.gameObject.SetActive(false);

            _sceneryItems = new List<UISceneryItem>(GetComponentsInChildren<UISceneryItem>(true));
        }

        private void OnEnable()
        {
            foreach(var item in _sceneryItems)
            {
                // isOn is set before the listener is added, so syncing to the current scenery does
                // not itself trigger a load.
                item.Toggle.isOn = SceneryManager.Instance.CurrentScenery == item.Scenery;
                item.Toggle.onValueChanged.AddListener(value =>
                {
                    if (!value) { return; }
                    OnItemClicked(item, value);
                });
            }
        }

        private void OnDisable()
        {
            foreach (var item in _sceneryItems)
            {
                // RemoveAllListeners clears every listener on these toggles, not just the ones
                // added here; OnEnable adds fresh ones each time.
                item.Toggle.onValueChanged.RemoveAllListeners();
            }
        }

        public IEnumerator FadeIn(Action callback = null)
        {
            yield return Fade(0f, 1f);

            if (callback != null)
                callback();
        }

        public IEnumerator FadeOut(Action callback = null)
        {
            yield return Fade(1f, 0f);

            if (callback != null)
                callback();
        }

        private IEnumerator Fade(float startAlpha, float targetAlpha)
        {
            // Input stays off for the whole fade and comes back only if the panel ends fully
            // opaque.
            _canvasGroup.interactable = false;
            _canvasGroup.blocksRaycasts = false;

            float elapsedTime = 0;
            float fadeDuration = 0.25f;
            while (elapsedTime < fadeDuration)
            {
                elapsedTime += Time.deltaTime;
                // Clamp01 keeps a long last frame from overshooting: at 0.1 s per frame, FadeIn
                // reaches alpha 0.4 after the first frame.
                _canvasGroup.alpha = Mathf.Lerp(startAlpha, targetAlpha, Mathf.Clamp01(elapsedTime / fadeDuration));
                yield return null;
            }

            // The target is set exactly, so IsVisible's exact comparison with 1 holds after a fade
            // in.
            _canvasGroup.alpha = targetAlpha;
            _canvasGroup.interactable = IsVisible();
            _canvasGroup.blocksRaycasts = IsVisible();
        }

        private void OnItemClicked(UISceneryItem item, bool toggleOn)
        {
            // Ignores toggles turning off and picks of the scenery already loaded.
            if (!toggleOn || item.Scenery == SceneryManager.Instance.CurrentScenery) { return; }

            // Hide panel
            this.gameObject.SetActive(false);

            // Called when scenery loading starts
            CameraManager.Instance.CameraFader.OnFadeFinished.AddListener(() =>
            {
                SceneryManager.Instance.LoadScenery(item.Scenery);
            });
            // Making the fader visible starts the camera fade; the load runs from the listener
            // above once that fade ends.
            CameraManager.Instance.CameraFader.IsVisible = true;
        }

        public bool IsVisible()
        {
            return _canvasGroup.alpha == 1.0f;
        }
    }
}
