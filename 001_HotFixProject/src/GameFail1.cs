/*
 * A game-over screen with three choices. btn1 reports the result and starts a new game, and btn2
 * plays a rewarded ad and restarts only if it succeeds. btn3 finishes the game. Show bounces the
 * icon and the first two buttons in, and reveals btn3 only after btn2's tween ends and a Timer
 * delay. OnDisable removes the listeners and kills these tweens.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class GameFail1 : ViewBase
{
    protected RectTransform icon;
    protected Button btn1;
    protected Button btn2;
    protected Button btn3;

    public override void InitUIMono(BaseMonoBehaviour uiMono)
    {
        base.InitUIMono(uiMono);
        icon = transform.Find("icon").GetComponent<RectTransform>();
        btn1 = transform.Find("btn1").GetComponent<Button>();
        btn2 = transform.Find("btn2").GetComponent<Button>();
        btn3 = transform.Find("btn3").GetComponent<Button>();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // The view closes before Game.Report and Game.ReGame run, so the new game starts without
        // this screen open.
        btn1.onClick.AddListener(() =>
        {
            SoundMgr.Instance.PlayBtnClick();
            ViewMgr.Instance.CloseView<GameFail1>();
            Game.Report();
            Game.ReGame();
        });
        btn2.onClick.AddListener(() =>
        {
            SoundMgr.Instance.PlayBtnClick();
            ShareAdExt.LoadAutoShowRewardAd(b =>
            {
                // Only a true ad result reports the video and restarts; on false the screen stays
                // open.
                if (b)
                {
                    Request.VideoReport(Request.VideoType.GameFailResurgence);
                    ViewMgr.Instance.CloseView<GameFail1>();
                    Game.Restart();
                }
                
            }, 1);
        });
        btn3.onClick.AddListener(() =>
        {
            SoundMgr.Instance.PlayBtnClick();
            ViewMgr.Instance.CloseView<GameFail1>();
            Game.Done(true);
        });
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        btn1.onClick.RemoveAllListeners();
        btn2.onClick.RemoveAllListeners();
        btn3.onClick.RemoveAllListeners();
        // Killing the tweens stops their onComplete callbacks from firing on a hidden view.
        icon.DOKill();
        btn1.transform.DOKill();
        btn2.transform.DOKill();
        btn3.transform.DOKill();
    }

    public override void Show(params object[] parameters)
    {
        ConfirmView.Hide();
        base.Show(parameters);
        // After the icon's 2 s scale-in ends, its pivot moves to the top-right corner and a second
        // bounce rotates it to zero.
        icon.localScale = Vector3.zero;
        icon.DOScale(Vector3.one,2).SetEase(Ease.OutBounce).onComplete = () =>
        {
            // Unity's == is true for a destroyed object, so the callback quits if the view was
            // destroyed mid-tween.
            if (icon == null) return;
            icon.pivot = Vector2.one;
            icon.DORotate(Vector3.zero, 2).SetEase(Ease.OutBounce);
        };
        btn1.transform.localScale = btn2.transform.localScale = Vector3.zero;
        btn1.transform.DOScale(Vector3.one,2).SetDelay(0.2f).SetEase(Ease.OutBounce);
        // btn3 is hidden now and appears only through the Timer callback that starts after btn2's
        // delayed 2 s scale-in ends.
        btn2.transform.DOScale(Vector3.one,2).SetDelay(0.2f).SetEase(Ease.OutBounce).onComplete = () =>
        {
            Timer.Start(2, () =>{if(btn3!=null)btn3.gameObject.SetActive(true);}, 1);
        };
        btn3.gameObject.SetActive(false);
        
    }
}
