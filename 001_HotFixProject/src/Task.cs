public class Task
{
    public string taskDescribe;
    public int id;
    /// <summary>
    /// 任务类型
    /// </summary>
    public int taskType;
    /// <summary>
    /// 目标数量
    /// </summary>
    public float targetNum;
    /// <summary>
    /// 当前数量
    /// </summary>
    public float taskNum;
    /// <summary>
    /// 任务时长
    /// </summary>
    public int taskTime;
    /// <summary>
    /// 视频翻倍倍数
    /// </summary>
    public int videoGain;
    /// <summary>
    /// 奖励类型
    /// </summary>
    public int rewardType;
    /// <summary>
    /// 奖励数量
    /// </summary>
    public int rewardNum;
    /// <summary>
    /// 依赖关系
    /// </summary>
    public int taskFrontID;
    /// <summary>
    /// 任务状态
    /// </summary>
    public int taskState;
    /// <summary>
    /// 每日任务过期时间
    /// </summary>
    public long taskTimeLimit;

    
}
