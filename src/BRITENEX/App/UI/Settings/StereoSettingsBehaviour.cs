/*
 * Keeps three stereo-layout toggles and an inverted toggle in step with the current video's format
 * and the ScreenManager. SetupToggles reads the layout flags on enable and whenever the movie
 * player reports a movie ready. Switching a layout on through its toggle runs its setter, which
 * rewrites the layout flags and hands the new format to the screen manager. The inverted toggle
 * and its spacer show only for side-by-side or top-down.
 */
using BRITENEX.App.Managers;
using BRITENEX.Controls;
using BRITENEX.DataModel;
using BRITENEX.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace BRITENEX.App.UI.Settings
{
	public class StereoSettingsBehaviour : MonoBehaviour
	{
		[Header("Stereo Toggles")]
		[SerializeField] private Toggle _noStereoToggle;
		[SerializeField] private Toggle _sbsToggle;
		[SerializeField] private Toggle _topDownToggle;

		[Space]
		[SerializeField] private GameObject _spaceGameObject;
		[SerializeField] private Toggle _invertedStereoToggle;

		private bool _isNoStereo;
		private bool _isSbs;
		private bool _isTopDown;
		private bool _isInverted;

		public bool IsNoStereo
		{
			get { return _isNoStereo; }
			set
			{
				// Returning on an unchanged value stops the setter and the toggle listener, which
				// calls back into it when isOn changes, from looping.
				if (_isNoStereo == value)
				{
					return;
				}

				_isNoStereo = value;

				if (_noStereoToggle.isOn != _isNoStereo)
				{
					_noStereoToggle.isOn = _isNoStereo;
				}

				// Only switching on applies the format; switching off just records false, so the
				// format follows whichever layout was turned on.
				if (_isNoStereo)
				{
					UpdateVideoSettings();
				}
			}
		}

		public bool IsSbs
		{
			get { return _isSbs; }
			set
			{
				if (_isSbs == value)
				{
					return;
				}
				_isSbs = value;

				if (_sbsToggle.isOn != _isSbs)
				{
					_sbsToggle.isOn = _isSbs;
				}

				if (_isSbs)
				{
					UpdateVideoSettings();
				}
			}
		}

		public bool IsTopDown
		{
			get { return _isTopDown; }
			set
			{
				if (_isTopDown == value)
				{
					return;
				}
				_isTopDown = value;

				if (_topDownToggle.isOn != _isTopDown)
				{
					_topDownToggle.isOn = _isTopDown;
				}

				if (_isTopDown)
				{
					UpdateVideoSettings();
				}
			}
		}

		public bool IsInverted
		{
			get { return _isInverted; }
			set
			{
				if (_isInverted == value)
				{
					return;
				}
				_isInverted = value;

				if (_invertedStereoToggle.isOn != _isInverted)
				{
					_invertedStereoToggle.isOn = _isInverted;
				}

				// Inversion goes straight to the screen manager and leaves the video format
				// untouched.
				var screenManager = FindObjectOfType<ScreenManager>();
				if (screenManager)
				{
					screenManager.InverseSbs = _isInverted;
				}
			}
		}

		private bool IsInvertedToggleVisible
		{
			set
			{
				_invertedStereoToggle.gameObject.SetActive(value);
				_spaceGameObject.gameObject.SetActive(value);
			}
		}

		public void OnEnable()
		{
			var screenManager = FindObjectOfType<ScreenManager>();

			Singleton<MoviePlayerManager>.Instance.OnMovieReadyEvent.AddListener(SetupToggles);

			VRInputManager.CurrentInputModule.UpdateAllRaycasters(gameObject);

			// Without a screen manager the toggles get no listeners, though the movie-ready
			// listener is already added.
			if (!screenManager)
			{
				return;
			}

			// This runs before the listeners are added, so the isOn changes it makes apply no
			// format.
			SetupToggles();

			IsInverted = screenManager.InverseSbs;

			_noStereoToggle.onValueChanged.AddListener(delegate(bool value) { IsNoStereo = value; });
			_sbsToggle.onValueChanged.AddListener(delegate(bool value) { IsSbs = value; });
			_topDownToggle.onValueChanged.AddListener(delegate(bool value) { IsTopDown = value; });
			_invertedStereoToggle.onValueChanged.AddListener(delegate(bool value) { IsInverted = value; });
		}

		public void OnDisable()
		{
			Singleton<MoviePlayerManager>.Instance.OnMovieReadyEvent.RemoveListener(SetupToggles);

			_noStereoToggle.onValueChanged.RemoveAllListeners();
			_sbsToggle.onValueChanged.RemoveAllListeners();
			_topDownToggle.onValueChanged.RemoveAllListeners();

			// Setting false never reaches UpdateVideoSettings, so this clears fields and toggles
			// without changing the video format.
			IsSbs = false;
			IsTopDown = false;
			IsNoStereo = false;
			IsInvertedToggleVisible = false;
		}

		private void SetupToggles()
		{
			// Fields are written directly, bypassing the setters so no format is applied; SBS wins
			// when a video carries both flags.
			if (Singleton<MoviePlayerManager>.Instance.GetCurrentMovie() != null)
			{
				Video video = Singleton<MoviePlayerManager>.Instance.GetCurrentMovie().CurrentVideo;

				if (video.HasFlag(VideoFormat.FRR_SPHERICAL_SBS))
				{
					_isSbs = true;
					_sbsToggle.isOn = true;
					IsInvertedToggleVisible = true;
				}
				else if (video.HasFlag(VideoFormat.FRR_SPHERICAL_TOP_DOWN))
				{
					_isTopDown = true;
					_topDownToggle.isOn = true;
					IsInvertedToggleVisible = true;
				}
				else
				{
					_isNoStereo = true;
					_noStereoToggle.isOn = true;
					IsInvertedToggleVisible = false;
				}
			}
			else
			{
				//Default state
				_isNoStereo = true;
				_noStereoToggle.isOn = true;
				IsInvertedToggleVisible = false;
			}
		}

		public void UpdateVideoSettings()
		{
			IsInvertedToggleVisible = IsSbs || IsTopDown;

			// Requires a current movie, since GetCurrentMovie is used here without a check.
			Video video = Singleton<MoviePlayerManager>.Instance.GetCurrentMovie().CurrentVideo;

			VideoFormat videoFormat = video.VideoFormat;

			// Both layout flags are cleared and at most one is set back, so other format bits
			// survive; an SBS video switched to no stereo ends with neither flag.
			videoFormat &= ~VideoFormat.FRR_SPHERICAL_SBS;
			videoFormat &= ~VideoFormat.FRR_SPHERICAL_TOP_DOWN;

			if (IsSbs)
			{
				videoFormat |= VideoFormat.FRR_SPHERICAL_SBS;
			}
			else if (IsTopDown)
			{
				videoFormat |= VideoFormat.FRR_SPHERICAL_TOP_DOWN;
			}

			var screenManager = FindObjectOfType<ScreenManager>();
			if (screenManager)
			{
				screenManager.ChangeVideoFormat(videoFormat);
			}
		}
	}
}
