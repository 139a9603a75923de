/*
 * Shows timed toast notifications for network events. NetworkManager and NetworkPlayer events call
 * CreateFriendNotification or CreateInviteNotification. Each of these builds a toast under _list
 * through CreateNotificationObj and then starts NotificationLife, which waits, fades the toast and
 * destroys it. _notifNumber counts toasts that are still up, and UpdateCollider enables the
 * MeshCollider only while that count is above zero. An invite toast starts its lifetime only when
 * clicked, and leaving the room or disabling the component removes every toast at once.
 */
using System.Collections;
using System.Collections.Generic;
using BRITENEX.App.Networking;
using BRITENEX.DataModel;
using BRITENEX.StateManager;
using BRITENEX.Utils;
using BRITENEX.Controls;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BRITENEX.App.UI;

namespace BRITENEX.App.UI
{
    public sealed class UINotification : UIBehaviour
    {
        #region Private Constants

        /// <summary>
        /// One shared wait object serves every toast. Reading LIFETIME, which is declared below,
        /// works because a const is a compile-time value.
        /// </summary>
        private static WaitForSeconds _wait = new WaitForSeconds(LIFETIME);

        private const float LIFETIME = 5f;
        private const string USER_PICTURE = "UserPicture";
        private const string USER_NAME = "UserName";
        private const string MESSAGE = "Message";
        private const string MASTER_ICON = "MasterIcon";
        private const string ICON = "Icon";


        public enum NotificationType
        {
            INVITE,
            INVITE_SENT,
            JOIN_ROOM,
            LEFT_ROOM,
            DECLINED,
            CLOSE_ROOM,
            NEW_MASTER,
            LOCAL_NEW_MASTER,
            MOVIE_STOPPED,
            MOVIE_SEEKED,
            MOVIE_PAUSE,
            MOVIE_PLAY,
            SUBTITLE_CHANGED,
            LANGUAGE_CHANGED
        }

        #endregion

        #region Serialize Fields

        [SerializeField]
        private GameObject _notificationPrefab;
        [SerializeField]
        private float _fadeSpeed = 0.5f;
        [SerializeField]
        private Transform _list;
        /// <summary>
        /// Indexes 0 to 4, 6 and 7 are read, so the array needs at least eight sprites.
        /// </summary>
        [SerializeField]
        private Sprite[] _notificationIcons;

        #endregion

        #region Private Members

        /// <summary>
        /// Both lists are only appended to here and never emptied, so ClearAllNotifications walks
        /// every toast and coroutine ever created.
        /// </summary>
        private List<Coroutine> _notifCoroutines;
        private List<GameObject> _notifGameObjects;

        private MeshCollider _meshCollider;

        /// <summary>
        /// Rises when a toast is created and falls when its fade finishes.
        /// </summary>
        private int _notifNumber;

        #endregion

        #region Private Methods

        private void Awake()
        {
            base.Awake();

            _notifCoroutines = new List<Coroutine>();
            _notifGameObjects = new List<GameObject>();
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Listeners exist only while the component is enabled, so a disabled panel gets no
            // toasts. OnDisable removes the same handlers and clears the display.
            NetworkManager.Instance.OnNotifyFriend.AddListener(CreateFriendNotification);
            NetworkManager.Instance.OnNotifyInvitation.AddListener(CreateInviteNotification);

            NetworkManager.Instance.OnNetworkLeftRoom.AddListener(ClearAllNotifications);
            NetworkManager.Instance.OnNetworkJoinedRoom.AddListener(UpdateCollider);

            NetworkPlayer.OnNotify.AddListener(CreateFriendNotification);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            // Removing the NetworkManager listeners is skipped when Instance is null. The
            // NetworkPlayer listener is always removed.
            if (NetworkManager.Instance != null)
            {
                NetworkManager.Instance.OnNotifyFriend.RemoveListener(CreateFriendNotification);
                NetworkManager.Instance.OnNotifyInvitation.RemoveListener(CreateInviteNotification);

                NetworkManager.Instance.OnNetworkLeftRoom.RemoveListener(ClearAllNotifications);
                NetworkManager.Instance.OnNetworkJoinedRoom.RemoveListener(UpdateCollider);
            }

            NetworkPlayer.OnNotify.RemoveListener(CreateFriendNotification);
            ClearAllNotifications();

        }

        /// <summary>
        /// Refreshes the raycasters on the parent, then switches the collider to match the count.
        /// For example, with two toasts up and one faded the count is 1 and the collider stays on.
        /// A count at or below zero is reset to 0 and the collider turns off.
        /// </summary>
        void UpdateCollider()
        {
            if (VRInputManager.CurrentInputModule)
            {
                VRInputManager.CurrentInputModule.UpdateAllRaycasters(transform.parent.gameObject);
            }

            if (_meshCollider == null)
            {
                _meshCollider = GetComponent<MeshCollider>();
            }

            if (_meshCollider == null)
            {
                return;
            }

            if (_notifNumber <= 0)
            {
                _notifNumber = 0;
                _meshCollider.enabled = false;

                return;
            }

            _meshCollider.enabled = true;
        }


        void ClearAllNotifications()
        {
            // The count is reset before UpdateCollider, so the collider turns off right away. The
            // coroutines are stopped, so their decrements and Destroy calls never run.
            _notifNumber = 0;
            UpdateCollider();

            if (_notifCoroutines != null && _notifCoroutines.Count > 0)
            {
                foreach (Coroutine coroutine in _notifCoroutines)
                {
                    StopCoroutine(coroutine);
                }
            }

            if (_notifGameObjects != null)
            {
                foreach (GameObject go in _notifGameObjects)
                {
                    Destroy(go);
                }
            }

        }

        private Transform CreateNotificationObj(NotificationType type)
        {
            // The count goes up before the toast exists, so the collider is already on when it
            // appears.
            _notifNumber++;
            UpdateCollider();

            GameObject go = Instantiate(_notificationPrefab);

            Button btn = go.GetComponent<Button>();
            // The button is disabled by default. Only INVITE toasts turn it on.
            btn.enabled = false;

            go.SetActive(true);
            go.transform.SetParent(_list);

            RectTransform trans = go.GetComponent<RectTransform>();
            trans.localScale = Vector3.one;
            trans.localPosition = Vector3.zero;
            trans.localRotation = Quaternion.identity;

            // The prefab must have a child named UserPicture, and under it Message and Icon.
            // Transform.Find returns null for a missing name, which makes the following lines
            // throw.
            Transform userPic = go.transform.Find(USER_PICTURE);

            userPic.Find(MESSAGE).GetComponent<Text>().text = GetMessageFromNotificationType(type);
            Sprite icon = GetIconFromNotificationType(type);
            Image iconImage = userPic.Find(ICON).GetComponent<Image>();
            iconImage.sprite = icon;

            // Types with no icon case, such as NEW_MASTER and LOCAL_NEW_MASTER, get null, and the
            // empty image is hidden.
            if(icon == null)
            {
                iconImage.enabled = false;
            }


            _notifGameObjects.Add(go);
            // Returns the UserPicture child. Its parent is the toast root, which carries the
            // Button and CanvasGroup used by the callers.
            return userPic;
        }

        /// <summary>
        /// LOCAL_NEW_MASTER shows the local user. Every other type reads friend, so callers must
        /// pass a non-null friend despite the default of null.
        /// </summary>
        public void CreateFriendNotification(NotificationType type, Friend friend = null)
        {
            Transform userPic = CreateNotificationObj(type);

            if (type == NotificationType.LOCAL_NEW_MASTER)
            {
                userPic.Find(MASTER_ICON).gameObject.SetActive(NetworkManager.Instance.User.IsMaster);

                userPic.Find(USER_NAME).GetComponent<Text>().text = NetworkManager.Instance.User.FullName;
                userPic.GetComponent<Image>().sprite = NetworkManager.Instance.User.Picture;
            }
            else
            {
                userPic.Find(MASTER_ICON).gameObject.SetActive(friend.IsMaster);

                userPic.Find(USER_NAME).GetComponent<Text>().text = friend.FullName;
                userPic.GetComponent<Image>().sprite = friend.Picture;
            }

            // Stored so that ClearAllNotifications can stop the fade early.
            _notifCoroutines.Add(StartCoroutine(NotificationLife(userPic.parent.gameObject.GetComponent<CanvasGroup>())));

        }

        /// <summary>
        /// Invitation is read right away, so it must not be null.
        /// </summary>
        private void CreateInviteNotification(NotificationType type, Invitation invitation = null)
        {
            Transform userPic = CreateNotificationObj(type);

            userPic.Find(MASTER_ICON).gameObject.SetActive(invitation.Sender.IsMaster);
            userPic.Find(USER_NAME).GetComponent<Text>().text = invitation.Sender.FullName;
            userPic.GetComponent<Image>().sprite = invitation.Sender.Picture;

            CanvasGroup canvasGroup = userPic.parent.gameObject.GetComponent<CanvasGroup>();

            // An INVITE toast does not expire. It stays up, and keeps the count raised, until it
            // is clicked, and only the click starts its fade.
            if (type == NotificationType.INVITE)
            {
                Button btn = userPic.parent.gameObject.GetComponent<Button>();
                btn.enabled = true;
                btn.onClick.AddListener(() =>
                {
                    OnInvitationClicked(invitation);
                    _notifCoroutines.Add(StartCoroutine(NotificationLife(canvasGroup)));
                });
            }
            else
            {
                _notifCoroutines.Add(StartCoroutine(NotificationLife(canvasGroup)));
            }
        }

        /// <summary>
        /// The text is meant to follow the sender's name on the toast. Unlisted types return a
        /// fallback string.
        /// </summary>
        private string GetMessageFromNotificationType(NotificationType type)
        {
            switch (type)
            {
                case NotificationType.INVITE:
                    return "wants you to join a room";
                case NotificationType.INVITE_SENT:
                    return "will answer your invitation";
                case NotificationType.JOIN_ROOM:
                    return "has joined your room";
                case NotificationType.LEFT_ROOM:
                    return "has left your room";
                case NotificationType.DECLINED:
                    return "has declined your invitation";
                case NotificationType.CLOSE_ROOM:
                    return "has closed the room";
                case NotificationType.NEW_MASTER:
                case NotificationType.LOCAL_NEW_MASTER:
                    return "is the new master";
                case NotificationType.LANGUAGE_CHANGED:
                    return "has changed the movie language";
                case NotificationType.SUBTITLE_CHANGED:
                    return "has changed the movie subtitles";
                case NotificationType.MOVIE_STOPPED:
                    return "has stopped the stream";
                case NotificationType.MOVIE_PAUSE:
                    return "has paused the movie";
                case NotificationType.MOVIE_PLAY:
                    return "has played the movie";
                case NotificationType.MOVIE_SEEKED:
                    return "has seeked the movie";
                default:
                    return "oups notification type unknown !?";
            }
        }

        private Sprite GetIconFromNotificationType(NotificationType type)
        {
            switch (type)
            {
                case NotificationType.INVITE:
                    return _notificationIcons[1];
                case NotificationType.INVITE_SENT:
                    return _notificationIcons[6];
                case NotificationType.JOIN_ROOM:
                    return _notificationIcons[2];
                case NotificationType.LEFT_ROOM:
                    return _notificationIcons[3];
                case NotificationType.DECLINED:
                case NotificationType.CLOSE_ROOM:
                    return _notificationIcons[4];
                case NotificationType.MOVIE_STOPPED:
                    return _notificationIcons[0];
                case NotificationType.MOVIE_SEEKED:
                case NotificationType.MOVIE_PAUSE:
                case NotificationType.MOVIE_PLAY:
                case NotificationType.SUBTITLE_CHANGED:
                case NotificationType.LANGUAGE_CHANGED:
                    return _notificationIcons[7];
                default:
                    return null;
            }
        }

        /// <summary>
        /// Waits LIFETIME seconds, then lowers alpha by fixedDeltaTime * _fadeSpeed each rendered
        /// frame. With 0.02 and 0.5 that is 0.01 per frame, so about 100 frames, and the fade time
        /// depends on frame rate.
        /// </summary>
        IEnumerator NotificationLife(CanvasGroup canvasGroup)
        {
            yield return _wait;

            float lerp = 0f;
            while (lerp < 1f)
            {
                canvasGroup.alpha = 1f - lerp;
                lerp += Time.fixedDeltaTime * _fadeSpeed;
                yield return null;
            }

            // The count and collider are updated before the toast root is destroyed.
            _notifNumber--;
            UpdateCollider();

            Destroy(canvasGroup.gameObject);
        }


        /// <summary>
        /// Hands the invitation to the invite answer state before pushing that state, so the state
        /// has the invitation when it opens.
        /// </summary>
        private void OnInvitationClicked(Invitation invitation)
        {
            Singleton<UISceneManager>.Instance.InviteAnswerState.Invitation = invitation;
            StateManager.StateManager.Instance.PushState(Singleton<UISceneManager>.Instance.InviteAnswerState);
        }
        #endregion
    }
}
