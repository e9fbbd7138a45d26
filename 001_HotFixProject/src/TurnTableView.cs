/*
 * Runs a prize wheel. Show fetches the prize list and draw counts, fills the slots, and only then
 * displays the view; it closes the view if the request fails. Pressing draw picks a weighted
 * random prize locally and starts a spin that Update animates frame by frame. When the spin lands,
 * the winning slot blinks for three seconds and TurnTableConfirmView opens to claim it, with
 * GetTurnItem as the callback so the list reloads afterwards.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using DalroRen.Script;
using DG.Tweening;
using LitJson;
using UnityEngine;
using UnityEngine.UI;

public class TurnTableView : ViewBase
{
    List<TurnItem> prizeSlots = new List<TurnItem>();

    protected Transform bg;
    protected Transform panel;

    protected Button startDrawBtn;
    protected Text leftDrawTimeText;
    protected Text cleanTimeText;
    protected Button closeBtn;
    protected Text shipinText;

    /// <summary>
    /// Spin state: drawTimer counts slots travelled, drawingIndex is the total to travel,
    /// curActiveSlotIndex is the last slot lit, and stayTime is the seconds spent on the result.
    /// </summary>
    bool isDrawing = false;
    float drawTimer = 0;
    int resultIndex = 0;
    int drawingIndex = 0;
    int curActiveSlotIndex = -1;
    float stayTime = 0;

    LotteryResp curLotteryResp;

    protected Button exchangeBtn;

    public override void InitUIMono(BaseMonoBehaviour uiMono)
    {
        base.InitUIMono(uiMono);
        bg = transform.Find("BG");
        panel = bg.Find("Panel");
        startDrawBtn = bg.Find("StartDrawBtn").GetComponent<Button>();
        leftDrawTimeText = bg.Find("DrawTimes").Find("Count").GetComponent<Text>();
        cleanTimeText = bg.Find("CleanTime").Find("Text").GetComponent<Text>();
        closeBtn = bg.Find("CloseBtn").GetComponent<Button>();

        shipinText = transform.Find("ShipinText").GetComponent<Text>();

        // One TurnItem per child of Panel, in child order; the spin code takes slot positions
        // modulo 12.
        for (int i = 0; i < panel.childCount; i++)
            prizeSlots.Add(new TurnItem(panel.GetChild(i).gameObject));

        exchangeBtn = bg.Find("ExchangeBtn").GetComponent<Button>();

        startDrawBtn.interactable = false;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        startDrawBtn.onClick.AddListener(OnStartDrawBtn);
        closeBtn.onClick.AddListener(OnCloseBtn);
        exchangeBtn.onClick.AddListener(OnExchangeBtn);
    }

    protected override void OnDisable()
    {
        startDrawBtn.onClick.RemoveAllListeners();
        closeBtn.onClick.RemoveAllListeners();
        exchangeBtn.onClick.RemoveAllListeners();
    }

    public override void Show(params object[] parameters)
    {
        Request.TurntableList((result) =>
        {
            // base.Show waits for the list, so the view never appears without data.
            base.Show(parameters);
            curLotteryResp = JsonMapper.ToObject<LotteryResp>(result);
            // ShuiGuojiAward becomes true once three or more videos have been watched today.
            Player.Instance.ShuiGuojiAward = curLotteryResp.currentVideoNum >= 3;
            InitSlotItems();
        }, (result) => { ViewMgr.Instance.CloseView<TurnTableView>(true); });
    }


    protected override void Update()
    {
        if (isDrawing)
        {
            // halfway uses integer division. boost rises from 0 at the start to 1 at the midpoint
            // and back to 0, so speed goes from 1 to 71 slots per second and back. For example,
            // drawingIndex 125 gives halfway 62, and at drawTimer 31 boost is 0.5, giving 36 slots
            // per second.
            var halfway = drawingIndex / 2;
            var boost = Math.Max(0, 1 - Math.Abs(halfway - drawTimer) / halfway);
            var step = (1 + 70 * boost) * Time.deltaTime;
            drawTimer += step;

            // Past the target, the result slot stays solid for one second, then blinks with
            // |cos(7t)| until three seconds, when GetPrize ends the spin.
            if (drawTimer > drawingIndex)
            {
                stayTime += Time.deltaTime;
                if (stayTime > 3)
                {
                    GetPrize();
                }
                else
                {
                    for (int i = 0; i < prizeSlots.Count; i++)
                    {
                        TurnItem item = prizeSlots[i];
                        if (i == resultIndex)
                        {
                            if (stayTime > 1)
                                item.Active(0, (float)Math.Abs(Math.Cos(stayTime*7)));
                            else
                            {
                                item.Active(0, 1);
                            }
                        }
                            
                        else
                            item.Hide();
                    }
                }

                return;
            }

            var index = (int) drawTimer;
            // Slots are repainted only when the integer position reaches a new slot, not on every
            // frame.
            if (index == curActiveSlotIndex)
                return;
            else
                curActiveSlotIndex = index;
            var selectIndex = curActiveSlotIndex % 12;
            for (int i = 0; i < prizeSlots.Count; i++)
            {
                TurnItem item = prizeSlots[i];
                if (i == selectIndex)
                {
                    // The trail alpha is five times this frame's step, so the trail is faint when
                    // slow and strongest near the midpoint.
                    item.Active(step * 5, 1);
                }
                else
                    item.Hide();
            }
        }
    }

    private void GetTurnItem()
    {
        Request.TurntableList((result) =>
        {
            curLotteryResp = JsonMapper.ToObject<LotteryResp>(result);
            Player.Instance.ShuiGuojiAward = curLotteryResp.currentVideoNum >= 3;
            InitSlotItems();
        },
        (result) =>
        {
            startDrawBtn.interactable = false;
            closeBtn.interactable = true;
            Debug.Log(result);
        });
    }

    private void OnCloseBtn()
    {
        SoundMgr.Instance.PlayBtnClick();
        if (isDrawing) return;
        ViewMgr.Instance.CloseView<TurnTableView>(true);
    }

    private void OnExchangeBtn()
    {
        ViewMgr.Instance.OpenView<ExchangeView>(curLotteryResp.thisRoundEndTime);
    }

    private void InitSlotItems()
    {
        // An empty prize list leaves draw disabled and only close usable.
        if (!curLotteryResp.lotteryAwardModels.Any())
        {
            startDrawBtn.interactable = false;
            closeBtn.interactable = true;
            return;
        }

        // Slot i shows model i, so the list must hold at least as many models as Panel has
        // children.
        for (int i = 0; i < prizeSlots.Count; i++)
        {
            TurnItem item = prizeSlots[i];
            item.Data = curLotteryResp.lotteryAwardModels[i];
        }

        SetDrawTimes();
    }

    //设置抽奖数据
    private void SetDrawTimes()
    {
        leftDrawTimeText.text = curLotteryResp.toDayLastLotteryNum.ToString();
        // Days left in the round: the end date minus today's date, ignoring time of day.
        cleanTimeText.text =
            (ConvertStringToDateTime(curLotteryResp.thisRoundEndTime.ToString()).Date - DateTime.Today).Days
            .ToString();
        // whetherLottery 2 disables drawing and 1 enables it; with any other value the buttons
        // keep their previous state.
        if (curLotteryResp.whetherLottery == 2)
        {
            if (curLotteryResp.currentVideoNum < 3)
            {
                shipinText.text =
                        $"今天观看视频为{curLotteryResp.currentVideoNum}/3,还差{3 - curLotteryResp.currentVideoNum}次可以抽奖"
                    ;
            }
            else
            {
                shipinText.text = $"今天观看视频为{curLotteryResp.currentVideoNum}/3,不能抽奖";
            }

            startDrawBtn.interactable = false;
            closeBtn.interactable = true;
        }
        else if (curLotteryResp.whetherLottery == 1)
        {
            if (curLotteryResp.currentVideoNum >= 3)
            {
                shipinText.text = $"今天观看视频为{curLotteryResp.currentVideoNum}/3,可以抽奖";
            }
            else
            {
                shipinText.text =
                    $"今天观看视频为{curLotteryResp.currentVideoNum}/3,不能抽奖";
            }

            startDrawBtn.interactable = true;
            closeBtn.interactable = true;
        }
    }

    private void OnStartDrawBtn()
    {
        SoundMgr.Instance.PlayBtnClick();
        // Both buttons stay locked for the whole spin. They unlock only when SetDrawTimes or a
        // failed refresh runs.
        startDrawBtn.interactable = false;
        closeBtn.interactable = false;
        StartDraw();
    }

    //准备开始抽奖
    private void StartDraw()
    {
        isDrawing = true;
        resultIndex = GetRandomPrize();
        // Random.Range with ints excludes 15, so the spin travels 10 to 14 laps of 12 slots plus
        // resultIndex, landing where drawingIndex % 12 equals resultIndex.
        drawingIndex = 12 * UnityEngine.Random.Range(10, 15); //旋转几个医圈
        drawingIndex += resultIndex;
        drawTimer = 0;
        curActiveSlotIndex = -1;
        stayTime = 0;
    }

    //获取奖品Index
    private int GetRandomPrize()
    {
        int rate = 0;
        // Weighted pick: the weights are summed, a roll falls in [0, sum), and weights are
        // subtracted in order until the roll goes negative. With weights 50, 30, 20 and a roll of
        // 65: 65 - 50 = 15 stays non-negative, then 15 - 30 = -15, so index 1 wins.
        curLotteryResp.lotteryAwardModels.ForEach(u => rate += u.drawProbability);
        Debug.Log("总抽奖概率为：" + rate);
        rate = UnityEngine.Random.Range(0, rate);
        int index = 0;
        for (index = 0; index < curLotteryResp.lotteryAwardModels.Count; index++)
        {
            rate -= curLotteryResp.lotteryAwardModels[index].drawProbability;
            if (rate >= 0)
                continue;
            break;
        }

        // Maps the chosen model back to the first list position holding that same reference.
        index = curLotteryResp.lotteryAwardModels.FindIndex(u => u == curLotteryResp.lotteryAwardModels[index]);
        Debug.Log(
            $"抽奖的最终结果是:{index},奖品名{curLotteryResp.lotteryAwardModels[index].awardChineseName},奖品Id{curLotteryResp.lotteryAwardModels[index].awardId}");
        return index;
    }

    //抽奖成功时，请求数据并打开确认奖品界面
    private void GetPrize()
    {
        isDrawing = false;
        OpenConfirmView();
    }

    //抽奖结束
    private void DrawOver()
    {
        GetTurnItem();
    }

    private void OpenConfirmView()
    {
        Action action = GetTurnItem;

        // Passes the won model, true for a real win, and GetTurnItem so the counts refresh after
        // the claim.
        ViewMgr.Instance.OpenView<TurnTableConfirmView>(curLotteryResp.lotteryAwardModels[resultIndex], true,
            action);
    }

    private DateTime ConvertStringToDateTime(string timeStamp)
    {
        DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
        // The timestamp is read as milliseconds; appending four zeros multiplies it by 10,000 to
        // get 100-nanosecond ticks. For example, 1500 becomes 15000000 ticks, or 1.5 s, added to
        // the local Unix epoch.
        long lTime = long.Parse(timeStamp + "0000");
        TimeSpan toNow = new TimeSpan(lTime);
        return dtStart.Add(toNow);
    }
}

/// <summary>
/// Wraps one wheel slot: a prize image that doubles as a preview button, a label, a selection
/// highlight and a trail image.
/// </summary>
internal class TurnItem
{
    private GameObject _obj;
    private RedLotteryAwardModel _data;

    public RedLotteryAwardModel Data
    {
        get => _data;
        set
        {
            _data = value;
            // A null model hides the image. Otherwise the texture loads asynchronously and is
            // skipped if the image is gone or nothing loads. The label is cleared in both cases.
            if (value == null)
            {
                img.gameObject.SetActive(false);
            }
            else
            {
                img.gameObject.SetActive(true);
                MonoSingleton<ResLoader>.Instance.Load("Texture/TurnTable/" + value.awardImage + ".png", r =>
                {
                    if (img == null || r == null)
                        return;
                    img.texture = r as Texture2D;
                    img.SetNativeSize();
                });
            }

            _text.text = "";
        }
    }

    public RawImage img;
    private Text _text;
    private Image _select;
    private Image _tuowei;
    private Button _btn;

    public TurnItem(GameObject obj)
    {
        _obj = obj;
        img = obj.transform.Find("Item").GetComponent<RawImage>();
        _btn = obj.transform.Find("Item").GetComponent<Button>();
        _text = obj.transform.Find("Text").GetComponent<Text>();
        _text.text = "";
        _select = obj.transform.Find("Select").GetComponent<Image>();

        _tuowei = obj.transform.Find("tuowei").GetComponent<Image>();

        _btn.onClick.AddListener(OnBtnHandle);

        Hide();
    }

    void OnBtnHandle()
    {
        // Preview only: false tells the confirm view not to claim the prize, and no callback is
        // passed.
        ViewMgr.Instance.OpenView<TurnTableConfirmView>(Data, false, null);
    }

    public void Active(float tuoweiEff, float alpha)
    {
        // The point sound plays when the slot lights up, not on every frame it stays lit.
        bool lit = _select.gameObject.activeSelf;
        _select.gameObject.SetActive(true);
        _tuowei.gameObject.SetActive(true);
        // Only the alpha changes; both images keep their existing colour.
        _tuowei.color = new Color(_tuowei.color.r, _tuowei.color.g, _tuowei.color.b, tuoweiEff);
        _select.color = new Color(_select.color.r, _select.color.g, _select.color.b, alpha);
        if (!lit)
            SoundMgr.Instance.PlayEff("turnpoint");
    }

    public void Hide()
    {
        _select.gameObject.SetActive(false);
        _tuowei.gameObject.SetActive(false);
    }

    public void Clear()
    {
        Hide();
    }
}
