/*
 * Matchmaking screen: connects to Photon on first load, puts the player into a random room of at
 * most two players or creates one, and has the master client load scene 1 once a second player
 * arrives. Automatic scene syncing makes the other client follow that scene change.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.UI;

public class Menu : MonoBehaviourPunCallbacks
{
    public Text txt_debug;
    public InputField input_name;
    public Button btn_join;
    public Button btn_quit;

    // Start is called before the first frame update
    void Start()
    {
        Application.targetFrameRate = 60;
        if (!PhotonNetwork.IsConnected)
        {
            txt_debug.text = "正在连接服务器";

            // Set before connecting so a LoadLevel call from the master client moves both players
            // into the game scene.
            PhotonNetwork.AutomaticallySyncScene = true;
            PhotonNetwork.ConnectUsingSettings();
        }
        else
        {
            txt_debug.text = "已连接";
        }


        btn_join.onClick.AddListener(() =>
        {
            if (!PhotonNetwork.IsConnected)
                return;
            // An empty name becomes user plus a number from 0 to 9999, since the integer
            // Random.Range excludes its upper bound.
            if (input_name.text != "")
            {
                PhotonNetwork.NickName = input_name.text;
            }
            else
            {
                PhotonNetwork.NickName = string.Format("user{0}",Random.Range(0,10000));
            }
            RoomOptions op = new RoomOptions();
            op.MaxPlayers = 2;
            // The room options, with their limit of two players, take effect only when no room is
            // found and a new one is created.
            PhotonNetwork.JoinRandomOrCreateRoom(null, 0, MatchmakingMode.FillRoom, null, null, null, op, null);
            
        });
        btn_quit.onClick.AddListener(() =>
        {
            Application.Quit();
        });
    }
    public override void OnConnectedToMaster()
    {
        base.OnConnectedToMaster();
        txt_debug.text = "已连接";
    }
    public override void OnJoinedRoom()
    {
        base.OnJoinedRoom();
        txt_debug.text = "已加入房间";
    }
    /// <summary>
    /// Called on clients already in the room, so the first player's client, as master, starts the
    /// game when the second one joins.
    /// </summary>
    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        base.OnPlayerEnteredRoom(newPlayer);
        Debug.Log("PlayerEnter:" + newPlayer.NickName);
        if(PhotonNetwork.IsMasterClient)
        {
            PhotonNetwork.LoadLevel(1);
        }
    }
}
