/*
 * Holds the match screen's widgets and turns button input into Action callbacks that GameManager
 * subscribes to, so this class never calls game logic itself. Rotate buttons use EventTrigger
 * entries so holding one reports a press and a release separately, while the other buttons report
 * single clicks. ShowScorePanel and SetWin are the display side, called by GameManager with scores
 * it has already adjusted.
 */
using Photon.Pun;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class GameUI : MonoBehaviour
{
    public EventTrigger[] btn_rotate;
    public Button btn_giveUp;
    public Button btn_lose;
    public Button btn_calculate;
    public Button btn_gameOver;
    public GameObject panel_win;
    public Text txt_panel_over_score;
    /// <summary>
    /// Receives the rotate button index, 0 to 3, with true on press and false on release.
    /// </summary>
    public Action<int, bool> RotateAction;
    public Action OnGiveUp;
    public Action OnLoseClicked;
    public Action OnCalculate;
    public Action OnGameOverClicked; 
    public Text txt_myChess;
    public Text txt_name;
    public Text txt_current;
    public Text txt_blackCounter;
    public Text txt_whiteCounter;
    public Text txt_timeCost;
    public GameObject panel_score;
    public Text txt_whiteScore;
    public Text txt_blackScore;
    public Button btn_closeScore;


    // Start is called before the first frame update
    void Start()
    {
        for (int i = 0; i < btn_rotate.Length; i++) {
            // Copies the loop index so each listener keeps its own button id; capturing i directly
            // would give every listener the value i ends with, btn_rotate.Length.
            var id = i;
            EventTrigger.Entry down = new EventTrigger.Entry();
            down.eventID = EventTriggerType.PointerDown;
            down.callback.AddListener(e => OnDown(id));
            btn_rotate[id].triggers.Add(down);
            EventTrigger.Entry up = new EventTrigger.Entry();
            up.eventID = EventTriggerType.PointerUp;
            up.callback.AddListener(e => OnUp(id));
            btn_rotate[id].triggers.Add(up);
        }
        // The first Button found under the win panel loads scene 0 through
        // PhotonNetwork.LoadLevel.
        panel_win.GetComponentInChildren<Button>().onClick.AddListener(() =>
        {
            PhotonNetwork.LoadLevel(0);
        });
        //通知 放弃
        btn_giveUp.onClick.AddListener(()=>
        {
            // The null-conditional call does nothing when no handler is subscribed, for example
            // while GameManager is disabled.
            OnGiveUp?.Invoke();
        });
        //通知 认输
        btn_lose.onClick.AddListener(() =>
        {
            OnLoseClicked?.Invoke();
        });
        //通知计算
        btn_calculate.onClick.AddListener(() =>
        {
            OnCalculate?.Invoke();
        });
        //结算
        btn_gameOver.onClick.AddListener(()=>
        {
            OnGameOverClicked?.Invoke();
        });
        btn_closeScore.onClick.AddListener(()=>
        {
            panel_score.SetActive(false);
        });
        
    }
    private void OnDown(int id)
    {
        //通知管理器可以旋转了
        RotateAction?.Invoke(id, true);
    }
    private void OnUp(int id)
    {
        //通知管理器停止旋转
        RotateAction?.Invoke(id, false);
    }
    /// <summary>
    /// Both scores get two decimals, so 16.25 shows as given and 16.2 as 16.20.
    /// </summary>
    public void ShowScorePanel(float bScore,float wScore)
    {
        txt_blackScore.text = bScore.ToString("0.00");
        txt_whiteScore.text = wScore.ToString("0.00");
        panel_score.SetActive(true);
    }
    /// <summary>
    /// w is this player's own result; scores use default float formatting and are hidden when
    /// showScore is false, as after a resignation.
    /// </summary>
    public void SetWin(bool w,bool showScore,float bScore,float wScore)
    {
        panel_win.SetActive(true);
        panel_win.GetComponentInChildren<Text>().text = w ? "您胜利了！" : "您失败了";
        if (showScore)
            txt_panel_over_score.text = string.Format("黑子：{0}\n白子：{1}",bScore,wScore);
        else
            txt_panel_over_score.text = "";
    }
}
