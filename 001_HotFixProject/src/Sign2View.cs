/*
 * Shows a five-day sign-in strip. It fetches the sign record from the server, paints each day's
 * icon, amount and signed or today state, and shows either the sign button or the signed one.
 * Pressing sign leads to a normal sign, a rewarded-video sign or a choice popup, depending on the
 * next day's videoGain. Every sign request, whether it succeeds or fails, ends by fetching the
 * record again so the strip repaints. The record is fetched in InitUIMono, not in Show, and
 * _signInfo.last is the index of the next day to sign.
 */
using System;
using System.Collections.Generic;
using DalroRen.Script;
using DG.Tweening;
using LitJson;
using UnityEngine;
using UnityEngine.UI;

public class Sign2View : ViewBase
{
    /// <summary>
    /// Day slots are found by the names day0 to day4, and index i here matches _signInfo.signs[i].
    /// </summary>
    private readonly List<Transform> _signDays = new List<Transform>();
    private Button _signBtn;
    private Button _signedBtn;

    private SignInfo _signInfo;
    private Button _closeBtn;

    public override void InitUIMono(BaseMonoBehaviour uiMono)
    {
        base.InitUIMono(uiMono);
        for (int i = 0; i < 5; i++)
        {
            Transform day = transform.Find("day" + i);
            _signDays.Add(day);
        }

        _signBtn = transform.Find("SignBtn").GetComponent<Button>();
        _signedBtn = transform.Find("SignedBtn").GetComponent<Button>();
        _closeBtn = transform.Find("UpTitle/yinyue").GetComponent<Button>();

        GetSignItem();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        _signBtn.onClick.AddListener(OnSignBtnClicked);

        _closeBtn.onClick.AddListener(() =>
        {
            SoundMgr.Instance.PlayBtnClick();
            ViewMgr.Instance.CloseView<Sign2View>(true);
        });
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Clearing the listeners pairs with the AddListener calls in OnEnable, so reopening the
        // view does not stack duplicate handlers.
        _signBtn.onClick.RemoveAllListeners();
        _closeBtn.onClick.RemoveAllListeners();
    }

    public override void Show(params object[] parameters)
    {
        gameObject.SetActive(true);

        // Parks the view 2000 units left of centre, then tweens x to 0 over half a second;
        // InOutBack overshoots slightly at both ends.
        Vector3 startPos = transform.localPosition;
        startPos.x = -2000;
        transform.localPosition = startPos;
        transform.DOLocalMoveX(0, 0.5f).SetEase(Ease.InOutBack);
    }

    private void GetSignItem()
    {
        // On success the JSON is parsed into _signInfo and the days are repainted. On failure the
        // signed button replaces the sign button, so nothing can be sent without a record.
        Request.SignInfo(res =>
            {
                _signInfo = JsonMapper.ToObject<SignInfo>(res);
                GetSignDayStatus();
            },
            () => { DisableSign(); });
    }

    //能否签到
    private bool CanSignToday()
    {
        return _signInfo.canSign;
    }

    private void GetSignDayStatus()
    {
        for (int i = 0; i < 5; i++)
        {
            Transform day = _signDays[i];
            //冷饮放大赛，抽现金，提现红包
            string iconPath = "";
            if (_signInfo.signs[i].awardType == 0)
                iconPath = "UIRes/Sign/cold_luck.png";
            else if (_signInfo.signs[i].awardType == 1)
                iconPath = "UIRes/Sign/money_luck.png";
            else
                iconPath = "UIRes/Sign/lift.png";
            // The fifth day always shows its own icon, whatever its awardType.
            if (i == 4) iconPath = "UIRes/Sign/day5.png";
            MonoSingleton<ResLoader>.Instance.Load(iconPath,
                (UnityEngine.Object res) =>
                {
                    // The texture can arrive after the slot is destroyed; Unity's null check on
                    // the Transform then skips the assignment.
                    if (day != null)
                    {
                        day.Find("ItemImg").GetComponent<RawImage>().texture = res as Texture2D;
                        day.Find("ItemImg").GetComponent<RawImage>().SetNativeSize();
                    }
                }
            );

            Text descrText = day.Find("DescribeText").GetComponent<Text>();
            descrText.text = $"x{_signInfo.signs[i].awardNum}";
            // Days before last are already signed and all show SignOK. When today's sign is used
            // up, day last - 1 keeps the dark-red today highlight: with last = 3 and canSign
            // false, day2 is marked today, while day0 and day1 get white text.
            if (i < _signInfo.last)
            {
                if (!CanSignToday() && i == _signInfo.last - 1)
                {
                    day.Find("today").gameObject.SetActive(true);
                    day.Find("Text").GetComponent<Text>().color = new Color32(75, 0, 0, 255);
                    day.Find("SignOK").gameObject.SetActive(true);
                }
                else
                {
                    day.Find("today").gameObject.SetActive(false);
                    day.Find("Text").GetComponent<Text>().color = new Color32(255, 255, 255, 255);
                    day.Find("SignOK").gameObject.SetActive(true);
                }

                continue;
            }

            // Day last is the one that would be signed next. If canSign is true it is highlighted
            // and the button is enabled; otherwise it looks plain and the button is disabled.
            // Later days fall through to the plain, unsigned look.
            if (i == _signInfo.last)
            {
                if (CanSignToday())
                {
                    day.Find("today").gameObject.SetActive(true);
                    day.Find("Text").GetComponent<Text>().color = new Color32(75, 0, 0, 255);
                    day.Find("SignOK").gameObject.SetActive(false);
                    EnableSign();
                }
                else
                {
                    day.Find("today").gameObject.SetActive(false);
                    day.Find("Text").GetComponent<Text>().color = new Color32(255, 255, 255, 255);
                    day.Find("SignOK").gameObject.SetActive(false);
                    DisableSign();
                }

                continue;
            }

            day.Find("today").gameObject.SetActive(false);
            day.Find("Text").GetComponent<Text>().color = new Color32(255, 255, 255, 255);
            day.Find("SignOK").gameObject.SetActive(false);
        }
    }

    private void OnSignBtnClicked()
    {
        SoundMgr.Instance.PlayBtnClick();

        // NOADGET signs directly and DOUBLEGET goes straight to the ad. Any other value lets the
        // player choose in Sign2ConfirmView.
        if (_signInfo.signs[_signInfo.last].videoGain == (int)DailyTaskView.VideoGainType.NOADGET)
        {
            ConfirmNormalSign();
            return;
        }

        if (_signInfo.signs[_signInfo.last].videoGain == (int)DailyTaskView.VideoGainType.DOUBLEGET)
        {
            ConfirmVideoSign();
            return;
        }
        OpenPop();
    }

    private void DisableSign()
    {
        _signBtn.interactable = false;
        _signBtn.gameObject.SetActive(false);
        _signedBtn.gameObject.SetActive(true);
    }

    private void EnableSign()
    {
        _signBtn.interactable = true;
        _signBtn.gameObject.SetActive(true);
        _signedBtn.gameObject.SetActive(false);
    }

    private void OpenPop()
    {
        // Sign2ConfirmView calls this back with true for the video sign and false for the normal
        // one.
        Action<bool> onSignChoice = b => { if (b) ConfirmVideoSign(); else ConfirmNormalSign(); };

        ViewMgr.Instance.OpenView<Sign2ConfirmView>(onSignChoice);
    }

    private void ConfirmNormalSign()
    {
        SoundMgr.Instance.PlayBtnClick();
        TrySign();
    }

    private void ConfirmVideoSign()
    {
        SoundMgr.Instance.PlayBtnClick();
        // Only a completed ad (b true) sends the video sign. Otherwise a tip asks the player to
        // watch the whole video, and nothing is sent.
        ShareAdExt.LoadAutoShowRewardAd(b =>
            {
                if (b)
                {
                    TrySign(true);
                }
                else
                {
                    Tips.ShowMsg("请完整看完视频");
                }
            },
            1
        );
    }


    private void TrySign(bool isVideo = false)
    {
        // Disabling the button first means repeated taps cannot send a second sign while one is
        // pending; the refetch decides whether it returns.
        DisableSign();
        // Sends the id of day last, with 1 for a video sign or 0 for a normal one. On success the
        // award animation flies from that day's icon and the record is refetched when it ends; on
        // failure it is refetched at once.
        Request.SignDo(_signInfo.signs[_signInfo.last].id, isVideo ? 1 : 0, () =>
            {
                UIAnimKit.GoodsAwardAnim(_signDays[_signInfo.last].Find("ItemImg").GetComponent<RectTransform>(),
                    (UIAnimKit.GoodsType) _signInfo.signs[_signInfo.last].awardType, true,
                    () => { GetSignItem(); }, true);
            },
            () => { GetSignItem(); });
    }
}
