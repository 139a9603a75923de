/*
 * Extends the standard movie player with a settings panel and a language panel, one open at a time
 * through the buttons, plus audio-track and subtitle managers that are refilled for each movie.
 * Opening a panel registers the player for short back-button presses; a short press closes both
 * panels and unregisters it.
 */
using BRITENEX.App.Controls;
using BRITENEX.App.UI.Settings;
using BRITENEX.Controls;
using BRITENEX.DataModel;
using BRITENEX.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace BRITENEX.App.UI
{
	public class UIBriteNexMoviePlayer : UIStandardMoviePlayer, IBackButtonHandler
	{
		[SerializeField] private AudioChannelsManager _audioChannelsManager;
		[SerializeField] private SubtitlesManager _subtitlesManager;

		[SerializeField] private Button _settingsButton;
		[SerializeField] private Button _languageButton;

		[Header("Panels")]
		[SerializeField] private GameObject _languagePanel;
		[SerializeField] private GameObject _settingsPanel;
		public AudioChannelsManager AudioChannelsManager
		{
			get { return _audioChannelsManager; }
		}

		public SubtitlesManager SubtitlesManager
		{
			get { return _subtitlesManager; }
		}

		protected override void Awake()
		{
			base.Awake();

			_settingsButton.onClick.AddListener(delegate
			{
				// Toggling one panel always closes the other, and registration follows whether the
				// toggled panel ended up open.
				_settingsPanel.SetActive(!_settingsPanel.activeSelf);
				_languagePanel.SetActive(false);

				if (_settingsPanel.activeSelf)
					Singleton<BackButtonManager>.Instance.AddShortPressHandler(this);
				else
					Singleton<BackButtonManager>.Instance.RemoveShortPressHandler(this);
			});

			_languageButton.onClick.AddListener(delegate
			{
				_languagePanel.SetActive(!_languagePanel.activeSelf);
				_settingsPanel.SetActive(false);

				if (_languagePanel.activeSelf)
					Singleton<BackButtonManager>.Instance.AddShortPressHandler(this);
				else
					Singleton<BackButtonManager>.Instance.RemoveShortPressHandler(this);
			});

			// Panels start closed whatever their state in the scene.
			ClosePanels();
		}

		public void OnEnable()
		{
			base.OnEnable();

			// UpdateAllRaycasters is called here without an object, unlike the settings panels,
			// which pass their own.
			VRInputManager.CurrentInputModule.UpdateAllRaycasters();
		}

		public void ClosePanels()
		{
			_settingsPanel.SetActive(false);
			_languagePanel.SetActive(false);
		}

		public void PopulateData(Movie movie)
		{
			// Clearing first keeps the tracks and subtitles of the previous movie out of the
			// refreshed lists; the time already received stays.
			AudioChannelsManager.Clear();
			SubtitlesManager.Clear();

			base.PopulateData(movie);

			// Tracks and subtitles are filled only after the base has taken in the new movie.
			AudioChannelsManager.PopulateTracksData();
			SubtitlesManager.PopulateSubtitles();

		}

		public override void ClearData()
		{
			base.ClearData();

			AudioChannelsManager.Clear();
			SubtitlesManager.Clear();
		}

		public void OnShortPress()
		{
			ClosePanels();

			Singleton<BackButtonManager>.Instance.RemoveShortPressHandler(this);
		}
	}
}
