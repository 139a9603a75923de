/*
 * Turns an integer selection into a MovieSource and raises OnMovieSourceSelected. When the active
 * input module is a laser pointer, Start also stops raycast hits on child images named "Image" and
 * child texts named "Text". Other children keep their raycast settings.
 */
using System;
using BRITENEX.App.MovieDataSource;
using BRITENEX.Controls;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BRITENEX.App.UI
{
    public sealed class UIMovieSourceManager : UIBehaviour
    {
        public Button LocalSource;
        public Button ThreeSixtySource;

        #region Public Events

        public event Action<MovieSource> OnMovieSourceSelected;

        #endregion

        #region Callbacks 

        protected override void Start()
        {
            base.Start();

            // The name match is exact, so only children named exactly "Image" or "Text" stop
            // receiving raycasts.
            if (VRInputManager.CurrentInputModule is BaseLaserPointerInputModule)
            {
                var imgs = transform.GetComponentsInChildren<Image>();
                foreach (var img in imgs)
                {
                    if (img.name == "Image")
                    {
                        img.raycastTarget = false;
                    }
                }

                var texts = transform.GetComponentsInChildren<Text>();
                foreach (var text in texts)
                {
                    if (text.name == "Text")
                    {
                        text.raycastTarget = false;
                    }
                }
            }
        }

        #endregion

        #region Public Methods

        public void OnApiSourceChanged(int value)
        {
            // The same error is logged whether the value matches no MovieSource member, for
            // example 99, or nobody has subscribed to the event.
            if (OnMovieSourceSelected != null && Enum.IsDefined(typeof(MovieSource), value))
                OnMovieSourceSelected((MovieSource)value);
            else
                UnityEngine.Debug.LogError("Please select a MovieSource.");
        }

        #endregion
    }
}
