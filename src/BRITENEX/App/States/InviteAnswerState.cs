/*
 * Shows an incoming invitation and routes the user's answer. Activation hands the Invitation to
 * the UI manager and binds its accept and decline events. Accepting sends the acceptance, empties
 * the whole state stack and releases the movie player. Declining sends the refusal and pops back
 * one state.
 */
using System;
using BRITENEX.DataModel;
using BRITENEX.App.UI;
using BRITENEX.App.Networking;
using BRITENEX.App.ImageManagement;
using BRITENEX.StateManager;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using BRITENEX.App.Managers;

namespace BRITENEX.App.States {
	public class InviteAnswerState : UIState<UIInviteAnswerManager>
	{
		public Invitation Invitation;

		public override void OnActivate() 
		{
			BRITENEX.Controls.VRInputManager.CurrentInputModule.UpdateAllRaycasters(gameObject);
			base.OnActivate();
			
			
			// The listeners of an earlier activation go first, so one click answers once.
			_uiManager.OnAccept.RemoveListener(OnAccept);
			_uiManager.OnDecline.RemoveListener(OnDecline);
			_uiManager.OnAccept.AddListener(OnAccept);
			_uiManager.OnDecline.AddListener(OnDecline);
			// Invitation must be set on this state before activation, because its value at that
			// moment is what the UI shows.
			_uiManager.Invitation = Invitation;
		}
		
		public void OnAccept(Invitation invitation)
		{
			Utils.Singleton<NetworkManager>.Instance.SendAcceptInvitation(invitation);
			StateManager.StateManager.Instance.ClearStates();
			Utils.Singleton<MoviePlayerManager>.Instance.ReleasePlayer();
		}

		public void OnDecline(Invitation invitation)
		{
			Utils.Singleton<NetworkManager>.Instance.SendDeclineInvitation(invitation);
			StateManager.StateManager.Instance.PopState();
		}
	}
}
