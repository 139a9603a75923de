/*
 * Shows a quit-room panel only while the app is in a private network room. While enabled, it
 * listens for the network manager's joined-room event. It shows or hides itself through its
 * CanvasGroup alpha and the quit button's interactable flag. The quit button sends the user to a
 * random public room.
 */
using BRITENEX.App.Networking;
using BRITENEX.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace BRITENEX.App.UI
{
    [RequireComponent(typeof(CanvasGroup))]
    public class UIRoom : MonoBehaviour
    {
        [SerializeField]
        private Button _quitRoom;

        private CanvasGroup _canvasGroup;

        private void Awake()
        {
            _canvasGroup = GetComponent<CanvasGroup>();

            // Hiding right away makes the button non-interactable while the public join is under
            // way; OnJoinRoom hides the panel again once that room is joined.
            _quitRoom.onClick.AddListener(() =>
            {
                NetworkManager.Instance.JoinRandomPublicRoom(null);
                Hide();
            });

            // Starts hidden until a private room is joined.
            Hide();
        }

        private void OnEnable()
        {
            NetworkManager.Instance.OnNetworkJoinedRoom.AddListener(OnJoinRoom);
        }

        private void OnDisable()
        {
            // The null check lets disabling run even when no manager instance exists.
            if (NetworkManager.Instance != null)
            {
                NetworkManager.Instance.OnNetworkJoinedRoom.RemoveListener(OnJoinRoom);
            }
        }

        public void Show()
        {
            _quitRoom.interactable = true;
            _canvasGroup.alpha = 1;
        }

        public void Hide()
        {
            _quitRoom.interactable = false;
            _canvasGroup.alpha = 0;
        }

        private void OnJoinRoom()
        {
            if (!NetworkManager.Instance.InPrivateRoom)
            {
                Hide();
                return;
            }
            Show();
        }
    }
}
