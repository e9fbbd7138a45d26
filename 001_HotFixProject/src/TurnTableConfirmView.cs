/*
 * Shows one turntable prize and, when it is a real win, claims it on confirm. Show expects three
 * parameters in order: the prize model, whether it was won, and a callback. On confirm, a won
 * prize goes to the lottery request. Both success and failure close the view and run the callback,
 * and success also plays the award animation. A prize that is only being viewed just closes.
 */
using System;
using DalroRen.Script;
using DG.Tweening;

using UnityEngine;
using UnityEngine.UI;

public class TurnTableConfirmView : ViewBase
{
    protected Text getDescribeText;
    protected Button confirmBtn;
    protected RawImage getImage;

    protected RedLotteryAwardModel data;
    protected bool isGetAward;
    protected Action action;

    public override void InitUIMono(BaseMonoBehaviour uiMono)
    {
        base.InitUIMono(uiMono);
        getDescribeText = transform.Find("GetDescribeText").GetComponent<Text>();
        confirmBtn = transform.Find("ConfirmBtn").GetComponent<Button>();
        getImage = transform.Find("GetImage").GetComponent<RawImage>();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        confirmBtn.onClick.AddListener(ConfirmPrize);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        confirmBtn.onClick.RemoveAllListeners();
    }

    private void ConfirmPrize()
    {
        SoundMgr.Instance.PlayBtnClick();

        if (isGetAward)
        {
            Action showAward =() =>
                {
                    UIAnimKit.GoodsType goodsType = UIAnimKit.GoodsType.Other;
                    // awardType 1, 2 and 3 map to Power, Cash and Gold; any other value animates
                    // as Other. The plural flag is set when awardNum exceeds 1.
                    if (data.awardType == 1)
                        goodsType = UIAnimKit.GoodsType.Power;
                    else if (data.awardType == 2)
                        goodsType = UIAnimKit.GoodsType.Cash;
                    else if (data.awardType == 3)
                        goodsType = UIAnimKit.GoodsType.Gold;

                    UIAnimKit.GoodsAwardAnim(getImage.GetComponent<RectTransform>(), goodsType,
                        data.awardNum > 1, null, true);
                    ViewMgr.Instance.CloseView<TurnTableConfirmView>(true);
                    this.action?.Invoke();
                };

            // The callback also runs on failure, so the caller refreshes its state either way.
            Request.TurntableLottery(data.id, (result) => showAward.Invoke(), (result) =>
            {
                ViewMgr.Instance.CloseView<TurnTableConfirmView>(true);
                this.action?.Invoke();
            });
        }
        else
        {
            // Preview mode: the view closes without running the callback.
            ViewMgr.Instance.CloseView<TurnTableConfirmView>(true);
        }
    }

    public override void Show(params object[] parameters)
    {
        data = (RedLotteryAwardModel) parameters[0];
        isGetAward = (bool) parameters[1];
        action = (Action) parameters[2];

        if (isGetAward)
        {
            getDescribeText.text = $"恭喜获得: {data.awardChineseName} x {data.awardNum}";
        }
        else
        {
            getDescribeText.text = $"{data.awardChineseName} x {data.awardNum}";
        }

        // The prize texture loads asynchronously; a missing texture or a destroyed image leaves
        // the old picture in place.
        MonoSingleton<ResLoader>.Instance.Load("Texture/TurnTable/" + data.awardImage + ".png", r =>
        {
            if (getImage == null || r == null)
                return;
            getImage.texture = r as Texture2D;
            getImage.SetNativeSize();
        });


        base.Show(parameters);
    }
}
