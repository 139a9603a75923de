/*
 * Shows subtitle text sent by the MoviePlayerManager. Each subtitle event enables the Text with
 * the new line, and a clear event hides and empties it. Awake starts it hidden, and the
 * subscriptions last only while the component is enabled.
 */
using BRITENEX.App.Managers;
using BRITENEX.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace BRITENEX.App.UI {

    public class UISubtitlesHandler : MonoBehaviour {

		#region Private Variables
		[SerializeField]
        private Text _text;
        #endregion

        #region Unity native methods
        private void Awake() {
			OnClearSubtitles();
		}

        private void OnEnable() {
			MoviePlayerManager.Instance.OnSubtitleEvent.AddListener(OnSubtitleArrived);
			MoviePlayerManager.Instance.OnClearSubtitlesEvent.AddListener(OnClearSubtitles);
		}

		private void OnDisable()
		{
			// The guard lets disabling run without error when no manager instance is left.
			if (Singleton<App.Managers.MoviePlayerManager>.Instance != null) {
				MoviePlayerManager.Instance.OnSubtitleEvent.RemoveListener(OnSubtitleArrived);
				MoviePlayerManager.Instance.OnClearSubtitlesEvent.RemoveListener(OnClearSubtitles);
			}
		}
        #endregion

        #region Private methods
        private void OnSubtitleArrived(string sub)
        {
            _text.enabled = true;
            _text.text = sub;
        }

        private void OnClearSubtitles()
        {
            _text.enabled = false;
            _text.text = string.Empty;
        }
        #endregion
    }
}
