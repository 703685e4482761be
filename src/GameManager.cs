/*
 * Runs one networked two-player match of placing and capturing stones on a board built from grid
 * faces. A mouse click becomes a stone placement that is first checked locally for captures, the
 * repeat-capture rule and self-capture, then sent to the other client through Photon RPCs. GameUI
 * buttons reach this class through its Action fields, subscribed in OnEnable and removed in
 * OnDisable. The master client assigns colours at start; after that, state and localPlayerBlack
 * decide through IsMyTurn which client may act, and every accepted move or pass runs Switch on
 * both clients. lastStepInfo keeps the previous move for the next move's check, and the match ends
 * through the GameOver RPC.
 */
using Photon.Pun;
using Photon.Realtime;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Black and White mean it is that colour's turn; Over matches neither branch of IsMyTurn, so all
/// board input and buttons that check the turn stop for both players.
/// </summary>
public enum GameState { Black, White, Over }
/// <summary>
/// Applies one grid state change as soon as it is constructed and keeps the previous state so UnDo
/// can put it back; TryClick collects these to try a move and roll it back if a rule rejects it.
/// </summary>
public class ChessGridChange
{
    public GridState oldState;
    public GridState newState;
    public ChessGrid target;
    public ChessGridChange(ChessGrid g,GridState newState)
    {
        target = g;
        this.newState = newState;
        oldState = g.State;
        g.State = newState;
    }
    public void UnDo()
    {
        target.State = oldState;
    }
}
/// <summary>
/// The last accepted move as seen on every client: the grid the stone went on and the grids it
/// captured, filled by UpdateStepInfoRPC and read by the repeat-capture check in TryClick.
/// </summary>
public class StepInfo
{
    public ChessGrid currentGrid;
    public List<ChessGrid> removedChess;
    public StepInfo()
    {
        removedChess = new List<ChessGrid>();
    }
}
public class GameManager : MonoBehaviourPunCallbacks
{
    private ModelMgr modelMgr;
    private GameUI gameUI;
    //旋转状态
    private bool rotating;
    /// <summary>
    /// Degrees per second while a rotate button is held; at 30 and 60 frames per second that is 0.5
    /// degrees per frame.
    /// </summary>
    public float rotateSpeed = 30;
    /// <summary>
    /// Axis given to RotateAround; the Vector2 becomes a Vector3 with z 0, so ids 0 and 2 turn
    /// about the world y axis and ids 1 and 3 about the x axis.
    /// </summary>
    private Vector2 rotateDir;
    private GameState state;
    //本地玩家是否为黑子
    private bool localPlayerBlack;
    /// <summary>
    /// Created by the GameStart RPC; until then it is null.
    /// </summary>
    private StepInfo lastStepInfo;

    /// <summary>
    /// Looked up in Awake because OnEnable, which runs right after it, subscribes to gameUI's
    /// actions.
    /// </summary>
    private void Awake()
    {
        gameUI = FindObjectOfType<GameUI>();
        modelMgr = FindObjectOfType<ModelMgr>();
    }
    public override void OnEnable()
    {
        base.OnEnable();
        gameUI.RotateAction += RotateAction;
        gameUI.OnGiveUp += OnGiveUp;
        gameUI.OnLoseClicked += OnLoseClick;
        gameUI.OnCalculate += OnCalculate;
        gameUI.OnGameOverClicked += OnGameOverClick;
    }
    /// <summary>
    /// Resigning: the opponent's colour is sent as the winner and no scores are shown.
    /// </summary>
    private void OnLoseClick()
    {
        if (!IsMyTurn()) return;
        photonView.RPC("GameOver", RpcTarget.All, !localPlayerBlack,false,0f,0f);
    }
    /// <summary>
    /// Shows the current score to this player only, with no RPC and no turn check. 3.75 is moved
    /// from black to white, so raw scores 20 and 16 show as 16.25 and 19.75.
    /// </summary>
    private void OnCalculate()
    {
        ResultManager.CalculateResult(modelMgr, out _, out _, out float bScore, out float wScore);
        bScore -= 3.75f;
        wScore += 3.75f;
        gameUI.ShowScorePanel(bScore, wScore); 
    }
    private void OnGameOverClick()
    {
        if (!IsMyTurn())
            return;
        ResultManager.CalculateResult(modelMgr, out _, out _, out float bScore, out float wScore);
        // Same adjustment as OnCalculate; with raw scores tied at 18 each, black gets 14.25 and
        // white 21.75, so white wins.
        bScore -= 3.75f;
        wScore += 3.75f;
        // Only the player whose turn it is may end the game. Black wins with the higher score, and
        // both scores go to every client.
        photonView.RPC("GameOver", RpcTarget.All, bScore > wScore,true,bScore,wScore);
    }
    /// <summary>
    /// Passing: no stone is placed and lastStepInfo keeps the previous move; only the turn moves to
    /// the other colour on both clients.
    /// </summary>
    private void OnGiveUp()
    {
        if (!IsMyTurn()) return;
        photonView.RPC("Switch", RpcTarget.All);
    }
    /// <summary>
    /// Runs on both clients. The first argument to SetWin is true exactly when this client's colour
    /// equals the winning colour. The client then leaves the room; since state is already Over,
    /// OnLeftRoom keeps the scene so the win panel stays up.
    /// </summary>
    [PunRPC]
    private void GameOver(bool blackWin,bool showScore,float bS,float wS)
    {
        state = GameState.Over;
        gameUI.SetWin(localPlayerBlack == blackWin||!localPlayerBlack&&!blackWin, showScore, bS, wS);
        PhotonNetwork.LeaveRoom(true);
    }
    void Start()
    {
        // Without a Photon connection no colours are assigned, so localPlayerBlack stays false,
        // state stays Black and IsMyTurn never returns true.
        if (!PhotonNetwork.IsConnected) return;
        // Resumes handling of incoming network messages, so buffered RPCs such as SetBW and
        // GameStart are processed from here on.
        PhotonNetwork.IsMessageQueueRunning = true; 
        // Takes the first other player as the opponent; Menu caps rooms at two players.
        gameUI.txt_name.text = PhotonNetwork.PlayerListOthers[0].NickName;
        gameUI.txt_current.text = "黑子";
        // Only the master client chooses: Random.Range(0, 2) yields 0 or 1, it keeps one colour
        // and sends the opposite to the other client, so the two colours always differ.
        if (PhotonNetwork.IsMasterClient)
        {
            if (Random.Range(0, 2) == 0) {
                SetBW(true);
                photonView.RPC("SetBW", RpcTarget.OthersBuffered, false);
            }
            else
            {
                SetBW(false);
                photonView.RPC("SetBW", RpcTarget.OthersBuffered, true);
            }
            // Buffered to all and sent after SetBW, so a client whose GameManager starts later
            // still receives both.
            photonView.RPC("GameStart", RpcTarget.AllBuffered);
        }
    }
    [PunRPC]
    private void SetBW(bool black)
    {
        localPlayerBlack = black;
        gameUI.txt_myChess.text = black ? "黑子" : "白子";
    }
    /// <summary>
    /// Black always moves first, and the empty removedChess list means the first capture of the
    /// game can never be blocked as a repeat.
    /// </summary>
    [PunRPC]
    private void GameStart()
    {
        state = GameState.Black;
        lastStepInfo = new StepInfo();
    }
    /// <summary>
    /// Sent by the mover to all clients, itself included. Any null or mismatched array, or any
    /// coordinate that does not resolve to a grid, leaves lastStepInfo as it was; captured grids go
    /// into a local list first so a bad entry cannot leave a half-updated record.
    /// </summary>
    [PunRPC]
    void UpdateStepInfoRPC(int currentFace,int currentGridX,int currentGridY, int[] removedFaces,int[] removedGridsX,int[] removedGridsY)
    {
        if (removedFaces == null || removedGridsX == null || removedGridsY == null)
            return;
        if (removedGridsX.Length != removedFaces.Length || removedGridsY.Length != removedFaces.Length)
            return;
        if (!TryGetGrid(currentFace, currentGridX, currentGridY, out ChessGrid current))
            return;
        List<ChessGrid> removed = new List<ChessGrid>();
        for (int i = 0; i < removedFaces.Length; i++)
        {
            if (!TryGetGrid(removedFaces[i], removedGridsX[i], removedGridsY[i], out ChessGrid removedGrid))
                return;
            removed.Add(removedGrid);
        }
        lastStepInfo.currentGrid = current;
        lastStepInfo.removedChess.Clear();
        lastStepInfo.removedChess.AddRange(removed);
    }
    /// <summary>
    /// False, with grid null, when the face index is out of range or that face has no grid at (x,
    /// y).
    /// </summary>
    private bool TryGetGrid(int face, int x, int y, out ChessGrid grid)
    {
        grid = null;
        return face >= 0 && face < modelMgr.faces.Count()
            && modelMgr.faces[face].grids.TryGetValue(new Vector2Int(x, y), out grid);
    }
    /// <summary>
    /// Removes exactly the handlers added in OnEnable, so enabling again does not subscribe them
    /// twice.
    /// </summary>
    public override void OnDisable()
    {
        base.OnDisable();
        gameUI.RotateAction -= RotateAction;
        gameUI.OnGiveUp -= OnGiveUp;
        gameUI.OnLoseClicked -= OnLoseClick;
        gameUI.OnCalculate -= OnCalculate;
        gameUI.OnGameOverClicked -= OnGameOverClick;
    }
    /// <summary>
    /// Ids 0 to 3 pick the axis; any other id changes only rotating and keeps the previous axis.
    /// Presses and releases that arrive while it is not this player's turn are ignored.
    /// </summary>
    private void RotateAction(int id,bool down)
    {
        if (!IsMyTurn())
            return;
        rotating = down;
        switch (id)
        {
            case 0:
                rotateDir = new Vector2(0, -1);
                break;
            case 1:
                rotateDir = new Vector2(1, 0);
                break;
            case 2:
                rotateDir = new Vector2(0, 1);
                break;
            case 3:
                rotateDir = new Vector2(-1, 0);
                break;
        }
    }
    //判断轮到自己进行落子了
    private bool IsMyTurn()
    {
        return
            state == GameState.Black && localPlayerBlack ||
            state == GameState.White && !localPlayerBlack;
    }
    /// <summary>
    /// On a click not over UI, finds the grid nearest the hit point and stores the world positions
    /// of its diagonal neighbours in toDraw for OnDrawGizmos to mark.
    /// </summary>
    private void TestNeighbours()
    {
        if(Input.GetMouseButtonDown(0))
        {
            if (EventSystem.current.IsPointerOverGameObject(0)) return;
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out RaycastHit hit))
            {
                if (hit.transform.CompareTag("Face"))
                {
                    ChessGrid g = modelMgr.GetGridPos(hit.point);
                    var list = modelMgr.GetBiasNeighbours(g.parentFace,g.coord);
                    toDraw = list.Select(v => v.WorldPos).ToList();
                    

                }
            }
        }
    }
    List<Vector3> toDraw;
    /// <summary>
    /// Draws a half-transparent sphere of radius 0.1 at each stored position, shown only in the
    /// editor.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (toDraw != null)
        {
            foreach (var v in toDraw)
            {
                Gizmos.color = new Color(1, 1, 1, 0.5f);
                Gizmos.DrawSphere(v, 0.1f);
            }
        }

    }
    // Update is called once per frame
    void Update()
    {
        // Updated every frame on both clients before the turn check, rounded to whole seconds
        // since the scene loaded.
        gameUI.txt_timeCost.text = Time.timeSinceLevelLoad.ToString("0");
        if (!IsMyTurn())
            return;
        if (rotating)
        {
            // Turns the whole board about this object's position by rotateSpeed times the frame
            // time, in degrees.
            modelMgr.transform.RotateAround(transform.position, rotateDir, rotateSpeed * Time.deltaTime);
        }
        if(Input.GetMouseButtonDown(0))
        {
            // Clicks over UI elements do not reach the board.
            if (EventSystem.current.IsPointerOverGameObject(0)) return;
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            if(Physics.Raycast(ray, out RaycastHit hit))
            {
                // Only colliders tagged Face count; the exact hit point is snapped to the closest
                // grid centre by GetGridPos.
                if(hit.transform.CompareTag("Face"))
                {
                    ChessGrid g = modelMgr.GetGridPos(hit.point);
                    TryClick(g);
                }
            }
        }
    }
    /// <summary>
    /// Tries a stone of the local colour on g. Each change is applied to the local board at once
    /// through ChessGridChange, so the capture and self-capture checks see the board as it would be
    /// after the move; if a rule rejects it, every change is undone and nothing is sent.
    /// </summary>
    private void TryClick(ChessGrid g)
    {
        if (!IsMyTurn())
            return;
        // An occupied grid is refused outright.
        if (g.chessPiece.state != GridState.Null)
            return;
        GridState currentState = localPlayerBlack ? GridState.Black : GridState.White;
        GridState opponentState = localPlayerBlack ? GridState.White : GridState.Black;
        List<ChessGridChange> gridChanges = new List<ChessGridChange>();
        //放置棋子
        gridChanges.Add(new ChessGridChange(g,currentState));
        //计算气
        List<ChessGrid> removedChess = new List<ChessGrid>();
        // Every opponent stone is tested on its own after the new stone is in place, so when a
        // group's reported qi is 0 each of its stones is added to removedChess.
        foreach (var face in modelMgr.faces)
        {
            foreach (var grid in face.grids.Values)
            {
                if (grid.State == opponentState)
                {
                    ResultManager.GetQi(modelMgr, grid, new HashSet<ChessGrid>(), new HashSet<ChessGrid>(), out int opponentQi);
                    if (opponentQi == 0)
                    {
                        removedChess.Add(grid);
                    }
                }
            }
        }
        // Captures are applied before the self-capture test, so a stone that takes the last qi of
        // an opponent group gains qi from the grids it emptied.
        foreach (var captured in removedChess)
        {
            gridChanges.Add(new ChessGridChange(captured, GridState.Null));
        }
        //禁止同形
        if (removedChess.Count == 1 && lastStepInfo.removedChess.Count == 1 && removedChess[0] == lastStepInfo.currentGrid)
        {
            // Reached when this move captures exactly one stone, that stone is the one the
            // opponent just placed, and the opponent's move also captured exactly one. Every
            // change targets a different grid, so undoing them in list order restores the board.
            foreach (var v in gridChanges)
                v.UnDo();
            gridChanges.Clear();
            return;
        }
        //自杀
        ResultManager.GetQi(modelMgr, g, new HashSet<ChessGrid>(), new HashSet<ChessGrid>(), out int qi);
        // A qi of 0 for the new stone after captures means self-capture, refused the same way.
        if(qi == 0)
        {
            foreach (var v in gridChanges)
                v.UnDo();
            gridChanges.Clear();
            return;
        }
        //执行变化
        int[] clientFaces = gridChanges.Select(v => v.target.parentFace).ToArray();
        Vector2Int[] clientGrids = gridChanges.Select(v => v.target.coord).ToArray();
        GridState[] clientFinalStates = gridChanges.Select(v => v.newState).ToArray();
        // The local board already holds these states, so they go only to the other client (toAll
        // false): the placed stone first, then each captured grid set to Null.
        modelMgr.SetManyGridState(clientFaces, clientGrids, clientFinalStates,false);
        //发送RPC
        photonView.RPC("UpdateStepInfoRPC", RpcTarget.All, g.parentFace,g.coord.x,g.coord.y,removedChess.Select(v=>v.parentFace).ToArray(), removedChess.Select(v => v.coord.x).ToArray(),removedChess.Select(v=>v.coord.y).ToArray());
        // Sent after the step info so every client records this move before the turn passes; the
        // stone counters are refreshed last.
        photonView.RPC("Switch", RpcTarget.All);
        photonView.RPC("CalCulateNum", RpcTarget.All);
    }
    /// <summary>
    /// Recounts each colour across every face from scratch on each client; empty grids count toward
    /// neither.
    /// </summary>
    [PunRPC]
    private void CalCulateNum()
    {
        int blackNum = 0, whiteNum = 0;
        foreach (var face in modelMgr.faces)
        {

            foreach (var grid in face.grids.Values)
            {
                if (grid.State == GridState.Black)
                {
                    blackNum += 1;
                }
                if (grid.State == GridState.White)
                {
                    whiteNum += 1;
                }
            }
        }
        gameUI.txt_blackCounter.text = blackNum.ToString();
        gameUI.txt_whiteCounter.text = whiteNum.ToString();
    }

    /// <summary>
    /// Over is left unchanged, so a pass arriving after the game ended does not restart turns. The
    /// client whose turn it now is takes ownership of the board's PhotonView.
    /// </summary>
    [PunRPC]
    private void Switch()
    {
        if (state == GameState.Black)
        {
            state = GameState.White;
        }
        else if (state == GameState.White)
        {
            state = GameState.Black;
        }
        gameUI.txt_current.text = state == GameState.Black ? "黑子" : "白子";
        if (IsMyTurn())
        {
            modelMgr.GetComponent<PhotonView>().TransferOwnership(PhotonNetwork.LocalPlayer);
        }
    }
    /// <summary>
    /// If the opponent leaves mid-game this client leaves too, without becoming inactive, and
    /// OnLeftRoom returns it to scene 0; once state is Over nothing happens here.
    /// </summary>
    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        base.OnPlayerLeftRoom(otherPlayer);
        //如果对面退出,并且自己还没有胜利
        if (state != GameState.Over&&PhotonNetwork.InRoom)
        {
            PhotonNetwork.LeaveRoom(false);
        }
    }
    public override void OnLeftRoom()
    {
        base.OnLeftRoom();
        // After GameOver the scene stays so the win panel remains visible; its button loads scene
        // 0 instead.
        if (state != GameState.Over) {
            SceneManager.LoadScene(0);
        }
    }
    public override void OnDisconnected(DisconnectCause cause)
    {
        base.OnDisconnected(cause);
        // Any disconnect returns to scene 0 whatever the game state.
        SceneManager.LoadScene(0);
    }
}
