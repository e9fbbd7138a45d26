/*
 * Drives a side bar of four feature buttons that slides in and marks the active button. InitUIMono
 * caches the buttons and publishes the instance through a static accessor, which OnDestroy clears.
 * Each click plays a sound, closes all four feature views and opens the one for its index. Show
 * takes the index to mark, slides the bar in and animates each button's two images, while Hide
 * resets the mark and slides the bar out.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ButtonsView : ViewBase
{
    /// <summary>
    /// Set in InitUIMono and cleared in OnDestroy, so Instance is null before the view is built and
    /// after it is destroyed.
    /// </summary>
    private static ButtonsView _instance;
    public static ButtonsView Instance
    {
        get
        {
            return _instance;
        }
    }

    protected Transform buttonParent;
    protected Button signBtn;
    protected Button taskBtn;
    protected Button shopBtn;
    protected Button shuiGuoJiBtn;
    protected List<Button> buttons;

    public override void InitUIMono(BaseMonoBehaviour uiMono)
    {
        base.InitUIMono(uiMono);
        _instance = this;
        buttonParent = transform.Find("buttonParent");
        signBtn = buttonParent.Find("signBtn").GetComponent<Button>();
        taskBtn = buttonParent.Find("taskBtn").GetComponent<Button>();
        shopBtn = buttonParent.Find("shopBtn").GetComponent<Button>();
        shuiGuoJiBtn = buttonParent.Find("shuiGuoJiBtn").GetComponent<Button>();
        buttons = new List<Button>();
        buttons.Add(signBtn);
        buttons.Add(taskBtn);
        buttons.Add(shopBtn);
        buttons.Add(shuiGuoJiBtn);
        // The turntable button is hidden but keeps its slot in buttons and index 3 in BtnHandle.
        shuiGuoJiBtn.gameObject.SetActive(false);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        signBtn.onClick.AddListener(() =>
        {
            BtnHandle(0);
        });
        taskBtn.onClick.AddListener(() =>
        {
            BtnHandle(1);
        });
        shopBtn.onClick.AddListener(() =>
        {
            BtnHandle(2);
        });
        shuiGuoJiBtn.onClick.AddListener(() =>
        {
            BtnHandle(3);
        });
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        signBtn.onClick.RemoveAllListeners();
        taskBtn.onClick.RemoveAllListeners();
        shopBtn.onClick.RemoveAllListeners();
        shuiGuoJiBtn.onClick.RemoveAllListeners();
    }

    /// <summary>
    /// All four views are closed before the chosen one opens, so only one feature panel is open at
    /// a time; an index outside 0..3 just closes them all.
    /// </summary>
    protected void BtnHandle(int index)
    {
        SoundMgr.Instance.PlayBtnClick();
        ViewMgr.Instance.CloseView<Sign2View>(true);
        ViewMgr.Instance.CloseView<DailyTaskView>(true);
        ViewMgr.Instance.CloseView<ShopView>(true);
        ViewMgr.Instance.CloseView<TurnTableView>(true);
        if (index == 0)
            ViewMgr.Instance.OpenView<Sign2View>();
        else if (index == 1)
            ViewMgr.Instance.OpenView<DailyTaskView>();
        else if (index == 2)
            ViewMgr.Instance.OpenView<ShopView>();
        else if (index == 3)
            ViewMgr.Instance.OpenView<TurnTableView>();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        signBtn.onClick.RemoveAllListeners();
        taskBtn.onClick.RemoveAllListeners();
        shopBtn.onClick.RemoveAllListeners();
        shuiGuoJiBtn.onClick.RemoveAllListeners();
        _instance = null;
    }

    /// <summary>
    /// -1 means no button is marked; Show compares against it to skip repeated requests for the
    /// same index.
    /// </summary>
    protected int curIndex = -1;
    /// <summary>
    /// For the chosen index img1 slides to x 600 and img2 to 0, and the other buttons do the
    /// reverse, so with index 1 only button 1 shows img2.
    /// </summary>
    protected void ShowBtnIndex(int index)
    {
        curIndex = index;
        float duration = 0.2f;
        for(int i = 0; i < buttons.Count; i++)
        {
            RectTransform rect1 = buttons[i].transform.Find("img1").GetComponent<RectTransform>();
            RectTransform rect2 = buttons[i].transform.Find("img2").GetComponent<RectTransform>();
            if(i == index)
            {
                rect1.DOAnchorPosX(600, duration);
                rect2.DOAnchorPosX(0, duration);
            } 
            else
            {
                rect1.DOAnchorPosX(0, duration);
                rect2.DOAnchorPosX(600, duration);
            }
        }
    }    

    public override void Show(params object[] parameters)
    {
        // parameters[0] must be a boxed int. When it equals the current index the slide-in is not
        // replayed.
        int index = (int)(parameters[0]);
        if (index == curIndex)
            return;
        gameObject.SetActive(true);
        RectTransform rect = buttonParent.GetComponent<RectTransform>();
        Vector2 pos = rect.anchoredPosition;
        // The bar is snapped to x 600 before tweening to -50, so every slide-in starts from the
        // same place.
        pos.x = 600;
        rect.anchoredPosition = pos;
        rect.DOAnchorPosX(-50, 0.5f);
        ShowBtnIndex(index);
    }

    public override void Hide(bool isDestroy)
    {
        // Clearing curIndex lets the next Show with the same index run again.
        curIndex = -1;

        RectTransform rect = buttonParent.GetComponent<RectTransform>();
        rect.DOAnchorPosX(600, 0.5f);

        base.Hide(isDestroy);
    }
}
