/*
 * Shop screen with six fixed item slots. InitUIMono requests the shop list once; when it arrives,
 * SetData copies Player.Instance.Shop.Items into CustomData entries, RefreshUI draws the slots,
 * and RefreshUI is subscribed to player changes. Clicking an unbought slot opens ShopConfirmView,
 * whose callback reloads the list and redraws. The refresh button plays a rewarded ad, asks the
 * server to refresh with the ad result, then reloads. A self-restarting coroutine shows the
 * countdown to the next refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ShopView : ViewBase
{
    /// <summary>
    /// Flattened copy of one shop item handed to ShopConfirmView; for type 2 the award and info
    /// come from a task.
    /// </summary>
    public class CustomData {
        public int id;
        public string iconUrl;
        public string name;
        public bool isBought;
        public int type; //物品类型
        public int buyType; //购买类型
        public string info; //信息
        public int award; //奖励
        public int buyCost; //花费
        
        public CustomData(int id, string iconUrl,string name,bool isBought, int type, int buyType, string info, int award, int buyCost) {
            this.id = id;
            this.iconUrl = iconUrl;
            this.name = name;
            this.isBought = isBought;
            this.type = type;
            this.buyType = buyType;
            this.info = info;
            this.award = award;
            this.buyCost = buyCost;
        }
    }
    
    List<CustomData> shopData = new List<CustomData>();
    /// <summary>
    /// Rebuilds shopData from the player's shop items. For AwardType 2 the item's AwardNum is a
    /// task id, and the matching task supplies the info text and the real award amount. If no task
    /// matches, info stays empty and AwardNum is kept.
    /// </summary>
    private void SetData() {
        shopData.Clear();
        for (int i = 0; i < Player.Instance.Shop.Items.Count; i++) {
            var item = Player.Instance.Shop.Items[i];
            var info = "";
            var award = item.AwardNum;
            if (item.AwardType == 2) {
                var task = GameConfig.Instance.tasks.Find(t => item.AwardNum == t.Id);
                if (task != null) {
                    info = task.TaskInfo;
                    award = task.AwardNum;
                }
            }
            // Icon names become texture paths, so an Icon of sword gives texture/sword.png.
            shopData.Add(new CustomData(item.Id,
                    $"texture/{item.Icon}.png",item.Name,item.IsBuy,item.AwardType, item.BuyType, info, award, item.BuyNum));
        }
    }

    private Transform top;
    private Button closeBtn;
    private Text resTimeImage;
    private Text refreshTimeText;
    private Transform content;
    private Transform down;
    private Button refreshBtn;
    private Text refNumText;
    private Transform alphaMask;
    List<Button> itemList = new List<Button>();

    /// <summary>
    /// Slot clicked last; ShowWindow reads it to pick both the entry and its icon.
    /// </summary>
    private int currentIndex = -1;
    /// <summary>
    /// Handle of the latest countdown coroutine, replaced on each tick so the current one can be
    /// stopped.
    /// </summary>
    private Coroutine refreshTimeRoutine;

    public override void InitUIMono(BaseMonoBehaviour uiMono) {
        base.InitUIMono(uiMono);
        top = transform.Find("Top");
        content = transform.Find("Content");
        down = transform.Find("Down");
        alphaMask = transform.Find("AlphaMask");
        // Expects content children named Item0 to Item5.
        for (var i = 0; i < 6; i++) {
            itemList.Add(content.Find($"Item{i}").GetComponent<Button>());
        }
        
        closeBtn = top.Find("CloseBtn").GetComponent<Button>();
        resTimeImage = top.Find("ResTimeImage").GetComponent<Text>();
        refreshTimeText = top.Find("RefeshTimeText").GetComponent<Text>();

        refreshBtn = down.Find("RefeshBtn").GetComponent<Button>();
        refNumText = refreshBtn.transform.Find("RefNumText").GetComponent<Text>();
        
        alphaMask.gameObject.SetActive(false);

        Request.ShopList(() =>
        {
            SetData();
            RefreshUI();

            Player.Instance.AddListener<PlayerChangeEvent>(RefreshUI);
        },null);
    }
    
    protected override void OnEnable() {
        base.OnEnable();
        if (refreshTimeRoutine != null)
            refreshTimeRoutine = MonoSingleton<CoroutineInstance>.Instance.StartCoroutine(RefreshTimeUI());
        for (var i = 0; i < itemList.Count; i++) {
            // Copied per iteration so each lambda captures its own slot index instead of the final
            // loop value.
            var index = i;
            itemList[i].onClick.AddListener(() =>
            {
                SoundMgr.Instance.PlayBtnClick();
                ItemClick(index);
            });
        }
        
        refreshBtn.onClick.AddListener(() =>
        {
            RefreshBtnClick();
        });
        
        closeBtn.onClick.AddListener(() =>
        {
            SoundMgr.Instance.PlayBtnClick();
            CloseBtnClick();
        });
    }
    
    protected override void OnDisable() {
        base.OnDisable();
        refreshBtn.onClick.RemoveAllListeners();
        closeBtn.onClick.RemoveAllListeners();

        for (int i = 0; i < itemList.Count; i++) {
            itemList[i].onClick.RemoveAllListeners();
        }
        
        Player.Instance.RemoveListener<PlayerChangeEvent>(RefreshUI);
        if (refreshTimeRoutine != null)
            MonoSingleton<CoroutineInstance>.Instance.StopCoroutine(refreshTimeRoutine);
    }

    protected void RefreshUI(object o,IEvent e) {
        RefreshUI();
    }
    
    protected void RefreshUI() {
        refNumText.text = Player.Instance.Shop.RefreshNum.ToString();
        // Stopping before restarting keeps a single countdown running after each redraw.
        if (refreshTimeRoutine != null)
            MonoSingleton<CoroutineInstance>.Instance.StopCoroutine(refreshTimeRoutine);
        refreshTimeRoutine = MonoSingleton<CoroutineInstance>.Instance.StartCoroutine(RefreshTimeUI());
        
        for (int i = 0; i < itemList.Count; i++) {
            // Indexed by slot, so shopData must hold at least six entries.
            var data = shopData[i];
            var icon = itemList[i].transform.Find("Icon").GetComponent<RawImage>();

            // The icon is captured per slot because the loader may answer later; a null texture
            // leaves the slot unchanged.
            MonoSingleton<ResLoader>.Instance.Load(data.iconUrl, (tex) =>
            {
                if (icon == null|| tex == null) return;
                icon.texture = tex as Texture2D;
            });
            
            var got = itemList[i].transform.Find("GetImage").GetComponent<Image>();
            got.gameObject.SetActive(data.isBought);
        }
    }

    /// <summary>
    /// Waits one second, updates the text, then starts a fresh copy of itself and stores its
    /// handle, so each tick is a new coroutine. It ends by showing 00:00 once the refresh time has
    /// passed. For 75 seconds left: min 1, s10 1, s 5, shown as "1:15".
    /// </summary>
    IEnumerator RefreshTimeUI() {
        yield return new WaitForSeconds(1);
        if (refreshTimeText != null) {
            var leftTime = (Player.Instance.Shop.Time - Utils.GetTime(System.DateTime.Now)) / 1000;
            if (leftTime <= 0) {
                refreshTimeText.text = "00:00";
                yield break;
            }

            float min = Mathf.Floor(leftTime / 60);
            float s10 = Mathf.Floor((leftTime - min * 60) / 10);;
            float s = leftTime - min * 60 - s10 * 10;
            refreshTimeText.text = $"{min}:{s10}{s}";
            refreshTimeRoutine = MonoSingleton<CoroutineInstance>.Instance.StartCoroutine(RefreshTimeUI());
        }
    }
    
    private void ItemClick(int index) {
        currentIndex = index;
        if (!shopData[index].isBought) {
            ShowWindow();
        }
        else {
            Tips.ShowMsg("已经被买掉了\r\n试试刷新新的商品");
        }
    }

    private void RefreshBtnClick() {
        // Nothing happens, not even the click sound, when no refreshes remain.
        if (Player.Instance.Shop.RefreshNum > 0) {
            SoundMgr.Instance.PlayBtnClick();
            ShareAdExt.LoadAutoShowRewardAd((b) => {
                if (b) {
                    Request.VideoReport(Request.VideoType.ShopRefresh);
                }
                // Sent whether or not the ad was watched, with the result passed along; only a
                // watched ad is reported.
                Request.RefreshShop(b, () =>
                {
                    Request.ShopList(() =>
                    {
                        SetData();
                        RefreshUI();
                    }, null);
                }, null);
            },1);            
        }
    }

    private void CloseBtnClick()
    {
        ViewMgr.Instance.CloseView<ShopView>();
    }

    private void ShowWindow() {
        ShopConfirmView.Show(shopData[currentIndex], itemList[currentIndex].transform.Find("Icon").GetComponent<RectTransform>(), () => {
            Request.ShopList(() =>
            {
                SetData();
                RefreshUI();
            }, null);
        });
    }

    /// <summary>
    /// Slides in from x -2000 to 0 over half a second with an InOutBack ease; base Show is not
    /// called.
    /// </summary>
    public override void Show(params object[] parameters) {
        gameObject.SetActive(true);
        var pos = transform.localPosition;
        pos.x = -2000;
        transform.localPosition = pos;
        transform.DOLocalMoveX(0, 0.5f).SetEase(Ease.InOutBack);
    }
}
