/*
 * Shows the player's account panel: name, id, cash balance and avatar, plus five per-category
 * answer records, each drawn as a count label and a slider. InitUIMono resolves every widget by
 * hierarchy path and fills the fields OnEnable relies on, so it has to run first. OnEnable wires
 * the buttons, fills the profile from Player.Instance and requests music records from the server.
 * On success RefreshRecord copies each record onto its row; on timeout only a tip is shown and the
 * rows stay at 0/0.
 */
using UnityEngine;
using UnityEngine.UI;

public class AccountInfoView : ViewBase
{
    protected Button closeBtn;

    protected RawImage headImage;

    protected Text nameText;

    protected Text levelText;

    protected Text idText;


    //抖音记录
    RecordItem dyRecordItem;
    //流行记录
    RecordItem lyRecordItem;
    //怀旧记录
    RecordItem hjRecordItem;
    //音舍记录
    RecordItem ysRecordItem;
    //海外记录
    RecordItem hwRecordItem;

    private Text balanceValue;

    private Button withdrawBtn;
    private Button accountBtn;

    private Button serviceBtn;

    private Button privacyBtn;

    private Button activityBtn;

    /// <summary>
    /// Every widget is found by a fixed child path under Content, so a renamed child makes Find
    /// return null and the following GetComponent throw.
    /// </summary>
    public override void InitUIMono(BaseMonoBehaviour uiMono)
    {
        base.InitUIMono(uiMono);
        Transform content = transform.Find("Content");
        closeBtn = content.Find("CloseBtn").GetComponent<Button>();
        Transform info = content.Find("Info");
        headImage = info.Find("IconMask/Icon").GetComponent<RawImage>();
        nameText = info.Find("Name").GetComponent<Text>();
        levelText = info.Find("Level").GetComponent<Text>();
        idText = info.Find("ID").GetComponent<Text>();
        Transform records = content.Find("Records");
        // Each RecordItem constructor resets its row to 0/0, so categories missing from the server
        // reply keep showing zero.
        dyRecordItem = new RecordItem(records.Find("DyRecord").gameObject);
        lyRecordItem = new RecordItem(records.Find("LyRecord").gameObject);
        hjRecordItem = new RecordItem(records.Find("HjRecord").gameObject);
        ysRecordItem = new RecordItem(records.Find("YsRecord").gameObject);
        hwRecordItem = new RecordItem(records.Find("HwRecord").gameObject);

        Transform account = content.Find("Account");
        balanceValue = account.Find("DalanceValue").GetComponent<Text>();
        withdrawBtn = account.Find("WithdrawBtn").GetComponent<Button>();
        withdrawBtn.gameObject.SetActive(GameConfig.Instance.showCashBtn);
        accountBtn = account.Find("AccountBtn").GetComponent<Button>();
        accountBtn.gameObject.SetActive(false);

        serviceBtn = content.Find("Buttons/ServiceBtn").GetComponent<Button>();
        privacyBtn = content.Find("Buttons/PrivacyBtn").GetComponent<Button>();
        activityBtn = content.Find("Buttons/ActivityBtn").GetComponent<Button>();
    }

    protected override void OnEnable()
    {
        closeBtn.onClick.AddListener(OnCloseBtnClick);
        withdrawBtn.onClick.AddListener(OnWithdrawBtnClick);
        accountBtn.onClick.AddListener(OnAccountBtnClick);
        // The lambdas let each button pass its own index, and because they are not stored they can
        // only be detached by the RemoveAllListeners calls in OnDisable.
        serviceBtn.onClick.AddListener(() => OnButtonsClick(0));
        privacyBtn.onClick.AddListener(() => OnButtonsClick(1));
        activityBtn.onClick.AddListener(() => OnButtonsClick(2));
        // The profile comes from cached Player data right away, while the records wait for the
        // request: RefreshRecord is the success callback and the second delegate handles the
        // timeout.
        RefreshInfo();
        Request.RequestMusicRecord(RefreshRecord, () => 
        {
            Tips.ShowMsg("请求超时！");
        });
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        serviceBtn.onClick.RemoveAllListeners();
        privacyBtn.onClick.RemoveAllListeners();
        activityBtn.onClick.RemoveAllListeners();
        closeBtn.onClick.RemoveAllListeners();
        withdrawBtn.onClick.RemoveAllListeners();
        accountBtn.onClick.RemoveAllListeners();
    }
    /// <summary>
    /// Opens an external agreement page in the system browser, and the same page is opened whatever
    /// index is passed.
    /// </summary>
    private void OnButtonsClick(int i)
    {
        Application.OpenURL("http://www.studio.example/agreement.html");
    }

    /// <summary>
    /// The balance gets a leading plus, so Cash 12 is shown as "+12".
    /// </summary>
    public void RefreshInfo()
    {
        nameText.text = Player.Instance.NickName;
        idText.text = string.Format("Id:{0}", Player.Instance.Id);
        balanceValue.text = string.Format("+{0}", Player.Instance.Cash);
        // The avatar loads asynchronously and only when an icon URL exists; the callback checks
        // headImage and tex because the view may be destroyed, or the download may return no
        // texture, before it fires.
        if (Player.Instance.IconUrl != null)
        {
            NetMgr.Instance.GetTexture(Player.Instance.IconUrl, (tex) =>
            {
                if (headImage != null && tex != null)
                {
                    headImage.texture = tex;
                }
            });
        }
    }

    //答题记录
    protected void RefreshRecord()
    {
        // Each record's success count over success plus error count goes to the row for its
        // QuestionBankTypeId; 7 successes and 3 errors show 7/10 with the slider at 0.7.
        MusicRecord myrecord = Player.Instance.MusicRecord;
        for (int i = 0; i < myrecord.Records.Count; i++)
        {
            // global:: is needed because the nested RecordItem class hides the top-level record
            // type of the same name inside this view.
            global::RecordItem info = myrecord.Records[i];
            int curValue = info.SuccessNum;
            int totalValue = info.ErrorNum + info.SuccessNum;
            switch (info.QuestionBankTypeId)
            {
                case MusicType.TikTok:
                    dyRecordItem.SetValue(curValue, totalValue);
                    break;
                case MusicType.Fashion:
                    lyRecordItem.SetValue(curValue, totalValue);
                    break;
                case MusicType.Nostalgic:
                    hjRecordItem.SetValue(curValue, totalValue);
                    break;
                case MusicType.Audio:
                    ysRecordItem.SetValue(curValue, totalValue);
                    break;
                case MusicType.Overseas:
                    hwRecordItem.SetValue(curValue, totalValue);
                    break;
                default:
                    // Unknown bank types are only logged, and a type that appears twice has its
                    // row overwritten by the later entry.
                    Debug.Log(string.Format("QuestionBankTypeId unknown: {0}", info.QuestionBankTypeId));
                    break;
            }
        }
    }

    void OnAccountBtnClick()
    {

    }

    void OnWithdrawBtnClick()
    {
        //提现
        ViewMgr.Instance.OpenView<WithdrawView>();
    }

    void OnCloseBtnClick()
    {
        ViewMgr.Instance.CloseView<AccountInfoView>(true);
    }


    class RecordItem
    {
        public Text Value;

        public Slider Slider;

        public RecordItem(GameObject gameObject)
        {
            var transform = gameObject.transform;
            Value = transform.Find("Value").GetComponent<Text>();
            Slider = transform.Find("Slider").GetComponent<Slider>();
            SetValue(0, 0);
        }

        public void SetValue(int curValue, int totalValue)
        {
            Value.text = string.Format("{0}/{1}", curValue, totalValue);
            // The zero check avoids dividing by zero when nothing was answered, and Clamp01 keeps
            // the slider within 0..1.
            Slider.value = totalValue == 0 ? 0 : Mathf.Clamp01(curValue / (float)totalValue);
        }
    }
}
