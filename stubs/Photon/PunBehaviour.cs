// Stand-in for PUN classic's Photon.MonoBehaviour and Photon.PunBehaviour, written for the .NET build: the callbacks PUN
// delivers by message, as empty virtual methods to override.
using ExitGames.Client.Photon;

namespace Photon
{
    /// <summary>
    /// Empty here; PUN's Photon.MonoBehaviour also gives a photonView property.
    /// </summary>
    public class MonoBehaviour : UnityEngine.MonoBehaviour { }

    /// <summary>
    /// PUN's PunBehaviour also declares further callbacks, such as OnCreatedRoom.
    /// </summary>
    public class PunBehaviour : MonoBehaviour
    {
        public virtual void OnConnectedToMaster() { }
        public virtual void OnFailedToConnectToPhoton(DisconnectCause cause) { }
        public virtual void OnConnectionFail(DisconnectCause cause) { }
        public virtual void OnDisconnectedFromPhoton() { }
        public virtual void OnLeftRoom() { }
        public virtual void OnPhotonRandomJoinFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonJoinRoomFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonCreateRoomFailed(object[] codeAndMsg) { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer) { }
        public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) { }
        public virtual void OnMasterClientSwitched(PhotonPlayer newMasterClient) { }
        public virtual void OnCustomAuthenticationFailed(string debugMessage) { }
        public virtual void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged) { }
    }
}
