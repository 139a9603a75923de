// Stand-in for Photon PUN (classic): Photon.MonoBehaviour, Photon.PunBehaviour and PhotonView.
using UnityEngine;

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView => GetComponent<PhotonView>();
    }

    // The program's players derive from it; PhotonNetwork's callbacks reach them by name, as any MonoBehaviour.
    public class PunBehaviour : MonoBehaviour { }
}

// What names a networked object on every client: its view ID, which also tells the owner.
public class PhotonView : MonoBehaviour
{
    internal const int IdsPerOwner = 1000;

    int _viewId;
    public int ownerId;

    public object[] instantiationData { get; internal set; }

    // The owner's player ID is the view ID's thousands. A view with an ID receives RPCs and streams.
    public int viewID
    {
        get { return _viewId; }
        set
        {
            PhotonNetwork.Unregister(this);
            _viewId = value;
            ownerId = value / IdsPerOwner;
            PhotonNetwork.Register(this);
        }
    }

    public PhotonPlayer owner => PhotonNetwork.FindPlayer(ownerId);
    public bool isMine => ownerId == PhotonNetwork.player.ID;

    void OnDestroy() { PhotonNetwork.Unregister(this); }
}
