/*
 * Shows short floating text messages from a shared pool of views. When the pool is empty, ShowMsg
 * loads the tips prefab, creates ten instances under Canvas/TopLayer, then pops one and shows it.
 * Each tip fades and rises for two seconds, then hides itself and goes back on the stack for
 * reuse.
 */
using System;
using System.Collections.Generic;
using DalroRen.Script;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Tips : ViewBase
{
    /// <summary>
    /// Static, so every caller of ShowMsg shares the same stack of idle tip views.
    /// </summary>
    private static readonly Stack<Tips> _pool = new Stack<Tips>();
    private static Tips instance;
    protected Image image;
    protected RectTransform rectTransform;
    protected Text text;

    public static void ShowMsg(string msg)
    {
        if (_pool.Count <= 0)
        {
            Load();
        }

        var tip = _pool.Pop();
        tip.Show(msg);
    }

    private static void Load()
    {
        var url = "ui/tips.prefab";
        MonoSingleton<ResLoader>.Instance.Load(url, uiViewSource =>
        {
            if (uiViewSource == null)
            {
                Debug.LogError("View path not found:" + url);
                return;
            }

            for (var i = 0; i < 10; ++i)
            {
                var ui = UnityEngine.Object.Instantiate(uiViewSource as GameObject,
                    GameObject.Find("Canvas/TopLayer").transform);
                var mono = ui.AddComponent<BaseMonoBehaviour>();
                mono.gameObject.SetActive(false);

                var view = new Tips();
                view.InitUIMono(mono);
                _pool.Push(view);
            }
        });
    }

    public override void InitUIMono(BaseMonoBehaviour uiMono)
    {
        base.InitUIMono(uiMono);

        instance = this;
        rectTransform = transform.GetComponent<RectTransform>();
        image = rectTransform.GetComponent<Image>();
        text = transform.Find("text").GetComponent<Text>();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Stops the position tween if the tip is disabled mid-animation.
        rectTransform.DOKill();
    }

    public override void Show(params object[] parameters)
    {
        // With no argument the text is cleared; otherwise the first argument must be a string.
        text.text = parameters.Length >= 1 ? (string) parameters[0] : "";
        rectTransform.anchoredPosition = Vector2.zero;
        gameObject.SetActive(true);
        image.color = Color.white;
        image.DOFade(0, 2f);
        // After 2 s the image is fully transparent and the tip sits 300 units above centre. Only
        // then does it deactivate and return to the pool.
        rectTransform.DOAnchorPosY(300, 2f).onComplete = () =>
        {
            gameObject.SetActive(false);
            _pool.Push(this);
        };
    }

    public override void Hide(bool isDestroy = false)
    {
        gameObject.SetActive(false);
    }
}
