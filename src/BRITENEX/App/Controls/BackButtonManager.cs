using System.Collections.Generic;
using BRITENEX.Utils;
using UnityEngine;

namespace BRITENEX.App.Controls
{
    /// <summary>
    /// Turns back presses (the UI back button, the controllers' back buttons, and a short press of
    /// the device back key) into one action. The last registered handler takes the press; with no
    /// handler, ButtonBack reads SHORT_PRESS for one frame, for the UI to step back.
    /// </summary>
    public class BackButtonManager : Singleton<BackButtonManager>
    {
        public enum BackButtonAction
        {
            NONE,
            SHORT_PRESS
        }

        // A longer hold of the back key is the headset's own menu, not a back press.
        private const float SHORT_PRESS_MAX_DURATION = 0.75f;

        private readonly List<IBackButtonHandler> _shortPressHandlers = new List<IBackButtonHandler>();
        private bool _shortPressPending;
        private float _backKeyDownTime = -1f;

        public BackButtonAction ButtonBack { get; private set; }

        /// <summary>
        /// Puts the handler on top, moving it there if it was already registered.
        /// </summary>
        public void AddShortPressHandler(IBackButtonHandler handler)
        {
            _shortPressHandlers.Remove(handler);
            _shortPressHandlers.Add(handler);
        }

        public void RemoveShortPressHandler(IBackButtonHandler handler)
        {
            _shortPressHandlers.Remove(handler);
        }

        public void OnUIBackButtonClicked()
        {
            OnShortPress();
        }

        private void OnShortPress()
        {
            while (_shortPressHandlers.Count > 0)
            {
                IBackButtonHandler handler = _shortPressHandlers[_shortPressHandlers.Count - 1];
                Object handlerObject = handler as Object;
                // A handler destroyed without unregistering is dropped.
                if (!ReferenceEquals(handlerObject, null) && handlerObject == null)
                {
                    _shortPressHandlers.RemoveAt(_shortPressHandlers.Count - 1);
                    continue;
                }

                handler.OnShortPress();
                return;
            }

            _shortPressPending = true;
        }

        private void Update()
        {
            ButtonBack = _shortPressPending ? BackButtonAction.SHORT_PRESS : BackButtonAction.NONE;
            _shortPressPending = false;

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                _backKeyDownTime = Time.time;
            }

            if (Input.GetKeyUp(KeyCode.Escape) && _backKeyDownTime >= 0f)
            {
                if (Time.time - _backKeyDownTime < SHORT_PRESS_MAX_DURATION)
                    OnShortPress();
                _backKeyDownTime = -1f;
            }
        }
    }
}
