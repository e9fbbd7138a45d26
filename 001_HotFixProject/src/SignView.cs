/*
 * A sign panel whose InitUIMono looks up five item transforms and two buttons by name; Show and
 * Hide pass straight through to ViewBase.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SignView : ViewBase
{
    protected Transform item1;
    protected Transform item2;
    protected Transform item3;
    protected Transform item4;
    protected Transform item5;

    protected Button closeBtn;
    protected Button button;

    public override void InitUIMono(BaseMonoBehaviour uiMono)
    {
        base.InitUIMono(uiMono);

        item1 = transform.Find("item1");
        item2 = transform.Find("item2");
        item3 = transform.Find("item3");
        item4 = transform.Find("item4");
        item5 = transform.Find("item5");

        closeBtn = transform.Find("closeBtn").GetComponent<Button>();
        button = transform.Find("button").GetComponent<Button>();


    }

    protected override void OnEnable()
    {
        // The close button closes this view through ViewMgr with the true flag; the listener is
        // registered on every enable.
        closeBtn.onClick.AddListener(() =>
        {
            ViewMgr.Instance.CloseView<SignView>(true);
        });
        button.onClick.AddListener(() =>
        {
        });
    }



    protected override void OnDisable()
    {
    }

    public override void Hide(bool isDestroy)
    {
        base.Hide(isDestroy);
    }

    public override void Show(params object[] parameters)
    {
        base.Show(parameters);
    }
}
