/// <summary>
/// One lottery award entry: display name and image, grade, amount, type, draw probability and video
/// multiplier.
/// </summary>
public class RedLotteryAwardModel
{
    public string awardChineseName;
    public int awardGrade;
    public int awardId;
    public string awardImage;
    public int awardNum;
    public int awardType;
    public int drawProbability;
    public long id;
    public int videoGain;
}
