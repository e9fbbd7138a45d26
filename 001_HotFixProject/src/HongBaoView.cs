/*
 * Shows a reward popup after a game win. A cash amount is rolled on enable. The main button plays
 * a rewarded ad and claims that amount through Request.HongBao if the ad is watched. Every path,
 * including the close button, ends in Done, which closes this popup and both win views and then
 * finishes the game.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class HongBaoView : ViewBase
{
    protected Button btn1;
    protected Button closeBtn;
    public override void InitUIMono(BaseMonoBehaviour uiMono)
    {
        base.InitUIMono(uiMono);
        btn1 = transform.Find("btn1").GetComponent<Button>();
        closeBtn = transform.Find("closeBtn").GetComponent<Button>();
    }
    protected override void OnEnable()
    {
        // Rolled once per enable, so the amount stays fixed while the popup is open, however often
        // the button is pressed.
        var cash = Utils.Random(GameConfig.Instance.gameWinDown, GameConfig.Instance.gameWinUp);
        btn1.onClick.AddListener(() =>
        {
            SoundMgr.Instance.PlayBtnClick();
            ShareAdExt.LoadAutoShowRewardAd((b) =>
            {
                if (b)
                {
                    // Done is both the success and the failure callback, so the game finishes
                    // whatever the request returns.
                    Request.HongBao(cash, Done, Done);
                }
                else
                {
                    Done();
                }
                
            },1);
        });
        closeBtn.onClick.AddListener(() =>
        {
            SoundMgr.Instance.PlayBtnClick();
            Done();
        });
    }

    private void Done()
    {
        ViewMgr.Instance.CloseView<HongBaoView>();
        ViewMgr.Instance.CloseView<GameWin1>();
        ViewMgr.Instance.CloseView<GameWin2>();
        Game.Done(true);
    }
    
    protected override void OnDisable()
    {
        base.OnDisable();
        btn1.onClick.RemoveAllListeners();
        closeBtn.onClick.RemoveAllListeners();
    }
}
