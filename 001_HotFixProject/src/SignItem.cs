/// <summary>
/// 签到的一天：奖励类型(同 UIAnimKit.GoodsType：0金币 1现金 2体力)、数量、看视频的方式
/// </summary>
public class SignItem
{
    public int id;
    public int awardType;
    public int awardNum;
    public int videoGain;
}
