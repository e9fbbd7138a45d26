/*
 * Keeps a single spinner view: the first static Show opens it on the top layer and InitUIMono
 * records the instance. After that, static Show and Hide only toggle its active state.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

class WaitView : ViewBase
{
    static WaitView instance;
    List<RectTransform> _list = new List<RectTransform>();
    public static void Show()
    {
        if (instance == null)
            ViewMgr.Instance.OpenViewOnLayer<WaitView>(ViewLayer.Top);
        else
            instance.gameObject.SetActive(true);
    }

    public static void Hide()
    {
        if (instance == null) return;
        instance.gameObject.SetActive(false);
    }

    public override void InitUIMono(BaseMonoBehaviour uiMono)
    {
        base.InitUIMono(uiMono);
        instance = this;
        for (int i = 0; i < 7; i++)
        {
            // Children named 1 through 7 must exist, or GetComponent is called on a null
            // transform.
            RectTransform tr = transform.Find((i + 1).ToString()).GetComponent<RectTransform>();
            _list.Add(tr);
        }
    }

    public override void Show(params object[] parameters)
    {
        gameObject.SetActive(true);

        for (int i = 0; i < _list.Count; i++)
        {
            // Killing first keeps repeated Show calls from stacking tweens; bar i starts after i *
            // 0.1 s, so the seventh waits 0.6 s.
            DOTween.Kill(_list[i], false);
            _list[i].DOScaleY(5, 0.5f).SetDelay(i * 0.1f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.OutBack);
        }
    }

    public override void Hide(bool isDestroy)
    {
        foreach (RectTransform item in _list)
            DOTween.Kill(item, false);
        base.Hide(isDestroy);
    }
}
