/*
 * Lets the user choose friends from the network user's friend list and invite them. Activation
 * builds one FriendCard per friend into the child UIList. Each card's toggle adds or removes its
 * Friend in a list shared with this state and rewrites the count and name texts. Update enables
 * the invite button only while the list is non-empty. A click sends the invitations and pops this
 * state, and leaving the state clears the selection and the cards and unbinds the click handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BRITENEX.DataModel;
using BRITENEX.App.UI;
using BRITENEX.App.Networking;
using BRITENEX.App.ImageManagement;
using BRITENEX.App.Model;
using BRITENEX.StateManager;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace BRITENEX.App.States {
	public class InviteState : UIState<UIBehaviour>
	{
		#region PROPERTIES
		[SerializeField] Text _countSelectedFriendsText;
		[SerializeField] Text _listSelectedFriendsText;
		[SerializeField] GameObject _infoNoFriend;
		[SerializeField] GameObject _infoSelection;
		[SerializeField] Button _inviteButton;

		private UIList _uiList;
		/// <summary>
		/// Shared by reference with every FriendCard, so the card toggles and the Update check here
		/// see the same list.
		/// </summary>
		List<Friend> _selectedFriends = new List<Friend>();
		#endregion

		#region METHODS

		/// <summary>
		/// Adds all the friends to the FriendCardList
		/// </summary>
		void PopulateFriendList()
		{
			// Clearing first keeps a repeated activation from appending a second set of cards.
			_uiList.Clear();

			// With no user, the list stays empty and neither info panel is changed.
			if (Utils.Singleton<NetworkManager>.Instance.User != null)
			{
				foreach (var friend in Utils.Singleton<NetworkManager>.Instance.User.Friends)
				{
					var friendListItem = new FriendCard
					{
						DataContext = friend,
						InviteBtn = _inviteButton,
						ParentBehaviour = this,
						SelectedFriends = _selectedFriends,
						ListNameSelectedFriends = _listSelectedFriendsText,
						CountSelectedFriends = _countSelectedFriendsText
					};

					_uiList.Items.Add(friendListItem);
				}

				// With zero friends, the selection hint is swapped for the no-friend message.
				if(Utils.Singleton<NetworkManager>.Instance.User.Friends.Count == 0)
				{
					_infoSelection.SetActive(false);
					_infoNoFriend.SetActive(true);
				}
				else 
				{
					_infoSelection.SetActive(true);
					_infoNoFriend.SetActive(false);
				}

				_uiList.Rebuild();
			}
		}

		public override void OnActivate()
		{ 
			BRITENEX.Controls.VRInputManager.CurrentInputModule.UpdateAllRaycasters(gameObject);
			base.OnActivate();

			// Looked up on every activation, before PopulateFriendList needs it.
			_uiList = GetComponentInChildren<UIList>();

			// This handler is removed again in OnMovePrevious and OnMoveNext, so repeated
			// activations still leave one handler per click.
			_inviteButton.onClick.AddListener(OnInviteClick);
			// Starts disabled; Update enables it as soon as a friend is selected.
			_inviteButton.interactable = false;
			
			
			PopulateFriendList();
		}

		public override void OnMovePrevious()
		{
			base.OnMovePrevious();
			if (_selectedFriends != null) {
				_selectedFriends.Clear();
			}
			// _uiList is still null if this state was never activated.
			if (_uiList != null) {
				_uiList.Clear();
			}
			_inviteButton.onClick.RemoveListener(OnInviteClick);

		}

		public override void OnMoveNext()
		{
			base.OnMoveNext();
			_selectedFriends.Clear();
			_uiList.Clear();
			_inviteButton.onClick.RemoveListener(OnInviteClick);
		}
		#endregion

		#region UNITY
		protected void Update()
		{
			if (_selectedFriends == null) return;

			// Runs every frame, so it overrides whatever interactable value the cards set.
			_inviteButton.interactable = (_selectedFriends.Count > 0);
		}
		#endregion

		#region BRITENEX.App.UI
		private void OnInviteClick()
		{
			if(_selectedFriends.Count == 0)
			{
				Debug.Log("Select at least 1 friend");
				return;
			}
			Utils.Singleton<NetworkManager>.Instance.Invitefriends(_selectedFriends);
			StateManager.StateManager.Instance.PopState();
		}

		/// <summary>
		/// Same send-and-pop as OnInviteClick, but with a list from the caller and no empty check.
		/// </summary>
		public void InviteFriendRequest (List<Friend> friendsToInvite)
		{
			Utils.Singleton<NetworkManager>.Instance.Invitefriends(friendsToInvite);
			StateManager.StateManager.Instance.PopState();
		}
		#endregion
		#region FRIENDCARD/LIST

		/// <summary>
		/// One list entry bound to a Friend through DataContext. PopulateFriendList sets its public
		/// fields before the prefab is attached.
		/// </summary>
		public class FriendCard : UIListItem
		{
			public MonoBehaviour ParentBehaviour;

			public List<Friend> SelectedFriends;

			public Text CountSelectedFriends;
			public Text ListNameSelectedFriends;
			public Button InviteBtn;

			/// <summary>
			/// Paths are relative to the card's root object.
			/// </summary>
			static string CARD_PICTURE = "Card/Picture";
			static string CARD_FOOTER_NAME = "Card/Footer/Footer/Name";

			/// <summary>
			/// Kept so CancelLoadPoster can stop a load that is still waiting for its picture.
			/// </summary>
			Coroutine _pictureLoadCoroutine;

			public override void OnAfterAttachPrefab()
			{
				GameObject.name = "Friend";

				var rect = GameObject.GetComponent<RectTransform>();
				rect.localScale = Vector3.one;
				rect.anchoredPosition3D = Vector3.zero;

				var friendCardData = (Friend)DataContext;
				// The coroutine runs on ParentBehaviour, so it must also be stopped through
				// ParentBehaviour.
				_pictureLoadCoroutine = ParentBehaviour.StartCoroutine(LoadFriendPicture(friendCardData, GameObject.transform.Find (CARD_PICTURE).GetComponent<Image> ()));

				GameObject.transform.Find(CARD_FOOTER_NAME).GetComponent<Text>().text = friendCardData.FullName;

				var selectButton =  GameObject.GetComponent<Toggle>();
				// Set before the listener is added, so restoring a selected card does not fire the
				// handler or add the friend again.
				selectButton.isOn = SelectedFriends.Contains(friendCardData);

				selectButton.onValueChanged.AddListener (
					delegate(bool value)
					{
						if (value) {
							SelectedFriends.Add(friendCardData);
						}
						else {
							SelectedFriends.Remove(friendCardData);
						}
						// The loop joins the names with ", " and leaves no trailing separator. For
						// Ann and Bob it appends Ann, then ", " as length drops to 1, then Bob,
						// and then breaks, giving "Ann, Bob".
						string listName = string.Empty;
						int length = SelectedFriends.Count;
						foreach (var item in SelectedFriends) {
							listName += string.Format("{0}", item.FullName);
							if (length == 1) {
								break;
							}
							listName += ", ";
							length --;
						}

						// Picks the singular or plural text and enables invite for one or more
						// friends.
						if (SelectedFriends.Count > 1) {
							CountSelectedFriends.text = SelectedFriends.Count + " friends selected";
							InviteBtn.interactable = true;
						} else if (SelectedFriends.Count == 1) {
							CountSelectedFriends.text = SelectedFriends.Count + " friend selected";
							InviteBtn.interactable = true;
						} else {
							CountSelectedFriends.text = "No friend selected";
							InviteBtn.interactable = false;
						}

						ListNameSelectedFriends.text = listName;
					}
				);
			}

			public override void OnBeforeDetachPrefab()
			{
				CancelLoadPoster();
				// Drops the selection handler so a reattached card does not bind a second one.
				GameObject.GetComponent<Toggle>().onValueChanged.RemoveAllListeners();
			}

			IEnumerator LoadFriendPicture(Friend friend, Image imageToUpdate) {
				// A sprite cached on the Friend is reused. Otherwise the picture is requested at
				// 100×100, and the result is stored on the Friend for later cards.
				if (friend.Picture != null)
				{
					imageToUpdate.sprite = friend.Picture;
					imageToUpdate.color = new Color(1, 1, 1, 1);
				}
				else 
				{
					var imageResource = new ImageResource {URL = friend.PictureURL, ExpectedWidth = 100, ExpectedHeight = 100};

					Utils.Singleton<ImageManager>.Instance.LoadImageResource(imageResource,
						(Texture2D texture) =>
						{
							if (texture != null)
							{
								var rect = new Rect(0, 0, texture.width, texture.height);

								friend.Picture = Sprite.Create(texture, rect, new Vector2(0.5f, 0.5f));
								Debug.Log("[InviteState] LoadFriendPicture return texture");
							}
							else 
							{
								Debug.LogError("[InviteState] LoadFriendPicture return null texture");
								friend.Picture = null;
							}
						},
						() =>
						{
							Debug.LogError("[InviteState] LoadFriendPicture got an error");
							friend.Picture = null;
						}
					);

					// Polls once per frame until a load callback stores a sprite on the Friend.
					while (friend.Picture == null)
						yield return null;

					imageToUpdate.sprite = friend.Picture;
					imageToUpdate.color = new Color(1, 1, 1, 1);
				}

			}

			public void CancelLoadPoster ()
			{
				if (_pictureLoadCoroutine != null)
				{
					ParentBehaviour.StopCoroutine(_pictureLoadCoroutine);
					_pictureLoadCoroutine = null;
				}
				
				// Without a GameObject, only the coroutine is stopped. Otherwise the picture is
				// cleared and dimmed to 0.1 alpha.
				if (GameObject == null) return;
				{
					var image = GameObject.transform.Find (CARD_PICTURE).GetComponent<Image> ();
					image.sprite = null;
					image.color = new Color(1, 1, 1, 0.1f);
				}
			}

			public override void ReloadItem()
			{
				//The game object could be destroyed if the list is rebuilt
				if (GameObject == null) return;
				
				var friendCardData = (Friend)DataContext;
				// After the first download, the sprite cached on the Friend makes this load
				// immediate.
				_pictureLoadCoroutine = ParentBehaviour.StartCoroutine(LoadFriendPicture(friendCardData, GameObject.transform.Find (CARD_PICTURE).GetComponent<Image> ()));
			}
		}
		#endregion
	}
}
