// Stand-in for Photon Realtime and the Photon cloud: one server inside the process, with rooms;
// each copy of the game is one client, whose messages wait in its queue until it takes them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object> { }
}

namespace Photon.Realtime
{
    public class Player
    {
        public string NickName { get; set; } = "";
    }

    public class RoomOptions
    {
        public int MaxPlayers;
    }

    public enum MatchmakingMode { FillRoom }

    public enum DisconnectCause { ClientTimeout }

    public class TypedLobby { }

    public class PhotonCloud
    {
        internal readonly List<Room> rooms = new List<Room>();

        // Gives this copy of the game its client; it takes its messages at the start of each frame
        // and leaves the server when the program ends.
        public void Attach(Engine engine)
        {
            var client = new PhotonClient(this, engine);
            PhotonClient.clients.Add(engine, client);
            engine.FrameStarting += client.Dispatch;
            engine.Quitting += () => client.Disconnect(false);
        }

        // The connection of this copy of the game is lost.
        public void Drop(Engine engine) => PhotonClient.Of(engine).Disconnect(true);
    }

    internal class Room
    {
        public readonly List<PhotonClient> members = new List<PhotonClient>();
        public int maxPlayers;
    }

    internal class PhotonClient
    {
        internal static readonly ConditionalWeakTable<Engine, PhotonClient> clients = new ConditionalWeakTable<Engine, PhotonClient>();
        public static PhotonClient Of(Engine engine) => clients.TryGetValue(engine, out var c) ? c : null;

        readonly PhotonCloud cloud;
        readonly Engine engine;
        readonly Queue<Action> queue = new Queue<Action>();
        public readonly Player player = new Player();
        public readonly List<MonoBehaviourPunCallbacks> targets = new List<MonoBehaviourPunCallbacks>();
        public bool connected, messageQueueRunning = true, syncScene;
        bool loadingLevel;
        public Room room;

        public PhotonClient(PhotonCloud cloud, Engine engine)
        {
            this.cloud = cloud;
            this.engine = engine;
        }

        public bool IsMaster => room != null && room.members[0] == this;
        public IEnumerable<PhotonClient> Others => room.members.Where(m => m != this);

        void Send(Action message) => queue.Enqueue(message);

        void Callback(Action<MonoBehaviourPunCallbacks> call) => Send(() =>
        {
            foreach (var target in targets.ToArray()) call(target);
        });

        public void Dispatch()
        {
            if (loadingLevel && !engine.LoadPending)
            {
                loadingLevel = false;
                messageQueueRunning = true;
            }
            while (messageQueueRunning && queue.Count > 0)
                queue.Dequeue()();
        }

        public bool Connect()
        {
            if (connected) return false;
            connected = true;
            Callback(t => t.OnConnectedToMaster());
            return true;
        }

        // Joins the fullest room that has space, else creates one.
        public bool JoinOrCreate(RoomOptions options)
        {
            if (!connected || room != null) return false;
            room = cloud.rooms.Where(r => r.members.Count < r.maxPlayers).OrderByDescending(r => r.members.Count).FirstOrDefault();
            if (room == null)
            {
                room = new Room { maxPlayers = options.MaxPlayers };
                cloud.rooms.Add(room);
            }
            foreach (var other in room.members)
                other.Callback(t => t.OnPlayerEnteredRoom(player));
            room.members.Add(this);
            Callback(t => t.OnJoinedRoom());
            return true;
        }

        bool Leave()
        {
            if (room == null) return false;
            room.members.Remove(this);
            foreach (var other in room.members)
                other.Callback(t => t.OnPlayerLeftRoom(player));
            if (room.members.Count == 0) cloud.rooms.Remove(room);
            room = null;
            return true;
        }

        public bool LeaveRoom()
        {
            if (!Leave()) return false;
            Callback(t => t.OnLeftRoom());
            return true;
        }

        // A lost connection tells the client; the program's end tells nobody but the room.
        public void Disconnect(bool lost)
        {
            connected = false;
            Leave();
            queue.Clear();
            if (lost) Callback(t => t.OnDisconnected(DisconnectCause.ClientTimeout));
        }

        public void LoadLevel(int level)
        {
            messageQueueRunning = false;
            loadingLevel = true;
            engine.LoadScene(level);
            if (syncScene && IsMaster)
                foreach (var other in Others)
                    other.Send(() =>
                    {
                        if (other.syncScene) other.LoadLevel(level);
                    });
        }

        // Sent to the others in the room first, then run here at once for All.
        public void Rpc(PhotonView view, string method, RpcTarget target, object[] args)
        {
            if (room == null)
            {
                Debug.Log("RPC " + method + " not sent: not in a room");
                return;
            }
            int id = view.ViewID;
            foreach (var other in Others)
                other.Send(() => other.engine.All<PhotonView>().FirstOrDefault(v => v.ViewID == id)?.Execute(method, args));
            if (target == RpcTarget.All || target == RpcTarget.AllBuffered)
                view.Execute(method, args);
        }
    }
}
