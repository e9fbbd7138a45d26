/*
 * Drives an in-game HUD view. InitUIMono binds child widgets by path. While the view is enabled,
 * it listens for player and game events and rewrites the gold, power and five-part progress
 * display from Player state. InitUIMono must run before OnEnable, because the listeners and
 * Refresh use the bound buttons and the parts list. A static instance is set on init and cleared
 * on destroy. The tip panels are hidden on Show and then switched by the music and timer events.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameInView : ViewBase
{
    /// <summary>
    /// Set in InitUIMono and nulled in OnDestroy, so Instance is null before init and after
    /// destroy.
    /// </summary>
    private static GameInView _instance;

    /// <summary>
    /// Both public fields are overwritten in InitUIMono with the iconPoint transforms, so values
    /// assigned before init do not survive it.
    /// </summary>
    public RectTransform gold;
    public RectTransform power;

    private Button _backBtn;
    private Text _powerText;
    private Button _addBtn;
    private Text _goldText;
    private RectTransform _tips1;
    private RectTransform _tips2;
    private RectTransform _tips3;

    public static GameInView Instance { get => _instance; }

    public override void InitUIMono(BaseMonoBehaviour uiMono)
    {
        base.InitUIMono(uiMono);
        _instance = this;

        _backBtn = transform.Find("back").GetComponent<Button>();
        power = transform.Find("power/iconPoint").GetComponent<RectTransform>();
        _powerText = transform.Find("power/text").GetComponent<Text>();
        _addBtn = transform.Find("power/addBtn").GetComponent<Button>();
        gold = transform.Find("gold/iconPoint").GetComponent<RectTransform>();
        _goldText = transform.Find("gold/text").GetComponent<Text>();
        _tips1 = transform.Find("tips1").GetComponent<RectTransform>();
        _tips2 = transform.Find("tips2").GetComponent<RectTransform>();
        _tips3 = transform.Find("tips3").GetComponent<RectTransform>();
        // Parts are added from fg5 down to fg1, so index 0 is fg5 and index 4 is fg1; Refresh
        // lights from index 0 upward, meaning fg5 turns on first.
        for (int i = 5; i >= 1; i--)
        {
            _hongbaoParts.Add(transform.Find("hongbao/fg" + i).GetComponent<RectTransform>());
        }
    }

    /// <summary>
    /// Refresh reads indices 0 to 4, so it relies on the five entries added in InitUIMono.
    /// </summary>
    readonly List<RectTransform> _hongbaoParts = new List<RectTransform>();

    protected override void OnEnable()
    {
        base.OnEnable();
        Player.Instance.AddListener<PlayerChangeEvent>(Refresh);

        EventMgr.Instance.AddListener<GameTimeStartEvent>(GameTimeHandle);
        EventMgr.Instance.AddListener<GameMusicEvent>(GameMusicHandle);
        // Called with nulls to sync the labels right away; the handler ignores both arguments.
        Refresh(null, null);
        // These click listeners are added on every enable and cleared with RemoveAllListeners in
        // OnDisable, so they do not stack across enable cycles.
        _backBtn.onClick.AddListener(() =>
        {
            ConfirmView.ShowMsg("退出后无法得到奖励", () =>
            {
                Game.Done(false);
            }, null);
            SoundMgr.Instance.PlayBtnClick();
        });
        _addBtn.onClick.AddListener(() =>
        {
            SoundMgr.Instance.PlayBtnClick();
            ConfirmView.ShowMsg("是否观看视频增加体力?", () =>
            {
                // The callback's bool tells whether the ad finished; only then is the video
                // reported and power requested, otherwise a tip is shown.
                ShareAdExt.LoadAutoShowRewardAd((b) =>
                {
                    if (b)
                    {
                        Request.VideoReport(Request.VideoType.RecoverPower);
                        Request.ReceivePower(null, null);
                    }
                    else
                    {
                        Tips.ShowMsg("必须完整看完视频哦");
                    }
                }, 1);
            }, null);
        });
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        _backBtn.onClick.RemoveAllListeners();
        _addBtn.onClick.RemoveAllListeners();
        Player.Instance.RemoveListener<PlayerChangeEvent>(Refresh);
        EventMgr.Instance.RemoveListener<GameTimeStartEvent>(GameTimeHandle);
        EventMgr.Instance.RemoveListener<GameMusicEvent>(GameMusicHandle);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        _instance = null;
    }

    void Refresh(object o, IEvent e)
    {
        if (_goldText != null)
            _goldText.text = Player.Instance.Gold.ToString();
        if (_powerText != null)
            _powerText.text = Player.Instance.Power.ToString() + "/" + GameConfig.Instance.powerUp;
        // For example, 12 wins gives 12 % 5 = 2, so the parts at indices 0 and 1 show; at 5 or 10
        // wins none show.
        var litParts = Player.Instance.TotalWinNum % 5;
        for (int i = 0; i < 5; i++)
        {
            if (_hongbaoParts[i] != null && _hongbaoParts[i].gameObject != null)
                _hongbaoParts[i].gameObject.SetActive(litParts > i);
        }
    }

    public override void Show(params object[] parameters)
    {
        base.Show(parameters);
        _tips1.gameObject.SetActive(false);
        _tips2.gameObject.SetActive(false);
        _tips3.gameObject.SetActive(false);
    }

    /// <summary>
    /// State 1 shows tips1 and state 2 shows tips3; any other value hides all three, and tips2 is
    /// always hidden here.
    /// </summary>
    void GameMusicHandle(object o, IEvent e)
    {
        var evt = (GameMusicEvent)e;
        //1 无音乐进入倒计时 2 暂停音乐进入倒计时 
        _tips1.gameObject.SetActive(evt.state == 1);
        _tips2.gameObject.SetActive(false);
        _tips3.gameObject.SetActive(evt.state == 2);
    }
    /// <summary>
    /// The timer start event shows only tips2, replacing any tip shown by the music event.
    /// </summary>
    void GameTimeHandle(object o, IEvent e)
    {
        _tips1.gameObject.SetActive(false);
        _tips2.gameObject.SetActive(true);
        _tips3.gameObject.SetActive(false);
    }
}
