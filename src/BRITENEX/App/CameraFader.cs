using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace BRITENEX.App
{
    /// <summary>
    /// Covers the view with black (IsVisible = true) or uncovers it, fading over frames.
    /// OnFadeFinished is one-shot: its listeners are dropped once a fade has invoked them.
    /// </summary>
    public class CameraFader : MonoBehaviour
    {
        [SerializeField]
        private CanvasGroup _canvasGroup;

        [SerializeField]
        private float _fadeDuration = 0.5f;

        private bool _isVisible;
        private Coroutine _fadeCoroutine;

        public UnityEvent OnFadeFinished { get; private set; } = new UnityEvent();

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                if (_fadeCoroutine != null)
                    StopCoroutine(_fadeCoroutine);
                _fadeCoroutine = StartCoroutine(Fade(_isVisible ? 1f : 0f));
            }
        }

        private void Awake()
        {
            if (_canvasGroup == null)
                _canvasGroup = GetComponentInChildren<CanvasGroup>();
            _isVisible = _canvasGroup.alpha > 0f;
        }

        private IEnumerator Fade(float targetAlpha)
        {
            // The first step waits a frame, so listeners never run inside the IsVisible setter.
            do
            {
                yield return null;
                _canvasGroup.alpha = Mathf.MoveTowards(_canvasGroup.alpha, targetAlpha, Time.deltaTime / _fadeDuration);
            }
            while (_canvasGroup.alpha != targetAlpha);

            _fadeCoroutine = null;

            // Listeners added while these run belong to the next fade.
            UnityEvent finished = OnFadeFinished;
            OnFadeFinished = new UnityEvent();
            finished.Invoke();
        }
    }
}
