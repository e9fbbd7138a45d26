using UnityEngine;

class NetConfig
{
    public static readonly string ServerURL = "https://api.example";
    /// <summary>
    /// 登录 
    /// </summary>
    public static readonly string Login = "/red/auth/login";
    /// <summary>
    /// 首页数据 游戏内参数 开关参数  
    /// </summary>
    public static readonly string Index = "/red/home/";
    /// <summary>
    /// 获取音乐 关卡
    /// </summary>
    public static readonly string GetMusic = "/red/game/song/ids";
    /// <summary>
    /// 刷新令牌
    /// </summary>
    public static readonly string ReferToken = "/red/auth/refer";
    /// <summary>
    /// 任务列表
    /// </summary>
    public static readonly string TaskList = "/red/user/task/list";
    /// <summary>
    /// 领取任务
    /// </summary>
    public static readonly string TaskAward = "/red/user/task/receive";
    /// <summary>
    /// 领取在线奖励
    /// </summary>
    public static readonly string OnlineAward = "/red/user/task/receive/award";
    /// <summary>
    /// 商店列表
    /// </summary>
    public static readonly string ShopList = "/red/user/traveler/list";
    /// <summary>
    /// 商店购买
    /// </summary>
    public static readonly string ShopBuy = "/red/user/traveler/buy";
    /// <summary>
    /// 商店强制刷新
    /// </summary>
    public static readonly string ShopRefresh = "/red/user/traveler/enforce/refresh/list";
    /// <summary>
    /// 转盘列表
    /// </summary>
    public static readonly string TurntableList = "/red/turntable/list";
    public static readonly string TurntableLottery = "/red/turntable/lottery";
    //签到信息
    public static readonly string SignInfo = "/red/sign/info";
    public static readonly string SignDo = "/red/sign/do";
    /// <summary>
    /// 游戏上报
    /// </summary>
    public static readonly string ReportGame= "/red/game/result/report";

    /// <summary>
    /// 获取歌曲记录
    /// </summary>
    public static readonly string MusicRecord = "/red/user/task/song/type/total";

    /// <summary>
    /// 获取提现需要的信息
    /// </summary>
    public static readonly string PayMentInfo = "/red/play/info";
    /// <summary>
    /// 提现
    /// </summary>
    public static readonly string WithdrawMoney = "/red/play/do";

    /// <summary>
    /// 获取微信提现状态
    /// </summary>
    public static readonly string WithdrawState = "/red/play/status";
    /// <summary>
    /// 获取历史提现记录
    /// </summary>
    public static readonly string WithdrawHistory = "/red/play/history";
    /// <summary>
    /// 领取体力
    /// </summary>
    public static readonly string ReceivePower = "/red/game/receive/life";
    /// <summary>
    /// 领取红包
    /// </summary>
    public static readonly string HongBao = "/red/game/update/user/cash";

    /// <summary>
    /// 更新用户微信信息
    /// </summary>
    public static readonly string UpdateWXInfo = "/red/user/update";

    /// <summary>
    /// 奖励视频上报
    /// </summary>
    public static readonly string VideoReport = "/red/vide/report";

    /// <summary>
    /// 获取用户筹码
    /// </summary>
    public static readonly string UserChips = "/red/user/chips";
}
