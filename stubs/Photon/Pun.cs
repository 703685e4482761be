// Stand-in for Photon PUN 2: the network API, views, RPCs and callbacks, over the in-process cloud
// of Photon.Realtime.
using System;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    public enum RpcTarget { All, Others, AllBuffered, OthersBuffered }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    public class PhotonView : Component
    {
        public int ViewID;
        public Player Owner { get; private set; }

        public void TransferOwnership(Player newOwner) => Owner = newOwner;

        /// <summary>
        /// Buffered targets are not kept for later joiners in this stub, unlike PUN, which also
        /// delivers AllBuffered and OthersBuffered calls to players who join the room afterwards.
        /// </summary>
        public void RPC(string methodName, RpcTarget target, params object[] parameters) =>
            PhotonNetwork.Client.Rpc(this, methodName, target, parameters);

        // Runs the [PunRPC] method of that name on this view's GameObject.
        internal void Execute(string methodName, object[] parameters)
        {
            foreach (var c in gameObject.components)
            {
                var method = c.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (method != null && method.IsDefined(typeof(PunRPC)))
                {
                    method.Invoke(c, parameters);
                    return;
                }
            }
            Debug.Log("RPC method " + methodName + " not found on " + gameObject.name);
        }
    }

    public class MonoBehaviourPun : MonoBehaviour
    {
        public PhotonView photonView => GetComponent<PhotonView>();
    }

    public class MonoBehaviourPunCallbacks : MonoBehaviourPun
    {
        public virtual void OnEnable() => PhotonNetwork.Client.targets.Add(this);
        public virtual void OnDisable() => PhotonNetwork.Client.targets.Remove(this);
        public virtual void OnConnectedToMaster() { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnLeftRoom() { }
        public virtual void OnPlayerEnteredRoom(Player newPlayer) { }
        public virtual void OnPlayerLeftRoom(Player otherPlayer) { }
        public virtual void OnDisconnected(DisconnectCause cause) { }
    }

    public static class PhotonNetwork
    {
        internal static PhotonClient Client => PhotonClient.Of(Engine.Current);

        public static bool IsConnected => Client.connected;
        public static bool InRoom => Client.room != null;
        public static bool IsMasterClient => Client.IsMaster;
        public static Player LocalPlayer => Client.player;
        public static Player[] PlayerListOthers => Client.room == null ? new Player[0] : Client.Others.Select(c => c.player).ToArray();

        public static string NickName
        {
            get => Client.player.NickName;
            set => Client.player.NickName = value;
        }

        public static bool IsMessageQueueRunning
        {
            get => Client.messageQueueRunning;
            set => Client.messageQueueRunning = value;
        }

        // When set, the master's LoadLevel makes the others in its room load that level too.
        public static bool AutomaticallySyncScene
        {
            get => Client.syncScene;
            set => Client.syncScene = value;
        }

        public static bool ConnectUsingSettings() => Client.Connect();

        /// <summary>
        /// Only roomOptions is used in this stub, so property filters, lobby, room name and
        /// expected users play no part in matching, unlike PUN.
        /// </summary>
        public static bool JoinRandomOrCreateRoom(Hashtable expectedCustomRoomProperties, int expectedMaxPlayers, MatchmakingMode matchingType,
            TypedLobby typedLobby, string sqlLobbyFilter, string roomName, RoomOptions roomOptions, string[] expectedUsers) =>
            Client.JoinOrCreate(roomOptions);

        /// <summary>
        /// becomeInactive is ignored in this stub; PUN uses it to let the player rejoin the room
        /// later.
        /// </summary>
        public static bool LeaveRoom(bool becomeInactive) => Client.LeaveRoom();

        // Stops the message queue and loads the level; the queue runs again once it has loaded.
        public static void LoadLevel(int levelNumber) => Client.LoadLevel(levelNumber);
    }
}
