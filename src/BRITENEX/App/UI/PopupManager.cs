/*
 * Runs a single modal dialog. ShowPopup fills the texts, stores both actions and shows the panel.
 * Each button click goes through ClosePopup, which hides the panel and clears the stored actions
 * before running the action captured for that button. Awake wires the buttons and hides the panel,
 * so it must run before ShowPopup.
 */
using System;
using BRITENEX.Controls;
using BRITENEX.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace BRITENEX.App.UI
{
    /// <summary>
    /// One modal popup with an OK button and an optional cancel button, shown only when a cancel
    /// label is given. A button hides the popup, then runs its action.
    /// </summary>
    public class PopupManager : Singleton<PopupManager>
    {
        [SerializeField]
        private GameObject _popup;

        [SerializeField]
        private Text _title;

        [SerializeField]
        private Text _message;

        [SerializeField]
        private Button _okButton;

        [SerializeField]
        private Text _okLabel;

        [SerializeField]
        private Button _cancelButton;

        [SerializeField]
        private Text _cancelLabel;

        private Action _okAction;
        private Action _cancelAction;

        public bool IsShowingPopup { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            // The lambdas read the fields at click time, so a click runs the action stored by the
            // latest ShowPopup.
            _okButton.onClick.AddListener(() => ClosePopup(_okAction));
            _cancelButton.onClick.AddListener(() => ClosePopup(_cancelAction));
            _popup.SetActive(false);
        }

        public void ShowPopup(string title, string message, Action okAction, string okLabel,
            Action cancelAction = null, string cancelLabel = null)
        {
            _title.text = title;
            _message.text = message;
            _okAction = okAction;
            _okLabel.text = okLabel;
            _cancelAction = cancelAction;
            _cancelLabel.text = cancelLabel;
            // A null or empty label hides the cancel button even when a cancel action is passed.
            _cancelButton.gameObject.SetActive(!string.IsNullOrEmpty(cancelLabel));

            _popup.SetActive(true);
            IsShowingPopup = true;

            // With no current VR input module, the raycaster update is skipped.
            if (VRInputManager.CurrentInputModule)
                VRInputManager.CurrentInputModule.UpdateAllRaycasters(_popup);
        }

        private void ClosePopup(Action action)
        {
            _popup.SetActive(false);
            IsShowingPopup = false;
            // The fields are cleared before the action runs, so a popup opened by that action
            // keeps its own actions.
            _okAction = null;
            _cancelAction = null;

            // Run last, so an action may open another popup.
            if (action != null)
                action();
        }
    }
}
