/*
 * Shows the signed-in user's name and picture on a canvas, plus a toggle-driven popup button that
 * logs out a Facebook-authenticated user or starts Facebook login otherwise. It follows
 * NetworkManager. The canvas stays hidden and non-interactive until authentication, is filled from
 * NetworkManager.User on success, and on an authentication error shows a popup through
 * PopupManager and becomes usable again. The popup's label and color are set both when user data
 * arrives and whenever the toggle opens it, so they match the current login type.
 */
using BRITENEX.App.Networking;
using BRITENEX.App.UserDataSource;
using BRITENEX.DataModel;
using BRITENEX.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace BRITENEX.App.UI {

    [RequireComponent(typeof(Canvas))]
	[RequireComponent(typeof(CanvasGroup))]
	public sealed class UIUserPanel : MonoBehaviour {

		#region Private Variables

		// serialized
		[SerializeField]
		private GameObject _popUpPanel;
		[SerializeField]
		private Text _userName;
		[SerializeField]
		private Image _userPicture;
		[SerializeField]
		private Toggle _toggle;
		[SerializeField]
		private Image _arrowGraphic;
		[SerializeField]
		private Sprite _arrowSpriteOn;
		[SerializeField]
		private Sprite _arrowSpriteOff;


		private Canvas _canvas;
		private CanvasGroup _canvasGroup;
		private Text _popupText;
		private Image _popupBackground;
		/// <summary>
		/// Sprite assigned to the picture in the scene, kept as the fallback for users without a
		/// picture.
		/// </summary>
		private Sprite _emptyPictureProfile;

		private const string POPUP_NAME_LOGIN = "Log in to Facebook";
		private const string POPUP_NAME_LOGOUT = "Sign out";

		private Color _normalColor;

		#endregion

		////////////////////////////////////////////////////////////////////////////
		#region Public Variables
		////////////////////////////////////////////////////////////////////////////
		private Color FB_COLOR = new Color32(59, 89, 152, 255);
		private Color DISCONNECT_COLOR = new Color32(209, 10, 67, 255);

		// is the panel interactable by user
		public bool interactable
		{
			get { return _canvasGroup.interactable; }
			set {
				// Raycast blocking follows interactable, so a non-interactable panel also lets
				// pointer events pass to whatever is behind it.
				_canvasGroup.interactable = value;
				_canvasGroup.blocksRaycasts = value;
			}
		}

		#endregion

		////////////////////////////////////////////////////////////////////////////
		#region Unity native methods
		////////////////////////////////////////////////////////////////////////////
		void Awake()
		{
			_canvasGroup = GetComponent<CanvasGroup>();
			_canvas = GetComponent<Canvas>();

			_popupText = _popUpPanel.GetComponentInChildren<Text>();
			_popupBackground = _popUpPanel.GetComponent<Image>();
			// Must be captured before any PopulateUserData call replaces the sprite.
			_emptyPictureProfile = _userPicture.sprite;

			// Starts with the popup closed and the arrow in its off state.
			TogglePanel(false);
			_toggle.onValueChanged.AddListener(OnTogglePanelChanged);
		}

		void Start()
		{
			// Start runs after OnEnable, so an already-authenticated user has been shown by now;
			// otherwise the panel stays hidden until an authentication event arrives.
			if (!Singleton<NetworkManager>.Instance.IsAuthenticated) {
				_canvasGroup.alpha = 0;
				_canvasGroup.interactable = false;
				_canvasGroup.blocksRaycasts = false;

				_canvas.enabled = false;
			}
		}

		void OnEnable()
		{
			if (_popUpPanel != null) {
				_popUpPanel.GetComponent<Button>().onClick.AddListener(OnPopupClicked);
			}

			if (Singleton<NetworkManager>.Instance.IsAuthenticated) {
				// Covers authentication that finished before this panel was enabled, which the
				// listener added next would miss.
				OnAuthenticated();
			}
			Singleton<NetworkManager>.Instance.OnAuthenticated.AddListener(OnAuthenticated);
			Singleton<NetworkManager>.Instance.OnAuthenticationError.AddListener(OnAuthenticationError);
		}

		void OnDisable()
		{
			// Hidden on disable, and OnAuthenticated enables it again.
			_canvas.enabled = false;

			if (_popUpPanel != null) {
				_popUpPanel.GetComponent<Button>().onClick.RemoveListener(OnPopupClicked);
				TogglePanel(false);
			}

			// The listeners are removed only while a NetworkManager instance is available.
			if (Singleton<NetworkManager>.Instance) {
				Singleton<NetworkManager>.Instance.OnAuthenticated.RemoveListener(OnAuthenticated);
				Singleton<NetworkManager>.Instance.OnAuthenticationError.RemoveListener(OnAuthenticationError);
			}
		}

		#endregion

		////////////////////////////////////////////////////////////////////////////
		#region Public methods
		////////////////////////////////////////////////////////////////////////////
		private void OnAuthenticated()
		{
			_canvas.enabled = true;
			PopulateUserData(Singleton<NetworkManager>.Instance.User);
		}

		private void OnAuthenticationError(UserDataError err)
		{
			Debug.Log("[UIUserPanel] OnAuthenticationError()");
			_canvas.enabled = true;

			Singleton<PopupManager>.Instance.ShowPopup(err.Title, err.Message, null , "OK", null);

			// Closes the popup, then forces the panel visible and interactive, undoing the hidden
			// state Start gives unauthenticated users.
			TogglePanel(false);

            _canvasGroup.alpha = 1f;
            _canvasGroup.interactable = true;
            _canvasGroup.blocksRaycasts = true;
        }

		private void OnNetworkDisconnected()
		{
			_canvas.enabled = false;
		}

		#endregion

		////////////////////////////////////////////////////////////////////////////
		#region Private methods
		////////////////////////////////////////////////////////////////////////////

		public void TogglePanel(bool active)
		{
			_popUpPanel.SetActive(active);
			_arrowGraphic.sprite = (active ? _arrowSpriteOn : _arrowSpriteOff);
		}

		private void OnPopupClicked()
		{
			if (Singleton<NetworkManager>.Instance.IsFBAuthenticated) {
				Singleton<NetworkManager>.Instance.LogOut();
			} else {
				Singleton<NetworkManager>.Instance.Authenticate(User.AuthenticationType.Facebook);
			}

			// The popup closes after either action, and TogglePanel also resets the arrow sprite.
			TogglePanel(false);
		}

		private void OnTogglePanelChanged(bool val)
		{
			// Only opening refreshes the label and color; closing just hides the popup.
			if (val) {
				if (_popupText != null)
				{
					if (Singleton<NetworkManager>.Instance.IsFBAuthenticated) {
						_popupText.text = POPUP_NAME_LOGOUT;
						_popupBackground.color = DISCONNECT_COLOR;
					} else {
						_popupText.text = POPUP_NAME_LOGIN;
						_popupBackground.color = FB_COLOR;
					}
				}
			}

			TogglePanel(val);
		}

		private void PopulateUserData(User userData)
		{
			// Users not signed in through Facebook see a prompt instead of a name.
			_userName.text = (Singleton<NetworkManager>.Instance.IsFBAuthenticated ? userData.FullName : "Connect with friends");

			if (userData.Picture != null) {
				_userPicture.sprite = userData.Picture;
			} else {
				_userPicture.sprite = _emptyPictureProfile;
			}

			if (_popupText != null) {
				if (Singleton<NetworkManager>.Instance.IsFBAuthenticated) {
					_popupText.text = POPUP_NAME_LOGOUT;
					_popupBackground.color = DISCONNECT_COLOR;
				} else {
					_popupText.text = POPUP_NAME_LOGIN;
					_popupBackground.color = FB_COLOR;
				}
			}

			_canvasGroup.alpha = 1f;
			_canvasGroup.interactable = true;
			_canvasGroup.blocksRaycasts = true;
		}

		#endregion

	}
}
