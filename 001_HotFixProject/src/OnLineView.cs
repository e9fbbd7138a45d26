/*
 * Online-time reward popup. On enable and on every PlayerChangeEvent, refresh picks the award icon
 * and the set of claim buttons from Player data and keeps a one-second timer updating the
 * countdown text. Each claim button first checks that Player.Instance.OnlineTime has passed. The
 * first button claims directly, and the other two claim only after a rewarded ad is watched. A
 * claim plays a goods animation from the matching icon, and the view closes when the animation
 * ends.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class OnLineView : ViewBase {

    private Button _btn1;
    private Button _btn2;
    private Button _btn3;
    private Button _closeBtn;
    private Text _text;
    private Image _icon1;
    private Image _icon2;
    private Image _icon3;
    private Text _onlineText;
    /// <summary>
    /// Countdown timer created by refresh; kept so a running timer is reused and so Hide can stop
    /// it.
    /// </summary>
    private Timer _timer;
    
    public override void InitUIMono(BaseMonoBehaviour uiMono) {
        base.InitUIMono(uiMono);
        _btn1 = transform.Find("btn1").GetComponent<Button>();
        _btn2 = transform.Find("btn2").GetComponent<Button>();
        _btn3 = transform.Find("btn3").GetComponent<Button>();
        _closeBtn = transform.Find("closeBtn").GetComponent<Button>();
        _text = transform.Find("text").GetComponent<Text>();
        _icon1 = transform.Find("icon1").GetComponent<Image>();
        _icon2 = transform.Find("icon2").GetComponent<Image>();
        _icon3 = transform.Find("icon3").GetComponent<Image>();
        _onlineText = transform.Find("time").GetComponent<Text>();
    }
    
    protected override void OnEnable() {

        // Shared by all claim buttons. Award type 1 flies cash from icon2 and type 2 flies power
        // from icon3; any other value keeps gold from icon1. This matches the icon that refresh
        // shows.
        var awardAnim = new Action(() =>
        {
            var type = UIAnimKit.GoodsType.Gold;
            var icon = _icon1;
            if (Player.Instance.OnlineAwardType == 1) {
                type = UIAnimKit.GoodsType.Cash;
                icon = _icon2;
            } else if (Player.Instance.OnlineAwardType == 2) {
                type = UIAnimKit.GoodsType.Power;
                icon = _icon3;
            }
            UIAnimKit.GoodsAwardAnim(icon.GetComponent<RectTransform>(), type, true, () => ViewMgr.Instance.CloseView<OnLineView>(), true);   
        });

        _btn1.onClick.AddListener(() => {
            SoundMgr.Instance.PlayBtnClick();
            // The time difference is divided by 1000 to get seconds, as TimeUpdate's minute split
            // assumes; any positive remainder blocks the claim and the tip reuses the countdown
            // text.
            var leftTime = (Player.Instance.OnlineTime - Utils.GetTime(System.DateTime.Now)) / 1000;
            if (leftTime > 0) {
                Tips.ShowMsg($"{_onlineText.text}后，才能领取哦");
                return;
            }
            // Sent with null callbacks, and the animation starts at once without waiting for the
            // result; false marks a claim made without a video.
            Request.OnlineAward(false, null, null, true);
            awardAnim();
        });
        
        _btn2.onClick.AddListener(() =>
        {
            SoundMgr.Instance.PlayBtnClick();
            var leftTime = (Player.Instance.OnlineTime - Utils.GetTime(System.DateTime.Now)) / 1000;
            if (leftTime > 0) {
                Tips.ShowMsg($"{_onlineText.text}后，才能领取哦");
                return;
            }

            // Only a watched ad reports the video and claims with the video flag set; otherwise a
            // tip is shown and nothing is claimed.
            ShareAdExt.LoadAutoShowRewardAd((b) => {
                if (b) {
                    Request.VideoReport(Request.VideoType.OnlineCash);
                    Request.OnlineAward(true, null, null, true);
                    awardAnim();
                } else {
                    Tips.ShowMsg("完整观看完视频才可以哟");
                }
            }, 1);
        });

        _btn3.onClick.AddListener(() =>
        {
            SoundMgr.Instance.PlayBtnClick();
            var leftTime = (Player.Instance.OnlineTime - Utils.GetTime(System.DateTime.Now)) / 1000;
            if (leftTime > 0) {
                Tips.ShowMsg($"{_onlineText.text}后，才能领取哦");
                return;
            }

            // Same claim as the second button, but a skipped or failed ad is ignored without a
            // tip.
            ShareAdExt.LoadAutoShowRewardAd((b) => {
                if (b) {
                    Request.VideoReport(Request.VideoType.OnlineCash);
                    Request.OnlineAward(true, null, null, true);
                    awardAnim();
                }
            }, 1);
        });

        _closeBtn.onClick.AddListener(() =>
        {
            SoundMgr.Instance.PlayBtnClick();
            ViewMgr.Instance.CloseView<OnLineView>();
        });

        // Removed again in OnDisable; the direct call draws the initial state.
        Player.Instance.AddListener<PlayerChangeEvent>(refresh);
        refresh(null,null);
    }

    private void TimeUpdate() {
        var leftTime = (Player.Instance.OnlineTime - Utils.GetTime(System.DateTime.Now)) / 1000;
        if (leftTime <= 0) {
            _onlineText.text = "";
            return;
        }

        // Splits seconds into minutes, tens of seconds and seconds. For 125 seconds left: min 2,
        // s10 0, s 5, shown as "2:05".
        float min = Mathf.Floor(leftTime / 60f);
        float s10 = Mathf.Floor((leftTime - min * 60) / 10);;
        float s = leftTime - min * 60 - s10 * 10;
        _onlineText.text = $"{min}:{s10}{s}";
    }

    private void refresh(object o,IEvent e) {
        _icon1.gameObject.SetActive(Player.Instance.OnlineAwardType == 0);
        _icon2.gameObject.SetActive(Player.Instance.OnlineAwardType == 1);
        _icon3.gameObject.SetActive(Player.Instance.OnlineAwardType == 2);

        // OnlineVideoGain 0 shows the direct and ad buttons. A value of 1 shows only the third
        // button, moved to the first button's height. Any other value shows only the direct
        // button.
        if (Player.Instance.OnlineVideoGain == 0) {
            _btn1.gameObject.SetActive(true);
            _btn2.gameObject.SetActive(true);
            _btn3.gameObject.SetActive(false);
        } else if (Player.Instance.OnlineVideoGain == 1) {
            _btn1.gameObject.SetActive(false);
            _btn2.gameObject.SetActive(false);
            var pos = _btn3.transform.position;
            pos.y = _btn1.transform.position.y;
            _btn3.transform.position = pos;
            _btn3.gameObject.SetActive(true);
        } else {
            _btn1.gameObject.SetActive(true);
            _btn2.gameObject.SetActive(false);
            _btn3.gameObject.SetActive(false);
        }
        
        _text.text = $"+{Player.Instance.OnlineAwardNum.ToString()}";
        
        // A new timer is made only when none exists or the old one has stopped, so repeated
        // refreshes do not pile up timers; TimeUpdate then runs at once so the text is right
        // before the first tick.
        if (_timer == null || !_timer.IsStart) _timer = Timer.Start(1.0f, TimeUpdate, 0);   
        TimeUpdate();
    }

    protected override void OnDisable() {
        base.OnDisable();
        _btn1.onClick.RemoveAllListeners();
        _btn2.onClick.RemoveAllListeners();
        _btn3.onClick.RemoveAllListeners();
        _closeBtn.onClick.RemoveAllListeners();
        Player.Instance.RemoveListener<PlayerChangeEvent>(refresh);
    }

    public override void Show(params object[] parameters) {
        base.Show(parameters);
    }

    /// <summary>
    /// Stops the countdown before hiding, since OnDisable leaves the timer alone.
    /// </summary>
    public override void Hide(bool isDestroy) {
        _timer?.Stop();
        base.Hide(isDestroy);
    }
}
