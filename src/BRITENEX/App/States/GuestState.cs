using System;
using BRITENEX.App.UI;
using BRITENEX.App.Networking;
using BRITENEX.App.Managers;
using BRITENEX.StateManager;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace BRITENEX.App.States {
	/// <summary>
	/// State that manages the UI inside the guest queue, waiting for host to accept an invitation
	/// </summary>
	public class GuestState : UIState<UIBehaviour> 
	{
		/// <summary>
		/// Raycasters are pointed at this state's object before the base activation, so the guest
		/// queue UI takes the input.
		/// </summary>
		public override void OnActivate() 
		{

			BRITENEX.Controls.VRInputManager.CurrentInputModule.UpdateAllRaycasters(gameObject);
			base.OnActivate();
		}
	}
}
