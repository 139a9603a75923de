// Stand-in for Photon PUN (classic): Photon.MonoBehaviour, Photon.PunBehaviour (the callbacks this stand-in raises) and PhotonView.
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView => PhotonView.Get(this);
    }

    public class PunBehaviour : MonoBehaviour
    {
        public virtual void OnConnectedToPhoton() { }
        public virtual void OnLeftRoom() { }
        public virtual void OnMasterClientSwitched(PhotonPlayer newMasterClient) { }
        public virtual void OnPhotonCreateRoomFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonJoinRoomFailed(object[] codeAndMsg) { }
        public virtual void OnCreatedRoom() { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnDisconnectedFromPhoton() { }
        public virtual void OnPhotonInstantiate(PhotonMessageInfo info) { }
        public virtual void OnReceivedRoomListUpdate() { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer) { }
        public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) { }
        public virtual void OnPhotonRandomJoinFailed(object[] codeAndMsg) { }
        public virtual void OnConnectedToMaster() { }
        public virtual void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged) { }
        public virtual void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps) { }
    }
}

public class PhotonView : Photon.MonoBehaviour
{
    int viewIdField;
    public int ownerId;
    public byte group;
    internal bool isRuntimeInstantiated;
    internal GameObject instantiatedRoot;

    public object[] instantiationData { get; set; }

    // The owner is the view ID's thousands; setting an ID registers the view so RPCs and PhotonView.Find reach it.
    public int viewID
    {
        get { return viewIdField; }
        set
        {
            PhotonNetwork.Unregister(this);
            viewIdField = value;
            ownerId = value / PhotonNetwork.MAX_VIEW_IDS;
            PhotonNetwork.Register(this);
        }
    }

    public int CreatorActorNr => viewIdField / PhotonNetwork.MAX_VIEW_IDS;
    public bool isSceneView => CreatorActorNr == 0;
    public PhotonPlayer owner => PhotonPlayer.Find(ownerId);
    public bool isOwnerActive => ownerId != 0 && owner != null;
    public bool isMine => ownerId == PhotonNetwork.player.ID || (!isOwnerActive && PhotonNetwork.isMasterClient);

    public void RPC(string methodName, PhotonTargets target, params object[] parameters) { PhotonNetwork.RPC(this, methodName, target, false, parameters); }

    public static PhotonView Get(Component component) => component.GetComponent<PhotonView>();
    public static PhotonView Find(int viewID) => PhotonNetwork.GetView(viewID);

    void OnDestroy() { PhotonNetwork.Unregister(this); }
}
