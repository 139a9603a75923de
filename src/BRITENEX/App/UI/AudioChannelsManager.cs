/*
 * Lists the current movie's video tracks in a grid as grouped toggles and switches the player to
 * the track the viewer turns on. PopulateTracksData appends one item per Video and then rebuilds
 * the grid. It does not empty the grid first, so Clear must be called before filling it again.
 * Each TrackItem binds its toggle and label when the grid attaches a prefab and unbinds them on
 * detach.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using BRITENEX.Controls;
using BRITENEX.Utils;
using BRITENEX.DataModel;
using BRITENEX.App.FileExplorer.UI;
using BRITENEX.App.Managers;

namespace BRITENEX.App.UI
{
    public class AudioChannelsManager : MonoBehaviour
    {
        [SerializeField] private ToggleGroup _toggleGroup;
        [SerializeField] private UIGrid _trackList;

        public void OnEnable()
        {
            // Refreshes the VR raycasters each time the panel is enabled, so pointers can reach
            // the toggles.
            VRInputManager.CurrentInputModule.UpdateAllRaycasters();
        }

        public void PopulateTracksData()
        {
            Movie currentMovie = MoviePlayerManager.Instance.GetCurrentMovie();

            // With no current movie, the grid is left unchanged.
            if (currentMovie == null)
            {
                return;
            }

            foreach (Video video in currentMovie.Videos)
            {
                _trackList.Items.Add(new TrackItem
                {
                    ToggleGroup = _toggleGroup,
                    Video = video
                });
            }

            _trackList.Rebuild();
        }

        public void Clear()
        {
            _trackList.Clear();
        }

        public class TrackItem : UIGridItem
        {
            public ToggleGroup ToggleGroup;
            public Video Video;

            public override void ReloadItem()
            {
            }

            public override void OnBeforeDetachPrefab()
            {
                // Detaching releases the group and the handler, so a reused prefab carries nothing
                // over from this video.
                var toggle = GameObject.GetComponentInChildren<Toggle>();
                if (toggle != null)
                {
                    toggle.group = null;
                    toggle.onValueChanged.RemoveListener(OnToggleValueChanged);
                }

                var text = GameObject.GetComponentInChildren<Text>();
                if (text)
                {
                    text.text = string.Empty;
                }
            }

            public override void OnAfterAttachPrefab()
            {
                var toggle = GameObject.GetComponentInChildren<Toggle>();
                if (toggle != null)
                {
                    // isOn is set before the handler is attached, so marking the playing track
                    // does not call SetTrack.
                    toggle.isOn = Video == MoviePlayerManager.Instance.GetCurrentMovie().CurrentVideo;
                    toggle.group = ToggleGroup;
                    toggle.onValueChanged.AddListener(OnToggleValueChanged);
                }

                var text = GameObject.GetComponentInChildren<Text>();
                if (text != null)
                {
                    // display language code, and keep track id if language code is null
                    text.text = string.IsNullOrEmpty(Video.LanguageCode) ? $"Track {Video.ID}" : Video.LanguageCode;
                }
            }

            private void OnToggleValueChanged(bool val)
            {
                // Only turning a toggle on acts; the group switching the previous toggle off
                // reports false, which is ignored.
                if (val)
                {
                    Debug.LogFormat("Video : {0}, {1}", Video.ID, Video.LanguageCode);
                    MoviePlayerManager.Instance.SetTrack((int) Video.ID);
                }
            }
        }
    }
}
