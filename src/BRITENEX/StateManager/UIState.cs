/*
 * Fades and scales a UI element that stands for one state. On activation or reload it brings the
 * element's CanvasGroup to full alpha at scale 1. On moving next or previous it fades to zero
 * alpha while scaling to 1.1 or 0.9, then deactivates the element. T is taken from this same
 * GameObject, and nothing animates unless that object also has a CanvasGroup. The fades run as
 * coroutines on the T component, so calling StopAllCoroutines on it cancels a fade in progress
 * before the next one starts.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BRITENEX.Utils;

namespace BRITENEX.StateManager
{
	public class UIState<T> : AbstractState where T : UIBehaviour
	{
		#region Variables

		protected const float SCALE_SHRINKED = 0.9f;
		protected const float SCALE_NORMAL = 1;
		protected const float SCALE_ZOOMED = 1.1f;
		private const float SPEED_LERP = 3f;

		protected CanvasGroup _canvasGroup;
		protected T _uiManager;

		#endregion

		#region MonoBehaviour methods

		private void Awake()
		{
			EnsureUiManager();
		}

		/// <summary>
		/// Caches the T component only once. The first successful call also activates its
		/// GameObject and sets the CanvasGroup to alpha 0 at 0.9 scale, so the first FadeIn grows
		/// and brightens from there; later calls return at once and never reset a visible element.
		/// </summary>
		protected void EnsureUiManager()
		{
			if (_uiManager != null)
				return;

			_uiManager = GetComponent<T>();
			if (_uiManager == null)
			{
				CustomDebug.Trace("[UIState] UI Manager not found !", CustomDebug.DebugFormat.LOG);
				return;
			}
			_uiManager.gameObject.SetActive(true);
			_canvasGroup = _uiManager.GetComponent<CanvasGroup>();
			if (_canvasGroup == null)
				return;

			_canvasGroup.alpha = 0f;
			_canvasGroup.transform.localScale = new Vector3(SCALE_SHRINKED, SCALE_SHRINKED, SCALE_SHRINKED);
		}
		
		protected void OnDestroy()
		{
			if (_uiManager != null)
			{
				_uiManager.gameObject.SetActive(false);
			}
		}

		#endregion

		#region AbstractState overrides

		public override void OnActivate()
		{
			EnsureUiManager();
			HideSpinner();
			
			FadeIn();
		}

		public override void OnMoveNext()
		{
			ShowSpinner();

			FadeOut(SCALE_ZOOMED, delegate {
				_uiManager.gameObject.SetActive(false);
			});
		}

		public override void OnMovePrevious()
		{
			ShowSpinner();

			FadeOut(SCALE_SHRINKED, delegate {
				_uiManager.gameObject.SetActive(false);
			});
		}

		public override void OnReload()
		{
			HideSpinner();
			FadeIn();
		}

		#endregion

		public void FadeIn()
		{
			if (_uiManager == null || _canvasGroup == null)
				return;

			_uiManager.gameObject.SetActive(true);
			_uiManager.StopAllCoroutines();
			// A coroutine cannot start on an inactive component, so when the element is still not
			// active in the hierarchy (for example because a parent is off), it is shown fully at
			// once instead of animated.
			if (_uiManager.isActiveAndEnabled == true)
				_uiManager.StartCoroutine(FadeInCanvasGroup());
			else
			{
				_canvasGroup.alpha = 1.0f;
				_canvasGroup.interactable = true;
				_canvasGroup.blocksRaycasts = true;
			}
		}

		public void FadeOut(float finalScale, System.Action callback = null)
		{
			// Does nothing when the element is already inactive, and the callback is not called in
			// that case; input is cut before the fade begins so the leaving element cannot be
			// clicked.
			if (_uiManager == null || _uiManager.gameObject.activeInHierarchy == false || _canvasGroup == null)
				return;

			_canvasGroup.interactable = false;
			_canvasGroup.blocksRaycasts = false;
			_uiManager.StopAllCoroutines();
			_uiManager.StartCoroutine(FadeOutCanvasGroup(finalScale, callback));
		}

		private System.Collections.IEnumerator FadeInCanvasGroup()
		{
			if (_canvasGroup == null)
				yield return null;
			
			float startAlpha = _canvasGroup.alpha;
			float endAlpha = 1.0f;
			Vector3 startScale = _canvasGroup.transform.localScale;
			Vector3 endScale = Vector3.one;
			float lerp = 0.0f;
			
			while(lerp < 1)
			{
				// Each frame adds fixedDeltaTime × 3 to lerp, so with a 0.02 s fixed step it adds
				// 0.06 and takes 17 frames to pass 1, whatever the frame rate.
				lerp += Time.fixedDeltaTime * SPEED_LERP;
				_canvasGroup.alpha = Mathf.Lerp(startAlpha, endAlpha, lerp);
				_canvasGroup.transform.localScale = Vector3.Lerp(startScale, endScale, lerp);
				yield return null;
			}
			_canvasGroup.interactable = true;
			_canvasGroup.blocksRaycasts = true;
		}

		private System.Collections.IEnumerator FadeOutCanvasGroup(float finalScale, System.Action callback = null)
		{
			if (_canvasGroup == null)
				yield return null;
			
			float startAlpha = _canvasGroup.alpha;
			Vector3 startScale = _canvasGroup.transform.localScale;
			Vector3 endScale = new Vector3(finalScale, finalScale, finalScale);
			float lerp = 0.0f;

			while(lerp < 1)
			{
				lerp += Time.fixedDeltaTime * SPEED_LERP;
				_canvasGroup.alpha = Mathf.Lerp(startAlpha, 0, lerp);
				_canvasGroup.transform.localScale = Vector3.Lerp(startScale, endScale, lerp);
				yield return null;
			}

			if (callback != null)
				callback();
		}
	}
}
