/// <summary>
/// 视频上报请求
/// </summary>
public class VideoReport
{
    /// <summary>
    /// 类型(1:红包翻倍
    /// 2:一夜暴富翻倍
    /// 3:签到翻倍
    /// 4:任务翻倍
    /// 5:在线奖励
    /// 6:购买体力
    /// 7:购买金币
    /// 8:随机福利
    /// 9:复活
    /// 10:通用/全屏是加入收藏 全屏|是否加入收藏:1是2否
    /// 11:体力不足是领取)
    /// </summary>
    public int type;
    /// <summary>
    /// 观看视频次数
    /// </summary>
    public int number;
}

/// <summary>
/// 提现请求
/// </summary>
[System.Serializable]
public class RequsetWithdaw
{

	public string playtoken;

}

/// <summary>
/// 提现状态请求
/// </summary>
[System.Serializable]
public class RequsetWithdrawState
{
	public int merchId;
}
