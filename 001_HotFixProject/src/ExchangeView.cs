/*
 * A reward-exchange popup that lists the player's collected chips. Show requests chip data through
 * Request.UserChips and writes a tip with the days left until the time passed in. It then clones a
 * hidden row template once per entry, wrapping each entry in an ExchangeDataItem and each clone in
 * an ExchangeItem. Only then does it activate the view and scale the panel in. If the request
 * fails, the view closes itself.
 */
using System.Collections.Generic;
using DalroRen.Script;
using DG.Tweening;
using LitJson;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ExchangeView : ViewBase
{
    private Transform _panel;
    private GameObject _item;
    private Button _closeBtn;
    private GameObject _grid;
    private Text _tipText;

    /// <summary>
    /// Caches children by fixed hierarchy paths, so renaming or moving any of these nodes in the
    /// prefab breaks lookup here.
    /// </summary>
    public override void InitUIMono(BaseMonoBehaviour uiMono)
    {
        base.InitUIMono(uiMono);
        _panel = transform.Find("Panel");
        _item = transform.Find("Panel/Item").gameObject;
        // The row template stays inactive so it never shows as a row itself; ExchangeItem
        // activates each clone.
        _item.SetActive(false);
        _closeBtn = transform.Find("Panel/CloseBtn").GetComponent<Button>();
        _grid = transform.Find("Panel/Content/ScrollRect/ViewPort/Grid").gameObject;
        _tipText = transform.Find("Panel/Content/Tip/T1").GetComponent<Text>();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Added on enable and cleared on disable, so reopening the view never stacks duplicate
        // close handlers.
        _closeBtn.onClick.AddListener(()=>
        {
            ViewMgr.Instance.CloseView<ExchangeView>();
        });
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        _closeBtn.onClick.RemoveAllListeners();
    }

    private void Refresh()
    {
       
    }
    
    /// <summary>
    /// Holds one ExchangeItem for each row Show has created.
    /// </summary>
    private List<ExchangeItem> _list = new List<ExchangeItem>();

    /// <summary>
    /// The input is a millisecond count since 1970-01-01 in local time: appending "0000" multiplies
    /// it by 10000 to get 100-ns ticks. For example, "1000" becomes 10000000 ticks, which is one
    /// second after the epoch.
    /// </summary>
    private System.DateTime ConvertStringToDateTime(string timeStamp)
    {
        System.DateTime dtStart = System.TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
        long lTime = long.Parse(timeStamp + "0000");
        System.TimeSpan toNow = new System.TimeSpan(lTime);
        return dtStart.Add(toNow);
    }

    public override void Show(params object[] parameters)
    {
        // The first parameter must be a boxed long, or the cast throws.
        var time = (long) parameters[0];
        Request.UserChips(data=>
        {
            // Only whole calendar dates are compared: a time that falls the day after tomorrow
            // yields 2, whatever the hour.
            _tipText.text = $"距离下次碎片刷新时间：{(ConvertStringToDateTime(time.ToString()).Date - System.DateTime.Today).Days}天";
            //加载碎片
            foreach (JsonData exchangeChip in data)
            {
                GameObject go = GameObject.Instantiate(_item, _grid.transform);
                ExchangeDataItem item = new ExchangeDataItem(exchangeChip);
                _list.Add(new ExchangeItem(go,item));
            }

            // The view is shown only after the data arrives, then the panel grows from zero to
            // full scale over 0.2 s.
            gameObject.SetActive(true);
            _panel.localScale = Vector3.zero;
            _panel.DOScale(1f, 0.2f);
        }, data =>
        {
            ViewMgr.Instance.CloseView<ExchangeView>();    
        });
    }
}

/// <summary>
/// Binds one cloned row to its data, filling the name and count labels, choosing which button is
/// visible and loading the award icon.
/// </summary>
class ExchangeItem
{
    private GameObject _gameObject;
    private RawImage _icon;
    private Text _text;
    private Button _exchangeBtn;
    private Button _lackBtn;
    private ExchangeDataItem _data;
    public ExchangeItem(GameObject gameObject,ExchangeDataItem data)
    {
        _gameObject = gameObject;
        _data = data;
        _icon = gameObject.transform.Find("Icon").GetComponent<RawImage>();
        _text = gameObject.transform.Find("Text").GetComponent<Text>();
        _exchangeBtn = gameObject.transform.Find("B1").GetComponent<Button>();
        _lackBtn = gameObject.transform.Find("B2").GetComponent<Button>();
        _text.text = data.exchangeName;

        Text t1 = _exchangeBtn.transform.Find("Text").GetComponent<Text>();
        Text t2 = _lackBtn.transform.Find("Text").GetComponent<Text>();
        // Both buttons show "have x need". For example, with 3 held and 5 needed the text is
        // "3x5", only B2 is visible, and clicking it reports 2 more chips needed.
        t1.text = t2.text = data.alreadyHaveNum + "x" + data.exchangeNeedNum;
        _exchangeBtn.gameObject.SetActive(data.alreadyHaveNum >= data.exchangeNeedNum);
        _lackBtn.gameObject.SetActive(data.alreadyHaveNum < data.exchangeNeedNum);
        _exchangeBtn.onClick.AddListener(OnExchangeClick);
        _lackBtn.onClick.AddListener(OnLackClick);
        
        // The texture loads asynchronously. The callback checks _icon because the row may be
        // destroyed before loading ends; Unity's == returns true for destroyed objects.
        MonoSingleton<ResLoader>.Instance.Load($"Texture/TurnTable/{data.awardImage}.png", r =>
        {
            if (_icon==null || r == null) return;
            _icon.texture = r as Texture2D;
            _icon.SetNativeSize();
        });
        _gameObject.SetActive(true);
    }

    public void Destroy()
    {
        _exchangeBtn.onClick.RemoveAllListeners();
        _lackBtn.onClick.RemoveAllListeners();
    }

    void OnExchangeClick()
    {
        Tips.ShowMsg("服务器错误,请联系客服");
    }

    void OnLackClick()
    {
        Tips.ShowMsg($"还需要{_data.exchangeNeedNum - _data.alreadyHaveNum}个碎片,赶快去抽哟!");
    }
}

/// <summary>
/// Plain data for one chip entry, parsed from one element of the UserChips response.
/// </summary>
class ExchangeDataItem
{
    /**
     * 已拥有的碎片数量
     */
    public int alreadyHaveNum;

    /**
     * 兑换商品价值
     */
    public string awardWorth;

    /**
     * 碎片名
     */
    public string chipName;

    /**
     * 商品名
     */
    public string exchangeName;

    /**
     * 兑换该商品所需碎片总数
     */
    public int exchangeNeedNum;

    /**
     * 该物品最后兑换数量
     */
    public int lastExchangeNum;

    /**
     * 兑换商品图片
     */
    public string awardImage;
    
    /// <summary>
    /// Each listed key must be present, and the three count fields must hold integer text, or
    /// int.Parse throws.
    /// </summary>
    public ExchangeDataItem(JsonData data)
    {
        alreadyHaveNum = int.Parse( data["alreadyHaveNum"].ToString());
        exchangeNeedNum = int.Parse( data["exchangeNeedNum"].ToString());
        lastExchangeNum = int.Parse(data["lastExchangeNum"].ToString());
        awardWorth = data["awardWorth"].ToString();
        chipName = data["chipName"].ToString(); 
        exchangeName = data["exchangeName"].ToString();
        awardImage = data["awardImage"].ToString();
    }
}
