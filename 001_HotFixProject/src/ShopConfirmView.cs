/*
 * Purchase confirmation popup for one shop entry. The static Show opens it through ViewMgr with
 * the entry, the source icon RectTransform and a callback. The overridden Show reads these back in
 * that order, then fills the UI with RefreshUI. Entry types 0 and 1 use the Comm panel and type 2
 * uses the Task panel. Buying sends Request.ShopBuy; on success it plays an award animation,
 * closes the popup and runs the callback. Skip only closes.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ShopConfirmView:ViewBase
{
    private Transform windowContent;

    private Transform comm;
    private Text c_nameText;
    private RawImage c_rawImage;
    private Text c_awardNum;
    private Transform task;
    private Text t_nameText;
    private Text t_descriptionText;
    private Text t_awardText;
    private RawImage t_rawImage;
    private Text t_awardNum;
    private Button buyBtn;

    private RawImage buyImage;
    private Text buyCost;

    private Button SkipBtn;

    /// <summary>
    /// Entry being confirmed; set in Show and read by RefreshUI and BuyItemClick.
    /// </summary>
    private ShopView.CustomData data;

    /// <summary>
    /// Icon of the clicked shop slot, used as the animation origin for type 2 entries.
    /// </summary>
    private RectTransform srcImg;

    /// <summary>
    /// Runs after a purchase attempt: on success after the animation, on failure straight away, so
    /// the caller can reload its list.
    /// </summary>
    private Action action;
    
    public static void Show(ShopView.CustomData data, RectTransform img, Action action) {
        ViewMgr.Instance.OpenView<ShopConfirmView>(data,img,action);
    }
    
    public override void InitUIMono(BaseMonoBehaviour uiMono)
    {
        base.InitUIMono(uiMono);
        
        windowContent = transform.Find("WindowContent");
        
        comm = windowContent.Find("Comm");
        c_nameText = comm.Find("NameText").GetComponent<Text>();
        c_awardNum = comm.Find("AwardNum").GetComponent<Text>();
        c_rawImage = comm.Find("RawImage").GetComponent<RawImage>();
        
        task = windowContent.Find("Task");
        t_nameText = task.Find("NameText").GetComponent<Text>();
        t_descriptionText = task.Find("DescriptionText").GetComponent<Text>();
        t_awardText = task.Find("AwardText").GetComponent<Text>();
        t_awardNum = task.Find("AwardNum").GetComponent<Text>();
        t_rawImage = task.Find("RawImage").GetComponent<RawImage>();
        
        buyBtn = windowContent.Find("BuyBtn").GetComponent<Button>();
        buyImage = buyBtn.transform.Find("RawImage").GetComponent<RawImage>();
        buyCost = buyBtn.transform.Find("TextCost").GetComponent<Text>();
        SkipBtn = windowContent.Find("SkipBtn").GetComponent<Button>();
    }
    
    protected override void OnEnable()
    {
        base.OnEnable();
        
        buyBtn.onClick.AddListener(() =>
        {
            SoundMgr.Instance.PlayBtnClick();
            BuyItemClick();
        });
        
        SkipBtn.onClick.AddListener(() =>
        {
            SkipBtnClick();
        });
    }
    
    protected override void OnDisable()
    {
        base.OnDisable();
        
        buyBtn.onClick.RemoveAllListeners();
        SkipBtn.onClick.RemoveAllListeners();
    }

    private void BuyItemClick()
    {
        Request.ShopBuy(data.id, () =>
        {
            GameObject imgObj = c_rawImage.gameObject;
            UIAnimKit.GoodsType type = UIAnimKit.GoodsType.Gold;
            // Type 0 keeps gold from the Comm image and type 1 switches to cash. Type 2 animates
            // as Other from the shop slot icon, because the Comm panel is hidden for that type.
            if (data.type == 1) {
                type = UIAnimKit.GoodsType.Cash;
            } else if (data.type == 2) {
                imgObj = srcImg.gameObject;
                type = UIAnimKit.GoodsType.Other;
            }
            
            UIAnimKit.GoodsAwardAnim(imgObj.GetComponent<RectTransform>(), type, false, () =>
            {
                ViewMgr.Instance.CloseView<ShopConfirmView>();
                action?.Invoke();
            }, true);
        }, () =>
        {
            // On failure the popup stays open, but the callback still runs.
            action?.Invoke();

        });
    }

    private void SkipBtnClick()
    {
        SoundMgr.Instance.PlayBtnClick();
        ViewMgr.Instance.CloseView<ShopConfirmView>();
    }

    private void RefreshUI() {
        switch (data.type) {
            case 0:
            case 1:
                c_nameText.text = data.name;
                c_awardNum.text = data.award.ToString();
                // The path is built from the type, so types 0 and 1 load texture/type0.png and
                // texture/type1.png. The callback may fire later, and a null texture leaves the
                // previous one in place.
                MonoSingleton<ResLoader>.Instance.Load($"texture/type{data.type}.png", (tex) =>
                {
                    if (tex != null)
                    {
                        c_rawImage.texture = tex as Texture2D;
                    }
                });
                comm.gameObject.SetActive(true);
                task.gameObject.SetActive(false);
                break;
            case 2:
                t_nameText.text = data.name;
                t_descriptionText.text = data.info;
                t_awardNum.text = data.award.ToString();
                
                // Task entries reuse the type1 image.
                MonoSingleton<ResLoader>.Instance.Load("texture/type1.png", (tex) =>
                {
                    if (tex != null)
                    {
                        t_rawImage.texture = tex as Texture2D;
                    }
                });
                comm.gameObject.SetActive(false);
                task.gameObject.SetActive(true);
                break;
            // Unknown types leave both panels as they were and only log the value.
            default:
                Debug.Log($"未知的类型:{data.type}");
                break;
        }
        // The cost icon is chosen by buyType with the same naming; buyType 0, for example, loads
        // texture/type0.png.
        MonoSingleton<ResLoader>.Instance.Load($"texture/type{data.buyType}.png", (tex) =>
        {
            if (tex != null)
            {
                buyImage.texture = tex as Texture2D;
            }
        });
        buyCost.text = data.buyCost.ToString();
    }

    public override void Show(params object[] parameters) {
        gameObject.SetActive(true);
        // Window scales from zero to full size over half a second; base Show is not called.
        windowContent.localScale = Vector3.zero;
        windowContent.DOScale(1, 0.5f);
        // Read in the order the static Show passes them; the as casts give null for a value of
        // another type.
        data = parameters[0] as ShopView.CustomData;
        srcImg = parameters[1] as RectTransform;
        action = parameters[2] as Action;
        RefreshUI();
    }
}
