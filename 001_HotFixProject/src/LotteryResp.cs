/*
 * Lottery response shape: the award list, the draws left today, the round end time and the current
 * video count.
 */
using System.Collections.Generic;

public class LotteryResp
{
    public int currentVideoNum;
    public List<RedLotteryAwardModel> lotteryAwardModels;
    public int toDayLastLotteryNum;
    public long thisRoundEndTime;
    public int whetherLottery;
}
