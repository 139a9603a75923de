/*
 * Shows the current movie's subtitle tracks in a UI grid as toggles, with a leading NONE entry,
 * and switches the player's subtitles when a toggle turns on. PopulateSubtitles builds
 * SubtitleItem entries that carry an ID and the shared ToggleGroup, then rebuilds the grid. Each
 * item wires its toggle and label when attached to a prefab and unwires them when detached.
 */
using System;
using BRITENEX.App.FileExplorer.UI;
using BRITENEX.DataModel;
using BRITENEX.App.Managers;
using BRITENEX.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BRITENEX.App.UI
{
    public class SubtitlesManager : MonoBehaviour
    {
        /// <summary>
        /// Grid entry for one subtitle choice. ID is the track's index in the movie's list, or -1
        /// for no subtitles, in which case Subtitle is null.
        /// </summary>
        public class SubtitleItem : UIGridItem
        {
            public Subtitle Subtitle;
            public ToggleGroup ToggleGroup;
            public int ID;

            #region ItemInterface

            public override void ReloadItem()
            {
            }

            /// <summary>
            /// Unhooks the toggle from the group and from this item's listener and blanks the
            /// label, so a reused prefab stops reacting for the previous item.
            /// </summary>
            public override void OnBeforeDetachPrefab()
            {
                Toggle toggle = GameObject.GetComponentInChildren<Toggle>();
                if (toggle != null)
                {
                    toggle.group = null;
                    toggle.onValueChanged.RemoveListener(OnToggleValueChanged);
                }
                Text txt = GameObject.GetComponentInChildren<Text>();
                if (txt) txt.text = string.Empty;
            }

            public override void OnAfterAttachPrefab()
            {
                Toggle toggle = GameObject.GetComponentInChildren<Toggle>();
                if (toggle != null)
                {
                    // isOn is set before the listener is added, so marking the current track as
                    // selected does not call SetSubtitles again.
                    toggle.isOn = ID == MoviePlayerManager.Instance.GetCurrentMovie().CurrentSubsID;
                    toggle.group = ToggleGroup;
                    toggle.onValueChanged.AddListener(OnToggleValueChanged);
                }

                if (ID == -1)
                    GameObject.GetComponentInChildren<Text>().text = "NONE";
                else
                    GameObject.GetComponentInChildren<Text>().text = string.IsNullOrEmpty(Subtitle.Text) 
                        ? $"Sub {ID}" 
                        : Subtitle.Text;
            }

            public void OnToggleValueChanged(bool value)
            {
                // Only the newly chosen toggle acts here; the false call fired when the group
                // turns the old toggle off is ignored.
                if (value)
                {
                    Debug.LogFormat("[SubtitleManager] Set Sub : {0}", ID);
                    MoviePlayerManager.Instance.SetSubtitles(ID);
                }
            }

            #endregion
        }

        [SerializeField]
        private UIGrid _subList;
        [SerializeField]
        private ToggleGroup _toggleGroup;

        public void PopulateSubtitles()
        {
            Movie movie = Singleton<MoviePlayerManager>.Instance.GetCurrentMovie();
            if (movie == null) return;
            Debug.LogFormat("[SubtitleManager] Sub Count : {0}", movie.Subtitles.Count);
            // Added ahead of the tracks, with ID -1 and the label NONE.
            _subList.Items.Add(new SubtitleItem()
            {
                Subtitle = null,
                ToggleGroup = _toggleGroup,
                ID = -1
            });
            foreach (var sub in movie.Subtitles)
            {
                // ID is the track's position in the list: the third subtitle gets ID 2 and, if its
                // text is empty, the label "Sub 2".
                _subList.Items.Add(new SubtitleItem()
                {
                    Subtitle = sub,
                    ToggleGroup = _toggleGroup,
                    ID = movie.Subtitles.IndexOf(sub)
                });
            }
            _subList.Rebuild();
        }

        public void Clear()
        {
            _subList.Clear();
        }
    }
}
