/*
 * A two-stage game-over screen. First btn1 (rewarded ad) and btn2 are offered, and either one
 * calls ShowBtn2. ShowBtn2 shrinks them, shows btn3 (finish) and btn4 (report and re-enter). It
 * also slides the cash panel, task button and online button back to their prefab positions. Show
 * parks those three off-screen. The view also follows the player's cash through PlayerChangeEvent
 * and, while an online reward exists, refreshes a countdown through a Timer.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class GameFail2 : ViewBase
{
    Button _btn1;
    Button _btn2;
    Button _btn3;
    Button _btn4;
    Text _gold;
    RectTransform _icon;
    RectTransform _cash;
    Button _cashButton;
    Text _cashText;
    Button _onlineBtn;
    Text _onlineText;
    Button _taskBtn;
    Vector2 _cashPos;
    Vector2 _onlineBtnPos;
    Vector2 _taskBtnPos;
    Timer _timer;

    public override void InitUIMono(BaseMonoBehaviour uiMono)
    {
        base.InitUIMono(uiMono);
        _btn1 = transform.Find("btn1").GetComponent<Button>();
        _btn2 = transform.Find("btn2").GetComponent<Button>();
        _btn3 = transform.Find("btn3").GetComponent<Button>();
        _btn4 = transform.Find("btn4").GetComponent<Button>();
        _gold = transform.Find("gold").GetComponent<Text>();
        _icon = transform.Find("icon").GetComponent<RectTransform>();
        _cash = transform.Find("cash").GetComponent<RectTransform>();
        _cashButton = transform.Find("cash/button").GetComponent<Button>();
        _cashText = transform.Find("cash/text").GetComponent<Text>();
        // The prefab positions are saved once, as the targets ShowBtn2 slides back to after Show
        // moves the widgets aside.
        _cashPos = _cash.anchoredPosition;
        _onlineBtn = transform.Find("onlineBtn").GetComponent<Button>();
        _onlineText = transform.Find("onlineBtn/text").GetComponent<Text>();
        _onlineBtnPos = _onlineBtn.GetComponent<RectTransform>().anchoredPosition;
        _taskBtn = transform.Find("taskBtn").GetComponent<Button>();
        _taskBtnPos = _taskBtn.GetComponent<RectTransform>().anchoredPosition;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        _btn1.onClick.AddListener(() =>
        {
            SoundMgr.Instance.PlayBtnClick();
            ShareAdExt.LoadAutoShowRewardAd(b =>
            {
                // The rewards apply only on success, but ShowBtn2 runs either way, so a failed ad
                // still moves on to the second stage.
                if (b)
                {
                    Request.VideoReport(Request.VideoType.GameFailBuchang);
                    Game.AddVideo();
                    Game.AddSpecialAction(1);
                    Game.GameLevel(1);
                }
                ShowBtn2();
            }, 1);
        });
        _btn2.onClick.AddListener(() =>
        {
            SoundMgr.Instance.PlayBtnClick();
            Game.RewardGoldNum(0);
            ShowBtn2();
        });
        _btn3.onClick.AddListener(() =>
        {
            SoundMgr.Instance.PlayBtnClick();
            ViewMgr.Instance.CloseView<GameFail2>();
            Game.Done(true);
        });
        _btn4.onClick.AddListener(() =>
        {
            SoundMgr.Instance.PlayBtnClick();
            ViewMgr.Instance.CloseView<GameFail2>();
            Game.Report();
            Game.Clear();
            Game.Enter();
        });
        _onlineBtn.onClick.AddListener(() =>
        {
            SoundMgr.Instance.PlayBtnClick();
            ViewMgr.Instance.OpenView<OnLineView>();
        });
        _taskBtn.onClick.AddListener(() =>
        {
            SoundMgr.Instance.PlayBtnClick();
            ViewMgr.Instance.OpenView<DailyTaskView>();
        });
        _cashButton.onClick.AddListener(() =>
        {
            SoundMgr.Instance.PlayBtnClick();
            ViewMgr.Instance.OpenView<WithdrawView>();
        });
        // Refresh is also called once now, so the cash text is current before any change event
        // arrives.
        Player.Instance.AddListener<PlayerChangeEvent>(Refresh);
        Refresh(null,null);
        // An OnlineTime of -1 means no online reward: the timer stops and the button hides.
        // Otherwise a new timer starts only if none is running, so re-enabling never stacks
        // tickers.
        if (Player.Instance.OnlineTime == -1)
        {
            _timer?.Stop();
            _onlineBtn.gameObject.SetActive(false);
        }
        else
        {
            if(_timer==null || !_timer.IsStart)_timer = Timer.Start(1, TimeUpdate, 0);
            _onlineBtn.gameObject.SetActive(true);
        }

        // Called at once so the label is correct before the timer's first tick.
        TimeUpdate();
    }

    /// <summary>
    /// Changes to the second stage: btn1 and btn2 shrink away, btn3 and btn4 scale in, and the side
    /// widgets ease back to their saved positions in 0.2 s.
    /// </summary>
    void ShowBtn2()
    {
        _btn1.GetComponent<RectTransform>().DOScale(Vector3.zero, 0.2f);
        _btn2.GetComponent<RectTransform>().DOScale(Vector3.zero, 0.2f);
        _btn3.gameObject.SetActive(true);
        _btn4.gameObject.SetActive(true);
        _btn3.GetComponent<RectTransform>().DOScale(Vector3.one, 0.2f);
        _btn4.GetComponent<RectTransform>().DOScale(Vector3.one, 0.2f);
        // Matches OnEnable, keeping the online button hidden when OnlineTime is -1.
        _onlineBtn.gameObject.SetActive(Player.Instance.OnlineTime != -1);
        _cash.gameObject.SetActive(true);
        _taskBtn.gameObject.SetActive(true);
        _taskBtn.GetComponent<RectTransform>().DOAnchorPos(_taskBtnPos, 0.2f).SetEase(Ease.InCirc);
        _onlineBtn.GetComponent<RectTransform>().DOAnchorPos(_onlineBtnPos, 0.2f).SetEase(Ease.InCirc);
        _cash.DOAnchorPos(_cashPos, 0.2f).SetEase(Ease.InCirc);
    }

    /// <summary>
    /// Both arguments are ignored, which lets OnEnable pass nulls; only the player's cash is read.
    /// </summary>
    void Refresh(object arg1, IEvent arg2)
    {
        if (_cashText != null)
        {
            _cashText.text = Player.Instance.Cash.ToString();
        }
    }

    void TimeUpdate()
    {
        // The difference is divided by 1000. At zero or below the label switches to the claim
        // text. Above zero it splits into minutes and two separate seconds digits: 125 gives
        // minute 2, second1 0 and second2 5, shown as "2:05".
        var time = Player.Instance.OnlineTime - Utils.GetTime(DateTime.Now);
        time = time / 1000;
        if (time <= 0)
        {
            _onlineText.text = "立即领取";
        }
        else
        {
            var minute = Mathf.Floor(time / 60f);
            var second1 = Mathf.Floor((time - minute * 60) / 10);
            var second2 = (time - minute * 60 - second1 * 10);
            _onlineText.text = $"{minute}:{second1}{second2}";
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        _btn1.onClick.RemoveAllListeners();
        _btn2.onClick.RemoveAllListeners();
        _btn3.onClick.RemoveAllListeners();
        _btn4.onClick.RemoveAllListeners();
        _onlineBtn.onClick.RemoveAllListeners();
        _taskBtn.onClick.RemoveAllListeners();
        _cashButton.onClick.RemoveAllListeners();
        // Unsubscribing here ties the change listener to the enabled period, matching the
        // AddListener in OnEnable.
        Player.Instance.RemoveListener<PlayerChangeEvent>(Refresh);
        _timer?.Stop();
    }

    public override void Show(params object[] parameters)
    {
        ConfirmView.Hide();
        base.Show(parameters);
        _gold.text = "x" + Game.RewardGoldNum();
        _icon.localScale = Vector3.zero;
        _icon.DOScale(Vector3.one, 2f).SetEase(Ease.OutBounce).onComplete = () =>
        {
            if (_icon == null) return;
            _icon.pivot = Vector2.one;
            _icon.DORotate(Vector3.zero, 2f).SetEase(Ease.OutBounce);
        };
        // All four buttons start at zero scale. Only btn1 and btn2 scale in here; btn3 and btn4
        // wait for ShowBtn2.
        _btn1.transform.localScale = _btn2.transform.localScale = _btn3.transform.localScale = _btn4.transform.localScale = Vector3.zero;
        _btn1.transform.DOScale(Vector3.one, 2f).SetDelay(0.2f).SetEase(Ease.OutBounce);
        _btn2.transform.DOScale(Vector3.one, 2f).SetDelay(0.2f).SetEase(Ease.OutBounce);
        // The online button and cash panel move left by their own width, and the task button moves
        // right by its width, so ShowBtn2 can slide each one back in from off-screen.
        var rect = _onlineBtn.GetComponent<RectTransform>();
        var pos = rect.anchoredPosition;
        pos.x = -rect.sizeDelta.x;
        rect.anchoredPosition = pos;
        rect = _cash;
        pos = rect.anchoredPosition;
        pos.x = -rect.sizeDelta.x;
        rect.anchoredPosition = pos;
        rect = _taskBtn.GetComponent<RectTransform>();
        pos = rect.anchoredPosition;
        pos.x = rect.sizeDelta.x;
        rect.anchoredPosition = pos;
    }
}
