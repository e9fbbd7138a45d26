/// <summary>
/// 签到的一天：奖励类型(0金币 1现金)、数量、看视频的倍数
/// </summary>
public class SignItem
{
    public int id;
    public int awardType;
    public int awardNum;
    public int videoGain;
}
