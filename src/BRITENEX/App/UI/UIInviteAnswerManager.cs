/*
 * Shows the sender name, sender picture and message of one invitation, and reports accept or
 * decline clicks to listeners together with that invitation. The Invitation setter stores the
 * invitation and fills the widgets. The button listeners added in Awake read the stored field when
 * clicked, not when added, so a later assignment changes what both events carry.
 */
using BRITENEX.DataModel;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BRITENEX.App.UI
{
    public sealed class UIInviteAnswerManager : UIBehaviour
    {
        #region Serialize Fields

        [SerializeField]
        private Text _messageText;

        [SerializeField]
        private Text _friendNameText;

        [SerializeField]
        private Image _friendPicture;

        [SerializeField]
        private Button _acceptButton;

        [SerializeField]
        private Button _declineButton;

        #endregion

        public class ResponseEvent : UnityEngine.Events.UnityEvent<Invitation> { }

        #region Private Members

        private Invitation _invitation;

        #endregion

        #region Public Members

        public ResponseEvent OnAccept = new ResponseEvent();
        public ResponseEvent OnDecline = new ResponseEvent();

        public Invitation Invitation
        {
            set
            {
                // The setter reads Sender and all three widgets, so a null invitation or an
                // unassigned widget throws a NullReferenceException before the display is
                // complete.
                _invitation = value;
                _friendNameText.text = _invitation.Sender.FullName;
                _friendPicture.sprite = _invitation.Sender.Picture;
                _messageText.text = _invitation.Message;
            }
        }

        #endregion

        #region Protected Methods

        protected override void Awake()
        {
            // A click that comes before any invitation has been assigned invokes the event with
            // null.
            _acceptButton.onClick.AddListener(() => OnAccept.Invoke(_invitation));
            _declineButton.onClick.AddListener(() => OnDecline.Invoke(_invitation));
        }

        #endregion

    }
}
