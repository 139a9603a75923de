/*
 * Lets the user choose one projection for the current video among standard, 180 and 360, and
 * writes that choice back to the screen. Each toggle's onValueChanged calls its property setter,
 * which stores the value, mirrors it to the toggle and, only when turning on, rebuilds the format
 * from the three fields in UpdateVideoSettings. SetupToggles reads the current video's flags when
 * the panel enables or a movie becomes ready, writing the fields directly so that showing the
 * loaded format does not push it back. OnDisable resets all three fields so the next setup starts
 * from false.
 */
using BRITENEX.App.Managers;
using BRITENEX.Controls;
using BRITENEX.DataModel;
using BRITENEX.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace BRITENEX.App.UI.Settings
{
	/// <summary>
	/// Same pattern as the stereo panel, for standard, 180 and 360 projection flags.
	/// </summary>
	public class VideoFormatSettingsBehaviour : MonoBehaviour
	{
		[Header("Stereo Toggles")]
		[SerializeField] private Toggle _standardToggle;
		[SerializeField] private Toggle _180Toggle;
		[SerializeField] private Toggle _360Toggle;

		
		private bool _isStandard;
		private bool _is180;
		private bool _is360;

		public bool IsStandard
		{
			get { return _isStandard; }
			set
			{
				// Equal values return early, which ends the loop where setting isOn fires
				// onValueChanged and calls this setter again with the same value.
				if (_isStandard == value)
				{
					return;
				}

				_isStandard = value;

				if (_standardToggle.isOn != _isStandard)
				{
					_standardToggle.isOn = _isStandard;
				}

				// Only the toggle turning on applies the format, so the one turning off in the
				// same change does not apply a stale combination.
				if (_isStandard)
				{
					UpdateVideoSettings();
				}
			}
		}

		public bool Is180
		{
			get { return _is180; }
			set
			{
				if (_is180 == value)
				{
					return;
				}
				_is180 = value;

				if (_180Toggle.isOn != _is180)
				{
					_180Toggle.isOn = _is180;
				}

				if (_is180)
				{
					UpdateVideoSettings();
				}
			}
		}

		public bool Is360
		{
			get { return _is360; }
			set
			{
				if (_is360 == value)
				{
					return;
				}
				_is360 = value;

				if (_360Toggle.isOn != _is360)
				{
					_360Toggle.isOn = _is360;
				}

				if (_is360)
				{
					UpdateVideoSettings();
				}
			}
		}

		public void OnEnable()
		{
			var screenManager = FindObjectOfType<ScreenManager>();

			// Subscribed before the screen manager check, so a later movie-ready event still
			// refreshes the toggles when this enable returns early.
			Singleton<MoviePlayerManager>.Instance.OnMovieReadyEvent.AddListener(SetupToggles);

			VRInputManager.CurrentInputModule.UpdateAllRaycasters(gameObject);

			if (!screenManager)
			{
				return;
			}

			SetupToggles();
			// Listeners are added after SetupToggles so that the initial toggle state is not
			// applied as a change.
			_standardToggle.onValueChanged.AddListener(delegate (bool value) { IsStandard = value; });
			_180Toggle.onValueChanged.AddListener(delegate(bool value) { Is180 = value; });
			_360Toggle.onValueChanged.AddListener(delegate(bool value) { Is360 = value; });

		}

		public void OnDisable()
		{
			Singleton<MoviePlayerManager>.Instance.OnMovieReadyEvent.RemoveListener(SetupToggles);

			_standardToggle.onValueChanged.RemoveAllListeners();
			_180Toggle.onValueChanged.RemoveAllListeners();
			_360Toggle.onValueChanged.RemoveAllListeners();

			// The listeners are already removed, so these false writes reach neither
			// UpdateVideoSettings nor the screen.
			Is180 = false;
			Is360 = false;
			IsStandard = false;
		}

		private void SetupToggles()
		{
			if (Singleton<MoviePlayerManager>.Instance && Singleton<MoviePlayerManager>.Instance.GetCurrentMovie() != null)
			{
				Video video = Singleton<MoviePlayerManager>.Instance.GetCurrentMovie().CurrentVideo;

				// 180 wins over 360 when both flags are set.
				if (video.HasFlag(VideoFormat.FRR_SPHERICAL_180))
				{

					_is180 = true;
					_180Toggle.isOn = true;
				}
				else if (video.HasFlag(VideoFormat.FRR_SPHERICAL_360))
				{
					_is360 = true;
					_360Toggle.isOn = true;
				}
				else
				{
					_isStandard = true;
					_standardToggle.isOn = true;
				}
			}
			else
			{
				//Default state
				_isStandard = true;
				_standardToggle.isOn = true;
			}
		}

		public void UpdateVideoSettings()
		{
			

			Video video = Singleton<MoviePlayerManager>.Instance.GetCurrentMovie().CurrentVideo;

			VideoFormat videoFormat = video.VideoFormat;

			// Clearing both projection bits leaves all other format flags untouched, and with
			// neither chosen the result is standard.
			videoFormat &= ~VideoFormat.FRR_SPHERICAL_360;
			videoFormat &= ~VideoFormat.FRR_SPHERICAL_180;

			// The branch order matches SetupToggles: 180 is tested before 360, so exactly one
			// projection bit, or none for standard, ends up set.
			if (Is180)
			{
				videoFormat |= VideoFormat.FRR_SPHERICAL_180;
			}
			else if (Is360)
			{
				videoFormat |= VideoFormat.FRR_SPHERICAL_360;
			}

			var screenManager = FindObjectOfType<ScreenManager>();
			if (screenManager)
			{
				screenManager.ChangeVideoFormat(videoFormat);
			}
		}
	}
}
