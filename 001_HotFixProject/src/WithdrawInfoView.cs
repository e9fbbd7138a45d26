/*
 * Shows the timeline of one withdrawal: Show takes the id from its first argument, requests that
 * entry's status, and fills up to three StateItem steps that start hidden. The submitted step
 * always appears with its connector line, and the processing step shows the status label. The
 * final step, plus the line leading to it, appears only once the status is Payed.
 */
using UnityEngine;
using UnityEngine.UI;

public class WithdrawInfoView : ViewBase
{
    private Button closeBtn;
    StateItem startItem;
    StateItem stateItem;
    StateItem endItem;


    public override void InitUIMono(BaseMonoBehaviour uiMono)
    {
        base.InitUIMono(uiMono);
        Init();
    }
    private void Init()
    {
        Transform top = transform.Find("Top");
        closeBtn = top.Find("BackBtn").GetComponent<Button>();
        Transform content = transform.Find("Content");
        startItem = new StateItem(content.GetChild(0).gameObject);
        stateItem = new StateItem(content.GetChild(1).gameObject);
        endItem = new StateItem(content.GetChild(2).gameObject);
        closeBtn.onClick.AddListener(OnCloseClick);
    }

    public override void Show(params object[] parameters)
    {
        base.Show(parameters);
        // The first parameter must be a boxed int; unboxing any other numeric type throws
        // InvalidCastException.
        int merchId = (int)parameters[0];
        Request.RequestWithdrawState(merchId, (WithdrawStatus status) =>
        {
            // Money is in hundredths, so 2000 reads as 20 in the submission text.
            startItem.SetData(status.PlayTime, string.Format("{0}元提现申请已提交", status.Money / 100.0f));
            startItem.SetNext();
            stateItem.SetData(status.ProcTime, WithdrawHistoryView.GetStatusString(status.State));
            if (status.State == (int)WithdrawStatus.Status.Payed)
            {
                stateItem.SetNext();
                endItem.SetData(status.FinalTime, string.Format("{0}元发放至您的微信，注意查收", status.Money / 100.0f));
            }
        }, () =>
        {
            Tips.ShowMsg("查询失败，请稍后再试。。。。");
        });
    }

    private void OnCloseClick()
    {
        ViewMgr.Instance.CloseView<WithdrawInfoView>(true);
    }

    /// <summary>
    /// Wraps one timeline step: SetData fills and reveals it, and SetNext turns on the connector
    /// Line.
    /// </summary>
    class StateItem
    {
        public Text Time;
        public Text Description;
        public Transform Line;
        public GameObject gameObject;

        public StateItem(GameObject gameObject)
        {
            Transform itemTransform = gameObject.transform;
            this.gameObject = gameObject;
            Time = itemTransform.Find("Time").GetComponent<Text>();
            Description = itemTransform.Find("Description").GetComponent<Text>();
            Line = itemTransform.Find("Line");
            // Both the line and the step start hidden, so steps that never get SetData stay
            // invisible.
            Line.gameObject.SetActive(false);
            this.gameObject.SetActive(false);
        }

        public void SetData(string time, string value)
        {
            Time.text = time;
            Description.text = value;
            gameObject.SetActive(true);
        }

        public void SetNext()
        {
            Line.gameObject.SetActive(true);
        }
    }
}
