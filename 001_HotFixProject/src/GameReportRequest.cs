/*
 * Holds the result of one played level for reporting: the level, the outcome, the cash and gold
 * rewards, the video count, and lists of question ids split by outcome.
 */
using System.Collections.Generic;

public class GameReportRequest
{
    public int gameLevel = 1;
    public int gameResult = 1;
    public int rewardCashNum = 0;
    public int rewardGoldNum = 0;

    public List<int> specialAction = new List<int>();

    public List<int> subjectIds = new List<int>();

    public List<int> successIds = new List<int>();

    public List<int> errorIds = new List<int>();
    public int videoLookNum=0;
}
