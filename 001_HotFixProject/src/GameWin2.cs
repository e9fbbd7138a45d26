/*
 * Runs a second win-screen variant in which the gold reward from Show scales in while _btn1 and
 * _btn2 are already at full size. _btn1 takes the reward directly, and _btn2 first plays a reward
 * ad and, on success, reports it and marks the amount as doubled. Both lead to ShowBtn2, which
 * hides the reward and reveals the cash, task and online widgets. After Game.Report it either
 * opens HongBaoView or brings in _btn3 and _btn4 and slides the widgets back to the positions
 * cached in InitUIMono. OnEnable and OnDisable pair up the setup and teardown of listeners, tweens
 * and the countdown timer.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class GameWin2 : ViewBase
{
    private Text         _goldText;
    private Image		 _goldIcon;

    private Button       _btn1;
    private Button       _btn2;
    private Button       _btn3;
    private Button       _btn4;
    private RectTransform _icon;
    private RectTransform _gold;

    //红包
    private          RectTransform _cash;
    private          Button  _cashButton;
    private          Text    _cashText;
    
    //定时送钱
    private          Button _onlineBtn;
    private          Text   _onlineText;
    private          Button _taskBtn;
    private          Vector2 _cashPos;
    private          Vector2 _onlineBtnPos;
    private          Vector2 _taskBtnPos;
    private          Timer _timer;
    
    public override void InitUIMono(BaseMonoBehaviour uiMono)
    {
        base.InitUIMono(uiMono);
        _gold = transform.Find("gold").GetComponent<RectTransform>(); 
        _goldText = transform.Find("gold/goldText").GetComponent<Text>();
        _goldIcon= transform.Find("gold/goldIcon").GetComponent<Image>();
        _btn1 = transform.Find("btn1").GetComponent<Button>();
        _btn2 = transform.Find("btn2").GetComponent<Button>();
        _btn3 = transform.Find("btn3").GetComponent<Button>();
        _btn4 = transform.Find("btn4").GetComponent<Button>();
        _icon   = transform.Find("icon").GetComponent<RectTransform>();
         
        _cash = transform.Find("cash").GetComponent<RectTransform>();
        _cashButton = transform.Find("cash/button").GetComponent<Button>();
        _cashText = transform.Find("cash/text").GetComponent<Text>();
        // Read before Show shifts the panel, so showNextBtn has its resting spot to return to.
        _cashPos= _cash.anchoredPosition;
        
        _onlineBtn = transform.Find("onlineBtn").GetComponent<Button>();
        _onlineText = transform.Find("onlineBtn/text").GetComponent<Text>();
        _onlineBtnPos = _onlineBtn.GetComponent<RectTransform>().anchoredPosition;
        _taskBtn = transform.Find("taskBtn").GetComponent<Button>();
        _taskBtnPos = _taskBtn.GetComponent<RectTransform>().anchoredPosition;
    }
    
    protected override void OnEnable()
    {
        base.OnEnable();
        _btn1.onClick.AddListener(()=>
        {
            SoundMgr.Instance.PlayBtnClick();
            ShowBtn2();
        });
        _btn2.onClick.AddListener(()=>
        {
			// The ad callback calls ShowBtn2 whether b is true or false, and only a true b reports
			// and counts the video. The click sound plays after the ad request is made.
			ShareAdExt.LoadAutoShowRewardAd(b =>
			{
				if (b)
				{
					Request.VideoReport(Request.VideoType.GameWin);
					_goldText.DOText(_goldText.text + " x2", 0.2f);
					Game.AddVideo();
					Game.AddSpecialAction(2);
				}
				ShowBtn2();
			});
            SoundMgr.Instance.PlayBtnClick();
        });
        _btn3.onClick.AddListener(()=>
        {
            SoundMgr.Instance.PlayBtnClick();
            ViewMgr.Instance.CloseView<GameWin2>();
			Game.Done();
        });
        _btn4.onClick.AddListener(()=>
        {
            SoundMgr.Instance.PlayBtnClick();
            ViewMgr.Instance.CloseView<GameWin2>();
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
        _cashButton.onClick.AddListener(()=>
        {
	        SoundMgr.Instance.PlayBtnClick();
	        ViewMgr.Instance.OpenView<WithdrawView>();
        });
        
        Player.Instance.AddListener<PlayerChangeEvent>(Refresh);
        Refresh(null, null);
        // An OnlineTime of -1 hides the online button and stops the timer. Otherwise a timer
        // starts only if none is running, so re-enabling does not stack a second one.
        if(Player.Instance.OnlineTime == -1)
        {
	        _timer?.Stop(); 
	        _onlineBtn.gameObject.SetActive(false);
        }
        else
        {
	        if(_timer == null || !_timer.IsStart)
		        _timer = Timer.Start(1, TimeUpdate, 0);
	        _onlineBtn.gameObject.SetActive(true);
        }
        // Fills the label at once instead of waiting for the first timer tick.
        TimeUpdate();
    }

    #region 红包方法
     private void Refresh(object arg1, IEvent arg2)
     {
	     if(_cashText!=null)
		     _cashText.text = Player.Instance.Cash.ToString();
     }
    #endregion
    
    #region online定时
    private void TimeUpdate()
    {
	    if (_onlineText == null)
		    return;

	    // Both values are treated as milliseconds, and zero or a negative value shows the fixed
	    // ready text. For example, 75 seconds gives minute 1, s2 1 and s1 5, shown as "1:15".
	    var remainSeconds = (Player.Instance.OnlineTime - Utils.GetTime(DateTime.Now)) / 1000;
	    if (remainSeconds <= 0)
	    {
		    _onlineText.text = "立即领取";
	    }
	    else
	    {
		    float minute = Mathf.Floor(remainSeconds / 60f);			//分
		    float s2 = Mathf.Floor((remainSeconds - minute * 60) / 10);//秒2
		    float s1 = remainSeconds - minute * 60 - s2 * 10;			//秒1
		    _onlineText.text = minute + ":" + s2 + s1;
	    }
    }
    #endregion

    /// <summary>
    /// ShowBtn2 shrinks the first two buttons and shows the cash, task and (when OnlineTime is not
    /// -1) online widgets right away, still at the shifted positions Show gave them.
    /// </summary>
    private void ShowBtn2()
    {
        _btn1.GetComponent<RectTransform>().DOScale(Vector3.zero,0.2f);
        _btn2.GetComponent<RectTransform>().DOScale(Vector3.zero,0.2f);
        _onlineBtn.gameObject.SetActive(Player.Instance.OnlineTime != -1);
        _cash.gameObject.SetActive(true);
        _taskBtn.gameObject.SetActive(true);

        _gold.gameObject.SetActive(false);

        Action showNextBtn = () =>
        {
	        // The next win count decides the branch. For example, TotalWinNum 9 gives 10 % 5 == 0
	        // and opens HongBaoView, which leaves _btn3, _btn4 and the widgets where Show placed
	        // them.
	        if((Player.Instance.TotalWinNum+1)%5 == 0)
		        ViewMgr.Instance.OpenView<HongBaoView>();
	        else
	        {
		        //显示btn3
		        _btn3.GetComponent<RectTransform>().DOScale(Vector3.one,0.2f);
		        _btn4.GetComponent<RectTransform>().DOScale(Vector3.one,0.2f);
		        _taskBtn.GetComponent<RectTransform>().DOAnchorPos(_taskBtnPos,0.2f).SetEase(Ease.InBack);;
		        _onlineBtn.GetComponent<RectTransform>().DOAnchorPos(_onlineBtnPos,0.2f).SetEase(Ease.InBack);
		        _cash.DOAnchorPos(_cashPos,0.2f).SetEase(Ease.InBack);
	        }
        };

        // The first callback plays the gold award animation and waits 0.5 s before showNextBtn,
        // and the second runs showNextBtn directly.
        Game.Report(() =>
		{
			UIAnimKit.GoodsAwardAnim(_goldIcon.GetComponent<RectTransform>(), UIAnimKit.GoodsType.Gold, true);
			Timer.Start(0.5f, showNextBtn);
		}, showNextBtn);
    }

    protected override void OnDisable()
    {
	    base.OnDisable();
	    // Unsubscribes Refresh, clears the button listeners added in OnEnable, kills the tweens
	    // and stops the countdown timer while the view is disabled.
	    Player.Instance.RemoveListener<PlayerChangeEvent>(Refresh);
        _btn1.onClick.RemoveAllListeners();
        _btn2.onClick.RemoveAllListeners();
        _btn3.onClick.RemoveAllListeners();
        _btn4.onClick.RemoveAllListeners();
        _onlineBtn.onClick.RemoveAllListeners();
        _taskBtn.onClick.RemoveAllListeners();
        _cashButton.onClick.RemoveAllListeners();
        _icon.DOKill();
        _goldText.DOKill();
        _btn1.transform.DOKill();
        _btn2.transform.DOKill();
        _btn3.transform.DOKill();
        _btn4.transform.DOKill();
        _timer?.Stop();
    }

    public override void Show(params object[] parameters)
    {
        base.Show(parameters);
        ConfirmView.Hide();
        // _btn1 and _btn2 start at full scale with no tween, and _btn3 and _btn4 stay at zero
        // until showNextBtn grows them.
        _btn1.transform.localScale = _btn2.transform.localScale = Vector3.one;
        _btn3.transform.localScale = Vector3.zero;
        _btn4.transform.localScale = Vector3.zero;
        _gold.gameObject.SetActive(true);
        _icon.localScale = _gold.localScale = Vector3.zero;
        _icon.DOScale(Vector3.one,2).SetEase(Ease.InOutBack);
        _icon.DORotate(new Vector3(0, 0, 360), 2, RotateMode.FastBeyond360).SetEase(Ease.InOutBack);
        _gold.DOScale(Vector3.one,2).SetEase(Ease.InOutBack);
        // parameters[0] must exist and is shown after an "x" as the reward amount.
        _goldText.text = "x" + parameters[0];
   
        // Online and cash move to x = -width and task to x = +width, each by its own width, and
        // showNextBtn tweens them back.
        var rectTransform = _onlineBtn.GetComponent<RectTransform>();
        var pos    		  = rectTransform.anchoredPosition;
        pos.x				= - rectTransform.sizeDelta.x;
        rectTransform.anchoredPosition = pos;

        rectTransform = _cash;
        pos = rectTransform.anchoredPosition;
        pos.x = - rectTransform.sizeDelta.x;
        rectTransform.anchoredPosition = pos;

        rectTransform = _taskBtn.GetComponent<RectTransform>();
        pos    = rectTransform.anchoredPosition;
        pos.x  =  rectTransform.sizeDelta.x;
        rectTransform.anchoredPosition = pos;
    }
}
