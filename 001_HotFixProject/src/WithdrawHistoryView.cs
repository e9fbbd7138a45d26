/*
 * Lists the player's withdrawal requests: each time the view is enabled it asks the server for the
 * history, builds one clickable row per returned status, and opens WithdrawInfoView with the
 * clicked entry's MerchId. Rows remember their index into withdrawStatuses, so that array and
 * recordItems must stay aligned. GetStatusString is shared with WithdrawInfoView to label status
 * codes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class WithdrawHistoryView : ViewBase
{
    Button closeBtn;
    Transform scrollGrid;
    GameObject itemPrefab;

    /// <summary>
    /// Parallel to withdrawStatuses: entry i renders statuses[i].
    /// </summary>
    Record[] recordItems;
    WithdrawStatus[] withdrawStatuses;

    public override void InitUIMono(BaseMonoBehaviour uiMono)
    {
        base.InitUIMono(uiMono);
        Init();
    }
    private void Init()
    {
        Transform top = transform.Find("Top");
        closeBtn = top.Find("BackBtn").GetComponent<Button>();
        scrollGrid = transform.Find("Scroll View/Viewport/Content");
        Transform prefabTrans = transform.Find("Prefabs");
        itemPrefab = prefabTrans.Find("Record").gameObject;

        closeBtn.onClick.AddListener(OnCloseClick);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        Request.RequestWithdrawHistory((WithdrawStatus[] result) =>
        {
            // The gameObject test goes through Unity's null comparison, so a reply arriving after
            // the view was destroyed is dropped.
            if (this == null || this.gameObject == null)
                return;
            Refresh(result);
        }, () =>
        {
            Tips.ShowMsg("查询失败，请稍后再试。。。。");
        });
    }

    private void Refresh(WithdrawStatus[] statuses)
    {
        this.withdrawStatuses = statuses;
        // An empty result creates no rows.
        recordItems = new Record[statuses.Length];
        for (int i = 0; i < recordItems.Length; i++)
        {
            GameObject go = GameObject.Instantiate(itemPrefab, scrollGrid);
            go.SetActive(true);
            // Copying i into index gives each click closure its own value instead of the shared
            // loop variable.
            int index = i;
            WithdrawStatus item = statuses[i];
            Record recordItem = new Record(go);
            recordItem.SetData(item.Money, item.PlayTime, GetStatusString(item.State));
            recordItem.onClick = () =>
             {
                 OnRecordClick(index);
             };
            recordItems[i] = recordItem;
        }
    }

    private void OnRecordClick(int index)
    {
        WithdrawStatus withdrawStatus = withdrawStatuses[index];
        ViewMgr.Instance.OpenView<WithdrawInfoView>((int)withdrawStatus.MerchId);
    }

    private void OnCloseClick()
    {
        ViewMgr.Instance.CloseView<WithdrawHistoryView>(true);
    }

    /// <summary>
    /// Maps a status code to its display label; any code outside the six listed states yields an
    /// empty string.
    /// </summary>
    public static string GetStatusString(int status)
    {
        switch (status)
        {
            case (int)WithdrawStatus.Status.Paying:
                return "支付中";
            case (int)WithdrawStatus.Status.Payed:
                return "支付完成";
            case (int)WithdrawStatus.Status.Auditing:
                return "带审核";
            case (int)WithdrawStatus.Status.Audited:
                return "审核通过";
            case (int)WithdrawStatus.Status.PayError:
                return "支付出错";
            case (int)WithdrawStatus.Status.AuditForbid:
                return "审核拒绝";
        }
        return "";
    }

    /// <summary>
    /// Binds one row's Money, Time and Status texts and forwards the row's button click to onClick.
    /// </summary>
    class Record
    {
        Text MoneyText;
        Text TimeText;
        Text StatusText;

        public Action onClick;
        public Record(GameObject gameObject)
        {
            Transform itemTransform = gameObject.transform;
            MoneyText = itemTransform.Find("Money/Text").GetComponent<Text>();
            TimeText = itemTransform.Find("Time/Text").GetComponent<Text>();
            StatusText = itemTransform.Find("Status/Text").GetComponent<Text>();

            gameObject.GetComponent<Button>().onClick.AddListener(OnRecordClick);
        }

        public void SetData(float money, string payTime, string status)
        {
            // Money is in hundredths: 150 shows as +￥1.5.
            MoneyText.text = string.Format("+￥{0}", money / 100.0f);
            TimeText.text = payTime;
            StatusText.text = status;
        }

        public void OnRecordClick()
        {
            onClick?.Invoke();
        }
    }
}
