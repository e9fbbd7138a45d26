using System.Collections.Generic;


public class WithdrawData
{
    public int MerchId;

    public string PlayToken;

    public float WithdrawSum;

    public string Condition;

    public List<WithdrawInfo> WithdrawInfos = new List<WithdrawInfo>();
}
[System.Serializable]
public class WithdrawInfo
{
    public int Id;

    public int MerchId;

    public int Cash;

    public float Money;
    /// <summary>
    /// 是否能用红包
    /// </summary>
    public int Verity;
}
public class WithdrawStatus
{
    public long Id;

    public long MerchId;

    public long UserId;

    public string WxOrderId;

    public float Money;
    /// <summary>
    /// 打款时间
    /// </summary>
    public string PlayTime;
    /// <summary>
    /// 处理时间
    /// </summary>
    public string ProcTime;
    /// <summary>
    /// 提现时间
    /// </summary>
    public string FinalTime;
    /// <summary>
    /// 提现状态 0打款中 1提现成功 2提现失败  3等待打款 4待审核 5审核拒绝
    /// </summary>
    public int State;

    public enum Status
    {
        Paying,
        Payed,
        PayError,
        Audited,
        Auditing,
        AuditForbid
    }
}
