/*
 * Drives a gaze reticle that sits at the pointer's raycast hit, or a fixed distance ahead of the
 * camera. It animates a cursor image whenever the pointed object is an interactable Selectable.
 * Its Canvas is enabled when VRInputManager's current module is a reticle module and disabled when
 * another module is current, rechecked each time a module is activated. Fading of the whole
 * reticle goes through its CanvasGroup and an On/Off state, with an optional delayed fade-out.
 * Selection feedback runs as a separate coroutine that either fills the cursor radially or scales
 * it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BRITENEX.Controls;
using BRITENEX.Utils;

namespace BRITENEX.UI
{
	public class UIReticle : MonoBehaviour, IVRPointerMoveHandler
	{
		#region Variables

		/// <summary>
		/// Distance and scale factor used when the raycast hits nothing.
		/// </summary>
		[SerializeField]
		private float _minimalDistance = 2.0f;

		[SerializeField]
		private float _fillingDuration = 2f;

		[SerializeField]
		private float _emptyDuration = 0.5f;

		[SerializeField]
		private float _openSpeed = 0.5f;

		[SerializeField]
		private float _closeSpeed = 0.5f;

		/// <summary>
		/// Lets FadeIn and FadeOut act only on a real change of state.
		/// </summary>
		private ReticleState _reticleState = ReticleState.Off;

		[SerializeField]
		private bool _useNormal = false;

		//! Display reticle custom if exist
		[SerializeField]
		private Image _externalCursor;

		public float _timeWaitingFadePlayer = 5f;

		private Camera _camera;
		private CanvasGroup _canvasGroup;
		private GameObject _currentSelectable;
		private Coroutine _selectCoroutine;
		private Coroutine _fadingCoroutine;
		private Coroutine _waitBeforeFadeOutCoroutine;

		private Vector3 _originalScale;

		private ReticleType _type;

		public ReticleType Type
		{
			get { return _type; }
			set
			{
				_type = value;

				// FILLED turns the cursor into an empty radial fill that starts at the top, and
				// FADE makes it a plain image. Dot and Stationary leave the image as it is and get
				// no select animation.
				switch(_type)
				{
					case UIReticle.ReticleType.FILLED: {
							_externalCursor.type = Image.Type.Filled;
							_externalCursor.fillAmount = 0;
							_externalCursor.fillClockwise = true;
							_externalCursor.fillMethod = Image.FillMethod.Radial360;
							_externalCursor.fillOrigin = (int)Image.Origin360.Top;
						}
						break ;
					case UIReticle.ReticleType.FADE: {
							_externalCursor.type = Image.Type.Simple;
						}
						break;
				}
			}
		}

		public Transform ReticleTransform
		{
			get
			{
				return transform;
			}
		}

		public float FillingDuration
		{
			get
			{
				return _fillingDuration;
			}
			set
			{
				_fillingDuration = value;
			}
		}

		public enum ReticleState
		{
			On,
			Off
		}

		public enum ReticleType
		{
			FILLED,
			FADE,
			Dot,
			Stationary
		}

		#endregion

		#region Methods
		private void Awake ()
		{
			_originalScale = transform.localScale;
			_canvasGroup = gameObject.GetComponent<CanvasGroup>();
			// Found among the parents, so the reticle must sit under a camera for OnMove's
			// fallback placement.
			_camera = GetComponentInParent<Camera>();

			VRInputManager.OnInputModuleActivated.AddListener(UpdateReticleStatus);

			UpdateReticleStatus();
		}

		private void OnDestroy ()
		{
			VRInputManager.OnInputModuleActivated.RemoveListener(UpdateReticleStatus);
		}

		private void UpdateReticleStatus ()
		{
			if (VRInputManager.CurrentInputModule == null) {
				return;
			}
			if (VRInputManager.CurrentInputModule is BaseReticleInputModule) {
				GetComponent<Canvas>().enabled = true;
				FadeIn();
				Deselect();
			} else {
				StopAllCoroutines();
				GetComponent<Canvas>().enabled = false;
			}
		}
		#region Behaviour

		public void SwitchFadeInOut()
		{
			if (!GetComponent<Canvas>().enabled) {
				return;
			}
			
			if(_reticleState == ReticleState.On)
			{
				FadeOut();
			}
			else
			{
				FadeIn();
				// A reticle toggled on fades out again after 3 seconds, unless FadeIn or FadeOut
				// cancels the wait first.
				_waitBeforeFadeOutCoroutine = StartCoroutine(WaitBeforeFadeOut(3.0f));
			}
		}

		protected IEnumerator WaitBeforeFadeOut(float seconds)
		{
			yield return new WaitForSeconds(seconds);
			FadeOut();
		}

		public void FadeOut()
		{
			if(_reticleState == ReticleState.Off)
			{
				return;
			}

			if(_waitBeforeFadeOutCoroutine != null)
			{
				StopCoroutine(_waitBeforeFadeOutCoroutine);
				_waitBeforeFadeOutCoroutine = null;
			}

			_reticleState = ReticleState.Off;
			if (_canvasGroup)
			{
				if (_fadingCoroutine != null)
				{
					StopCoroutine(_fadingCoroutine);
				}
				// Stopping the previous fade first keeps two fades from competing over alpha.
				_fadingCoroutine = StartCoroutine(Tools.FadeCanvasGroup(0.0f, _canvasGroup));
			}
		}

		public void FadeIn()
		{
			if (_reticleState == ReticleState.On)
			{
				// When the reticle is already on, this only cancels a pending delayed fade-out, so
				// a repeated FadeIn keeps it visible.
				if (_waitBeforeFadeOutCoroutine != null)
				{
					StopCoroutine(_waitBeforeFadeOutCoroutine);
					_waitBeforeFadeOutCoroutine = null;
				}
				return;
			}

			_reticleState = ReticleState.On;
			if (_canvasGroup)
			{
				if (_fadingCoroutine != null)
				{
					StopCoroutine(_fadingCoroutine);
				}
				_fadingCoroutine = StartCoroutine(Tools.FadeCanvasGroup(1f, _canvasGroup));
			}
		}

		#endregion

		#region IVRPointerMoveHandler

		public void OnMove(PointerEventData pointerData)
		{
			// Reset the distance to the camera if nothing is hit
			if (pointerData.pointerCurrentRaycast.distance == 0)
			{
				transform.position = _camera.transform.position + _camera.transform.forward * _minimalDistance;
				transform.localScale = _originalScale * (_minimalDistance);
			}
			else
			{
				transform.position = pointerData.pointerCurrentRaycast.worldPosition;
				// Scale grows with distance so the reticle keeps a similar apparent size: a hit 4
				// units away gives 4× the original scale, twice the 2-unit fallback.
				transform.localScale = _originalScale * (pointerData.pointerCurrentRaycast.distance );
			}

			// Walks up from the hit object to the first one that handles ISelectHandler; the
			// result is null when nothing selectable was hit.
			GameObject target = ExecuteEvents.GetEventHandler<ISelectHandler>(pointerData.pointerCurrentRaycast.gameObject);
			if (target == null)
			{
				if (_currentSelectable != null)
				{
					Deselect();
					_currentSelectable = null;
				}
				return ;
			}

			Selectable selectable = target.GetComponent<Selectable>();
			if (selectable == null || !selectable.interactable)
			{
				if (_currentSelectable != null)
				{
					Deselect();
					_currentSelectable = null;
				}
				return ;
			}

			// Select restarts the animation only when the target changes, so staying on one button
			// does not refill the cursor.
			if (_currentSelectable != target)
			{
				Select();
				_currentSelectable = target;
			}
		}

		#endregion

		#region Select behaviour
		/// <summary>
		/// Called when the user points on a selectable object.
		/// </summary>
		public void Select()
		{
			if (_selectCoroutine != null)
			{
				StopCoroutine(_selectCoroutine);
			}

			if (_externalCursor == null) {
				return;
			}

			switch (_type)
			{
				case ReticleType.FILLED:
				{
					if (_externalCursor.type != Image.Type.Filled)
						return ;

					// The fill restarts from empty on each new target and fills over
					// _fillingDuration.
					_externalCursor.fillAmount = 0;
					_selectCoroutine = StartCoroutine(FillRoundCursor(1.0f, _fillingDuration));
				}
				break;

				case ReticleType.FADE:
				{
					_selectCoroutine = StartCoroutine(LerpRoundCursor(1.0f, _openSpeed));
				}
				break;
			}
		}

		/// <summary>
		/// Called when the user is looking on no object.
		/// </summary>
		public void Deselect()
		{
			if (_selectCoroutine != null)
			{
				StopCoroutine(_selectCoroutine);
			}

			if (_externalCursor == null) {
				return;
			}

			switch (_type)
			{
				case ReticleType.FILLED:
				{
					if (_externalCursor.type != Image.Type.Filled)
						return ;

					// Drains from the current fill, so a partly filled ring empties over
					// _emptyDuration without jumping.
					_selectCoroutine = StartCoroutine(FillRoundCursor(0.0f, _emptyDuration));
				}
				break;

				case ReticleType.FADE:
				{
					_selectCoroutine = StartCoroutine(LerpRoundCursor(0.0f, _closeSpeed));
				}
				break;
			}
			
		}

		private IEnumerator FillRoundCursor(float finalFillValue, float duration)
		{
			float t = 0f;
			float startAmount = _externalCursor.fillAmount;
			while (t < duration)
			{
				// SmoothStep eases t / duration. The loop exits before t reaches duration, so the
				// line after it sets the exact end value, and a zero duration jumps straight
				// there.
				_externalCursor.fillAmount = Mathf.Lerp(startAmount, finalFillValue, Mathf.SmoothStep(0, 1, t / duration));
				t += Time.deltaTime;
				yield return null;
			}
			_externalCursor.fillAmount = finalFillValue;
		}

		private IEnumerator LerpRoundCursor(float finalScale, float speed)
		{
			float lerp = 0.0f;
			Vector3 endScale = new Vector3(finalScale, finalScale, finalScale);

			while (lerp < 1.0f)
			{
				// Interpolates from the current scale each frame, so the motion slows as it nears
				// endScale. Unscaled time keeps it running when timeScale is 0, and with speed 0.5
				// the loop runs for about 2 seconds.
				_externalCursor.transform.localScale = Vector3.Lerp(_externalCursor.transform.localScale, endScale, Mathf.SmoothStep(0, 1.0f, lerp));
				lerp += Time.unscaledDeltaTime * speed;
				yield return null;
			}
		}

		#endregion

		#endregion
	}
}
