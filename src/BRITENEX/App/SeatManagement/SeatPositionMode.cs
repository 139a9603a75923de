/*
 * Lets the user pick a new seat. Activation hides the scene UI, puts the child seats into select
 * mode and registers for the back button. Choosing a seat undoes that, then fades the camera in.
 * Only when the fade finishes is the seat requested over the network. When the seat change is
 * reported, the UI returns, the fader hides and the seat-changed listeners are dropped.
 */
using BRITENEX.App.Controls;
using BRITENEX.App.Networking;
using BRITENEX.App.UI;
using BRITENEX.Utils;
using UnityEngine;

namespace BRITENEX.App.SeatManagement
{
	public sealed class SeatPositionMode : MonoBehaviour, IBackButtonHandler 
	{
		Seat[] _seats;

		private void Awake() 
		{
			// Seats are gathered once, so seats added under this object later are never put into
			// select mode.
			_seats = GetComponentsInChildren<Seat>();
		}

		void ChangePlayerSeat(Seat newSeat)
		{

			DisablePositionMode();
			UnityEngine.Events.UnityAction callBack = delegate() 
			{
				DisablePositionMode();
				Singleton<UISceneManager>.Instance.IsVisible = true;
				Singleton<CameraManager>.Instance.CameraFader.IsVisible = false;
				// This clears every listener on the event, not only this callback.
				Singleton<NetworkManager>.Instance.NetworkController.OnSeatChanged.RemoveAllListeners();
			};

			Singleton<NetworkManager>.Instance.NetworkController.OnSeatChanged.AddListener(callBack);

			Singleton<CameraManager>.Instance.CameraFader.OnFadeFinished.AddListener(delegate 
			{
				// The request is sent from the fade-finished callback, so it goes out only after
				// the fader is fully shown.
				Singleton<NetworkManager>.Instance.NetworkController.RequestThisSeat(newSeat);
			});
			
			Singleton<CameraManager>.Instance.CameraFader.IsVisible = true;
		}

		public void ActivatePositionMode()
		{
			Singleton<UISceneManager>.Instance.IsVisible = false;
			Seat.OnSeatSelected.AddListener(ChangePlayerSeat);

			foreach (Seat seat in _seats)
				seat.EnableSelectMode();

			Singleton<BackButtonManager>.Instance.AddShortPressHandler(this);

		}

		public void DisablePositionMode()
		{
			Seat.OnSeatSelected.RemoveListener(ChangePlayerSeat);

			foreach (Seat seat in _seats)
				seat.DisableSelectMode();

			Singleton<BackButtonManager>.Instance.RemoveShortPressHandler(this);
		}


		public void OnShortPress()
		{
			DisablePositionMode();
			Singleton<UISceneManager>.Instance.IsVisible = true;
		}
	}
}
