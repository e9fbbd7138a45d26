/*
 * Shop data: a purchase-result flag, the shop with its refresh count, time and items, and each
 * item's award and cost.
 */
using System.Collections.Generic;

public class BuyRet
{
    public bool BuySuccess;
}
public class Shop
{
    public int RefreshNum;
    /// <summary>
    /// Starts empty, never null.
    /// </summary>
    public List<ShopItem> Items = new List<ShopItem>();
    public long Time;
}

public class ShopItem
{
    public int Id;

    public string Name;

    public string Icon;
    /// <summary>
    /// 奖励类型1金币2 体力
    /// </summary>
    public int AwardType;

    public int AwardNum;
    /// <summary>
    /// 购买类型1：金币2：视频3：每日任务
    /// </summary>
    public int BuyType;


    public int BuyNum;

    public bool IsBuy;
}
