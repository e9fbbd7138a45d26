/*
 * Runs the main lobby screen. It looks up its child widgets once and wires each button to a click
 * sound plus a view or action. It keeps the header labels in sync with Player through events. Show
 * records each widget's resting anchored position; BtnTween and GameStartHandle slide widgets
 * off-screen, and BtnTween slides them back to those saved spots when another view closes. A
 * repeating Timer feeds TimeUpdate, which counts down the online reward and shakes its button once
 * it is claimable. OnEnable subscribes and OnDisable unsubscribes, so the two must stay matched.
 */
using System;
using DalroRen.Script;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

public class GameView : ViewBase
{
    public static GameView Instance => _instance;
    private static GameView _instance;

    private Button _headBtn, _startBtn;
    private Text _nameText;
    private RawImage _headIcon;
    private Text _powerTxt;
    private Button _powerAddBtn;
    private Text _cashTxt;
    private Button _cashButton;
    private Text _goldText;

    /// <summary>
    /// Public icon anchors, filled in InitUIMono from each block's iconPoint child; head uses the
    /// avatar icon instead.
    /// </summary>
    public RectTransform gold, cash, power, head;

    private Button _signBtn, _taskBtn, _shuiGuoJiBtn, _shopBtn;
    private Text _onlineText;
    private Button _onlineBtn;

    private Transform _head, _power, _cash, _gold;
    /// <summary>
    /// Resting anchored positions captured in Show and used as the targets when BtnTween slides
    /// widgets back.
    /// </summary>
    private Vector2 _startPos, _hongBaoPos, _taskPos, _signPos, _shopPos, _shuiGuojiPos, _headPos, _powerPos, _cashPos, _goldPos;
    /// <summary>
    /// While true, TimeUpdate starts no new shake on the online button; it is set whenever widgets
    /// are moved away and cleared when the online button finishes sliding back.
    /// </summary>
    private bool _hideHongBao;
    /// <summary>
    /// Kept so the shakes can be killed before the online button is tweened off-screen.
    /// </summary>
    private Tween _shakePositionTween, _shakeScaleTween;
    private Timer _timer;

    public override void InitUIMono(BaseMonoBehaviour uiMono)
    {
        base.InitUIMono(uiMono);
        var trans = transform;
        _head = trans.Find("head");
        _headBtn = _head.GetComponent<Button>();
        _power = trans.Find("power");
        _cash = trans.Find("cash");
        _gold = trans.Find("gold");
        _startBtn = trans.Find("startBtn").GetComponent<Button>();
        _nameText = trans.Find("head/text").GetComponent<Text>();
        head = trans.Find("head/headParent/icon").GetComponent<RectTransform>();
        _headIcon = trans.Find("head/headParent/icon").GetComponent<RawImage>();

        power = trans.Find("power/iconPoint").GetComponent<RectTransform>();
        _powerTxt = trans.Find("power/text").GetComponent<Text>();
        _powerAddBtn = trans.Find("power/addBtn").GetComponent<Button>();

        cash = trans.Find("cash/iconPoint").GetComponent<RectTransform>();
        _cashTxt = trans.Find("cash/text").GetComponent<Text>();
        _cashButton = trans.Find("cash/button").GetComponent<Button>();
        // Visibility of the cash button is read from config once, at init, not on every Refresh.
        _cashButton.gameObject.SetActive(GameConfig.Instance.showCashBtn);

        gold = trans.Find("gold/iconPoint").GetComponent<RectTransform>();
        _goldText = trans.Find("gold/text").GetComponent<Text>();
        var parent = trans.Find("buttonParent");
        _signBtn = parent.Find("signBtn").GetComponent<Button>();
        _taskBtn = parent.Find("taskBtn").GetComponent<Button>();
        _shuiGuoJiBtn = parent.Find("shuiGuoJiBtn").GetComponent<Button>();
        _shopBtn = parent.Find("shopBtn").GetComponent<Button>();
        _onlineText = trans.Find("onlineBtn/text").GetComponent<Text>();
        _onlineBtn = trans.Find("onlineBtn").GetComponent<Button>();

        // The music loads asynchronously, so it may start after init returns. An asset that is not
        // an AudioClip reaches PlayBGM as null because of the as cast.
        ResLoader.Instance.Load("Sound/bgm.mp3", (obj) =>
        {
            AudioClip clip = obj as AudioClip;
            SoundMgr.Instance.PlayBGM(clip);
        });
        
        // The static instance is published only after every lookup above has succeeded, and
        // OnDestroy clears it.
        _instance = this;
    }

    protected override void OnEnable()
    {
        // This flag is captured by the closures below, so each OnEnable gets a fresh one. It
        // blocks a second Game.Enter until the 0.2 timer resets it.
        bool isClick = false;
        //开始游戏
        _startBtn.onClick.AddListener(() =>
        {
            SoundMgr.Instance.PlayBtnClick();
            Action action = () =>
            {
                if (isClick)
                    return;
                isClick = true;
                Game.Enter(true);
                Timer.Start(0.2f, () => { isClick = false; }, 1);
            };
            // With no power left, the game does not start directly. A reward ad is offered, and
            // entry waits on the power grant.
            if (Player.Instance.Power <= 0)
            {
                Action<bool> confirm = (isConfirm) =>
                {
                    if (isConfirm)
                    {
                        ConfirmView.ShowMsg("体力不足,是否观看视频增加体力", () =>
                        {
                            ShareAdExt.LoadAutoShowRewardAd((b) =>
                                {
                                    if (b)
                                    {
                                        Request.VideoReport(Request.VideoType.RecoverPower);
                                        // Passing action as the callback makes game entry follow
                                        // the power request instead of happening right after the
                                        // ad.
                                        Request.ReceivePower(action);
                                    }
                                }
                            );
                        });
                    }
                    else
                    {
                        ShareAdExt.LoadAutoShowRewardAd((b) =>
                            {
                                if (b)
                                {
                                    Request.VideoReport(Request.VideoType.RecoverPower);
                                    Request.ReceivePower(action);
                                }
                            }
                        );
                    }
                };
                // Called with false, which takes the else branch and shows the reward ad at once,
                // with no confirmation message.
                confirm(false);
            }
            else
            {
                action();
            }
        });

        //个人信息
        _headBtn.onClick.AddListener(() =>
        {
            SoundMgr.Instance.PlayBtnClick();
            ViewMgr.Instance.OpenView<AccountInfoView>();
        });

        _powerAddBtn.onClick.AddListener(() =>
        {
            SoundMgr.Instance.PlayBtnClick();
            ConfirmView.ShowMsg("是否观看视频增加体力", () =>
            {
                ShareAdExt.LoadAutoShowRewardAd((b) =>
                    {
                        if (b)
                        {
                            Request.VideoReport(Request.VideoType.RecoverPower);
                            // Same ad flow as the start button, but with no follow-up action, and
                            // a tip is shown when the ad did not pay out.
                            Request.ReceivePower();
                        }
                        else
                        {
                            Tips.ShowMsg("必须完整看完视频哦");
                        }
                    }
                );
            });
        });
        _cashButton.onClick.AddListener(() =>
        {
            SoundMgr.Instance.PlayBtnClick();
            ViewMgr.Instance.OpenView<WithdrawView>();
        });
        _signBtn.onClick.AddListener(() =>
        {
            SoundMgr.Instance.PlayBtnClick();
            ViewMgr.Instance.OpenView<Sign2View>();
        });
        _taskBtn.onClick.AddListener(() =>
        {
            SoundMgr.Instance.PlayBtnClick();
            ViewMgr.Instance.OpenView<DailyTaskView>();
        });
        _shopBtn.onClick.AddListener(() =>
        {
            SoundMgr.Instance.PlayBtnClick();
            ViewMgr.Instance.OpenView<ShopView>();
        });
        _shuiGuoJiBtn.onClick.AddListener(() =>
        {
            SoundMgr.Instance.PlayBtnClick();
            ViewMgr.Instance.OpenView<TurnTableView>();
        });
        _onlineBtn.onClick.AddListener(() =>
        {
            SoundMgr.Instance.PlayBtnClick();
            ViewMgr.Instance.OpenView<OnLineView>();
        });

        // Player changes re-run Refresh; the UI open and close events drive BtnTween, and game
        // start hides the lobby widgets.
        Player.Instance.AddListener<PlayerChangeEvent>(Refresh);
        EventMgr.Instance.AddListener<UIOpenEvent>(UIOpenHandle);
        EventMgr.Instance.AddListener<UICloseEvent>(UICloseHandle);
        EventMgr.Instance.AddListener<GameStartEvent>(GameStartHandle);
        EventMgr.Instance.AddListener<GameEndEvent>(GameEndHandle);
        // Refresh runs once here so the labels are correct before any PlayerChangeEvent arrives.
        Refresh();
    }

    /// <summary>
    /// The defaulted parameters let Refresh serve both as an event handler and as a direct call.
    /// </summary>
    private void Refresh(object o = null, IEvent e = null)
    {
        // A null label means InitUIMono has not run yet, so no widget references exist.
        if (_nameText == null)
            return;

        _nameText.text = Player.Instance.NickName;
        if (!string.IsNullOrEmpty(Player.Instance.IconUrl))
        {
            // The texture arrives later, so the callback rechecks the icon and skips a null
            // texture.
            NetMgr.Instance.GetTexture(Player.Instance.IconUrl, (t) =>
            {
                if (_headIcon != null && t != null)
                    _headIcon.texture = t;
            });
        }

        _goldText.text = Player.Instance.Gold.ToString();
        _cashTxt.text = Player.Instance.Cash.ToString();
        _powerTxt.text = $"{Player.Instance.Power}/{GameConfig.Instance.powerUp}";
        // Each feature button has a "has" child badge shown when Player reports something to
        // collect; the shop badge is always off.
        _signBtn.transform.Find("has").gameObject.SetActive(Player.Instance.CanSign);
        _taskBtn.transform.Find("has").gameObject.SetActive(Player.Instance.AwardTask);
        _shopBtn.transform.Find("has").gameObject.SetActive(false);
        _shuiGuoJiBtn.transform.Find("has").gameObject.SetActive(Player.Instance.ShuiGuojiAward);

        // An OnlineTime of -1 hides the online reward entirely, stops the countdown and suppresses
        // the shake.
        if (Player.Instance.OnlineTime == -1)
        {
            _hideHongBao = true;
            _timer?.Stop();
            _onlineBtn.gameObject.SetActive(false);
        }
        else
        {
            // A new timer is started only when none is running, so repeated Refresh calls do not
            // stack timers.
            if (_timer == null || !_timer.IsStart)
                _timer = Timer.Start(1, TimeUpdate, 0);
            _onlineBtn.gameObject.SetActive(true);
            // The label is updated immediately instead of waiting for the first timer tick.
            TimeUpdate();
        }
    }

    private void BtnTween(bool isOpen, Type viewType)
    {
        // The index picks the ButtonsView tab. Sign, task and shop map to 0, 1 and 2, and
        // TurnTableView maps to 4, which is later turned into -1. It still animates but opens no
        // ButtonsView.
        int buttonIndex = -1;
        if (viewType != null)
        {
            if (viewType == typeof(Sign2View))
                buttonIndex = 0;
            else if (viewType == typeof(DailyTaskView))
                buttonIndex = 1;
            else if (viewType == typeof(ShopView))
                buttonIndex = 2;
            else if (viewType == typeof(TurnTableView))
                buttonIndex = 4;
                

            // Views outside this set cause no tweening at all. OnLineView, AccountInfoView and
            // WithdrawView animate with index -1.
            if (buttonIndex < 0 && viewType != typeof(OnLineView) && viewType != typeof(AccountInfoView) && viewType!= typeof(WithdrawView))
                return;

            buttonIndex = buttonIndex == 4 ? -1 : buttonIndex;
        }


        float time = 0.5f;
        const float exitPos = 300f;
        if (isOpen)
        {
            // The shake is stopped and the scale reset before the online button leaves, so it
            // doesn't leave mid-shake.
            _hideHongBao = true;
            _shakePositionTween?.Kill();
            _shakeScaleTween?.Kill();
            _onlineBtn.transform.localScale = Vector3.one;
            //按钮
            _signBtn.GetComponent<RectTransform>().DOAnchorPosX(exitPos, time).SetEase(Ease.InBack);
            _taskBtn.GetComponent<RectTransform>().DOAnchorPosX(exitPos, time).SetEase(Ease.InBack);
            _shopBtn.GetComponent<RectTransform>().DOAnchorPosX(exitPos, time).SetEase(Ease.InBack);
            _shuiGuoJiBtn.GetComponent<RectTransform>().DOAnchorPosX(exitPos, time).SetEase(Ease.InBack);

            _onlineBtn.GetComponent<RectTransform>().DOAnchorPosX(-exitPos, time).SetEase(Ease.InBack);
            _startBtn.GetComponent<RectTransform>().DOAnchorPosY(-exitPos, time).SetEase(Ease.InBack);
            //头部
            if (viewType != null)
            {
                // With a known view, head and power rise to y 200, while cash and gold move up to
                // the saved y of head and power and stay visible.
                _head.GetComponent<RectTransform>().DOAnchorPosY(200, time).SetEase(Ease.OutBack);
                _power.GetComponent<RectTransform>().DOAnchorPosY(200, time).SetEase(Ease.OutBack);
                _cash.GetComponent<RectTransform>().DOAnchorPosY(_headPos.y, time).SetEase(Ease.OutBack);
                _gold.GetComponent<RectTransform>().DOAnchorPosY(_powerPos.y, time).SetEase(Ease.OutBack);
            }
            else
            {
                // With no view type, the header moves fully off-screen: head and cash to the left,
                // power and gold upward.
                _head.GetComponent<RectTransform>().DOAnchorPosX(-500, time).SetEase(Ease.OutBack);
                _cash.GetComponent<RectTransform>().DOAnchorPosX(-500, time).SetEase(Ease.OutBack);
                _power.GetComponent<RectTransform>().DOAnchorPosY(500, time).SetEase(Ease.OutBack);
                _gold.GetComponent<RectTransform>().DOAnchorPosY(500, time).SetEase(Ease.OutBack);
            }

            if (buttonIndex >= 0)
                ViewMgr.Instance.OpenView<ButtonsView>(buttonIndex);
        }
        else
        {
            _startBtn.GetComponent<RectTransform>().DOAnchorPos(_startPos, time).SetEase(Ease.OutBack);
            _signBtn.GetComponent<RectTransform>().DOAnchorPos(_signPos, time).SetEase(Ease.OutBack);
            _taskBtn.GetComponent<RectTransform>().DOAnchorPos(_taskPos, time).SetEase(Ease.OutBack);
            _shopBtn.GetComponent<RectTransform>().DOAnchorPos(_shopPos, time).SetEase(Ease.OutBack);
            _shuiGuoJiBtn.GetComponent<RectTransform>().DOAnchorPos(_shuiGuojiPos, time).SetEase(Ease.OutBack);
            // The shake is allowed again only once the online button is back in place.
            _onlineBtn.GetComponent<RectTransform>()
                .DOAnchorPos(_hongBaoPos, time)
                .SetEase(Ease.OutBack)
                .onComplete = () => _hideHongBao = false;

            _head.GetComponent<RectTransform>().DOAnchorPos(_headPos, time).SetEase(Ease.OutBack);
            _power.GetComponent<RectTransform>().DOAnchorPos(_powerPos, time).SetEase(Ease.OutBack);
            _cash.GetComponent<RectTransform>().DOAnchorPos(_cashPos, time).SetEase(Ease.OutBack);
            _gold.GetComponent<RectTransform>().DOAnchorPos(_goldPos, time).SetEase(Ease.OutBack);

            // Only views that opened ButtonsView close it, because the same index mapping runs on
            // close.
            if (buttonIndex >= 0)
                ViewMgr.Instance.CloseView<ButtonsView>(true);
        }
    }

    private void UIOpenHandle(object o, IEvent e)
    {
        var openEvent = (UIOpenEvent) e;
        BtnTween(true, openEvent.ui.GetType());
    }

    private void UICloseHandle(object o, IEvent e)
    {
        var closeEvent = (UICloseEvent) e;
        BtnTween(false, closeEvent.ui.GetType());
    }

    private void GameStartHandle(object o, IEvent e)
    {
        // Uses the same off-screen moves as BtnTween's no-view case, but faster (0.2 instead of
        // 0.5).
        const float time = 0.2f;
        const float exitPos = 300f;
        _signBtn.GetComponent<RectTransform>().DOAnchorPosX(exitPos, time).SetEase(Ease.InBack);
        _taskBtn.GetComponent<RectTransform>().DOAnchorPosX(exitPos, time).SetEase(Ease.InBack);
        _shopBtn.GetComponent<RectTransform>().DOAnchorPosX(exitPos, time).SetEase(Ease.InBack);
        _shuiGuoJiBtn.GetComponent<RectTransform>().DOAnchorPosX(exitPos, time).SetEase(Ease.InBack);
        _onlineBtn.GetComponent<RectTransform>().DOAnchorPosX(-exitPos, time).SetEase(Ease.InBack);
        _startBtn.GetComponent<RectTransform>().DOAnchorPosY(-exitPos, time).SetEase(Ease.InBack);

        _head.GetComponent<RectTransform>().DOAnchorPosX(-500, time).SetEase(Ease.OutBack);
        _cash.GetComponent<RectTransform>().DOAnchorPosX(-500, time).SetEase(Ease.OutBack);
        _power.GetComponent<RectTransform>().DOAnchorPosY(500, time).SetEase(Ease.OutBack);
        _gold.GetComponent<RectTransform>().DOAnchorPosY(500, time).SetEase(Ease.OutBack);

        // This is set after the tweens start, which stops the countdown from restarting a shake
        // while the lobby is hidden.
        _hideHongBao = true;
        _shakePositionTween?.Kill();
        _shakeScaleTween?.Kill();
    }

    private void GameEndHandle(object o, IEvent e)
    {
    }

    protected override void OnDisable()
    {
        // OnEnable adds fresh lambdas every time, so they must all be removed here or a re-enable
        // would fire each handler twice.
        _startBtn.onClick.RemoveAllListeners();
        _powerAddBtn.onClick.RemoveAllListeners();
        _cashButton.onClick.RemoveAllListeners();
        _signBtn.onClick.RemoveAllListeners();
        _taskBtn.onClick.RemoveAllListeners();
        _shuiGuoJiBtn.onClick.RemoveAllListeners();
        _shopBtn.onClick.RemoveAllListeners();
        _onlineBtn.onClick.RemoveAllListeners();
        _headBtn.onClick.RemoveAllListeners();

        // Removal uses the same method groups that OnEnable added.
        Player.Instance.RemoveListener<PlayerChangeEvent>(Refresh);
        EventMgr.Instance.RemoveListener<UIOpenEvent>(UIOpenHandle);
        EventMgr.Instance.RemoveListener<UICloseEvent>(UICloseHandle);
        EventMgr.Instance.RemoveListener<GameStartEvent>(GameStartHandle);
        EventMgr.Instance.RemoveListener<GameEndEvent>(GameEndHandle);
    }

    private void TimeUpdate()
    {
        if (_onlineText == null)
            return;
        // The difference is divided by 1000, truncating toward zero. A difference of 125400 gives
        // 125, and anything from -999 to 999 gives 0, which counts as ready.
        long secondsLeft = (Player.Instance.OnlineTime - Utils.GetTime(DateTime.Now)) / 1000;
        if (secondsLeft <= 0)
        {
            _onlineText.text = "立即领取";
            // A new shake starts only when the button isn't hidden and no earlier shake is still
            // playing. With one tick per second and one-second shakes, this repeats about once per
            // tick.
            if (!_hideHongBao
                && (_shakePositionTween == null || !_shakePositionTween.active || _shakePositionTween.IsComplete()))
            {
                _shakePositionTween = _onlineBtn.transform.DOShakePosition(1f, 0.2f);
                _shakeScaleTween = _onlineBtn.transform.DOShakeScale(1f, 0.2f);
            }

            return;
        }

        // Builds m:ss from whole seconds. For 125, minutes is 2, tens is 0 and ones is 5. String
        // concatenation of these floats gives "2:05", not a sum.
        float minutes = Mathf.Floor(secondsLeft / 60f);
        float tens = Mathf.Floor((secondsLeft - minutes * 60f) / 10f);
        float ones = secondsLeft - minutes * 60f - tens * 10f;
        _onlineText.text = minutes + ":" + tens + ones;
    }

    protected override void OnDestroy()
    {
        _instance = null;
        base.OnDestroy();
    }

    public override void Hide(bool isDestroy)
    {
        // The timer is stopped here; Refresh restarts it because it checks IsStart.
        _timer?.Stop();
        base.Hide(isDestroy);
    }

    public override void Show(params object[] parameters)
    {
        gameObject.SetActive(true);
        // Show turns the object on (which triggers OnEnable) before capturing positions. If it
        // runs while widgets are still tweened away, those displaced spots become the new restore
        // targets.
        _startPos = _startBtn.GetComponent<RectTransform>().anchoredPosition;
        _hongBaoPos = _onlineBtn.GetComponent<RectTransform>().anchoredPosition;
        _taskPos = _taskBtn.GetComponent<RectTransform>().anchoredPosition;
        _signPos = _signBtn.GetComponent<RectTransform>().anchoredPosition;
        _shopPos = _shopBtn.GetComponent<RectTransform>().anchoredPosition;
        _shuiGuojiPos = _shuiGuoJiBtn.GetComponent<RectTransform>().anchoredPosition;

        _headPos = _head.GetComponent<RectTransform>().anchoredPosition;
        _powerPos = _power.GetComponent<RectTransform>().anchoredPosition;
        _cashPos = _cash.GetComponent<RectTransform>().anchoredPosition;
        _goldPos = _gold.GetComponent<RectTransform>().anchoredPosition;
    }
}
