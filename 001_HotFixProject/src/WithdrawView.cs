/*
 * Drives the cash-out screen: on enable it shows the player's cash coins, requests the payout
 * tiers, and re-requests them whenever the player raises PlayerChangeEvent, unsubscribing on
 * disable. RefreshPayInfos rebuilds one PayItem per tier and stores the data, token and tier array
 * that the click handlers read afterwards. Tier clicks change curSelectedIndex and the hint texts;
 * the withdraw button checks the condition and coin balance before sending the stored token.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

class WithdrawView : ViewBase
{
    Button closeBtn;
    Text CashText;
    Text ConvertMoneyText;
    Text ReceivedMoneyText;
    Button withdrawRecordBtn;
    Transform payInfoGrid;
    /// <summary>
    /// Index-aligned with withdrawInfos; rebuilt on every tier response.
    /// </summary>
    PayItem[] payItemViews;
    /// <summary>
    /// Set by RefreshPayInfos to the server's current tier, then changed by tier clicks.
    /// </summary>
    int curSelectedIndex = 0;
    /// <summary>
    /// Token from the last tier response; it is what the withdraw request sends.
    /// </summary>
    string payToken;
    GameObject itemPrefab = null;
    WithdrawData withdrawData;
    WithdrawInfo[] withdrawInfos;
    Button withdrawBtn;
    Text withdrawTip;
    Text conditionText;

    public override void InitUIMono(BaseMonoBehaviour uiMono)
    {
        base.InitUIMono(uiMono);
        Init();

    }
    protected override void OnEnable()
    {
        RefreshInfo();
        RefreshPayInfo();
        // Subscribed after the first refresh and removed in OnDisable, so a disabled view sends no
        // requests on player changes.
        Player.Instance.AddListener<PlayerChangeEvent>(RefreshPayInfo);
    }
    protected override void OnDisable()
    {
        base.OnDisable();
        Player.Instance.RemoveListener<PlayerChangeEvent>(RefreshPayInfo);
    }
    private void Init()
    {
        Transform top = transform.Find("Top");
        closeBtn = top.Find("BackBtn").GetComponent<Button>();
        Transform infoTrans = top.Find("Info");
        CashText = infoTrans.Find("CurrenCashText").GetComponent<Text>();
        ConvertMoneyText = infoTrans.Find("ConvertMoneyText").GetComponent<Text>();
        ReceivedMoneyText = infoTrans.Find("ReceivedMoneyText").GetComponent<Text>();
        withdrawRecordBtn = infoTrans.Find("WithdrawRecordBtn").GetComponent<Button>();
        Transform content = transform.Find("Content");
        payInfoGrid = content.Find("Grid");
        conditionText = content.Find("Ccondition/Text").GetComponent<Text>();
        Transform downTrans = transform.Find("Down");
        withdrawBtn = downTrans.Find("WithdrawBtn").GetComponent<Button>();
        withdrawTip = downTrans.Find("WithdrawTip").GetComponent<Text>();
        Transform prefabTrans = transform.Find("Prefabs");
        itemPrefab = prefabTrans.Find("Item").gameObject;

        closeBtn.onClick.AddListener(OnCloseBtnClick);
        withdrawBtn.onClick.AddListener(OnWithdrawClick);
        withdrawRecordBtn.onClick.AddListener(OnWithdrawRecordClick);
    }

    public void RefreshInfo()
    {
        CashText.text = string.Format("当前现金币:{0}", Player.Instance.Cash);
        // 10000 cash coins make one yuan, shown with two decimals: 12345 coins give 1.23.
        ConvertMoneyText.text = "约<size=55>" + (Player.Instance.Cash / 10000f).ToString("#0.00") + "</size>元";

        // Placeholder until RefreshPayInfos writes the real total from WithdrawSum.
        ReceivedMoneyText.text = string.Format("已累计领取：{0}", 0);
    }

    private void RefreshPayInfo(object sender = null, IEvent evt = null)
    {
        Request.RequestWithdrawInfos((WithdrawData withdrawData) =>
        {
            // Unity's null comparison on gameObject drops replies that arrive after the view is
            // destroyed.
            if (this == null || this.gameObject == null)
                return;
            RefreshPayInfos(withdrawData);
        }, () =>
        {
            Tips.ShowMsg("请求超时，请稍后再试。。。");
        });
    }

    private void RefreshPayInfos(WithdrawData withdrawData)
    {
        // Old items are destroyed before rebuilding, so repeated responses never pile up rows.
        if (payItemViews != null)
        {
            foreach (PayItem item in payItemViews)
                GameObject.Destroy(item.gameObject);
        }
        this.withdrawData = withdrawData;
        WithdrawInfo curWithdrawInfo = null;
        payToken = withdrawData.PlayToken;
        withdrawInfos = withdrawData.WithdrawInfos.ToArray();
        payItemViews = new PayItem[withdrawInfos.Length];
        for (int i = 0; i < payItemViews.Length; i++)
        {
            int index = i;
            GameObject go = GameObject.Instantiate(itemPrefab, payInfoGrid);
            go.SetActive(true);

            PayItem payItem = new PayItem(go);
            payItem.UpdateData(withdrawInfos[i]);
            payItem.OnClick = () =>
            {
                OnPayItemClick(index);
            };
            // The tier whose MerchId equals the server's current MerchId is highlighted, lower
            // tiers are made non-interactive, and only the first item shows the New flag.
            payItem.SetSelected(withdrawInfos[i].MerchId == withdrawData.MerchId);
            payItem.SetButtonEnable(withdrawInfos[i].MerchId >= withdrawData.MerchId);
            payItem.SetNew(i == 0);
            payItemViews[i] = payItem;
            if(withdrawInfos[i].MerchId == withdrawData.MerchId)
            {
                curSelectedIndex = i;
                curWithdrawInfo = withdrawInfos[i];
            }
        }
        // Requires one tier to match withdrawData.MerchId; otherwise curWithdrawInfo is null here
        // and reading Cash throws.
        withdrawTip.text = string.Format("所需现金币{0}", curWithdrawInfo.Cash);
        // WithdrawSum is in hundredths: 1250 shows as 12.50.
        ReceivedMoneyText.text = "已累计领取：" + (withdrawData.WithdrawSum / 100f).ToString("#0.00");
        // A null Condition means nothing blocks the withdrawal, so the ready message is shown
        // instead.
        conditionText.text = withdrawData.Condition == null ? "可以提现了" : withdrawData.Condition;
    }

    private void OnWithdrawClick()
    {
        SoundMgr.Instance.PlayBtnClick();
        if (withdrawData == null)
            return;

        // A non-null Condition blocks the withdrawal and is shown as the message.
        if (withdrawData.Condition != null)
        {
            Tips.ShowMsg(withdrawData.Condition);
        }
        else
        {
            // The balance check uses the tier at curSelectedIndex, while the request sends
            // payToken and the follow-up view receives withdrawData.MerchId.
            WithdrawInfo item = withdrawInfos[curSelectedIndex];
            if (item.Cash > Player.Instance.Cash)
            {
                Tips.ShowMsg("抱歉，现金币不够提现！");
            }
            else
            {
                Request.RequestWithdrawMoney(payToken, () =>
                {
                    // On success this view closes and WithdrawInfoView opens for the current
                    // MerchId; null is passed as the failure callback.
                    ViewMgr.Instance.CloseView<WithdrawView>(true);
                    ViewMgr.Instance.OpenView<WithdrawInfoView>(withdrawData.MerchId);
                }, null);
            }
        }
    }

    private void OnWithdrawRecordClick()
    {
        SoundMgr.Instance.PlayBtnClick();
        ViewMgr.Instance.OpenView<WithdrawHistoryView>(true);
    }

    private void OnCloseBtnClick()
    {
        SoundMgr.Instance.PlayBtnClick();
        ViewMgr.Instance.CloseView<WithdrawView>(true);
    }

    private void OnPayItemClick(int index)
    {
        SoundMgr.Instance.PlayBtnClick();
        curSelectedIndex = index;
        for (int i = 0; i < payItemViews.Length; i++)
        {
            payItemViews[i].SetSelected(i == index);
        }
        if (index != -1)
        {
            WithdrawInfo item = withdrawInfos[index];
            withdrawTip.text = string.Format("所需现金币{0}", item.Cash);
            // A tier above the server's current MerchId gets the prerequisite-task hint. Otherwise
            // Condition is shown as is, without the ready-message fallback that RefreshPayInfos
            // uses.
            if(item.MerchId > withdrawData.MerchId)
            {
                conditionText.text = "请先完成前置任务";
            }else
            {
                conditionText.text = withdrawData.Condition;
            }
        }
    }

    /// <summary>
    /// Wraps one tier button: the New and Selected flags start hidden, the label shows Money in
    /// hundredths (500 reads 5元), and clicks go to OnClick.
    /// </summary>
    class PayItem
    {
        public Transform NewFlag;
        public Transform SelectedFlag;
        public Text NumberText;
        public GameObject gameObject;
        public Button button;

        public Action OnClick;
        public PayItem(GameObject gameObject)
        {
            this.gameObject = gameObject;
            Transform itemTransform = gameObject.transform;
            NewFlag = itemTransform.Find("New");
            SelectedFlag = itemTransform.Find("Selected");
            NumberText = itemTransform.Find("Number").GetComponent<Text>();
            button = gameObject.GetComponent<Button>();
            button.onClick.AddListener(OnBtnClick);
            NewFlag.gameObject.SetActive(false);
            SelectedFlag.gameObject.SetActive(false);
        }

        private void OnBtnClick()
        {
            OnClick?.Invoke();
        }

        public void UpdateData(WithdrawInfo withdrawInfo)
        {
            NumberText.text = (withdrawInfo.Money / 100f).ToString() + "元";
        }

        public void SetSelected(bool selected)
        {
            SelectedFlag.gameObject.SetActive(selected);
        }

        public void SetNew(bool isNew)
        {
            NewFlag.gameObject.SetActive(isNew);
        }

        public void SetButtonEnable(bool enable)
        {
            button.interactable = enable;
        }
    }
}
