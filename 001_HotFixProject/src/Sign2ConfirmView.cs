/*
 * Yes/no confirmation popup. Show stores the Action<bool> passed as its first parameter. Cancel
 * reports false and confirm reports true, each after the click sound and before the view closes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Sign2ConfirmView:ViewBase
{
    protected Transform popView;
    protected Button cancelBtn;
    protected Button confirmBtn;
    
    public override void InitUIMono(BaseMonoBehaviour uiMono)
    {
        base.InitUIMono(uiMono);
        popView = transform.Find("PopView");
        cancelBtn = popView.transform.Find("CancelBtn").GetComponent<Button>();
        confirmBtn = popView.transform.Find("ConfirmBtn").GetComponent<Button>();
    }
    
    protected override void OnEnable()
    {
        base.OnEnable();
        cancelBtn.onClick.AddListener(CancelBtnHandle);
        confirmBtn.onClick.AddListener(ConfirmBtnHandle);
    }
    
    protected override void OnDisable()
    {
        base.OnDisable();
        cancelBtn.onClick.RemoveAllListeners();
        confirmBtn.onClick.RemoveAllListeners();
    }
    
    private void CancelBtnHandle()
    {
        SoundMgr.Instance.PlayBtnClick();
        // The callback runs before CloseView, so it still sees the popup open.
        _action?.Invoke(false);
        ViewMgr.Instance.CloseView<Sign2ConfirmView>();
    }

    private void ConfirmBtnHandle() {
        SoundMgr.Instance.PlayBtnClick();
        _action?.Invoke(true);
        ViewMgr.Instance.CloseView<Sign2ConfirmView>();
    }

    private Action<bool> _action;
    public override void Show(params object[] parameters) {
        // A direct cast, so a first parameter of another type throws; with null, the buttons only
        // close the view.
        _action = (Action<bool>) parameters[0];
        base.Show(parameters);
    }
}
