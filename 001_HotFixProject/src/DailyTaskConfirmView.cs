/*
 * Pop-up that confirms a daily task reward: Show expects a DailyTaskView.TaskItemModel and two
 * callbacks, and ShowPop fills the description, reward amount and icon from the model. The ad and
 * normal get buttons are wired on each showing with the caller's callbacks, while the no-thanks
 * button is wired on enable. Every button closes the view after its action. OnDisable removes the
 * listeners from all three buttons, which drops the per-showing callbacks before the next use.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class DailyTaskConfirmView : ViewBase
{
    private RectTransform _popPanel;
    private Button _popGetBtn;
    private Button _popAdGetBtn;
    private Button _popNoThxBtn;
    private Text _popDescribeTxt;
    private Text _popRewardTxt;
    private RawImage _popRewardIcon;
    

    public override void InitUIMono(BaseMonoBehaviour uiMono)
    {
        base.InitUIMono(uiMono);

        _popPanel = transform.Find("Pop").GetComponent<RectTransform>();
        _popGetBtn = _popPanel.Find("GetBtn").GetComponent<Button>();
        _popNoThxBtn = _popPanel.Find("NoThxBtn").GetComponent<Button>();
        _popAdGetBtn = _popPanel.Find("AdGetBtn").GetComponent<Button>();
        _popDescribeTxt = _popPanel.Find("Describe").GetComponent<Text>();
        _popRewardTxt = _popPanel.Find("Reward/RewardText").GetComponent<Text>();
        _popRewardIcon = _popPanel.Find("Reward/RewardIcon").GetComponent<RawImage>();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        _popNoThxBtn.onClick.AddListener(() =>
        {
            SoundMgr.Instance.PlayBtnClick();
            ViewMgr.Instance.CloseView<DailyTaskConfirmView>(true);
        });
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        _popGetBtn.onClick.RemoveAllListeners();
        _popAdGetBtn.onClick.RemoveAllListeners();
        _popNoThxBtn.onClick.RemoveAllListeners();
    }
    

    /// <summary>
    /// The icon path is chosen by reward type and loaded asynchronously through ResLoader; the cast
    /// with as leaves the texture null if the loaded asset is not a Texture2D.
    /// </summary>
    private void ShowPop(DailyTaskView.TaskItemModel model, System.Action clickADBtn, System.Action  clickNormalBtn)
    {
        _popDescribeTxt.text = model.taskDescribe;
        _popRewardTxt.text = model.rewardNum.ToString();
        string resPath = "";
        switch (model.rewardType)
        {
            case DailyTaskView.RewardType.COIN:
                resPath = "ui/taskResource/task_zuanshi.png";
                break;
            case DailyTaskView.RewardType.RMB:
                resPath = "ui/taskResource/task_zuanshizise.png";
                break;
            case DailyTaskView.RewardType.POWER:
                resPath = "ui/taskResource/task_tili.png";
                break;
        }
        ResLoader.Instance.Load(resPath, (UnityEngine.Object sp) =>
        {
            _popRewardIcon.texture = (sp as Texture2D);
        });

        _popAdGetBtn.onClick.AddListener(() =>
        {
            SoundMgr.Instance.PlayBtnClick();
            clickADBtn?.Invoke();
            ViewMgr.Instance.CloseView<DailyTaskConfirmView>(true);
        });


        _popGetBtn.onClick.AddListener(() =>
        {
            SoundMgr.Instance.PlayBtnClick();
            clickNormalBtn?.Invoke();
            ViewMgr.Instance.CloseView<DailyTaskConfirmView>(true);
        });
    }

    public override void Show(params object[] parameters)
    {
        base.Show(parameters);
        var model = (DailyTaskView.TaskItemModel)parameters[0];
        // parameters must hold the model, the ad callback and the normal callback in that order.
        // Fewer than three entries throw, but null callbacks are accepted because the handlers use
        // ?.Invoke.
        ShowPop(model, (System.Action)parameters[1], (System.Action)parameters[2]);
    }

}
